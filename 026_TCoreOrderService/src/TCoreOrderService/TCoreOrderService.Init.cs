using I4Framework;
using System.Runtime.InteropServices;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService
    {
        /// <summary>
        /// The object ApiLoader64's LoadApi hands back, cast at once to the client class; the GUID
        /// is the standard IDispatch interface ID.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch { }

        /// <summary>
        /// Creates the trade clients, wires their events to this service's handlers, builds the
        /// work set and report store, and joins "I4_SystemReady", on which OnFrameworkMessageEx
        /// connects both clients.
        /// </summary>
        private void Init()
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService Init", _shortID));
            if (_tradeApi == null)
            {
                _tradeApi = new CTCTradeAPIEx();
                _tradeApi.OnCommandMsg += TradeAPI_OnCommandMsg;
                _tradeApi.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                _tradeApi.OnExecutionReport += TradeAPI_OnExecutionReport;
                _tradeApi.OnExecutionReport += _tradeApi_OnExecutionReport;
                _tradeApi.OnFilledReport += TradeAPI_OnFilledReport;
                _tradeApi.OnReportReset += TradeAPI_OnReportReset;
                _tradeApi.OnPositionTracker += TradeApi_OnPositionTracker;
                _tradeApi.OnGeneralQueryReturn += _tradeApi_OnGeneralQueryReturn;
                _tradeApi.OnSetTopic += TradeApi_OnSetTopic;
                _tradeApi.OnSpreadReport += TradeApi_OnSpreadReport;
                _tradeApi.OnExtendReport += TradeApi_OnExtendReport;
                _tradeApi.OnUserAppConfig += TradeAPI_OnUserAppConfig;
            }
            if (_tradeAdvAPI == null)
            {
                _tradeAdvAPI = GetTradeAdvAPI();
                _tradeAdvAPI.OnCommandMsg += TradeAdvAPI_OnCommandMsg;
                _tradeAdvAPI.OnSimPositionUpdate += TradeAdvAPI_OnSimPositionUpdate;
            }

            FeedReportReset(_serviceGUID);

            Func.RegisterMessage(this, "I4_SystemReady");
        }
    }
}
