namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Side of an order. Buy is 0 and Sell is 1, as the order service counts them ("0买1卖").
    /// </summary>
    public enum BSType
    {
        Buy = 0,
        B = Buy,
        BUY = Buy,
        BuyValue = Buy,

        Sell = 1,
        S = Sell,
        SELL = Sell,
        SellValue = Sell,

        STRATEGY = 2,
    }

    /// <summary>
    /// Position effect of an order or fill. Undefined (-1) means none was read.
    /// </summary>
    public enum OpenCloseType
    {
        Undefined = -1,

        Auto = 0,
        Automatic = Auto,
        OpenCloseType_Auto = Auto,

        Open = 1,
        New = Open,
        NEW = Open,
        OpenClose_Open = Open,
        ThostFtdcOffsetFlagType_THOST_FTDC_OF_Open = Open,

        Close = 2,
        Closing = Close,
        ThostFtdcOffsetFlagType_THOST_FTDC_OF_Close = Close,

        CloseToday = 3,
        OpenCloseType_CloseToday = CloseToday,

        CloseYesterday = 4,
        ThostFtdcOffsetFlagType_THOST_FTDC_OF_CloseYesterday = CloseYesterday,

        DayTrade = 5,
        DayTrading = DayTrade,
        DayTradeClose = 6,

        CoveredFlagOpen = 7,
        CoveredFlag_Open = CoveredFlagOpen,
        CoveredFlagClose = 8,
        CoveredFlag_Close = CoveredFlagClose,

        CloseAll = 9,
        Cover = 10,
        Arbitrage = 11,
        BorrowStock = 12,
        OpenReverse = 13,
        OpenLong = 14,
        OpenShort = 15,
        ShsortLong = 16,
        STOCK = 17,
        ThostFtdcOffsetFlagType_THOST_FTDC_OF_ForceClose = 18,
        ThostFtdcOffsetFlagType_THOST_FTDC_OF_CloseToday = 19,
        ThostFtdcOffsetFlagType_THOST_FTDC_OF_ForceCloseReserve = 20,
        OpenCloseType_CloseYesterdayToday = 21,
        OpenCloseType_CancelExternal = 22,
        OpenCloseType_PairOpen = 23,
    }

    /// <summary>
    /// A single trading account, or a group that orders for its SubAccounts.
    /// </summary>
    public enum AccountGroupType
    {
        Account = 0,
        SingleAccount = Account,
        TradeAccount = Account,
        Single = Account,
        GeneralGroup = Account,

        Group = 1,
        GroupAccount = Group,
        GroupType = Group,
        CombAccount = Group,
        CombineAccount = Group,
        Aggregate = Group,
        HistogramGroup = Group,
        SubAccount = Group,
        Type1 = Group,
    }

    /// <summary>
    /// How a group account splits its orders; the values are the trading core's codes (10, 11,
    /// 21-24), under both names the order service uses for each.
    /// </summary>
    public enum GrpAcctOrdTypeType
    {
        Multiplier = 0,

        Pending = 10,
        AllocationGroup = Pending,
        Homologous = 11,
        PerformActualAccounting = Homologous,
        Margin = 21,
        PartialSplitOrder = Margin,
        MarginB = 22,
        AverageSplitOrder = MarginB,
        MarginC = 23,
        FixedSplitOrder = MarginC,
        MarginD = 24,
        ProportionalSplitOrder = MarginD,
    }

    /// <summary>
    /// Which query a BalanceMargin record came from.
    /// </summary>
    public enum MarginDataType
    {
        BalanceMargin = 0,
        DayMargin,
        IntervalMargin,
        QueryAccountMarginData,
    }

    /// <summary>
    /// Combination order type of a spread order; the order service passes the value to the
    /// trading core as its code.
    /// </summary>
    public enum SpreadType
    {
    }

    /// <summary>
    /// One member account of a group account.
    /// </summary>
    public class SubAccount
    {
        public string BrokerId { get; set; }

        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public string AccountType { get; set; }

        /// <summary>Order quantity, or multiplier, of this member in a group order.</summary>
        public int QtyOrMultiplier { get; set; }

        public GrpAcctOrdTypeType GrpAcctOrdType { get; set; }
    }
}
