/*
 * Handles framework messages for the account toggle-button panel, choosing work by the message's
 * Group string. Depending on the group, it fills in missing product names, clears and rebuilds the
 * report dictionaries on a worker thread, reloads position, margin or closed-position data, writes
 * per-account P/L, MVO and MVS values into margin rows, or switches which accounts are shown.
 * Shared state sits in the static collections of Common and in this class's static fields, above
 * all groupID, which stands in whenever a message carries no group id. ChangeAccount does its work
 * in a fixed order: it sets the buttons' checked state, resets or creates the group's show-account
 * list, refills that list from the account string, and then broadcasts refresh messages.
 * InitDefault empties the same shared collections and both button panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using I4Framework;
using static I4Framework.Define;
using TCTradeWrapperAPILib;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using CommonControl;
using Newtonsoft.Json;
using NewOrderBox;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 之互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        #region Static Toggle Buttons
        /// <summary>
        /// Static handle to one instance, so it can be reached without passing a reference. It
        /// starts as null, so any reader must check it first.
        /// </summary>
        public static ToggleButtons self = null;
        /// <summary>
        /// Routes each message by Group.ToString(), and MsgData is read according to the group. For
        /// the P/L, P/L-future, MVO and MVS groups it must be a List&lt;string&gt; of [groupID,
        /// decimal text, "BrokerID-Account" key]. For the account-change groups it is a string.
        /// Groups not listed are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // A null Group throws at ToString() in the switch. That exception is caught and logged
            // here, so no case runs.
            try
            {
                switch (Group.ToString())
                {
                    case "TCoreAPI_OnSymbolLookupUpdate":
                        // Only names that are exactly "" get filled. A null ProductName does not
                        // compare equal to "", so it is left as it is.
                        foreach (ReportData _data in Common.list_all_report)
                        {
                            if (_data.ProductName == "")
                            {
                                _data.ProductName = TCoreAPI.Util.GetSymbolName(_data.Symbol);
                            }
                        }
                        // ToList() iterates over a copy, so the loop does not enumerate the live
                        // collection while its items are being updated.
                        foreach (ReportData _data in Common.groupReportDatas.ToList())
                        {
                            if (_data.ProductName == "")
                            {
                                _data.ProductName = TCoreAPI.Util.GetSymbolName(_data.Symbol);
                            }
                        }
                        break;
                    case "OrderManager_ListType":
                        // The rebuild runs on a new thread, so the message sender is not blocked
                        // while every report is replayed.
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                // The clear is queued on this control's Dispatcher, so it runs on
                                // the dispatcher thread rather than on the worker thread.
                                DispatcherOperation task = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                           (ThreadStart)delegate()
                                           {
                                               try
                                               {
                                                   Common.dict_reportData.Clear();
                                               }
                                               catch (Exception ex)
                                               {
                                                   Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                               }
                                           });
                                // The worker blocks until the clear has run. Without the wait, the
                                // replay below could start first, and the late clear would then
                                // wipe the reports it had just sent.
                                task.Wait();
                                // Replays every stored execution report with true and ContextIdle
                                // priority, rebuilding dict_reportData from reportMap.
                                foreach (TCTradeWrapperAPILib.RPTExecutionReport rpt in Common.reportMap.Values)
                                {
                                    SendMessageToUC2(rpt, true, System.Windows.Threading.DispatcherPriority.ContextIdle);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                        // The worker thread is set to MTA before it starts. It does no UI work
                        // itself, because UI changes go through the Dispatcher.
                        thread.SetApartmentState(ApartmentState.MTA);
                        thread.Start();
                        break;
                    // The three reload groups only delegate to their loaders and ignore MsgData.
                    case "ReloadPositionData":
                        GetPositionData();
                        break;
                    case "ReloadMarginData":
                        GetMarginData();
                        break;
                    case "ReloadClosedPositionData":
                        GetClosedPositionData();
                        break;
                    // Works like OrderManager_ListType, but it also clears the group report
                    // collections and then replays the group reports as well.
                    case "OrderComponentReady":
                        Thread thread2 = new Thread(() =>
                        {
                            try
                            {
                                DispatcherOperation task = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                           (ThreadStart)delegate()
                                           {
                                               try
                                               {
                                                   Common.dict_reportData.Clear();
                                                   Common.groupReportDatas.Clear();
                                                   Common.dict_groupReportData.Clear();
                                               }
                                               catch (Exception ex)
                                               {
                                                   Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                               }
                                           });
                                // The wait again makes sure all three collections are empty before
                                // either replay loop begins.
                                task.Wait();
                                foreach (TCTradeWrapperAPILib.RPTExecutionReport rpt in Common.reportMap.Values)
                                {
                                    SendMessageToUC2(rpt, true, System.Windows.Threading.DispatcherPriority.ContextIdle);
                                }
                                foreach (TCTradeWrapperAPILib.RPTExecutionReport rpt in Common.groupReportMap.Values)
                                {
                                    // Group reports are passed with an extra trailing argument of
                                    // 1, which the single-account replay above does not pass.
                                    SendMessageToUC2(rpt, true, System.Windows.Threading.DispatcherPriority.ContextIdle, 1);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                        thread2.SetApartmentState(ApartmentState.MTA);
                        thread2.Start();
                        break;
                    case "OrderManager_ChangeAccountPositionPL":
                        try
                        {
                            // A MsgData that is not a List<string>, or that has fewer than three
                            // items, throws here. The inner catch logs it, and the switch then
                            // breaks normally.
                            List<string> value = (List<string>)MsgData;
                            string groupID = value[0];
                            string decimalValue = value[1];
                            string _key = value[2];
                            decimal _data;
                            _data = 0m;
                            // If parsing fails, TryParse sets _data to 0, so text that cannot be
                            // parsed is stored as a P/L of zero. Parsing uses the current culture.
                            Decimal.TryParse(decimalValue, out _data);
                            // The indexer adds the group's entry or overwrites it, so repeated
                            // messages for one group keep only the latest value.
                            Common.m_dict_AccPL[groupID] = _data;
                            // Counts the margin rows whose "BrokerID-Account" equals the key. One
                            // account can have several rows, one per currency.
                            int count = 0;
                            foreach (MarginData Data in Common.marginData)
                            {
                                if (Data.BrokerID + "-" + Data.Account == _key) count++;
                            }
                            // With more than one row, only the rows whose CurrencyToClient matches
                            // Common.BaseCurrencyString are updated. For example, key "B1-A1" with
                            // one base-currency row and one other-currency row gives count 2, so
                            // only the base-currency row gets the value. With zero matches nothing
                            // is updated and no message is sent.
                            if (count > 1)
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key && Data.CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        // Format "N" adds group separators and the culture's
                                        // default decimal places. In en-US, 1234.5 becomes
                                        // "1,234.50".
                                        Data.OpenTradeEquity = _data.ToString("N");
                                        // One update message goes out for each row changed, so
                                        // several base-currency rows for one key send several
                                        // messages.
                                        Func.SendMessage(this, MessageType.Distribute, groupID, "OrderManager_AccountMarginUpdate");
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key)
                                    {
                                        // With a single row or none, only the first match is
                                        // updated and the loop stops, whatever the row's currency.
                                        Data.OpenTradeEquity = _data.ToString("N");
                                        Func.SendMessage(this, MessageType.Distribute, groupID, "OrderManager_AccountMarginUpdate");
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Same steps as the P/L case, but the value goes into m_dict_AccPLFuture and
                    // OpenTradeEquityFuture, with the same rules for picking rows and sending
                    // messages.
                    case "OrderManager_ChangeAccountPositionPLFuture":
                        try
                        {
                            List<string> value = (List<string>)MsgData;
                            string groupID = value[0];
                            string decimalValue = value[1];
                            string _key = value[2];
                            decimal _data;
                            _data = 0m;
                            Decimal.TryParse(decimalValue, out _data);
                            Common.m_dict_AccPLFuture[groupID] = _data;
                            int count = 0;
                            foreach (MarginData Data in Common.marginData)
                            {
                                if (Data.BrokerID + "-" + Data.Account == _key) count++;
                            }
                            if (count > 1)
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key && Data.CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        Data.OpenTradeEquityFuture = _data.ToString("N");
                                        Func.SendMessage(this, MessageType.Distribute, groupID, "OrderManager_AccountMarginUpdate");
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key)
                                    {
                                        Data.OpenTradeEquityFuture = _data.ToString("N");
                                        Func.SendMessage(this, MessageType.Distribute, groupID, "OrderManager_AccountMarginUpdate");
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // MsgData is either "groupId,accounts" or just "accounts". Split(',') keeps
                    // only the first two pieces. For example, "G1,B1-A1,B2-A2" gives group "G1"
                    // and accounts "B1-A1", and "B2-A2" is not passed on. Text without a comma
                    // leaves incoming_GroupID as "", so ChangeAccount falls back to the static
                    // groupID.
                    case "OrderManager_ChangeAccountByGroupID":
                        {
                            Func.SystemLogger(LogStatus.Trace, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[OnFrameworkMessageEx] Group=OrderManager_ChangeAccountByGroupID MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                            string btn = "";

                            string incoming_GroupID = "";
                            if (MsgData != null)
                            {
                                if (MsgData.ToString().IndexOf(",") >= 0)
                                {
                                    string[] value = MsgData.ToString().Split(',');
                                    incoming_GroupID = value[0];
                                    btn = value[1];
                                }
                                else
                                {
                                    btn = MsgData.ToString();
                                }
                            }
                            // Every position filter is cleared before the switch, so rows hidden
                            // under the previous account selection become visible again.
                            foreach (PositionData _positionData in Common.positionDatas)
                            {
                                _positionData.IsFilter = false;
                            }
                            Common.list_filter_position_symbol.Clear();

                            ChangeAccount(btn, incoming_GroupID);
                        }
                        break;
                    // The whole MsgData string is the account list and the group id is always "",
                    // so the static groupID is the target. A null MsgData does nothing.
                    case "OrderManager_ChangeAccount":
                        Func.SystemLogger(LogStatus.Trace, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[OnFrameworkMessageEx] Group=OrderManager_ChangeAccount MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                        string btn1 = "";
                        string incoming_GroupID1 = "";
                        if (MsgData != null)
                        {
                            btn1 = MsgData.ToString();
                            ChangeAccount(btn1, incoming_GroupID1);
                        }
                        break;
                    // Same parsing and row selection as the P/L case, but MVO is stored in
                    // m_dict_AccMVO and the rows. No OrderManager_AccountMarginUpdate message is
                    // sent.
                    case "OrderManager_ChangeAccountMVO":
                        try
                        {
                            List<string> value = (List<string>)MsgData;
                            string groupID = value[0];
                            string decimalValue = value[1];
                            string _key = value[2];
                            decimal _data;
                            _data = 0m;
                            Decimal.TryParse(decimalValue, out _data);
                            Common.m_dict_AccMVO[groupID] = _data;
                            int count = 0;
                            foreach (MarginData Data in Common.marginData)
                            {
                                if (Data.BrokerID + "-" + Data.Account == _key) count++;
                            }
                            if (count > 1)
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key && Data.CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        Data.MVO = _data.ToString("N");
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key)
                                    {
                                        Data.MVO = _data.ToString("N");
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Same as the MVO case, applied to m_dict_AccMVS and the MVS column. This case
                    // also sends no update message.
                    case "OrderManager_ChangeAccountMVS":
                        try
                        {
                            List<string> value = (List<string>)MsgData;
                            string groupID = value[0];
                            string decimalValue = value[1];
                            string _key = value[2];
                            decimal _data;
                            _data = 0m;
                            Decimal.TryParse(decimalValue, out _data);
                            Common.m_dict_AccMVS[groupID] = _data;
                            int count = 0;
                            foreach (MarginData Data in Common.marginData)
                            {
                                if (Data.BrokerID + "-" + Data.Account == _key) count++;
                            }
                            if (count > 1)
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key && Data.CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        Data.MVS = _data.ToString("N");
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData Data in Common.marginData)
                                {
                                    if (Data.BrokerID + "-" + Data.Account == _key)
                                    {
                                        Data.MVS = _data.ToString("N");
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the chosen accounts on both button panels, replaces the target group's
        /// show-account list with the expanded accounts, and broadcasts refresh messages.
        /// broker_acc is a comma-separated list in which each entry is either an account-group key
        /// or a "broker-account" string. group_id "" means the static groupID.
        /// </summary>
        private void ChangeAccount(string broker_acc, string group_id)
        {
            try
            {
                // A button is checked when its Tag text occurs anywhere inside broker_acc, tested
                // with string.Contains rather than per comma-separated entry. A null Tag throws,
                // and the catch below logs it.
                foreach (ToggleButton btn in wrapPanel.Children)
                {
                    btn.IsChecked = broker_acc.Contains(btn.Tag.ToString());
                }

                foreach (ToggleButton btn in wrapPanel_Group.Children)
                {
                    btn.IsChecked = broker_acc.Contains(btn.Tag.ToString());
                }

                // A non-empty group_id picks the group's own list. Otherwise the static groupID
                // key is used, and its default "" is itself a valid key.
                if (group_id != "")
                {
                    // check group id data exist
                    if (Common.dict_groupID_showAcc.ContainsKey(group_id))
                    {
                        // An existing list is cleared rather than replaced, so the new selection
                        // below fully replaces the old accounts, and anything holding this same
                        // list sees the change.
                        Common.dict_groupID_showAcc[group_id].Clear();
                        Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        // group id doesn't exist, take over the default list ("") if there is one
                        if (Common.dict_groupID_showAcc.ContainsKey(""))
                        {
                            // The same list instance moves from the "" key to group_id, and "" is
                            // then removed, so the default list is adopted instead of copied. The
                            // list keeps its old items until the refill below adds to it.
                            Common.dict_groupID_showAcc[group_id] = Common.dict_groupID_showAcc[""];
                            Common.dict_groupID_showAcc.Remove("");
                        }
                        else
                        {
                            // add new list for group id
                            List<string> list = new List<string>();
                            Common.dict_groupID_showAcc[group_id] = list;
                        }
                        Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }
                else
                {
                    // check group id data exist
                    if (Common.dict_groupID_showAcc.ContainsKey(groupID))
                    {
                        Common.dict_groupID_showAcc[groupID].Clear();
                        Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        // add new list for group id
                        List<string> list = new List<string>();
                        Common.dict_groupID_showAcc[groupID] = list;
                        Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }

                // An empty broker_acc leaves the target list empty after the reset above, so no
                // accounts are shown for the group.
                if (broker_acc != "")
                {
                    // get toggle after change all button
                    List<string> toggle_btns = new List<string>();

                    // An entry that is a key of accountGroupDetail expands into its
                    // "broker:account" members, and any other entry is used as it is. For example,
                    // a key mapping to ["B1:A1","B2:A2"] yields "B1-A1" and "B2-A2". Members
                    // without a ':' are skipped.
                    string[] accs = broker_acc.Split(',');
                    for (int i = 0; i < accs.Length; i++)
                    {
                        string broker_account = accs[i];
                        if (Common.accountGroupDetail.ContainsKey(broker_account))
                        {
                            List<string> list_broker_and_acc = Common.accountGroupDetail[broker_account];
                            foreach (string _broker_and_acc in list_broker_and_acc)
                            {
                                string[] split = _broker_and_acc.Split(':');
                                if (split.Length > 1)
                                {
                                    string broker_id = split[0];
                                    string acc = split[1];
                                    toggle_btns.Add(broker_id + "-" + acc);
                                }
                            }
                        }
                        else
                        {
                            toggle_btns.Add(broker_account);
                        }
                    }
                    // add account into dict_groupID_showAcc list
                    foreach (string _account in toggle_btns)
                    {
                        if (group_id != "")
                        {
                            // The indexer cannot miss here, because the reset above always leaves
                            // a list under group_id, or under groupID in the else branch.
                            if (!Common.dict_groupID_showAcc[group_id].Contains(_account))
                            {
                                Common.dict_groupID_showAcc[group_id].Add(_account);
                                Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        else
                        {
                            if (!Common.dict_groupID_showAcc[groupID].Contains(_account))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(_account);
                                Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                    }
                }

                // The final list is logged, then only the target group is told to refresh.
                // UpdatePosition is then broadcast to everyone.
                if (group_id != "")
                {
                    Func.SystemLogger(LogStatus.Trace, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[OnFrameworkMessageEx] dict_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[group_id].ToArray()));
                    Func.SendMessage(this, MessageType.Distribute, group_id, "OrderManager_RefreshData");
                }
                else
                {
                    Func.SystemLogger(LogStatus.Trace, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[OnFrameworkMessageEx] dict_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[groupID].ToArray()));
                    Func.SendMessage(this, MessageType.Distribute, groupID, "OrderManager_RefreshData");
                }
                Func.SendMessage(this, MessageType.Distribute, null, "OrderManager_UpdatePosition");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared trade API handle. It starts as null, so it must be assigned before any use.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        #endregion

        #region Initialize Order Manager
        /// <summary>
        /// Static map from a string key to a list of strings, shared by all instances and starting
        /// empty.
        /// </summary>
        public static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// Empties every shared report, margin and account collection and both button panels, and
        /// hides the select-all checkbox. It touches WPF children, so it must run on this control's
        /// UI thread. A call from another thread throws, and the catch logs the exception.
        /// </summary>
        private void InitDefault()
        {
            try
            {
                Common.marginData.Clear();
                Common.dict_marginData.Clear();
                wrapPanel.Children.Clear();
                wrapPanel_Group.Children.Clear();
                checkBox_all.Visibility = Visibility.Collapsed;
                Common.groupReportDatas.Clear();
                Common.dict_reportData.Clear();
                Common.dict_groupReportData.Clear();
                Common.accountMap.Clear();
                Common.reportMap.Clear();
                Common.groupReportMap.Clear();
                Common.marginMap.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region TradeAPI Event
        /// <summary>
        /// Static defaults shared by all instances.
        /// </summary>
        public static int productType = 0;
        /// <summary>
        /// Target group used by ChangeAccount whenever no group id is given. While it is still "",
        /// the show-account list lives under the "" key, which ChangeAccount can later move to a
        /// real group id.
        /// </summary>
        public static string groupID = "";
        /// <summary>
        /// Static map from broker-account string to a display string. It starts empty.
        /// </summary>
        public static Dictionary<string, string> dict_brokerAcc_showName = new Dictionary<string, string>();

        #endregion



        /// <summary>
        /// Fixed sets of integer execution-type codes, tested by membership. The sets overlap: 4
        /// and 6 appear in both the first and second arrays, and 13–16 in the first and fourth.
        /// </summary>
        public static int[] list_execType1 = { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
        public static int[] list_execType2 = { 3, 4, 5, 6, 7 };
        public static int[] list_execType3 = { 8, 9, 10, 12, 18 };
        public static int[] list_execType4 = { 13, 14, 15, 16, 20 };
        /// <summary>
        /// list_execType7 and list_execType8 together hold exactly the codes of list_execType3,
        /// split into two groups.
        /// </summary>
        public static int[] list_execType7 = { 8, 9 };
        public static int[] list_execType8 = { 10, 12, 18 };
        /// <summary>
        /// list_execType9 holds only 20, which is also a member of list_execType4.
        /// </summary>
        public static int[] list_execType9 = { 20 };
        /// <summary>
        /// Execution-type codes listed here mark entries for which cancellation is not offered,
        /// going by the array's name and membership tests.
        /// </summary>
        public static int[] list_canNotCancel = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

        /// <summary>
        /// Shared list of strings named for closed-position queries in progress. It starts empty.
        /// </summary>
        public static List<string> list_doingQueryClosedPosition = new List<string>();
    }
}
