using System.Threading;

namespace TWAlertOrder
{
    /// <summary>
    /// A worker thread that runs one pass of the control's work each time it is resumed (and once
    /// at start), until stopped: Widget_VisibleStatus runs doStatus, Widget_UpdateAlertReport runs
    /// doUpdateAlertReport.
    /// </summary>
    class Widget_VisibleStatus
    {
        private readonly ThreadStart pass;
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_VisibleStatus(TWAlertOrderControl control) : this(() => control.doStatus(null)) { }

        protected Widget_VisibleStatus(ThreadStart pass) { this.pass = pass; }

        private void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                if (!_shutdownEvent.WaitOne(0)) pass();
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            new Thread(Job) { IsBackground = true }.Start();
        }

        public void Resume() => _pauseEvent.Set();

        /// <summary>Ends the thread after the pass it may be running (not waited for: a pass may wait on the UI thread).</summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
        }
    }

    class Widget_UpdateAlertReport : Widget_VisibleStatus
    {
        public Widget_UpdateAlertReport(TWAlertOrderControl control) : base(() => control.doUpdateAlertReport(null)) { }
    }
}
