/*
 * Calls MainControl.doStatus on a background thread, one pass per Resume; Stop ends the loop and
 * waits for the thread.
 */
using System.Linq;

namespace TWBatchOrderBox
{
    class Widget_VisibleStatus
    {
        MainControl mainControl;

        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.Thread _thread;
        /// <summary>
        /// Starts signaled, so the first pass needs no Resume; Resume calls made before a wait
        /// merge into one pass.
        /// </summary>
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);


        public Widget_VisibleStatus(MainControl mainControl)
        {
            this.mainControl = mainControl;
        }

        public void Job()
        {
            do 
            { 
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);

                mainControl.doStatus(null);

            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new System.Threading.Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            // Wakes a blocked loop, which makes one more doStatus call before exiting.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
