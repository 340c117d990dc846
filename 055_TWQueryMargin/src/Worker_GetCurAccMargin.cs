/*
 * Runs the view's margin query on a background thread: once at start, then once per Resume, until
 * Stop ends the loop and joins the thread.
 */
using System;
using System.Threading;

namespace TWQueryMargin
{
    class Worker_GetCurAccMargin : IDisposable
    {
        private UserControl1 View;

        private Thread _thread;
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Initially set so the first pass runs at once; each wait consumes one signal.
        /// </summary>
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_GetCurAccMargin(UserControl1 View)
        {
            this.View = View;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                View.doGetCurAccMargin(null);
            } while (_shutdownEvent.WaitOne(0) == false);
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
            // Wakes a blocked loop, which makes one more query before seeing shutdown.
            _pauseEvent.Set();
            _thread.Join();
        }

        // Implement IDisposable.
        public void Dispose()
        {
            _shutdownEvent.Dispose();
            _pauseEvent.Dispose();
        }
    }
}
