/*
 * Holds the shared static lookup tables used by the trade-account panel, along with the logic that
 * keeps its two account lists ordered, filtered and lit. AddToAccountList puts an account card
 * into stackPanel1 (status 2) or stackPanel2 (status 0 or 1), ordered by broker name and then by
 * account. The filter icon, textbox and Escape key show or hide cards with a case-insensitive
 * substring match. DeleteTradeAlertItem flags an alert with action 3 in the per-account list,
 * drops it from the ID index and passes it to the trade account API. UpdateTradeAccountLightColor
 * resets every connection row's light to 1, then sets it to 0 for rows named in error status tags,
 * and GetBrokerGroup maps a broker ID to its group.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using I4Framework;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;
using System.Collections;
using Newtonsoft.Json;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Interaction logic for TradeAccount.xaml
    /// </summary>
    public partial class TradeAccount : UserControl
    {
        public static TradeAccount self = null;
        public static Dictionary<string, string> dict_broker_name = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_last_acc_broker = new Dictionary<string, string>();
        /// <summary>
        /// These two tables are ConcurrentDictionary, unlike the plain Dictionary and Hashtable
        /// tables around them, so they can be read and written from several threads without extra
        /// locking.
        /// </summary>
        public static ConcurrentDictionary<string, AccountListItem> dict_account = new ConcurrentDictionary<string, AccountListItem>();
        public static ConcurrentDictionary<string, ConnectionData> dict_conn = new ConcurrentDictionary<string, ConnectionData>();
        /// <summary>
        /// Hashtable stores keys and values as object, so every reader must cast what it takes out
        /// and check for null on a missing key.
        /// </summary>
        public static Hashtable hash_trade_account = new Hashtable();
        public static Hashtable hash_trade_account2 = new Hashtable();
        public static Hashtable hash_trade_group_default = new Hashtable();
        public static Hashtable hash_trade_group = new Hashtable();
        public static Hashtable hash_GrpAcctOrdType = new Hashtable();
        public static Hashtable hash_IsOrderByMargin = new Hashtable();
        public static Hashtable hash_GroupAccountType = new Hashtable();
        public static Dictionary<string, int> dict_broker_canChangePwd = new Dictionary<string, int>();
        public static Dictionary<string, string> dict_orderExchange = new Dictionary<string, string>();
        public static Dictionary<string, int> dict_binding_account_status = new Dictionary<string, int>();
        /// <summary>
        /// Alerts are grouped per account here and indexed by AlertID in dict_tradeAlertID. A
        /// delete keeps the list entry and only flags it with Action 3, but it removes the entry
        /// from the ID index, so the two tables no longer hold the same set of alerts.
        /// </summary>
        public static Dictionary<string, List<TradeAlertItem>> dict_tradeAlertItem = new Dictionary<string, List<TradeAlertItem>>();
        public static Dictionary<string, TradeAlertItem> dict_tradeAlertID = new Dictionary<string, TradeAlertItem>();
        public static Dictionary<string, OrderSecurityItem> dict_orderSecurityID = new Dictionary<string, OrderSecurityItem>();
        public static List<string> list_tradeAlertAccount = new List<string>();
        public static Dictionary<string, List<string>> dict_tradeAlertSymbolList = new Dictionary<string, List<string>>();
        public static Dictionary<string,string> dict_showName = new Dictionary<string, string>();
        public static bool tradeAlertItemReady = false;
        public static Dictionary<string, string> dict_broker_group = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_adapter = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_AutoCertDelay = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_NeedCert = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_broker_PIN = new Dictionary<string, string>();

        public static Dictionary<string, string> dict_broker_NeedLicenseKey = new Dictionary<string, string>();


        public static bool is_first_time_GetTradeAlertItemCount = true;
        public static bool is_COMMAND_MSG_BROKER_READY = false;

        public static Dictionary<string, int> dict_subBrokerAcc_status = new Dictionary<string, int>();
        public static Dictionary<string, List<string>> dict_brokerAcc_subAcc = new Dictionary<string, List<string>>();
        public static Dictionary<string, string> dict_account_inventorID = new Dictionary<string, string>();
        public static Dictionary<string, int> dict_mainBrokerAcc_status = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_brokerGroupAcc_status = new Dictionary<string, int>();

        /// <summary>
        /// Marks an alert as deleted in the local tables and then sends it to the trade account
        /// API. Action 3 is the value this method uses to mean delete.
        /// </summary>
        public void DeleteTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                // This sets Action on the passed object itself, which is the one sent to
                // SetTradeAlert. List entries with the same AlertID may be separate objects, so
                // they are flagged one by one in the loop below.
                item.Action = 3;

                //delete
                if (dict_tradeAlertItem.ContainsKey(item.Account))
                {
                    // The loop does not stop at the first match, so every list entry carrying this
                    // AlertID is flagged. No entry is removed from the list.
                    foreach (TradeAlertItem da_item in dict_tradeAlertItem[item.Account])
                    {
                        if (da_item.AlertID == item.AlertID)
                        {
                            da_item.Action = 3;
                        }
                    }
                }

                // The ContainsKey guard means deleting an alert that was never indexed does not
                // throw.
                if (dict_tradeAlertID.ContainsKey(item.AlertID))
                {
                    dict_tradeAlertID.Remove(item.AlertID);
                }

                //API
                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[DeleteTradeAlertItem] Account=" + item.Account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[DeleteTradeAlertItem] TradeAccountAPI is null");
                }


            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. Any table changes made before the
                // failure stay in place.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Inserts a card in sorted order by scanning the target panel once. Cards whose status is
        /// not 0, 1 or 2 are not added to either panel.
        /// </summary>
        private void AddToAccountList(AccountListItem accItem)
        {
            //Sort
            try
            {
                if (accItem.status == 2)
                {
                    // -1 means the loop found no card at all, which only happens when the panel is
                    // empty. In that case the card is appended.
                    int insertIndex = -1;
                    // The children are copied with ToList so the loop walks a snapshot of the
                    // panel. Every child must be an AccountListItem, or the cast throws.
                    foreach (AccountListItem card in stackPanel1.Children.Cast<AccountListItem>().ToList())
                    {
                        // Worked example: the panel holds (A,1), (B,5), (C,2) and the new card is
                        // (B,3). The card A compares lower, so the index becomes 1. Card B has the
                        // same broker, and account "5" is greater than "3", so the index stays at
                        // 1 and the loop stops. The result is A1, B3, B5, C2.
                        int compare = string.Compare(card.brokerName, accItem.brokerName);
                        if (compare > 0)
                        {
                            insertIndex = stackPanel1.Children.IndexOf(card);
                            break;
                        }
                        else if (compare < 0)
                        {
                            insertIndex = stackPanel1.Children.IndexOf(card) + 1;
                            continue;
                        }
                        else
                        {
                            int compare2 = string.Compare(card.account, accItem.account);
                            if (compare2 > 0)
                            {
                                insertIndex = stackPanel1.Children.IndexOf(card);
                                break;
                            }
                            else if (compare2 < 0)
                            {
                                insertIndex = stackPanel1.Children.IndexOf(card) + 1;
                                continue;
                            }
                            else
                            {
                                // When broker and account are both equal there is no break, so the
                                // scan goes on and the new card ends up after every card that is
                                // equal to it.
                                insertIndex = stackPanel1.Children.IndexOf(card) + 1;
                            }
                        }
                    }
                    if (insertIndex >= 0)
                    {
                        // An index past the last child means the new card sorts after everything,
                        // so it is appended instead of inserted.
                        if (insertIndex > stackPanel1.Children.Count - 1)
                        {
                            stackPanel1.Children.Add(accItem);
                        }
                        else
                        {
                            try
                            {
                                stackPanel1.Children.Insert(insertIndex, accItem);
                                // rarely, insertIndex > stackPanel1.Children.Count, because sort may change actual item index
                            }
                            catch (Exception)
                            {
                                stackPanel1.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel1.Children.Add(accItem);
                    }
                }
                else if (accItem.status == 1 || accItem.status == 0)
                {
                    int insertIndex = -1;
                    foreach (AccountListItem card in stackPanel2.Children.Cast<AccountListItem>().ToList())
                    {
                        int compare = string.Compare(card.brokerName, accItem.brokerName);
                        if (compare > 0)
                        {
                            insertIndex = stackPanel2.Children.IndexOf(card);
                            break;
                        }
                        else if (compare < 0)
                        {
                            insertIndex = stackPanel2.Children.IndexOf(card) + 1;
                            continue;
                        }
                        else
                        {
                            int compare2 = string.Compare(card.account, accItem.account);
                            if (compare2 > 0)
                            {
                                insertIndex = stackPanel2.Children.IndexOf(card);
                                break;
                            }
                            else if (compare2 < 0)
                            {
                                insertIndex = stackPanel2.Children.IndexOf(card) + 1;
                                continue;
                            }
                            else
                            {
                                insertIndex = stackPanel2.Children.IndexOf(card) + 1;
                            }
                        }
                    }

                  
                    if (insertIndex >= 0)
                    {
                        if (insertIndex > stackPanel2.Children.Count - 1)
                        {
                            stackPanel2.Children.Add(accItem);
                        }
                        else
                        {
                            try
                            {
                                stackPanel2.Children.Insert(insertIndex, accItem);
                                // rarely, insertIndex > stackPanel2.Children.Count, because sort may change actual item index
                            }
                            catch (Exception)
                            {
                                stackPanel2.Children.Add(accItem);
                            }
                        }
                    }
                    else
                    {
                        stackPanel2.Children.Add(accItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Toggles the filter box. When hiding it, setting Text to an empty string raises
        /// TextChanged (if the text was not already empty), and that makes every card visible
        /// again.
        /// </summary>
        private void image_filter_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_filter_account.Visibility == Visibility.Visible)
                {
                    textBox_filter_account.Visibility = Visibility.Collapsed;
                    textBox_filter_account.Text = "";
                }
                else
                {
                    textBox_filter_account.Visibility = Visibility.Visible;
                    textBox_filter_account.Focus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void textBox_filter_account_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Lowering both the filter and the card fields makes the match case-insensitive.
                // For example, "AB" becomes "ab" and matches account "x1ab2" or account name
                // "Abby".
                string text = textBox_filter_account.Text.ToLower();
                // An empty filter shows every card in both panels, including cards hidden by an
                // earlier filter.
                if (text == "")
                {
                    foreach (object obj in stackPanel1.Children)
                    {
                        ((AccountListItem)obj).Visibility = Visibility.Visible;
                    }
                    foreach (object obj in stackPanel2.Children)
                    {
                        ((AccountListItem)obj).Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (AccountListItem item in stackPanel1.Children)
                    {
                        // A card stays visible if either its account or its account name contains
                        // the text. A null account or name throws, and the catch below logs it.
                        if (item.account.ToLower().Contains(text) || item.accountName.ToLower().Contains(text))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    foreach (AccountListItem item in stackPanel2.Children)
                    {
                        if (item.account.ToLower().Contains(text) || item.accountName.ToLower().Contains(text))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_filter_account_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides the box and clears the filter in the same way as clicking the icon
            // while the box is open.
            if(e.Key == Key.Escape)
            {
                textBox_filter_account.Visibility = Visibility.Collapsed;
                textBox_filter_account.Text = "";
            }
        }

        /// <summary>
        /// Recomputes the status light of every connection row in both grids. Each row is first
        /// reset to 1, then set to 0 when an error tag names it. This method has no try/catch, so
        /// ConnectionWindow.self and MainContent.TradeAccountAPI must be non-null or the exception
        /// reaches the caller.
        /// </summary>
        public void UpdateTradeAccountLightColor()
        {
            foreach (ConnectionData item in ConnectionWindow.self.dataGrid_login.Items)
            {
                item.LightStatus = 1;
            }

            foreach (ConnectionData item in ConnectionWindow.self.dataGrid.Items)
            {
                item.LightStatus = 1;
            }

            // The error list is carried in the key itself, not in its value, and only keys
            // starting with "TradeErrorList" are parsed.
            foreach (string tag in MainContent.dict_statusInfo.Keys)
            {
                if (tag.StartsWith("TradeErrorList"))
                {
                    string msg = tag;
                    // Worked example: "TradeErrorList|B1:INV7|B2:INV9" splits into three segments.
                    // The first segment has no colon and is skipped, and then B1/INV7 and B2/INV9
                    // are each matched against the grids. Anything after a second colon in a
                    // segment is ignored.
                    string[] brokerIDs = msg.Split('|');
                    for(int i = 0; i < brokerIDs.Length; i++)
                    {
                        if (brokerIDs[i].Contains(":"))
                        {
                            string[] errorBrokerData = brokerIDs[i].Split(':');
                            string errorBrokerID = errorBrokerData[0];
                            string errorInventorID = errorBrokerData[1];

                            foreach (ConnectionData item in ConnectionWindow.self.dataGrid_login.Items)
                            {
                                // A row matches if its own broker ID or its broker's group equals
                                // the error broker ID and its InventorID is the same. Because of
                                // the break, only the first matching row in each grid is set to 0.
                                string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(item.SelectBrokerID);
                                if (item.SelectBrokerID == errorBrokerID || brokerGroup == errorBrokerID)
                                {
                                    if (item.InventorID == errorInventorID)
                                    {
                                        item.LightStatus = 0;
                                        break;
                                    }
                                }
                            }

                            foreach (ConnectionData item in ConnectionWindow.self.dataGrid.Items)
                            {
                                // This calls the API's GetBrokerGroup directly, not the static
                                // wrapper below, so a comma-separated SelectBrokerID is passed
                                // whole and gets no fallback.
                                string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(item.SelectBrokerID);
                                if (item.SelectBrokerID == errorBrokerID || brokerGroup == errorBrokerID)
                                {
                                    if (item.InventorID == errorInventorID)
                                    {
                                        item.LightStatus = 0;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a broker ID to its group through the trade account API. When the API returns
        /// null or empty, the input ID is returned unchanged. A null BrokerID throws.
        /// </summary>
        public static string GetBrokerGroup(string BrokerID)
        {
            string brokerGroup = "";
            // The test is greater than 0, so a comma at position 0 is not treated as a list
            // separator and the whole string is sent. For "B1,B2" only the group of "B1" is looked
            // up, but the fallback returns the full "B1,B2".
            if (BrokerID.IndexOf(",") > 0)
            {
                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
            }
            else
            {
                brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
            }

            if (string.IsNullOrEmpty(brokerGroup))
            {
                brokerGroup = BrokerID;
            }
            return brokerGroup;
        }
    }
}
