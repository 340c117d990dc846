// Stand-in for the trade controller helper library (TWTradeController): connects a trade client
// stand-in (CTCTradeAPIEx) or a quote client stand-in (LormeLinAPIEx) with its handlers and sends
// orders through it.
using GarviRex;
using TCTradeWrapperAPILib;

namespace TWTradeController
{
    public static class TradeLib
    {
        /// <summary>Creates a trade client, wires the handlers given (null skips one) and connects it to the local core.</summary>
        public static CTCTradeAPIEx ConnectEx(out bool connected,
            _ICTCTradeAPIExEvents_OnCommandMsgEventHandler onCommandMsg,
            _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler onAccountUpdate,
            _ICTCTradeAPIExEvents_OnExecutionReportEventHandler onExecutionReport,
            _ICTCTradeAPIExEvents_OnFilledReportEventHandler onFilledReport,
            _ICTCTradeAPIExEvents_OnReportResetEventHandler onReportReset,
            _ICTCTradeAPIExEvents_OnPositionTrackerEventHandler onPositionTracker,
            _ICTCTradeAPIExEvents_OnGeneralQueryReturnEventHandler onGeneralQueryReturn,
            _ICTCTradeAPIExEvents_OnSetTopicEventHandler onSetTopic,
            object reserved)
        {
            var api = new CTCTradeAPIEx();
            if (onCommandMsg != null) api.OnCommandMsg += onCommandMsg;
            if (onAccountUpdate != null) api.OnAccountUpdate += onAccountUpdate;
            if (onExecutionReport != null) api.OnExecutionReport += onExecutionReport;
            if (onFilledReport != null) api.OnFilledReport += onFilledReport;
            if (onReportReset != null) api.OnReportReset += onReportReset;
            if (onPositionTracker != null) api.OnPositionTracker += onPositionTracker;
            if (onGeneralQueryReturn != null) api.OnGeneralQueryReturn += onGeneralQueryReturn;
            if (onSetTopic != null) api.OnSetTopic += onSetTopic;
            connected = api.Connect(".", "", "", 0) > 0;
            return api;
        }

        /// <summary>Creates a quote client, wires its quote handler and logs it in to the local core; the error code is the login's answer (0 logged in).</summary>
        public static LormeLinAPIEx ConnectQuote(out bool login, out int errorCode, out string errorMessage,
            _ILormeLinAPIExEvents_OnQuoteDataEventHandler onQuoteData)
        {
            var api = new LormeLinAPIEx();
            if (onQuoteData != null) api.OnQuoteData += onQuoteData;
            errorCode = api.Login();
            login = errorCode == 0;
            errorMessage = login ? "" : "quote login failed: " + errorCode;
            return api;
        }

        /// <summary>Disconnects the trade client and logs the quote client (a LormeLinAPIEx) out.</summary>
        public static void Disconnect(out bool login, out bool connected, CTCTradeAPIEx tradeAPI, object quoteAPI)
        {
            tradeAPI?.Disconnect();
            (quoteAPI as LormeLinAPIEx)?.LoginOut();
            login = connected = false;
        }
    }

    /// <summary>The order kind of NewOrder2: a free-form futures/options order (one or two legs), as the core's new-order kind 9.</summary>
    public enum SendOrderType { SO_FREE = 9 }

    public static class TWTradeController
    {
        /// <summary>Sends a new order through the trade client; the server key is not needed by the local core.</summary>
        public static int NewOrder2(CTCTradeAPIEx tradeAPI, int orderKind, object order, string serverKey) => tradeAPI.NewOrder2(orderKind, order);

        public static int NewOrder2(CTCTradeAPIEx tradeAPI, SendOrderType orderKind, object order, string serverKey) => NewOrder2(tradeAPI, (int)orderKind, order, serverKey);
    }
}
