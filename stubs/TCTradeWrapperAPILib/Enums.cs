// Stand-in for the trade COM client's constants (TCTradeWrapperAPILib). Values follow what the
// callers send and test: data kinds 1 account, 5 margin, 6/7/10 positions, 12 closed positions,
// 21 exercises, 31 account groups; report kinds 0 one report, 3 all, 4/5 working orders of a symbol; order
// types 1 market, 2 limit, 3 stop, 4 stop limit; exec types 0 new, 4 partly filled, 5 filled,
// 6 replaced, 8 rejected, 10 cancelled, 12 note; new-order kinds 8 stock, 9 futures/options.
namespace TCTradeWrapperAPILib
{
    public enum ACCOUNT_DATA_TYPE
    {
        ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_MARGIN = 5, ACCOUNT_DATA_TYPE_POSITION = 6,
        ACCOUNT_DATA_TYPE_REALTIME_POSITION = 7, ACCOUNT_DATA_TYPE_SYMBOL_POSITION = 10,
        ACCOUNT_DATA_TYPE_POSITION_VIRTUAL = 40, ACCOUNT_DATA_TYPE_REALTIME_POSITION_VIRTUAL = 41,
        ACCOUNT_DATA_TYPE_REALTIME_POSITION_DETAIL = 42, ACCOUNT_DATA_TYPE_CASH_DIVIDEND = 43, ACCOUNT_DATA_TYPE_AVAILABLE = 44,
        ACCOUNT_DATA_TYPE_FUTURE_CLOSED = 12, ACCOUNT_DATA_TYPE_GROUP_ACCOUNT = 31,
        // The exercise requests (026 reads them under 21).
        ACCOUNT_DATA_TYPE_EXERCISE_STATUS = 21,
        // Kinds the simulated core holds no data for (it never sends them).
        ACCOUNT_DATA_TYPE_REALTIME_POSITION_2 = 8,
    }
    public enum RequestType { ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_POSITION = 6 }
    public enum TCAcctQueryType { Query_Account = 1, Query_Position = 6, Query_AccountGroup = 31 }
    public enum AdiGetData { ADI_GetAccount = 1 }
    public enum REPORT_DATA_TYPE { REPORT_DATA_TYPE_REPORT = 0, REPORT_DATA_TYPE_ALL = 3 }
    public enum RPTType { EXECUTION_REPORT = 0, RESET = 3 }
    public enum ORDER_DATA_TYPE { ORDER_DATA_TYPE_NOP = 9 }
    public enum AdiSingleOrder { ADI_OneSymbolOrder = 9, ADI_TwoSymbolsOrder = 9 }
    public enum TCTradeServer { TS_FutOptOrder = 9 }
    public enum RETCODE { RET_OK = 0 }
    // The market kinds: 20 and 22 (the order-type matrix's BST and 5LVLMKT), 25 (MWP).
    public enum TC_OrderType { OT_Market = 1, OT_Limit = 2, OT_StopMarket = 3, OT_StopLimit = 4, Limit = OT_Limit, OT_MarketSpanOpt = 20, OT_MarketToLimit = 22, OT_MarketPlusLimit = 25 }
    public enum ORDER_TYPE
    {
        MARKET = 1, LIMIT = 2, ORDER_TYPE_MARKET_IF_TOUCHED = 5, ORDER_TYPE_LIMIT_IF_TOUCHED = 6,
        FIVE_LEVELS_MARKET = 20, BEST_LIMIT = 22, MWP = 25,
    }
    public enum SIDE { SIDE_BUY = 1, SIDE_SELL = 2 }
    public enum FIX_Side { SIDE_BUY = 1, SIDE_SELL = 2 }
    public enum TC_BuySell { BS_Buy = 1, BS_Sell = 2 }
    public enum TC_TimeInForce { TF_ROD = 1, TF_IOC = 2, TF_FOK = 3 }
    public enum TC_PositionEffect { PE_Open = 0, PE_Close = 1, PE_AutoByBroker = 4 }
    public enum AccountDataType { ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_POSITION = 6 }
    /// <summary>An account in use (the core's accounts are all in this state).</summary>
    public enum AccountStatus { ACCOUNT_STATUS_H = 2 }
    // GetReportData: item 0 one report, function 3 every report id; 1 found, 0 not (no more data).
    public enum TCRP_ITEMS { TCRP_ITEM_EX_REPORT = 0 }
    public enum TCRP_FUNCS { TCRP_FUNC_REPORTRESET = 3 }
    public enum TCTRADE_ERRORS { TCTRADE_NO_MORE_DATA = 0, TCTRADE_OK = 1 }
    // Report order types and exec types; the members above 20 are kinds the simulated core never reports.
    public enum TCORDER_TYPE { TCORDER_TYPE_STOP = 3, TCORDER_TYPE_STOPLIMIT = 4, TCORDER_TYPE_STOPLIMIT_MARKET = 31, TCORDER_TYPE_STOPLIMIT_RANGE = 32 }
    public enum eOrderType { MarketIfTouched = 5, LimitIfTouched = 6, COVERMARKET = 33, COVERLIMIT = 34 }
    public enum TCEXEC_TYPE { TCEXECTYPE_NEW = 0, TCEXECTYPE_SPLITFILL = 4, TCEXECTYPE_REPLACED = 6, TCEXECTYPE_PENDINGREPLACE = 9 }
    public enum eExecType { PENDING_CANCEL = 1, PENDINGREPLACE = 9, CANCELREJECT = 31, REJECTCANCELREJECT = 32, REPLACED_DETAIL = 33 }
    // The same codes as 040 names them: new-order kinds, report kinds and results, order types.
    public enum TIME_IN_FORCE { TIMEINFORCE_ROD = 1, TIMEINFORCE_IOC = 2, TIMEINFORCE_FOK = 3 }
    public enum POSITIONEFFECT { AUTO = 4 }
    public enum TRADE_API_ID { TC_NEW_STOCK_ORDER = 8, TC_NEW_FUTOPT_ORDER = 9 }
    public enum RPTTYPES { ExecutionReport = 0, ExecutionReportAll = 3 }
    public enum GetReportDataRESULT { REMOVE_REPORT = 0, NEW_REPORT = 1 }
    public enum TCGlobal_Order_OrderType
    {
        LIMIT = 2, STOP_ORDER = 3, STOP_ORDER_LMT = 4, IF_TOUCHED_ORDER = 5,
        STOP_ORDER_MKT = 35, STOP_ORDER_MC = 36, MARKET_TO_LIMIT = 37, MIT_LMT = 38, TRAILING_STOP = 39,
    }
    public enum TradeDirection { Buy = 1, Sell = 2 }
    public enum EXEC_TYPE { EXEC_TYPE_REJECTED = 8, EXEC_TYPE_NOTE = 12 }
    public enum TCTradeExecTypeEnum { tcetError = 8 }
    public enum TCTradeOrderTypeEnum { totMarket = 1, totStop = 3 }
    public enum TCTradeOrderCategoryEnum { tcocGeneral = 9 }
    // OnCommandMsg: message kind 2 carries the connection state in the code (1 connected, 0 not).
    public enum AdiCMDMsg { ADI_WorkMsg = 2 }
    public enum TCMsgKind { CK_MsgConnection = 2 }
    public enum TCConnection { CC_MSG_DisConnected = 0, CC_MSG_Connected = 1 }
    public enum CONNECT_STATUS { CONNECTION_CONNECTED = 1 }
    public enum TCTradeConnectionStatus { CONNECT_STATUS_ERROR = 0, CONNECT_STATUS_CONNECTING = 1, CONNECT_STATUS_CONNECTED = 2 }

    public partial class CTCTradeAPIEx
    {
        public static class enumCommandMsg
        {
            public enum COMMAND_MSG_TYPE { Error = 1, UpdateConnect = 2 }
            public enum COMMAND_MSG_CONNECTION { DISCONNECT = 0, CONNECT = 1 }
            public enum COMMAND_MSG_ADV_CONNECTION { DISCONNECT = 0, CONNECT = 1 }
        }
    }

    public delegate void _ICTCTradeAPIExEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);
    public delegate void _ICTCTradeAPIExEvents_OnSpreadReportEventHandler(string bstrSpdReportID);
    public delegate void _ICTCTradeAPIExEvents_OnExtendReportEventHandler(int nType, string strReportData);
    public delegate void _ICTCTradeAPIExEvents_OnUserAppConfigEventHandler(string queryKey, string appConfig);
}
