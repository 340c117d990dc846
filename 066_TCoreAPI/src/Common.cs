using System;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>The library's log, written to the program's log (I4Framework) under the sender's type.</summary>
    public static class Logger
    {
        public static void Debug(object sender, string message)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, sender, message);
        }

        public static void Exception(object sender, Exception ex)
        {
            Func.SystemLogger(ex, sender);
        }
    }

    /// <summary>The member signed in to the trading core: none, the sign-in refusing every login.</summary>
    public static class Member
    {
        public static string MemberID { get; } = "";
    }

    public static class Globals
    {
        /// <summary>The top classification levels the product selector reads.</summary>
        public const string CLASSIFY_STRING = "FUTURES,OPTIONS,STOCKS";
    }

    public delegate void DoWork();

    /// <summary>The data of a symbol the parts hand each other (I4_ChangeSymbol and the like).</summary>
    public class DataObject
    {
        public string Symbol { get; set; } = "";
        public string SecurityName { get; set; } = "";
        public string SecurityType { get; set; } = "";
        public string Security { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string Month { get; set; } = "";
        public string CallPut { get; set; } = "";
        public string StrikePrice { get; set; } = "";
        public string Side { get; set; } = "";
        public string Price { get; set; } = "";
        public string Qty { get; set; } = "";
        public string TradingPrice { get; set; } = "";
        public string ReferencePrice { get; set; } = "";
        public string UpperLimitPrice { get; set; } = "";
        public string LowerLimitPrice { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Account { get; set; } = "";
        public string StrParam { get; set; } = "";
        public string ObjParam { get; set; } = "";
    }

    /// <summary>One symbol lookup answer as the parts' search boxes list it: the symbol's ID and its name.</summary>
    public class SymbolLookupData
    {
        public string ID { get; set; }
        public string Name { get; set; }

        public SymbolLookupData(string id, string name)
        {
            ID = id;
            Name = name;
        }
    }

    /// <summary>Kinds of SubSymbol.</summary>
    public enum TCIF_CODE { Price = 1 }

    public enum BSType { B = 1, S = 2, Buy = 1, Sell = 2, BUY = 1, SELL = 2, BuyValue = 1, SellValue = 2, STRATEGY = 3 }

    public enum DIALOG_STATUS { MARKETORDER_NOT_ENABLE = 1 }

    /// <summary>OnCommandMsg of the quote client: MsgType 2 is the connection status.</summary>
    public enum eTCCMDMsgType { CMD_MSG_CONNECT_STATUS = 2 }
    public enum eTCCMDMsgID { CONNECT_STATUS_DISCONNECTED = 0, CONNECT_STATUS_CONNECTED = 1 }

    /// <summary>The trade client's account data kinds (OnAccountUpdate / GetAccountData).</summary>
    public enum eTCDataType { ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_POSITION = 6, ACCOUNT_DATA_TYPE_REALTIME_POSITION = 7 }

    /// <summary>GetAccountData's found code; a not-ready item count comes as ERR_DATA_NOT_READY.</summary>
    public enum eTCErrorData { ERR_DATA_NOT_READY = -1, TC_SUCCESS = 1 }

    /// <summary>A trade account's status: 2 in use (as the core sends its accounts).</summary>
    public enum eTCAccountStatus { ACCOUNT_STATUS_DISABLED = 1, ACCOUNT_STATUS_NORMAL = 2, ACCOUNT_STATUS_DELETED = 3 }

    /// <summary>The lParam of the App_ConnectionStatus topic: -1 error, 0 logging in, 1 connected.</summary>
    public enum eTCoreConnectionStatus { StatusError = -1, StatusLoggingIn = 0, StatusConnected = 1 }
}

namespace TCoreAPI.Define
{
    public enum PriceColorType { ColorNone = 0, ColorUp = 1, ColorDown = 2, ColorUpper = 3, ColorLower = 4 }

    /// <summary>Util.ConvertToDisplay2's digit: DISPLAY shows the price with the decimals its tick has.</summary>
    public enum PRICE_TYPE { DISPLAY = 0 }
}
