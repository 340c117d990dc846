using System;
using System.Windows.Controls;
using GarviRex;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace TWWatchList
{
    public partial class FQuote : UserControl
    {
        /// <summary>
        /// The constructor's quote thread: creates the quote client, wires its command, quote and
        /// lookup-table handlers and connects. nConnectQuoteAPI is 1 from the start of the
        /// connect (the connected notice may come before Connect returns) and 0 when it fails.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                LormeLinAPIEx api = new LormeLinAPIEx();
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                api.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
                QuoteAPI = api;
                nConnectQuoteAPI = 1;
                if (Quote.Connect(api) != 0)
                {
                    nConnectQuoteAPI = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The constructor's trade thread: creates the trade client (stored before connecting, as
        /// the account data may come during the connect), wires its command and account handlers
        /// and connects with the program's service key.
        /// </summary>
        private void ConnectTradeAPI()
        {
            try
            {
                CTCTradeAPIEx api = new CTCTradeAPIEx();
                api.OnCommandMsg += TradeAPI_OnCommandMsg;
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI = api;
                api.Connect(".", Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString(), Util.RSADecrypt(Prop.AppServiceKey), 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
