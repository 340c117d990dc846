/*
 * Runs the view's doStatus on a worker thread once after Start and once per Resume, as the
 * auto-reset pause event admits one loop pass per signal.
 */
using System.Linq;
using System.Threading;

namespace TWStockSpread.Views
{
    class Widget_VisibleStatus
    {
        TWStockSpreadView view;
        public Widget_VisibleStatus(TWStockSpreadView view)
        {
            this.view = view;
        }
        private Thread _thread;
        private System.Threading.ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private System.Threading.AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                view.doStatus(null);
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
            // Setting pause after shutdown wakes the waiting loop for one last doStatus, after
            // which it sees the flag and exits so Join returns.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
