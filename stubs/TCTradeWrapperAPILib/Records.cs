// Stand-in for the trade COM client's data objects (TCTradeWrapperAPILib): the records
// CTCTradeAPIEx fills from the core's book, and the order parameters it takes.
namespace TCTradeWrapperAPILib
{
    /// <summary>A trading account record (GetAccountData ACCOUNT).</summary>
    public partial class adiAccountItem : ADIData
    {
        public string Account { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string AccountType { get; set; } = "";
        public string LoginID { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public string OrderExchange { get; set; } = "";
        public string UserName { get; set; } = "";
        public int Status { get; set; }
    }

    /// <summary>A margin record (GetAccountData MARGIN); money in units of 1e-6.</summary>
    public class ADIMargin : ADIData
    {
        public string Account { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public string UserName { get; set; } = "";
        public string LoginID { get; set; } = "";
        public string CurrencyToClient { get; set; } = "";
        public string CurrencyToSystem { get; set; } = "";
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long AccountValueAtMarket { get; set; }
        public long BeginningBalance { get; set; }
        public long BrokerageFee { get; set; }
        public long CashActivity { get; set; }
        public long CashIn { get; set; }
        public long Commissions { get; set; }
        public long ConvertedAccountValueAtMkt { get; set; }
        public long Credit { get; set; }
        public long CurrMargin { get; set; }
        public long CurrencyConversionRate { get; set; }
        public long DeliveryMargin { get; set; }
        public long Deposit { get; set; }
        public long EndingBalance { get; set; }
        public long ExcessEquity { get; set; }
        public long ExchangeClearinigFee { get; set; }
        public long ExchangeDeliveryMargin { get; set; }
        public long ExchangeMargin { get; set; }
        public long ExerciseIncome { get; set; }
        public long FrozenCash { get; set; }
        public long FrozenCommission { get; set; }
        public long FrozenMargin { get; set; }
        public long GrossPL { get; set; }
        public long IncomeBalance { get; set; }
        public long InitialMarginRequirement { get; set; }
        public long Interest { get; set; }
        public long InterestBase { get; set; }
        public long MaintenanceMarginRequirement { get; set; }
        public long MarginDeficit { get; set; }
        public long Mortgage { get; set; }
        public long NetPL { get; set; }
        public long OpenTradeEquity { get; set; }
        public long OptionNetMarketValue { get; set; }
        public long OptionPremium { get; set; }
        public long PreCredit { get; set; }
        public long PreDeposit { get; set; }
        public long PreMargin { get; set; }
        public long PreMortgage { get; set; }
        public long ReserveBalance { get; set; }
        public long TotalEquity { get; set; }
        public long Withdraw { get; set; }
        public long WithdrawQuota { get; set; }
    }

    /// <summary>A position record (GetAccountData POSITION kinds); prices and money in units of 1e-10.</summary>
    public partial class ADIPosition : ADIData
    {
        public string Account { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public string LoginID { get; set; } = "";
        public string UserName { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string SymbolB { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string SecurityType { get; set; } = "";
        public string Security { get; set; } = "";
        public string Security2 { get; set; } = "";
        public string Month { get; set; } = "";
        public string Month2 { get; set; } = "";
        public string CallPut { get; set; } = "";
        public string CallPut2 { get; set; } = "";
        public string CurrencyToSystem { get; set; } = "";
        public int Quantity { get; set; }
        public int Side { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        public int TodayLongQty { get; set; }
        public int TodayShortQty { get; set; }
        public int YdLongQty { get; set; }
        public int YdShortQty { get; set; }
        public int TdBuyQty { get; set; }
        public int TdSellQty { get; set; }
        public int TdTotalQty { get; set; }
        public int LongAvailable { get; set; }
        public int ShortAvailable { get; set; }
        public int LongFrozen { get; set; }
        public int ShortFrozen { get; set; }
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        public int OpenVolume { get; set; }
        public int CloseVolume { get; set; }
        public int Covered { get; set; }
        public int CombPosition { get; set; }
        public int CombLongFrozen { get; set; }
        public int CombShortFrozen { get; set; }
        public int StrikeFrozen { get; set; }
        public int AbandonFrozen { get; set; }
        public int Lock_ExecFrozen { get; set; }
        public int OpenDate { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long AvgPrice { get; set; }
        public long LongAvgPrice { get; set; }
        public long ShortAvgPrice { get; set; }
        public long OpenPrice { get; set; }
        public long StrikePrice { get; set; }
        public long StrikePrice2 { get; set; }
        public long SettlementPrice { get; set; }
        public long PrevSettlementPrice { get; set; }
        public long UsedMargin { get; set; }
        public long PreMargin { get; set; }
        public long FrozenMargin { get; set; }
        public long FrozenCash { get; set; }
        public long CashIn { get; set; }
        public long Commission { get; set; }
        public long OpenCost { get; set; }
        public long PositionCost { get; set; }
        public long OpenAmount { get; set; }
        public long CloseAmount { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public long UnrealizedPL { get; set; }
        public long LongFrozenAmount { get; set; }
        public long ShortFrozenAmount { get; set; }
        public long StrikeFrozenAmount { get; set; }
    }

    /// <summary>A closed-position record (GetAccountData 12); prices and money in units of 1e-10.</summary>
    public class ADIFutureClosedPosition : ADIData
    {
        public string Account { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string OrderID { get; set; } = "";
        public string OrgOrderID { get; set; } = "";
        public string Symbol { get; set; } = "";
        public int CloseQuantity { get; set; }
        public int OpenDate { get; set; }
        public int Side { get; set; }
        public int TradingDay { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long OpenPrice { get; set; }
        public long ClosePrice { get; set; }
        public long CloseProfitByDate { get; set; }
        public long CloseProfitByTrade { get; set; }
        public long Fee { get; set; }
        public long Tax { get; set; }
    }

    /// <summary>New-order parameters for futures and options (NewOrder2 9); prices as display strings.</summary>
    public partial class NOPFutOpt
    {
        public string Account { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string SymbolB { get; set; } = "";
        public string Price { get; set; } = "";
        public string StopPrice { get; set; } = "";
        public string TouchPrice { get; set; } = "";
        public string ChasePrice { get; set; } = "";
        public string ContingentSymbol { get; set; } = "";
        public string ExtCommands { get; set; } = "";
        public string GroupID { get; set; } = "";
        public string Strategy { get; set; } = "";
        public string UserKey1 { get; set; } = "";
        public string UserKey2 { get; set; } = "";
        public string UserKey3 { get; set; } = "";
        public string Breakeven { get; set; } = "";
        public string BreakevenOffset { get; set; } = "";
        public int Side { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int PositionEffect { get; set; }
        public int OrderQty { get; set; }
        public int DayTrade { get; set; }
        public int DiscloseQty { get; set; }
        public int Synthetic { get; set; }
        public int SlicedType { get; set; }
        public int GroupType { get; set; }
        public int TouchCondition { get; set; }
        public int TouchField { get; set; }
        public int Consecutive { get; set; }
        public int NumberOfRetries { get; set; }
        public int RetryInterval { get; set; }
        public int SpreadType { get; set; }
        public int Variance { get; set; }
        public int TrailingField { get; set; }
        public int TrailingType { get; set; }
        public int Interval { get; set; }
        public int LeftoverAction { get; set; }
        public long TrailingAmount { get; set; }
    }

    /// <summary>New-order parameters for stocks (NewOrder2 8); prices as display strings.</summary>
    public class NOPStock
    {
        public string Account { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string Security { get; set; } = "";
        public string Price { get; set; } = "";
        public string StopPrice { get; set; } = "";
        public string TouchPrice { get; set; } = "";
        public string ChasePrice { get; set; } = "";
        public string ExtCommands { get; set; } = "";
        public string GroupID { get; set; } = "";
        public string Strategy { get; set; } = "";
        public string UserKey1 { get; set; } = "";
        public string UserKey2 { get; set; } = "";
        public string UserKey3 { get; set; } = "";
        public string Breakeven { get; set; } = "";
        public string BreakevenOffset { get; set; } = "";
        public int Side { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int OrderQty { get; set; }
        public int DiscloseQty { get; set; }
        public int Synthetic { get; set; }
        public int SlicedType { get; set; }
        public int GroupType { get; set; }
        public int TouchCondition { get; set; }
        public int TouchField { get; set; }
        public int Variance { get; set; }
        public int TrailingField { get; set; }
        public int TrailingType { get; set; }
        public int Interval { get; set; }
        public int LeftoverAction { get; set; }
        public long TrailingAmount { get; set; }
    }

    /// <summary>Replace parameters (ReplaceOrder); prices in units of 1e-10.</summary>
    public class NOPReplaceOrder
    {
        public string ReportID { get; set; } = "";
        public int ReplaceExecType { get; set; }
        public int TimeInForce { get; set; }
        public int OrderQty { get; set; }
        public long Price { get; set; }
        public long StopPrice { get; set; }
    }

    /// <summary>An order report (GetReportData 0); prices in units of 1e-10.</summary>
    public partial class RPTExecutionReport : ADIData
    {
        public string ReportID { get; set; } = "";
        public string OrderID { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Account { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string SymbolB { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string SecurityType { get; set; } = "";
        public string CallPut { get; set; } = "";
        public string CallPut2 { get; set; } = "";
        public string ExecTypeText { get; set; } = "";
        public string TouchCondition { get; set; } = "";
        public string Group { get; set; } = "";
        public string Strategy { get; set; } = "";
        public string UserKey1 { get; set; } = "";
        public string UserKey2 { get; set; } = "";
        public string UserKey3 { get; set; } = "";
        public string OrderResult { get; set; } = "";
        public int ExecType { get; set; }
        public int OrderType { get; set; }
        public int TimeInForce { get; set; }
        public int PositionEffect { get; set; }
        public int Side { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int DayTrade { get; set; }
        public int OrderQty { get; set; }
        public int OriginalQty { get; set; }
        public int CumQty { get; set; }
        public int LeavesQty { get; set; }
        public int ErrorCode { get; set; }
        public int FilledOrdersCount { get; set; }
        public int StrikePrice { get; set; }
        public int StrikePrice2 { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long Price { get; set; }
        public long StopPrice { get; set; }
        public long AvgPrice { get; set; }
        public long TriggeredPrice { get; set; }
        public long TrailingAmount { get; set; }
    }

    /// <summary>A fill report (GetReportData 0 with a fill id); prices in units of 1e-10.</summary>
    public class RptFilledOrder : ADIData
    {
        public string ReportID { get; set; } = "";
        public string OrderID { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Account { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string SymbolB { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string Security { get; set; } = "";
        public string SecurityType { get; set; } = "";
        public string CallPut { get; set; } = "";
        public string ExCode { get; set; } = "";
        public string UserKey1 { get; set; } = "";
        public string UserKey2 { get; set; } = "";
        public int Side { get; set; }
        public int Side1 { get; set; }
        public int Side2 { get; set; }
        public int PositionEffect { get; set; }
        public int MatchedQty { get; set; }
        public int StrikePrice { get; set; }
        public int TradeType { get; set; }
        public int TransactDate { get; set; }
        public int TransactTime { get; set; }
        public long MatchedPrice { get; set; }
    }

    /// <summary>A spread order report (GetReportData 15).</summary>
    public partial class RptSpreadOrder : ADIData
    {
        public string SpdReportID { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string UserKey1 { get; set; } = "";
        public int Side { get; set; }
        public int OrderQty { get; set; }
        public int MarketQty { get; set; }
        public long Price { get; set; }
    }
}
