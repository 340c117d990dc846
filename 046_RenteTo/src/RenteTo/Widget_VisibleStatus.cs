/*
 * Runs usercontrol.doStatus on a background thread once per signal. The auto-reset event starts
 * set, so Start triggers one call, and each later Resume lets one more call through; several
 * signals given during a running call merge into one. Stop sets the shutdown event, wakes the
 * waiting thread and joins it. A thread woken by Stop makes one last doStatus call before it sees
 * the shutdown signal.
 */
using System.Threading;

namespace RenteTo
{
    class Widget_VisibleStatus
    {
        private UserControl1 usercontrol;

        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_VisibleStatus(UserControl1 usercontrol)
        {
            this.usercontrol = usercontrol;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                usercontrol.doStatus(null);
            }
            while (!_shutdownEvent.WaitOne(0)); //若沒訊號，則往下進行
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.IsBackground = true;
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
