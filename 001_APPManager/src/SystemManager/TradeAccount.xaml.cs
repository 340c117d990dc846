/*
 * Shows the user's trading accounts and keeps per-broker and per-group data that a trade-account
 * API pushes in. The constructor sets up the view from the app mode and global settings. It also
 * loads the cached trade-alert account list, rewriting each entry's first dash-separated part to
 * its broker group, and reads the last-broker mapping from a text file. The API callbacks fill
 * dictionaries keyed by broker, "broker-investor" or group name. The account callback then
 * refreshes auto-extend flags through UpdateAutoExtend, and the group callback gathers data on the
 * calling thread before queuing panel changes on the Dispatcher. SaveLastBroker writes back the
 * file that GetLastBroker reads, and the delete and done buttons switch the list items in and out
 * of an edit mode.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using TCoreAPI;
namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : UserControl
    {
        #region 變數宣告
        /// <summary>
        /// Holds the group count from the most recent TradeAccountAPI_OnGroupAccountUpdate call.
        /// </summary>
        public int m_count;

        /// <summary>
        /// Built by plain string concatenation, so AppGlobalRootPath must already end with a path
        /// separator for the file to land inside that folder.
        /// </summary>
        private string user_setting = Prop.AppGlobalRootPath + @"UserSetting.ini";
        /// <summary>
        /// These four settings are read once, when the instance is constructed, each defaulting to
        /// "0", so later changes to the stored values are not seen by this instance.
        /// </summary>
        private string ShowSetting_TradeAlertMaxQty = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertMaxQty", "0");
        private string ShowSetting_TradeAlertOpenLimit = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertOpenLimit", "0");
        private string ShowSetting_TradeAlertTradesAlert = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesAlert", "0");
        private string ShowSetting_TradeAlertTradesBlock = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesBlock", "0"); 
        #endregion

        #region 初始化
        public TradeAccount()
        {
            InitializeComponent();
            // Only the first instance constructed becomes self; later instances leave the existing
            // reference unchanged.
            if (self == null)
                self = this;

            // --- 新下單主機
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                // When NewAppManager is "1" or "2", or MainWindowPostfix is "4", the group box is
                // hidden and the grid loses its margin so the content fills the control.
                groupBox.Visibility = Visibility.Hidden;
                grid.Margin = new Thickness(0);
            }

            // 委託事件
            btn_openAccount.Click += btn_openAccount_Click;
            btn_delete.Click += btn_delete_Click;
            btn_done.Click += btn_done_Click;

            string strLoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
            // With ShowOpenAccount set to "1", the open-account button is shown, and the delete
            // button is shown only if the not-logged-in border is visible at construction time.
            // Any other value hides both buttons.
            if (Func.GetAppGlobalPermanentData("ShowOpenAccount", "0") == "1")
            {
                btn_openAccount.Visibility = Visibility.Visible;
                if (border_notlogin.Visibility == Visibility.Visible)
                    btn_delete.Visibility = Visibility.Visible;
            }
            else
            {
                btn_openAccount.Visibility = Visibility.Hidden;
                btn_delete.Visibility = Visibility.Hidden;
            }

            // 取得已設定的張數警呂名單
            try
            {
                // Clearing and refilling happen inside one lock, so any other code that locks the
                // same list sees either the old contents or the complete new contents.
                lock(list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();
                    // The cached value is a comma-separated list; empty entries and entries
                    // already present in the list are skipped.
                    string strCachedTargetAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
                    Func.SystemLogger(Define.LogStatus.Info, this, "TradeAlertAccount=" + strCachedTargetAccount);
                    foreach (string item in strCachedTargetAccount.Split(','))
                    {
                        if (item != "" && !list_tradeAlertAccount.Contains(item))
                        {
                            // 將 brokerID 改為 broker
                            string[] info = item.Split('-');
                            string broker = info[0];
                            // If the API object does not exist yet, the first part is kept
                            // unchanged. Example: "B01-A123", where GetBrokerGroup("B01") returns
                            // "G1", is stored as "G1-A123".
                            if (MainContent.TradeAccountAPI != null)
                            {
                                broker = MainContent.TradeAccountAPI.GetBrokerGroup(info[0]);
                            }
                            string account = broker;
                            // Re-joins every remaining part with '-', so an account id that itself
                            // contains dashes keeps them all.
                            for (int i = 1; i < info.Length; i++)
                            {
                                account += "-" + info[i];
                            }
                            list_tradeAlertAccount.Add(account);
                        }
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                // An exception stops processing of the remaining entries; entries already added
                // stay in the list, and the error is logged.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // 取得上次登入的 cid
            GetLastBroker();

            // The account filter grid is shown only when NewAppManager is "2".
            if (MainContent.NewAppManager == "2")
                grid_filter_account.Visibility = System.Windows.Visibility.Visible;
            else
                grid_filter_account.Visibility = System.Windows.Visibility.Hidden;
        } 
        #endregion
        
        #region 委託事件
        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            // Leaves delete mode. It is also called from UserControl_Loaded with null arguments to
            // put the list into its normal state.
            try
            {
                // 如果不是刪除模式, 則略過
                if (btn_done.Visibility != Visibility.Visible)
                    return;

                // The early return above makes this run only while the done button is visible,
                // that is, only while delete mode is active.
                btn_openAccount.Visibility = Visibility.Visible;
                btn_delete.Visibility = Visibility.Visible;
                btn_done.Visibility = Visibility.Hidden;
                // Restores the items held in dict_account, whereas btn_delete_Click changes the
                // children of the two stack panels. Items must be in dict_account to get their
                // normal look back.
                foreach (AccountListItem item in dict_account.Values)
                {
                    item.grid.Cursor = System.Windows.Input.Cursors.Hand;
                    item.border_highlight.Visibility = Visibility.Visible;
                    item.image_delete.Visibility = Visibility.Hidden;
                    item.image_arrow.Visibility = Visibility.Visible;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Enters delete mode by hiding the open and delete buttons and showing the done
                // button.
                btn_openAccount.Visibility = Visibility.Hidden;
                btn_delete.Visibility = Visibility.Hidden;
                btn_done.Visibility = Visibility.Visible;
                // Items in stackPanel1 lose their highlight and arrow but never get a delete icon.
                // The foreach casts every child to AccountListItem, so a child of another type
                // throws, and the catch below logs it.
                foreach (AccountListItem item in this.stackPanel1.Children)
                {
                    item.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Hidden;
                    item.image_arrow.Visibility = Visibility.Hidden;
                }
                foreach (AccountListItem item in this.stackPanel2.Children)
                {
                    item.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Hidden;
                    // Only stackPanel2 items flagged canDelete get the delete icon.
                    if (item.canDelete)
                    {
                        item.image_delete.Visibility = Visibility.Visible;
                    }
                    item.image_arrow.Visibility = Visibility.Hidden;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_openAccount_Click(object sender, RoutedEventArgs e)
        {
            // Passes 0 to MainContent.OpenTradeAccount.
            MainContent.OpenTradeAccount(0);
        }
        #endregion

        #region 交易帳號API

        /// <summary>
        /// 交易帳號API物件初始化
        /// </summary>
        public void TradeAccountAPIConnect()
        {
            Func.SystemLogger(Define.LogStatus.Info, this, "[TradeAccountAPIConnect]");
            // Connects on a new thread so the caller is not blocked. A Thread created this way is
            // a foreground thread by default, so it keeps the process alive until it ends.
            Thread t = new Thread(new ThreadStart(TradeAccountAPIConnectThread));
            t.Start();
        }

        public void UpdateAutoExtend(ConnectionData connectionData = null)
        {
            try
            {
                // With no argument, refreshes every connection in both connDatas and
                // connDatas_login. ToList takes a copy, so the loops walk a snapshot of each
                // collection.
                if (connectionData == null)
                {
                    // force to refresh all connections' auto cert delay
                    foreach (var tmp_connectionData in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList())
                    {
                        string key = tmp_connectionData.SelectBrokerID + "-" + tmp_connectionData.InventorID;
                        string AutoCertDelay;
                        if (dict_broker_AutoCertDelay.TryGetValue(key, out AutoCertDelay))
                        {
                            // The key is SelectBrokerID + "-" + InventorID, for example
                            // "B01-12345". The value "1" turns auto-extend on and any other value
                            // turns it off. A connection whose key is not in the dictionary keeps
                            // its current flag.
                            tmp_connectionData.EnableAutoExtend = (AutoCertDelay == "1") ? true : false;
                            Logger.Debug(this, "[UpdateAutoExtend] 1 " + key + " AutoCertDelay=" + AutoCertDelay);
                        }
                    }

                    foreach (var tmp_connectionData in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList())
                    {
                        string key = tmp_connectionData.SelectBrokerID + "-" + tmp_connectionData.InventorID;
                        string AutoCertDelay;
                        if (dict_broker_AutoCertDelay.TryGetValue(key, out AutoCertDelay))
                        {
                            tmp_connectionData.EnableAutoExtend = (AutoCertDelay == "1") ? true : false;
                            Logger.Debug(this, "[UpdateAutoExtend] 2 " + key + " AutoCertDelay=" + AutoCertDelay);
                        }
                    }
                }
                else
                {
                    // update specific connection's auto cert delay
                    string key = connectionData.SelectBrokerID + "-" + connectionData.InventorID;
                    // Same lookup for a single connection; only this path logs a key that is
                    // missing.
                    string AutoCertDelay;
                    if (dict_broker_AutoCertDelay.TryGetValue(key, out AutoCertDelay))
                    {
                        connectionData.EnableAutoExtend = (AutoCertDelay == "1") ? true : false;
                        Logger.Debug(this, "[UpdateAutoExtend] 3 " + key + " AutoCertDelay=" + AutoCertDelay);
                    }
                    else
                    {
                        Logger.Debug(this, "[UpdateAutoExtend] dict_broker_AutoCertDelay do not has key " + key);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 所屬交易帳號改變主動通知(下單程式交易帳號物件需求)
        /// </summary>
        private void TradeAccountAPI_OnAccountUpdate(int lCount)
        {
            // Reads each investor from index 0 to lCount-1 into a new item. With lCount of 0 or
            // less, no investor is read, but UpdateAutoExtend still runs.
            try
            {
                for (int i = 0; i < lCount; i++)
                {
                    var investorItem = Common.Get_TCTradeAccountAPILib_InvestorItem();
                    MainContent.TradeAccountAPI.GetInvestor(i, investorItem);
                    // The adapter is keyed by BrokerID alone, so when one broker has several
                    // investors, the last one read wins.
                    dict_broker_adapter[investorItem.BrokerID] = investorItem.Adapter;
                    try
                    {
                        // AutoCertDelay and PIN are keyed by "BrokerID-InvestorID" and are stored
                        // only once the API is flagged ready. The log records only whether the PIN
                        // is empty, never its value.
                        if (Common.TCTradeAccountAPI_is_ready)
                        {
                            string AutoCertDelay = investorItem.GetItemData("AutoCertDelay");
                            dict_broker_AutoCertDelay[investorItem.BrokerID + "-" + investorItem.InvestorID] = AutoCertDelay;
                            string PIN = investorItem.GetItemData("PIN");
                            dict_broker_PIN[investorItem.BrokerID + "-" + investorItem.InvestorID] = PIN;
                            Logger.Debug(this, "[TradeAccountAPI_OnAccountUpdate] " + investorItem.BrokerID + "-" + investorItem.InvestorID + " AutoCertDelay=" + AutoCertDelay + " PIN=" + (string.IsNullOrEmpty(PIN) ? "(EMPTY)" : "(******)"));
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                // After the dictionaries are refreshed, re-applies AutoCertDelay to all known
                // connections.
                UpdateAutoExtend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region TradeAccountAPI_OnGroupAccountUpdate
        /// <summary>
        /// 群組帳號改變主動通知
        /// </summary>
        public void TradeAccountAPI_OnGroupAccountUpdate(int lCount)
        {
            try
            {
                // Stored before any parsing, so it holds the reported count even if the loop below
                // fails.
                m_count = lCount;

                Func.SystemLogger(Define.LogStatus.Info, this, "[TradeAccountAPI_OnGroupAccountUpdate] lCount=" + lCount.ToString());
                // Three lists: user-added group names, default group names, and every name
                // reported. The last list is used below to remove groups that are no longer
                // reported.
                List<string> list_groupName = new List<string>();
                List<string> list_groupName_default = new List<string>();
                List<string> list_groupName_all = new List<string>();
                for (int i = 0; i < lCount; i++)
                {
                    var groupAccountItem = Common.Get_TCTradeAccountAPILib_GroupAccountItem();
                    // Only a return value of 1 is processed; any other result skips that index
                    // entirely.
                    if (MainContent.TradeAccountAPI.GetGroupAccount(i, groupAccountItem) == 1)
                    {
                        int nUserAdd = groupAccountItem.UserAdd;
                        string m_groupName = groupAccountItem.GetGroupName();
                        int GroupMembers = groupAccountItem.GetSubAccountCount();
                        int nGrpAcctOrdType = groupAccountItem.GetGrpAcctOrdType();
                        string IsOrderByMargin = groupAccountItem.GetItemData("IsOrderByMargin");
                        string GroupAccountType = groupAccountItem.GetItemData("GroupAccountType");
                        // These per-group entries are overwritten on each update and are not
                        // removed here for groups that disappear.
                        hash_GrpAcctOrdType[m_groupName] = nGrpAcctOrdType;
                        hash_IsOrderByMargin[m_groupName] = IsOrderByMargin;
                        // GroupAccountType is stored only for user-added groups with a non-empty
                        // value; otherwise any earlier entry for the name is left as it was.
                        if (nUserAdd == 1 && !string.IsNullOrEmpty(GroupAccountType))
                            hash_GroupAccountType[m_groupName] = GroupAccountType;
                        list_groupName_all.Add(m_groupName);
                        Func.SystemLogger(Define.LogStatus.Info, this, "[TradeAccountAPI_OnGroupAccountUpdate] 1 groupName=" + m_groupName + " : UserAdd=" + nUserAdd.ToString()
                            + " GetSubAccountCount=" + GroupMembers.ToString() + " GrpAcctOrdType=" + nGrpAcctOrdType.ToString()
                            + " IsOrderByMargin=" + IsOrderByMargin + " GroupAccountType=" + GroupAccountType);
                        List<string> list_tmp = new List<string>();
                        for (int j = 0; j < GroupMembers; j++)
                        {
                            var item = Common.Get_TCTradeAccountAPILib_AccountItem();
                            if (groupAccountItem.GetSubAccountItem(j, item) == 1)
                            {
                                string Mulitple = item.GetItemData("Mulitple");
                                string Accuracy = item.GetItemData("Accuracy");
                                Func.SystemLogger(Define.LogStatus.Info, this, "[TradeAccountAPI_OnGroupAccountUpdate] 2 groupName=" + m_groupName + " : Account=" + item.Account + " AccountName=" + item.AccountName + " AccountType=" + item.AccountType
                                    + " Mulitple=" + Mulitple + " Status=" + item.Status.ToString() + " BrokerID=" + item.BrokerID
                                    + " InvestorID=" + item.InvestorID + " InvestorName=" + item.InvestorName + " Accuracy=" + Accuracy);
                                // Each sub-account becomes nine comma-separated fields in this
                                // order: Account, AccountName, AccountType, Status, Mulitple,
                                // BrokerID, InvestorID, InvestorName, Accuracy. A reader that
                                // splits on commas relies on this order.
                                list_tmp.Add(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", item.Account, item.AccountName, item.AccountType, item.Status, Mulitple
                                    , item.BrokerID, item.InvestorID, item.InvestorName, Accuracy
                                    ));
                            }
                        }
                        // UserAdd 1 puts the group in hash_trade_group; any other value puts it in
                        // hash_trade_group_default.
                        if (nUserAdd == 1)
                        {
                            hash_trade_group[m_groupName] = list_tmp;
                            list_groupName.Add(m_groupName);
                        }
                        else
                        {
                            hash_trade_group_default[m_groupName] = list_tmp;
                            list_groupName_default.Add(m_groupName);
                        }
                    }
                }
                // The defaults are inserted one at a time at index 0, so sorted new defaults end
                // up reversed at the top of the panel. Example: A, B and C, none of them present
                // yet, end up as C, B, A. User-added groups are appended at the end in ascending
                // order.
                list_groupName.Sort();
                list_groupName_default.Sort();
                // BeginInvoke only queues the panel update for the UI thread and returns at once.
                // The dictionaries are already filled at this point, but the panel may change
                // after this method returns.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        foreach (string item in list_groupName_default)
                        {
                            bool isExists = false;
                            // Matches on groupName only. A group already in the panel is neither
                            // moved nor given a different userAdd value.
                            foreach (var child in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (((TradeAccountGroupItem)child).groupName == item)
                                {
                                    isExists = true;
                                    break;
                                }
                            }
                            if (isExists == false)
                            {
                                TradeAccountGroupItem TL = new TradeAccountGroupItem();
                                TL.groupName = item;
                                TL.userAdd = 0;
                                // userAdd is set to 0 just above, so a default group is placed at
                                // the top of the panel.
                                if (TL.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, TL);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(TL);
                                }
                                // While the group panel is in delete mode (its done button is
                                // visible), a new item gets the same non-clickable look as the
                                // others. Only user-added groups show a delete icon.
                                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                                {
                                    TL.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                                    TL.image_arrow.Visibility = Visibility.Hidden;
                                    if (TL.userAdd == 1)
                                    {
                                        TL.image_delete.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                        foreach (string item in list_groupName)
                        {
                            bool isExists = false;
                            foreach (var child in TradeAccountGroup.self.stackPanel.Children)
                            {
                                if (((TradeAccountGroupItem)child).groupName == item)
                                {
                                    isExists = true;
                                    break;
                                }
                            }
                            if (isExists == false)
                            {
                                TradeAccountGroupItem TL = new TradeAccountGroupItem();
                                TL.groupName = item;
                                // userAdd is set to 1 here, so a user-added group is appended at
                                // the bottom and can show a delete icon.
                                TL.userAdd = 1;
                                if (TL.userAdd == 0)
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Insert(0, TL);
                                }
                                else
                                {
                                    TradeAccountGroup.self.stackPanel.Children.Add(TL);
                                }
                                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                                {
                                    TL.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                                    TL.image_arrow.Visibility = Visibility.Hidden;
                                    if (TL.userAdd == 1)
                                    {
                                        TL.image_delete.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                        // Iterates a copy of the children because removing from Children while
                        // enumerating it would throw. Any group not reported in this update is
                        // removed, so a count of 0 empties the panel.
                        foreach (TradeAccountGroupItem child in TradeAccountGroup.self.stackPanel.Children.Cast<TradeAccountGroupItem>().ToList())
                        {
                            if (list_groupName_all.Contains(child.groupName) == false)
                            {
                                TradeAccountGroup.self.stackPanel.Children.Remove(child);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                // Runs right away on the calling thread, possibly before the queued panel update
                // has run; it can rely only on the dictionaries, which are already filled.
                if (TradeAccountGroupModify.self != null)
                {
                    TradeAccountGroupModify.self.UpdateAccountInfo();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets the view to normal mode when the control loads, but only if the done button
            // is visible at that moment.
            btn_done_Click(null, null);
        }
        #endregion

        #region 交易商代號對應交易商資訊設置
        /// <summary>
        /// 儲存交易商代號對應交易商資訊
        /// </summary>
        private void SaveBrokerName()
        {
            try
            {
                // Writes each dict_broker_name entry as a "key,value" line to broker_name.txt in
                // the parent folder of AppUsersRootPath, replacing any existing file. The keys are
                // copied to a list before the loop.
                DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                string strfile = di.Parent.FullName + "\\broker_name.txt";
                StreamWriter sw = new StreamWriter(strfile);
                foreach (string key in dict_broker_name.Keys.ToList())
                {
                    string line = key + "," + dict_broker_name[key];
                    sw.WriteLine(line);
                }
                sw.Close();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void SaveLastBroker()
        {
            try
            {
                // The setting defaults to "1". A value of "0" deletes the saved file instead of
                // writing it, so nothing is remembered for the next login.
                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1") == "0")
                {
                    DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                    string filepath = di.Parent.FullName + "\\last_broker_id.txt";
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                    //下次登入記錄檔位置(不分user_id)
                    string strfile = di.Parent.FullName + "\\last_broker_id.txt";
                    // Overwrites last_broker_id.txt with one "key,value" line per
                    // dict_last_acc_broker entry. The file lives in the parent of the users root,
                    // so it is shared across user ids.
                    StreamWriter sw = new StreamWriter(strfile);
                    foreach (string key in dict_last_acc_broker.Keys.ToList())
                    {
                        string val = dict_last_acc_broker[key];
                        string line = key + "," + val;
                        sw.WriteLine(line);
                    }
                    sw.Close();
                }
                
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void GetLastBroker()
        {
            try
            {
                // As in SaveLastBroker, a setting of "0" deletes the file rather than reading it,
                // so an older mapping is never loaded.
                if (Func.GetAppGlobalPermanentData("UseLastBrokerID", "1") == "0")
                {
                    DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                    string filepath = di.Parent.FullName + "\\last_broker_id.txt";
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(Prop.AppUsersRootPath);
                    //下次登入記錄檔位置(不分user_id)
                    string filepath = di.Parent.FullName + "\\last_broker_id.txt";
                    // Writes the resolved file path to trace listeners.
                    Trace.WriteLine("file = " + filepath);
                    if (File.Exists(filepath))
                    {
                        StreamReader sr = new StreamReader(filepath);
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines without a comma are ignored, and only the first two fields are
                            // used. A later line with the same key replaces an earlier one.
                            // Entries are merged into dict_last_acc_broker without clearing it
                            // first.
                            string[] info = line.Split(',');
                            if (info.Length > 1)
                            {
                                dict_last_acc_broker[info[0]] = info[1];
                            }
                        }
                        sr.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
