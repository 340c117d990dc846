using GarviRex;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace Quote
{
    public partial class GroupList
    {
        /// <summary>
        /// Started on each load: the quote connection the browser reads the classifications from,
        /// made once; its connection notices and classification updates come to the browser's
        /// handlers.
        /// </summary>
        private void TradeService()
        {
            if (QuoteAPI != null) return;
            LormeLinAPIEx api = new LormeLinAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            QuoteAPI = api;
            TCoreAPI.Quote.Connect(api);
        }

        /// <summary>
        /// The trade connection whose account list and position updates give the position totals
        /// (stored before connecting, as the account list may come during the connect).
        /// </summary>
        private void TradeAPIInit()
        {
            CTCTradeAPIEx api = new CTCTradeAPIEx();
            api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            TradeAPI = api;
            api.Connect(".", Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString(), Util.RSADecrypt(Prop.AppServiceKey), 0);
        }
    }
}
