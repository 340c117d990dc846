using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;
using static I4Framework.Define;

namespace TWAlertOrder
{
    public partial class TWAlertOrderControl
    {
        /// <summary>
        /// 使用者各帳號 (BrokerID-Account); its lock also guards accountGroupMap and accountGroupDetail
        /// </summary>
        public ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();

        /// <summary>
        /// 下單帳號 (the account or account group picked in comboAccount)
        /// </summary>
        private ADIAccount selectedAccount;

        /// <summary>
        /// Account group names by Account + BrokerID
        /// </summary>
        private Dictionary<string, string> dict_accountName = new Dictionary<string, string>();

        /// <summary>
        /// 建立報價與交易連線: run on its own thread by the constructor. The quote client comes first,
        /// since loading the reports and the alert file subscribes their touch symbols; the advanced
        /// trade client before the trade client, since the report reset reloads the quote alerts.
        /// </summary>
        private void ConnectClients()
        {
            try
            {
                string strSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();

                QuoteAPI = new GarviRex.LormeLinAPIEx();
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                Quote.Connect(QuoteAPI);

                TradeAdvAPI = new TCTradeAdvAPILib.TradeAdvAPI();
                TradeAdvAPI.OnQuoteAlertUpdate += TradeAdvAPI_OnQuoteAlertUpdate;
                if (TradeAdvAPI.Connect(".", strSystemName) > 0)
                {
                    nTradeAdvAPIConnected++;
                }

                TradeAPI = new CTCTradeAPIEx();
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                // The core sends a report reset once connected: the report book as it stands, with
                // the saved alert file, loads then.
                TradeAPI.Connect(".", strSystemName, Util.RSADecrypt(Prop.AppServiceKey), 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 釋放連線: run on its own thread once the control has left its host; stops the workers and
        /// releases the three clients.
        /// </summary>
        private void DisconnectClients()
        {
            try
            {
                widget_VisibleStatus?.Stop();
                widget_UpdateAlertReport?.Stop();
                if (TradeAPI != null)
                {
                    TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
                    TradeAPI.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                    TradeAPI.OnExecutionReport -= TradeAPI_OnExecutionReport;
                    TradeAPI.OnReportReset -= TradeAPI_OnReportReset;
                    TradeAPI.Disconnect();
                    TradeAPI = null;
                }
                if (TradeAdvAPI != null)
                {
                    TradeAdvAPI.OnQuoteAlertUpdate -= TradeAdvAPI_OnQuoteAlertUpdate;
                    TradeAdvAPI.Disconnect();
                    TradeAdvAPI = null;
                    nTradeAdvAPIConnected = 0;
                }
                if (QuoteAPI != null)
                {
                    QuoteAPI.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                    QuoteAPI = Quote.UnInit(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void Dispose()
        {
            DisconnectClients();
        }

        /// <summary>
        /// The AlertInfo button shows the alert information window, created once and hidden on close.
        /// </summary>
        private void Button_AlertInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AlertInfoViewWindow == null)
                {
                    AlertInfoViewWindow = new AlertInfoView(this) { Owner = Window.GetWindow(this) };
                }
                AlertInfoViewWindow.Show();
                AlertInfoViewWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
