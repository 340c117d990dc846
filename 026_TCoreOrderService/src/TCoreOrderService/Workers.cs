using System.Threading;

namespace TCoreOrderService
{
    /// <summary>
    /// A background thread that runs one job per Resume. The pause event starts signalled, so the
    /// first pass runs at once; Resumes raised while a pass runs fold into one more pass.
    /// </summary>
    public abstract class ServiceWorker
    {
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        protected readonly TCoreOrderService service;

        protected ServiceWorker(TCoreOrderService service)
        {
            this.service = service;
        }

        protected abstract void DoWork();

        public void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                DoWork();
            }
        }

        public void Start()
        {
            new Thread(Job) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }
    }

    /// <summary>Announces the working (leaves) quantities of the orders: FireLeavesQty.</summary>
    public class LeavesQtyWorker : ServiceWorker
    {
        public LeavesQtyWorker(TCoreOrderService service) : base(service) { }

        protected override void DoWork()
        {
            TCoreOrderService.FireLeavesQty(service);
        }
    }

    /// <summary>Reads the queued position updates of the trade API (the group ones when bGroup).</summary>
    public class PositionUpdateWorker : ServiceWorker
    {
        private readonly bool bGroup, bComb;

        public PositionUpdateWorker(TCoreOrderService service, bool bGroup) : this(service, bGroup, false) { }

        protected PositionUpdateWorker(TCoreOrderService service, bool bGroup, bool bComb) : base(service)
        {
            this.bGroup = bGroup;
            this.bComb = bComb;
        }

        protected override void DoWork()
        {
            TCoreOrderService.DoPositionUpdate(service, bGroup, bComb);
        }
    }

    /// <summary>Reads the queued combination position updates of the trade API.</summary>
    public class CombPositionUpdateWorker : PositionUpdateWorker
    {
        public CombPositionUpdateWorker(TCoreOrderService service, bool bGroup) : base(service, bGroup, true) { }
    }

    /// <summary>Turns the queued strategy order reports into strategy reports: FetchStrategyReport.</summary>
    public class StrategyReportWorker : ServiceWorker
    {
        public StrategyReportWorker(TCoreOrderService service) : base(service) { }

        protected override void DoWork()
        {
            service.FetchStrategyReport();
        }
    }
}
