/*
 * Holds one snapshot of market data for a single symbol as a flat, mutable record with no
 * behaviour of its own. The constructor fixes the symbol type and sets the initial symbol and
 * Clear flag. Every other value is filled in afterwards through public setters. Many numeric
 * fields have a string twin with the same base name, such as Ask and AskString or SP_Delta and
 * SP_DeltaString. Nothing here links each pair, so the code that fills the record must keep both
 * halves consistent itself.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// Apart from SymbolType, every property is a plain auto-property with no validation, range
    /// check or change notification. Any caller can overwrite any field at any time, in any order.
    /// Numeric fields read as 0 and string fields read as null until something assigns them. A
    /// reader therefore cannot tell a field that was never populated from one set to zero or null.
    /// The numbered price and volume families, such as Ask through Ask9, Bid through Bid9 and
    /// Level2Ask through Level2Bid9, are separate properties, not arrays, so code that walks a
    /// family must name each member explicitly.
    /// </summary>
    public class QuoteData
    {
        // Clear
        public bool Clear { get; set; }

        // SymbolType
        public SymbolType SymbolType { get; }

        // Ask
        public long Ask { get; set; }

        // Ask1
        public long Ask1 { get; set; }

        // Ask2
        public long Ask2 { get; set; }

        // Ask3
        public long Ask3 { get; set; }

        // Ask4
        public long Ask4 { get; set; }

        // Ask5
        public long Ask5 { get; set; }

        // Ask6
        public long Ask6 { get; set; }

        // Ask7
        public long Ask7 { get; set; }

        // Ask8
        public long Ask8 { get; set; }

        // Ask9
        public long Ask9 { get; set; }

        // AskSize
        public int AskSize { get; set; }

        // AskVolume
        public int AskVolume { get; set; }

        // AskVolume1
        public int AskVolume1 { get; set; }

        // AskVolume2
        public int AskVolume2 { get; set; }

        // AskVolume3
        public int AskVolume3 { get; set; }

        // AskVolume4
        public int AskVolume4 { get; set; }

        // AskVolume5
        public int AskVolume5 { get; set; }

        // AskVolume6
        public int AskVolume6 { get; set; }

        // AskVolume7
        public int AskVolume7 { get; set; }

        // AskVolume8
        public int AskVolume8 { get; set; }

        // AskVolume9
        public int AskVolume9 { get; set; }

        // Bid
        public long Bid { get; set; }

        // Bid1
        public long Bid1 { get; set; }

        // Bid2
        public long Bid2 { get; set; }

        // Bid3
        public long Bid3 { get; set; }

        // Bid4
        public long Bid4 { get; set; }

        // Bid5
        public long Bid5 { get; set; }

        // Bid6
        public long Bid6 { get; set; }

        // Bid7
        public long Bid7 { get; set; }

        // Bid8
        public long Bid8 { get; set; }

        // Bid9
        public long Bid9 { get; set; }

        // BidSize
        public int BidSize { get; set; }

        // BidVolume
        public int BidVolume { get; set; }

        // BidVolume1
        public int BidVolume1 { get; set; }

        // BidVolume2
        public int BidVolume2 { get; set; }

        // BidVolume3
        public int BidVolume3 { get; set; }

        // BidVolume4
        public int BidVolume4 { get; set; }

        // BidVolume5
        public int BidVolume5 { get; set; }

        // BidVolume6
        public int BidVolume6 { get; set; }

        // BidVolume7
        public int BidVolume7 { get; set; }

        // BidVolume8
        public int BidVolume8 { get; set; }

        // BidVolume9
        public int BidVolume9 { get; set; }

        // SellVolume
        public int SellVolume { get; set; }

        // BuyVolume
        public int BuyVolume { get; set; }

        // SellQuantity
        public int SellQuantity { get; set; }

        // BuyQuantity
        public int BuyQuantity { get; set; }

        // Change
        public long Change { get; set; }

        // CloseTime
        public int CloseTime { get; set; }

        // ClosingPrice
        public long ClosingPrice { get; set; }

        // Exchange
        public string Exchange { get; set; }

        // ExchangeName
        public string ExchangeName { get; set; }

        // FilledTime
        public int FilledTime { get; set; }

        // FlagOfBuySell
        public int FlagOfBuySell { get; set; }

        // HighPrice
        public long HighPrice { get; set; }

        // LowerLimitPrice
        public long LowerLimitPrice { get; set; }

        // LowPrice
        public long LowPrice { get; set; }

        // OpeningPrice
        public long OpeningPrice { get; set; }

        // OpenTime
        public int OpenTime { get; set; }

        // PreciseTime
        public long PreciseTime { get; set; }

        // ReferencePrice
        public long ReferencePrice { get; set; }

        // Security
        public string Security { get; set; }

        // SecurityName
        public string SecurityName { get; set; }

        // SecurityType
        public int SecurityType { get; set; }

        // Symbol
        public string Symbol { get; set; }

        // TotalAskCount
        public int TotalAskCount { get; set; }

        // TotalAskVolume
        public int TotalAskVolume { get; set; }

        // TotalBidCount
        public int TotalBidCount { get; set; }

        // TotalBidVolume
        public int TotalBidVolume { get; set; }

        // TradeDate
        public int TradeDate { get; set; }

        // TradingDate
        public int TradingDate { get; set; }

        // TradeQuantity
        public int TradeQuantity { get; set; }

        // TradeVolume
        public long TradeVolume { get; set; }

        // TradingPrice
        public long TradingPrice { get; set; }

        // UpperLimitPrice
        public long UpperLimitPrice { get; set; }

        // YClosedPrice
        public long YClosedPrice { get; set; }

        // YTradeVolume
        public long YTradeVolume { get; set; }

        // Level2Ask
        public long Level2Ask { get; set; }

        // Level2Ask1
        public long Level2Ask1 { get; set; }

        // Level2Ask2
        public long Level2Ask2 { get; set; }

        // Level2Ask3
        public long Level2Ask3 { get; set; }

        // Level2Ask4
        public long Level2Ask4 { get; set; }

        // Level2Ask5
        public long Level2Ask5 { get; set; }

        // Level2Ask6
        public long Level2Ask6 { get; set; }

        // Level2Ask7
        public long Level2Ask7 { get; set; }

        // Level2Ask8
        public long Level2Ask8 { get; set; }

        // Level2Ask9
        public long Level2Ask9 { get; set; }

        // Level2Bid
        public long Level2Bid { get; set; }

        // Level2Bid1
        public long Level2Bid1 { get; set; }

        // Level2Bid2
        public long Level2Bid2 { get; set; }

        // Level2Bid3
        public long Level2Bid3 { get; set; }

        // Level2Bid4
        public long Level2Bid4 { get; set; }

        // Level2Bid5
        public long Level2Bid5 { get; set; }

        // Level2Bid6
        public long Level2Bid6 { get; set; }

        // Level2Bid7
        public long Level2Bid7 { get; set; }

        // Level2Bid8
        public long Level2Bid8 { get; set; }

        // Level2Bid9
        public long Level2Bid9 { get; set; }

        // MidPrice
        public long MidPrice { get; set; }

        // AvgPrice
        public long AvgPrice { get; set; }

        // BeginDate
        public int BeginDate { get; set; }

        // BestAsk
        public long BestAsk { get; set; }

        // BestAskVolume
        public int BestAskVolume { get; set; }

        // BestBid
        public long BestBid { get; set; }

        // BestBidVolume
        public int BestBidVolume { get; set; }

        // DerivativeAsk
        public long DerivativeAsk { get; set; }

        // DerivativeAskVolume
        public int DerivativeAskVolume { get; set; }

        // DerivativeBid
        public long DerivativeBid { get; set; }

        // DerivativeBidVolume
        public int DerivativeBidVolume { get; set; }

        // BuyCount
        public int BuyCount { get; set; }

        // Deposit
        public long Deposit { get; set; }

        // EndDate
        public int EndDate { get; set; }

        // ExpiryDate
        public int ExpiryDate { get; set; }

        // FirstDerivedAsk
        public long FirstDerivedAsk { get; set; }

        // FirstDerivedAskVolume
        public int FirstDerivedAskVolume { get; set; }

        // FirstDerivedBid
        public long FirstDerivedBid { get; set; }

        // FirstDerivedBidVolume
        public int FirstDerivedBidVolume { get; set; }

        // Month
        public string Month { get; set; }

        // OpenInterest
        public int OpenInterest { get; set; }

        // SellCount
        public int SellCount { get; set; }

        // SettlementPrice
        public long SettlementPrice { get; set; }

        // TickSize
        public long TickSize { get; set; }

        // YOpenInterest
        public int YOpenInterest { get; set; }

        // YTradeDate
        public int YTradeDate { get; set; }

        // AskImpliedVolatility
        public long AskImpliedVolatility { get; set; }

        // BidImpliedVolatility
        public long BidImpliedVolatility { get; set; }

        // CallPut
        public string CallPut { get; set; }

        // Delta
        public long Delta { get; set; }

        // Future
        public string Future { get; set; }

        // Gamma
        public long Gamma { get; set; }

        // OptionStyle
        public string OptionStyle { get; set; }

        // Rho
        public long Rho { get; set; }

        // SetPRIADJ
        public string SetPRIADJ { get; set; }

        // StrikePrice
        public long StrikePrice { get; set; }

        // Theory
        public long Theory { get; set; }

        // Theta
        public long Theta { get; set; }

        // TimeValue
        public long TimeValue { get; set; }

        // TradeSymbol
        public string TradeSymbol { get; set; }

        // Underlying
        public string Underlying { get; set; }

        // Vega
        public long Vega { get; set; }

        // UsedMargin
        public long UsedMargin { get; set; }

        // AskString
        public string AskString { get; set; }

        // Ask1String
        public string Ask1String { get; set; }

        // Ask2String
        public string Ask2String { get; set; }

        // Ask3String
        public string Ask3String { get; set; }

        // Ask4String
        public string Ask4String { get; set; }

        // Ask5String
        public string Ask5String { get; set; }

        // Ask6String
        public string Ask6String { get; set; }

        // Ask7String
        public string Ask7String { get; set; }

        // Ask8String
        public string Ask8String { get; set; }

        // Ask9String
        public string Ask9String { get; set; }

        // BidString
        public string BidString { get; set; }

        // Bid1String
        public string Bid1String { get; set; }

        // Bid2String
        public string Bid2String { get; set; }

        // Bid3String
        public string Bid3String { get; set; }

        // Bid4String
        public string Bid4String { get; set; }

        // Bid5String
        public string Bid5String { get; set; }

        // Bid6String
        public string Bid6String { get; set; }

        // Bid7String
        public string Bid7String { get; set; }

        // Bid8String
        public string Bid8String { get; set; }

        // Bid9String
        public string Bid9String { get; set; }

        // ChangeString
        public string ChangeString { get; set; }

        // ChangePercentString
        public string ChangePercentString { get; set; }

        // ClosingPriceString
        public string ClosingPriceString { get; set; }

        // HighPriceString
        public string HighPriceString { get; set; }

        // LowerLimitPriceString
        public string LowerLimitPriceString { get; set; }

        // LowPriceString
        public string LowPriceString { get; set; }

        // OpeningPriceString
        public string OpeningPriceString { get; set; }

        // ReferencePriceString
        public string ReferencePriceString { get; set; }

        // TradingPriceString
        public string TradingPriceString { get; set; }

        // UpperLimitPriceString
        public string UpperLimitPriceString { get; set; }

        // YClosedPriceString
        public string YClosedPriceString { get; set; }

        // BestAskString
        public string BestAskString { get; set; }

        // BestBidString
        public string BestBidString { get; set; }

        // DerivativeAskString
        public string DerivativeAskString { get; set; }

        // DerivativeBidString
        public string DerivativeBidString { get; set; }

        // TickSizeString
        public string TickSizeString { get; set; }

        // StrikePriceString
        public string StrikePriceString { get; set; }

        // TheoryString
        public string TheoryString { get; set; }

        // SettlementPriceString
        public string SettlementPriceString { get; set; }

        // TradeDateString
        public string TradeDateString { get; set; }

        // FilledTimeString
        public string FilledTimeString { get; set; }

        // MidPriceString
        public string MidPriceString { get; set; }

        // AvgPriceString
        public string AvgPriceString { get; set; }

        // TradeVolumeString
        public string TradeVolumeString { get; set; }

        // YTradeVolumeString
        public string YTradeVolumeString { get; set; }

        // TradeStatus
        public long TradeStatus { get; set; }

        // TradeStatusString
        public string TradeStatusString { get; set; }

        // Volume
        public long Volume { get; set; }

        // SimPrice
        public long SimPrice { get; set; }

        // SimPriceString
        public string SimPriceString { get; set; }

        // SimVolume
        public long SimVolume { get; set; }

        // SimChange
        public long SimChange { get; set; }

        // SimChangeString
        public string SimChangeString { get; set; }

        // SimChangePercentString
        public string SimChangePercentString { get; set; }

        // Amount
        public long Amount { get; set; }

        // AmountString
        public string AmountString { get; set; }

        // HOT
        public string HOT { get; set; }

        // BreakRefPrice
        public long BreakRefPrice { get; set; }

        // BreakRefPriceString
        public string BreakRefPriceString { get; set; }

        // BreakUpperLimitPrice
        public long BreakUpperLimitPrice { get; set; }

        // BreakLowerLimitPrice
        public long BreakLowerLimitPrice { get; set; }

        // BreakUpperLimitPriceString
        public string BreakUpperLimitPriceString { get; set; }

        // BreakLowerLimitPriceString
        public string BreakLowerLimitPriceString { get; set; }

        // SP_Delta
        public long SP_Delta { get; set; }

        // SP_Gamma
        public long SP_Gamma { get; set; }

        // SP_Theta
        public long SP_Theta { get; set; }

        // SP_Vega
        public long SP_Vega { get; set; }

        // SP_Rho
        public long SP_Rho { get; set; }

        // SP_Charm
        public long SP_Charm { get; set; }

        // SP_Vanna
        public long SP_Vanna { get; set; }

        // SP_Vomma
        public long SP_Vomma { get; set; }

        // SP_Speed
        public long SP_Speed { get; set; }

        // SP_Zomma
        public long SP_Zomma { get; set; }

        // SP_IV
        public long SP_IV { get; set; }

        // SP_DDelta
        public long SP_DDelta { get; set; }

        // SP_DGamma
        public long SP_DGamma { get; set; }

        // SP_DTheta
        public long SP_DTheta { get; set; }

        // SP_DVega
        public long SP_DVega { get; set; }

        // SP_DRho
        public long SP_DRho { get; set; }

        // SP_DCharm
        public long SP_DCharm { get; set; }

        // SP_DVanna
        public long SP_DVanna { get; set; }

        // SP_DVomma
        public long SP_DVomma { get; set; }

        // SP_DSpeed
        public long SP_DSpeed { get; set; }

        // SP_DZomma
        public long SP_DZomma { get; set; }

        // SP_1PctDDelta
        public long SP_1PctDDelta { get; set; }

        // SP_1PctDGamma
        public long SP_1PctDGamma { get; set; }

        // SP_DeltaString
        public string SP_DeltaString { get; set; }

        // SP_GammaString
        public string SP_GammaString { get; set; }

        // SP_VegaString
        public string SP_VegaString { get; set; }

        // SP_ThetaString
        public string SP_ThetaString { get; set; }

        // SP_RhoString
        public string SP_RhoString { get; set; }

        // SP_CharmString
        public string SP_CharmString { get; set; }

        // SP_VannaString
        public string SP_VannaString { get; set; }

        // SP_VommaString
        public string SP_VommaString { get; set; }

        // SP_SpeedString
        public string SP_SpeedString { get; set; }

        // SP_ZommaString
        public string SP_ZommaString { get; set; }

        // SP_IVString
        public string SP_IVString { get; set; }

        // SP_DDeltaString
        public string SP_DDeltaString { get; set; }

        // SP_DGammaString
        public string SP_DGammaString { get; set; }

        // SP_DVegaString
        public string SP_DVegaString { get; set; }

        // SP_DThetaString
        public string SP_DThetaString { get; set; }

        // SP_DRhoString
        public string SP_DRhoString { get; set; }

        // SP_DCharmString
        public string SP_DCharmString { get; set; }

        // SP_DVannaString
        public string SP_DVannaString { get; set; }

        // SP_DVommaString
        public string SP_DVommaString { get; set; }

        // SP_DSpeedString
        public string SP_DSpeedString { get; set; }

        // SP_DZommaString
        public string SP_DZommaString { get; set; }

        // SP_1PctDDeltaString
        public string SP_1PctDDeltaString { get; set; }

        // SP_1PctDGammaString
        public string SP_1PctDGammaString { get; set; }

        // BackAdjustFactor
        public long BackAdjustFactor { get; set; }

        // BackAdjustFactorString
        public string BackAdjustFactorString { get; set; }

        // UsedMarginString
        public string UsedMarginString { get; set; }

        // TradingCurbStartTime
        public long TradingCurbStartTime { get; set; }

        // TradingCurbEndTime
        public long TradingCurbEndTime { get; set; }

        // TradingCurbCountDown
        public long TradingCurbCountDown { get; set; }

        // RongDuanSymbol
        public string RongDuanSymbol { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance must be created with a symbol string and
        /// a SymbolType. The symbol is not checked, so null or empty values are stored as given.
        /// Apart from Clear, no other field is initialised here. Prices, volumes, dates, Greeks and
        /// their string forms all start at their type defaults until some other code fills them.
        /// For example, new QuoteData("X", t) yields Symbol "X", SymbolType t, Clear false, Ask 0
        /// and AskString null.
        /// </summary>
        public QuoteData(string symbol, SymbolType symbolType)
        {
            // Symbol has a public setter, so this value is only the starting one and can be
            // changed after construction. SymbolType cannot be changed later. Code that keys
            // instances by Symbol should not rely on it staying fixed.
            this.Symbol = symbol;
            // SymbolType is a get-only auto-property, and C# only allows it to be assigned in a
            // constructor or initializer. This line is therefore the one place its value is set,
            // and the type stays fixed for the life of the instance. To change the type, create a
            // new QuoteData instead of editing an existing one.
            this.SymbolType = symbolType;
            // A bool already defaults to false, so this assignment states the starting value
            // explicitly rather than changing it. Clear keeps its public setter, so other code can
            // raise or lower it at any time after construction. Nothing in this class reads Clear
            // or resets any other field when it changes.
            this.Clear = false;
        }
    }
}
