namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// Kind of instrument. The parts spell the same kind several ways; each spelling is an alias
    /// of one value, so all callers keep one meaning.
    /// </summary>
    public enum SymbolType
    {
        None = 0,
        Unknown = None,
        Unknow = None,
        NON = None,
        Default = None,
        /// <summary>A "TC." symbol of no recognised kind (027).</summary>
        TC = None,

        Stock = 1,
        STOCK = Stock,
        S = Stock,
        /// <summary>Account type "S" in the order service (026) and the stock filter of 062.</summary>
        StockFutures = Stock,

        Future = 2,
        Futures = Future,
        FUTURE = Future,
        F = Future,
        /// <summary>"TC.F" symbols in 003.</summary>
        StockFuture = Future,
        /// <summary>Account type "F" in the order service (026).</summary>
        SharesFutures = Future,

        Option = 3,
        Options = Option,
        OPTION = Option,
        O = Option,
        /// <summary>"TC.O" symbols in 003.</summary>
        StockOption = Option,
        /// <summary>Account type "O" in the order service (026).</summary>
        OptionOptions = Option,

        Warrant = 4,
        IndexFutures = 5,
        INDEX = 6,
        CASH = 7,
        DCE_OPTION = 8,
        History = 9,
    }

    public enum CallPutTypeEnum
    {
        None = 0,
        Call,
        Put,
    }
}
