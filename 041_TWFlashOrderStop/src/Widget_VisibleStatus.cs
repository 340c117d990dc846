/*
 * Same loop as the symbol-change worker, but it calls orderBox.doStatus. An initially signalled
 * pause event triggers one call at Start, and each later Resume triggers another. Stop sets
 * shutdown and then the pause event so a waiting loop wakes, makes one final call, and exits. Stop
 * joins the thread, so it needs a prior Start.
 */
using System.Threading;

namespace TWFlashOrderStop
{
    internal class Widget_VisibleStatus
    {
        private OrderBox orderBox;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_VisibleStatus(OrderBox orderBox)
        {
            this.orderBox = orderBox;
        }

        public void Job()
        {
            do
            {
                // AutoResetEvent resets itself on release, so the loop sleeps again until the next
                // Resume.
                _pauseEvent.WaitOne(Timeout.Infinite);
                orderBox.doStatus(null);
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
            _thread.Join();
        }
    }
}
