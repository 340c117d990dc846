using System;
using System.Threading;

namespace TWDealReportHistory
{
    /// <summary>
    /// The panel's reply worker: runs ProcessData once after Start and once more per Resume (one
    /// query reply each), off the UI thread, until disposed.
    /// </summary>
    class Widget_ProcessData : IDisposable
    {
        private UserControl1 usercontrol;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_ProcessData(UserControl1 usercontrol)
        {
            this.usercontrol = usercontrol;
        }

        public void Job()
        {
            while (_pauseEvent.WaitOne(Timeout.Infinite) && !_shutdownEvent.WaitOne(0))
            {
                usercontrol.ProcessData(null);
            }
        }

        public void Start()
        {
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Dispose()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
        }
    }
}
