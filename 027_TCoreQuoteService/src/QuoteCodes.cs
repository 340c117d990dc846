namespace TCoreQuoteService
{
    // The data-type codes of the quote core, as this service sends them with SubQuote/UnsubQuote
    // and gets them back in OnQuoteData. The pieces name one code several ways; every name of a
    // kind has the same value, so a request and its reply (and a sub and its unsub) meet:
    //   1 quote, 2 trade list, 3 price-by-volume, 4 minute bars, 5 day bars, 6 option Greeks,
    //   8 user-defined symbol data, 9 snapshot, 10 minute Greeks/IV/PC ratio,
    //   11 day Greeks/IV/PC ratio, 12 history ticks, 20 per-second Greeks/IV, 700 per-second data.

    public partial class TCoreQuoteService
    {
        /// <summary>The dataType of a history or snapshot reply in QuoteAPI_OnQuoteData.</summary>
        public enum DataContentType
        {
            MatchList = 2,
            PriceList = 3,
            MinK = 4,
            DayK = 5,
            MarketSnapshot = 9,
            MinGreeks = 10,
            DayGreeks = 11,
            TickGreeks = 12,
            SecGreeks = 20,
            SecData = 700,
        }
    }

    public enum eTinkDataType
    {
        Sanp = 9,
        OPT_MinPolling = 10,
        OPT_DayGreeks = 11,
        OPT_HistoryTick = 12,
    }

    public enum DataTypeEnum
    {
        SubSymbolInfo = 8,
        RequestHistoryTick = 12,
    }

    public enum SubUnsubTypeEnum
    {
        Sub = 1,
        Unsub = 2,
    }

    /// <summary>
    /// The request kinds DequeueSubUnsub fills a DataParameters for; each stands for the data
    /// type noted beside it.
    /// </summary>
    public enum EnumTCoreQuoteUpdateDataType
    {
        Stock = 1,                  // quote
        News = 2,                   // trade list
        Announcement = 3,           // price-by-volume
        Volatility = 4,             // minute bars
        SecVol = 5,                 // day bars
        OptionGreeks = 6,
        ImpAndStraddleWeight = 8,   // user-defined symbol data
        TradeGreeks = 10,           // minute Greeks/IV/PC ratio
        TradeGreeksV2 = 11,         // day Greeks/IV/PC ratio
        GreeksPlusATV = 12,         // history ticks
        ImpGkAndStraddleWeight = 20,// per-second Greeks/IV
    }

    /// <summary>DataParameters.SecurityType of a request.</summary>
    public enum EnumQuoteDataSecurityType
    {
        Info = 0,
        Future = 2,
    }

    /// <summary>GreeksConvertToDisplay's nType for a dollar value ("-" when missing).</summary>
    public enum EnumTCoreGreeksType
    {
        ATVDollar = 4,
    }

    /// <summary>The kinds GreeksConvertToDisplay formats, as its nType codes.</summary>
    public static class RootToDisplay
    {
        public enum ConvertType
        {
            Volatility = 1,     // x100
            IV = 3,             // as is, frac decimals
            DayCounter = 3,
            TheoryVal = 4,      // a dollar value
            SpeedGreeks = 6,    // as is, 4 decimals
            Margin = 7,         // 2 decimals, or whole per MarginIsIntegerType
            Delta = 21,         // per DeltaDisplayType
        }
    }
}

namespace Puzzle.Predefine.Enum.Services.Quote
{
    /// <summary>The data-type codes of the queued quote requests (see TCoreQuoteService.QuoteCodes).</summary>
    public static class DataType
    {
        public const int SymbolQuote = 1;
        public const int MatchList = 2;
        public const int GreeksQuote = 6;
        public const int SnapshotSymbolList = 9;
        public const int SecGreeks = 20;
        public const int Sec = 700;
    }

    public static class SubUnsubType
    {
        public const int Sub = 1;
        public const int UnSub = 2;
    }
}

namespace Puzzle.Predefine.Ref
{
    /// <summary>An at-the-money entry of a parity-by-reference request.</summary>
    public class ATMbyRef
    {
    }
}
