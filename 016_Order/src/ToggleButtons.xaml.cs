#pragma warning disable 1591
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using TCoreAPI;
using System.Windows.Controls.Primitives;
using TCTradeWrapperAPILib;
using System.Windows.Threading;
using func = I4Framework.Func;
using ACCOUNT_DATA_TYPE = TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        #region [TradeAPI_OnAccountUpdate]

        /// <summary>
        /// Handles one account-data push from the trading service. dataType picks the branch,
        /// AccMask is the "BrokerID-Account" key the push is for ("" when it applies to all
        /// accounts), and itemCount is how many records TradeAPI.GetAccountData can fetch by index.
        /// Negative itemCount values (-100, -200, -300) are status signals, not counts. With a
        /// negative count no fetch loop runs at all, because each loop runs from 0 while i is less
        /// than itemCount.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnAccountUpdate] dataType=" + dataType + " AccMask=" + AccMask + " itemCount=" + itemCount + "");
            // The outer catch only logs the error. If one branch throws, the rest of that branch
            // is skipped, and the shared caches can be left partly updated until the next push.
            try
            {
                switch (dataType)
                {
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_GROUP_ACCOUNT:

                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_GROUP_ACCOUNT " + itemCount + " " + AccMask + "");

                        // Group accounts that are about to be rebuilt are taken out of this
                        // group's shown-account list first. The check runs against
                        // accountGroupDetail before it is cleared, so only keys that were group
                        // accounts last time are removed. ToList() takes a snapshot, so removing
                        // from the list inside the loop is allowed.
                        foreach (var acc in Common.dict_groupID_showAcc[groupID].ToList())
                        {
                            if (Common.accountGroupDetail.ContainsKey(acc))
                            {
                                Common.dict_groupID_showAcc[groupID].Remove(acc);
                                func.SendMessage(this, MessageType.Receive, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        // The group caches are rebuilt from scratch on every push. A group missing
                        // from this push therefore disappears from accountGroupMap and
                        // accountGroupDetail.
                        Common.accountGroupMap.Clear();
                        Common.accountGroupDetail.Clear();
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount acc = new ADIAccount();
                            // The group record is filled in by index through GetAccountData. The
                            // mask is "" here because the list covers every group.
                            TradeAPI.GetAccountData(dataType, i, "", acc);

                            // Group keys use the same "BrokerID-Account" form as accountMap, so
                            // one lookup works for both kinds of account.
                            Common.accountGroupMap[acc.BrokerID + "-" + acc.Account] = acc;                            
                            Common.dict_accountName[acc.BrokerID + "-" + acc.Account] = acc.AccountName;

                            func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") (Group) Account=" + acc.Account + " AccountName=" + acc.AccountName + " AccountType="+acc.AccountType);

                            int nSubAccCount = acc.GetSubAccountCount();
                            List<string> subAccList = new List<string>();
                            for (int j = 0; j < nSubAccCount; j++)
                            {
                                string subAccount = acc.GetSubAccountData(j);
                                func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") (Group) Sub Account=" + subAccount);
                                subAccList.Add(subAccount);
                            }
                            // Each group key maps to its sub-account strings in the order the
                            // record returns them. A group with no sub-accounts gets an empty
                            // list, which still counts as present for ContainsKey.
                            Common.accountGroupDetail[acc.BrokerID + "-" + acc.Account] = subAccList;
                        }

                        // Combobox contents are UI-bound, so they are set on the dispatcher
                        // thread. This runs after the caches above are fully rebuilt, because it
                        // reads them.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    // The order-group selector is only rebuilt when the pushed
                                    // mask is one of the groups just loaded. For any other mask
                                    // the selector keeps its old items.
                                    if (Common.accountGroupDetail.ContainsKey(AccMask))
                                    {
                                        orderGroupCombobox.Clear();
                                        //為了解決[系統帳號1-A1]-中下畫面[帳號]選單有些帳號是空白的問題
                                        foreach (var normalSubAccount in Common.accountGroupDetail[AccMask])
                                        {
                                            // A sub-account may not have arrived yet in
                                            // accountMap, because ACCOUNT pushes come separately.
                                            // In that case the raw sub-account string is shown, so
                                            // the entry is never blank.
                                            if (Common.accountMap.ContainsKey(normalSubAccount))
                                            {
                                                orderGroupCombobox.Add(normalSubAccount, Common.accountGroupMap[AccMask].BrokerID + "-" + normalSubAccount + " (" + Common.accountMap[normalSubAccount].AccountName + ")");
                                            }
                                            else
                                            {
                                                orderGroupCombobox.Add(normalSubAccount, normalSubAccount);
                                            }
                                        }                                        
                                        func.SystemLogger(LogStatus.Debug, this, "orderGroupCombobox.Count=" + orderGroupCombobox.Count);
                                        // Count is never negative, so this branch always runs,
                                        // even with zero items. The else below is never reached.
                                        if (orderGroupCombobox.Count >= 0)
                                        {
                                            cbxOrderGroupAccounts.ItemsSource = orderGroupCombobox;
                                            cbxOrderGroupAccounts.SelectedValuePath = "Key";
                                            cbxOrderGroupAccounts.DisplayMemberPath = "Value";
                                            cbxOrderGroupAccounts.SelectedIndex = 0;
                                        }
                                        else
                                        {
                                            cbxOrderGroupAccounts.ItemsSource = new Dictionary<string, string> { { "", "" } };
                                            cbxOrderGroupAccounts.SelectedValuePath = "Key";
                                            cbxOrderGroupAccounts.DisplayMemberPath = "Value";
                                            cbxOrderGroupAccounts.SelectedIndex = 0;
                                        }
                                    }
                                    
                                }));
                        // The refresh is sent right away on this thread. It can run before the
                        // queued dispatcher update above has finished.
                        func.SendMessage(this, MessageType.Receive, null, "OrderManager_RefreshData");
                        break;

                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_ACCOUNT " + itemCount + " " + AccMask + "");
                        
                        // accountMap is rebuilt from the push. Only accounts whose Status is 2 get
                        // back in, so every later "not in accountMap" check treats every other
                        // account as removed.
                        Common.accountMap.Clear();                        
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount acc = new ADIAccount();
                            TradeAPI.GetAccountData(dataType, i, "", acc);

                            // Broker names and the display names below are recorded for every
                            // account, whatever its status. They can therefore outlive an
                            // account's removal from accountMap.
                            Common.dict_broker_id_name[acc.BrokerID] = acc.BrokerName;
                            string brokerType = acc.GetStringItem("BrokerType");
                            func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") Account=" + acc.Account + " AccountName=" + acc.AccountName + " AccountType=" + acc.AccountType + " BrokerType="+ brokerType + " Status=" + acc.Status);

                            //將交易類別字串做處理轉換後存到dict_brokerAcc_showName
                            string strShowcbxOrderAccAccountType = Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();
                            // An empty AccountType gives an empty string. That string skips the
                            // trim and the replacements and shows up as "()".
                            if (strShowcbxOrderAccAccountType.Length > 1)
                            {
                                strShowcbxOrderAccAccountType = strShowcbxOrderAccAccountType.Substring(0, strShowcbxOrderAccAccountType.Length - 1);
                                strShowcbxOrderAccAccountType = strShowcbxOrderAccAccountType.Replace("S", func.GetResource("AccountType.S", "Stock").ToString());
                                strShowcbxOrderAccAccountType = strShowcbxOrderAccAccountType.Replace("F", func.GetResource("AccountType.F", "Future").ToString());
                                strShowcbxOrderAccAccountType = strShowcbxOrderAccAccountType.Replace("O", func.GetResource("AccountType.O", "Option").ToString());
                            }
                            string account = acc.Account;
                            // Accounts with these prefixes keep their full string. All others show
                            // only the part after the first "-", when there is one; for example
                            // "X-123" shows as "123".
                            if (acc.Account.StartsWith("1998_") || acc.Account.StartsWith("1999_"))
                            {
                                account = acc.Account;
                            }
                            else
                            {
                                var arrayAccount = acc.Account.Split('-');
                                if (arrayAccount.Length > 1)
                                    account = arrayAccount[1];
                                else
                                    account = acc.Account;
                            }
                            string strShowcbxOrderAcc = account + " (" + acc.AccountName + ") (" + strShowcbxOrderAccAccountType+")";                            
                            // The multi-account branch below reads these names.
                            dict_brokerAcc_showName[acc.BrokerID + "-" + acc.Account] = strShowcbxOrderAcc;

                            if (acc.Status == 2)
                            {
                                Common.accountMap[acc.BrokerID + "-" + acc.Account] = acc;                                
                                Common.dict_accountName[acc.BrokerID + "-" + acc.Account] = acc.AccountName;
                            }
                        }
                        // Selected tags whose account is no longer active are dropped, so a
                        // removed account cannot stay selected.
                        foreach (var tag in list_select_tag.ToList())
                        {
                            if (!Common.accountMap.Keys.ToList().Contains(tag))
                                list_select_tag.Remove(tag);
                        }
                        // Report entries for removed accounts are removed. A failure here is only
                        // logged, so the position cleanup below still runs.
                        try
                        {
                            foreach (var d in Common.dict_reportData.Values.ToList())
                            {
                                if (!Common.accountMap.ContainsKey(d.BrokerID + "-" + d.Account))
                                    Common.dict_reportData.Remove(d.ReportID);
                            }
                        }
                        catch (Exception ex)
                        {
                            func.SystemLogger(LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        // The order of removals matters only for positions. list_all_position must
                        // be pruned before the unsubscribe pass, which reads what remains.
                        foreach (var r in Common.list_all_report.ToList())
                        {
                            if (!Common.accountMap.ContainsKey(r.BrokerID + "-" + r.Account))
                                Common.list_all_report.Remove(r);
                        }
                        // Symbols, including the Future leg, that were subscribed for positions of
                        // removed accounts become unsubscribe candidates. Duplicates are kept out
                        // so each symbol is unsubscribed once.
                        List<string> deleteSymbol = new List<string>();
                        foreach (var p in Common.list_all_position.ToList())
                        {
                            if (!Common.accountMap.ContainsKey(p.BrokerID + "-" + p.Account))
                            {
                                Common.list_all_position.Remove(p);
                                if (UserControl4.m_subSymbolList.Contains(p.Symbol))
                                {
                                    if (!deleteSymbol.Contains(p.Symbol))
                                        deleteSymbol.Add(p.Symbol);
                                }
                                if (UserControl4.m_subSymbolList.Contains(p.Future))
                                {
                                    if (!deleteSymbol.Contains(p.Future))
                                        deleteSymbol.Add(p.Future);
                                }
                            }
                        }
                        //比對Common.list_all_position 如果有在deleteSymbol且不在Common.list_all_position -> 手動刪除帳號目前無該商品部位=> 刪除帳號才需要主動取消訂閱
                        foreach (var p in Common.list_all_position.ToList())
                        {
                            //如果仍有其他帳號持有該商品，就不從deleteSymbol移除訂閱
                            if (deleteSymbol.Contains(p.Symbol))
                                deleteSymbol.Remove(p.Symbol);
                            // A candidate stays subscribed if any remaining position still holds
                            // it as Symbol or Future.
                            if (deleteSymbol.Contains(p.Future))
                                deleteSymbol.Remove(p.Future);
                        }
                        foreach (var symbol in deleteSymbol)
                        {
                            // Unsubscribing and taking the symbol off m_subSymbolList together
                            // keeps the subscription list matching the quote feed.
                            TCoreAPI.Quote.UnSubSymbol(UserControl4.QuoteAPI, 1, symbol);
                            UserControl4.m_subSymbolList.Remove(symbol);
                            func.SystemLogger(LogStatus.Debug, this, "取消訂閱(持倉) " + symbol);
                        }
                        // list_all_position2 is pruned the same way but does not affect quote
                        // subscriptions.
                        foreach (var p in Common.list_all_position2.ToList())
                        {
                            if (!Common.accountMap.ContainsKey(p.BrokerID + "-" + p.Account))
                                Common.list_all_position2.Remove(p);
                        }

                        // strIntNum picks the ini key set used at the end. It stays "0" unless the
                        // multi-account selector is visible, in which case its text is used.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                string strIntNum = "0";

                                if(cbxManyAccountsOrder.Visibility == Visibility.Visible)  //多帳相符單
                                {
                                    cbxOrderBSAccounts.Visibility = Visibility.Visible;
                                    cbxOrderSAccounts.Visibility = Visibility.Visible;
                                    cbxOrderBAccounts.Visibility = Visibility.Visible;

                                    cbxOrderBSAccounts.Clear();
                                    cbxOrderBAccounts.Clear();
                                    cbxOrderSAccounts.Clear();
                                    var list_orderBSAccount = new Dictionary<string, string>();
                                    var list_orderSAccount = new Dictionary<string, string>();
                                    var list_orderBAccount = new Dictionary<string, string>();

                                    // An empty combinationOrder is replaced with "EXIST" and
                                    // logged once. Later pushes skip this because the value is no
                                    // longer empty.
                                    if (combinationOrder == "")
                                    {
                                        Task.Factory.StartNew(() => func.SystemLogger(this, "S=開啟多帳相符單"));
                                        combinationOrder = "EXIST";
                                    }
                                    // FirstOrDefault takes the first entry when more than one
                                    // matches, so this UI update still completes.
                                    var target_fc = Common.dict_fakeCombination.Values.Where(a => a.slave_combine_order == combinationOrder).FirstOrDefault();


                                    foreach (var acctMap in Common.accountMap)  //多帳相符單 取得帳號
                                    {
                                        // Accounts blocked from ordering are left out of all three
                                        // selectors. The block can be by the full account key or
                                        // by the broker ID alone.
                                        if (Common.account_is_disable_order.Contains(acctMap.Key)) continue;
                                        if (Common.account_is_disable_order.Contains(acctMap.Value.BrokerID)) continue;

                                        list_orderBSAccount.Add(acctMap.Key, dict_brokerAcc_showName.ContainsKey(acctMap.Key) ? dict_brokerAcc_showName[acctMap.Key] : (acctMap.Value.Account + " (" + acctMap.Value.AccountName + ")"));

                                        // When a side's selection is currently "all accounts",
                                        // that side's list stays empty. Because orderSAccount and
                                        // orderBAccount can change further down in this loop,
                                        // accounts iterated later may be treated differently from
                                        // earlier ones.
                                        if (orderSAccount != ConstantString.ALL_ACCOUNTS)
                                            list_orderSAccount.Add(acctMap.Key, dict_brokerAcc_showName.ContainsKey(acctMap.Key) ? dict_brokerAcc_showName[acctMap.Key] : (acctMap.Value.Account + " (" + acctMap.Value.AccountName + ")"));

                                        if (orderBAccount != ConstantString.ALL_ACCOUNTS)
                                            list_orderBAccount.Add(acctMap.Key, dict_brokerAcc_showName.ContainsKey(acctMap.Key) ? dict_brokerAcc_showName[acctMap.Key] : (acctMap.Value.Account + " (" + acctMap.Value.AccountName + ")"));

                                        // This check always passes here, because the enclosing
                                        // branch already required the same visibility.
                                        if (cbxManyAccountsOrder.Visibility == Visibility.Visible) //如果是多帳相符單 表示是偽組合單在開啟帳號選擇清單
                                        {
                                            if (target_fc != null)
                                            {
                                                if (acctMap.Key == target_fc.master_account)
                                                {
                                                    // The master account of the matching combination
                                                    // becomes both the sell and buy selection.
                                                    orderSAccount = acctMap.Key;
                                                    orderBAccount = acctMap.Key;
                                                }
                                            }
                                        }
                                    }

                                    //序號排序

                                    list_orderBSAccount = (from dic in list_orderBSAccount orderby dic.Value select dic).ToDictionary(pair => pair.Key, pair => pair.Value);
                                    // Sorting by display text means a name starting with a
                                    // sequence number orders the list. ToDictionary keeps that
                                    // order for binding in practice, though Dictionary does not
                                    // promise it.
                                    list_orderSAccount = (from dic in list_orderSAccount orderby dic.Value select dic).ToDictionary(pair => pair.Key, pair => pair.Value);
                                    list_orderBAccount = (from dic in list_orderBAccount orderby dic.Value select dic).ToDictionary(pair => pair.Key, pair => pair.Value);

                                    cbxOrderBSAccounts.ItemsSource = list_orderBSAccount;
                                    cbxOrderSAccounts.ItemsSource = list_orderSAccount;
                                    cbxOrderBAccounts.ItemsSource = list_orderBAccount;

                                    cbxOrderBSAccounts.DisplayMemberPath = "Value";
                                    cbxOrderSAccounts.DisplayMemberPath = "Value";
                                    cbxOrderBAccounts.DisplayMemberPath = "Value";

                                    cbxOrderBSAccounts.SelectedValuePath = "Key";
                                    cbxOrderSAccounts.SelectedValuePath = "Key";
                                    cbxOrderBAccounts.SelectedValuePath = "Key";

                                    // The selector text becomes part of the ini key below. For
                                    // example a text of "3" reads "List_3nKeepTime".
                                    strIntNum = cbxManyAccountsOrder.Text;  //如果是多帳相符單 切換左右單才能帶正確數量
                                }
                                else //單帳多品/單帳單品
                                {
                                    // In single-account modes accountMap is bound directly, with
                                    // AccountName as the display text.
                                    cbxOrderBSAccounts.ItemsSource = Common.accountMap;
                                    cbxOrderBSAccounts.DisplayMemberPath = "Value.AccountName";
                                    cbxOrderBSAccounts.SelectedValuePath = "Key";
                                    ToolTipService.SetShowDuration(cbxOrderBSAccounts, 60000);
                                    ToolTipService.SetInitialShowDelay(cbxOrderBSAccounts, 500);
                                }

                                // The defaults 10, 0 and 50 apply when the ini key is missing.
                                nKeepTime = Common.CommonIni.GetInt(mainWindowIniColumn, "List_" + strIntNum + "nKeepTime", 10);
                                nPriceOffset = Common.CommonIni.GetInt(mainWindowIniColumn, "List_" + strIntNum + "nPriceOffset", 0);
                                nSleepTime = Common.CommonIni.GetInt(mainWindowIniColumn, "List_" + strIntNum + "nSleepTime", 50);
                            }));
                        // This is queued separately at the same priority, so it runs after the
                        // items source above is set. That makes the stored index refer to the new
                        // list.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                //n下左右單先暫時修正的方式
                                if (intAccountSelectedIndex != -1)
                                {
                                    // A pending selection index is applied once, then reset to -1
                                    // so later pushes do not reapply it.
                                    cbxOrderBSAccounts.SelectedIndex = intAccountSelectedIndex;
                                    intAccountSelectedIndex = -1;
                                }
                            }));
                        // The refresh is sent immediately and does not wait for the two queued UI
                        // updates.
                        func.SendMessage(this, MessageType.Receive, null, "OrderManager_RefreshData");
                        break;

                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN:
                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_MARGIN " + itemCount + " " + AccMask + "");

                        // Margin data must name one account. A push with an empty mask is ignored.
                        if (AccMask == "") return;

                        List<ADIMargin> list_margin = new List<ADIMargin>();
                        bool hasBaseCurrency = false;
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIMargin margin = new ADIMargin();
                            TradeAPI.GetAccountData(dataType, i, AccMask, margin);

                            func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") margin Account=" + margin.Account + " BrokerID=" + margin.BrokerID + " CurrencyToSystem=" + margin.CurrencyToSystem + " CurrencyToClient=" + margin.CurrencyToClient + " ExcessEquity=" + margin.ExcessEquity + " TotalEquity=" + margin.TotalEquity + " EndingBalance=" + margin.EndingBalance);

                            // A margin entry is keyed by
                            // "BrokerID-Account-CurrencyToClient-CurrencyToSystem". A single
                            // account can therefore hold one entry per currency pair.
                            string strCurrencyToClient = margin.CurrencyToClient;
                            string strCurrencyToSystem = margin.CurrencyToSystem;
                            // hasBaseCurrency decides whether the margin column tooltip is
                            // refreshed after the loop.
                            if (strCurrencyToClient == Common.BaseCurrencyString)
                                hasBaseCurrency = true;

                            //先移除相同帳號
                            foreach (var marginMapOne in Common.marginMap.Keys.ToList())
                            {
                                // The old entry for this exact key is removed before the
                                // blank-account check. A record with an empty Account therefore
                                // still clears the stale entry and is then skipped.
                                if (marginMapOne == margin.BrokerID + "-" + margin.Account + "-" + strCurrencyToClient + "-" + strCurrencyToSystem)
                                {
                                    if (Common.marginMap.ContainsKey(marginMapOne))
                                        Common.marginMap.Remove(marginMapOne);
                                }
                            }
                            foreach (var m_tmp in Common.dict_marginData.Keys.ToList())
                            {
                                // StartsWith also matches keys that only share this prefix. For
                                // example, an account "12" key also clears entries for account
                                // "123" with the same broker.
                                if(m_tmp.StartsWith(margin.BrokerID + "-" + margin.Account + "-" + strCurrencyToClient + "-" + strCurrencyToSystem))                                
                                    Common.dict_marginData.Remove(m_tmp);                                
                            }
                            if (margin.Account == "")
                                continue;

                            //更新4個值 BrokerID.Account.BaseCurrency.CurrencyToSystem
                            Common.marginMap[margin.BrokerID + "-" + margin.Account + "-" + strCurrencyToClient + "-" + strCurrencyToSystem] = margin;
                            // dict_marginData is refilled from the first marginData entry with the
                            // same four fields. When there is no match, the key stays removed.
                            foreach (var margin_tmp in Common.marginData)
                            {
                                if (margin_tmp.BrokerID == margin.BrokerID && margin_tmp.Account == margin.Account && margin_tmp.CurrencyToClient == margin.CurrencyToClient && margin_tmp.CurrencyToSystem == margin.CurrencyToSystem)
                                {
                                    Common.dict_marginData[margin.BrokerID + "-" + margin.Account + "-" + strCurrencyToClient + "-" + strCurrencyToSystem] = margin_tmp;
                                    break;
                                }
                            }
                            list_margin.Add(margin);
                        }


                        // The margin rows are built on the UI thread (the views bind them); ContextIdle
                        // priority delays them and the tooltip refresh until input and rendering
                        // work is done, so a burst of margin pushes does not block the UI.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, //  20210202 修正UI 卡死畫面沒有正常更新問題
                                new ThreadStart(() =>
                                {
                                    MarginManager_Jalrelor(list_margin, itemCount, hasBaseCurrency, this);
                                    if (hasBaseCurrency)
                                    {
                                        func.SendMessage(this, MessageType.Receive, null, "OrderManager_UpdateMarginColumnHeaderTooltip");                                        
                                    }
                                }));
                        break;

                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION:
                    // Realtime and plain position pushes share one handler. Both rebuild the
                    // positions of the single account in AccMask.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION:

                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_REALTIME_POSITION itemCount=" + itemCount + " AccMash=" + AccMask);

                        if (AccMask == "") return;

                        try
                        {
                            // list_symbol gathers the symbols still held, so positions missing
                            // from this push can be removed afterwards.
                            List<string> list_symbol = new List<string>();

                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    ADIPosition position = new ADIPosition();
                                    int result = TradeAPI.GetAccountData(dataType, i, AccMask, position);

                                    // Records that fail to load are skipped. Their symbols stay
                                    // out of list_symbol, so the removal pass below can delete an
                                    // existing position for them.
                                    if (result != 1)
                                        continue;

                                    int intCombLongPosition = 0, intCombShortPosition = 0;
                                    var strCombLongPosition = position.GetItemData("CombLongPosition");
                                    var strCombShortPosition = position.GetItemData("CombShortPosition");
                                    // TryParse leaves 0 when a field is missing or not a number.
                                    int.TryParse(strCombLongPosition, out intCombLongPosition);
                                    int.TryParse(strCombShortPosition, out intCombShortPosition);

                                    int intLongSelfCloseVolume = 0, intShortSelfCloseVolume = 0;
                                    var strLongSelfCloseVolume = position.GetItemData("LongSelfCloseVolume");
                                    var strShortSelfCloseVolume = position.GetItemData("ShortSelfCloseVolume");
                                    int.TryParse(strLongSelfCloseVolume, out intLongSelfCloseVolume);
                                    int.TryParse(strShortSelfCloseVolume, out intShortSelfCloseVolume);

                                    func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + String.Format("RealTime Account={0},Symbol={1},Quantity={2},SumLongQty={3},SumShortQty={4},TodayLongQty={5},TodayShortQty={6},YdLongQty={7},YdShortQty={8},LongFrozen={9},ShortFrozen={10},Side={11},AvgPrice={12},UsedMargin={13},OpenPrice={14},OpenCost={15},CombPosition={16},LongAvailable={17},ShortAvailable={18},CombLongPosition={19},CombShortPosition={20},LongAvgPrice={21},ShortAvgPrice={22},Lock_ExecFrozen={23},LongSelfCloseVolume={24},ShortSelfCloseVolume={25}", position.Account, position.Symbol, position.Quantity, position.SumLongQty, position.SumShortQty, position.TodayLongQty, position.TodayShortQty, position.YdLongQty, position.YdShortQty, position.LongFrozen, position.ShortFrozen, position.Side, position.AvgPrice, position.UsedMargin, position.OpenPrice, position.OpenCost, position.CombPosition, position.LongAvailable, position.ShortAvailable, strCombLongPosition, strCombShortPosition, position.LongAvgPrice, position.ShortAvgPrice, position.Lock_ExecFrozen, strLongSelfCloseVolume, strShortSelfCloseVolume));

                                    if (position.Symbol == "")
                                        continue;
                                    // Symbols with these markers are skipped entirely, so they are
                                    // never added to list_symbol either.
                                    if (position.Symbol.Contains("TC.F2") || position.Symbol.Contains("TC.O2") || position.Symbol.Contains("TC.FO"))
                                        continue;

                                    // A flat position is not added. If a matching cached one
                                    // exists, it is zeroed in place and P&L is recalculated. Its
                                    // symbol also stays out of list_symbol, so the pass below
                                    // removes it from the list.
                                    if (position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                    {
                                        foreach (PositionData p in Common.list_all_position.ToList())
                                        {
                                            if (p.BrokerID == position.BrokerID && p.Account == position.Account && p.Symbol == position.Symbol)
                                            {
                                                p.Qty = 0;
                                                p.SumLongQty = 0;
                                                p.SumShortQty = 0;
                                                p.CalcMarketValue();
                                                func.SendMessage(this, MessageType.Receive, p.BrokerID + "-" + p.Account, "OrderManager_ReCalcPL");
                                                break;
                                            }
                                        }
                                        continue;
                                    }

                                    list_symbol.Add(position.Symbol);
                                    string priadj = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                                    string showName = "";
                                    if (showName == "")
                                        showName = TCoreAPI.Util.GetProductShowName(position.Symbol);

                                    string strTransactTime = "";
                                    try
                                    {
                                        // TransactTime is read as HHMMSS digits; for example 93005
                                        // formats to "09:30:05".
                                        strTransactTime = string.Format("{0:00}:{1:00}:{2:00}", position.TransactTime / 10000 % 100, position.TransactTime / 100 % 100, position.TransactTime % 100);
                                    }
                                    catch (Exception)
                                    {
                                        strTransactTime = "";
                                    }
                                    string strExpirationDate = TCoreAPI.Util.GetExpirationDate(position.Symbol);
                                    string spreadType = position.GetItemData("SpreadType");
                                    if (spreadType == "")
                                        spreadType = "0";

                                    var FloatProfitByDate = position.GetItemData("FloatProfitByDate");
                                    var FloatProfitByTrade = position.GetItemData("FloatProfitByTrade");
                                    decimal decFloatProfitByDate = 0;
                                    decimal decFloatProfitByTrade = 0;
                                    // long.MinValue marks "no value" from the service and is
                                    // passed on unscaled as the sentinel. Real values are scaled
                                    // by 1e10; for example 12345000000000 becomes 1234.5.
                                    if (FloatProfitByDate == "" || FloatProfitByDate == long.MinValue.ToString())
                                        decFloatProfitByDate = long.MinValue;
                                    else
                                    {
                                        decimal.TryParse(FloatProfitByDate, out decFloatProfitByDate);
                                        decFloatProfitByDate = decFloatProfitByDate / 10000000000;
                                    }
                                    if (FloatProfitByTrade == "" || FloatProfitByTrade == long.MinValue.ToString())
                                        decFloatProfitByTrade = long.MinValue;
                                    else
                                    {
                                        decimal.TryParse(FloatProfitByTrade, out decFloatProfitByTrade);
                                        decFloatProfitByTrade = decFloatProfitByTrade / 10000000000;
                                    }

                                    // Price fields use 0 for the long.MinValue sentinel, while
                                    // money fields use "". The sentinel never reaches display
                                    // scaling.
                                    PositionData p_temp = new PositionData(position.Account,    //Account
                                                showName,                                       //ProductName
                                                position.Side.ToString(),                       //SideName
                                                position.Quantity,                              //Qty
                                                position.TodayLongQty - position.TodayShortQty, //TodayQty
                                                position.YdLongQty - position.YdShortQty,       //HistoryQty
                                                position.SumLongQty,                            //SumLongQty
                                                position.SumShortQty,                           //SumShortQty
                                                position.AvgPrice==long.MinValue?0: position.AvgPrice, //AvgPrice
                                                position.LongAvgPrice==long.MinValue?0: position.LongAvgPrice, //LongAvgPrice
                                                position.ShortAvgPrice==long.MinValue?0: position.ShortAvgPrice, //ShortAvgPrice
                                                decFloatProfitByDate, //FloatProfitByDate
                                                decFloatProfitByTrade, //FloatProfitByTrade
                                                position.BrokerID,  //BrokerID
                                                position.Symbol,                                //Symbol
                                                position.SymbolA,                               //Future
                                                position.SymbolB,                               //Option
                                                position.CurrencyToSystem,                      //CurrencyToSystem
                                                position.AccountName,                           //AccountName
                                                position.UsedMargin == long.MinValue ? "" : ((decimal)position.UsedMargin / 10000000000).ToString("N"), //UsedMargin
                                                position.FrozenMargin == long.MinValue ? "" : ((decimal)position.FrozenMargin / 10000000000).ToString("N"), //FrozenMargin
                                                position.Commission == long.MinValue ? "" : ((decimal)position.Commission / 10000000000).ToString("N"),    //Commission
                                                position.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.StrikePrice), //StrikePrice
                                                position.CallPut,                               //CallPut
                                                position.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.SettlementPrice),   //SettlementPrice
                                                position.PrevSettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.PrevSettlementPrice),   //PrevSettlementPrice
                                                "",     //Delta
                                                "",     //ImpVol
                                                "",     //Theta
                                                0,      //Price4Sort
                                                true,   //ProductVisibility
                                                0,      //WarrantPrice
                                                position.LongFrozen, //LongFrozen
                                                position.ShortFrozen, //ShortFrozen
                                                position.LongFrozenAmount == long.MinValue ? 0 : (int)position.LongFrozenAmount, //LongFrozenAmount
                                                position.ShortFrozenAmount == long.MinValue ? 0 : (int)position.ShortFrozenAmount, //ShortFrozenAmount 
                                                position.OpenVolume,   //OpenVolume
                                                position.CloseVolume,   //CloseVolume
                                                position.PositionCost == long.MinValue ? "" : ((decimal)position.PositionCost / 10000000000).ToString("N"), //PositionCost
                                                position.OpenCost == long.MinValue ? "" : ((decimal)position.OpenCost / 10000000000).ToString("N"), //OpenCost
                                                position.OpenAmount == long.MinValue ? "" : (((decimal)position.OpenAmount) / 10000000000).ToString("N"), //OpenAmount
                                                position.CloseAmount == long.MinValue ? "" : (((decimal)position.CloseAmount) / 10000000000).ToString("N"), //CloseAmount
                                                position.CloseProfitByDate == long.MinValue ? "" : ((decimal)position.CloseProfitByDate / 10000000000).ToString("N"), //CloseProfitByDate
                                                position.CloseProfitByTrade == long.MinValue ? "" : ((decimal)position.CloseProfitByTrade / 10000000000).ToString("N"), //CloseProfitByTrade
                                                position.PreMargin == long.MinValue ? "" : ((decimal)position.PreMargin / 10000000000).ToString("N"),       //PreMargin
                                                position.FrozenCash == long.MinValue ? "" : ((decimal)position.FrozenCash / 10000000000).ToString("N"),      //FrozenCash
                                                position.CashIn == long.MinValue ? "" : ((decimal)position.CashIn / 10000000000).ToString("N"),          //CashIn
                                                position.StrikeFrozen,                          //StrikeFrozen
                                                position.StrikeFrozenAmount== long.MinValue?"": ((decimal)position.StrikeFrozenAmount/ 10000000000).ToString("N"),                    //StrikeFrozenAmount
                                                position.AbandonFrozen,      //AbandonFrozen
                                                intCombLongPosition,                //CombLongPosition
                                                intCombShortPosition,               //CombShortPosition
                                                position.CombLongFrozen,            //CombLongFrozen
                                                position.CombShortFrozen,            //CombShortFrozen
                                                position.Covered,           //Offset
                                                position.TodayLongQty,      //TodayLongQty
                                                position.TodayShortQty,     //TodayShortQty
                                                position.YdLongQty,         //YdLongQty
                                                position.YdShortQty,        //YdShortQty
                                                position.WorkingLong,       //WorkingLong
                                                position.WorkingShort,      //WorkingShort
                                                strTransactTime,            //TransactTime
                                                position.Lock_ExecFrozen,            //执行冻结
                                                position.LongAvailable,               //LongAvailable
                                                position.ShortAvailable,              //ShortAvailable
                                                position.TdBuyQty,                   //TdBuyQty
                                                position.TdSellQty,                  //TdSellQty
                                                position.TdTotalQty,                 //TdTotalQty
                                                position.OpenPrice==long.MinValue?0: position.OpenPrice, //OpenPrice
                                                position.Exchange,                   //Exchange
                                                strExpirationDate,      //ExpirationDate 到期日
                                                spreadType,             //SpreadType
                                                intLongSelfCloseVolume, //LongSelfCloseVolume
                                                intShortSelfCloseVolume, //ShortSelfCloseVolume
                                                priadj                 //SetPRIADJ
                                                );

                                    #region 保證金幣別轉換

                                    // Values stored under account plus symbol, with no separator,
                                    // override the fields taken from the record. The TryGetValue
                                    // lookups leave fields unchanged when nothing is stored.
                                    decimal value;
                                    if (Common.m_dict_UsedMargin.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.UsedMargin = value.ToString("N");
                                    if (Common.m_dict_FrozenMargin.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.FrozenMargin = value.ToString("N");
                                    if (Common.m_dict_Commission.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.Commission = value.ToString("N");

                                    if (Common.m_dict_OpenAmount.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.OpenAmount = value.ToString("N");
                                    if (Common.m_dict_CloseAmount.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CloseAmount = value.ToString("N");
                                    if (Common.m_dict_CloseProfitByDate.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CloseProfitByDate = value.ToString("N");
                                    if (Common.m_dict_CloseProfitByTrade.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CloseProfitByTrade = value.ToString("N");
                                    if (Common.m_dict_PreMargin.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.PreMargin = value.ToString("N");
                                    if (Common.m_dict_FrozenCash.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.FrozenCash = value.ToString("N");
                                    if (Common.m_dict_CashIn.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CashIn = value.ToString("N");
                                    if (Common.m_dict_StrikeFrozen.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.StrikeFrozen = (int)value;
                                    if (Common.m_dict_StrikeFrozenAmount.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.StrikeFrozenAmount = value.ToString("N");
                                    if (Common.m_dict_AbandonFrozen.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.AbandonFrozen = (int)value;

                                    if (Common.m_dict_CombLongPosition.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CombLongPosition = (int)value;
                                    if (Common.m_dict_CombShortPosition.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CombShortPosition = (int)value;
                                    if (Common.m_dict_CombLongFrozen.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CombLongFrozen = (int)value;
                                    if (Common.m_dict_CombShortFrozen.TryGetValue(p_temp.Account + p_temp.Symbol, out value))
                                        p_temp.CombShortFrozen = (int)value;

                                    //倉位成本看空為成本為負 看短視覺上相對優化
                                    if (position.Side == 2)
                                    {
                                        decimal tmpPositionCost;
                                        tmpPositionCost = 0;
                                        decimal.TryParse(p_temp.PositionCost, out tmpPositionCost);
                                        p_temp.PositionCost = (-Math.Abs(tmpPositionCost)).ToString("N");                                        
                                    }

                                    p_temp.CurrencyToClient = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).Currency;

                                    #endregion

                                    // dataobj points to the object itself.
                                    p_temp.dataobj = p_temp;
                                    // Futures and stocks get a fixed delta of 1, formatted to
                                    // Common.frac_Delta decimals.
                                    if (p_temp.Symbol.StartsWith("TC.F.") || p_temp.Symbol.StartsWith("TC.S."))
                                    {
                                        p_temp.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                    }


                                    // Each position goes to the consumer one at a time. A failure
                                    // on one record is logged and the loop continues with the
                                    // next.
                                    SendMessageToUC4(p_temp,true);
                                }
                                catch (Exception ex)
                                {
                                    func.SystemLogger(LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }

                            //手動刪除帳號的部位需要通知平倉牆哪些品項被刪除，直接讀list_symbol
                            foreach (var p in Common.list_all_position.ToList())
                            {
                                // Cached positions of this account that are not in list_symbol are
                                // zeroed, removed, and P&L recalculated. This covers both
                                // positions closed since the last push and unreadable records.
                                if (p.BrokerID + "-" + p.Account == AccMask)
                                {
                                    if (!list_symbol.Contains(p.Symbol))
                                    {
                                        p.Qty = 0;
                                        p.SumLongQty = 0;
                                        p.SumShortQty = 0;
                                        p.CalcMarketValue();

                                        Common.list_all_position.Remove(p);
                                        func.SendMessage(this, MessageType.Receive, p.BrokerID + "-" + p.Account, "OrderManager_ReCalcPL");
                                    }
                                }
                            }

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(() =>
                                {
                                    //手動刪除帳號的部位需要通知平倉牆哪些品項被刪除
                                    PositionManager_Jalrelor(list_symbol, AccMask, this);
                                }));

                            // One general position refresh is sent, then one for each non-empty
                            // group key so the group views update as well.
                            func.SendMessage(this, MessageType.Receive, "", "OrderManager_UpdatePosition");
                            func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") send message OrderManager_UpdatePosition");
                            func.SendMessage(this, MessageType.Receive, null, "OrderManager_RefreshPositionData");

                            foreach (var acc in Common.dict_groupID_showAcc.Keys)
                            {
                                if (acc != "")
                                    func.SendMessage(this, MessageType.Receive, acc, "OrderManager_RefreshPositionData");
                            }
                        }
                        catch (Exception ex)
                        {
                            func.SystemLogger(LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;

                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION_2:
                        // The temporary list is cleared even when the mask is empty and the method
                        // returns.
                        Common.list_all_position_temp.Clear();
                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_POSITION itemCount=" + itemCount + " AccMash=" + AccMask);

                        if (AccMask == "") return;

                        // -100 is a loading signal. The loading indicator shows only while there
                        // are no positions yet.
                        if (itemCount == -100)
                        {
                            if (Common.positionDatas.Count == 0)
                                func.SendMessage(this, MessageType.Receive, null, "OrderManager_ShowLoadingPosition");

                            return;
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                }));
                        break;

                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_EXERCISE_STATUS:
                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_EXERCISE_STATUS itemCount=" + itemCount + " AccMash=" + AccMask);

                        // The per-record check on AccMask below can never be true once this guard
                        // has passed.
                        if (AccMask == "") return;

                        List<ExerciseData> list_edata = new List<ExerciseData>();

                        for (int i = 0; i < itemCount; i++)
                        {
                            try
                            {
                                if (AccMask == "")
                                    continue;

                                ADIExerciseStatus edata = new ADIExerciseStatus();
                                int result = TradeAPI.GetAccountData(dataType, i, AccMask, edata);
                                string strLoginID = edata.GetItemData("LoginID");
                                string strUserName = edata.GetItemData("UserName");
                                string strBrokerID = edata.GetItemData("BrokerID");
                                string strBrokerName = edata.GetItemData("BrokerName");
                                string strAccount = edata.GetItemData("Account");
                                string strAccountName = edata.GetItemData("AccountName");
                                string strSymbol = edata.GetItemData("Symbol");
                                string strVolume = edata.GetItemData("Volume");
                                string strOffsetFlag = edata.GetItemData("OffsetFlag");
                                string strHedgeFlag = edata.GetItemData("HedgeFlag");
                                string strActionType = edata.GetItemData("ActionType");
                                string strPosiDirection = edata.GetItemData("PosiDirection");
                                string strReservePositionFlag = edata.GetItemData("ReservePositionFlag");
                                string strCloseFlag = edata.GetItemData("CloseFlag");
                                string strRequestID = edata.GetItemData("RequestID");
                                string strExchangeID = edata.GetItemData("ExchangeID");
                                string strExchangeInstID = edata.GetItemData("ExchangeInstID");
                                string strTradingDay = edata.GetItemData("TradingDay");
                                string strSettlementID = edata.GetItemData("SettlementID");
                                string strInsertDate = edata.GetItemData("InsertDate");
                                string strInsertTime = edata.GetItemData("InsertTime");
                                string strCancelTime = edata.GetItemData("CancelTime");
                                string strExecResult = edata.GetItemData("ExecResult");
                                string strStatusMsg = edata.GetItemData("StatusMsg");
                                string strExecOrderSysID = edata.GetItemData("ExecOrderSysID");
                                string strExecStatus = edata.GetItemData("ExecStatus");
                                string strUpdateTime = edata.GetItemData("UpdateTime");
                                string priadj = TCoreAPI.Util.GetInstrumentInfo(strSymbol).SetPRIADJ;

                                System.Diagnostics.Trace.WriteLine("行權=================================");
                                System.Diagnostics.Trace.WriteLine("insert_date = " + strInsertDate);
                                System.Diagnostics.Trace.WriteLine("insert_time = " + strInsertTime);
                                System.Diagnostics.Trace.WriteLine("cancel_time = " + strCancelTime);
                                System.Diagnostics.Trace.WriteLine("update_time = " + strUpdateTime);

                                #region today 小策略行權問題

                                string date_temp = "";
                                string time_temp = "";
                                // Times without a colon and up to 6 characters long are read as
                                // HHMMSS; for example "93005" becomes "09:30:05". Any other value
                                // passes through unchanged.
                                if (strInsertTime != "" && strInsertTime.Length <= 6 && strInsertTime.IndexOf(':') < 0)
                                {
                                    int dt;
                                    if (Int32.TryParse(strInsertTime, out dt))
                                        time_temp = string.Format("{0:00}:{1:00}:{2:00}", dt / 10000 % 100, dt / 100 % 100, dt % 100);
                                }
                                else
                                    time_temp = strInsertTime;

                                // An insert date of 8 or more digits becomes "yyyy/MM/dd". An
                                // empty date becomes "-". Anything else is kept as it is.
                                if (strInsertDate.Length >= 8)
                                {
                                    date_temp = strInsertDate.Substring(0, 4) + "/" + strInsertDate.Substring(4, 2) + "/" + strInsertDate.Substring(6, 2);
                                }
                                else
                                {
                                    if (strInsertDate == "")
                                        date_temp = "-";
                                    else
                                        date_temp = strInsertDate;
                                }

                                if (date_temp != "" && date_temp != "-")
                                {
                                    try
                                    {
                                        // Only a 10-character date converts date and time together
                                        // from UTC to local time, which can roll the date. If
                                        // parsing fails, the date is kept and only the time is
                                        // blanked.
                                        if (date_temp.Length == 10)
                                        {
                                            DateTime convertime = DateTime.SpecifyKind(DateTime.Parse(date_temp + " " + time_temp), DateTimeKind.Utc).ToLocalTime();
                                            date_temp = convertime.ToString("yyyy/MM/dd");
                                            time_temp = convertime.ToString("HH:mm:ss");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        time_temp = "";
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        date_temp = "-";
                                        // With no usable date, only the time is converted, taking
                                        // today as the date.
                                        time_temp = DateTime.SpecifyKind(DateTime.Parse(time_temp), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                    }
                                    catch (Exception)
                                    {
                                        time_temp = "";
                                    }
                                }

                                if (strUpdateTime != "" && strUpdateTime.Length <= 6 && strUpdateTime.IndexOf(':') < 0)
                                {
                                    int dt;
                                    if (Int32.TryParse(strUpdateTime, out dt))
                                        strUpdateTime = string.Format("{0:00}:{1:00}:{2:00}", dt / 10000 % 100, dt / 100 % 100, dt % 100);
                                }

                                string strTransactTime = "";
                                // Update and cancel times use the same HHMMSS rule and are
                                // converted from UTC to local time. A value that fails to parse
                                // becomes "".
                                if (strUpdateTime != "")
                                {
                                    try
                                    {
                                        strTransactTime = DateTime.SpecifyKind(DateTime.Parse(strUpdateTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                    }
                                    catch (Exception)
                                    {
                                        strTransactTime = "";
                                    }
                                }

                                if (strCancelTime != "" && strCancelTime.Length <= 6 && strCancelTime.IndexOf(':') < 0)
                                {
                                    int dt;
                                    if (Int32.TryParse(strCancelTime, out dt))
                                        strCancelTime = string.Format("{0:00}:{1:00}:{2:00}", dt / 10000 % 100, dt / 100 % 100, dt % 100);
                                }
                                string strCancelTime_convert = "";
                                if (strCancelTime != "")
                                {
                                    try
                                    {
                                        strCancelTime_convert = DateTime.SpecifyKind(DateTime.Parse(strCancelTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                    }
                                    catch (Exception)
                                    {
                                        strCancelTime_convert = "";
                                    }
                                }
                                #endregion

                                func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + String.Format("exercise Account={0},Symbol={1},Volume={2},ExecResult={3},RequestID={4},ExecOrderSysID={5},InsertTime={6}", strAccount, strSymbol, strVolume, strExecResult, strRequestID, strExecOrderSysID, time_temp));
                                // Records with no symbol are dropped after logging.
                                if (strSymbol == "")
                                    continue;

                                ExerciseData eData = new ExerciseData(strLoginID,
                                                                        strUserName,
                                                                        strBrokerID,
                                                                        strBrokerName,
                                                                        strAccount,
                                                                        strAccountName,
                                                                        strSymbol,
                                                                        strVolume,
                                                                        strOffsetFlag,
                                                                        strHedgeFlag,
                                                                        strActionType,
                                                                        strPosiDirection,
                                                                        strReservePositionFlag,
                                                                        strCloseFlag,
                                                                        strRequestID,
                                                                        strExchangeID,
                                                                        strExchangeInstID,
                                                                        strTradingDay,
                                                                        strSettlementID,
                                                                        date_temp,
                                                                        time_temp,
                                                                        strCancelTime_convert,
                                                                        strExecResult,
                                                                        strStatusMsg,
                                                                        strExecOrderSysID,
                                                                        strExecStatus,
                                                                        strTransactTime,
                                                                        priadj
                                                                    );

                                list_edata.Add(eData);
                            }
                            catch (Exception ex)
                            {
                                func.SystemLogger(LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    // The whole exercise list is replaced on each push, then
                                    // rebound. The view is sorted by Index2, descending.
                                    Common.exerciseDatas.Clear();
                                    Common.exerciseDatas = new ObservableCollection<ExerciseData>(list_edata);
#if EXERCISE_STATUS_VIEW // the exercise status view these lines rebind is in no part
                                    ((Quote)_UserControl).SourceExerciseDatas.Source = Common.exerciseDatas;
                                    ((Quote)_UserControl).ExerciseDatasCollection.SortDescriptions.Clear();
                                    ((Quote)_UserControl).ExerciseDatasCollection.SortDescriptions.Add(new SortDescription("Index2", ListSortDirection.Descending));
#endif
                                }));
                        break;

                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_CLOSED:
                        func.SystemLogger(LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") .............ACCOUNT_DATA_TYPE_FUTURE_CLOSED itemCount=" + itemCount + " AccMash=" + AccMask);

                        if (AccMask == "") return;

                        // -100 is a loading signal. It is shown only when no closed data exists
                        // and a query for this account is pending.
                        if (itemCount == -100)
                        {
                            if (Common.closedPositionDatas.Count == 0 && list_doingQueryClosedPosition.Contains(AccMask))
                                func.SendMessage(this, MessageType.Receive, null, "OrderManager_ShowLoadingClosedPosition");

                            return;
                        }

                        // The view is torn down first, then this account's closed rows are removed
                        // so the rebuilt set replaces them rather than adding duplicates.
                        func.SendMessage(this, MessageType.Receive, null, DispatcherPriority.Normal, "OrderManager_ClosedPositionData_DeleteView");
                        foreach (ClosedPositionData cpd in Common.closedPositionDatas.ToList())
                        {
                            if (cpd.BrokerID + "-" + cpd.Account == AccMask)
                            {
                                Common.closedPositionDatas.Remove(cpd);
                            }
                        }

                        for (int i = 0; i < itemCount; i++)
                        {
                            try
                            {
                                if (AccMask == "")
                                    continue;

                                ADIFutureClosedPosition closed = new ADIFutureClosedPosition();
                                int result = TradeAPI.GetAccountData(dataType, i, AccMask, closed);

                                string account = closed.Account;
                                string accountName = closed.AccountName;
                                string brokerID = closed.BrokerID;
                                string brokerName = closed.BrokerName;
                                string closePrice = closed.ClosePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(closed.Symbol, closed.ClosePrice);
                                string closeProfitByDate = closed.CloseProfitByDate == long.MinValue ? "" : ((decimal)closed.CloseProfitByDate / 10000000000).ToString("N");
                                string closeProfitByTrade = closed.CloseProfitByTrade == long.MinValue ? "" : ((decimal)closed.CloseProfitByTrade / 10000000000).ToString("N");
                                string fee = closed.Fee == long.MinValue ? "" : ((decimal)closed.Fee / 10000000000).ToString("N");
                                string openPrice = closed.OpenPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(closed.Symbol, closed.OpenPrice);
                                string orderID = closed.OrderID;
                                string orgOrderID = closed.OrgOrderID;
                                int side = closed.Side;
                                string symbol = closed.Symbol;
                                string tax = closed.Tax == long.MinValue ? "" : ((decimal)closed.Tax / 10000000000).ToString("N");
                                // TradingDay and OpenDate are yyyymmdd integers. For example
                                // 20240105 becomes "2024/01/05". An OpenDate of 0 or less becomes
                                // "".
                                string transactDate = closed.TradingDay.ToString();
                                string priadj = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                                string exchange = closed.Exchange;
                                string closeQuantity_N = closed.CloseQuantity.ToString("N");
                                int closeQuantity = closed.CloseQuantity;
                                string openDate = closed.OpenDate.ToString();
                                if (closed.OpenDate > 0)
                                {
                                    try
                                    {
                                        if (openDate.Length >= 8)
                                            openDate = openDate.Substring(0, 4) + "/" + openDate.Substring(4, 2) + "/" + openDate.Substring(6, 2);
                                    }
                                    catch (Exception)
                                    {
                                        openDate = "";
                                    }
                                }
                                else
                                {
                                    openDate = "";
                                }

                                if (transactDate.Length >= 8)
                                    transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);

                                string strTransactTime = ""; //TransactTime
                                string strTransactDate = closed.TransactDate.ToString();
                                try
                                {
                                    if (strTransactDate.Length >= 8)
                                        strTransactDate = strTransactDate.Substring(0, 4) + "/" + strTransactDate.Substring(4, 2) + "/" + strTransactDate.Substring(6, 2);
                                    strTransactTime = string.Format("{0:00}:{1:00}:{2:00}", closed.TransactTime / 10000 % 100, closed.TransactTime / 100 % 100, closed.TransactTime % 100);
                                }
                                catch (Exception)
                                {
                                    strTransactTime = "";
                                }                                

                                // Both rows share the local time of this fetch as their Index. The
                                // suffix "0" or "1" keeps the open row before the close row when
                                // sorted.
                                string fillTime = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");

                                ClosedPositionData cpData = new ClosedPositionData();
                                cpData.Account = account;
                                cpData.AccountName = accountName;
                                cpData.BrokerID = brokerID;
                                cpData.BrokerName = brokerName;
                                cpData.ClosePrice = closePrice;
                                cpData.CloseProfitByDate = closeProfitByDate;
                                cpData.CloseProfitByTrade = closeProfitByTrade;
                                cpData.CloseVolume = closeQuantity;
                                cpData.Fee = fee;
                                // The close row leaves OpenPrice blank. The open price goes on the
                                // paired row instead.
                                cpData.OpenPrice = "";
                                cpData.OrderID = orderID;
                                cpData.OrgOrderID = orgOrderID;
                                cpData.Side = side;
                                cpData.Symbol = symbol;
                                cpData.Tax = tax;
                                cpData.TransactDate = transactDate;
                                cpData.Index = fillTime + " " + "1";
                                cpData.SetPRIADJ = priadj;
                                cpData.Exchange = exchange;
                                if (side == (int)OrderManager.SIDE.SIDE_LONG)
                                {
                                    cpData.LongAvgPrice = closePrice;
                                }
                                else if (side == (int)OrderManager.SIDE.SIDE_SHORT)
                                {
                                    cpData.ShortAvgPrice = closePrice;
                                }

                                int closeProfitByDate_value = 0;
                                // The color comes from the raw signed value, so the long.MinValue
                                // sentinel shows as down even though its text is "".
                                if (closed.CloseProfitByDate == 0)
                                    closeProfitByDate_value = (int)OrderManager.ColorMode.COLOR_MODE_NORMAL;
                                else if (closed.CloseProfitByDate > 0)
                                    closeProfitByDate_value = (int)OrderManager.ColorMode.COLOR_MODE_UP;
                                else if (closed.CloseProfitByDate < 0)
                                    closeProfitByDate_value = (int)OrderManager.ColorMode.COLOR_MODE_DOWN;
                                cpData.ColorCloseProfitByDate = closeProfitByDate_value;

                                int closeProfitByTrade_value = 0;
                                if (closed.CloseProfitByTrade == 0)
                                    closeProfitByTrade_value = (int)OrderManager.ColorMode.COLOR_MODE_NORMAL;
                                else if (closed.CloseProfitByTrade > 0)
                                    closeProfitByTrade_value = (int)OrderManager.ColorMode.COLOR_MODE_UP;
                                else if (closed.CloseProfitByTrade < 0)
                                    closeProfitByTrade_value = (int)OrderManager.ColorMode.COLOR_MODE_DOWN;
                                cpData.ColorCloseProfitByTrade = closeProfitByTrade_value;

                                ClosedPositionData cpData_pair = new ClosedPositionData();
                                cpData_pair.Account = account;
                                cpData_pair.AccountName = accountName;
                                cpData_pair.BrokerID = brokerID;
                                cpData_pair.BrokerName = brokerName;
                                cpData_pair.ClosePrice = "";
                                cpData_pair.CloseProfitByDate = "";
                                cpData_pair.CloseProfitByTrade = "";
                                cpData_pair.CloseVolume = closeQuantity;
                                cpData_pair.Fee = "";
                                cpData_pair.OpenPrice = openPrice;
                                cpData_pair.OrderID = orderID;
                                cpData_pair.OrgOrderID = orgOrderID;
                                // The paired open row takes the opposite side: side 1 gives 2, and
                                // any other value gives 1.
                                cpData_pair.Side = side == 1 ? 2 : 1;
                                cpData_pair.Symbol = symbol;
                                cpData_pair.Tax = "";
                                cpData_pair.TransactDate = openDate;
                                cpData_pair.Index = fillTime + " " + "0";
                                cpData_pair.SetPRIADJ = priadj;
                                cpData_pair.Exchange = exchange;
                                if (cpData_pair.Side == (int)OrderManager.SIDE.SIDE_LONG)
                                {
                                    cpData_pair.LongAvgPrice = openPrice;
                                }
                                else if (cpData_pair.Side == (int)OrderManager.SIDE.SIDE_SHORT)
                                {
                                    cpData_pair.ShortAvgPrice = openPrice;
                                }

                                // Each closed record adds two rows, open first and then close. The
                                // row count is therefore twice itemCount.
                                Common.closedPositionDatas.Add(cpData_pair);

                                Common.closedPositionDatas.Add(cpData);
                            }
                            catch (Exception ex)
                            {
                                func.SystemLogger(LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        //  累加倉量的方式改為以查詢平倉紀錄為主
                        CreateClosedPositionSummary(AccMask);//雙層for

                        func.SendMessage(this, MessageType.Receive, null, "OrderManager_RefreshClosedPositionData");
                        func.SendMessage(this, MessageType.Receive, null, DispatcherPriority.ContextIdle, "OrderManager_ClosedPositionData_CreateView");

                        // Non-negative counts mean the query finished. -200 means it failed and
                        // -300 means it is not supported. Each clears the pending query once and
                        // sends the matching message.
                        if (itemCount >= 0)
                        {
                            if (list_doingQueryClosedPosition.Contains(AccMask))
                            {
                                list_doingQueryClosedPosition.Remove(AccMask);
                                func.SendMessage(this, MessageType.Receive, null, "OrderManager_ClosedPositionReloadOK");
                            }
                        }
                        else if (itemCount == -200)
                        {
                            if (list_doingQueryClosedPosition.Contains(AccMask))
                            {
                                list_doingQueryClosedPosition.Remove(AccMask);
                                func.SendMessage(this, MessageType.Receive, 12, "OrderManager_ShowQueryClosedPositionFailMsgWindow");
                            }
                        }
                        else if (itemCount == -300)
                        {
                            if (list_doingQueryClosedPosition.Contains(AccMask))
                            {
                                list_doingQueryClosedPosition.Remove(AccMask);
                                func.SendMessage(this, MessageType.Receive, 13 + "," + AccMask, "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow");
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                func.SystemLogger(LogStatus.Error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
