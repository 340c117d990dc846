using System.Threading;

namespace TWWatchList
{
    /// <summary>
    /// The watch list's visibility worker: runs FQuote.doStatus once at Start and once more after
    /// each Resume, on its own (background) thread.
    /// </summary>
    class Widget_VisibleStatus
    {
        private readonly FQuote fQuote;
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_VisibleStatus(FQuote fQuote)
        {
            this.fQuote = fQuote;
        }

        private void Job()
        {
            while (_pauseEvent.WaitOne(Timeout.Infinite))
            {
                fQuote.doStatus(null);
            }
        }

        public void Start()
        {
            new Thread(Job) { IsBackground = true }.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }
    }
}
