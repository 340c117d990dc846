/*
 * Edits commission rules per trading account and product, stores them in CommissionSetting.ini
 * with CommissionSetting_default.ini as a fallback, and sends each rule to TCore as a "Commission"
 * JSON command through SetGeneralService("TRADE.SETDATA"). Choosing an account rebuilds the
 * product list from both ini files. Choosing a product calls LoadSetting, which parses a
 * nine-field colon-separated rule string into settingData, the bound DataContext. SetToTCore does
 * the reverse: it formats settingData into the same string, sends it and writes it under the
 * account's section and the product's key. The select_* fields carry the current selection between
 * the handlers, and isLoading keeps SetToTCore from sending while LoadSetting fills settingData.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// CommissionSetting.xaml 的互動邏輯
    /// </summary>
    public partial class CommissionSetting : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it.
        /// </summary>
        public static CommissionSetting self;

        /// <summary>
        /// True only while LoadSetting copies stored values into settingData. SetToTCore returns at
        /// once while it is set, so the partly loaded values are not sent back or saved.
        /// </summary>
        bool isLoading = false;

        /// <summary>
        /// Bound as the DataContext. LoadSetting writes parsed rule fields into it, and SetToTCore
        /// reads the same properties back to build the rule string.
        /// </summary>
        CommissionSettingData settingData = new CommissionSettingData();

        public CommissionSetting()
        {
            InitializeComponent();

            self = this;

            // Bindings in the XAML resolve against settingData, so values written by LoadSetting
            // appear in the controls without further code.
            this.DataContext = settingData;

            // The three registrations are handled in OnFrameworkMessageEx, which tells them apart
            // by the Group string.
            Func.RegisterMessage(this, "APPM_AddCommissionProduct", false);
            // A restore of the default settings empties the account and product lists.
            Func.RegisterMessage(this, "APPM_RemoveAllAccountItem", false);
            Func.RegisterMessage(this, "APPM_RemoveAllSymbolItem", false);

            // The right-hand border gets a white background, grey border and rounded corners only
            // when MainWindowPostfix is "4" and the extended resources are not "Dark". In every
            // other case the XAML styling is left as it is.
            if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
            {
                border_right.Background = Brushes.White;
                border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                border_right.CornerRadius = new CornerRadius(3);
            }
        }

        /// <summary>
        /// The finalizer removes every message registration held for this control when the object
        /// is collected.
        /// </summary>
        ~CommissionSetting()
        {
            Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// 依 CommissionSetting.ini 載入帳號內容。
        /// </summary>
        public void LoadAccounts()
        {
            // Every ini section name is a broker-account key. LoadAccounts turns each section into
            // one ComboBoxItem whose Tag holds the full key.
            string file = Prop.AppRootPath + "CommissionSetting.ini";

            if (System.IO.File.Exists(file))
            {

                string[] sections = TCoreAPI.Util.ReadSections(file);
                if (sections != null)
                {
                    foreach (string broker_account in sections)
                    {
                        // Blank sections and the "ALL" section are skipped, so neither adds a
                        // second item beside the list's own entries.
                        if (broker_account.Trim() != "" && broker_account.Trim() != "ALL")
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Tag = broker_account;

                            // A display name from TradeAccount.dict_showName is preferred.
                            // Otherwise the text before the first dash is stripped: "B1-12345"
                            // splits to ["B1","12345"], and removing "B1-" leaves "12345".
                            if (TradeAccount.dict_showName.ContainsKey(broker_account))
                            {
                                item.Content = TradeAccount.dict_showName[broker_account];
                            }
                            else
                            {
                                string[] parts = broker_account.Split('-');
                                if (parts.Length > 0)
                                {
                                    item.Content = broker_account.Replace(parts[0] + "-", "");
                                }
                                else
                                {
                                    item.Content = broker_account;
                                }
                            }

                            // Inserting at Count - 1 keeps the current last item at the end of the
                            // list. This requires at least one item to be in the list already.
                            comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, item);
                        }
                    }
                }
            }
        }

        #region OnFrameworkMessageEx

        /// <summary>
        /// Handles the three registered framework messages. Any exception, including one caused by
        /// malformed MsgData, is caught here and ignored, so a bad message changes nothing further.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddCommissionProduct")
                {
                    // MsgData is expected as "symbol,display name": parts[0] becomes the item Tag
                    // and parts[1] its text. Without a comma, parts[1] throws and the catch below
                    // drops the message.
                    string[] parts = MsgData.ToString().Split(',');

                    int index = -1;
                    foreach (ListBoxItem item in listBox_product.Items)
                    {
                        if (item.Tag.ToString() == parts[0])
                        {
                            index = listBox_product.Items.IndexOf(item);
                            break;
                        }
                    }

                    // If the product is already listed, it is only selected, and the selection
                    // handler loads its stored rule.
                    if (index >= 0)
                    {
                        listBox_product.SelectedIndex = index;
                    }
                    else
                    {
                        // A new product is added and selected before SetToTCore runs. Selecting it
                        // sets select_symbol through listBox_product_SelectionChanged, so the
                        // current settingData is sent and saved under the new symbol rather than
                        // the previous one.
                        ListBoxItem item = new ListBoxItem();
                        item.Content = parts[1];
                        item.Tag = parts[0];
                        listBox_product.Items.Add(item);
                        listBox_product.SelectedItem = item;

                        SetToTCore();
                    }

                }
                else if (Group.ToString() == "APPM_RemoveAllAccountItem")
                {

                    // The items are copied to a list first, so removing entries does not change
                    // the collection being enumerated. Entries tagged "+", "ALL" or "", entries
                    // with a null Tag and entries that are not ComboBoxItems all stay.
                    foreach (var item in comboBox_account.Items.Cast<object>().ToList())
                    {
                        var combo_item = item as ComboBoxItem;
                        if (combo_item != null)
                        {
                            if (combo_item.Tag != null)
                            {
                                string broker_account = combo_item.Tag.ToString();
                                if (broker_account != "+" && broker_account != "ALL" && broker_account != "")
                                {
                                    comboBox_account.Items.Remove(item);
                                }
                            }
                        }


                    }

                    // Reselecting the first entry raises comboBox_account_SelectionChanged, which
                    // rebuilds the product list for that entry.
                    comboBox_account.SelectedIndex = 0;

                }
                else if (Group.ToString() == "APPM_RemoveAllSymbolItem")
                {
                    //移除未建立風控的項目
                    foreach (var item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                    {
                        // Only the fixed entries stay: "ALL", the FUTURE, OPTION and STOCK
                        // categories, and an empty tag. Every product added later is removed from
                        // the list.
                        if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "FUTURE" && item.Tag.ToString() != "OPTION" && item.Tag.ToString() != "STOCK" && item.Tag.ToString() != "")
                        {
                            listBox_product.Items.Remove(item);
                        }
                    }

                    // Selecting index 0 makes listBox_product_SelectionChanged reload the rule for
                    // the first fixed entry.
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {

            }

        }

        #endregion

        #region grid_product

        /// <summary>
        /// Opens the product picker as a modal dialog. A single picker instance kept in
        /// RiskSettingProductSelectWindow.self4 is reused when it exists.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string orderExchange = "";
                // For "ALL" or an account without an entry in dict_orderExchange, the exchange
                // stays empty.
                if (select_broker_acc != "ALL" && TradeAccount.dict_orderExchange.ContainsKey(select_broker_acc))
                {
                    orderExchange = TradeAccount.dict_orderExchange[select_broker_acc];
                }

                RiskSettingProductSelectWindow self = null;
                if (RiskSettingProductSelectWindow.self4 == null)
                {
                    self = new RiskSettingProductSelectWindow(4);
                    self.orderExchange = orderExchange;
                }
                else
                {
                    self = RiskSettingProductSelectWindow.self4;

                    // The picker's symbol classification is reloaded only when the exchange
                    // differs from the one it was last opened with. Reopening it for the same
                    // exchange keeps its current list.
                    if (self.orderExchange != orderExchange)
                    {
                        self.orderExchange = orderExchange;
                        self.GetSymbolClassification("", "", "", "", "");
                    }
                }

                // The owner is set to the window hosting this control, and ShowDialog blocks until
                // the picker closes.
                Window parent_win = Window.GetWindow(this);
                self.parent_win = parent_win;
                self.Owner = parent_win;
                self.ShowDialog();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the selected product from the list, clears its rule in TCore and the ini, and
        /// then selects a neighbouring entry.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //全部以及分類不能刪除
                if (select_symbol == "" || select_symbol == "ALL" || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK")
                {
                    return;
                }

                int index = 0;
                // The matching item's position minus one is remembered so the entry above it can
                // be selected afterwards. For example, removing the item at index 5 selects index
                // 4.
                foreach (var item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (item.Tag.ToString() == this.select_symbol)
                    {
                        index = listBox_product.Items.IndexOf(item) - 1;
                        listBox_product.Items.Remove(item);
                    }
                }

                // If the removal cleared the selection, listBox_product_SelectionChanged returned
                // on the null item and left select_symbol unchanged. That is why the removed
                // symbol can still be passed here.
                DeleteSymbol(this.select_broker_acc, this.select_symbol);

                // An index of -1 happens when the removed item was first. The index stays 0 when
                // nothing matched. Both cases fall back to the first entry.
                if (index >= 0)
                {
                    listBox_product.SelectedIndex = index;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Deletes the selected account's stored rules and removes it from the combo box. Selecting
        /// index 0 afterwards reloads the product list for the first entry.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = this.comboBox_account.SelectedItem;
                ComboBoxItem combo_item = selectedItem as ComboBoxItem;
                if (combo_item != null)
                {
                    string broker_account = combo_item.Tag.ToString();

                    // DeleteAccount runs before the item is removed, while select_broker and
                    // select_acc still describe this account. DeleteSymbol builds its TCore
                    // message from those fields.
                    DeleteAccount(broker_account);

                    comboBox_account.Items.Remove(selectedItem);
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears every symbol key stored under broker_acc, both in TCore and in the ini, and then
        /// writes the section itself with a null key and value.
        /// </summary>
        private void DeleteAccount(string broker_acc)
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "[DeleteAccount] broker_acc=" + broker_acc);

                string configFn = Prop.AppRootPath + "CommissionSetting.ini";

                // ReadKeys gives the symbols stored under the account section. A null result skips
                // the per-symbol clearing but still writes the section.
                string[] symbols = TCoreAPI.Util.ReadKeys(broker_acc, configFn);

                if (symbols != null)
                {

                    foreach (string symbol in symbols)
                    {
                        // DeleteSymbol takes BrokerID and Account for the TCore message from the
                        // current selection. broker_acc only chooses the ini section, so the two
                        // agree only when broker_acc is the selected account.
                        DeleteSymbol(broker_acc, symbol);
                    }
                }

                TCoreAPI.Util.WriteString(broker_acc, null, null, configFn, "utf-8");
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Sends a Commission command with an empty Value for the symbol, then writes the symbol's
        /// key in the broker_acc section with a null value.
        /// </summary>
        private void DeleteSymbol(string broker_acc, string symbol)
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "[DeleteSymbol] broker_acc=" + broker_acc + " symbol=" + symbol);

                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject()
                {
                    ["Cmd"] = "Commission",
                    ["BrokerID"] = this.select_broker,
                    ["Account"] = this.select_acc,
                    ["Symbol"] = symbol,
                    ["Value"] = ""
                };

                // Formatting.None gives a single-line JSON string, the same form SetToTCore and
                // PreSendToTCore send.
                string val = json.ToString(Newtonsoft.Json.Formatting.None);

                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", val);

                TCoreAPI.Logger.Debug(this, "[DeleteSymbol] SetGeneralService TRADE.SETDATA Val=" + val);

                string configFn = Prop.AppRootPath + "CommissionSetting.ini";
                
                TCoreAPI.Util.WriteString(broker_acc, symbol, null, configFn, "utf-8");
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// select_symbol is the Tag of the selected product entry, or "" before any product is
        /// chosen. LoadSetting and SetToTCore both return early while it is empty.
        /// </summary>
        string select_symbol = "";
        /// <summary>
        /// The full combo Tag of the chosen account: "ALL", "+" for the add entry, or a
        /// broker-account key such as "B1-12345".
        /// </summary>
        string select_broker_acc = "";

        /// <summary>
        /// The part of select_broker_acc before the first dash, and the rest after "broker-" is
        /// removed. Both are "ALL" for the ALL entry and "" while the add entry or nothing is
        /// selected.
        /// </summary>
        string select_broker = "";
        string select_acc = "";

        /// <summary>
        /// The default file is read after the user file in comboBox_account_SelectionChanged and
        /// LoadSetting, but before it in PreSendToTCore.
        /// </summary>
        string file_default = Prop.AppRootPath + "CommissionSetting_default.ini";
        string file = Prop.AppRootPath + "CommissionSetting.ini";

        #region comboBox_account

        /// <summary>
        /// Turns the chosen combo entry into the select_* fields. It also handles the "+" entry,
        /// which opens an account picker, and rebuilds the product list for a real account.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, for example during Reload's reset to -1, clears all three
                // account fields so LoadSetting and SetToTCore both return early.
                if (comboBox_account.SelectedItem == null)
                {
                    this.select_broker_acc = "";
                    this.select_broker = "";
                    this.select_acc = "";
                    return;
                }
                
                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem comboItem = comboBox_account.SelectedItem as ComboBoxItem;
                    if (comboItem != null)
                    {
                        if (comboItem.Tag != null)
                        {
                            // If the item is not a ComboBoxItem or has no Tag, select_broker_acc
                            // keeps its previous value.
                            this.select_broker_acc = comboItem.Tag.ToString();
                        }
                    }

                    // The "+" entry is not an account. Broker and account are cleared so that no
                    // rule can be sent for it while the picker is open.
                    if (this.select_broker_acc == "+")
                    {
                        this.select_broker = "";
                        this.select_acc = "";

                         SelectTradeAlertAccountWindow self = new SelectTradeAlertAccountWindow();

                        // The picker is limited to accounts of type "O".
                        self.accountTypes.Clear();
                        self.accountTypes.Add("O");

                        Window parent_win = Window.GetWindow(this);
                        if(parent_win != null)
                        {
                            self.Owner = parent_win;
                        }

                        self.ShowDialog();

                        // Each branch below ends by setting SelectedIndex. That re-enters this
                        // handler with a real entry, and the re-entered call does the loading, so
                        // this path loads nothing itself.
                        if (self.DialogResult.HasValue)
                        {
                            if (self.DialogResult.Value)
                            {
                                if (string.IsNullOrEmpty(self.select_broker_acc) == false)
                                {
                                    int index = -1;
                                    foreach (var item in comboBox_account.Items)
                                    {
                                        ComboBoxItem combo_item = item as ComboBoxItem;
                                        if(combo_item != null)
                                        {
                                            if(combo_item.Tag.ToString() == self.select_broker_acc)
                                            {
                                                index = comboBox_account.Items.IndexOf(item);
                                                break;
                                            }
                                        }
                                    }

                                    // An account that is not yet listed is inserted just before
                                    // the last item, as in LoadAccounts, and then selected.
                                    if(index < 0)
                                    {
                                        ComboBoxItem new_item = new ComboBoxItem();

                                        new_item.Content = self.select_account_name;
                                        new_item.Tag = self.select_broker_acc;

                                        index = comboBox_account.Items.Count - 1;

                                        comboBox_account.Items.Insert(index, new_item);

                                        comboBox_account.SelectedIndex = index;

                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = index;
                                    }
                                }
                                else
                                {
                                    // An empty pick or a false dialog result returns to the first
                                    // entry.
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
                        if(this.select_broker_acc == "ALL")
                        {
                            this.select_broker = "ALL";
                            this.select_acc = "ALL";
                        }
                        else
                        {
                            // For example, "B1-12345" gives select_broker "B1" and select_acc
                            // "12345".
                            this.select_broker = this.select_broker_acc.Split('-')[0];
                            this.select_acc = this.select_broker_acc.Replace(this.select_broker + "-", "");
                        }

                        // listBox_product can still be null if this fires before that element is
                        // created. In that case the list rebuild is skipped and only LoadSetting
                        // below runs.
                        if (listBox_product != null)
                        {
                            // Clearing the selection first makes the product handler return on
                            // null while items are removed, so no rule is loaded for an item about
                            // to disappear.
                            listBox_product.SelectedIndex = -1;

                            foreach(var item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                            {
                                if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "" && 
                                    item.Tag.ToString() != "FUTURE" && item.Tag.ToString() != "OPTION" && item.Tag.ToString() != "STOCK")
                                {
                                    listBox_product.Items.Remove(item);
                                }
                            }

                            // Selecting the first fixed entry triggers a load for it under the
                            // newly chosen account.
                            listBox_product.SelectedIndex = 0;

                            // The user file is read before the default file. Products from the
                            // user file are therefore added first, and the index search skips a
                            // key that is already listed, so no duplicates appear.
                            string[] configFiles = new string[] { this.file, this.file_default };

                            foreach(string file in configFiles)
                            {
                                if (System.IO.File.Exists(file))
                                {
                                    string[] sections = TCoreAPI.Util.ReadSections(file);

                                    // A file adds products only if it has a section named exactly
                                    // after the selected account. For "ALL", this is the "ALL"
                                    // section.
                                    if (sections != null && sections.Contains(this.select_broker_acc))
                                    {
                                        string[] keys = TCoreAPI.Util.ReadKeys(this.select_broker_acc, file);
                                        if (keys != null)
                                        {
                                            foreach (string key in keys)
                                            {
                                                //隱藏OPTION

                                                if (key != "OPTION")
                                                {
                                                    int index = -1;
                                                    foreach (ListBoxItem item in listBox_product.Items)
                                                    {
                                                        if (item.Tag.ToString() == key)
                                                        {
                                                            index = listBox_product.Items.IndexOf(item);
                                                            break;
                                                        }
                                                    }

                                                    // A new entry shows the name from
                                                    // Common.dict_product_name when one exists.
                                                    // Otherwise it shows the raw key, and the key is
                                                    // always stored as the Tag.
                                                    if (index < 0)
                                                    {
                                                        ListBoxItem item = new ListBoxItem();
                                                        item.Content = key;
                                                        if(Common.dict_product_name.ContainsKey(key))
                                                        {
                                                            item.Content = Common.dict_product_name[key];
                                                        }
                                                        item.Tag = key;

                                                        listBox_product.Items.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Loads the rule for the current product under the new account. This is
                        // also the only load when listBox_product was null.
                        LoadSetting();

                        // A real account with no section in the user file gets one: SetToTCore
                        // sends and saves the rule just loaded, often taken from the defaults,
                        // under that account.
                        if(this.select_broker_acc != "ALL")
                        {
                            string file = Prop.AppRootPath + "CommissionSetting.ini";
                            string[] sections = TCoreAPI.Util.ReadSections(file);
                            if (sections == null || !sections.Contains(this.select_broker_acc))
                            {
                                SetToTCore();
                            }
                        }
                    }


                }

            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// A null selection returns without touching select_symbol. This is what lets
        /// btn_remove_Click use the symbol after removing its item.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox_product.SelectedItem == null)
                {
                    return;
                }

                ListBoxItem item = listBox_product.SelectedItem as ListBoxItem;
                if(item != null)
                {
                    if(item.Tag != null)
                    {
                        // If the item has no Tag, select_symbol keeps its previous value before
                        // LoadSetting runs.
                        this.select_symbol = item.Tag.ToString();
                    }
                }

                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 讀取設定值
        /// </summary>
        private void LoadSetting()
        {
            // Finds the stored rule string for the current account and product and copies its
            // fields into settingData. If no string is found anywhere, settingData keeps the
            // values it already had.
            try
            {
                // Both early returns happen before isLoading is set, so the flag is never left
                // true by them.
                if (string.IsNullOrEmpty(this.select_broker_acc) || string.IsNullOrEmpty(this.select_symbol))
                {
                    return;
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[LoadSetting] start");

                // When the app setting EnableCommissionSetting is "0", nothing is loaded.
                if (Func.GetAppGlobalPermanentData("EnableCommissionSetting", "1") == "0")
                {
                    return;
                }

                // The buttons grid is hidden for "ALL" and shown for any real account.
                if (this.select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }

                this.isLoading = true;

                string val = "";

                string file = Prop.AppRootPath + "CommissionSetting.ini";
                if (System.IO.File.Exists(file))
                {
                    string[] sections = TCoreAPI.Util.ReadSections(file);
                    if (sections != null)
                    {
                        // The user file is only read when it has a section for the selected
                        // account. A missing file, section or key leaves val empty.
                        if (sections.Contains(this.select_broker_acc))
                        {
                            val = TCoreAPI.Util.ReadString(this.select_broker_acc, this.select_symbol, "", file);
                        }
                    }
                }

                // The fallback always reads the "ALL" section of the default file for the same
                // symbol, whatever account is selected.
                if (string.IsNullOrEmpty(val))
                {
                    if (System.IO.File.Exists(this.file_default))
                    {
                        //讀取預設值
                        val = TCoreAPI.Util.ReadString("ALL", this.select_symbol, "", this.file_default);
                    }
                }

                if (!string.IsNullOrEmpty(val))
                {
                    //OrderCommissionEnable:OrderCommissionSetting:OrderCommissionValue:MinCommissionEnable:MinCommission:SellOpenReduceEnable:SellOpenReduce:CoveredOpenReduceEnable:CoveredOpenReduce

                    string[] parts = val.Split(':');

                    // Field position decides the target property. A shorter string fills only its
                    // leading fields, fields beyond the ninth are ignored, and a number that fails
                    // to parse keeps the previous value. For example, "1:2:0.5:0:0:1:10:0:0" sets
                    // EnableRule true, Calcution 2, Amount 0.5, EnableMin false, Min 0,
                    // EnableSellOpenReduce true, SellOpenReduce 10 and the covered fields false
                    // and 0.
                    for (int i = 0; i < parts.Length; i++)
                    {
                        string part = parts[i];

                        switch (i)
                        {
                            case 0:
                                // A flag field is true only for exactly "1". Any other text,
                                // including "true", sets it false.
                                this.settingData.EnableRule = (part == "1") ? true : false;
                                break;
                            case 1:
                                int calcution = 0;
                                if (int.TryParse(part, out calcution))
                                {
                                    this.settingData.Calcution = calcution;
                                }
                                break;
                            case 2:
                                decimal amount = 0;
                                if (decimal.TryParse(part, out amount))
                                {
                                    this.settingData.Amount = amount;
                                }
                                break;
                            case 3:
                                this.settingData.EnableMin = (part == "1") ? true : false;
                                break;
                            case 4:
                                decimal min = 0;
                                if (decimal.TryParse(part, out min))
                                {
                                    this.settingData.Min = min;
                                }
                                break;
                            case 5:
                                this.settingData.EnableSellOpenReduce = (part == "1") ? true : false;
                                break;
                            case 6:
                                decimal sell_open_reduce = 0;
                                if (decimal.TryParse(part, out sell_open_reduce))
                                {
                                    this.settingData.SellOpenReduce = sell_open_reduce;
                                }
                                break;
                            case 7:
                                this.settingData.EnableCoveredOpenReduce = (part == "1") ? true : false;
                                break;
                            case 8:
                                decimal CoveredOpenReduce = 0;
                                if (decimal.TryParse(part, out CoveredOpenReduce))
                                {
                                    this.settingData.CoveredOpenReduce = CoveredOpenReduce;
                                }
                                break;
                        }

                    }

                }

            }
            catch (Exception ex)
            {

            }

            // The flag is reset after the catch, so it is cleared even when parsing throws.
            this.isLoading = false;
        }

        /// <summary>
        /// 送出設定值
        /// </summary>
        public void SetToTCore()
        {
            // Builds the nine-field rule string from settingData, sends it to TCore and saves it
            // under the current account section and symbol key.
            try
            {
               //允許不顯示手續費資料

                if (Func.GetAppGlobalPermanentData("EnableCommissionSetting", "1") == "0")
                {
                    return;
                }

                // This guard blocks the writes that bound controls can cause while LoadSetting
                // fills settingData.
                if (this.isLoading)
                {
                    return;
                }

                // All three fields must be set. "ALL" passes this check because select_broker and
                // select_acc are both "ALL", so the ALL rule is sent and saved too.
                if (string.IsNullOrEmpty(this.select_broker) || string.IsNullOrEmpty(this.select_acc) || string.IsNullOrEmpty(this.select_symbol))
                {
                    return;
                }

                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject();
                json["Cmd"] = "Commission";
                json["BrokerID"] = this.select_broker;
                json["Account"] = this.select_acc;
                json["Symbol"] = this.select_symbol;

                // Fields 3 and 4, the minimum-commission flag and amount, are always written as 0.
                // For example, EnableRule true, Calcution 2, Amount 0.5, SellOpenReduce off and 0,
                // and CoveredOpenReduce on and 3 give "1:2:0.5:0:0:0:0:1:3".
                string val = string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}",
                    (this.settingData.EnableRule == true) ? 1 : 0,
                    settingData.Calcution.ToString(),
                    settingData.Amount.ToString(),
                    0.ToString(),
                    0.ToString(),
                    (this.settingData.EnableSellOpenReduce == true) ? 1 : 0,
                    this.settingData.SellOpenReduce,
                    (this.settingData.EnableCoveredOpenReduce == true) ? 1 : 0,
                    this.settingData.CoveredOpenReduce
                    );

                json["Value"] = val;

                string msg = json.ToString(Newtonsoft.Json.Formatting.None);

                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", msg);

                TCoreAPI.Logger.Debug(this, "[SetToTCore] SetGeneralService TRADE.SETDATA Val=" + msg);

                string file = Prop.AppRootPath + "CommissionSetting.ini";
                // The ini is written only after the send call returns. An exception from
                // SetGeneralService goes to the catch, and the value is then not saved.
                TCoreAPI.Util.WriteString(this.select_broker_acc, this.select_symbol, val, file, "utf-8");
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Setting -1 and then 0 raises SelectionChanged even when the first entry was already
        /// selected, so the product list and rule are always reloaded.
        /// </summary>
        public void Reload()
        {
            try
            {
                comboBox_account.SelectedIndex = -1;
                comboBox_account.SelectedIndex = 0;

                // Accounts are appended after the reset, so the reload above only covers the
                // entries the list already had.
                LoadAccounts();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Reload runs every time the Loaded event fires.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Sends a DataReady command with Value "1".
        /// </summary>
        void NotifyTCoreCommisionSettingReady()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject()
                {
                    ["Cmd"] = "DataReady",
                    ["Value"] = "1"
                };

                string val = json.ToString(Newtonsoft.Json.Formatting.None);

                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", val);

                TCoreAPI.Logger.Debug(this, "[NotifyTCoreCommisionSettingReady] SetGeneralService TRADE.SETDATA Val=" + val);

            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 通知TCore預設手續費設定檔
        /// </summary>
        public void PreSendToTCore()
        {
            if (Func.GetAppGlobalPermanentData("EnableCommissionSetting", "1") == "0")
            {
                NotifyTCoreCommisionSettingReady();
                return;
            }

            TCoreAPI.Logger.Debug(this, "[PreSendToTCore] start");

            // The work runs on a new thread, so PreSendToTCore returns before any message is sent.
            System.Threading.Thread thr = new System.Threading.Thread(() =>
            {
                try
                {
                    // The default file is sent first and the user file second. When both hold the
                    // same section and symbol, the user file's value is the later one received.
                    string[] configFiles = new string[] { this.file_default, this.file };

                    foreach (string file in configFiles)
                    {
                        if (System.IO.File.Exists(file))
                        {
                            string[] sections = TCoreAPI.Util.ReadSections(file);
                            if (sections != null)
                            {
                                foreach (string section in sections)
                                {
                                    string broker_account = section;
                                    string broker = "";
                                    string account = "";

                                    // Section names are split the same way as in
                                    // comboBox_account_SelectionChanged: "ALL" maps to ALL/ALL,
                                    // and "B1-12345" maps to "B1" and "12345".
                                    if (broker_account == "ALL")
                                    {
                                        broker = "ALL";
                                        account = "ALL";
                                    }
                                    else
                                    {
                                        broker = broker_account.Split('-')[0];
                                        account = broker_account.Replace(broker + "-", "");
                                    }

                                    string[] symbols = TCoreAPI.Util.ReadKeys(section, file);
                                    if (symbols != null)
                                    {
                                        foreach (string symbol in symbols)
                                        {
                                            string val = TCoreAPI.Util.ReadString(section, symbol, "", file);

                                            if (!string.IsNullOrEmpty(val))
                                            {
                                                string[] parts = val.Split(':');

                                                // The minimum-commission fields are zeroed, as in
                                                // SetToTCore. A value with fewer than five fields
                                                // makes this indexing throw, which ends the whole
                                                // replay in the catch below without the DataReady
                                                // notice.
                                                parts[3] = "0";
                                                parts[4] = "0";

                                                val = string.Join(":", parts);

                                                string tmp_symbol = symbol;

                                                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject()
                                                {
                                                    ["Cmd"] = "Commission",
                                                    ["BrokerID"] = broker,
                                                    ["Account"] = account,
                                                    ["Symbol"] = tmp_symbol,
                                                    ["Value"] = val
                                                };

                                                string msg = json.ToString(Newtonsoft.Json.Formatting.None);

                                                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", msg);

                                                TCoreAPI.Logger.Debug(this, "[PreSendToTCore] SetGeneralService TRADE.SETDATA Val=" + msg);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // DataReady is sent only after every file has been processed without an
                    // exception.
                    NotifyTCoreCommisionSettingReady();

                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            });

            thr.Start();
        }
    }

    
}
