/*
 * Plain mutable row types that carry history, bar and volatility figures from the quote service to
 * its callers. The constructors fill only the raw numbers they take, and several types have no
 * constructor of their own, so every text, flag and unlisted figure starts at its default (null,
 * false or 0) until the service assigns it. MatchListData and DayKData reuse the SecData and
 * MinKData layouts unchanged. The volatility rows form a chain: VolatilityLevels holds the IV
 * levels, GreeksLevels adds the Greeks figures, and VolData and SecGreeksData add their own
 * extras. HistoryTickData branches off VolatilityLevels and declares its Greeks-like fields again.
 * No member checks or converts a value.
 */
using System;

namespace Puzzle.Predefine.Domains.Services.Quote
{
    // The rows the quote service (TCoreQuoteService) reads out of its cached history replies.
    // Prices and volatilities are longs scaled by 10^10 (long.MinValue: no value); each *String is
    // the display text the service formats for it.

    /// <summary>A trade of the per-second series (Get1SecData).</summary>
    public class SecData
    {
        /// <summary>
        /// The arguments follow the property order. Still, ask, bid and tradingPrice are adjacent
        /// longs, and date, filledTime and itemIndex are adjacent ints, so a swapped argument
        /// compiles and silently lands in the wrong field.
        /// </summary>
        public SecData(string symbol, long ask, long bid, long tradingPrice, int date, int filledTime, int itemIndex, long tradeQuantity, long tradeVolume)
        {
            Symbol = symbol;
            Ask = ask;
            Bid = bid;
            TradingPrice = tradingPrice;
            Date = date;
            FilledTime = filledTime;
            ItemIndex = itemIndex;
            TradeQuantity = tradeQuantity;
            TradeVolume = tradeVolume;
        }

        public string Symbol { get; set; }
        public long Ask { get; set; }
        public long Bid { get; set; }
        public long TradingPrice { get; set; }
        /// <summary>
        /// Not a constructor parameter, so it is null after construction. Nothing ties it to
        /// TradingPrice, so changing the price later leaves this text stale until it is reassigned.
        /// </summary>
        public string TradingPriceString { get; set; }
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public int ItemIndex { get; set; }
        /// <summary>
        /// Both are longs here, whereas PriceListData keeps its quantities as ints.
        /// </summary>
        public long TradeQuantity { get; set; }
        public long TradeVolume { get; set; }
    }

    /// <summary>A trade of the trade list (GetMatchListData).</summary>
    public class MatchListData : SecData
    {
        /// <summary>
        /// Adds no member and forwards every argument in the same order, so a MatchListData can go
        /// anywhere a SecData is accepted.
        /// </summary>
        public MatchListData(string symbol, long ask, long bid, long tradingPrice, int date, int filledTime, int itemIndex, long tradeQuantity, long tradeVolume)
            : base(symbol, ask, bid, tradingPrice, date, filledTime, itemIndex, tradeQuantity, tradeVolume)
        {
        }
    }

    /// <summary>Volume traded at one price (GetPriceListData).</summary>
    public class PriceListData
    {
        /// <summary>
        /// The three quantities are ints and are stored as given; nothing checks how UpQuantity and
        /// DnQuantity relate to Quantity.
        /// </summary>
        public PriceListData(string symbol, long price, int quantity, int upQuantity, int dnQuantity)
        {
            Symbol = symbol;
            Price = price;
            Quantity = quantity;
            UpQuantity = upQuantity;
            DnQuantity = dnQuantity;
        }

        public string Symbol { get; set; }
        public long Price { get; set; }
        /// <summary>
        /// Null after construction, like every text in these rows, until the service formats Price
        /// into it.
        /// </summary>
        public string PriceString { get; set; }
        public int Quantity { get; set; }
        public int UpQuantity { get; set; }
        public int DnQuantity { get; set; }
    }

    /// <summary>A minute bar (GetMinKData).</summary>
    public class MinKData
    {
        /// <summary>
        /// After symbol, the parameters come in alphabetical order (close, date, downTick,
        /// downVolume, high, itemIndex, low, open, time, …), not in the properties'
        /// open-high-low-close order. Ten of the thirteen are longs, so passing open where close
        /// belongs still compiles; named arguments avoid that.
        /// </summary>
        public MinKData(string symbol, long close, int date, long downTick, long downVolume, long high, int itemIndex, long low, long open, int time, long unchVolume, long upTick, long upVolume, long volume)
        {
            Symbol = symbol;
            Close = close;
            Date = date;
            DownTick = downTick;
            DownVolume = downVolume;
            High = high;
            ItemIndex = itemIndex;
            Low = low;
            Open = open;
            Time = time;
            UnchVolume = unchVolume;
            UpTick = upTick;
            UpVolume = upVolume;
            Volume = volume;
        }

        public string Symbol { get; set; }
        public long Open { get; set; }
        public long High { get; set; }
        public long Low { get; set; }
        public long Close { get; set; }
        /// <summary>
        /// The four price texts are not set by the constructor and stay null until assigned.
        /// </summary>
        public string OpenString { get; set; }
        public string HighString { get; set; }
        public string LowString { get; set; }
        public string CloseString { get; set; }
        public int Date { get; set; }
        public int Time { get; set; }
        public int ItemIndex { get; set; }
        public long Volume { get; set; }
        /// <summary>
        /// TotalVolume is not a constructor parameter and starts at 0, even though Volume is filled
        /// at construction.
        /// </summary>
        public long TotalVolume { get; set; }
        public long UpTick { get; set; }
        public long DownTick { get; set; }
        public long UpVolume { get; set; }
        public long DownVolume { get; set; }
        public long UnchVolume { get; set; }
        /// <summary>
        /// Starts false; the constructor never sets it.
        /// </summary>
        public bool IsLast { get; set; }
    }

    /// <summary>A day bar (GetDayKData).</summary>
    public class DayKData : MinKData
    {
        /// <summary>
        /// Forwards every argument unchanged, so a day bar keeps the minute bar's alphabetical
        /// parameter order, including the time argument.
        /// </summary>
        public DayKData(string symbol, long close, int date, long downTick, long downVolume, long high, int itemIndex, long low, long open, int time, long unchVolume, long upTick, long upVolume, long volume)
            : base(symbol, close, date, downTick, downVolume, high, itemIndex, low, open, time, unchVolume, upTick, upVolume, volume)
        {
        }
    }

    /// <summary>The implied-volatility levels every volatility row carries.</summary>
    public class VolatilityLevels
    {
        /// <summary>
        /// With only the default constructor, every level starts at 0, not at the long.MinValue
        /// no-value marker, and every text starts null. A row that is only partly filled therefore
        /// reads as zero rather than as missing.
        /// </summary>
        public string Symbol { get; set; }
        public int Date { get; set; }
        public int Time { get; set; }
        /// <summary>
        /// Also declared on MinKData; the bar and volatility hierarchies share no base, so each
        /// copy is separate.
        /// </summary>
        public bool IsLast { get; set; }
        /// <summary>
        /// Each level and its text are independent properties, so setting one does not update the
        /// other.
        /// </summary>
        public long MIV { get; set; }
        public string MIVString { get; set; }
        public long BIV { get; set; }
        public string BIVString { get; set; }
        public long SIV { get; set; }
        public string SIVString { get; set; }
        public long CRIV1 { get; set; }
        public string CRIV1String { get; set; }
        public long CRIV2 { get; set; }
        public string CRIV2String { get; set; }
        public long CIIV1 { get; set; }
        public string CIIV1String { get; set; }
        public long CIIV2 { get; set; }
        public string CIIV2String { get; set; }
        public long CIIV3 { get; set; }
        public string CIIV3String { get; set; }
        public long PRIV1 { get; set; }
        public string PRIV1String { get; set; }
        public long PRIV2 { get; set; }
        public string PRIV2String { get; set; }
        public long PIIV1 { get; set; }
        public string PIIV1String { get; set; }
        public long PIIV2 { get; set; }
        public string PIIV2String { get; set; }
        public long PIIV3 { get; set; }
        public string PIIV3String { get; set; }
    }

    /// <summary>The Greeks figures minute, day and per-second volatility rows share.</summary>
    public class GreeksLevels : VolatilityLevels
    {
        /// <summary>
        /// VolData and SecGreeksData inherit these figures together with the IV levels.
        /// HistoryTickData does not, so a method taking GreeksLevels cannot accept a history tick.
        /// </summary>
        public long ATV { get; set; }
        /// <summary>
        /// ATV has two texts, and so does Straddle further down. Each text is assigned on its own,
        /// and either can stay null while the number is set.
        /// </summary>
        public string ATVDollarString { get; set; }
        public string ATVString { get; set; }
        public long CIV10D { get; set; }
        public string CIV10DString { get; set; }
        public long CIV25D { get; set; }
        public string CIV25DString { get; set; }
        public long CSkew { get; set; }
        public string CSkewString { get; set; }
        public long CTR { get; set; }
        public string CTRString { get; set; }
        /// <summary>
        /// CallDString and PutDString have no numeric partner in this class. The numbers live in
        /// the subclasses, as decimals in VolData and as longs in SecGreeksData.
        /// </summary>
        public string CallDString { get; set; }
        public long D25CStraddle { get; set; }
        public string D25CStraddleString { get; set; }
        public long D25CTV { get; set; }
        public string D25CTVString { get; set; }
        public long D25FCIV { get; set; }
        public string D25FCIVString { get; set; }
        public long D25FPIV { get; set; }
        public string D25FPIVString { get; set; }
        public long D25PStraddle { get; set; }
        public string D25PStraddleString { get; set; }
        public long D25PTV { get; set; }
        public string D25PTVString { get; set; }
        public long FIV { get; set; }
        public string FIVString { get; set; }
        public long PIV10D { get; set; }
        public string PIV10DString { get; set; }
        public long PIV25D { get; set; }
        public string PIV25DString { get; set; }
        public long PSkew { get; set; }
        public string PSkewString { get; set; }
        public long PTR { get; set; }
        public string PTRString { get; set; }
        public string PutDString { get; set; }
        public long RCTR { get; set; }
        public string RCTRString { get; set; }
        public long RPTR { get; set; }
        public string RPTRString { get; set; }
        public long Straddle { get; set; }
        /// <summary>
        /// Like ATVDollarString, this is a second text for one figure; nothing derives either from
        /// the long.
        /// </summary>
        public string StraddleDollarString { get; set; }
        public string StraddleString { get; set; }
    }

    /// <summary>A minute or day row of Greeks, IV or put/call ratio (Get*GreeksData, Get*IvData, Get*PCRatioData).</summary>
    public class VolData : GreeksLevels
    {
        /// <summary>
        /// CallD, IV, PCOIRatio, PCVolRatio and PutD are decimals, unlike the long levels of the
        /// base classes. The two ratios have no display text here.
        /// </summary>
        public decimal CallD { get; set; }
        public long CallOI { get; set; }
        public long CallVol { get; set; }
        /// <summary>
        /// Separate from MinKData's Close, since VolData does not derive from the bar types; its
        /// text is likewise its own property.
        /// </summary>
        public long Close { get; set; }
        public string CloseString { get; set; }
        public decimal IV { get; set; }
        public string IVString { get; set; }
        /// <summary>
        /// ItemIndex is declared separately here, on SecData, MinKData and HistoryTickData, so no
        /// shared base exposes it.
        /// </summary>
        public int ItemIndex { get; set; }
        public decimal PCOIRatio { get; set; }
        public decimal PCVolRatio { get; set; }
        public decimal PutD { get; set; }
        public long PutOI { get; set; }
        public long PutVol { get; set; }
    }

    /// <summary>A per-second Greeks or IV row (Get1SecGreeksData, Get1SecIvData).</summary>
    public class SecGreeksData : GreeksLevels
    {
        /// <summary>
        /// Here CallD and PutD are longs, though VolData declares them as decimals and both inherit
        /// the same CallDString and PutDString. Code handling both row types cannot read these
        /// numbers through GreeksLevels.
        /// </summary>
        public long CallD { get; set; }
        public long PutD { get; set; }
        /// <summary>
        /// A single long volatility with its text, in place of VolData's decimal IV.
        /// </summary>
        public long Volatility { get; set; }
        public string VolatilityString { get; set; }
    }

    /// <summary>A history tick with its volatility figures (GetHistoryTickData).</summary>
    public class HistoryTickData : VolatilityLevels
    {
        /// <summary>
        /// These ATV figures are HistoryTickData's own declarations, not the GreeksLevels ones,
        /// because this class derives from VolatilityLevels directly.
        /// </summary>
        public long ATV { get; set; }
        public string ATVDollarString { get; set; }
        public string ATVString { get; set; }
        public long CPIV { get; set; }
        public string CPIVString { get; set; }
        public long CallD { get; set; }
        public string CallDString { get; set; }
        public long Delta { get; set; }
        public string DeltaString { get; set; }
        /// <summary>
        /// Same as VolData's ItemIndex but declared again, as no common base carries it.
        /// </summary>
        public int ItemIndex { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public long PutD { get; set; }
        public string PutDString { get; set; }
        public long TV { get; set; }
        public string TVString { get; set; }
        /// <summary>
        /// A trade price inside a volatility row; it is unrelated to SecData's TradingPrice, and
        /// its text is likewise left for the service to fill.
        /// </summary>
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public long Volatility { get; set; }
        public string VolatilityString { get; set; }
        public long YATV { get; set; }
        public string YATVString { get; set; }
        public long YTV { get; set; }
        public string YTVString { get; set; }
    }

    /// <summary>
    /// A user-defined symbol's figures (OnUserDefineData): ten values each of RTHV, price, HV,
    /// GVX, HV_YZ, HV_EWMA and RTRV, with their display texts.
    /// </summary>
    public class UserDefineData
    {
        /// <summary>
        /// Only Product and Symbol are set. Date, Time and all seventy figures (seven groups of
        /// ten) start at 0, and every text starts null.
        /// </summary>
        public UserDefineData(string product, string symbol)
        {
            Product = product;
            Symbol = symbol;
        }

        public string Product { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// Date and Time are longs here, whereas the other rows use ints for both.
        /// </summary>
        public long Date { get; set; }
        public long Time { get; set; }
        /// <summary>
        /// Each group is ten numbered properties rather than an array, so code walking the values
        /// must name each one. Widening a group means adding both a long and its text.
        /// </summary>
        public long RTHV1 { get; set; }
        public long RTHV2 { get; set; }
        public long RTHV3 { get; set; }
        public long RTHV4 { get; set; }
        public long RTHV5 { get; set; }
        public long RTHV6 { get; set; }
        public long RTHV7 { get; set; }
        public long RTHV8 { get; set; }
        public long RTHV9 { get; set; }
        public long RTHV10 { get; set; }
        public string RTHV1String { get; set; }
        public string RTHV2String { get; set; }
        public string RTHV3String { get; set; }
        public string RTHV4String { get; set; }
        public string RTHV5String { get; set; }
        public string RTHV6String { get; set; }
        public string RTHV7String { get; set; }
        public string RTHV8String { get; set; }
        public string RTHV9String { get; set; }
        public string RTHV10String { get; set; }
        /// <summary>
        /// Price1 to Price10 pair with Price1String to Price10String by number; nothing links a
        /// value to its text.
        /// </summary>
        public long Price1 { get; set; }
        public long Price2 { get; set; }
        public long Price3 { get; set; }
        public long Price4 { get; set; }
        public long Price5 { get; set; }
        public long Price6 { get; set; }
        public long Price7 { get; set; }
        public long Price8 { get; set; }
        public long Price9 { get; set; }
        public long Price10 { get; set; }
        public string Price1String { get; set; }
        public string Price2String { get; set; }
        public string Price3String { get; set; }
        public string Price4String { get; set; }
        public string Price5String { get; set; }
        public string Price6String { get; set; }
        public string Price7String { get; set; }
        public string Price8String { get; set; }
        public string Price9String { get; set; }
        public string Price10String { get; set; }
        /// <summary>
        /// HV, GVX, HV_YZ, HV_EWMA and RTRV follow the same pattern: ten longs, then ten texts in
        /// the same numbering.
        /// </summary>
        public long HV1 { get; set; }
        public long HV2 { get; set; }
        public long HV3 { get; set; }
        public long HV4 { get; set; }
        public long HV5 { get; set; }
        public long HV6 { get; set; }
        public long HV7 { get; set; }
        public long HV8 { get; set; }
        public long HV9 { get; set; }
        public long HV10 { get; set; }
        public string HV1String { get; set; }
        public string HV2String { get; set; }
        public string HV3String { get; set; }
        public string HV4String { get; set; }
        public string HV5String { get; set; }
        public string HV6String { get; set; }
        public string HV7String { get; set; }
        public string HV8String { get; set; }
        public string HV9String { get; set; }
        public string HV10String { get; set; }
        public long GVX1 { get; set; }
        public long GVX2 { get; set; }
        public long GVX3 { get; set; }
        public long GVX4 { get; set; }
        public long GVX5 { get; set; }
        public long GVX6 { get; set; }
        public long GVX7 { get; set; }
        public long GVX8 { get; set; }
        public long GVX9 { get; set; }
        public long GVX10 { get; set; }
        public string GVX1String { get; set; }
        public string GVX2String { get; set; }
        public string GVX3String { get; set; }
        public string GVX4String { get; set; }
        public string GVX5String { get; set; }
        public string GVX6String { get; set; }
        public string GVX7String { get; set; }
        public string GVX8String { get; set; }
        public string GVX9String { get; set; }
        public string GVX10String { get; set; }
        public long HV_YZ1 { get; set; }
        public long HV_YZ2 { get; set; }
        public long HV_YZ3 { get; set; }
        public long HV_YZ4 { get; set; }
        public long HV_YZ5 { get; set; }
        public long HV_YZ6 { get; set; }
        public long HV_YZ7 { get; set; }
        public long HV_YZ8 { get; set; }
        public long HV_YZ9 { get; set; }
        public long HV_YZ10 { get; set; }
        public string HV_YZ1String { get; set; }
        public string HV_YZ2String { get; set; }
        public string HV_YZ3String { get; set; }
        public string HV_YZ4String { get; set; }
        public string HV_YZ5String { get; set; }
        public string HV_YZ6String { get; set; }
        public string HV_YZ7String { get; set; }
        public string HV_YZ8String { get; set; }
        public string HV_YZ9String { get; set; }
        public string HV_YZ10String { get; set; }
        public long HV_EWMA1 { get; set; }
        public long HV_EWMA2 { get; set; }
        public long HV_EWMA3 { get; set; }
        public long HV_EWMA4 { get; set; }
        public long HV_EWMA5 { get; set; }
        public long HV_EWMA6 { get; set; }
        public long HV_EWMA7 { get; set; }
        public long HV_EWMA8 { get; set; }
        public long HV_EWMA9 { get; set; }
        public long HV_EWMA10 { get; set; }
        public string HV_EWMA1String { get; set; }
        public string HV_EWMA2String { get; set; }
        public string HV_EWMA3String { get; set; }
        public string HV_EWMA4String { get; set; }
        public string HV_EWMA5String { get; set; }
        public string HV_EWMA6String { get; set; }
        public string HV_EWMA7String { get; set; }
        public string HV_EWMA8String { get; set; }
        public string HV_EWMA9String { get; set; }
        public string HV_EWMA10String { get; set; }
        public long RTRV1 { get; set; }
        public long RTRV2 { get; set; }
        public long RTRV3 { get; set; }
        public long RTRV4 { get; set; }
        public long RTRV5 { get; set; }
        public long RTRV6 { get; set; }
        public long RTRV7 { get; set; }
        public long RTRV8 { get; set; }
        public long RTRV9 { get; set; }
        public long RTRV10 { get; set; }
        public string RTRV1String { get; set; }
        public string RTRV2String { get; set; }
        public string RTRV3String { get; set; }
        public string RTRV4String { get; set; }
        public string RTRV5String { get; set; }
        public string RTRV6String { get; set; }
        public string RTRV7String { get; set; }
        public string RTRV8String { get; set; }
        public string RTRV9String { get; set; }
        /// <summary>
        /// The last text of the last group; every group ends on its tenth text.
        /// </summary>
        public string RTRV10String { get; set; }
    }
}
