/*
 * Runs the control's doStatus on a dedicated thread. The auto-reset pause event starts signalled,
 * so Start runs doStatus once straight away, and each Resume lets exactly one more call through.
 * Stop raises the shutdown flag, wakes the thread and joins it.
 */
using System.Threading;

namespace TWDayTrend
{
    /// <summary>
    /// Runs the control's doStatus on its own thread, once at start and once per Resume.
    /// </summary>
    internal class Widget_VisibleStatus
    {
        private SciDayTrendControl _sciDayTrendControl;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Widget_VisibleStatus(SciDayTrendControl sciDayTrendControl)
        {
            _sciDayTrendControl = sciDayTrendControl;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                _sciDayTrendControl.doStatus(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            // A thread waiting on the pause event when both are set runs doStatus one last time
            // before the loop reads the shutdown flag.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
