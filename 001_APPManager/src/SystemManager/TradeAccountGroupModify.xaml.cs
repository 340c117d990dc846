/*
 * Edits one trade-account group. It lists candidate accounts as TradeAccountSelectItem rows, lets
 * the user tick them and set per-account quantities, and writes the result back through
 * MainContent.TradeAccountAPI. UpdateAccountInfo rebuilds the rows from the static TradeAccount
 * tables on the dispatcher. SaveSetting removes the group under its loaded name and re-adds it
 * under the edited name, with the ticked rows packed into one delimited string. The static userAdd
 * picks a view-only list built from hash_trade_group_default (0) or an editable list built from
 * hash_trade_group plus every account in hash_trade_account2. The selected order-type tag, kept in
 * GrpAcctOrdType, decides which columns, editors and hints show and is copied into each row and
 * into the saved string; groupItem must be set before the control first loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using TCoreAPI;
using I4Framework;
using Define = I4Framework.Define;
using Xceed.Wpf.Toolkit;
using System.Threading;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;

namespace APPManager.SystemManager
{
    public partial class TradeAccountGroupModify : UserControl
    {
        /// <summary>
        /// Rows are not built here: the constructor only registers the instance, adapts the header
        /// to the layout, wires handlers and sets labels, and the first Loaded event runs
        /// UpdateAccountInfo, so groupItem and userAdd can still be assigned after construction.
        /// </summary>
        public TradeAccountGroupModify()
        {
            InitializeComponent();
            // The static self always points at the most recently constructed instance, so a second
            // instance replaces the first as the one other code reaches.
            TradeAccountGroupModify.self = this;
            // The same three-way layout test appears in GoPreviousPage and the back-arrow handler;
            // under these layouts the group box header is swapped for a text title and a back
            // image.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;

                // With the group box collapsed, row 0 is switched to Auto so it takes only the
                // height of the title and back image.
                grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            }


            // Handlers are attached in code here; the order-type combo, radio buttons and panel
            // click handlers are not attached in this constructor.
            this.image_back.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_back_MouseLeftButtonUp);
            this.checkBox_all.Click += new RoutedEventHandler(checkBox_all_Click);
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.btn_reset.Click += new RoutedEventHandler(btn_reset_Click);
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            // Deferring the first rebuild to Loaded lets the caller set groupItem and userAdd
            // between construction and display.
            this.Loaded += new RoutedEventHandler(TradeAccountGroupModify_Loaded);

            textBox_sequence.Text = (Func.GetResource("SM.OrderSequence", "下单顺序")).ToString();
            radioBtn_sequence1.Content = (Func.GetResource("SM.OrderSequence1", "依可用资金比由大到小")).ToString();
            radioBtn_sequence2.Content = (Func.GetResource("SM.OrderSequence2", "手动调整顺序")).ToString();

            text_Accuracy.Text = (Func.GetResource("SM.Accuracy", "计算精度")).ToString();

            // Under the dark theme the back arrow is loaded from the white image in the app
            // dictionary path instead of the XAML default.
            if (MainContent.AppExtendedResources == "Dark")
            {
                image_back.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/previous_page_white.png", ImageFormat.Png, true) as ImageSource;
            }
        }

        /// <summary>
        /// Leaves the editor without writing anything to TradeAccountAPI; both branches call
        /// GoPreviousPage, which itself chooses the host to return to.
        /// </summary>
        void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    GoPreviousPage();
                }
                else
                {
                    GoPreviousPage();
                }
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// Discards unsaved edits by rebuilding every row from the TradeAccount tables; the rebuild
        /// is queued on the dispatcher, so the panel changes only after this handler returns.
        /// </summary>
        void btn_reset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                UpdateAccountInfo();
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// Tag text of the selected order-type combo item, or empty when nothing is selected or the
        /// combo is hidden; it is set only in comboBox_GrpAcctOrdType_SelectionChanged and read by
        /// the load, rebuild and save paths.
        /// </summary>
        string GrpAcctOrdType = "";
        /// <summary>
        /// Holds "1" or "0" from the clicked radio button's Tag or from hash_IsOrderByMargin;
        /// SaveSetting writes it only when GrpAcctOrdType is "24" and writes "0" in that slot
        /// otherwise.
        /// </summary>
        string IsOrderByMargin = "0";
        /// <summary>
        /// Read once per instance when the field is initialized, with default "1"; when "1" the
        /// saved entries carry an accuracy index and the accuracy column can be opened for type
        /// "11".
        /// </summary>
        string EnableGroupAccountAccuracy = Func.GetAppGlobalPermanentData("EnableGroupAccountAccuracy", "1", false);
        /// <summary>
        /// Set by the constructor to the newest instance.
        /// </summary>
        public static TradeAccountGroupModify self;
        /// <summary>
        /// The group being edited: its groupName is the key into every TradeAccount table, and
        /// SaveSetting renames it and its text1 label so later removals and the group list use the
        /// new name.
        /// </summary>
        public TradeAccountGroupItem groupItem;

        /// <summary>
        /// Saves with the default bGoPreviousPage, so a save that completes also returns to the
        /// previous page.
        /// </summary>
        void btn_ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SaveSetting();
        }

        /// <summary>
        /// Replaces the group in TradeAccountAPI in three steps: remove by the loaded name, build
        /// the account list from ticked rows, add under the edited name. UpdateAccountInfo calls it
        /// with false to persist auto-raised stock quantities while keeping the page open. Both try
        /// levels only log exceptions, so a failing save never propagates to the caller.
        /// </summary>
        private void SaveSetting(bool bGoPreviousPage = true)
        {
            try
            {
                try
                {
                    // Removal uses the name loaded into groupItem, not the text box, so renaming
                    // the group replaces the old entry instead of leaving it beside the new one.
                    MainContent.TradeAccountAPI.RemoveGroupAccount(this.groupItem.groupName);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SaveSetting] TradeAccountAPI.RemoveGroupAccount GroupName=" + this.groupItem.groupName);

                    string groupname = textBox_name.Text;
                    // For groups of type S, F or O the localized type label plus a hyphen is
                    // prepended unless the typed name already starts with it; with a label P,
                    // typed name Group1 is saved as P-Group1, while P-Group1 is kept unchanged.
                    if (!string.IsNullOrEmpty(this.groupItem.m_account_type))
                    {
                        string pre1 = "";
                        switch (this.groupItem.m_account_type)
                        {
                            case "S": pre1 = (Func.GetResource("SM.k118.S", "证券")).ToString() + "-"; break;
                            case "F": pre1 = (Func.GetResource("SM.k118.F", "期货")).ToString() + "-"; break;
                            case "O": pre1 = (Func.GetResource("SM.k118.O", "期权")).ToString() + "-"; break;
                            // Any other or multi-letter type leaves pre1 empty, so the typed name
                            // is saved as is.
                            default: break;
                        }
                        if (!string.IsNullOrEmpty(pre1) && !groupname.StartsWith(pre1))
                        {
                            groupname = pre1 + groupname;
                        }
                    }
                    
                    if (this.groupItem != null)
                    {
                        // The final name is written back so the next removal and the list entry
                        // both use it.
                        this.groupItem.groupName = groupname;
                        this.groupItem.text1.Text = groupname;
                    }

                    // Layout: an optional leading type plus "#@#", then one entry per ticked row
                    // separated by "|"; each entry is
                    // brokerID:account:accountType:multiplier:accountName, followed, when userAdd
                    // is non-zero, by :GrpAcctOrdType:margin flag:group type and optionally
                    // :accuracy index.
                    string groupAccountInfo = "";
                    // The type header is written only when userAdd is exactly 1, while the
                    // per-entry suffix is appended for any non-zero userAdd.
                    if (userAdd == 1 && !string.IsNullOrEmpty(this.groupItem.m_account_type))
                    {
                        groupAccountInfo = groupAccountInfo + this.groupItem.m_account_type + "#@#";
                    }
                    foreach (TradeAccountSelectItem t21 in this.stackPanel.Children)
                    {
                        if (t21.checkBox.IsChecked == true)
                        {
                            // The separator test uses the string length, so after a type header
                            // the first entry is also preceded by "|"; e.g. type S with two ticked
                            // rows gives S#@#|entry1|entry2, and without a header entry1|entry2.
                            if (groupAccountInfo.Length > 0)
                            {
                                groupAccountInfo = groupAccountInfo + "|";
                            }
                            string multiplier = "";
                            // Stock groups always save the integer editor; type "11" uses the
                            // MultiplierOnlyInteger setting (default "1") to choose the integer
                            // editor or the decimal intUpDown_multiplier2, and every other type
                            // saves the integer editor.
                            if (this.groupItem.m_account_type == "S")
                            {
                                multiplier = t21.intUpDown_multiplier.Value.ToString();
                            }
                            else if (GrpAcctOrdType == "11")
                            {
                                // This is the same setting the selection handler uses to show one
                                // of the two editors, so the saved value is the one the user could
                                // see.
                                if (Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false) == "1")
                                {
                                    multiplier = t21.intUpDown_multiplier.Value.ToString();
                                }
                                else
                                {
                                    multiplier = t21.intUpDown_multiplier2.Value.ToString();
                                }
                            }
                            else
                            {
                                multiplier = t21.intUpDown_multiplier.Value.ToString();
                            }
                            groupAccountInfo = groupAccountInfo + t21.brokerID + ":" + t21.account + ":" + t21.accountType + ":" + multiplier + ":" + t21.accountName;
                            if (userAdd != 0)
                            {
                                // Only type "24" stores the real margin-order flag; other types
                                // store "0" in the same slot, so every entry written with a suffix
                                // has the same field count before the optional accuracy index.
                                if (GrpAcctOrdType == "24")
                                {
                                    groupAccountInfo = groupAccountInfo + ":" + GrpAcctOrdType + ":" + IsOrderByMargin + ":" + this.groupItem.m_account_type;
                                }
                                else
                                {
                                    groupAccountInfo = groupAccountInfo + ":" + GrpAcctOrdType + ":" + "0" + ":" + this.groupItem.m_account_type;
                                }

                                if (EnableGroupAccountAccuracy == "1")
                                {
                                    // The saved accuracy is the combo's SelectedIndex, i.e. a
                                    // position in the list, and is -1 when nothing is selected.
                                    int iAcy = t21.comboBox_Accuracy.SelectedIndex;
                                    groupAccountInfo = groupAccountInfo + ":" + iAcy.ToString();
                                }
                            }
                        }
                    }
                    // The group is added even when no row is ticked, with an empty list or just
                    // the type header, e.g. S#@#.
                    MainContent.TradeAccountAPI.AddGroupAccount(groupname, groupAccountInfo);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SaveSetting] TradeAccountAPI.AddGroupAccount GroupName=" + groupname + " AccountList=" + groupAccountInfo);

                    // Navigation happens only after the add, so an exception in the build or add
                    // skips it and the page stays open.
                    if (bGoPreviousPage)
                    {
                        GoPreviousPage();
                    }
                }
                catch (Exception ex1)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                }
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// Copies the header's nullable IsChecked unchanged to every row; in view mode the header
        /// and row checkboxes are collapsed, but the handler itself does not check userAdd.
        /// </summary>
        void checkBox_all_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                foreach (TradeAccountSelectItem t21 in this.stackPanel.Children)
                {
                    t21.checkBox.IsChecked = checkBox_all.IsChecked;
                }
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// Queues the rebuild on the dispatcher at Normal priority, so callers return before the
        /// rows change and repeated calls run in queue order. It resets the order-type combo, sets
        /// controls by userAdd, restores the saved type and margin flag, sizes the header columns,
        /// loads the group type, then clears and refills stackPanel. It ends by syncing the header
        /// checkbox and, when a stock quantity was raised to 100, saving without leaving the page.
        /// </summary>
        public void UpdateAccountInfo()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    // Starting from no selection means a group with no saved order type ends with
                    // nothing selected, not the previous group's type.
                    comboBox_GrpAcctOrdType.SelectedIndex = -1;

                    // userAdd 0 is a view-only mode: the name is locked and the buttons, header
                    // checkbox, quantity header and order-type combo are hidden.
                    if (userAdd == 0)//立即下單
                    {
                        checkBox_all.Visibility = Visibility.Collapsed;
                        textBox_name.IsEnabled = false;
                        text_multiple.Visibility = Visibility.Collapsed;
                        btn_ok.Visibility = Visibility.Collapsed;
                        btn_cancel.Visibility = Visibility.Collapsed;
                        btn_reset.Visibility = Visibility.Collapsed;
                        comboBox_GrpAcctOrdType.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        checkBox_all.Visibility = Visibility.Visible;
                        textBox_name.IsEnabled = true;
                        text_multiple.Visibility = Visibility.Visible;
                        btn_ok.Visibility = Visibility.Visible;
                        btn_cancel.Visibility = Visibility.Visible;
                        btn_reset.Visibility = Visibility.Visible;
                        comboBox_GrpAcctOrdType.Visibility = Visibility.Visible;

                        // The saved order type is looked up by group name and compared with each
                        // item's Tag as text; with no entry or no matching Tag the combo stays
                        // unselected.
                        if (TradeAccount.hash_GrpAcctOrdType.ContainsKey(groupItem.groupName))
                        {
                            // The table value is cast to int, so it must be stored as an int for
                            // this to succeed; a different type throws and the rebuild is logged
                            // and abandoned.
                            int grp_OrdType = (int)TradeAccount.hash_GrpAcctOrdType[groupItem.groupName];
                            foreach (System.Windows.Controls.ComboBoxItem cboi in comboBox_GrpAcctOrdType.Items)
                            {
                                if (cboi.Tag.ToString() == grp_OrdType.ToString())
                                {
                                    comboBox_GrpAcctOrdType.SelectedItem = cboi;
                                    break;
                                }
                            }
                        }
                    }
                    // Header column 7 is zero-width in view mode or for type "23" and 70
                    // otherwise; column 5 is zero-width only for "23". These are the same
                    // conditions the selection handler uses for each row's col_orderSequence and
                    // col_multiplier.
                    if (userAdd == 0 || GrpAcctOrdType == "23")
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[7].Width = new GridLength(0);
                        }
                    }
                    else
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[7].Width = new GridLength(70);
                        }
                    }

                    if (GrpAcctOrdType == "23")
                    {                      
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[5].Width = new GridLength(0);
                        }
                    }
                    else
                    {
                        if (grid2 != null)
                        {
                            grid2.ColumnDefinitions[5].Width = new GridLength(70);
                        }
                    }

                    // The margin flag is restored only under type "24"; a group with no entry gets
                    // "0", which checks radioBtn_sequence2.
                    if (GrpAcctOrdType == "24")
                    {
                        if (TradeAccount.hash_IsOrderByMargin.ContainsKey(groupItem.groupName))
                        {
                            IsOrderByMargin = TradeAccount.hash_IsOrderByMargin[groupItem.groupName].ToString();
                        }
                        else
                        {
                            IsOrderByMargin = "0";
                        }

                        if (IsOrderByMargin == "1")
                        {
                            radioBtn_sequence1.IsChecked = true;                            
                        }
                        else
                        {
                            radioBtn_sequence2.IsChecked = true;
                        }
                    }

                    // A group with no entry in hash_GroupAccountType gets an empty type, which
                    // turns off the account-type filter below and the name prefix in SaveSetting.
                    string groupAccountType = "";
                    if (TradeAccount.hash_GroupAccountType.ContainsKey(this.groupItem.groupName))
                    {
                        groupAccountType = TradeAccount.hash_GroupAccountType[this.groupItem.groupName].ToString();
                    }

                    if (this.groupItem != null)
                    {
                        textBox_name.Text = this.groupItem.groupName;
                        this.groupItem.m_account_type = groupAccountType;

                        // Stock groups are fixed to the cbItem10 order type with the combo
                        // disabled; other groups can choose any type.
                        if (groupItem.m_account_type == "S")
                        {
                            comboBox_GrpAcctOrdType.IsEnabled = false;
                            comboBox_GrpAcctOrdType.SelectedItem = cbItem10;
                        }
                        else
                        {
                            comboBox_GrpAcctOrdType.IsEnabled = true;
                        }
                    }
                    // Rows are always rebuilt from the tables, so unsaved ticks and quantities are
                    // lost on every call.
                    this.stackPanel.Children.Clear();

                    // Set when a listed stock member's saved quantity was below 100 and got
                    // raised, so the corrected values are saved at the end of the rebuild.
                    bool fixSize = false;
                    if (userAdd == 0)
                    {
                        // View mode lists only the members stored for this group in
                        // hash_trade_group_default, with checkboxes and quantity editors hidden;
                        // the loop stops at the matching key.
                        foreach (string key in TradeAccount.hash_trade_group_default.Keys)
                        {
                            if (this.groupItem != null && this.groupItem.groupName == key)
                            {
                                foreach (string account in (List<string>)(TradeAccount.hash_trade_group_default[key]))
                                {
                                    // Each stored entry is comma-separated: account, name, type,
                                    // status, quantity, broker ID, InventorID, InventorName, and
                                    // an optional ninth accuracy index; an entry with fewer than
                                    // eight fields throws and ends the whole rebuild in the logged
                                    // catch.
                                    string[] pair = account.Split(',');
                                    string account_acc = pair[0];
                                    string account_name = pair[1];
                                    string account_type = pair[2];
                                    string account_status = pair[3];
                                    // One field feeds both editors: the integer parse is clamped
                                    // to at least 1 while the decimal parse is not. E.g. "0.5"
                                    // fails the int parse (out gives 0, clamped to 1) and gives
                                    // 0.5 decimal; a failed decimal parse yields 0, since TryParse
                                    // overwrites the initial 1.
                                    int account_multi = 1;//下單手數or下單股數
                                    int.TryParse(pair[4], out account_multi);
                                    if (account_multi < 1)
                                    {
                                        account_multi = 1;
                                    }
                                    decimal account_multi2 = 1;//下單乘數
                                    decimal.TryParse(pair[4], out account_multi2);

                                    string account_borkerID = pair[5];
                                    string account_inventorID = pair[6];    //增加InventorID參數以利FTAPI閘道方式鑑別帳號?
                                    string account_inventorName = pair[7];

                                    // The ninth field is optional; when absent or not numeric the
                                    // accuracy combo gets index 0.
                                    int comboBox_Accuracy = 0;
                                    if (pair.Length > 8)
                                    {
                                        int.TryParse(pair[8], out comboBox_Accuracy);
                                    }

                                    // An empty InventorID is filled from dict_account_inventorID
                                    // by account number when known; the resolved ID is then used
                                    // for the connection lookup, the custom-name key and the
                                    // status key.
                                    if (account_inventorID == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_acc))//由AP自行判斷此帳號的InventorID(若有)
                                    {
                                        account_inventorID = TradeAccount.dict_account_inventorID[account_acc];
                                    }
                                    ConnectionData connitem0;
                                    // A live connection keyed by "brokerID,InventorID" overrides
                                    // the stored InventorName.
                                    if (TradeAccount.dict_conn.TryGetValue(account_borkerID + "," + account_inventorID, out connitem0))
                                    {
                                        account_inventorName = connitem0.InventorName;
                                    }

                                    string brokerGroup = TradeAccount.GetBrokerGroup(account_borkerID);
                                    // A non-empty name saved in MainContent.user_setting_file
                                    // under UserDefineAccountName with key brokerGroup-InventorID
                                    // replaces the account name from the table.
                                    string userDefineAccountName = Util.ReadString("UserDefineAccountName", brokerGroup + "-" + account_inventorID, "", MainContent.user_setting_file, "utf-8", 1024);
                                    if (!string.IsNullOrEmpty(userDefineAccountName))
                                    {
                                        account_name = userDefineAccountName;
                                    }

                                    TradeAccountSelectItem tsai = new TradeAccountSelectItem();
                                    tsai.inventorID = account_inventorID;
                                    tsai.inventorName = account_inventorName;
                                    tsai.brokerID = account_borkerID;
                                    tsai.account = account_acc;
                                    tsai.accountName = account_name;
                                    tsai.accountType = account_type;
                                    // The status key uses the broker group from
                                    // TradeAccountAPI.GetBrokerGroup, while the custom-name key
                                    // above uses TradeAccount.GetBrokerGroup; a status found under
                                    // that key takes precedence over the stored one.
                                    string groupNameKey = MainContent.TradeAccountAPI.GetBrokerGroup(account_borkerID);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(groupNameKey + "-" + account_inventorID))
                                    {
                                        tsai.status = TradeAccount.dict_subBrokerAcc_status[groupNameKey + "-" + account_inventorID].ToString();
                                    }
                                    else
                                    {
                                        tsai.status = account_status;
                                    }
                                    tsai.intUpDown_multiplier.Value = account_multi;
                                    tsai.intUpDown_multiplier2.Value = account_multi2;

                                    // "2" and "1" get the logged-in and logging-in labels; every
                                    // other value, not only "0", shows not logged in.
                                    if (tsai.status == "2")
                                    {
                                        tsai.text4.Text = (Func.GetResource("SM.k143", "Logged in")).ToString();
                                    }
                                    else if (tsai.status == "1")
                                    {
                                        tsai.text4.Text = (Func.GetResource("SM.k145", "Logging in")).ToString();
                                    }
                                    else// status == "0"
                                    {
                                        tsai.text4.Text = (Func.GetResource("SM.k144", "Not Logged in")).ToString();
                                    }

                                    // Puts a slash after each character, trims, drops the last
                                    // slash and swaps S, F and O for localized labels; e.g. "SF"
                                    // becomes "S/F/", then "S/F", then the stock and futures
                                    // labels joined by a slash. An empty type leaves text5
                                    // unchanged.
                                    string groupAccountType1 = Regex.Replace(tsai.accountType, ".{1}", "$0/").Trim();
                                    if (!string.IsNullOrEmpty(groupAccountType1))
                                    {
                                        groupAccountType1 = groupAccountType1.Substring(0, groupAccountType1.Length - 1);
                                        groupAccountType1 = groupAccountType1.Replace("S", (Func.GetResource("SM.k118.S", "Stock")).ToString());
                                        groupAccountType1 = groupAccountType1.Replace("F", (Func.GetResource("SM.k118.F", "Future")).ToString());
                                        groupAccountType1 = groupAccountType1.Replace("O", (Func.GetResource("SM.k118.O", "Option")).ToString());
                                        tsai.text5.Text = groupAccountType1;
                                    }
                                    // View-mode rows hide the checkbox and both quantity editors,
                                    // so the row shows name, type and status only.
                                    tsai.checkBox.Visibility = Visibility.Collapsed;

                                    tsai.intUpDown_multiplier.Visibility = Visibility.Collapsed;
                                    tsai.intUpDown_multiplier2.Visibility = Visibility.Collapsed;
                                    // Each row gets its own copy of userAdd and the current order
                                    // type; later type changes reach rows only through the
                                    // selection handler.
                                    tsai.userAdd = userAdd;
                                    tsai.GrpAcctOrdType = this.GrpAcctOrdType;
                                    tsai.comboBox_Accuracy.SelectedIndex = comboBox_Accuracy;

                                    this.stackPanel.Children.Add(tsai);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Edit mode first adds this group's current members, ticked and with their
                        // saved quantities, then every other known account from
                        // hash_trade_account2.
                        foreach (string key in TradeAccount.hash_trade_group.Keys)
                        {
                            if (this.groupItem != null && this.groupItem.groupName == key)
                            {
                                foreach (string account in (List<string>)(TradeAccount.hash_trade_group[key]))
                                {
                                    string[] pair = account.Split(',');
                                    string account_acc = pair[0];
                                    string account_name = pair[1];
                                    string account_type = pair[2];
                                    string account_status = pair[3];
                                    int account_multi = 1;//下單手數or下單股數
                                    int.TryParse(pair[4], out account_multi);
                                    if (account_multi < 1)
                                    {
                                        account_multi = 1;
                                    }
                                    decimal account_multi2 = 1;//下單乘數
                                    decimal.TryParse(pair[4], out account_multi2);

                                    string account_borkerID = pair[5];
                                    string account_inventorID = pair[6];    //增加InventorID參數以利FTAPI閘道方式鑑別帳號?
                                    string account_inventorName = pair[7];

                                    int sequence = 0;
                                    if (pair.Length > 8)
                                    {
                                        int.TryParse(pair[8], out sequence);
                                    }

                                    // Accounts whose type string does not contain the group's type
                                    // are skipped; e.g. group type F keeps an "SF" account but
                                    // drops an "S" account.
                                    if (!string.IsNullOrEmpty(this.groupItem.m_account_type) && !account_type.Contains(this.groupItem.m_account_type))
                                    {
                                        continue;
                                    }

                                    if (account_inventorID == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_acc))//由AP自行判斷此帳號的InventorID(若有)
                                    {
                                        account_inventorID = TradeAccount.dict_account_inventorID[account_acc];
                                    }
                                    ConnectionData connitem0;
                                    if (TradeAccount.dict_conn.TryGetValue(account_borkerID + "," + account_inventorID, out connitem0))
                                    {
                                        account_inventorName = connitem0.InventorName;
                                    }

                                    string brokerGroup = TradeAccount.GetBrokerGroup(account_borkerID);
                                    string userDefineAccountName = Util.ReadString("UserDefineAccountName", brokerGroup + "-" + account_inventorID, "", MainContent.user_setting_file, "utf-8", 1024);
                                    if (!string.IsNullOrEmpty(userDefineAccountName))
                                    {
                                        account_name = userDefineAccountName;
                                    }

                                    TradeAccountSelectItem tsai = new TradeAccountSelectItem();
                                    tsai.inventorID = account_inventorID;
                                    tsai.inventorName = account_inventorName;
                                    tsai.brokerID = account_borkerID;
                                    tsai.account = account_acc;
                                    tsai.accountName = account_name;
                                    tsai.accountType = account_type;
                                    string groupNameKey = MainContent.TradeAccountAPI.GetBrokerGroup(account_borkerID);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(groupNameKey + "-" + account_inventorID))
                                    {
                                        tsai.status = TradeAccount.dict_subBrokerAcc_status[groupNameKey + "-" + account_inventorID].ToString();
                                    }
                                    else
                                    {
                                        tsai.status = account_status;
                                    }
                                    tsai.intUpDown_multiplier.Value = account_multi;
                                    tsai.intUpDown_multiplier2.Value = account_multi2;

                                    if (tsai.status == "2")
                                    {
                                        tsai.text4.Text = (Func.GetResource("SM.k143", "Logged in")).ToString();
                                    }
                                    else if (tsai.status == "1")
                                    {
                                        tsai.text4.Text = (Func.GetResource("SM.k145", "Logging in")).ToString();
                                    }
                                    else// status == "0"
                                    {
                                        tsai.text4.Text = (Func.GetResource("SM.k144", "Not Logged in")).ToString();
                                    }

                                    string groupAccountType1 = Regex.Replace(tsai.accountType, ".{1}", "$0/").Trim();
                                    if (!string.IsNullOrEmpty(groupAccountType1))
                                    {
                                        groupAccountType1 = groupAccountType1.Substring(0, groupAccountType1.Length - 1);
                                        groupAccountType1 = groupAccountType1.Replace("S", (Func.GetResource("SM.k118.S", "Stock")).ToString());
                                        groupAccountType1 = groupAccountType1.Replace("F", (Func.GetResource("SM.k118.F", "Future")).ToString());
                                        groupAccountType1 = groupAccountType1.Replace("O", (Func.GetResource("SM.k118.O", "Option")).ToString());
                                        tsai.text5.Text = groupAccountType1;
                                        tsai.text5.ToolTip = groupAccountType1;
                                    }
                                    // Current members start ticked, so saving without changes
                                    // writes the same accounts back.
                                    tsai.checkBox.IsChecked = true;
                                    tsai.userAdd = userAdd;
                                    tsai.GrpAcctOrdType = this.GrpAcctOrdType;
                                    // The ninth field is read into sequence but, as in the view
                                    // path, applied as the accuracy combo index.
                                    tsai.comboBox_Accuracy.SelectedIndex = sequence;

                                    //证券下单股数调整
                                    if (groupItem.m_account_type == "S")
                                    {
                                        // Stock quantities are whole lots of 100: a saved value
                                        // below 100 (e.g. 50, or the clamped 1) becomes 100 and
                                        // sets fixSize, and the editor's minimum and step become
                                        // 100.
                                        if (account_multi < 100)
                                        {
                                            fixSize = true;
                                            account_multi = 100;
                                            tsai.intUpDown_multiplier.Value = account_multi;
                                        }
                                        tsai.intUpDown_multiplier.Minimum = 100;
                                        tsai.intUpDown_multiplier.Increment = 100;
                                    }

                                    this.stackPanel.Children.Add(tsai);
                                }
                                // Only one group key can match, so the search stops after it.
                                break;
                            }
                        }
                        // hash_trade_account2 lists every connection's accounts; each value entry
                        // is comma-separated account, name, type and status, with no quantity or
                        // accuracy fields.
                        foreach (string key in TradeAccount.hash_trade_account2.Keys)
                        {
                            string[] pair2 = key.Split(',');
                            string tag1 = pair2[0];//BrokerID
                            string tag2 = pair2[1];//InventorID
                            string tag3 = pair2[2];//InventorName
                            foreach (string account in (List<string>)(TradeAccount.hash_trade_account2[key]))
                            {
                                string[] pair = account.Split(',');
                                string account_acc = pair[0];
                                string account_name = pair[1];
                                string account_type = pair[2];
                                string account_status = pair[3];

                                if (!string.IsNullOrEmpty(this.groupItem.m_account_type) && !account_type.Contains(this.groupItem.m_account_type))
                                {
                                    continue;
                                }

                                // tag2 and tag3 live outside the account loop, so an InventorID
                                // filled for one account, or a name taken from a connection,
                                // carries over to the later accounts of the same key.
                                if (tag2 == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_acc))//由AP自行判斷此帳號的InventorID(若有)
                                {
                                    tag2 = TradeAccount.dict_account_inventorID[account_acc];
                                }
                                ConnectionData connitem0;
                                if (TradeAccount.dict_conn.TryGetValue(tag1 + "," + tag2, out connitem0))
                                {
                                    tag3 = connitem0.InventorName;
                                }

                                string brokerGroup = TradeAccount.GetBrokerGroup(tag1);
                                string userDefineAccountName = Util.ReadString("UserDefineAccountName", brokerGroup + "-" + tag2, "", MainContent.user_setting_file, "utf-8", 1024);
                                if (!string.IsNullOrEmpty(userDefineAccountName))
                                {
                                    account_name = userDefineAccountName;
                                }

                                // Accounts already in the panel are matched by account number
                                // only, so a group member keeps its ticked row and saved quantity;
                                // the test is a linear scan of the panel per account.
                                bool bExist = false;
                                foreach (var itemx in this.stackPanel.Children)
                                {
                                    if (((TradeAccountSelectItem)itemx).account == account_acc)
                                    {
                                        bExist = true;
                                        break;
                                    }
                                }

                                if (!bExist)
                                {
                                    // New rows take no quantity or accuracy from the tables, only
                                    // the editors' own defaults, and their checkbox is not set
                                    // here.
                                    TradeAccountSelectItem tsai1 = new TradeAccountSelectItem();
                                    tsai1.inventorID = tag2;
                                    tsai1.inventorName = tag3;
                                    tsai1.brokerID = tag1;
                                    tsai1.account = account_acc;
                                    tsai1.accountName = account_name;
                                    tsai1.accountType = account_type;
                                    // Status lookup mirrors the member path: the
                                    // dict_subBrokerAcc_status value wins over the stored status.
                                    string groupNameKey = MainContent.TradeAccountAPI.GetBrokerGroup(tag1);
                                    if (TradeAccount.dict_subBrokerAcc_status.ContainsKey(groupNameKey + "-" + tag2))
                                    {
                                        tsai1.status = TradeAccount.dict_subBrokerAcc_status[groupNameKey + "-" + tag2].ToString();
                                    }
                                    else
                                    {
                                        tsai1.status = account_status;
                                    }

                                    if (tsai1.status == "2")
                                    {
                                        tsai1.text4.Text = (Func.GetResource("SM.k143", "Logged in")).ToString();
                                    }
                                    else if (tsai1.status == "1")
                                    {
                                        tsai1.text4.Text = (Func.GetResource("SM.k145", "Logging in")).ToString();
                                    }
                                    else// status == "0"
                                    {
                                        tsai1.text4.Text = (Func.GetResource("SM.k144", "Not Logged in")).ToString();
                                    }

                                    string groupAccountType1 = Regex.Replace(tsai1.accountType, ".{1}", "$0/").Trim();
                                    if (!string.IsNullOrEmpty(groupAccountType1))
                                    {
                                        groupAccountType1 = groupAccountType1.Substring(0, groupAccountType1.Length - 1);
                                        groupAccountType1 = groupAccountType1.Replace("S", (Func.GetResource("SM.k118.S", "Stock")).ToString());
                                        groupAccountType1 = groupAccountType1.Replace("F", (Func.GetResource("SM.k118.F", "Future")).ToString());
                                        groupAccountType1 = groupAccountType1.Replace("O", (Func.GetResource("SM.k118.O", "Option")).ToString());
                                        tsai1.text5.Text = groupAccountType1;
                                        tsai1.text5.ToolTip = groupAccountType1;
                                    }

                                    tsai1.userAdd = userAdd;
                                    tsai1.GrpAcctOrdType = this.GrpAcctOrdType;

                                    //證券帳戶下單股數調整
                                    if (groupItem.m_account_type == "S")
                                    {
                                        // Stock groups raise a new row's default quantity to at
                                        // least 100 with the same minimum and step, but without
                                        // setting fixSize.
                                        if (tsai1.intUpDown_multiplier.Value < 100)
                                        {
                                            tsai1.intUpDown_multiplier.Value = 100;
                                        }
                                        tsai1.intUpDown_multiplier.Minimum = 100;
                                        tsai1.intUpDown_multiplier.Increment = 100;
                                    }

                                    this.stackPanel.Children.Add(tsai1);
                                }
                            }
                        }
                    }

                    // Runs after the panel is filled so the header reflects the new rows.
                    UpdateCheckAllStatus();
                    if (fixSize)
                    {
                        // Saving runs inside this dispatcher callback with bGoPreviousPage false,
                        // so the page stays open after the raised stock quantities are written.
                        SaveSetting(false);
                    }
                }
                catch (Exception ex1)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Static, so every instance shares it and it must be set before UpdateAccountInfo runs: 0
        /// selects the view-only list, 1 also writes the type header on save, and any other
        /// non-zero value is editable without the header.
        /// </summary>
        public static int userAdd = 0;

        /// <summary>
        /// Builds the rows only on the first Loaded; later Loaded events, such as when the page is
        /// shown again, keep the current rows and only refresh the quantity header text and
        /// accuracy column.
        /// </summary>
        void TradeAccountGroupModify_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    this.UpdateAccountInfo();
                }
                // Queued after the rebuild queued at the same priority, so it runs once the
                // rebuild has finished and sees the GrpAcctOrdType left by it.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    // Hidden by default; opened to 90 only for type "11" with accuracy enabled and
                    // decimal multipliers allowed (MultiplierOnlyInteger not "1").
                    col_Accuracy.Width = new GridLength(0);
                    if (text_multiple != null)
                    {
                        // The quantity header reads order shares for stock groups and order lots
                        // otherwise under "10", order multiplier under "11" and order parameter
                        // under "24"; any other type keeps the previous text.
                        if (GrpAcctOrdType == "10")
                        {
                            if (groupItem.m_account_type == "S")
                            {
                                text_multiple.Text = (Func.GetResource("SM.OrderQty_S", "下单股数")).ToString();
                            }
                            else
                            {
                                text_multiple.Text = (Func.GetResource("SM.OrderQty", "下单手数")).ToString();
                            }
                        }
                        else if (GrpAcctOrdType == "11")
                        {
                            text_multiple.Text = (Func.GetResource("SM.OrderMultiplier", "下单乘数")).ToString();

                            string MultiplierOnlyInteger = Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false);
                            if (EnableGroupAccountAccuracy == "1" && MultiplierOnlyInteger != "1")
                            {
                                col_Accuracy.Width = new GridLength(90);
                            }
                            else
                            {
                                col_Accuracy.Width = new GridLength(0);
                            }
                        }
                        else if (GrpAcctOrdType == "24")
                        {
                            text_multiple.Text = (Func.GetResource("SM.OrderParam", "下单參數")).ToString();
                        }
                    }
                }));
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// The back arrow leaves without saving; both branches call GoPreviousPage, which chooses
        /// the host.
        /// </summary>
        void image_back_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                GoPreviousPage();
            }
            else
            {
                GoPreviousPage();
            }
        }

        /// <summary>
        /// Shows MainContent.page10 in the active host: with window postfix "4" the all-settings
        /// window's Context or else the group window's border, under the newer manager layouts
        /// SystemSettingPage.self, and otherwise the main window's Context. With postfix "4" and
        /// neither window set, nothing changes.
        /// </summary>
        private void GoPreviousPage()
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null)
                    {
                        MainContent.allSettingWin.Context.Content = MainContent.page10;
                    }
                    else if (MainContent.tradeAccountGroupWin != null)
                    {
                        MainContent.tradeAccountGroupWin.border.Child = MainContent.page10;
                    }
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page10;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page10;
                }
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// Ticks the header only when no row is explicitly false; a row whose IsChecked is null
        /// counts as ticked, and an empty panel leaves the header ticked.
        /// </summary>
        public void UpdateCheckAllStatus()
        {
            try
            {
                bool all = true;
                foreach (var item in stackPanel.Children)
                {
                    // Every child is cast to TradeAccountSelectItem, so any other element in
                    // stackPanel throws and is logged, leaving the header unchanged.
                    if (((TradeAccountSelectItem)item).checkBox.IsChecked == false)
                    {
                        all = false;
                        break;
                    }
                }
                checkBox_all.IsChecked = all;
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex1.Message + System.Environment.NewLine + ex1.StackTrace);
            }
        }

        /// <summary>
        /// A left click released on whatever element this handler is attached to leaves the page
        /// without saving.
        /// </summary>
        void StackPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        /// <summary>
        /// Recomputes GrpAcctOrdType from the selected item's Tag and applies it to the hint,
        /// header columns and every row's columns and editors, then posts the header text update
        /// through MainContent.sync. When the combo is hidden, as in view mode, the type stays
        /// empty and only the hint is hidden.
        /// </summary>
        private void comboBox_GrpAcctOrdType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so a missing selection or Tag leaves the type empty instead of keeping
            // the previous one.
            GrpAcctOrdType = "";

            if (comboBox_GrpAcctOrdType.Visibility == Visibility.Visible)
            {
                if (comboBox_GrpAcctOrdType.SelectedItem != null)
                {
                    System.Windows.Controls.ComboBoxItem item = comboBox_GrpAcctOrdType.SelectedItem as System.Windows.Controls.ComboBoxItem;
                    if (item != null && item.Tag != null)
                    {
                        GrpAcctOrdType = item.Tag.ToString();
                    }
                }

                // The order-sequence radio buttons are hidden and shown again only for type "24".
                if (stackPanel_orderSequence != null)
                {
                    stackPanel_orderSequence.Visibility = Visibility.Collapsed;
                }

                // Types "23" and "24" show grid_info with a tooltip describing how a total
                // quantity is split across the accounts and in what order they are sent; other
                // types hide it.
                if (GrpAcctOrdType == "23")
                {
                    if (grid_info != null)
                    {
                        grid_info.Visibility = Visibility.Visible;
                        grid_info.ToolTip = (Func.GetResource("SM.ByExcessEquityRatio.ToolTip", "下单输入的手数为下单总数，每个账户的下单手数=下单总数*（每个账户可用资金/各个账号可用资金之和），资金帐号报单顺序依实时可用资金比由大到小依序送出。")).ToString();
                    }
                }
                else
                {
                    if (GrpAcctOrdType == "24")
                    {
                        if (stackPanel_orderSequence != null)
                        {
                            stackPanel_orderSequence.Visibility = Visibility.Visible;
                        }

                        if (grid_info != null)
                        {
                            grid_info.Visibility = Visibility.Visible;
                            grid_info.ToolTip = (Func.GetResource("SM.ByParam.ToolTip", "下单输入的手数为下单总数，每个账户的下单手数=下单总数*（每个账户设置的下单参数/各个账号设置參数之和），资金帐号报单顺序依參數比由大到小依序送出。")).ToString();
                        }
                    }
                    else
                    {
                        if (grid_info != null)
                        {
                            grid_info.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // Header widths use the same conditions as in UpdateAccountInfo, so both paths
                // leave the header in the same state for a given type.
                if (userAdd == 0 || GrpAcctOrdType == "23")
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[7].Width = new GridLength(0);
                    }
                }
                else
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[7].Width = new GridLength(70);
                    }
                }
                if (GrpAcctOrdType == "23")
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[5].Width = new GridLength(0);
                    }
                }
                else
                {
                    if (grid2 != null)
                    {
                        grid2.ColumnDefinitions[5].Width = new GridLength(70);
                    }
                }
                // Each row receives the new type and the same column rules as the header, so
                // header and row columns stay aligned.
                if (stackPanel != null)
                {
                    foreach (TradeAccountSelectItem item in stackPanel.Children)
                    {
                        item.GrpAcctOrdType = GrpAcctOrdType;

                        if (userAdd == 0 || GrpAcctOrdType == "23")
                        {
                            item.col_orderSequence.Width = new GridLength(0);
                        }
                        else
                        {
                            item.col_orderSequence.Width = new GridLength(70);
                        }
                        if (GrpAcctOrdType == "23")
                        {
                            item.col_multiplier.Width = new GridLength(0);
                        }
                        else
                        {
                            item.col_multiplier.Width = new GridLength(70);
                        }

                        // Type "11" shows the integer editor when MultiplierOnlyInteger is "1" and
                        // the decimal editor otherwise, matching the editor SaveSetting reads;
                        // every other type shows the integer editor.
                        if (GrpAcctOrdType == "11")
                        {
                            string MultiplierOnlyInteger = Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false);
                            if (EnableGroupAccountAccuracy == "1" && MultiplierOnlyInteger != "1")
                            {
                                item.col_Accuracy.Width = new GridLength(90);
                            }
                            else
                            {
                                item.col_Accuracy.Width = new GridLength(0);
                            }

                            if (MultiplierOnlyInteger == "1")
                            {
                                item.intUpDown_multiplier.Visibility = Visibility.Visible;
                                item.intUpDown_multiplier2.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                item.intUpDown_multiplier.Visibility = Visibility.Collapsed;
                                item.intUpDown_multiplier2.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            item.intUpDown_multiplier.Visibility = Visibility.Visible;
                            item.intUpDown_multiplier2.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // MainContent.sync.Post queues the update instead of running it inline; it repeats
                // the Loaded handler's header text and accuracy-column logic for the new type.
                MainContent.sync.Post(new SendOrPostCallback(_ =>
                {
                    if (col_Accuracy != null)
                    {
                        col_Accuracy.Width = new GridLength(0);
                        if (text_multiple != null)
                        {
                            if (GrpAcctOrdType == "10")
                            {
                                if (groupItem.m_account_type == "S")
                                {
                                    text_multiple.Text = (Func.GetResource("SM.OrderQty_S", "下单股数")).ToString();
                                }
                                else
                                {
                                    text_multiple.Text = (Func.GetResource("SM.OrderQty", "下单手数")).ToString();
                                }
                            }
                            else if (GrpAcctOrdType == "11")
                            {
                                text_multiple.Text = (Func.GetResource("SM.OrderMultiplier", "下单乘数")).ToString();

                                string MultiplierOnlyInteger = Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false);
                                if (EnableGroupAccountAccuracy == "1" && MultiplierOnlyInteger != "1")
                                {
                                    col_Accuracy.Width = new GridLength(90);
                                }
                                else
                                {
                                    col_Accuracy.Width = new GridLength(0);
                                }
                            }
                            else if (GrpAcctOrdType == "24")
                            {
                                text_multiple.Text = (Func.GetResource("SM.OrderParam", "下单參數")).ToString();
                            }
                        }
                    }
                }), null);
            }
            else
            {
                if (grid_info != null)
                {
                    grid_info.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Stores the clicked button's Tag as the margin flag; it is only written out when the type
        /// is "24". A sender that is not a RadioButton or has no Tag throws and is logged through
        /// Logger.
        /// </summary>
        private void radioBtn_sequence_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rdBtn = sender as RadioButton;
                IsOrderByMargin = rdBtn.Tag.ToString();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Per-instance flag cleared by the first Loaded, so rows are built once per control unless
        /// reset or the order path calls UpdateAccountInfo again.
        /// </summary>
        bool isFirstLoad = true;
    }
}
