/*
 * Handles user events for the risk-setting panel. Choosing an account in comboBox_account rebuilds
 * listBox_product from TradeAccount.dict_tradeAlertSymbolList and calls LoadSetting, while the '+'
 * entry opens a picker for adding an account. The field select_broker_acc, set on account
 * selection, links the account combo to product removal, and DeleteSymbol clears a symbol from the
 * shared TradeAccount and Setting stores before queueing a config save. Reload rebuilds the
 * account list from TradeAccount.list_tradeAlertAccount, restores the previous choice and prunes
 * RiskSetting.ini sections for accounts no longer listed. Integer up-down controls forward edits
 * to ConfirmChange, gated by version and show flags, and three of them warn through DialogWindow
 * when typed values leave their bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using APPManager;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using TCTradeAccountAPILib;

using static I4Framework.Define;
using I4Framework;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {

        #region Event

        /// <summary>
        /// Runs on every selection change, including changes this code makes itself. Setting
        /// SelectedIndex below re-enters this handler, so picking an account in the '+' dialog ends
        /// up in the else branch with that account's tag.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {


                // Reload sets SelectedIndex to -1 before rebuilding the list, which raises this
                // event with no selected item; returning here keeps that pass from touching the
                // product list.
                if (comboBox_account.SelectedItem == null)
                {
                    return;
                }

                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem select_item = comboBox_account.SelectedItem as ComboBoxItem;
                    if (select_item != null)
                    {
                        if (select_item.Tag != null)
                        {
                            // Stores into the shared field that btn_remove_Click later passes to
                            // DeleteSymbol; if the item has no Tag, the field keeps the previous
                            // account.
                            select_broker_acc = select_item.Tag.ToString();
                        }
                    }

                    // '+' is the entry for adding an account, not a real account: it opens the
                    // picker modally and then moves the selection onto a real item.
                    if (select_broker_acc == "+")
                    {
                        SelectTradeAlertAccountWindow new_win = new SelectTradeAlertAccountWindow();
                        Window parent = Window.GetWindow(this);
                        if (parent != null)
                        {
                            new_win.Owner = parent;
                        }
                        // ShowDialog blocks until the picker closes, so DialogResult is final when
                        // it is read below.
                        new_win.ShowDialog();
                        if (new_win.DialogResult.HasValue)
                        {
                            if (new_win.DialogResult.Value)
                            {
                                if (string.IsNullOrEmpty(new_win.select_broker_acc) == false)
                                {
                                    // Looks for an existing combo entry whose Tag matches the
                                    // picked account, so the same account is not added twice.
                                    int select_acc_index = -1;
                                    foreach (Object cobj in comboBox_account.Items)
                                    {
                                        ComboBoxItem cb = cobj as ComboBoxItem;
                                        if (cb != null)
                                        {
                                            if (cb.Tag.ToString() == new_win.select_broker_acc)
                                            {
                                                select_acc_index = comboBox_account.Items.IndexOf(cobj);
                                                break;
                                            }
                                        }
                                    }

                                    if (select_acc_index < 0)
                                    {
                                        ComboBoxItem new_cb = new ComboBoxItem();
                                        new_cb.Content = new_win.select_account_name;
                                        new_cb.Tag = new_win.select_broker_acc;

                                        // Inserting at Count - 1 puts the new account just ahead
                                        // of the last entry. Example: items [ALL, A, +] give Count
                                        // 3, so the new item goes to index 2, yielding [ALL, A,
                                        // new, +], and index 2 is selected.
                                        select_acc_index = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(select_acc_index, new_cb);
                                        comboBox_account.SelectedIndex = select_acc_index;
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = select_acc_index;
                                    }
                                }
                                else
                                {
                                    // An accepted dialog with no account, or a cancelled one
                                    // below, falls back to the first entry so '+' does not stay
                                    // selected.
                                    comboBox_account.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // Clears the selection before removing items so that no removed item stays
                        // selected.
                        listBox_product.SelectedIndex = -1;
                        // ToList takes a snapshot, because removing from Items while enumerating
                        // Items itself would throw. Only the fixed group entries (ALL, FUTURE,
                        // OPTION, STOCK and an empty tag) survive, and every per-symbol entry from
                        // the previous account is dropped.
                        foreach (ListBoxItem cb in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            if (cb.Tag.ToString() != "ALL" && cb.Tag.ToString() != "" && cb.Tag.ToString() != "FUTURE" && cb.Tag.ToString() != "OPTION" && cb.Tag.ToString() != "STOCK")
                            {
                                listBox_product.Items.Remove(cb);
                            }
                        }

                        // Selects the first kept entry; the account's symbols are then appended
                        // after the group entries.
                        listBox_product.SelectedIndex = 0;

                        #region 把全部商品清單都上去

                        // Accounts with no entry in dict_tradeAlertSymbolList show only the group
                        // entries.
                        if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            foreach (string symbol in TradeAccount.dict_tradeAlertSymbolList[select_broker_acc])
                            {
                                // A linear search by Tag skips symbols already present, so a
                                // symbol listed twice, or one that matches a group tag, is shown
                                // once.
                                int select_symbol_index = -1;
                                foreach (ListBoxItem cb in listBox_product.Items)
                                {
                                    if (cb.Tag.ToString() == symbol)
                                    {
                                        select_symbol_index = listBox_product.Items.IndexOf(cb);
                                        break;
                                    }
                                }

                                if (select_symbol_index < 0)
                                {
                                    ListBoxItem cb_new = new ListBoxItem();
                                    cb_new.Content = symbol;
                                    // The display text falls back to the raw symbol when
                                    // Common.dict_product_name has no name for it; the Tag always
                                    // keeps the symbol code.
                                    if (Common.dict_product_name.ContainsKey(symbol))
                                    {
                                        cb_new.Content = Common.dict_product_name[symbol];
                                    }
                                    cb_new.Tag = symbol;
                                    listBox_product.Items.Add(cb_new);
                                }
                            }
                        }

                        #endregion

                        // Runs after the product list is rebuilt, so it sees the new account's
                        // symbols with the selection at index 0.
                        LoadSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every handler here logs the message and stack trace and swallows the exception,
                // so a failure midway leaves the lists in whatever partial state they had reached.
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the account combo from TradeAccount.list_tradeAlertAccount and tries to keep
        /// the current selection. The local select_broker_acc hides the field of the same name,
        /// which is left for the SelectionChanged handler to update.
        /// </summary>
        public void Reload()
        {
            try
            {
                string select_broker_acc = "";
                if (comboBox_account.SelectedIndex != -1)
                {
                    select_broker_acc = (comboBox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                }

                // Deselects before removal; the SelectionChanged handler returns early on the null
                // item this produces.
                comboBox_account.SelectedIndex = -1;

                foreach (ComboBoxItem cb in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    // Keeps only the ALL and '+' entries; each account entry is rebuilt from
                    // scratch below.
                    if (cb.Tag.ToString() != "ALL" && cb.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(cb);
                    }
                }
                #region 把所有的群賣帳號塞上AccountCombo

                foreach (string broker_acc_id in TradeAccount.list_tradeAlertAccount)
                {
                    // Blank IDs and ALL are skipped because ALL already has its own fixed entry.
                    if (broker_acc_id.Trim() != "" && broker_acc_id.Trim() != "ALL")
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Tag = broker_acc_id;
                        if (TradeAccount.dict_showName.ContainsKey(broker_acc_id))
                        {
                            cbi.Content = TradeAccount.dict_showName[broker_acc_id];
                        }
                        else
                        {
                            // Without a show name, the label is the ID minus its first
                            // dash-separated part. For example '123-ABC' splits into ['123',
                            // 'ABC'], and Replace removes '123-' to show 'ABC'. Replace removes
                            // every occurrence of that prefix, not only the leading one, and an ID
                            // with no dash is shown unchanged.
                            string[] data_array = broker_acc_id.Split('-');
                            if (data_array.Length != 0)
                            {
                                cbi.Content = broker_acc_id.Replace(data_array[0] + "-", "");
                            }
                            else
                            {
                                cbi.Content = broker_acc_id;
                            }
                        }
                        // Inserting before the last item keeps whatever item is last at the end of
                        // the list, after every account added here.
                        comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, cbi);
                    }
                }

                #endregion

                // Reselecting the previous account by Tag fires SelectionChanged, which reloads
                // its products. The method returns there, so the fallback and the cleanup call
                // below run only when that account is gone or nothing was selected.
                foreach (ComboBoxItem cb in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (cb.Tag.ToString() == select_broker_acc)
                    {
                        comboBox_account.SelectedItem = cb;
                        return;
                    }
                }

                comboBox_account.SelectedIndex = 0;
                // Runs after the list is rebuilt and prunes stored settings for accounts missing
                // from list_tradeAlertAccount.
                AutoDeleteNotExistAccountSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Treats each INI section name as an account ID. Sections whose IDs are no longer in
        /// TradeAccount.list_tradeAlertAccount are written with a null key and value and dropped
        /// from dict_account_setting2. The ALL section is always kept, and a null result from
        /// ReadSections skips the loop.
        /// </summary>
        public void AutoDeleteNotExistAccountSetting()
        {   // 清除多餘的群賣設定檔. 已不存在的帳號
            try
            {
                // The path is Prop.AppRootPath concatenated with the file name, with no separator
                // added, so AppRootPath has to end with one already.
                string user_config_path_risk = Prop.AppRootPath + "RiskSetting.ini";
                string[] accounts = Util.ReadSections(user_config_path_risk);
                if (accounts != null)
                {
                    foreach (string account in accounts)
                    {
                        if (account == "ALL")
                        {
                            continue;
                        }
                        if (TradeAccount.list_tradeAlertAccount.Contains(account) == false)
                        {
                            Util.WriteString(account, null, null, user_config_path_risk);
                            dict_account_setting2.Remove(account);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each control change is forwarded to ConfirmChange with a key that names the setting that
        /// changed.
        /// </summary>
        private void intUpDown_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Interval");
        }

        private void intUpDown_frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Frequency");
        }

        private void intUpDown_trades_alert_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // In the TW version this setting reacts only when its ShowSetting flag is "1"; in
            // other versions every change is forwarded. The same gate is used for TradesBlock,
            // OpenLimit and MaxQty.
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
            {
                ConfirmChange("TradeAlert_TradesAlert");
            }

        }

        private void intUpDown_trades_block_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
            {
                ConfirmChange("TradeAlert_TradesBlock");
            }

        }

        private void intUpDown_open_limit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
            {
                ConfirmChange("TradeAlert_OpenLimit");
            }

        }

        private void intUpDown_oc_delay_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This control and the OC, place and cancel controls that follow react only outside
            // the TW version, and no show flag can enable them there.
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime");
            }

        }

        private void IntUpDown_maxQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
            {
                ConfirmChange("TradeAlert_MaxQty");
            }
        }

        private void IntUpDown_oc_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval");
            }
        }

        private void IntUpDown_place_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        private void IntUpDown_place_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        private void IntUpDown_cancel_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        private void IntUpDown_cancel_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        /// <summary>
        /// Reuses RiskSettingProductSelectWindow.self when it exists instead of creating a second
        /// picker. m_type is reset to 0 on every open, so a reused window does not keep an earlier
        /// mode.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow new_win = null;
                if (RiskSettingProductSelectWindow.self == null)
                {
                    new_win = new RiskSettingProductSelectWindow(1);
                }
                else
                {
                    new_win = RiskSettingProductSelectWindow.self;
                }
                new_win.m_type = 0;
                Window parent = Window.GetWindow(this);
                new_win.parent_win = parent;
                // Owner and parent_win both point to the window that hosts this control, and
                // ShowDialog blocks until the picker closes.
                new_win.Owner = parent; 
                new_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Group entries and the empty tag cannot be removed; only individual symbols reach
                // DeleteSymbol.
                if (select_symbol == "" || select_symbol == "ALL" || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK")
                {
                    return;
                }

                // remove_index selects the entry just above the removed one. Example: removing the
                // item at index 5 selects index 4. Removing index 0 gives -1, which falls back to
                // 0, and if nothing matched the index stays 0.
                int remove_index = 0;

                foreach (ListBoxItem cb in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (cb.Tag.ToString() == select_symbol)
                    {
                        remove_index = listBox_product.Items.IndexOf(cb) - 1;
                        listBox_product.Items.Remove(cb);
                    }
                }

                // Runs even if no list item matched, and clears the symbol from every store for
                // the account held in select_broker_acc.
                DeleteSymbol(select_broker_acc, select_symbol);

                if (remove_index >= 0)
                {
                    listBox_product.SelectedIndex = remove_index;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Removes a symbol for one account from four stores in turn (trade alert items, order
        /// security items, the account's symbol list and the local dict_account_setting) and then
        /// queues a config save. An account or symbol missing from a store is simply skipped for
        /// that store.
        /// </summary>
        private void DeleteSymbol(string broker_acc, string symbol)
        {
            try
            {
                if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    var remove_list = new List<TradeAlertItem>();
                    // Each match is deleted through TradeAccount.self first, then collected and
                    // removed from the cached list after the loop, because removing from the list
                    // while enumerating it would break the foreach.
                    foreach (TradeAlertItem tai in TradeAccount.dict_tradeAlertItem[broker_acc])
                    {
                        if (tai.Symbol == symbol)
                        {
                            TradeAccount.self.DeleteTradeAlertItem(tai);
                            remove_list.Add(tai);
                        }
                    }

                    foreach (TradeAlertItem tai in remove_list)
                    {
                        TradeAccount.dict_tradeAlertItem[broker_acc].Remove(tai);
                    }
                }
                if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    var remove_list = new List<OrderSecurityItem>();
                    foreach (OrderSecurityItem tai in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (tai.Symbol == symbol)
                        {
                            // Each security item is logged by AlertID before it is deleted.
                            Func.SystemLogger(LogStatus.INFO, this, "[DeleteSymbol] DeleteOrderSecurity AlertID=" + tai.AlertID);
                            TradeAccount.self.DeleteOrderSecurity(tai);
                            remove_list.Add(tai);
                        }
                    }

                    foreach (OrderSecurityItem tai in remove_list)
                    {
                        Setting.dict_orderSecurityItem[broker_acc].Remove(tai);
                    }
                }

                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc))
                {
                    if (TradeAccount.dict_tradeAlertSymbolList[broker_acc].Contains(symbol))
                    {
                        TradeAccount.dict_tradeAlertSymbolList[broker_acc].Remove(symbol);
                    }
                }

                if (dict_account_setting.ContainsKey(broker_acc))
                {
                    if (dict_account_setting[broker_acc].ContainsKey(symbol))
                    {
                        dict_account_setting[broker_acc].Remove(symbol);
                    }
                }

                // Queues a save of the updated settings, and runs even when no store held the
                // symbol.
                AddSetUserConfigQueue();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Dispatches on the text of Group and ignores any other group. A null Group or MsgData
        /// throws, and the catch block logs it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddRiskProduct")
                {
                    // MsgData is 'code,name': the first field becomes the Tag and lookup key, the
                    // second the display text. Example: 'ABC,Alpha' selects an existing ABC entry
                    // or adds one showing 'Alpha'. A payload with no comma works only when the
                    // code is already listed; otherwise data_array[1] is out of range and the
                    // error is logged.
                    string[] data_array = MsgData.ToString().Split(',');
                    int select_symbol_index = -1;
                    foreach (ListBoxItem cb in listBox_product.Items)
                    {
                        if (cb.Tag.ToString() == data_array[0])
                        {
                            select_symbol_index = listBox_product.Items.IndexOf(cb);
                            break;
                        }
                    }
                    if (select_symbol_index >= 0)
                    {
                        listBox_product.SelectedIndex = select_symbol_index;
                    }
                    else
                    {
                        ListBoxItem cb = new ListBoxItem();
                        cb.Content = data_array[1];
                        cb.Tag = data_array[0];
                        listBox_product.Items.Add(cb);
                        listBox_product.SelectedItem = cb;
                    }
                }
                else if (Group.ToString() == "APPM_RemoveAllAccountItem")
                {
                    // Works on a snapshot so entries can be removed inside the loop. Entries
                    // tagged '+', ALL or empty, and those with no Tag, are kept. The selection
                    // then returns to the first entry, which fires SelectionChanged.
                    foreach (Object cobj in comboBox_account.Items.Cast<Object>().ToList())
                    {
                        ComboBoxItem cb = cobj as ComboBoxItem;
                        if (cb != null)
                        {
                            if (cb.Tag != null)
                            {
                                string tag = cb.Tag.ToString();
                                if (tag != "+" && tag != "ALL" && tag != "")
                                {
                                    comboBox_account.Items.Remove(cobj);
                                }
                            }
                        }
                    }
                    comboBox_account.SelectedIndex = 0;
                }
                else if (Group.ToString() == "APPM_RemoveAllSymbolItem")
                {
                    // Strips every per-symbol entry, keeping the same group entries that the
                    // account switch keeps, then selects the first one.
                    foreach (ListBoxItem cbi in listBox_product.Items.Cast<ListBoxItem>().ToList())
                    {
                        if (cbi.Tag.ToString() != "ALL"
                            && cbi.Tag.ToString() != "FUTURE"
                            && cbi.Tag.ToString() != "OPTION"
                            && cbi.Tag.ToString() != "STOCK"
                            && cbi.Tag.ToString() != "")
                        {
                            listBox_product.Items.Remove(cbi);
                        }
                    }
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On Enter, a typed value below the control's Minimum opens a warning with [VALUE]
        /// replaced by that minimum. The handler only warns: the key is not marked handled and the
        /// text stays as typed. Text that does not parse as an integer is ignored.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {

                    int value = 0;
                    if (Int32.TryParse(intUpDown_oc_interval.Text, out value))
                    {
                        
                        if (value < intUpDown_oc_interval.Minimum)
                        {
                            DialogWindow new_win = new DialogWindow(DWType.Risk_value_small_error, true);
                            new_win.text3.Text = new_win.text3.Text.Replace("[VALUE]", intUpDown_oc_interval.Minimum.ToString());
                            Window parent = Window.GetWindow(this);
                            if (parent != null)
                            {
                                new_win.Owner = parent;
                            }
                            new_win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same Enter check as the OC interval control, but against Maximum, and it uses the
        /// too-big dialog type.
        /// </summary>
        private void IntUpDown_place_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {

                    int value = 0;
                    if (Int32.TryParse(intUpDown_place_count.Text, out value))
                    {

                        if (value > intUpDown_place_count.Maximum)
                        {
                            DialogWindow new_win = new DialogWindow(DWType.Risk_value_big_error, true);
                            new_win.text3.Text = new_win.text3.Text.Replace("[VALUE]", intUpDown_place_count.Maximum.ToString());
                            Window parent = Window.GetWindow(this);
                            if (parent != null)
                            {
                                new_win.Owner = parent;
                            }
                            new_win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The cancel-count version of the place-count Enter check; it warns when the typed value
        /// exceeds Maximum.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int value = 0;
                    if (Int32.TryParse(intUpDown_cancel_count.Text, out value))
                    {

                        if (value > intUpDown_cancel_count.Maximum)
                        {
                            DialogWindow new_win = new DialogWindow(DWType.Risk_value_big_error, true);
                            new_win.text3.Text = new_win.text3.Text.Replace("[VALUE]", intUpDown_cancel_count.Maximum.ToString());
                            Window parent = Window.GetWindow(this);
                            if (parent != null)
                            {
                                new_win.Owner = parent;
                            }
                            new_win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Repeats the Enter-key minimum check when focus is leaving the control, so leaving
        /// without pressing Enter also warns.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {

                int value = 0;
                if (Int32.TryParse(intUpDown_oc_interval.Text, out value))
                {

                    if (value < intUpDown_oc_interval.Minimum)
                    {
                        DialogWindow new_win = new DialogWindow(DWType.Risk_value_small_error, true);
                        new_win.text3.Text = new_win.text3.Text.Replace("[VALUE]", intUpDown_oc_interval.Minimum.ToString());
                        Window parent = Window.GetWindow(this);
                        if (parent != null)
                        {
                            new_win.Owner = parent;
                        }
                        new_win.ShowDialog();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Focus-leaving version of the place-count maximum check, with the same dialog and [VALUE]
        /// substitution.
        /// </summary>
        private void IntUpDown_place_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {

                int value = 0;
                if (Int32.TryParse(intUpDown_place_count.Text, out value))
                {

                    if (value > intUpDown_place_count.Maximum)
                    {
                        DialogWindow new_win = new DialogWindow(DWType.Risk_value_big_error, true);
                        new_win.text3.Text = new_win.text3.Text.Replace("[VALUE]", intUpDown_place_count.Maximum.ToString());
                        Window parent = Window.GetWindow(this);
                        if (parent != null)
                        {
                            new_win.Owner = parent;
                        }
                        new_win.ShowDialog();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Focus-leaving version of the cancel-count maximum check; unparsable text is ignored here
        /// as well.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {

                int value = 0;
                if (Int32.TryParse(intUpDown_cancel_count.Text, out value))
                {

                    if (value > intUpDown_cancel_count.Maximum)
                    {
                        DialogWindow new_win = new DialogWindow(DWType.Risk_value_big_error, true);
                        new_win.text3.Text = new_win.text3.Text.Replace("[VALUE]", intUpDown_cancel_count.Maximum.ToString());
                        Window parent = Window.GetWindow(this);
                        if (parent != null)
                        {
                            new_win.Owner = parent;
                        }
                        new_win.ShowDialog();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
