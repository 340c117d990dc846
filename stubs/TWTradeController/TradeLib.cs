// Stand-in for the trade controller helper library (TWTradeController): connects a trade client
// stand-in (CTCTradeAPIEx) with its handlers and sends orders through it.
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

        /// <summary>Disconnects the trade client and the quote client (any client with a Disconnect method).</summary>
        public static void Disconnect(out bool login, out bool connected, CTCTradeAPIEx tradeAPI, object quoteAPI)
        {
            tradeAPI?.Disconnect();
            quoteAPI?.GetType().GetMethod("Disconnect", System.Type.EmptyTypes)?.Invoke(quoteAPI, null);
            login = connected = false;
        }
    }

    public static class TWTradeController
    {
        /// <summary>Sends a new order through the trade client; the server key is not needed by the local core.</summary>
        public static int NewOrder2(CTCTradeAPIEx tradeAPI, int orderKind, object order, string serverKey) => tradeAPI.NewOrder2(orderKind, order);
    }
}
