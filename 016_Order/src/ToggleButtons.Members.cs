using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// The order manager's hidden data engine: its start (messages, the shared trade client and
    /// its events) and the selection state its other pieces keep.
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>Accounts the user switched off, selected single accounts and selected account groups ("BrokerID-Account").</summary>
        private List<string> list_unchecked_account = new List<string>();
        private List<string> list_select_tag = new List<string>();
        private List<string> list_select_tag_group = new List<string>();
        /// <summary>The account the order manager was opened for ("BrokerID-Account"); it is the one checked when its button is added.</summary>
        private string default_BrokerAccount = "";
        private string OrderManager_Jalrelor = "0";

        // Order ticket selectors: the group's sub-accounts, the pending selection, the matched-order
        // state and the timing read from the settings section of this window.
        private Dictionary<string, string> orderGroupCombobox = new Dictionary<string, string>();
        private int intAccountSelectedIndex = -1;
        private string combinationOrder = "";
        private string orderSAccount = "";
        private string orderBAccount = "";
        private string mainWindowIniColumn = "OrderManager";
        private int nKeepTime = 10;
        private int nPriceOffset = 0;
        private int nSleepTime = 50;

        public ToggleButtons(string account)
        {
            InitializeComponent();
            self = this;
            default_BrokerAccount = account ?? "";
            OrderManager_Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();

            foreach (string group in new[] { "TCoreAPI_OnSymbolLookupUpdate", "OrderManager_ListType", "ReloadPositionData", "ReloadMarginData",
                "ReloadClosedPositionData", "OrderComponentReady", "OrderManager_ChangeAccountPositionPL", "OrderManager_ChangeAccountPositionPLFuture",
                "OrderManager_ChangeAccountByGroupID", "OrderManager_ChangeAccount", "OrderManager_ChangeAccountMVO", "OrderManager_ChangeAccountMVS" })
                Func.RegisterMessage(this, group);

            // One trade client serves every view. It is connected on a worker thread, as the
            // handlers expect the client's events off the UI thread (the report reset waits on it).
            if (TradeAPI == null)
            {
                new Thread(() =>
                {
                    try
                    {
                        var api = Trade.GetConnection(Define.TradeLoginType.REFRESH_);
                        if (api == null)
                        {
                            Func.SendMessage(this, Define.MessageType.TRY_SUBMGR_HOST_SERVICE_AGAIN);
                            return;
                        }
                        TradeAPI = api;
                        api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                        api.OnExecutionReport += TradeAPI_OnExecutionReport;
                        api.OnReportReset += TradeAPI_OnReportReset;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }).Start();
            }
        }
    }
}
