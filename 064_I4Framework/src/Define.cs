// Define is a static class, not a namespace. Callers use it both ways: 149 files write
// `Define.LogStatus.X` through `using I4Framework;` (a using-namespace directive never brings a
// nested namespace into scope, so that needs a type), 13 write `using static I4Framework.Define;`
// (a type too), and 126 write `using I4Framework.Define;` (a namespace). C# allows no namespace and
// type of one full name, in one assembly or across two (CS0101 / CS0434), so the type form wins;
// a `using I4Framework.Define;` line reads `using static I4Framework.Define;`, which imports the
// same nested enums. Variant spellings are aliases of one value.
namespace I4Framework
{
    public static class Define
    {
        public enum LogStatus
        {
            TRACE, Trace = TRACE, LOGVERBOSE = TRACE, Verbose = TRACE, LOG_STATUS_FLOW = TRACE, STEP = TRACE, Detail = TRACE,
            DEBUG, Debug = DEBUG, debug = DEBUG, LOG_DEBUG = DEBUG,
            INFO, Info = INFO, info = INFO, INF = INFO, INFORMATION = INFO, Information = INFO, Informational = INFO,
            LOG_INFO = INFO, Log_INFO = INFO, InfoLog = INFO, MESSAGE_INFORMATION = INFO, APIINFO = INFO, SYSINFO = INFO,
            NORMAL = INFO, Normal = INFO, Basic = INFO, OTHER = INFO, Other = INFO, 所有 = INFO, LOG = INFO, Log = INFO, LOGFILE = INFO,
            Record = INFO, Message = INFO, 訊息 = INFO, 定型化訊息 = INFO, MsgBox = INFO, Msg_Out = INFO, NOTE = INFO, HINT = INFO,
            Notify = INFO, 通知 = INFO, STATUS = INFO, Status = INFO, Success = INFO, EVENT = INFO, OPERATION = INFO, FUNC = INFO,
            APP = INFO, ACCOUNT = INFO, CLIENT = INFO, Comm = INFO, INIT = INFO, 排程 = INFO,
            SYSTEM = INFO, SYS = INFO, Sys = INFO, LOG_SYSTEM = INFO, 系統 = INFO,
            WARN, Warn = WARN, WARNING = WARN, Warning = WARN, TW_WAR = WARN, Attention = WARN,
            ERROR, Error = ERROR, error = ERROR, ERR = ERROR, Err = ERROR, LOG_ERROR = ERROR, LOG_STATUS_ERROR = ERROR,
            MESSAGE_ERROR = ERROR, status_ERROR = ERROR, TW_ERR = ERROR, SYSTEM_ERROR = ERROR, 錯誤 = ERROR,
            FAIL = ERROR, Fail = ERROR, Failed = ERROR, Faild = ERROR, FAILURE = ERROR, RunFail = ERROR,
            EXCEPTION, Exception = EXCEPTION, _Exception_ = EXCEPTION, LOG_EXCEPTION = EXCEPTION, LOGEXCEPTION = EXCEPTION,
            FATAL, Fatal = FATAL, Critical = FATAL, SERIOUS = FATAL, Severe = FATAL,
        }

        public enum MessageType
        {
            Normal, NORMAL_MESSAGE = Normal, Default = Normal, Other = Normal,
            Message, MSG = Message, USER_MESSAGE1 = Message, DisplayMessage = Message, MessageBox = Message, WNDMSG = Message, Confirm = Message,
            Command, COMMAND = Command, Cmd = Command, ExcuteCommand = Command, Execute = Command, ViewCommand = Command, COMMAND_NOTIFICATION = Command,
            Request, REQUEST = Request, INQUIRY = Request, QUERY = Request, FUNCTION_REQUEST = Request,
            Data, DATA = Data, MsgData = Data, NORMAL_DATA = Data, Object = Data, JsonString = Data, JSON_MESSAGE = Data, RawPacket = Data,
            Broadcast, BroadCast = Broadcast, Broadcasting = Broadcast, Distribute = Broadcast, Global = Broadcast,
            Notify, NOTIFY = Notify, NotifyFromContainer = Notify,
            Function, Fun = Function, Interface_Function_Call = Function, CONTROL_CALL = Function, INVOKE_DELEGATE_METHOD = Function,
            Publisher, PublishEvent = Publisher, PubSub = Publisher, PubSubService = Publisher,
            SETTING, Set = SETTING, SETTING_CHANGED = SETTING, WriteUserSetting = SETTING, SAVE_DATAGRID_COL_WIDTH_INDEX = SETTING,
            ChangeSymbol, SymbolChange = ChangeSymbol, SYMBOL = ChangeSymbol, DOCKTRADER_CHANGESYMBOL_OPT2 = ChangeSymbol,
            MSG_AsyncMessage, MSG_SyncMessage, MSG_TARGET, MT_TO_MODULE, ANY_MESSAGE,
            Action, Add, App, AccountData, AuthenListUpdate, Cancel, Communicate, Control, CrossDeliver, DockTraderMsg,
            Flash, ForegroundData, FrameworkMessage, TYPE_FRAMEWORK, FRAMEWORK_NEWFUTOPT_ORDER, Frontend, GetBackgroundData,
            GetFrontgroudDataResult, GetStatus, HORIZONTAL, INTER, LEVEL1, LoadViewFromComponent, LoadViewFromToolBar, Loading,
            MESSAGE_WIDGET, MainForm_Exchange, MainToPlugin, PluginToMain, Plugin, NonRecordableForward, OK,
            OpenForm, Order, PROGRAM, Parallel, Private, RETURN, Receive, Rule, SEND_STOCKORDERNOP,
            SYSTEM, SendCenter, SendToHost, Local_Host, SendUniversalData, Space, ThirdPartyOther, TRY_SUBMGR_HOST_SERVICE_AGAIN, Trigger, TxUI,
            Type_ControlMessage, UI, USER, UserControl, Watchlist, 管理, 訂閱商品請求, SMT_Update,
        }

        public enum Status
        {
            ComponentsReady, MainWindowReady, MainWindowActived,
            ERROR, FAIL, Fail = FAIL,
        }

        // Trading codes that the parts pass to the trade and quote API as integers.
        // Time in force and position effect take the trade client's codes (ROD 1, IOC 2, FOK 3; close 1,
        // close today 2, covered close 11), as the new-order box (015) sends them.
        public enum TIME_IN_FORCE { TIR_Rod = 1, TIR_IOC, TIR_FOK, TIR_GTC, TIR_GTD, TIR_OPG, TIR_GIS, TIR_TF, TIR_RETRY_IOC, TIR_RETRY_FOK }
        public enum TimeInForce { ROD, IOC, FOK }
        public enum StockOrderType { Market, Limit, TickToUp, BIDLimit, CrossMarketLimit, OddLotLimit }
        public enum FutOptOrderType { Market, Limit, TickToUp, BIDLimit, CrossMarketLimit, OddLotLimit }
        public enum N_OrderType { MKTPriceType, LMTPriceType, StopLMT, StopMKT, MarketCeiling }
        public enum ORDER_TYPE { OT_Normal, OT_Market }
        public enum Synthetic { Buy = 1 }
        public enum SlicedType { NO_SLICED, DISCLOSED }
        public enum SlicedMatrixType { PRICE_TYPE, OTHER }
        public enum SecurityType { STOCK = 1, FUTURE, OPTION, Future = FUTURE }
        public enum SYMBOL_TYPE { STOCK = 1, FUTURE, OPTION }
        // OnQuoteData's codes: security type 2 a future, 3 an option; data type 1 a quote.
        public enum SK_SECURITY_TYPE { E_SK_FUTURE = 2, E_SK_OPTION = 3 }
        public enum SK_EVENT_DATA_TYPE { E_SK_DATA_QUOTE = 1 }
        // OnCommandMsg's codes: message type 2 is the connection and service callback (code 0
        // disconnected, 1 connected, 4 to 8 the exchange cleared deals, trades or bid/ask data).
        public static class TCConnectionCodeTable
        {
            public enum CONNECTION_CODE_TABLE_TYPE { CONNECTION_CODE_TABLE_TYPE_SERVICE_CALLBACK = 2 }
            public enum CONNECTION_CODE_TABLE
            {
                CONNECTION_STATUS_EXCHANGE_CLEAR_DEALS = 4,
                CONNECTION_STATUS_EXCHANGE_CLEAR_TRADE_REALTIME, CONNECTION_STATUS_EXCHANGE_CLEAR_TRADE_RESET,
                CONNECTION_STATUS_EXCHANGE_CLEAR_BID_AND_ASK_REALTIME, CONNECTION_STATUS_EXCHANGE_CLEAR_BID_AND_ASK_RESET,
            }
        }
        public enum SIDE { SIDE_BUY = 1, SIDE_SELL = 2 }
        public enum TradeCenterSide { BUY = 1, SELL = 2 }
        public enum SecondSide { ForceTrigger }
        public enum PositionEffect { CLOSE = 1, SELL_CLOSE_OR_CLOSE_TODAY, PE_Close = CLOSE, PE_CloseToday = SELL_CLOSE_OR_CLOSE_TODAY, PE_CloseBackHair, PE_CloseBackOption = 11 }
        public enum TradingSessionStatus { OPEN, CALL_AUCTION }
        public enum MessageBoxType { CONFIRM, NETWORK_TIMEOUT_MARKEDFORQUERY }
        public enum ACCOUNT_DATA_TYPE
        {
            ACCOUNT_DATA_TYPE_ACCOUNT, ACCOUNT_DATA_TYPE_MARGIN, ACCOUNT_DATA_TYPE_POSITION, ACCOUNT_DATA_TYPE_REALTIME_POSITION,
            ACCOUNT_DATA_TYPE_REALTIME_POSITION_2, ACCOUNT_DATA_TYPE_GROUP_ACCOUNT, ACCOUNT_DATA_TYPE_EXERCISE_STATUS, ACCOUNT_DATA_TYPE_FUTURE_CLOSED,
        }
        public enum Message { ACCOUNT_DATA_TYPE_ACCOUNT, ACCOUNT_DATA_TYPE_GROUP, ACCOUNT_POSITION_UPDATED }
        public enum CMD_MSG_TYPE { CMD_MSG_TYPE_CONNECT }
        public enum CONNECTION_STATUS { CONNECTION_STATUS_DISCONNECTED, CONNECTION_STATUS_CONNECTED }
        public enum MsgType { HOST_CONNECT_STATUS_MSG_TYPE = 2 }
        public enum TradeConnectionStatus { CONNECT_READY = 1 }
        public enum QuoteConnectionStatus { CONNECT_BREAK, CONNECT_READY }
        public enum TradeLoginType { REFRESH_ = 1 }
        /// <summary>OnQuoteData's data types as the quote client sends them: 1 a quote, 6 Greeks.</summary>
        public enum QUOTE_DATA_TYPE { QUOTE_DATA = 1, GREEKS_DATA = 6 }
        /// <summary>OnQuoteData's data types, the quote client's codes: 1 a quote, 3 minute bars.</summary>
        public enum QuoteDataType { PRICE_ = 1, RealTime = 1, MinK = 3 }
        public enum FIELD_TYPE { Quote = 1 }
        public enum COLOR_TYPE { DOWNCOLOR = 2 }

        // Codes passed where the callee takes an int (DialogWindow's type, the member API's message type).
        public static class WindowType { public const int Error = 1; }
        public static class ModuleID { public const int TCORE = 100; }

        // The member login API's command messages (MainContent's OnCommandMsg switch).
        public const int COMMAND_MSGTYPE_LOGIN = 1, COMMAND_MSGTYPE_LOGOUT = 2, COMMAND_MSGTYPE_CHANGE_PWD = 3, COMMAND_MSGTYPE_LOGOUT_AND_EXIT = 4;
        public const int COMMAND_MSGCODE_LOGIN_SUCCESS = 0, COMMAND_MSGCODE_LOGIN_GUEST = 1, COMMAND_MSGCODE_CHANGE_PWD_SUCCESS = 0, COMMAND_MSGCODE_CHANGE_PWD_FAIL = 1;
        public const string COMMAND_STRING_PASSWORD = "PASSWORD", COMMAND_STRING_SECOND_PASSWORD = "SECOND_PASSWORD";
    }
}
