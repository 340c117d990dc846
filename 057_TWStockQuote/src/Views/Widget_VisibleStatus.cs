/*
 * Runs TWStockQuoteView.doStatus on a background thread, once at start and then once per Resume,
 * until Stop is called. An auto-reset pause event gates each pass, and a manual-reset shutdown
 * event ends the loop after the current pass.
 */
using System.Threading;
using System.Runtime.CompilerServices;

namespace TWStockQuote.Views
{   
    #region Widget_VisibleStatus Class
    /// <summary>
    /// 用來檢查使用者是否關閉與重新打開app的功能
    /// </summary>
    class Widget_VisibleStatus
    {        
        private TWStockQuoteView view;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Created signaled, so the first pass runs without waiting for Resume.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true); 

        public Widget_VisibleStatus(TWStockQuoteView view)
        {
            this.view = view;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(-1); // 尚未 Wait, 所以是 Block 的, 但不是鎖死的                 
                this.view.doStatus(null);
            }
            while (!_shutdownEvent.WaitOne(0)); // 沒有關閉, 會持續在背景 Work        
        }

        public void Start()
        {
           _thread = new Thread(new ThreadStart(Job));
           _thread.Start();
        }

        /// <summary>
        /// Several Resume calls made before the loop waits again collapse into one pass, because
        /// the auto-reset event holds only a single signal.
        /// </summary>
        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Must follow Start, since it joins _thread. Setting the pause event wakes a waiting loop,
        /// which runs doStatus one last time before it sees the shutdown signal and exits; Join
        /// blocks until then.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
    #endregion
}
