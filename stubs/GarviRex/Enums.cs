// Stand-in for the enums of the trading core's quote COM client library (GarviRex): the codes the
// stand-in's LormeLinAPIEx sends and takes (security types, data types, command messages).
namespace GarviRex
{
    public enum ESecurityType { emTStock = 1, emTFuture = 2, emTOption = 3, emTStrategy = 9 }
    public enum SecurityType { SECURITY_TYPE_STOCK = 1, SECURITY_TYPE_FUTURE = 2, SECURITY_TYPE_CALL = 3, SECURITY_TYPE_PUT = 4 }
    public enum TCSecurityType { TC_SecurityFuture = 2, TC_SecurityOption = 3 }
    public enum TCSecKindConstants { TC_SEC_STOCK = 1, TC_SEC_FUTURE = 2 }

    /// <summary>Data types of SubQuote / UnsubQuote and of OnQuoteData: 1 quote, 2 trades, 3 volume by price, 4 minute bars, 5 daily bars, 6 Greeks.</summary>
    public enum EQuoteType { emQuote = 1, emTimeAndSales = 2, emPriceByVolume = 3, emTechanicalAnalysis = 4, emDayTechanicalAnalysis = 5, emGreeks = 6 }
    public enum EQuoteDataType { emQuote = 1, emTechnicalAnalysis = 4 }
    public enum QUOTE_DATA_TYPE { QUOTE_DATA_TYPE_INITIAL = 0, QUOTE_DATA_TYPE_GREEK = 6 }
    /// <summary>OnQuoteDataSyn's data type: a subscribed quote (1) comes as its by-unit-second update.</summary>
    public enum QuoteDataType { qdtByUnitSec = 1, qdtGreeks = 6, qdtExtension = 8 }
    public enum emAPIQuoteDataType { DATA_TYPE_GREEKS_RECV = 6 }
    public enum LormeLinDataType { CT_Quote = 1, DATA_TYPE_1MK = 4, DATA_TYPE_1DK = 5 }
    /// <summary>SymbolLookup kind -3: the full symbol of a code (kind 0 finds by code or name).</summary>
    public enum SymType { STP_Snapshot = -3 }

    /// <summary>OnCommandMsg: MsgType 2 is the connection status, MsgCode 1 connected, 0 disconnected, 4 an exchange clear.</summary>
    public enum COMMAND_MSG_TYPE { COMMAND_MSG_TYPE_LOGIN_REPLY = 1, COMMAND_MSG_TYPE_QUOTE_CONNECT_STATUS = 2 }
    public enum ECommandMessageType { emCallBackMessage = 2 }
    public enum ECommandMessageCode { emServerDisconnected = 0, emConnected = 1, emProductStatus = 4 }
    public enum LormeLinConnectionStatus { CONNECT_STATUS_DISCONNECTED = 0, CONNECT_STATUS_CONNECTED = 1, CONNECT_STATUS_CONNECTING = 2, CONNECT_STATUS_ERROR = 3 }
    public enum TCMsgKind { CK_MsgConnection = 2 }
    public enum TCConnection { CC_MSG_DisConnected = 0, CC_MSG_Connected = 1 }
    public enum AdiCMDMsg { ADI_WorkMsg = 2 }
    public enum ECommandMsg { CONNECTION_COMMAND_MSG = 2 }
    public enum EConnectionStatus { CONNECTION_STATUS_EXCHANGE_CLEAR = 4 }

    /// <summary>The price fields a touch condition watches: 1 the trade (close) price, 2 and 3 the two quoted prices; fields above 3 are volumes.</summary>
    public enum SK_FUT_QUOTE { ClosP = 1, HighP = 2, LowP = 3 }

    /// <summary>
    /// Numbered quote fields (GetValueFromIndex) of a futures or option quote: the session's trading
    /// date and its board-price date (the day a night session's prices count for). The stand-in core
    /// has no night sessions and carries neither (long.MinValue).
    /// </summary>
    public static class SinFutQuoteFieldIndex { public const int 本日交易日 = 140, 牌價日期 = 141; }
    public static class OptQuoteFieldIndex { public const int 本日交易日 = 140, 牌價日期 = 141; }

    /// <summary>
    /// Numbered quote fields (GetValueFromIndex) of a futures or option quote as 013's title-bar
    /// quote reads them: the session's date code and the calculation price. The stand-in core
    /// carries neither (long.MinValue), so the trade or reference price stands in for the latter.
    /// </summary>
    public enum QuoteDataFut { FUT_DATE = 142, FUT_CALPRICE = 143 }
}

// The quote client library's older connection codes, as 036 reads them on OnCommandMsg: message
// type 2 is the connection status, code 1 connected, 0 not.
namespace LormeLinAPILib
{
    public enum AS_MsgType { AP_MsgError = 2 }
    public enum AS_PushCode { AS_ConnectError = 0, AS_ConnectSuccess = 1 }
}

// The quote client's common-info codes: the future group status of the after-hours session
// (TargetQuote, 050, merges it with the product status like the closed status 4).
namespace GarviRex
{
    public static class CommonInfoIndex
    {
        public enum FutureGroupStatusType { AFTER_HOUR = 4 }
    }
}

// The core's shared colour codes for option volatility cells (0 unchanged, 1 up, 2 down), as
// OptionData (050) compares a volatility with its previous value.
namespace TCore.PublicDom
{
    public enum BgColor_Option { Normal = 0, Increase = 1, Decrease = 2 }
}
