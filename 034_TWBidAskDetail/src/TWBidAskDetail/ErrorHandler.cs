/*
 * Two workers that each run a UserControl1 callback (doStatus or ChangeSymbol, with a null
 * argument) on a dedicated thread, once per wake-up. Each thread waits on an auto-reset event that
 * starts signaled, so Start triggers one call at once, and Resume calls made while a call is
 * running collapse into a single further run. Stop signals shutdown, releases the wait and joins
 * the thread.
 */
using System.Linq;
using System.Threading;

namespace TWBidAskDetail
{
    class Widget_VisibleStatus
    {
        private UserControl1 usercontrol;
        private System.Threading.Thread _thread;
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Widget_VisibleStatus(UserControl1 usercontrol)
        {
            this.usercontrol = usercontrol;
        }
        public void Job()
        {
            do
            {
                // Stop sets this event after the shutdown flag, so a waiting thread wakes, makes
                // one last call, then sees the flag and leaves the loop.
                _pauseEvent.WaitOne(Timeout.Infinite);
                usercontrol.doStatus(null);            
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            (_thread = new System.Threading.Thread(Job)).Start();
        }
        public void Resume() {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            // Join blocks the caller until the current callback returns; Start must have run
            // first, since _thread is null before it.
            _thread.Join();
        }
    }
    class Widget_ChangeSymbol
    {
        private UserControl1 usercontrol;
        private System.Threading.Thread _thread;
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Widget_ChangeSymbol(UserControl1 usercontrol)
        {
            this.usercontrol = usercontrol;
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                usercontrol.ChangeSymbol(null);
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            (_thread = new System.Threading.Thread(Job)).Start();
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
