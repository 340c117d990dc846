using Puzzle.Predefine.Enum.Services.Order;

namespace TCoreOrderService
{
    /// <summary>
    /// Exec types of the trade core's order reports (RPTExecutionReport.ExecType): 0 new, 4 partly
    /// filled, 5 filled, 6 replaced, 8 rejected, 10 cancelled, 12 a note; the end states are the
    /// ones ExecutionReport counts as no longer changeable (3, 5, 7, 8, 10, 11, 12, 15, 18).
    /// </summary>
    public enum TCoreExecType
    {
        New = 0,
        PendingCancel = 1,
        ConditionPending = 2,
        DoneForDay = 3,
        PartialFill = 4,
        Completed = 5,
        Replaced = 6,
        Expired = 7,
        Rejected = 8,
        PendingAmend = 9,
        Canceled = 10,
        Held = 11,
        Queued = 13,
        QueuedAmend = 14,
        ReqRejected = 15,
        ConditionSent = 16,
        ConditionTouched = 17,
        Suspended = 18,
        ConditionAmended = 19,
        ConditionOn = 20,
    }

    /// <summary>The exec types a strategy order's reports are tested against.</summary>
    public static class ExecutionReportHandler
    {
        public enum ExecType
        {
            New = TCoreExecType.New,
            PendingCancel = TCoreExecType.PendingCancel,
            PartialFill = TCoreExecType.PartialFill,
            Filled = TCoreExecType.Completed,
            Replace = TCoreExecType.Replaced,
            Rejected = TCoreExecType.Rejected,
            Cancelled = TCoreExecType.Canceled,
            /// <summary>A strategy child order not yet sent to the market.</summary>
            Creating = 21,
            TcoreSlipageCancel = 22,
            LimitQtyPartialFillCancel = 23,
        }
    }

    /// <summary>The exec type a strategy order as a whole shows (MakeStrategyExecType).</summary>
    public enum EnumExecType
    {
        ExecPartTrade = TCoreExecType.PartialFill,
        ExecTrade = TCoreExecType.Completed,
        ExecRejected = TCoreExecType.Rejected,
        ExecCanceled = TCoreExecType.Canceled,
    }

    /// <summary>Exec types of a strategy order's reports.</summary>
    public static class TSReportExecType
    {
        public const int trsetFilled = (int)TCoreExecType.Completed;
        public const int trsetReplace = (int)TCoreExecType.Replaced;
    }

    /// <summary>
    /// Position effects of an order report (RPTExecutionReport.PositionEffect), the codes
    /// GetTCorePositionEffect sends: 0 open, 1 close yesterday, 3 close today, 4 close, 5 close
    /// yesterday then today, 6 paired open.
    /// </summary>
    public enum EOpenCloseRule
    {
        Open = 0,
        CloseYD = 1,
        CloseToady = 3,
        Close = 4,
        RollCloseYDRollOpenToday = 5,
        FOK = 6,
        Cover = 7,
        Arbitrage = 8,
        BorrowStock = 9,
    }

    /// <summary>Position effects of a strategy order's reports; entry and exit as EOpenCloseRule.</summary>
    public enum TSPositionEffect
    {
        tspeEntry = EOpenCloseRule.Open,
        tspeExit = EOpenCloseRule.Close,
        tspeExitFIFO = EOpenCloseRule.CloseYD,
        tspeExitLIFO = EOpenCloseRule.CloseToady,
        tspeEntryDropCopySent = 10,
        tspeExitDropCopySent = 11,
        tspeShort = 12,
        tspeLong = 13,
        tspeOpenLongCloseShort = 14,
    }

    /// <summary>Return codes of the trade API's NewOrder2.</summary>
    public enum TCoreRetCode
    {
        TC_SUCCESS = 0,
        /// <summary>Accepted; the core sends the order again itself.</summary>
        TC_AFFECT_ORDER_RETRY = 1,
    }

    /// <summary>
    /// Order types as OrderData carries them (Puzzle OrderType), and the ones only the order
    /// boxes send (300).
    /// </summary>
    public enum OrderTypeEnum
    {
        OrderTypeEnum_stop = OrderType.STOP,
        OrderTypeEnum_stop_limit = OrderType.STOPLIMIT,
        OrderTypeEnum_marketablelimit = OrderType.MTL,
        OrderTypeEnum_marketablelimit_open = 301,
    }

    /// <summary>Account data kinds the service asks the trade API for (QueryAccountData).</summary>
    public enum AccountDataType
    {
        /// <summary>Positions, today's and those held from before (answered as data kind 7).</summary>
        atHistUnSettledDay = 7,
        /// <summary>Combination positions (data kind 8).</summary>
        atSpreadHistUnSettledDay = 8,
        /// <summary>Closed positions not yet settled (data kind 12).</summary>
        atSpreadClosedUnSettledDay = 12,
    }

    /// <summary>General queries of the trade API (GeneralQuery index).</summary>
    public enum TCTradeAPIExRequestType
    {
        trUnclosedPosition = 1,
    }

    /// <summary>Which position set a position command is for.</summary>
    public enum PositionType
    {
        OrgPos = 0,
        AggrPos = 1,
    }

    /// <summary>Account data kinds of the group, strategy, simulated and spread positions.</summary>
    public static class I4Define
    {
        public enum I4Request
        {
            QueryGrpAccPositions = 33,
            QueryStrategyPosition = 34,
            QuerySimPosition = 35,
            QueryPositionSpr = 36,
        }
    }
}
