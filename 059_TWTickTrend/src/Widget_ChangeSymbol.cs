/*
 * Calls the control's ChangeSymbol on a dedicated thread, gated by an auto-reset event, so that
 * each Resume allows exactly one call after the initial one. Stop signals shutdown, unblocks the
 * wait and joins the thread.
 */
using System.Threading;
using System.Windows;

namespace TWTickTrend
{
    internal class Widget_ChangeSymbol
    {
        private SciTickTrendControl _sciTickTrendControl;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Widget_ChangeSymbol(SciTickTrendControl sciTickTrendControl)
        {
            _sciTickTrendControl = sciTickTrendControl;
        }

        public void Job()
        {
            do
            {
                // If Stop releases this wait, ChangeSymbol still runs once more before the
                // shutdown check ends the loop.
                _pauseEvent.WaitOne(Timeout.Infinite);
                _sciTickTrendControl.ChangeSymbol(null);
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
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
