using System;
using System.Threading;

namespace TCoreQuoteService
{
    /// <summary>
    /// Sends the queued subscribe and unsubscribe requests: each Resume lets one pass of
    /// DequeueSubUnsub drain SubUnsubQueue on the worker's own thread.
    /// </summary>
    class Worker
    {
        private readonly Action pass;
        private Thread _thread;
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(false);

        public Worker(TCoreQuoteService service) : this(() => service.DequeueSubUnsub(service)) { }

        protected Worker(Action pass)
        {
            this.pass = pass;
        }

        private void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                try
                {
                    pass();
                }
                catch (Exception ex)
                {
                    // A failed pass is logged; the next Resume runs another.
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }
        }

        public void Start()
        {
            (_thread = new Thread(Job) { IsBackground = true }).Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }
    }

    /// <summary>
    /// Publishes the coalesced quote (or, with bGreeks, Greeks) updates: each Resume lets one
    /// pass of DoQuoteUpdate run on the worker's own thread.
    /// </summary>
    class QuoteUpdateWorker : Worker
    {
        public QuoteUpdateWorker(TCoreQuoteService service, bool bGreeks) : base(() => service.DoQuoteUpdate(service, bGreeks)) { }
    }
}
