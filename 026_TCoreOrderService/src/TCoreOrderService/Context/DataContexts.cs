using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;

namespace TCoreOrderService
{
    /// <summary>
    /// An event fed to the service's work set or report store. The store hands Key and Value to
    /// the task registered for the context's own type, so each kind of message has a type of its
    /// own below.
    /// </summary>
    public abstract class DataContext : EPDedicatedEventBase
    {
        public override string Key { get; set; }

        public override object Value { get; set; }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    // Work set (OnReportWorkSetTask): what comes from the trade API and the orders to send.
    public class PositionCommandWorkSetContext : DataContext { }
    public class OrderCommandWorkSetContext : DataContext { }
    public class MarginCommandWorkSetContext : DataContext { }
    public class ExecutionReportWorkSetDataContext : DataContext { }
    public class FilledReportWorkSetDataContext : DataContext { }
    public class StrategyReportWorkSetDataContext : DataContext { }
    public class SpreadReportWorkSetDataContext : DataContext { }
    public class ExerciseDataWorkSetDataContext : DataContext { }
    public class CombReportDataWorkSetDataContext : DataContext { }
    public class ClosedPositionDataWorkSetDataContext : DataContext { }
    public class LockReportDataWorkSetDataContext : DataContext { }

    // Report store (OnReportStoreTask): what is stored and replayed, and the queries for it.
    public class ReportCommandContext : DataContext { }
    public class ReportResetContext : DataContext { }
    public class PositionCommandStoreContext : DataContext { }
    public class MarginCommandStoreContext : DataContext { }
    public class ExecutionReportStoreDataContext : DataContext { }
    public class FilledReportStoreDataContext : DataContext { }
    public class StrategyReportStoreDataContext : DataContext { }
    public class SpreadReportStoreDataContext : DataContext { }
    public class ExerciseDataStoreDataContext : DataContext { }
    public class ExerciseCommandContext : DataContext { }
    public class CombReportDataStoreDataContext : DataContext { }
    public class CombReportCommandContext : DataContext { }
    public class ClosedPositionDataStoreDataContext : DataContext { }
    public class ClosedPositionCommandContext : DataContext { }
    public class LockReportDataStoreDataContext : DataContext { }
    public class LockReportCommandContext : DataContext { }
}

namespace TCoreOrderService.Context
{
    /// <summary>A hedge pool report on its way through the work set to the report store.</summary>
    public class HedgePoolCommandWorkSetContext : global::TCoreOrderService.DataContext { }
}
