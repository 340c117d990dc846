/*
 * Runs View.doDataUpdate(null) on its own thread, once right after Start and once more per Resume,
 * with extra Resume calls during a run merging into one. Stop sets the shutdown flag, releases the
 * wait so one final update runs, then joins the thread; Start must come first.
 */
using System.Threading;

namespace TWBidAskDetail
{
    public class Worker_DataUpdate
    {
        private UserControl1 View;
        private System.Threading.Thread _thread;
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Worker_DataUpdate(UserControl1 View)
        {
            this.View = View;
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                View.doDataUpdate(null);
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
