/*
 * Runs two background loops, each calling one FQuote method once per signal: DataUpdate or
 * doColumnSizeChange. Each loop waits on an auto-reset pause event, calls its method, then exits
 * if shutdown was signalled. The pause event starts signalled, so Start triggers one call at once
 * and each Resume allows one more. Start must come before Stop, which joins the thread.
 */
using System.Linq;
using System.Windows;
using TCoreAPI;
using System.Threading;
using I4.Framework.Windows.Controls;
using I4.Framework.Windows;
using System.Windows.Threading;
using I4.Framework.Windows.Event;
using System.Windows.Controls;
using System.Linq.Expressions;
using I4.Framework.Business;

namespace TWFutureQuote
{
    internal class Worker_Update
    {
        private FQuote fQuote;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_Update(FQuote fQuote)
        {
            this.fQuote = fQuote;
        }

        public void Job()
        {
            do
            {
                // Auto-reset means each Set releases exactly one pass, so several Resume calls
                // made before this wait collapse into one call.
                _pauseEvent.WaitOne(Timeout.Infinite);

                fQuote.DataUpdate(null);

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
            // Wakes a loop blocked on the pause event; it then makes one last DataUpdate call
            // before seeing shutdown and exiting.
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    public class Widget_ColumnSizeChange
    {
        FQuote view;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_ColumnSizeChange(FQuote view)
        {
            this.view = view;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                view.doColumnSizeChange(null);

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
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
