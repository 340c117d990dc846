/*
 * Refreshes the user control's status from a background thread, calling doStatus after a
 * half-second delay each time the pause event lets the loop through.
 */
using System.Linq;
using System.Threading;


namespace TWPosition
{
    class Widget_VisibleStatus
    {
        UserControl1 usercontrol;
        private Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Widget_VisibleStatus(UserControl1 usercontrol)
        {
            this.usercontrol = usercontrol;

        }

        public void Job()
        {
            do
            {
                // The pause event starts signaled and resets after each wait, so the loop runs
                // once after Start and then once per Resume.
                _pauseEvent.WaitOne(Timeout.Infinite);
                Thread.Sleep(500);
                usercontrol.doStatus(null);
            } while (!_shutdownEvent.WaitOne(0));

        }

        public void Start()
        {
            _thread = new Thread(new ThreadStart(this.Job));
            _thread.Start();

        }
        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            // Wakes a paused loop so it makes one last doStatus call, sees shutdown and exits,
            // letting Join return.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
