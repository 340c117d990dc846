// Stand-in for the trade COM client's constants (TCTradeWrapperAPILib). Values follow what the
// callers send and test: data kinds 1 account, 5 margin, 6/7/10 positions, 12 closed positions,
// 31 account groups; report kinds 0 one report, 3 all, 4/5 working orders of a symbol; order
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
    public enum TC_OrderType { OT_Market = 1, OT_Limit = 2, OT_StopMarket = 3, OT_StopLimit = 4, Limit = OT_Limit }
    public enum ORDER_TYPE
    {
        MARKET = 1, LIMIT = 2, ORDER_TYPE_MARKET_IF_TOUCHED = 5, ORDER_TYPE_LIMIT_IF_TOUCHED = 6,
        FIVE_LEVELS_MARKET = 20, BEST_LIMIT = 22, MWP = 25,
    }
    public enum SIDE { SIDE_BUY = 1, SIDE_SELL = 2 }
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
