/*
 * Holds one reported position of an account in a symbol as a flat set of settable properties, with
 * most numeric values paired with a display string. It also offers three ways to build lookup keys
 * from its identity fields. ToAccountKey, ToChannelKey and ToPositionKey each format BrokerID and
 * AccountID, together with Exchange, Symbol or OptCombID depending on the key, so those fields
 * should be filled before a key is built. update merges a newer report into a stored instance.
 * Identity fields and flags are replaced every time, and the incoming report's two flags choose
 * whether the quantity and account group, the profit and Greek group, or both are replaced. A
 * stored instance can therefore hold quantities from one report and Greeks from another.
 */
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using System;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// One position of an account in a symbol, as the order service (026) reports it through
    /// IOrderService.OnPosition. Prices, amounts and dollar Greeks are decimals (the core's
    /// fixed-point values scaled by 10^10); the Ori_ values are the core's raw dollar Greeks, and
    /// each *String member is the text shown for its value.
    /// </summary>
    public class Position
    {
        /// <summary>The position key: {0} exchange, {1} symbol, {2} broker, {3} account, e.g. "TC.F.TWF.FITX.202401,TWF,8888,6465".</summary>
        public static string KeyFormat { get { return "{1},{0},{2},{3}"; } }

        /// <summary>The key of a multi-leg position: KeyFormat and {4} its combination id.</summary>
        public static string KeyFormat2 { get { return "{1},{0},{2},{3},{4}"; } }
        /// <summary>
        /// Read by all three key methods, so changing it on a stored instance changes every key
        /// that instance produces. update replaces it from each non-null report whatever the flags.
        /// </summary>
        public string AccountID { get; set; } = string.Empty;
        /// <summary>
        /// update takes this only when the report has bRtUpdate set or has neither flag set. The
        /// same rule applies to the other account, quantity and price fields it lists in its first
        /// branch.
        /// </summary>
        public string AccountName { get; set; } = string.Empty;
        /// <summary>
        /// update copies each value and its String in the same branch, so the shown text stays
        /// paired with its number. A report that fills one but not the other still overwrites both.
        /// </summary>
        public decimal AveragePrice { get; set; }
        public string AveragePriceString { get; set; } = string.Empty;
        /// <summary>
        /// Set on an incoming report to say it carries the profit, loss and Greek values. update
        /// copies it onto the stored instance, so afterwards it describes the last report taken,
        /// not which groups the instance has ever received.
        /// </summary>
        public bool bGreeksUpdate { get; set; }
        public string BrokerID { get; set; } = string.Empty;
        public string BrokerName { get; set; } = string.Empty;
        /// <summary>
        /// Set on an incoming report to say it carries quantities, prices and account data. If both
        /// flags are false, update takes the report whole. If both are true, update copies the same
        /// fields, so true/true and false/false differ only in the flags they leave behind.
        /// </summary>
        public bool bRtUpdate { get; set; }
        public BSType BSType { get; set; }
        public BSType BSType1 { get; set; }
        public BSType BSType2 { get; set; }
        public string BuySell { get; set; } = string.Empty;
        public string CallPut { get; set; } = string.Empty;
        public string CallPut2 { get; set; } = string.Empty;
        public decimal CloseAmount { get; set; }
        public string CloseAmountString { get; set; } = string.Empty;
        /// <summary>
        /// CloseProfitByDate and CloseProfitByTrade are replaced only under bGreeksUpdate or a full
        /// report. CloseAmount and CloseVolume beside them follow bRtUpdate, so after partial
        /// reports the close profit and the close quantity can come from different reports.
        /// </summary>
        public decimal CloseProfitByDate { get; set; }
        public string CloseProfitByDateString { get; set; } = string.Empty;
        public decimal CloseProfitByTrade { get; set; }
        public string CloseProfitByTradeString { get; set; } = string.Empty;
        public int CloseVolume { get; set; }
        public int CombLongPosition { get; set; }
        public int CombShortPosition { get; set; }
        public decimal Commission { get; set; }
        public string CommissionString { get; set; } = string.Empty;
        public int Covered { get; set; }
        public string Currency { get; set; } = string.Empty;
        public string CurrencyToClient { get; set; } = string.Empty;
        /// <summary>
        /// Each decimal dollar Greek from here to DZomma has an Ori_ long counterpart. update
        /// replaces both in its bGreeksUpdate branch and converts neither into the other.
        /// </summary>
        public decimal DCharm { get; set; }
        public string DCharmString { get; set; } = string.Empty;
        public decimal DDelta { get; set; }
        public string DDeltaString { get; set; } = string.Empty;
        /// <summary>
        /// These counts, like OrderNumbers, are replaced in update's bGreeksUpdate branch rather
        /// than with the quantities, so a quantity-only report leaves them unchanged.
        /// </summary>
        public int DealNumbers { get; set; }
        public int DeleteNumbers { get; set; }
        public decimal DGamma { get; set; }
        public string DGammaString { get; set; } = string.Empty;
        public decimal DLongTheta { get; set; }
        public string DLongThetaString { get; set; } = string.Empty;
        public decimal DRho { get; set; }
        public string DRhoString { get; set; } = string.Empty;
        public decimal DShortTheta { get; set; }
        public string DShortThetaString { get; set; } = string.Empty;
        public decimal DSpeed { get; set; }
        public string DSpeedString { get; set; } = string.Empty;
        public decimal DTheta { get; set; }
        public string DThetaString { get; set; } = string.Empty;
        public decimal DVanna { get; set; }
        public string DVannaString { get; set; } = string.Empty;
        public decimal DVega { get; set; }
        public string DVegaString { get; set; } = string.Empty;
        public decimal DVomma { get; set; }
        public string DVommaString { get; set; } = string.Empty;
        public decimal DZomma { get; set; }
        public string DZommaString { get; set; } = string.Empty;
        public decimal EndTheoMktVal { get; set; }
        public string EndTheoMktValString { get; set; } = string.Empty;
        /// <summary>
        /// EstCommission follows bGreeksUpdate, unlike Commission, which follows bRtUpdate. The two
        /// can therefore reflect different reports.
        /// </summary>
        public decimal EstCommission { get; set; }
        public string EstCommissionString { get; set; } = string.Empty;
        /// <summary>
        /// First argument to both ToAccountKey and ToChannelKey. ToPositionKey leaves it out, so
        /// the position key is the same for a broker, account and symbol on any exchange.
        /// </summary>
        public string Exchange { get; set; } = string.Empty;
        public decimal FloatProfitByDate { get; set; }
        /// <summary>
        /// Has no decimal of its own and travels with FloatProfitByDate in the bGreeksUpdate
        /// branch, as FloatProfitByTradePercentString does with FloatProfitByTrade.
        /// </summary>
        public string FloatProfitByDatePercentString { get; set; } = string.Empty;
        public string FloatProfitByDateString { get; set; } = string.Empty;
        public decimal FloatProfitByTrade { get; set; }
        public string FloatProfitByTradePercentString { get; set; } = string.Empty;
        public string FloatProfitByTradeString { get; set; } = string.Empty;
        public decimal FrozenMargin { get; set; }
        public string FrozenMarginString { get; set; } = string.Empty;
        public string HedgeFlag { get; set; } = string.Empty;
        public string HedgeFlag2 { get; set; } = string.Empty;
        /// <summary>
        /// update replaces this on every call, but it replaces OptCombID only under bRtUpdate. A
        /// Greeks-only report can therefore change IsMultiLegs while OptCombID keeps an earlier
        /// report's value, and ToPositionKey reads both.
        /// </summary>
        public bool IsMultiLegs { get; set; }
        /// <summary>
        /// Copied by update on every call whatever the flags. Nothing in this class reads it.
        /// </summary>
        public int iUpdateType { get; set; }
        /// <summary>
        /// Stored as given, not computed. None of the key methods here read or set it, and update
        /// overwrites it from each report, so a report with an empty Key empties it here too.
        /// </summary>
        public string Key { get; set; } = string.Empty;
        public int LockExecFrozen { get; set; }
        public string LoginID { get; set; } = string.Empty;
        public int LongAvailable { get; set; }
        /// <summary>
        /// Long and short average, open and frozen figures all follow bRtUpdate. The long and short
        /// floating profits and time values further down follow bGreeksUpdate.
        /// </summary>
        public decimal LongAvgPrice { get; set; }
        public string LongAvgPriceString { get; set; } = string.Empty;
        public decimal LongFloatProfitByDate { get; set; }
        public string LongFloatProfitByDateString { get; set; } = string.Empty;
        public decimal LongFloatProfitByTrade { get; set; }
        public string LongFloatProfitByTradeString { get; set; } = string.Empty;
        public int LongFrozen { get; set; }
        public decimal LongFrozenAmount { get; set; }
        public string LongFrozenAmountString { get; set; } = string.Empty;
        public decimal LongOpenPrice { get; set; }
        public string LongOpenPriceString { get; set; } = string.Empty;
        public int LongSelfCloseVolume { get; set; }
        public decimal LongTimeValue { get; set; }
        public string LongTimeValueString { get; set; } = string.Empty;
        /// <summary>
        /// Replaced with the Greeks under bGreeksUpdate, not with SettlementPrice and the other
        /// prices that follow bRtUpdate.
        /// </summary>
        public decimal MarketPrice { get; set; }
        public string MarketPriceString { get; set; } = string.Empty;
        public string Month { get; set; } = string.Empty;
        public string Month2 { get; set; } = string.Empty;
        /// <summary>
        /// NetQty and NetSide are plain ints replaced under bRtUpdate. update keeps no other rule
        /// tying them to LongAvailable or ShortAvailable.
        /// </summary>
        public int NetQty { get; set; }
        public int NetSide { get; set; }
        public decimal OpenAmount { get; set; }
        public string OpenAmountString { get; set; } = string.Empty;
        public decimal OpenCost { get; set; }
        public string OpenCostString { get; set; } = string.Empty;
        /// <summary>
        /// An int, while TransactionTimeUTC is a DateTime. This value follows bRtUpdate, whereas
        /// TransactionTimeUTC is replaced on every update.
        /// </summary>
        public int OpenDateUTC { get; set; }
        public decimal OpenPrice { get; set; }
        public string OpenPriceString { get; set; } = string.Empty;
        public int OpenVolume { get; set; }
        public string OptCombCode { get; set; } = string.Empty;
        public string OptCombCodeString { get; set; } = string.Empty;
        public int OptCombEnableAmount { get; set; }
        /// <summary>
        /// ToPositionKey appends this only when IsMultiLegs is true. Otherwise the key ignores it
        /// even when it is set.
        /// </summary>
        public string OptCombID { get; set; } = string.Empty;
        public int OrderNumbers { get; set; }
        /// <summary>
        /// The Ori_ longs are replaced only in update's bGreeksUpdate branch, next to their decimal
        /// counterparts. update neither derives one from the other nor checks that they agree.
        /// </summary>
        public long Ori_DCharm { get; set; }
        public long Ori_DDelta { get; set; }
        public long Ori_DGamma { get; set; }
        public long Ori_DLongTheta { get; set; }
        public long Ori_DRho { get; set; }
        public long Ori_DShortTheta { get; set; }
        public long Ori_DSpeed { get; set; }
        public long Ori_DTheta { get; set; }
        public long Ori_DVanna { get; set; }
        public long Ori_DVega { get; set; }
        public long Ori_DVomma { get; set; }
        public long Ori_DZomma { get; set; }
        public long Ori_LongTimeValue { get; set; }
        public long Ori_PctDGamma { get; set; }
        public long Ori_PctDVanna { get; set; }
        public long Ori_PctTdDGamma { get; set; }
        public long Ori_PctYdDGamma { get; set; }
        public long Ori_ShortTimeValue { get; set; }
        public long Ori_TdDDelta { get; set; }
        public long Ori_TdDGamma { get; set; }
        public long Ori_TdDRho { get; set; }
        public long Ori_TdDTheta { get; set; }
        public long Ori_TdDVega { get; set; }
        public long Ori_TdTimeValue { get; set; }
        public long Ori_TimeValue { get; set; }
        public long Ori_YdDDelta { get; set; }
        public long Ori_YdDGamma { get; set; }
        public long Ori_YdDRho { get; set; }
        public long Ori_YdDTheta { get; set; }
        public long Ori_YdDVega { get; set; }
        public long Ori_YdTimeValue { get; set; }
        /// <summary>
        /// The Pct values and their strings move with the Greeks under bGreeksUpdate, each
        /// alongside its Ori_Pct long.
        /// </summary>
        public decimal PctDGamma { get; set; }
        public string PctDGammaString { get; set; } = string.Empty;
        public decimal PctDVanna { get; set; }
        public string PctDVannaString { get; set; } = string.Empty;
        public decimal PctTdDGamma { get; set; }
        public string PctTdDGammaString { get; set; } = string.Empty;
        public decimal PctYdDGamma { get; set; }
        public string PctYdDGammaString { get; set; } = string.Empty;
        /// <summary>
        /// PnL and PosDelta, with their strings, are replaced only under bGreeksUpdate or a full
        /// report.
        /// </summary>
        public decimal PnL { get; set; }
        public string PnLString { get; set; } = string.Empty;
        public decimal PosDelta { get; set; }
        public string PosDeltaString { get; set; } = string.Empty;
        public decimal PositionCost { get; set; }
        public string PositionCostString { get; set; } = string.Empty;
        public decimal PreMargin { get; set; }
        public string PreMarginString { get; set; } = string.Empty;
        public decimal PrevSettlementPrice { get; set; }
        public string PrevSettlementPriceString { get; set; } = string.Empty;
        public string Product { get; set; } = string.Empty;
        public string ProductShowName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string Security { get; set; } = string.Empty;
        public string Security2 { get; set; } = string.Empty;
        public decimal SettlementPrice { get; set; }
        public string SettlementPriceString { get; set; } = string.Empty;
        public int ShortAvailable { get; set; }
        public decimal ShortAvgPrice { get; set; }
        public string ShortAvgPriceString { get; set; } = string.Empty;
        public decimal ShortFloatProfitByDate { get; set; }
        public string ShortFloatProfitByDateString { get; set; } = string.Empty;
        public decimal ShortFloatProfitByTrade { get; set; }
        public string ShortFloatProfitByTradeString { get; set; } = string.Empty;
        public int ShortFrozen { get; set; }
        public decimal ShortFrozenAmount { get; set; }
        public string ShortFrozenAmountString { get; set; } = string.Empty;
        public decimal ShortOpenPrice { get; set; }
        public string ShortOpenPriceString { get; set; } = string.Empty;
        public int ShortSelfCloseVolume { get; set; }
        public decimal ShortTimeValue { get; set; }
        public string ShortTimeValueString { get; set; } = string.Empty;
        public string ShowAccount { get; set; } = string.Empty;
        public decimal SplitMargin { get; set; }
        public string SplitMarginString { get; set; } = string.Empty;
        public string SpreadType { get; set; } = string.Empty;
        public string SpreadTypeString { get; set; } = string.Empty;
        /// <summary>
        /// Strike and Strike2 are longs, unlike the decimal prices. They are replaced with the
        /// quantities under bRtUpdate, together with StrikeString and Strike2String.
        /// </summary>
        public long Strike { get; set; }
        public long Strike2 { get; set; }
        public string Strike2String { get; set; } = string.Empty;
        public string StrikeString { get; set; } = string.Empty;
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        /// <summary>
        /// Read by ToChannelKey and ToPositionKey but not by ToAccountKey, so every symbol of one
        /// account shares one account key. update replaces it on every call.
        /// </summary>
        public string Symbol { get; set; } = string.Empty;
        public string SymbolA { get; set; } = string.Empty;
        public string SymbolB { get; set; } = string.Empty;
        public SymbolType SymbolType { get; set; }
        /// <summary>
        /// Of the Td fields, the quantities and average prices follow bRtUpdate. The PnL,
        /// theoretical PnL, Greek and time-value ones, starting here, follow bGreeksUpdate.
        /// </summary>
        public decimal TdBSPnL { get; set; }
        public string TdBSPnLString { get; set; } = string.Empty;
        public decimal TdBSTheoPnL { get; set; }
        public string TdBSTheoPnLString { get; set; } = string.Empty;
        public decimal TdBuyAvgPrice { get; set; }
        public string TdBuyAvgPriceString { get; set; } = string.Empty;
        public decimal TdBuyPnL { get; set; }
        public string TdBuyPnLString { get; set; } = string.Empty;
        public decimal TdBuyTheoPnL { get; set; }
        public string TdBuyTheoPnLString { get; set; } = string.Empty;
        public int TdCloseQty { get; set; }
        public decimal TdDDelta { get; set; }
        public string TdDDeltaString { get; set; } = string.Empty;
        public decimal TdDGamma { get; set; }
        public string TdDGammaString { get; set; } = string.Empty;
        public decimal TdDRho { get; set; }
        public string TdDRhoString { get; set; } = string.Empty;
        public decimal TdDTheta { get; set; }
        public string TdDThetaString { get; set; } = string.Empty;
        public decimal TdDVega { get; set; }
        public string TdDVegaString { get; set; } = string.Empty;
        public int TdOpenQty { get; set; }
        public decimal TdPosDelta { get; set; }
        public string TdPosDeltaString { get; set; } = string.Empty;
        public decimal TdSellAvgPrice { get; set; }
        public string TdSellAvgPriceString { get; set; } = string.Empty;
        public decimal TdSellPnL { get; set; }
        public string TdSellPnLString { get; set; } = string.Empty;
        public decimal TdSellTheoPnL { get; set; }
        public string TdSellTheoPnLString { get; set; } = string.Empty;
        public decimal TdTimeValue { get; set; }
        public string TdTimeValueString { get; set; } = string.Empty;
        public decimal TheoMktVal { get; set; }
        public string TheoMktValString { get; set; } = string.Empty;
        public decimal TheoPnL { get; set; }
        public string TheoPnLString { get; set; } = string.Empty;
        public decimal TimeValue { get; set; }
        public string TimeValueString { get; set; } = string.Empty;
        /// <summary>
        /// The Today quantities and average prices follow bRtUpdate. TodayProfit and TotalProfit
        /// below them follow bGreeksUpdate instead.
        /// </summary>
        public decimal TodayBuyAvgPrice { get; set; }
        public string TodayBuyAvgPriceString { get; set; } = string.Empty;
        public int TodayBuyQty { get; set; }
        public int TodayLongQty { get; set; }
        public decimal TodayNetAvgPrice { get; set; }
        public string TodayNetAvgPriceString { get; set; } = string.Empty;
        public int TodayNetQty { get; set; }
        public decimal TodayProfit { get; set; }
        public string TodayProfitString { get; set; } = string.Empty;
        public int TodayQty { get; set; }
        public decimal TodaySellAvgPrice { get; set; }
        public string TodaySellAvgPriceString { get; set; } = string.Empty;
        public int TodaySellQty { get; set; }
        public int TodayShortQty { get; set; }
        public int TodayTotalQty { get; set; }
        public decimal TotalProfit { get; set; }
        public string TotalProfitString { get; set; } = string.Empty;
        public string TradeSymbol { get; set; } = string.Empty;
        /// <summary>
        /// Replaced on every update, so it reflects the latest report of either kind, even one that
        /// refreshed only one group of fields.
        /// </summary>
        public DateTime TransactionTimeUTC { get; set; }
        public string Underlying { get; set; } = string.Empty;
        public decimal UsedMargin { get; set; }
        public string UsedMarginString { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        /// <summary>
        /// The Yd Greeks and Yd PnL values follow bGreeksUpdate. The Yd and YdOrg quantities follow
        /// bRtUpdate, so each side can lag behind the other after partial reports.
        /// </summary>
        public decimal YdDDelta { get; set; }
        public string YdDDeltaString { get; set; } = string.Empty;
        public decimal YdDGamma { get; set; }
        public string YdDGammaString { get; set; } = string.Empty;
        public decimal YdDRho { get; set; }
        public string YdDRhoString { get; set; } = string.Empty;
        public decimal YdDTheta { get; set; }
        public string YdDThetaString { get; set; } = string.Empty;
        public decimal YdDVega { get; set; }
        public string YdDVegaString { get; set; } = string.Empty;
        public int YdLongQty { get; set; }
        public decimal YdLongTheoPnL { get; set; }
        public string YdLongTheoPnLString { get; set; } = string.Empty;
        public decimal YdOrgLongPnL { get; set; }
        public string YdOrgLongPnLString { get; set; } = string.Empty;
        public int YdOrgLongQty { get; set; }
        public decimal YdOrgPnL { get; set; }
        public string YdOrgPnLString { get; set; } = string.Empty;
        public int YdOrgQty { get; set; }
        public decimal YdOrgShortPnL { get; set; }
        public string YdOrgShortPnLString { get; set; } = string.Empty;
        public int YdOrgShortQty { get; set; }
        public decimal YdPosDelta { get; set; }
        public string YdPosDeltaString { get; set; } = string.Empty;
        public int YdShortQty { get; set; }
        public decimal YdShortTheoPnL { get; set; }
        public string YdShortTheoPnLString { get; set; } = string.Empty;
        public decimal YdTheoPnL { get; set; }
        public string YdTheoPnLString { get; set; } = string.Empty;
        public decimal YdTimeValue { get; set; }
        public string YdTimeValueString { get; set; } = string.Empty;
        /// <summary>
        /// The last field in update's bRtUpdate branch.
        /// </summary>
        public int YQty { get; set; }

        /// <summary>{0} exchange, {1} broker, {2} account: the key positions are kept under per account.</summary>
        public string ToAccountKey()
        {
            // The arguments fill {0} with Exchange, {1} with BrokerID and {2} with AccountID. A
            // null argument formats as empty text, and a format naming a placeholder above {2}
            // throws FormatException.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }

        /// <summary>
        /// Builds the per-symbol key of this position from PuzzleConstant.ChannelKeyFormat. Unlike
        /// ToAccountKey it also includes Symbol.
        /// </summary>
        public string ToChannelKey()
        {
            // The arguments fill {0} with Exchange, {1} with Symbol, {2} with BrokerID and {3}
            // with AccountID. Any layout change belongs in ChannelKeyFormat, not in this argument
            // order.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, AccountID);
        }

        /// <summary>"Broker-Account-Symbol", and ",OptCombID" for a multi-leg position.</summary>
        public string ToPositionKey()
        {
            // With BrokerID "B1", AccountID "A9" and Symbol "S", this gives "B1-A9-S". The hyphens
            // differ from the comma layout of KeyFormat, so this key is a separate string from one
            // built with KeyFormat.
            string key = string.Format("{0}-{1}-{2}", BrokerID, AccountID, Symbol);
            // With IsMultiLegs true and OptCombID "C7", the result is "B1-A9-S,C7". With
            // IsMultiLegs false, OptCombID is dropped. For a multi-leg position with an empty
            // OptCombID, the result ends in a bare comma: "B1-A9-S,".
            return IsMultiLegs ? key + "," + OptCombID : key;
        }

        /// <summary>
        /// Takes the values of a newer report of this position. A report read from the trade API
        /// marks which of its parts it fills: bRtUpdate the quantities, prices and account data,
        /// bGreeksUpdate the profit and loss and the Greeks; only those parts are taken. A report
        /// that marks neither (group, strategy and spread positions) is taken whole.
        /// </summary>
        public void update(Position _new)
        {
            // A null report leaves this instance unchanged, flags included.
            if (_new == null)
                return;
            // all is true only when the report marks neither part. With bRtUpdate=false and
            // bGreeksUpdate=false, all is true and both branches run. With bRtUpdate=true and
            // bGreeksUpdate=false, all is false and only the first branch runs.
            bool all = !_new.bRtUpdate && !_new.bGreeksUpdate;
            // The identity fields and the flags are taken before, and regardless of, the branches.
            // Even a Greeks-only report replaces Key, BrokerID, AccountID, Exchange, Symbol and
            // TradeSymbol, and the key methods then see the report's values.
            this.Key = _new.Key;
            this.BrokerID = _new.BrokerID;
            this.AccountID = _new.AccountID;
            this.Exchange = _new.Exchange;
            this.Symbol = _new.Symbol;
            this.TradeSymbol = _new.TradeSymbol;
            this.iUpdateType = _new.iUpdateType;
            this.IsMultiLegs = _new.IsMultiLegs;
            this.TransactionTimeUTC = _new.TransactionTimeUTC;
            // Copying the flags means the stored instance's bRtUpdate and bGreeksUpdate show only
            // the last report's marks. An instance later passed as the report to another update
            // carries these flags with it.
            this.bRtUpdate = _new.bRtUpdate;
            this.bGreeksUpdate = _new.bGreeksUpdate;
            // This branch holds the quantity, price, margin and descriptive fields. A field added
            // to the class is carried over only if it is listed in one of the blocks of this
            // method, and it should go in the branch whose flag the report sets when it fills that
            // field.
            if (all || _new.bRtUpdate)
            {
                this.AccountName = _new.AccountName;
                this.AveragePrice = _new.AveragePrice;
                this.AveragePriceString = _new.AveragePriceString;
                this.BrokerName = _new.BrokerName;
                this.BSType = _new.BSType;
                this.BSType1 = _new.BSType1;
                this.BSType2 = _new.BSType2;
                this.BuySell = _new.BuySell;
                this.CallPut = _new.CallPut;
                this.CallPut2 = _new.CallPut2;
                this.CloseAmount = _new.CloseAmount;
                this.CloseAmountString = _new.CloseAmountString;
                this.CloseVolume = _new.CloseVolume;
                this.CombLongPosition = _new.CombLongPosition;
                this.CombShortPosition = _new.CombShortPosition;
                this.Commission = _new.Commission;
                this.CommissionString = _new.CommissionString;
                this.Covered = _new.Covered;
                this.Currency = _new.Currency;
                this.CurrencyToClient = _new.CurrencyToClient;
                this.FrozenMargin = _new.FrozenMargin;
                this.FrozenMarginString = _new.FrozenMarginString;
                this.HedgeFlag = _new.HedgeFlag;
                this.HedgeFlag2 = _new.HedgeFlag2;
                this.LoginID = _new.LoginID;
                this.LongAvailable = _new.LongAvailable;
                this.LongAvgPrice = _new.LongAvgPrice;
                this.LongAvgPriceString = _new.LongAvgPriceString;
                this.LongFrozen = _new.LongFrozen;
                this.LongFrozenAmount = _new.LongFrozenAmount;
                this.LongFrozenAmountString = _new.LongFrozenAmountString;
                this.LongOpenPrice = _new.LongOpenPrice;
                this.LongOpenPriceString = _new.LongOpenPriceString;
                this.LongSelfCloseVolume = _new.LongSelfCloseVolume;
                this.Month = _new.Month;
                this.Month2 = _new.Month2;
                this.NetQty = _new.NetQty;
                this.NetSide = _new.NetSide;
                this.OpenAmount = _new.OpenAmount;
                this.OpenAmountString = _new.OpenAmountString;
                this.OpenCost = _new.OpenCost;
                this.OpenCostString = _new.OpenCostString;
                this.OpenDateUTC = _new.OpenDateUTC;
                this.OpenPrice = _new.OpenPrice;
                this.OpenPriceString = _new.OpenPriceString;
                this.OpenVolume = _new.OpenVolume;
                // The combination code, its text, enable amount and OptCombID all move here
                // together. IsMultiLegs, which decides whether ToPositionKey uses OptCombID, was
                // already taken above.
                this.OptCombCode = _new.OptCombCode;
                this.OptCombCodeString = _new.OptCombCodeString;
                this.OptCombEnableAmount = _new.OptCombEnableAmount;
                this.OptCombID = _new.OptCombID;
                this.PositionCost = _new.PositionCost;
                this.PositionCostString = _new.PositionCostString;
                this.PreMargin = _new.PreMargin;
                this.PreMarginString = _new.PreMarginString;
                this.PrevSettlementPrice = _new.PrevSettlementPrice;
                this.PrevSettlementPriceString = _new.PrevSettlementPriceString;
                this.Product = _new.Product;
                this.ProductShowName = _new.ProductShowName;
                this.Quantity = _new.Quantity;
                this.Security = _new.Security;
                this.Security2 = _new.Security2;
                this.SettlementPrice = _new.SettlementPrice;
                this.SettlementPriceString = _new.SettlementPriceString;
                this.ShortAvailable = _new.ShortAvailable;
                this.ShortAvgPrice = _new.ShortAvgPrice;
                this.ShortAvgPriceString = _new.ShortAvgPriceString;
                this.ShortFrozen = _new.ShortFrozen;
                this.ShortFrozenAmount = _new.ShortFrozenAmount;
                this.ShortFrozenAmountString = _new.ShortFrozenAmountString;
                this.ShortOpenPrice = _new.ShortOpenPrice;
                this.ShortOpenPriceString = _new.ShortOpenPriceString;
                this.ShortSelfCloseVolume = _new.ShortSelfCloseVolume;
                this.ShowAccount = _new.ShowAccount;
                this.SplitMargin = _new.SplitMargin;
                this.SplitMarginString = _new.SplitMarginString;
                this.SpreadType = _new.SpreadType;
                this.SpreadTypeString = _new.SpreadTypeString;
                // Strike values are copied as longs, with no scaling.
                this.Strike = _new.Strike;
                this.Strike2 = _new.Strike2;
                this.Strike2String = _new.Strike2String;
                this.StrikeString = _new.StrikeString;
                this.SumLongQty = _new.SumLongQty;
                this.SumShortQty = _new.SumShortQty;
                this.SymbolA = _new.SymbolA;
                this.SymbolB = _new.SymbolB;
                this.SymbolType = _new.SymbolType;
                this.TdBuyAvgPrice = _new.TdBuyAvgPrice;
                this.TdBuyAvgPriceString = _new.TdBuyAvgPriceString;
                this.TdCloseQty = _new.TdCloseQty;
                this.TdOpenQty = _new.TdOpenQty;
                this.TdSellAvgPrice = _new.TdSellAvgPrice;
                this.TdSellAvgPriceString = _new.TdSellAvgPriceString;
                this.TodayBuyAvgPrice = _new.TodayBuyAvgPrice;
                this.TodayBuyAvgPriceString = _new.TodayBuyAvgPriceString;
                this.TodayBuyQty = _new.TodayBuyQty;
                this.TodayLongQty = _new.TodayLongQty;
                this.TodayNetAvgPrice = _new.TodayNetAvgPrice;
                this.TodayNetAvgPriceString = _new.TodayNetAvgPriceString;
                this.TodayNetQty = _new.TodayNetQty;
                this.TodayQty = _new.TodayQty;
                this.TodaySellAvgPrice = _new.TodaySellAvgPrice;
                this.TodaySellAvgPriceString = _new.TodaySellAvgPriceString;
                this.TodaySellQty = _new.TodaySellQty;
                this.TodayShortQty = _new.TodayShortQty;
                this.TodayTotalQty = _new.TodayTotalQty;
                this.Underlying = _new.Underlying;
                this.UsedMargin = _new.UsedMargin;
                this.UsedMarginString = _new.UsedMarginString;
                this.UserName = _new.UserName;
                this.WorkingLong = _new.WorkingLong;
                this.WorkingShort = _new.WorkingShort;
                this.YdLongQty = _new.YdLongQty;
                this.YdOrgLongQty = _new.YdOrgLongQty;
                this.YdOrgQty = _new.YdOrgQty;
                this.YdOrgShortQty = _new.YdOrgShortQty;
                this.YdShortQty = _new.YdShortQty;
                // A Greeks-only report skips this whole branch, so every quantity above keeps the
                // value from the last report that set bRtUpdate or neither flag.
                this.YQty = _new.YQty;
            }
            // This branch holds the profit, loss, Greek, time-value and Ori_ fields. A report
            // marked only bRtUpdate leaves all of them from the earlier report, so they can lag
            // behind freshly updated quantities.
            if (all || _new.bGreeksUpdate)
            {
                this.CloseProfitByDate = _new.CloseProfitByDate;
                this.CloseProfitByDateString = _new.CloseProfitByDateString;
                this.CloseProfitByTrade = _new.CloseProfitByTrade;
                this.CloseProfitByTradeString = _new.CloseProfitByTradeString;
                this.DCharm = _new.DCharm;
                this.DCharmString = _new.DCharmString;
                this.DDelta = _new.DDelta;
                this.DDeltaString = _new.DDeltaString;
                // Deal and delete counts sit in this branch, not with the quantities.
                this.DealNumbers = _new.DealNumbers;
                this.DeleteNumbers = _new.DeleteNumbers;
                this.DGamma = _new.DGamma;
                this.DGammaString = _new.DGammaString;
                this.DLongTheta = _new.DLongTheta;
                this.DLongThetaString = _new.DLongThetaString;
                this.DRho = _new.DRho;
                this.DRhoString = _new.DRhoString;
                this.DShortTheta = _new.DShortTheta;
                this.DShortThetaString = _new.DShortThetaString;
                this.DSpeed = _new.DSpeed;
                this.DSpeedString = _new.DSpeedString;
                this.DTheta = _new.DTheta;
                this.DThetaString = _new.DThetaString;
                this.DVanna = _new.DVanna;
                this.DVannaString = _new.DVannaString;
                this.DVega = _new.DVega;
                this.DVegaString = _new.DVegaString;
                this.DVomma = _new.DVomma;
                this.DVommaString = _new.DVommaString;
                this.DZomma = _new.DZomma;
                this.DZommaString = _new.DZommaString;
                // EndTheoMktVal and EstCommission are taken here with the other profit-side
                // values.
                this.EndTheoMktVal = _new.EndTheoMktVal;
                this.EndTheoMktValString = _new.EndTheoMktValString;
                this.EstCommission = _new.EstCommission;
                this.EstCommissionString = _new.EstCommissionString;
                this.FloatProfitByDate = _new.FloatProfitByDate;
                this.FloatProfitByDatePercentString = _new.FloatProfitByDatePercentString;
                this.FloatProfitByDateString = _new.FloatProfitByDateString;
                this.FloatProfitByTrade = _new.FloatProfitByTrade;
                this.FloatProfitByTradePercentString = _new.FloatProfitByTradePercentString;
                this.FloatProfitByTradeString = _new.FloatProfitByTradeString;
                this.LockExecFrozen = _new.LockExecFrozen;
                this.LongFloatProfitByDate = _new.LongFloatProfitByDate;
                this.LongFloatProfitByDateString = _new.LongFloatProfitByDateString;
                this.LongFloatProfitByTrade = _new.LongFloatProfitByTrade;
                this.LongFloatProfitByTradeString = _new.LongFloatProfitByTradeString;
                this.LongTimeValue = _new.LongTimeValue;
                this.LongTimeValueString = _new.LongTimeValueString;
                // MarketPrice is replaced here, not in the quantity branch, so its text and value
                // change only with Greek-carrying reports.
                this.MarketPrice = _new.MarketPrice;
                this.MarketPriceString = _new.MarketPriceString;
                this.OrderNumbers = _new.OrderNumbers;
                // The raw Ori_ longs are copied as they are, next to their decimal forms; no
                // conversion happens in this method.
                this.Ori_DCharm = _new.Ori_DCharm;
                this.Ori_DDelta = _new.Ori_DDelta;
                this.Ori_DGamma = _new.Ori_DGamma;
                this.Ori_DLongTheta = _new.Ori_DLongTheta;
                this.Ori_DRho = _new.Ori_DRho;
                this.Ori_DShortTheta = _new.Ori_DShortTheta;
                this.Ori_DSpeed = _new.Ori_DSpeed;
                this.Ori_DTheta = _new.Ori_DTheta;
                this.Ori_DVanna = _new.Ori_DVanna;
                this.Ori_DVega = _new.Ori_DVega;
                this.Ori_DVomma = _new.Ori_DVomma;
                this.Ori_DZomma = _new.Ori_DZomma;
                this.Ori_LongTimeValue = _new.Ori_LongTimeValue;
                this.Ori_PctDGamma = _new.Ori_PctDGamma;
                this.Ori_PctDVanna = _new.Ori_PctDVanna;
                this.Ori_PctTdDGamma = _new.Ori_PctTdDGamma;
                this.Ori_PctYdDGamma = _new.Ori_PctYdDGamma;
                this.Ori_ShortTimeValue = _new.Ori_ShortTimeValue;
                this.Ori_TdDDelta = _new.Ori_TdDDelta;
                this.Ori_TdDGamma = _new.Ori_TdDGamma;
                this.Ori_TdDRho = _new.Ori_TdDRho;
                this.Ori_TdDTheta = _new.Ori_TdDTheta;
                this.Ori_TdDVega = _new.Ori_TdDVega;
                this.Ori_TdTimeValue = _new.Ori_TdTimeValue;
                this.Ori_TimeValue = _new.Ori_TimeValue;
                this.Ori_YdDDelta = _new.Ori_YdDDelta;
                this.Ori_YdDGamma = _new.Ori_YdDGamma;
                this.Ori_YdDRho = _new.Ori_YdDRho;
                this.Ori_YdDTheta = _new.Ori_YdDTheta;
                this.Ori_YdDVega = _new.Ori_YdDVega;
                this.Ori_YdTimeValue = _new.Ori_YdTimeValue;
                this.PctDGamma = _new.PctDGamma;
                this.PctDGammaString = _new.PctDGammaString;
                this.PctDVanna = _new.PctDVanna;
                this.PctDVannaString = _new.PctDVannaString;
                this.PctTdDGamma = _new.PctTdDGamma;
                this.PctTdDGammaString = _new.PctTdDGammaString;
                this.PctYdDGamma = _new.PctYdDGamma;
                this.PctYdDGammaString = _new.PctYdDGammaString;
                // PnL and PosDelta are replaced together with the Greeks from the same report.
                this.PnL = _new.PnL;
                this.PnLString = _new.PnLString;
                this.PosDelta = _new.PosDelta;
                this.PosDeltaString = _new.PosDeltaString;
                this.ShortFloatProfitByDate = _new.ShortFloatProfitByDate;
                this.ShortFloatProfitByDateString = _new.ShortFloatProfitByDateString;
                this.ShortFloatProfitByTrade = _new.ShortFloatProfitByTrade;
                this.ShortFloatProfitByTradeString = _new.ShortFloatProfitByTradeString;
                this.ShortTimeValue = _new.ShortTimeValue;
                this.ShortTimeValueString = _new.ShortTimeValueString;
                this.TdBSPnL = _new.TdBSPnL;
                this.TdBSPnLString = _new.TdBSPnLString;
                this.TdBSTheoPnL = _new.TdBSTheoPnL;
                this.TdBSTheoPnLString = _new.TdBSTheoPnLString;
                this.TdBuyPnL = _new.TdBuyPnL;
                this.TdBuyPnLString = _new.TdBuyPnLString;
                this.TdBuyTheoPnL = _new.TdBuyTheoPnL;
                this.TdBuyTheoPnLString = _new.TdBuyTheoPnLString;
                this.TdDDelta = _new.TdDDelta;
                this.TdDDeltaString = _new.TdDDeltaString;
                this.TdDGamma = _new.TdDGamma;
                this.TdDGammaString = _new.TdDGammaString;
                this.TdDRho = _new.TdDRho;
                this.TdDRhoString = _new.TdDRhoString;
                this.TdDTheta = _new.TdDTheta;
                this.TdDThetaString = _new.TdDThetaString;
                this.TdDVega = _new.TdDVega;
                this.TdDVegaString = _new.TdDVegaString;
                this.TdPosDelta = _new.TdPosDelta;
                this.TdPosDeltaString = _new.TdPosDeltaString;
                this.TdSellPnL = _new.TdSellPnL;
                this.TdSellPnLString = _new.TdSellPnLString;
                this.TdSellTheoPnL = _new.TdSellTheoPnL;
                this.TdSellTheoPnLString = _new.TdSellTheoPnLString;
                this.TdTimeValue = _new.TdTimeValue;
                this.TdTimeValueString = _new.TdTimeValueString;
                this.TheoMktVal = _new.TheoMktVal;
                this.TheoMktValString = _new.TheoMktValString;
                this.TheoPnL = _new.TheoPnL;
                this.TheoPnLString = _new.TheoPnLString;
                this.TimeValue = _new.TimeValue;
                this.TimeValueString = _new.TimeValueString;
                // TodayProfit and TotalProfit update only here, so a quantity-only report leaves
                // the profit text from the previous Greek-carrying report.
                this.TodayProfit = _new.TodayProfit;
                this.TodayProfitString = _new.TodayProfitString;
                this.TotalProfit = _new.TotalProfit;
                this.TotalProfitString = _new.TotalProfitString;
                this.YdDDelta = _new.YdDDelta;
                this.YdDDeltaString = _new.YdDDeltaString;
                this.YdDGamma = _new.YdDGamma;
                this.YdDGammaString = _new.YdDGammaString;
                this.YdDRho = _new.YdDRho;
                this.YdDRhoString = _new.YdDRhoString;
                this.YdDTheta = _new.YdDTheta;
                this.YdDThetaString = _new.YdDThetaString;
                this.YdDVega = _new.YdDVega;
                this.YdDVegaString = _new.YdDVegaString;
                this.YdLongTheoPnL = _new.YdLongTheoPnL;
                this.YdLongTheoPnLString = _new.YdLongTheoPnLString;
                this.YdOrgLongPnL = _new.YdOrgLongPnL;
                this.YdOrgLongPnLString = _new.YdOrgLongPnLString;
                this.YdOrgPnL = _new.YdOrgPnL;
                this.YdOrgPnLString = _new.YdOrgPnLString;
                this.YdOrgShortPnL = _new.YdOrgShortPnL;
                this.YdOrgShortPnLString = _new.YdOrgShortPnLString;
                this.YdPosDelta = _new.YdPosDelta;
                this.YdPosDeltaString = _new.YdPosDeltaString;
                this.YdShortTheoPnL = _new.YdShortTheoPnL;
                this.YdShortTheoPnLString = _new.YdShortTheoPnLString;
                this.YdTheoPnL = _new.YdTheoPnL;
                this.YdTheoPnLString = _new.YdTheoPnLString;
                // When the method returns, fields outside the branches that ran still hold values
                // from whichever earlier report last filled them.
                this.YdTimeValue = _new.YdTimeValue;
                this.YdTimeValueString = _new.YdTimeValueString;
            }
        }
    }

    /// <summary>A simulated position (the trading core's paper positions), keyed by symbol.</summary>
    public class SimPosition : Position
    {
    }
}
