/*
 * Turns each trade-account login-status report into updates of the account tables, the published
 * topics and the on-screen account lists. TradeAccountAPI_OnTradeStatus works in two stages. On
 * the calling thread it filters reports by broker ID, tracks per-group and per-account statuses,
 * and publishes the report. It then queues the UI work, which handles pending bindings, closes
 * dialogs tied to the account, and creates, aliases or refreshes the account's list item and, in
 * the "4" layout, its ConnectionData. Those objects are shared through dict_account and dict_conn
 * under "BrokerID,InventorID" keys, while the status tables use keys joined with "-". Sub-accounts
 * are reloaded from the API on every processed report, refilling the per-account caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace APPManager.SystemManager
{
    public partial class TradeAccount : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Handles one login-status report for a broker and investor ID pair. BrokerID may hold
        /// several broker IDs joined by commas; each one is called a broker piece below. The method
        /// first does quick bookkeeping and topic publishing on whichever thread raised the call,
        /// then queues the window and list work on the dispatcher thread. So it returns before the
        /// UI reflects the new status. Every early return before the queueing skips both the
        /// publish and the UI work.
        /// </summary>
        private void TradeAccountAPI_OnTradeStatus(string BrokerID, string InventorID, string InventorName, int Status)
        {
            // Logging sits before the try so every report is traced, including the ones filtered
            // out below.
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + InventorID + " InventorName=" + InventorName + " Status=" + Status.ToString() });
            try
            {
                // Reports for this broker ID are not accounts. InventorID is a one-letter
                // selector, and only "S", "F" or "O" store the status into the matching
                // MainContent field; any other letter is ignored. Either way the method ends here,
                // so none of the account tables, topics or UI are touched.
                if (BrokerID == "tradecc")
                {
                    switch (InventorID)
                    {
                        case "S": MainContent.tradecc_s = Status; break;
                        case "F": MainContent.tradecc_f = Status; break;
                        case "O": MainContent.tradecc_o = Status; break;
                    }
                    return;
                }

                // When Common.IsTW is set, a status of 0 clears the announcement window's
                // messages. The clearing is queued, not run inline, and the report keeps being
                // processed. The queued delegate has its own try, so a failure there is only
                // logged and never reaches the outer catch.
                if (Common.IsTW && Status == 0)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
                        delegate()
                        {
                            try
                            {
                                if (MainContent.announceWin != null)
                                    MainContent.announceWin.ClearMessage();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                }

                // These two broker IDs are dropped after the announcement step above has already
                // been queued. For them a status of 0 still clears messages, but nothing else
                // happens.
                if (BrokerID == "OrderMaster" || BrokerID == "MrAutoTrading")
                {
                    return;
                }

                // The ExculdeTradeAccountBrokerIDs setting is read as raw text and tested with a
                // substring match. For example, a setting of "AB,CD" skips BrokerID "AB" and "CD",
                // and also "B" or "B,C", because each appears inside the text. An empty setting
                // skips nothing.
                string idx = I4Framework.Func.GetAppGlobalPermanentData("ExculdeTradeAccountBrokerIDs", "", false);
                if (!string.IsNullOrEmpty(idx))
                {
                    if (idx.Contains(BrokerID))
                        return;
                }

                // Every key below is built from these two values, so a report missing either one
                // is ignored here.
                if (BrokerID == "" || InventorID == "")
                {
                    return;
                }

                {
                    // Renaming happens before any status filtering, so even a repeated Login
                    // report refreshes the stored name. The UpdateAccountName message carries
                    // BrokerGroup plus "-" plus InventorID, not the full BrokerID.
                    ConnectionData conn;
                    if (dict_conn.TryGetValue(BrokerID + "," + InventorID, out conn) == true)
                    {
                        conn.InventorName = InventorName;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, conn.BrokerGroup + "-" + conn.InventorID, "UpdateAccountName");
                    }
                }

                // This flag is set only in the UseLastBrokerID "0" branch below. The queued UI
                // block reads it later to clear the ConnectionData's SelectBrokerID after an
                // account drops from Login or TryLogin to LoginStatus_Minimum.
                bool need_clear_select_brokerid = false;

                // Defaults to "1" when the setting is absent. Its value decides both the group
                // tracking below and, on Login, whether the last broker per investor is remembered
                // or forgotten.
                string use_last_brokerid = I4Framework.Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false);
                if (use_last_brokerid == "0")
                {
                    string broker_group = "";
                    // The group is looked up for the first broker piece only, falling back to the
                    // raw piece when GetBrokerGroup returns "". For example, "A,B" looks up "A",
                    // and if that yields "" the group is "A". A BrokerID starting with a comma has
                    // IndexOf equal to 0 and takes the whole-ID branch instead.
                    if(BrokerID.IndexOf(",") > 0)
                    {
                        broker_group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
                        if (broker_group == "")
                            broker_group = BrokerID.Split(',')[0];
                    }
                    else
                    {
                        broker_group = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                        if (broker_group == "")
                            broker_group = BrokerID;
                    }

                    // Compares the previous status for this group and investor with the new one
                    // before overwriting it. Only a change from Login or TryLogin to
                    // LoginStatus_Minimum sets the flag. A first report, or Minimum following
                    // Minimum, leaves it false.
                    if (dict_brokerGroupAcc_status.ContainsKey(broker_group + "-" + InventorID))
                    {
                        if (dict_brokerGroupAcc_status[broker_group + "-" + InventorID] == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login ||
                            dict_brokerGroupAcc_status[broker_group + "-" + InventorID] == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin)
                        {
                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                need_clear_select_brokerid = true;
                        }
                    }

                    // Recorded for every status, so the next report for the same group compares
                    // against this one.
                    dict_brokerGroupAcc_status[broker_group + "-" + InventorID] = Status;
                }

                // Any non-Login status forgets the recorded Login for the full ID and each broker
                // piece. The next Login for that account is then treated as new, not as a repeat.
                if (Status != (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                {
                    dict_mainBrokerAcc_status.Remove(BrokerID + "-" + InventorID);
                    // For BrokerID "A,B" and InventorID "123" this removes "A,B-123", then "A-123"
                    // and "B-123". A Login recorded under either the combined ID or a single piece
                    // is therefore forgotten.
                    string[] bks = BrokerID.Split(',');
                    for (int i = 0; i < bks.Length; i++)
                    {
                        if (dict_mainBrokerAcc_status.ContainsKey(bks[i] + "-" + InventorID))
                            dict_mainBrokerAcc_status.Remove(bks[i] + "-" + InventorID);
                    }
                }
                else if (dict_mainBrokerAcc_status.ContainsKey(BrokerID + "-" + InventorID) &&
                    dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] == Status)
                {
                    // A Login that repeats the recorded Login lands here. Only the AutoLogin flag
                    // is refreshed, on a new thread, and the method returns. No settlement topic,
                    // no update topic and no UI update happens for the repeat. Without a
                    // ConnectionData for the key it returns without doing anything.
                    if (dict_conn.ContainsKey(BrokerID + "," + InventorID))
                    {
                        // The thread looks up dict_conn again when it runs, so it sees whatever
                        // entry holds the key at that time. SelectBrokerID falls back to the first
                        // broker piece of the ConnectionData's BrokerID, e.g. "A" for "A,B".
                        // Errors are logged inside the thread because no outer handler covers it.
                        new System.Threading.Thread(new System.Threading.ThreadStart(
                            delegate()
                            {
                                try
                                {
                                    ConnectionData conn_temp = dict_conn[BrokerID + "," + InventorID];
                                    string select_broker_id = conn_temp.SelectBrokerID;
                                    if (string.IsNullOrEmpty(select_broker_id))
                                        select_broker_id = conn_temp.BrokerID.Split(',')[0];
                                    conn_temp.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn_temp.InventorID);
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "1 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn_temp.InventorID + " AutoLogin=" + conn_temp.AutoLogin.ToString() });
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            })).Start();
                    }
                    return;
                }
                else
                    dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] = Status;

                // Reaching here with Login means this is the first Login since the key was last
                // cleared; the step above has just stored it. Within this method
                // dict_mainBrokerAcc_status only ever receives Login values, since every other
                // status removes the key instead.
                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                {
                    // Accounts listed for the automatic settlement check get the settlement topic
                    // named here. Its string is the full BrokerID, "-", InventorID and ",OK", e.g.
                    // "A-123,OK". The cmd object only receives the API's returned value and is not
                    // read afterward.
                    if (MainContent.list_autoCheckSettlement_account.Contains(BrokerID + "-" + InventorID))
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + BrokerID + "-" + InventorID + ",OK" });
                        object cmd = "";
                        MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, BrokerID + "-" + InventorID + ",OK", ref cmd);
                    }

                    // With UseLastBrokerID "0", the whole last-broker table is emptied on any
                    // first Login. Otherwise the full BrokerID, possibly comma-joined, is stored
                    // for this investor and saved at once.
                    if (use_last_brokerid == "0")
                    {
                        dict_last_acc_broker.Clear();
                    }
                    else
                    {
                        dict_last_acc_broker[InventorID] = BrokerID;
                        SaveLastBroker();
                    }
                }

                {
                    try
                    {
                        // Every report that gets this far is published as a compact JSON array
                        // holding one object, for example
                        // [{"BrokerID":"A","InventorID":"123","InventorName":"N","Status":-1}].
                        // Publishing happens before the UI work and regardless of the binding and
                        // deletion checks there. Subscribers therefore also see statuses that the
                        // account list later ignores. A failure is logged and does not stop the UI
                        // step.
                        Newtonsoft.Json.Linq.JArray jarry = new Newtonsoft.Json.Linq.JArray();
                        Newtonsoft.Json.Linq.JObject jitem = new Newtonsoft.Json.Linq.JObject();
                        jitem["BrokerID"] = BrokerID;
                        jitem["InventorID"] = InventorID;
                        jitem["InventorName"] = InventorName;
                        jitem["Status"] = Status;
                        jarry.Add(jitem);

                        string msg = jarry.ToString(Newtonsoft.Json.Formatting.None);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "send topic App_TradeAccountUpdate " + 1 + " " + msg });
                        object api_result = "";
                        MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 1, msg, ref api_result);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                    // Everything from here runs later on the dispatcher thread at Background
                    // priority. It uses the captured parameters and need_clear_select_brokerid.
                    // The dictionaries it reads may have been changed by later reports by the time
                    // it runs. Its own catch logs errors, and any return inside it ends only this
                    // queued work.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
                        delegate()
                        {
                            try
                            {
                                // Example: "A,B" gives ["A","B"], and a single ID gives a
                                // one-element array, so loops over bks cover both forms.
                                string[] bks = BrokerID.Split(',');

                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                {
                                    //close modify password
                                    try
                                    {
                                        // Change-password windows are keyed per broker piece, so
                                        // each piece is checked. A matched window is closed and
                                        // its entry removed, so a later report won't try to close
                                        // it again. Errors here are dropped without logging.
                                        for (int i = 0; i < bks.Length; i++)
                                        {
                                            string broker_acc = bks[i] + "-" + InventorID;
                                            if (MainContent.dict_changePwd_win.ContainsKey(broker_acc))
                                            {
                                                MainContent.dict_changePwd_win[broker_acc].Close();
                                                MainContent.dict_changePwd_win.Remove(broker_acc);
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] close first need change password window broker_acc=" + broker_acc });
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                {
                                    //close certificate windows
                                    try
                                    {
                                        // ToList takes a copy of the window list, so closing a
                                        // window while looping does not disturb the enumeration.
                                        // Only loaded dialogs whose m_type is 100, 101 or 102 and
                                        // whose broker_acc equals the full BrokerID plus "-" plus
                                        // InventorID are closed. For "A,B" that key is "A,B-123",
                                        // not a piece key.
                                        foreach (System.Windows.Window win in DialogWindow.list_all_dialogWindow.ToList())
                                        {
                                            DialogWindow dialog_win = win as DialogWindow;
                                            if (dialog_win != null)
                                            {
                                                if (win != null && win.IsLoaded == true)
                                                {
                                                    switch (dialog_win.m_type)
                                                    {
                                                        case 100:
                                                        case 101:
                                                        case 102:
                                                            if (dialog_win.broker_acc == BrokerID + "-" + InventorID)
                                                            {
                                                                dialog_win.Close();
                                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] close TRADE.SMCert window broker_acc=" + BrokerID + "-" + InventorID });
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                // Binding state is tracked per broker piece when BrokerID has
                                // several pieces, and under the full ID otherwise. The two
                                // branches follow the same rules, applied either to each piece key
                                // or to the single key.
                                if (bks.Length > 1)
                                {
                                    if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                    {
                                        // On Login every piece key found in
                                        // dict_binding_account_status is removed. A
                                        // BindingTradeAccountResult message with the status is
                                        // sent once per removed key, so two bound pieces give two
                                        // messages. Processing then goes on to update the account
                                        // list.
                                        for (int j = 0; j < bks.Length; j++)
                                        {
                                            if (dict_binding_account_status.ContainsKey(bks[j] + "-" + InventorID) == true)
                                            {
                                                dict_binding_account_status.Remove(bks[j] + "-" + InventorID);
                                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, Status, "BindingTradeAccountResult");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For other statuses, a changed status is stored and
                                        // announced, and LoginStatus_Minimum drops the entry. If
                                        // any piece was being bound, the queued work ends here and
                                        // the account list is left alone.
                                        bool find_binding = false;
                                        for (int j = 0; j < bks.Length; j++)
                                        {
                                            string key = bks[j] + "-" + InventorID;
                                            if (dict_binding_account_status.ContainsKey(key) == true)
                                            {
                                                find_binding = true;
                                                if (dict_binding_account_status[key] != Status)
                                                {
                                                    dict_binding_account_status[key] = Status;
                                                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, Status, "BindingTradeAccountResult");
                                                }
                                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                                    dict_binding_account_status.Remove(key);
                                            }
                                        }

                                        if (find_binding == true)
                                            return;

                                        // With no binding under way, LoginStatus_Minimum resets
                                        // the sub-account lists of matching piece keys to new
                                        // empty lists. hash_trade_account is keyed
                                        // "piece,investor" and hash_trade_account2
                                        // "piece,investor,name". The second one therefore matches
                                        // only when InventorName equals the name used when the
                                        // entry was stored.
                                        if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                        {
                                            for (int j = 0; j < bks.Length; j++)
                                            {
                                                // The keys are copied to a list first, because
                                                // assigning into hash_trade_account while
                                                // enumerating its own Keys would change the
                                                // collection being walked.
                                                foreach (string key in hash_trade_account.Keys.Cast<string>().ToList())
                                                {
                                                    if (key == bks[j] + "," + InventorID)
                                                    {
                                                        List<string> list = new List<string>();
                                                        hash_trade_account[key] = list;
                                                        if (list.Count > 0)
                                                        {
                                                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, null, "UpdateBrokerName");
                                                        }
                                                    }
                                                }

                                                foreach (string key in hash_trade_account2.Keys.Cast<string>().ToList())
                                                {
                                                    if (key == bks[j] + "," + InventorID + "," + InventorName)
                                                    {
                                                        List<string> list = new List<string>();
                                                        hash_trade_account2[key] = list;
                                                    }
                                                }
                                            }

                                            //close authentication
                                            for (int j = 0; j < bks.Length; j++)
                                            {
                                                try
                                                {
                                                    // Both authentication window tables are keyed as
                                                    // piece plus "-" plus investor. Matching windows are
                                                    // closed but not removed from the tables here.
                                                    // Failures are logged per piece, so one failing
                                                    // window doesn't stop the checks for the other
                                                    // pieces.
                                                    foreach (string key in AuthenticationTwoStepWindow.dict_win.Keys.ToList())
                                                    {
                                                        if (key == bks[j] + "-" + InventorID)
                                                            AuthenticationTwoStepWindow.dict_win[key].Close();
                                                    }

                                                    foreach (string key in AuthenticationWindow.dict_win.Keys.ToList())
                                                    {
                                                        if (key == bks[j] + "-" + InventorID)
                                                            AuthenticationWindow.dict_win[key].Close();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Single-ID branch: Login clears a pending binding entry under
                                    // the full key and reports it once.
                                    if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                    {
                                        if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID) == true)
                                        {
                                            dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
                                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, Status, "BindingTradeAccountResult");
                                        }
                                    }
                                    else
                                    {
                                        //binding 開啟中就不做其他處理, 因為會有閃爍問題
                                        bool find_binding = false;
                                        // Same rule as the multi-piece branch, using the full key.
                                        // A changed status is stored and announced, the entry is
                                        // dropped on LoginStatus_Minimum, and the queued work
                                        // stops if a binding was found.
                                        if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID) == true)
                                        {
                                            find_binding = true;
                                            if (dict_binding_account_status[BrokerID + "-" + InventorID] != Status)
                                            {
                                                dict_binding_account_status[BrokerID + "-" + InventorID] = Status;
                                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, Status, "BindingTradeAccountResult");
                                            }
                                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                                dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
                                        }

                                        if (find_binding == true)
                                            return;
                                    }

                                    // Reached on Login or when no binding was pending, but only
                                    // LoginStatus_Minimum gets past this check. It closes the
                                    // authentication windows keyed by the full BrokerID plus "-"
                                    // plus InventorID.
                                    if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                    {
                                        //close authentication
                                        try
                                        {
                                            foreach (string key in AuthenticationTwoStepWindow.dict_win.Keys.ToList())
                                            {
                                                if (key == BrokerID + "-" + InventorID)
                                                    AuthenticationTwoStepWindow.dict_win[key].Close();
                                            }

                                            foreach (string key in AuthenticationWindow.dict_win.Keys.ToList())
                                            {
                                                if (key == BrokerID + "-" + InventorID)
                                                    AuthenticationWindow.dict_win[key].Close();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                    }
                                }

                                // Accounts queued for deletion by the connection window are
                                // removed instead of being listed. The match is a substring test
                                // on BrokerID and an exact test on InventorID, so key "A" matches
                                // BrokerID "A,B". Returning right after DeleteAccount skips all
                                // remaining updates, and the loop never continues once
                                // DeleteAccount has run.
                                foreach (string key in ConnectionWindow.dict_delete_broker_account.Keys)
                                {
                                    string value = ConnectionWindow.dict_delete_broker_account[key];
                                    if (BrokerID.Contains(key) && InventorID == value)
                                    {
                                        MainContent.connWin.DeleteAccount(key, value);
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] 重複綁定帳號，不要顯示到列表中 BrokerID=" + key + " InventorID=" + value });
                                        return;
                                    }
                                }

                                // In the layout where MainWindowPostfix is "4", the row is removed
                                // from both ConnectionWindow collections; in other layouts it is
                                // removed from both stack panels. Only the first matching row in
                                // each collection goes, and the match again uses a substring test
                                // on BrokerID. dict_account and dict_conn are not changed here,
                                // and SendConnectionStatus at the end is skipped.
                                if (Status == -1)  // -1 代表id值不存在，應刪除該筆 
                                {
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        foreach (ConnectionData item in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList())
                                        {
                                            if (BrokerID.Contains(item.BrokerID) && InventorID == item.InventorID)
                                            {
                                                ConnectionWindow.connDatas.Remove(item);
                                                break;
                                            }
                                        }

                                        foreach (ConnectionData item in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList())
                                        {
                                            if (BrokerID.Contains(item.BrokerID) && InventorID == item.InventorID)
                                            {
                                                ConnectionWindow.connDatas_login.Remove(item);
                                                break;
                                            }
                                        }

                                        // After rows are removed the grid height is recomputed;
                                        // the panel branch has no such step.
                                        ConnectionWindow.self.UpdateDataGridHeight();
                                    }
                                    else
                                    {
                                        foreach (AccountListItem item in stackPanel1.Children.Cast<AccountListItem>().ToList())
                                        {
                                            if (BrokerID.Contains(item.brokerID) && InventorID == item.account)
                                            {
                                                stackPanel1.Children.Remove(item);
                                                break;
                                            }
                                        }

                                        foreach (AccountListItem item in stackPanel2.Children.Cast<AccountListItem>().ToList())
                                        {
                                            if (BrokerID.Contains(item.brokerID) && InventorID == item.account)
                                            {
                                                stackPanel2.Children.Remove(item);
                                                break;
                                            }
                                        }
                                    }
                                    return;
                                }

                                // From here, one of three paths builds or refreshes the list item
                                // and, in the "4" layout, its ConnectionData. Path one handles an
                                // entry stored under the full key. Path two handles an entry found
                                // under one of the broker pieces. Path three builds a new item
                                // when neither exists. conn stays null outside the "4" layout and
                                // is only touched inside that check.
                                AccountListItem account = null;
                                ConnectionData conn = null;

                                // Path one: the full "BrokerID,InventorID" key is already known.
                                // In the "4" layout dict_conn must hold the same key. Otherwise
                                // the indexer throws, the catch at the end logs it, and the rest
                                // of this queued work is skipped.
                                if (dict_account.ContainsKey(BrokerID + "," + InventorID))
                                {
                                    account = dict_account[BrokerID + "," + InventorID];
                                    account.brokerID = BrokerID;

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        conn = dict_conn[BrokerID + "," + InventorID];
                                        conn.BrokerID = BrokerID;

                                        // The flag was set before queueing, when the account fell
                                        // from Login or TryLogin to LoginStatus_Minimum under
                                        // UseLastBrokerID "0". Clearing SelectBrokerID makes the
                                        // lookups below fall back to the first broker piece.
                                        if (need_clear_select_brokerid == true)
                                            conn.SelectBrokerID = "";
                                    }

                                    // An adapter name starting with this prefix makes the
                                    // account's broker MainContent.sim_broker and makes the
                                    // account undeletable. The memberAPI call runs only when
                                    // permission queries are allowed, QueryAddress is empty and
                                    // sim_broker is non-empty. Its result object is not read.
                                    if (dict_broker_adapter.ContainsKey(account.brokerID) && dict_broker_adapter[account.brokerID].StartsWith("AlgoTradeSIM"))
                                    {
                                        MainContent.sim_broker = account.brokerID;

                                        if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                        {
                                            object result = "";
                                            MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref result);
                                            System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        account.canDelete = false;

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            conn.CanDelete = false;
                                        }
                                    }
                                    else
                                    {
                                        // Other accounts are deletable, with one exception in the
                                        // "4" layout. When ConnectType1 equals the connection's
                                        // BrokerGroup and MainContent.login_id equals its
                                        // InventorID, both the ConnectionData and the list item
                                        // are locked.
                                        account.canDelete = true;
                                        //为了Connectpage不可以删除canDelete=false
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            if ((I4Framework.Func.GetAppCommonProperty("ConnectType1", "").ToString() == conn.BrokerGroup) && (MainContent.login_id == conn.InventorID))
                                            {
                                                conn.CanDelete = false;
                                                account.canDelete = false;
                                            }
                                            else
                                            {
                                                conn.CanDelete = true;
                                            }
                                        }
                                    }

                                    // Each broker piece is shown by its name from
                                    // dict_broker_name, or as the raw piece when no name is known,
                                    // joined with commas. Example: BrokerID "A,B" with only A
                                    // named "Alpha" gives "Alpha,B".
                                    string broker_names = "";
                                    for (int j = 0; j < bks.Length; j++)
                                    {
                                        if (dict_broker_name.ContainsKey(bks[j]) == true)
                                        {
                                            if (broker_names.Length > 0)
                                                broker_names += ",";
                                            broker_names += dict_broker_name[bks[j]];
                                        }
                                        else
                                        {
                                            if (broker_names.Length > 0)
                                                broker_names += ",";
                                            broker_names += bks[j];
                                        }
                                    }

                                    account.brokerName = broker_names;

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        // The ConnectionData takes its name from
                                        // GetDisplayBrokerName rather than from broker_names.
                                        conn.BrokerName = GetDisplayBrokerName(conn);
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        // When SelectBrokerID is set, it chooses which broker
                                        // piece the AutoLogin and AccountStatus queries use. When
                                        // it is empty, the first piece of the ConnectionData's
                                        // BrokerID is used, e.g. "A" for "A,B".
                                        conn.Status = Status;

                                        string select_broker_id = conn.SelectBrokerID;
                                        if (string.IsNullOrEmpty(select_broker_id))
                                            select_broker_id = conn.BrokerID.Split(',')[0];

                                        conn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "2 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + conn.AutoLogin.ToString() });
                                        conn.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(select_broker_id, conn.InventorID);
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "2 AccountStatus=" + conn.AccountStatus.ToString() + " BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID });

                                        // A ConnectionData is placed only if neither collection
                                        // holds it yet. TryLogin and Login go to connDatas_login,
                                        // and every other status goes to connDatas. A row already
                                        // in one collection stays there even when its status
                                        // changes; only its fields are updated.
                                        if ((ConnectionWindow.connDatas_login.Contains(conn) == false) && (ConnectionWindow.connDatas.Contains(conn) == false))
                                        {
                                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin ||
                                                Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                if (ConnectionWindow.connDatas_login.Contains(conn) == false)
                                                    ConnectionWindow.connDatas_login.Add(conn);
                                            }
                                            else
                                            {
                                                if (ConnectionWindow.connDatas.Contains(conn) == false)
                                                    ConnectionWindow.connDatas.Add(conn);
                                            }
                                        }

                                        ConnectionWindow.self.UpdateDataGridHeight();

                                        // AutoCheckSettlement mirrors whether the full
                                        // "BrokerID-InventorID" key is in the settlement list: 1
                                        // when present, 0 otherwise.
                                        if (MainContent.list_autoCheckSettlement_account.Contains(conn.BrokerID + "-" + conn.InventorID))
                                            conn.AutoCheckSettlement = 1;
                                        else
                                            conn.AutoCheckSettlement = 0;

                                        // JALRELOR builds turn auto-login on after any successful
                                        // login. It is written only when it is not already 1.
                                        if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                        {
                                            int auto_login = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "3 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + auto_login.ToString() });
                                            if (auto_login != 1)
                                            {
                                                MainContent.TradeAccountAPI.SetAutoLogin(select_broker_id, conn.InventorID, 1);
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + 1.ToString() });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other layouts keep logged-in items in stackPanel1 and
                                        // TryLogin or LoginStatus_Minimum items in stackPanel2.
                                        // The item is removed from the wrong panel, and handed to
                                        // AddToAccountList only when the target panel doesn't
                                        // already hold it. Any other status just updates
                                        // account.status without moving the item.
                                        account.status = Status;

                                        if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                        {
                                            if (stackPanel2.Children.Contains(account))
                                                stackPanel2.Children.Remove(account);
                                            if (stackPanel1.Children.Contains(account) == false)
                                                AddToAccountList(account);
                                        }
                                        else if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin || Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                        {
                                            if (stackPanel1.Children.Contains(account))
                                                stackPanel1.Children.Remove(account);
                                            if (stackPanel2.Children.Contains(account) == false)
                                                AddToAccountList(account);
                                        }

                                        // Same auto-login rule as above, but keyed by the list
                                        // item's brokerID and account. Here brokerID is the full,
                                        // possibly comma-joined BrokerID.
                                        if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                        {
                                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                int auto_login = MainContent.TradeAccountAPI.GetAutoLogin(account.brokerID, account.account);
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "4 GetAutoLogin BrokerID=" + account.brokerID + " InventorID=" + account.account + " AutoLogin=" + auto_login.ToString() });
                                                if (auto_login != 1)
                                                {
                                                    MainContent.TradeAccountAPI.SetAutoLogin(account.brokerID, account.account, 1);
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + account.brokerID + " InventorID=" + account.account + " AutoLogin=" + 1.ToString() });
                                                }
                                            }
                                        }
                                    }

                                    // The sub-accounts are reloaded from the API. GetAccount with
                                    // index -1 and a null item returns the count, and each index
                                    // then fills the same accountItem object. After the loop it
                                    // holds the last sub-account, and the AccountInfoPage refresh
                                    // below reads that one's BrokerType. With zero sub-accounts it
                                    // keeps whatever Get_TCTradeAccountAPILib_AccountItem
                                    // returned.
                                    List<string> list = new List<string>();

                                    TCTradeAccountAPILib.AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                                    int nSubItem = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                    List<string> dict_brokerAcc_subAcc_list = new List<string>();
                                    bool first_query_password = false;
                                    for (int i = 0; i < nSubItem; i++)
                                    {
                                        MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, accountItem);
                                        // Maps each sub-account number to its investor. If two
                                        // investors report the same sub-account number, the one
                                        // reported last wins.
                                        dict_account_inventorID[accountItem.Account] = InventorID;
                                        account.BrokerType = accountItem.BrokerType;
                                        string level = accountItem.GetItemData("Level");

                                        // Each row has the form
                                        // "Account,AccountName,AccountType,Status,BrokerID".
                                        list.Add(string.Format("{0},{1},{2},{3},{4}", accountItem.Account, accountItem.AccountName, accountItem.AccountType, accountItem.Status, accountItem.BrokerID));
                                        dict_orderExchange[accountItem.BrokerID + "-" + accountItem.Account] = accountItem.OrderExchange;
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "Account=" + accountItem.Account + " AccountName=" + accountItem.AccountName + " AccountType=" + accountItem.AccountType + " Status=" + accountItem.Status.ToString() + " BrokerID=" + accountItem.BrokerID + " BrokerType=" + accountItem.BrokerType.ToString() + " Level=" + level });

                                        // General queries run for each sub-account that is itself
                                        // logged in, whatever the reported Status, and only while
                                        // MainContent.QuoteAPI exists. Otherwise the skip is
                                        // logged.
                                        if (accountItem.Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                        {
                                            if (MainContent.QuoteAPI != null)
                                            {
                                                DoGeneralQueryAfterTradeAccountLogined(accountItem.BrokerID, accountItem.Account);
                                            }
                                            else
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery" });
                                            }
                                        }

                                        // This applies to systems whose TCSystemName setting
                                        // starts with the prefix tested here. On a Login report,
                                        // the first sub-account decides whether a trade password
                                        // is needed. If NeedTradePassword is "1", the stored
                                        // password is loaded; only when it is still empty is the
                                        // broker-account recorded and the password window opened.
                                        // first_query_password keeps later sub-accounts from
                                        // repeating this.
                                        if (I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
                                        {
                                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login && first_query_password == false)
                                            {
                                                first_query_password = true;
                                                MainContent.NeedTradePassword = accountItem.GetItemData("NeedTradePassword");
                                                if (MainContent.NeedTradePassword == "1")
                                                {
                                                    MainContent.GetTradePassword();
                                                    if (MainContent.TradePassword == "")
                                                    {
                                                        MainContent.NeedTradePassword_BrokerAcc = accountItem.BrokerID + "-" + accountItem.Account;
                                                        MainContent.ShowTradePasswordWindow(accountItem.BrokerID + "-" + accountItem.Account, false, false);
                                                    }
                                                }
                                            }
                                        }

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            conn.BrokerType = accountItem.BrokerType;

                                            // AccountType collects distinct type codes using a
                                            // substring test. Types "F" then "S" give "FS", and a
                                            // later "F" is skipped. Level takes the last non-empty
                                            // value across the sub-accounts.
                                            if (!conn.AccountType.Contains(accountItem.AccountType))
                                            {
                                                conn.AccountType += accountItem.AccountType;
                                            }
                                            if (level != "")
                                            {
                                                conn.Level = level;
                                            }
                                        }

                                        // Each sub-account is listed as its own BrokerID plus "-"
                                        // plus Account, e.g. "A-888". The finished list becomes
                                        // the dict_brokerAcc_subAcc value for the reported full
                                        // key.
                                        dict_brokerAcc_subAcc_list.Add(accountItem.BrokerID + "-" + accountItem.Account);

                                        // dict_subBrokerAcc_status is keyed by broker group and
                                        // investor, not by sub-account. When several sub-accounts
                                        // share a group, the last one's status wins.
                                        string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(accountItem.BrokerID);
                                        dict_broker_group[accountItem.BrokerID] = BrokerGroup;
                                        dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = accountItem.Status;

                                        // dict_showName is filled once per group and sub-account,
                                        // as "Account (AccountName)". A first-time entry for an
                                        // account on the trade-alert list reloads
                                        // RiskSetting.self, which must exist at that point.
                                        if (!dict_showName.ContainsKey(BrokerGroup + "-" + accountItem.Account))
                                        {
                                            dict_showName[BrokerGroup + "-" + accountItem.Account] = accountItem.Account + " (" + accountItem.AccountName + ")";

                                            if(list_tradeAlertAccount.Contains(BrokerGroup + "-" + accountItem.Account))
                                            {
                                                RiskSetting.self.Reload();
                                            }
                                        }
                                    }
                                    // Both tables get the same list instance. Their keys differ:
                                    // the second also carries InventorName.
                                    hash_trade_account[BrokerID + "," + InventorID] = list;
                                    hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

                                    if (list.Count > 0)
                                    {
                                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, null, "UpdateBrokerName");
                                    }

                                    // dict_brokerAcc_subAcc only takes a non-empty list, so an
                                    // empty reload leaves the previous list in place. When the
                                    // reload is empty and the status is LoginStatus_Minimum, each
                                    // broker piece's group is marked LoginStatus_Minimum in
                                    // dict_subBrokerAcc_status instead.
                                    if (dict_brokerAcc_subAcc_list.Count > 0)
                                    {
                                        dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = dict_brokerAcc_subAcc_list;
                                    }
                                    else if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                    {
                                        if (bks.Length > 1)
                                        {
                                            for (int j = 0; j < bks.Length; j++)
                                            {
                                                // Each piece is looked up separately, so "A,B" marks
                                                // both A's group and B's group.
                                                string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(bks[j]);
                                                dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum;
                                            }
                                        }
                                        else
                                        {
                                            string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                            dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum;
                                        }
                                    }

                                    // The account info page is refreshed only when it shows this
                                    // very list item, compared by reference.
                                    if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == account)
                                    {
                                        AccountInfoPage.self.status = Status;
                                        AccountInfoPage.self.brokerID = BrokerID;
                                        AccountInfoPage.self.brokerName = broker_names;
                                        AccountInfoPage.self.BrokerType = accountItem.BrokerType;
                                        AccountInfoPage.self.UpdateAccountInfo(false);
                                    }

                                    // When the group-modify window is open, it is refreshed after
                                    // every update that gets this far, whichever account changed.
                                    if (TradeAccountGroupModify.self != null)
                                    {
                                        TradeAccountGroupModify.self.UpdateAccountInfo();
                                    }
                                }
                                else
                                {
                                    // Path two starts here: look for an entry under one of the
                                    // broker pieces. The first piece found is aliased under the
                                    // full key and under every piece still missing. dict_conn is
                                    // also aliased under BrokerGroup plus "," plus InventorID when
                                    // the group is set. Example: "A,B" with only "A,123" known
                                    // adds "A,B,123" and "B,123", all pointing at the same item.
                                    for (int j = 0; j < bks.Length; j++)
                                    {
                                        if (dict_account.ContainsKey(bks[j] + "," + InventorID) == true)
                                        {
                                            account = dict_account[bks[j] + "," + InventorID];
                                            // The alias stores the same object under a second key,
                                            // so later changes made through either key are seen
                                            // through both.
                                            dict_account[BrokerID + "," + InventorID] = account;
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                // As on path one, in the "4" layout dict_conn must
                                                // already hold the piece key found in dict_account.
                                                // Otherwise the indexer throws and the rest is
                                                // skipped.
                                                conn = dict_conn[bks[j] + "," + InventorID];
                                                dict_conn[BrokerID + "," + InventorID] = conn;
                                                if (!string.IsNullOrEmpty(conn.BrokerGroup))
                                                {
                                                    dict_conn[conn.BrokerGroup + "," + conn.InventorID] = conn;
                                                }
                                                if (need_clear_select_brokerid == true)
                                                    conn.SelectBrokerID = "";
                                            }
                                            for (int i = 0; i < bks.Length; i++)
                                            {
                                                if (dict_account.ContainsKey(bks[i] + "," + InventorID) == false)
                                                {
                                                    dict_account[bks[i] + "," + InventorID] = account;
                                                    if (MainContent.MainWindowPostfix == "4")
                                                    {
                                                        dict_conn[bks[i] + "," + InventorID] = conn;
                                                        if (!string.IsNullOrEmpty(conn.BrokerGroup))
                                                        {
                                                            dict_conn[conn.BrokerGroup + "," + conn.InventorID] = conn;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }

                                    // Same display-name rule as on path one: known names replace
                                    // pieces, and unknown pieces show raw.
                                    string broker_names = "";
                                    for (int j = 0; j < bks.Length; j++)
                                    {
                                        if (dict_broker_name.ContainsKey(bks[j]) == true)
                                        {
                                            if (broker_names.Length > 0)
                                                broker_names += ",";
                                            broker_names += dict_broker_name[bks[j]];
                                        }
                                        else
                                        {
                                            if (broker_names.Length > 0)
                                                broker_names += ",";
                                            broker_names += bks[j];
                                        }
                                    }

                                    // Path three: nothing is known under the full key or any
                                    // piece, so a new list item and, in the "4" layout, a new
                                    // ConnectionData are built. They are stored in dict_account
                                    // and dict_conn only after the sub-accounts are loaded. An
                                    // exception before then leaves no entry, and the next report
                                    // starts over.
                                    if (account == null)
                                    {
                                        account = new AccountListItem();
                                        account.brokerID = BrokerID;
                                        account.brokerName = broker_names;
                                        account.account = InventorID;
                                        account.accountName = InventorName;

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            conn = new ConnectionData(BrokerID, InventorID, InventorName, Status);

                                            try
                                            {
                                                // Status-info keys starting with TradeErrorList
                                                // carry broker:investor pairs separated by "|". For
                                                // key "TradeErrorList|A:123|B:456" the parts are
                                                // "TradeErrorList", "A:123" and "B:456"; the first
                                                // has no colon and is skipped. A pair matches when
                                                // its broker equals SelectBrokerID or that ID's
                                                // group, and its investor equals InventorID.
                                                // LightStatus is then set to 0 and the rest of that
                                                // key is skipped. Only the keys are read, never the
                                                // values.
                                                foreach (string key in MainContent.dict_statusInfo.Keys.ToList())
                                                {
                                                    if (key.StartsWith("TradeErrorList"))
                                                    {
                                                        foreach (string str in key.Split('|'))
                                                        {
                                                            if (str.Contains(":"))
                                                            {
                                                                string[] strs = str.Split(':');
                                                                string br_broker_id = strs[0];
                                                                string br_inventor_id = strs[1];
                                                                // The group is looked up from SelectBrokerID for
                                                                // each pair, so a pair may name either the broker
                                                                // itself or its group.
                                                                string br_broker_group = MainContent.TradeAccountAPI.GetBrokerGroup(conn.SelectBrokerID);
                                                                if (conn.SelectBrokerID == br_broker_id || br_broker_group == br_broker_id)
                                                                {
                                                                    if (conn.InventorID == br_inventor_id)
                                                                    {
                                                                        conn.LightStatus = 0;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            }

                                            // Same fallback to the first broker piece as on the
                                            // other paths.
                                            string select_broker_id = conn.SelectBrokerID;
                                            if (string.IsNullOrEmpty(select_broker_id))
                                                select_broker_id = conn.BrokerID.Split(',')[0];

                                            // When communication or dynamic passwords are enabled
                                            // ("1"), auto-login is switched off for each newly
                                            // built connection before its flag is read back.
                                            if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                                            {
                                                MainContent.TradeAccountAPI.SetAutoLogin(select_broker_id, conn.InventorID, 0);
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + 0.ToString() +
                                                                                                                                        " (because of EnableCommunicationPassword=" + Common.EnableCommunicationPassword + " EnableDynamicPassword=" + Common.EnableDynamicPassword + ")" });
                                                conn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                            }

                                            conn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "5 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + conn.AutoLogin.ToString() });

                                            if (MainContent.list_autoCheckSettlement_account.Contains(conn.BrokerID + "-" + conn.InventorID))
                                                conn.AutoCheckSettlement = 1;
                                            else
                                                conn.AutoCheckSettlement = 0;

                                            conn.BrokerName = GetDisplayBrokerName(conn);

                                            conn.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(select_broker_id, conn.InventorID);
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "1 AccountStatus=" + conn.AccountStatus.ToString() + " BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID }); 

                                            // UpdateAutoExtend runs only for newly built
                                            // connections; the other paths don't call it.
                                            UpdateAutoExtend(conn);
                                        }

                                        // Same adapter-prefix and deletion rules as on path one.
                                        if (dict_broker_adapter.ContainsKey(account.brokerID) && dict_broker_adapter[account.brokerID].StartsWith("AlgoTradeSIM"))
                                        {
                                            MainContent.sim_broker = account.brokerID;
                                            if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                            {
                                                object result = "";
                                                MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref result);
                                                System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            account.canDelete = false;
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                conn.CanDelete = false;
                                            }
                                        }
                                        else
                                        {
                                            account.canDelete = true;
                                            //为了Connectpage不可以删除canDelete=false
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                if ((I4Framework.Func.GetAppCommonProperty("ConnectType1", "").ToString() == conn.BrokerGroup) && (MainContent.login_id == conn.InventorID))
                                                {
                                                    conn.CanDelete = false;
                                                    account.canDelete = false;
                                                }
                                                else
                                                {
                                                    conn.CanDelete = true;
                                                }
                                            }
                                        }

                                        // Unlike path one, the data-grid height is refreshed only
                                        // when the connection joins connDatas_login.
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            conn.Status = Status;

                                            string select_broker_id = conn.SelectBrokerID;
                                            if (string.IsNullOrEmpty(select_broker_id))
                                                select_broker_id = conn.BrokerID.Split(',')[0];

                                            conn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "6 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + conn.AutoLogin.ToString() });

                                            if ((ConnectionWindow.connDatas_login.Contains(conn) == false) && (ConnectionWindow.connDatas.Contains(conn) == false))
                                            {
                                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin ||
                                                    Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                                {
                                                    if (ConnectionWindow.connDatas_login.Contains(conn) == false)
                                                        ConnectionWindow.connDatas_login.Add(conn);

                                                    ConnectionWindow.self.UpdateDataGridHeight();
                                                }
                                                else
                                                {
                                                    if (ConnectionWindow.connDatas.Contains(conn) == false)
                                                        ConnectionWindow.connDatas.Add(conn);
                                                }
                                            }

                                            if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                int auto_login = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "7 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + auto_login.ToString() });
                                                if (auto_login != 1)
                                                {
                                                    MainContent.TradeAccountAPI.SetAutoLogin(select_broker_id, conn.InventorID, 1);
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + 1.ToString() });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A new item is put on a panel only for Login,
                                            // TryLogin or LoginStatus_Minimum. Other statuses
                                            // still register it in dict_account below, but it
                                            // appears on no panel.
                                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                account.status = Status;
                                                AddToAccountList(account);
                                            }
                                            else if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin || Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                            {
                                                account.status = Status;
                                                AddToAccountList(account);
                                            }

                                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                            {
                                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                                {
                                                    int auto_login = MainContent.TradeAccountAPI.GetAutoLogin(account.brokerID, account.account);
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "8 GetAutoLogin BrokerID=" + account.brokerID + " InventorID=" + account.account + " AutoLogin=" + auto_login.ToString() });
                                                    if (auto_login != 1)
                                                    {
                                                        MainContent.TradeAccountAPI.SetAutoLogin(account.brokerID, account.account, 1);
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + account.brokerID + " InventorID=" + account.account + " AutoLogin=" + 1.ToString() });
                                                    }
                                                }
                                            }
                                        }

                                        // Same sub-account reload as on path one, filling the same
                                        // caches in the same way.
                                        List<string> list = new List<string>();

                                        TCTradeAccountAPILib.AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                                        int nSubItem = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                        List<string> dict_brokerAcc_subAcc_list = new List<string>();
                                        bool first_query_password = false;

                                        for (int j = 0; j < nSubItem; j++)
                                        {
                                            MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, j, accountItem);
                                            dict_account_inventorID[accountItem.Account] = InventorID;
                                            account.BrokerType = accountItem.BrokerType;
                                            string level = accountItem.GetItemData("Level");

                                            list.Add(string.Format("{0},{1},{2},{3},{4}", accountItem.Account, accountItem.AccountName, accountItem.AccountType, accountItem.Status, accountItem.BrokerID, accountItem.BrokerID));
                                            dict_orderExchange[accountItem.BrokerID + "-" + accountItem.Account] = accountItem.OrderExchange;
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "Account=" + accountItem.Account + " AccountName=" + accountItem.AccountName + " AccountType=" + accountItem.AccountType + " Status=" + accountItem.Status.ToString() + " BrokerID=" + accountItem.BrokerID + " BrokerType=" + accountItem.BrokerType.ToString() + " Level=" + level });

                                            if (accountItem.Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                if (MainContent.QuoteAPI != null)
                                                {
                                                    DoGeneralQueryAfterTradeAccountLogined(accountItem.BrokerID, accountItem.Account);
                                                }
                                                else
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery" });
                                                }
                                            }

                                            if (I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
                                            {
                                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login && first_query_password == false)
                                                {
                                                    first_query_password = true;
                                                    MainContent.NeedTradePassword = accountItem.GetItemData("NeedTradePassword");
                                                    if (MainContent.NeedTradePassword == "1")
                                                    {
                                                        MainContent.GetTradePassword();
                                                        // On this path the broker-account is recorded
                                                        // whenever NeedTradePassword is "1", before the
                                                        // stored password is checked. The window still opens
                                                        // only when the password is empty.
                                                        MainContent.NeedTradePassword_BrokerAcc = accountItem.BrokerID + "-" + accountItem.Account;
                                                        if (MainContent.TradePassword == "")
                                                        {
                                                            MainContent.ShowTradePasswordWindow(accountItem.BrokerID + "-" + accountItem.Account, false, false);
                                                        }
                                                    }
                                                }
                                            }

                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                conn.BrokerType = accountItem.BrokerType;

                                                if (!conn.AccountType.Contains(accountItem.AccountType))
                                                {
                                                    conn.AccountType += accountItem.AccountType;
                                                }
                                                if (level != "")
                                                {
                                                    conn.Level = level;
                                                }
                                            }

                                            dict_brokerAcc_subAcc_list.Add(accountItem.BrokerID + "-" + accountItem.Account);

                                            string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(accountItem.BrokerID);
                                            dict_broker_group[accountItem.BrokerID] = BrokerGroup;
                                            dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = accountItem.Status;

                                            if (!dict_showName.ContainsKey(BrokerGroup + "-" + accountItem.Account))
                                            {
                                                dict_showName[BrokerGroup + "-" + accountItem.Account] = accountItem.Account + " (" + accountItem.AccountName + ")";

                                                if (list_tradeAlertAccount.Contains(BrokerGroup + "-" + accountItem.Account))
                                                {
                                                    RiskSetting.self.Reload();
                                                }
                                            }
                                        }
                                        hash_trade_account[BrokerID + "," + InventorID] = list;
                                        hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

                                        if (list.Count > 0)
                                        {
                                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, null, "UpdateBrokerName");
                                        }

                                        if (dict_brokerAcc_subAcc_list.Count > 0)
                                        {
                                            dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = dict_brokerAcc_subAcc_list;
                                        }
                                        else if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                        {
                                            if (bks.Length > 1)
                                            {
                                                for (int j = 0; j < bks.Length; j++)
                                                {
                                                    string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(bks[j]);
                                                    dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum;
                                                }
                                            }
                                            else
                                            {
                                                string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                                dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum;
                                            }
                                        }

                                        // Registration happens here, after the sub-account loop,
                                        // under the full key. In the "4" layout the connection is
                                        // also stored under BrokerGroup plus "," plus InventorID
                                        // when the group is set. Piece keys for a multi-piece ID
                                        // are added after all three paths.
                                        dict_account[BrokerID + "," + InventorID] = account;
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dict_conn[BrokerID + "," + InventorID] = conn;
                                            if (!string.IsNullOrEmpty(conn.BrokerGroup))
                                            {
                                                dict_conn[conn.BrokerGroup + "," + conn.InventorID] = conn;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Path two continued: the aliased item takes the full
                                        // BrokerID and the combined names. The flags, status and
                                        // auto-login rules match path one.
                                        account.brokerID = BrokerID;
                                        account.brokerName = broker_names;

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            conn.BrokerID = BrokerID;
                                            conn.BrokerName = GetDisplayBrokerName(conn);
                                        }

                                        if (dict_broker_adapter.ContainsKey(account.brokerID) && dict_broker_adapter[account.brokerID].StartsWith("AlgoTradeSIM"))
                                        {
                                            MainContent.sim_broker = account.brokerID;
                                            if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
                                            {
                                                object result = "";
                                                MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref result);
                                                System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                                            }
                                            account.canDelete = false;

                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                conn.CanDelete = false;
                                            }
                                        }
                                        else
                                        {
                                            account.canDelete = true;
                                            //为了Connectpage不可以删除canDelete=false
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                if ((I4Framework.Func.GetAppCommonProperty("ConnectType1", "").ToString() == conn.BrokerGroup) && (MainContent.login_id == conn.InventorID))
                                                {
                                                    conn.CanDelete = false;
                                                    account.canDelete = false;
                                                }
                                                else
                                                {
                                                    conn.CanDelete = true;
                                                }
                                            }
                                        }

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            conn.Status = Status;

                                            string select_broker_id = conn.SelectBrokerID;
                                            if (string.IsNullOrEmpty(select_broker_id))
                                                select_broker_id = conn.BrokerID.Split(',')[0];

                                            conn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "9 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + conn.AutoLogin.ToString() });

                                            if ((ConnectionWindow.connDatas_login.Contains(conn) == false) && (ConnectionWindow.connDatas.Contains(conn) == false))
                                            {
                                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin ||
                                                    Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                                {
                                                    if (ConnectionWindow.connDatas_login.Contains(conn) == false)
                                                        ConnectionWindow.connDatas_login.Add(conn);

                                                    ConnectionWindow.self.UpdateDataGridHeight();
                                                }
                                                else
                                                {
                                                    if (ConnectionWindow.connDatas.Contains(conn) == false)
                                                        ConnectionWindow.connDatas.Add(conn);
                                                }
                                            }

                                            if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                int auto_login = MainContent.TradeAccountAPI.GetAutoLogin(select_broker_id, conn.InventorID);
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "10 GetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + auto_login.ToString() });
                                                if (auto_login != 1)
                                                {
                                                    MainContent.TradeAccountAPI.SetAutoLogin(select_broker_id, conn.InventorID, 1);
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + select_broker_id + " InventorID=" + conn.InventorID + " AutoLogin=" + 1.ToString() });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Unlike path one, the item is moved only if it
                                            // currently sits in the other panel. An aliased item
                                            // in neither panel stays off both.
                                            if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                account.status = Status;
                                                if (stackPanel2.Children.Contains(account))
                                                {
                                                    stackPanel2.Children.Remove(account);
                                                    AddToAccountList(account);
                                                }
                                            }
                                            else if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_TryLogin || Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                            {
                                                account.status = Status;
                                                if (stackPanel1.Children.Contains(account))
                                                {
                                                    stackPanel1.Children.Remove(account);
                                                    AddToAccountList(account);
                                                }
                                            }

                                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                            {
                                                if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                                {
                                                    int auto_login = MainContent.TradeAccountAPI.GetAutoLogin(account.brokerID, account.account);
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "11 GetAutoLogin BrokerID=" + account.brokerID + " InventorID=" + account.account + " AutoLogin=" + auto_login.ToString() });
                                                    if (auto_login != 1)
                                                    {
                                                        MainContent.TradeAccountAPI.SetAutoLogin(account.brokerID, account.account, 1);
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "SetAutoLogin BrokerID=" + account.brokerID + " InventorID=" + account.account + " AutoLogin=" + 1.ToString() });
                                                    }
                                                }
                                            }
                                        }

                                        List<string> list = new List<string>();

                                        TCTradeAccountAPILib.AccountItem accountItem = Common.Get_TCTradeAccountAPILib_AccountItem();
                                        int nSubItem = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
                                        List<string> dict_brokerAcc_subAcc_list = new List<string>();
                                        // This reload matches path one, except that the
                                        // trade-password check is not done.
                                        for (int i = 0; i < nSubItem; i++)
                                        {
                                            MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, accountItem);
                                            dict_account_inventorID[accountItem.Account] = InventorID;
                                            account.BrokerType = accountItem.BrokerType;
                                            string level = accountItem.GetItemData("Level");

                                            list.Add(string.Format("{0},{1},{2},{3},{4}", accountItem.Account, accountItem.AccountName, accountItem.AccountType, accountItem.Status, accountItem.BrokerID));
                                            dict_orderExchange[accountItem.BrokerID + "-" + accountItem.Account] = accountItem.OrderExchange;
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "Account=" + accountItem.Account + " AccountName=" + accountItem.AccountName + " AccountType=" + accountItem.AccountType + " Status=" + accountItem.Status.ToString() + " BrokerID=" + accountItem.BrokerID + " BrokerType=" + accountItem.BrokerType.ToString() + " Level=" + level });

                                            if (accountItem.Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Login)
                                            {
                                                if (MainContent.QuoteAPI != null)
                                                {
                                                    DoGeneralQueryAfterTradeAccountLogined(accountItem.BrokerID, accountItem.Account);
                                                }
                                                else
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery" });
                                                }
                                            }

                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                conn.BrokerType = accountItem.BrokerType;

                                                if (!conn.AccountType.Contains(accountItem.AccountType))
                                                {
                                                    conn.AccountType += accountItem.AccountType;
                                                }
                                                if (level != "")
                                                {
                                                    conn.Level = level;
                                                }
                                            }

                                            dict_brokerAcc_subAcc_list.Add(accountItem.BrokerID + "-" + accountItem.Account);

                                            string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(accountItem.BrokerID);
                                            dict_broker_group[accountItem.BrokerID] = BrokerGroup;
                                            dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = accountItem.Status;

                                            if (!dict_showName.ContainsKey(BrokerGroup + "-" + accountItem.Account))
                                            {
                                                dict_showName[BrokerGroup + "-" + accountItem.Account] = accountItem.Account + " (" + accountItem.AccountName + ")";

                                                if (list_tradeAlertAccount.Contains(BrokerGroup + "-" + accountItem.Account))
                                                {
                                                    RiskSetting.self.Reload();
                                                }
                                            }
                                        }
                                        hash_trade_account[BrokerID + "," + InventorID] = list;
                                        hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = list;

                                        if (list.Count > 0)
                                        {
                                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SYSTEM, null, "UpdateBrokerName");
                                        }

                                        if (dict_brokerAcc_subAcc_list.Count > 0)
                                        {
                                            dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = dict_brokerAcc_subAcc_list;
                                        }
                                        else if (Status == (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum)
                                        {
                                            if (bks.Length > 1)
                                            {
                                                for (int j = 0; j < bks.Length; j++)
                                                {
                                                    string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(bks[j]);
                                                    dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum;
                                                }
                                            }
                                            else
                                            {
                                                string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
                                                dict_subBrokerAcc_status[BrokerGroup + "-" + InventorID] = (int)TCTradeAccountAPILib.LoginStatus.LoginStatus_Minimum;
                                            }
                                        }

                                        if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == account)
                                        {
                                            AccountInfoPage.self.status = Status;
                                            AccountInfoPage.self.brokerID = BrokerID;
                                            AccountInfoPage.self.brokerName = broker_names;
                                            AccountInfoPage.self.BrokerType = accountItem.BrokerType;
                                            AccountInfoPage.self.UpdateAccountInfo(false);
                                        }

                                        if (TradeAccountGroupModify.self != null)
                                        {
                                            TradeAccountGroupModify.self.UpdateAccountInfo();
                                        }
                                    }
                                }

                                // For a multi-piece ID, every piece key still missing is pointed
                                // at the same item and, in the "4" layout, the same
                                // ConnectionData. Later reports for a single piece then find it
                                // through path one. This runs after all three paths, including
                                // path one, which adds no aliases by itself.
                                if (bks.Length > 1)
                                {
                                    for (int j = 0; j < bks.Length; j++)
                                    {
                                        if (dict_account.ContainsKey(bks[j] + "," + InventorID) == false)
                                        {
                                            dict_account[bks[j] + "," + InventorID] = account;
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                dict_conn[bks[j] + "," + InventorID] = conn;
                                                if (!string.IsNullOrEmpty(conn.BrokerGroup))
                                                {
                                                    dict_conn[conn.BrokerGroup + "," + conn.InventorID] = conn;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Only reports that were not stopped earlier reach here. Every
                                // early return in the queued work skips both the quote connection
                                // status update (in the "4" layout) and SendConnectionStatus.
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    QuoteAccountEX.UpdateConnectQuoteStatus();
                                }

                                // MainContent's connection status is sent after each fully
                                // processed report, once the lists and tables above are up to
                                // date.
                                MainContent.self.SendConnectionStatus();
                            }
                            catch (Exception ex)
                            {
                                // Errors anywhere in the queued work, including a missing
                                // dict_conn entry, are logged here and end that work. The
                                // bookkeeping and publishing done before queueing are not undone.
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }

                        }));
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the synchronous part only. The queued delegates and the
                // auto-login thread run later and rely on their own handlers.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
