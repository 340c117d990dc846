/*
 * Holds the order service's data records: hedge pool reports, per-account reports of exercise,
 * combination, closed position and lock requests, investment groups, and the position tracker's
 * summed figures. HedgePool and AccountRecord build string keys from their own fields. HedgePool
 * can also copy itself and take over another report's values in place. String fields start as
 * empty strings and lists start empty, so a record whose field is never set reads as empty text
 * rather than null. Apart from the lists a Portfolio is given, each type holds only its own values
 * and needs no order of calls.
 */
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A hedge pool report of the trading core's extended reports (JSON), for the account
    /// MonitorAccount of BrokerID.
    /// </summary>
    public class HedgePool : IHedgePoolTemplate
    {
        /// <summary>
        /// Backing field of Key; null or empty means no key has been set, and Key then falls back
        /// to ReportID.
        /// </summary>
        private string _key;

        /// <summary>The report's key; its ReportID while none is set.</summary>
        public string Key
        {
            // Example: with _key empty and ReportID "R7", Key reads "R7"; after Key = "K1" it
            // reads "K1". Setting Key back to "" or null makes it follow ReportID again, including
            // later changes to ReportID.
            get { return string.IsNullOrEmpty(_key) ? ReportID : _key; }
            set { _key = value; }
        }

        /// <summary>1 marks a report the order service ignores.</summary>
        public int DataType { get; set; }
        /// <summary>
        /// The defaults are empty strings, so the key methods format empty text for fields never
        /// set; ToPoolKey on a fresh report gives "--".
        /// </summary>
        public string ReportID { get; set; } = string.Empty;
        public string BrokerID { get; set; } = string.Empty;
        public string Exchange { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public string MonitorAccount { get; set; } = string.Empty;
        public string MonitorSecurity { get; set; } = string.Empty;
        public string MonitorSecurityID { get; set; } = string.Empty;
        public string MonitorSecurityName { get; set; } = string.Empty;
        public string OrderSymbol { get; set; } = string.Empty;
        public string OrderSymbolName { get; set; } = string.Empty;
        public string UserKey { get; set; } = string.Empty;

        /// <summary>The monitored account.</summary>
        public string AccountID
        {
            // AccountID has no field of its own and only reads and writes MonitorAccount, so
            // writing either property changes what both return.
            get { return MonitorAccount; }
            set { MonitorAccount = value; }
        }

        public string ToAccountKey()
        {
            // Fills PuzzleConstant.AccountKeyFormat with Exchange, BrokerID and AccountID in that
            // order, so the key's layout changes with that constant.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }

        public string ToChannelKey()
        {
            // Like ToAccountKey, with Symbol inserted as the second argument: Exchange, Symbol,
            // BrokerID, AccountID into PuzzleConstant.ChannelKeyFormat.
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, AccountID);
        }

        public string ToPoolKey()
        {
            // Unlike the other keys, this one leaves out Exchange and Symbol and ends with
            // MonitorSecurity. Example: BrokerID "B1", MonitorAccount "A1" and MonitorSecurity
            // "S1" give "B1-A1-S1".
            return string.Format("{0}-{1}-{2}", BrokerID, AccountID, MonitorSecurity);
        }

        public IHedgePoolTemplate clone()
        {
            // MemberwiseClone copies every field, _key included, so the clone keeps an explicitly
            // set key. All fields are strings or an int, so later changes to the clone's
            // properties leave the source unchanged.
            return (HedgePool)MemberwiseClone();
        }

        public void update(IHedgePoolTemplate hedgePool)
        {
            // Only another HedgePool can be taken over; a null argument or any other
            // IHedgePoolTemplate makes the call return without changing anything and without an
            // error.
            HedgePool _new = hedgePool as HedgePool;
            if (_new == null)
                return;
            // Copies the raw _key, not Key. If the source has no key of its own, this report drops
            // its own key too and follows the ReportID copied below.
            _key = _new._key;
            // Every field is copied, so afterwards all three key methods give the source's keys.
            // This object stays the same instance, so references already held to it see the new
            // values.
            DataType = _new.DataType;
            ReportID = _new.ReportID;
            BrokerID = _new.BrokerID;
            Exchange = _new.Exchange;
            Symbol = _new.Symbol;
            MonitorAccount = _new.MonitorAccount;
            MonitorSecurity = _new.MonitorSecurity;
            MonitorSecurityID = _new.MonitorSecurityID;
            MonitorSecurityName = _new.MonitorSecurityName;
            OrderSymbol = _new.OrderSymbol;
            OrderSymbolName = _new.OrderSymbolName;
            UserKey = _new.UserKey;
        }
    }

    /// <summary>
    /// A record the order service keeps per account: its broker, account, the key it is kept under
    /// and whether it is the last of a batch.
    /// </summary>
    public abstract class AccountRecord
    {
        /// <summary>
        /// These fields start empty, so the keys of a fresh record are just "-".
        /// </summary>
        public string BrokerID { get; set; } = string.Empty;
        public string Account { get; set; } = string.Empty;
        /// <summary>
        /// Set on the record that ends a batch; the class itself only stores the flag.
        /// </summary>
        public bool IsLast { get; set; }

        /// <summary>"BrokerID-Account", the key the order service keeps these records under.</summary>
        public string ToAccountKey()
        {
            // Example: BrokerID "B1" and Account "A1" give "B1-A1".
            return string.Format("{0}-{1}", BrokerID, Account);
        }

        public string ToChannelKey()
        {
            // Gives exactly the same text as ToAccountKey, so a record's channel key and account
            // key are always equal. Changing one format without the other would make them differ.
            return string.Format("{0}-{1}", BrokerID, Account);
        }
    }

    /// <summary>An exercise (or give-up) request of an option position and its state; texts as the core gives them.</summary>
    public class ExerciseData : AccountRecord
    {
        /// <summary>
        /// Every field here is a string, with Volume, RequestID and the dates included, so nothing
        /// is parsed or checked in this class. Each ...String field beside a code field, such as
        /// ActionType or ExecStatus, holds that code's text as the core gives it.
        /// </summary>
        public string AccountName { get; set; } = string.Empty;
        public string ActionType { get; set; } = string.Empty;
        public string ActionTypeString { get; set; } = string.Empty;
        public string BrokerName { get; set; } = string.Empty;
        public string CancelString { get; set; } = string.Empty;
        public string CancelTime { get; set; } = string.Empty;
        public string CloseFlag { get; set; } = string.Empty;
        public string CloseFlagString { get; set; } = string.Empty;
        public string ExchangeID { get; set; } = string.Empty;
        public string ExchangeInstID { get; set; } = string.Empty;
        public string ExecOrderSysID { get; set; } = string.Empty;
        public string ExecResult { get; set; } = string.Empty;
        public string ExecStatus { get; set; } = string.Empty;
        public string ExecStatusString { get; set; } = string.Empty;
        public string HedgeFlag { get; set; } = string.Empty;
        public string HedgeFlagString { get; set; } = string.Empty;
        public string InsertDate { get; set; } = string.Empty;
        public string InsertTime { get; set; } = string.Empty;
        public string LoginID { get; set; } = string.Empty;
        public string OffsetFlag { get; set; } = string.Empty;
        public string OffsetFlagString { get; set; } = string.Empty;
        public string PosiDirection { get; set; } = string.Empty;
        public string PosiDirectionString { get; set; } = string.Empty;
        public string RequestID { get; set; } = string.Empty;
        public string ReservePositionFlag { get; set; } = string.Empty;
        public string ReservePositionFlagString { get; set; } = string.Empty;
        public string SelfCloseFlag { get; set; } = string.Empty;
        public string SelfCloseFlagString { get; set; } = string.Empty;
        public string SetPRIADJ { get; set; } = string.Empty;
        public string SettlementID { get; set; } = string.Empty;
        public string SpreadType { get; set; } = string.Empty;
        public string SpreadTypeString { get; set; } = string.Empty;
        public string StatusMsg { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public string SymbolA { get; set; } = string.Empty;
        public string SymbolB { get; set; } = string.Empty;
        public string TradingDay { get; set; } = string.Empty;
        public string UpdateTime { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Volume { get; set; } = string.Empty;
    }

    /// <summary>A combination (or split) request of option positions and its state.</summary>
    public class CombReportData : AccountRecord
    {
        /// <summary>
        /// Quantity and FilledQuantity are ints that start at 0; all other fields are texts that
        /// start empty.
        /// </summary>
        public string CombSide { get; set; } = string.Empty;
        public string ExecType { get; set; } = string.Empty;
        public string FilledID { get; set; } = string.Empty;
        public int FilledQuantity { get; set; }
        public string FilledTime { get; set; } = string.Empty;
        public string InsertTime { get; set; } = string.Empty;
        public string OptCombCode { get; set; } = string.Empty;
        public string OptCombID { get; set; } = string.Empty;
        public string OrderID { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string SpreadType { get; set; } = string.Empty;
        public string SpreadTypeString { get; set; } = string.Empty;
        public string StatusMsg { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
    }

    /// <summary>
    /// A closed position (a detail), or the summary of one symbol's closed positions with its
    /// details in DetailList. Prices are the core's fixed-point values; profits, fees and taxes
    /// are scaled to money.
    /// </summary>
    public class ClosedPositionData : AccountRecord
    {
        public string AccountName { get; set; } = string.Empty;
        public string BrokerName { get; set; } = string.Empty;
        /// <summary>
        /// Prices are long fixed-point values, each with a ...String text beside it. This class
        /// holds no scale, so the long cannot be read as a price on its own.
        /// </summary>
        public long ClosePrice { get; set; }
        public string ClosePriceString { get; set; } = string.Empty;
        /// <summary>
        /// Profits, Fee and Tax are decimal money amounts, unlike the long prices, and each also
        /// has a ...String text.
        /// </summary>
        public decimal CloseProfitByDate { get; set; }
        public string CloseProfitByDateString { get; set; } = string.Empty;
        public decimal CloseProfitByTrade { get; set; }
        public string CloseProfitByTradeString { get; set; } = string.Empty;
        public int CloseVolume { get; set; }
        public string Exchange { get; set; } = string.Empty;
        public decimal Fee { get; set; }
        public string FeeString { get; set; } = string.Empty;
        public string Index { get; set; } = string.Empty;
        public long LongAvgPrice { get; set; }
        public string LongAvgPriceString { get; set; } = string.Empty;
        public int LongLots { get; set; }
        public string OpenDate { get; set; } = string.Empty;
        public long OpenPrice { get; set; }
        public string OpenPriceString { get; set; } = string.Empty;
        public string OrderID { get; set; } = string.Empty;
        public string OrgOrderID { get; set; } = string.Empty;
        public string SetPRIADJ { get; set; } = string.Empty;
        public long ShortAvgPrice { get; set; }
        public string ShortAvgPriceString { get; set; } = string.Empty;
        public int ShortLots { get; set; }
        /// <summary>
        /// Side is a plain int; nothing in this class ties it to BSType's values.
        /// </summary>
        public int Side { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal Tax { get; set; }
        public string TaxString { get; set; } = string.Empty;
        public string TransactDate { get; set; } = string.Empty;
        /// <summary>
        /// Starts empty for every record. A summary keeps its details here, and since a detail is
        /// itself a ClosedPositionData, the type allows nesting with no fixed depth.
        /// </summary>
        public List<ClosedPositionData> DetailList { get; set; } = new List<ClosedPositionData>();
    }

    /// <summary>A lock (or unlock) request of a stock position and its state.</summary>
    public class LockReportData : AccountRecord
    {
        /// <summary>
        /// As in ExerciseData, every field, Volume included, is text that starts empty; nothing is
        /// parsed here.
        /// </summary>
        public string AccountName { get; set; } = string.Empty;
        public string ActionType { get; set; } = string.Empty;
        public string BrokerName { get; set; } = string.Empty;
        public string ExchangeID { get; set; } = string.Empty;
        public string ExchangeInstID { get; set; } = string.Empty;
        public string ExecResult { get; set; } = string.Empty;
        public string InsertDate { get; set; } = string.Empty;
        public string InsertTime { get; set; } = string.Empty;
        public string LockStatus { get; set; } = string.Empty;
        public string LoginID { get; set; } = string.Empty;
        public string OrderID { get; set; } = string.Empty;
        public string StatusMsg { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public string UpdateTime { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Volume { get; set; } = string.Empty;
    }

    /// <summary>
    /// An investment group of InvestGroupSetting.ini: a section names accounts and symbols; the
    /// section ALLSection (and the parameterless group) stands for every account.
    /// </summary>
    public class Portfolio
    {
        /// <summary>
        /// Name of the section, and of the default group, that stands for every account.
        /// </summary>
        public const string ALLSection = "ALL";

        public Portfolio()
        {
            // A parameterless Portfolio is the ALL group, with an empty description and empty
            // account and symbol lists.
            Name = ALLSection;
        }

        public Portfolio(string name, string description, List<TradingAccount> accounts, List<string> symbols)
        {
            // The lists are stored as given, not copied. Later changes to the caller's lists show
            // in this Portfolio, and a null argument leaves the property null instead of the empty
            // default.
            Name = name;
            Description = description;
            Accounts = accounts;
            Symbols = symbols;
        }

        public string Name { get; set; }
        public string Description { get; set; } = string.Empty;
        public List<TradingAccount> Accounts { get; set; } = new List<TradingAccount>();
        public List<string> Symbols { get; set; } = new List<string>();
    }

    /// <summary>An extended (server-side) order; the order service sends it to the core as JSON.</summary>
    public class ExtendOrder
    {
    }

    /// <summary>
    /// The position tracker's figures of one group of positions: dollar Greeks, time value,
    /// profit and loss, open interest, fills and order counts (values scaled to money, with their
    /// texts).
    /// </summary>
    public class SumPosGreeks
    {
        /// <summary>
        /// Each decimal figure in this class has a matching ...String property with its text. The
        /// int counts, such as fills, open interest and order numbers, have none. Figures start at
        /// zero and texts start empty.
        /// </summary>
        public decimal D_1PctGamma { get; set; }
        public string D_1PctGammaString { get; set; } = string.Empty;
        public decimal D_1PctTdGamma { get; set; }
        public string D_1PctTdGammaString { get; set; } = string.Empty;
        public decimal D_1PctTdVanna { get; set; }
        public string D_1PctTdVannaString { get; set; } = string.Empty;
        public decimal D_1PctVanna { get; set; }
        public string D_1PctVannaString { get; set; } = string.Empty;
        public decimal D_1PctYdOrgGamma { get; set; }
        public string D_1PctYdOrgGammaString { get; set; } = string.Empty;
        public int D_BSFill { get; set; }
        public int D_BuyFill { get; set; }
        public int D_CallOI { get; set; }
        public int D_CallPos { get; set; }
        public decimal D_Charm { get; set; }
        public string D_CharmString { get; set; } = string.Empty;
        public decimal D_Delta { get; set; }
        public string D_DeltaString { get; set; } = string.Empty;
        public decimal D_Gamma { get; set; }
        public string D_GammaString { get; set; } = string.Empty;
        public int D_LongOI { get; set; }
        public int D_PutOI { get; set; }
        public int D_PutPos { get; set; }
        public decimal D_Rho { get; set; }
        public string D_RhoString { get; set; } = string.Empty;
        public int D_SellFill { get; set; }
        public int D_ShortOI { get; set; }
        public decimal D_Speed { get; set; }
        public string D_SpeedString { get; set; } = string.Empty;
        public decimal D_SqrtVega { get; set; }
        public string D_SqrtVegaString { get; set; } = string.Empty;
        public int D_TdCallOI { get; set; }
        public decimal D_TdCharm { get; set; }
        public string D_TdCharmString { get; set; } = string.Empty;
        public int D_TdCloseQty { get; set; }
        public decimal D_TdDelta { get; set; }
        public string D_TdDeltaString { get; set; } = string.Empty;
        public decimal D_TdGamma { get; set; }
        public string D_TdGammaString { get; set; } = string.Empty;
        public int D_TdOpenQty { get; set; }
        public int D_TdPutOI { get; set; }
        public decimal D_TdRho { get; set; }
        public string D_TdRhoString { get; set; } = string.Empty;
        public decimal D_TdSpeed { get; set; }
        public string D_TdSpeedString { get; set; } = string.Empty;
        public decimal D_TdSqrtVega { get; set; }
        public string D_TdSqrtVegaString { get; set; } = string.Empty;
        public decimal D_TdTheta { get; set; }
        public string D_TdThetaString { get; set; } = string.Empty;
        public decimal D_TdVanna { get; set; }
        public string D_TdVannaString { get; set; } = string.Empty;
        public decimal D_TdVega { get; set; }
        public string D_TdVegaString { get; set; } = string.Empty;
        public decimal D_TdVomma { get; set; }
        public string D_TdVommaString { get; set; } = string.Empty;
        public decimal D_TdZomma { get; set; }
        public string D_TdZommaString { get; set; } = string.Empty;
        public decimal D_Theta { get; set; }
        public string D_ThetaString { get; set; } = string.Empty;
        public decimal D_Vanna { get; set; }
        public string D_VannaString { get; set; } = string.Empty;
        public decimal D_Vega { get; set; }
        public string D_VegaString { get; set; } = string.Empty;
        public decimal D_Vomma { get; set; }
        public string D_VommaString { get; set; } = string.Empty;
        public int D_YdOrgCallOI { get; set; }
        public decimal D_YdOrgDelta { get; set; }
        public string D_YdOrgDeltaString { get; set; } = string.Empty;
        public decimal D_YdOrgGamma { get; set; }
        public string D_YdOrgGammaString { get; set; } = string.Empty;
        public int D_YdOrgLongOI { get; set; }
        public int D_YdOrgPutOI { get; set; }
        public decimal D_YdOrgRho { get; set; }
        public string D_YdOrgRhoString { get; set; } = string.Empty;
        public int D_YdOrgShortOI { get; set; }
        public decimal D_YdOrgTheta { get; set; }
        public string D_YdOrgThetaString { get; set; } = string.Empty;
        public decimal D_YdOrgVega { get; set; }
        public string D_YdOrgVegaString { get; set; } = string.Empty;
        public decimal D_YdSqrtVega { get; set; }
        public string D_YdSqrtVegaString { get; set; } = string.Empty;
        public decimal D_Zomma { get; set; }
        public string D_ZommaString { get; set; } = string.Empty;
        /// <summary>
        /// The deal, delete and order counts each have Opt and Underly variants. The class does not
        /// add them up, so nothing keeps a total equal to the sum of its two parts.
        /// </summary>
        public int DealNumbers { get; set; }
        public int DealNumbersOpt { get; set; }
        public int DealNumbersUnderly { get; set; }
        public int DeleteNumbers { get; set; }
        public int DeleteNumbersOpt { get; set; }
        public int DeleteNumbersUnderly { get; set; }
        public decimal EstCommission { get; set; }
        public string EstCommissionString { get; set; } = string.Empty;
        public int OrderNumbers { get; set; }
        public int OrderNumbersOpt { get; set; }
        public int OrderNumbersUnderly { get; set; }
        /// <summary>
        /// Stored as given, together with its text. The class does not compute the ratio from the
        /// fill or position counts.
        /// </summary>
        public decimal PosFillRatio { get; set; }
        public string PosFillRatioString { get; set; } = string.Empty;
        public decimal TdBSPnL { get; set; }
        public string TdBSPnLString { get; set; } = string.Empty;
        public decimal TdBSTheoPnL { get; set; }
        public string TdBSTheoPnLString { get; set; } = string.Empty;
        public decimal TdTimeValue { get; set; }
        public string TdTimeValueString { get; set; } = string.Empty;
        public decimal TotalClosePnL { get; set; }
        public string TotalClosePnLString { get; set; } = string.Empty;
        public decimal TotalFloatPnL { get; set; }
        public string TotalFloatPnLString { get; set; } = string.Empty;
        public decimal TotalPnL { get; set; }
        public string TotalPnLString { get; set; } = string.Empty;
        public decimal TotalTheoPnL { get; set; }
        public string TotalTheoPnLString { get; set; } = string.Empty;
        public decimal TotalTimeValue { get; set; }
        public string TotalTimeValueString { get; set; } = string.Empty;
        /// <summary>
        /// These underlying figures are stored apart from D_Delta, D_TdDelta and D_YdOrgDelta;
        /// neither set is derived from the other here.
        /// </summary>
        public decimal Underlying_D_Delta { get; set; }
        public string Underlying_D_DeltaString { get; set; } = string.Empty;
        public decimal Underlying_D_TdDelta { get; set; }
        public string Underlying_D_TdDeltaString { get; set; } = string.Empty;
        public decimal Underlying_D_YdOrgDelta { get; set; }
        public string Underlying_D_YdOrgDeltaString { get; set; } = string.Empty;
        public decimal YdOrgPnL { get; set; }
        public string YdOrgPnLString { get; set; } = string.Empty;
        public decimal YdOrgTheoPnL { get; set; }
        public string YdOrgTheoPnLString { get; set; } = string.Empty;
        public decimal YdOrgTimeValue { get; set; }
        public string YdOrgTimeValueString { get; set; } = string.Empty;
    }

    /// <summary>The position tracker's figures of one underlying, by group key.</summary>
    public class UnderlyingSumPosGreeks
    {
        /// <summary>
        /// Starts as an empty dictionary keyed by group key. Keys compare by exact, case-sensitive
        /// text, and the whole dictionary can be replaced through the setter.
        /// </summary>
        public Dictionary<string, SumPosGreeks> dctSummmary { get; set; } = new Dictionary<string, SumPosGreeks>();
    }
}
