using System;
using System.Threading;

namespace TWOptionSpread
{
    /// <summary>
    /// Applies the queued layout visibility changes: each Resume runs doStatus once on this
    /// worker's thread.
    /// </summary>
    class Widget_VisibleStatus : Worker_UpdateQuote
    {
        public Widget_VisibleStatus(TWOptionSpreadControl usercontrol) : base(() => usercontrol.doStatus(null)) { }
    }

    /// <summary>
    /// Copies the quoted spreads onto the shown rows off the quote thread: each Resume runs the
    /// update once; Dispose ends the thread.
    /// </summary>
    class Worker_UpdateQuote : IDisposable
    {
        private Action update;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_UpdateQuote(Action update)
        {
            this.update = update;
        }

        public void Start()
        {
            _thread = new Thread(() =>
            {
                do
                {
                    _pauseEvent.WaitOne(Timeout.Infinite);
                    if (_shutdownEvent.WaitOne(0))
                        break;
                    update();
                }
                while (true);
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Dispose()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
        }
    }

    public static class Guard
    {
        /// <summary>Throws ArgumentNullException with the given name when the value is null.</summary>
        public static void NotNull<T>(this T value, string name) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
