/*
 * Runs the user control's doStatus on a background thread, once at start and once per Resume,
 * until Stop ends the loop.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TWDealReport
{
    class Widget_VisibleStatus
    {
        private UserControl1 usercontrol;

        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so the first pass runs at once; auto-reset means each later pass
        /// consumes one Resume.
        /// </summary>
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

            } while (!_shutdownEvent.WaitOne(0));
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
            // Wakes a Job blocked on the pause event so it sees shutdown; that wake still runs
            // doStatus once more.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
