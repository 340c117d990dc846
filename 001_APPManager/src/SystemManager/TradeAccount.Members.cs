using System;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Creates the trade-account and advanced trade clients once, wires their events to this
        /// page and connects them to the core at TCHostAddress. Their connection state arrives as
        /// command messages (MsgType 2); the account client then reports its brokers (MsgType 3)
        /// and accounts (OnAccountUpdate, OnTradeStatus).
        /// </summary>
        private void TradeAccountAPIConnectThread()
        {
            try
            {
                string host = Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();
                if (MainContent.TradeAccountAPI == null)
                {
                    MainContent.TradeAccountAPI = new TCTradeAccountAPILib.TradeAccountAPI();
                    MainContent.TradeAccountAPI.OnCommandMsg += TradeAccountAPI_OnCommandMsg;
                    MainContent.TradeAccountAPI.OnAccountUpdate += TradeAccountAPI_OnAccountUpdate;
                    MainContent.TradeAccountAPI.OnGroupAccountUpdate += TradeAccountAPI_OnGroupAccountUpdate;
                    MainContent.TradeAccountAPI.OnTradeStatus += TradeAccountAPI_OnTradeStatus;
                }
                if (MainContent.TradeAdvAPI == null)
                {
                    MainContent.TradeAdvAPI = new TCTradeAdvAPILib.TradeAdvAPI();
                    MainContent.TradeAdvAPI.OnCommandMsg += TradeAdvAPI_OnCommandMsg;
                }
                int ret = MainContent.TradeAccountAPI.Connect(host, MainContent.TCSystemName);
                Func.SystemLogger(Define.LogStatus.Info, this, "[TradeAccountAPIConnectThread] TradeAccountAPI.Connect=" + ret);
                ret = MainContent.TradeAdvAPI.Connect(host, MainContent.TCSystemName);
                Func.SystemLogger(Define.LogStatus.Info, this, "[TradeAccountAPIConnectThread] TradeAdvAPI.Connect=" + ret);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The advanced client's connection state (MsgType 2, code 1 connected, 0 not); its order-security changes (MsgType 8) go the account client's way.</summary>
        private void TradeAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            if (MsgType == 2 && MsgCode >= 0)
                MainContent.tradeAdvAPI_connected = MsgCode == 1;
            else if (MsgType == 8)
                TradeAccountAPI_OnCommandMsg(MsgType, MsgCode, Msg);
        }
    }
}
