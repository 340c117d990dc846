/*
 * Runs orderBox.doChange on a dedicated thread once for each Resume signal. The pause event starts
 * signalled, so the first call runs right after Start. Resumes that arrive during a run combine
 * into one further run. Stop wakes the loop, which makes one last call and exits, and Start must
 * have been called first.
 */
using System.Threading;

namespace TWFlashOrderStop
{
    internal class Widget_ChangeSymbol
    {
        private OrderBox orderBox;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_ChangeSymbol(OrderBox orderBox)
        {
            this.orderBox = orderBox;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                orderBox.doChange(null);
            }
            while (!_shutdownEvent.WaitOne(0));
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
            // Blocks the caller until the final doChange call returns.
            _thread.Join();
        }
    }
}
