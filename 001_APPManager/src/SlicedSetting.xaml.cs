/*
 * Edits per-account, per-symbol order-splitting settings kept in four INI files (SlicedSetting,
 * IcebergSetting, TimeSlicedSetting, AutoSlicedSetting), each with a *_default.ini counterpart,
 * and pushes a merged result to the trading API. ReadDefaultINI and ReadINI load each file into a
 * dictionary of section (an account or ALL) to symbol to a comma-separated KEY:VALUE string, and a
 * type number from 1 to 4 picks the file and dictionary throughout. Choosing an account and then a
 * product fills the controls, first from defaults and then from stored user values, with the
 * change handlers detached. A later edit in a control calls ConfirmChange, which writes the file,
 * publishes sliced_setting_change, re-reads the dictionaries and sends the JSON built by
 * ConvertUserSettingToJson. Adding or removing accounts and products goes through the same files,
 * dictionaries and publish step.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using ReadINI;
using System.Drawing.Imaging;
using APPManager.SystemManager;
using Newtonsoft.Json.Linq;
using static APPManager.Common;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
    /// <summary>
    /// SlicedSetting.xaml 的互動邏輯
    /// </summary>
    public partial class SlicedSetting : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it with
        /// the new control.
        /// </summary>
        public static SlicedSetting self = null ;
        /// <summary>
        /// Tag of the selected product item, set by listBox_product_SelectionChanged. Together with
        /// select_broker_acc it forms the key (account section, symbol key) for reads, writes and
        /// removals. It starts empty, and ConfirmChange writes nothing while it is empty.
        /// </summary>
        private string select_symbol = "";
        /// <summary>
        /// Tag of the selected account item. It is "+" while the add-account entry is being handled
        /// and "ALL" for the shared entry; LoadSetting hides grid_buttons for ALL. ConfirmChange
        /// returns early while it is empty.
        /// </summary>
        private string select_broker_acc = "";
        /// <summary>
        /// Category derived from select_symbol by listBox_product_SelectionChanged. It is FUTURE,
        /// OPTION, BOND, STOCK, one of the three special TC.S tags, or the item's own tag for
        /// built-in entries. The quantity-type handlers read it to choose spinner steps and
        /// minimums.
        /// </summary>
        private string productType = "";

        /// <summary>
        /// User settings from SlicedSetting.ini (type 1): account section to symbol key to a string
        /// such as "ENABLE:1,TYPE:0,QTY:5". Its sections decide which accounts Reload lists, and
        /// its symbol keys decide which specific products the account handler shows.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting1 = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// User settings from IcebergSetting.ini (type 2), in the same shape. The value carries
        /// RATIO as well as TYPE and QTY.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting2 = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// User settings from TimeSlicedSetting.ini (type 3); values carry INTERVAL_TYPE, INTERVAL,
        /// QTY_TYPE, QTY, VARIANCE and LEFTOVERACTION. The dictionary stays empty when
        /// EnableTimeSlicedSetting is not "1", because ReadINI(3) then returns at once.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting3 = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// User settings from AutoSlicedSetting.ini (type 4). Unlike types 1–3, its ENABLE comes
        /// from the radio buttons and can be 0. The dictionary stays empty when
        /// EnableAutoSlicedSetting is not "1".
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting4 = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Defaults read from the four *_default.ini files, in the same shape as the user
        /// dictionaries. LoadDefaultSetting reads only their "ALL" section, keyed by product type.
        /// ConvertUserSettingToJson reads both "ALL" and the account's own section, keyed by
        /// symbol, underneath the user values.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting_default1 = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting_default2 = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting_default3 = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> dict_acc_setting_default4 = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Lets SlicedSetting_Loaded run Reload on the first Loaded event only. WPF can raise
        /// Loaded again each time the control re-enters a visual tree, and a second Reload would
        /// reset the account selection.
        /// </summary>
        private bool fistLoaded = true ;

        /// <summary>
        /// Wires the editing controls to handlers that end in ConfirmChange and registers for the
        /// APPM_AddSlicedProduct framework message, which OnFrameworkMessageEx handles. It then
        /// loads all eight dictionaries, defaults first; ReadDefaultINI(1) also removes built-in
        /// product items that its ALL section lacks. The account combo is not filled here; Reload
        /// does that from the first Loaded event.
        /// </summary>
        public SlicedSetting(int type)
        {
            InitializeComponent();
            self = this;
            this.Loaded += SlicedSetting_Loaded;

            btn_delete.Click += btn_delete_Click;
            listBox_product.SelectionChanged += listBox_product_SelectionChanged;
            comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            intUpDown_qty1.ValueChanged += IntUpDown_qty1_ValueChanged;
            combobox_type1.SelectionChanged += Combobox_type1_SelectionChanged;
            intUpDown_qty2.ValueChanged += IntUpDown_qty2_ValueChanged;
            combobox_type2.SelectionChanged += Combobox_type2_SelectionChanged;
            intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;

            intUpDown_timeSliced_interval.ValueChanged += IntUpDown_timeSliced_interval_ValueChanged;
            combobox_timeSliced_interval.SelectionChanged += Combobox_timeSliced_interval_SelectionChanged;
            intUpDown_timeSliced_qty.ValueChanged += IntUpDown_timeSliced_qty_ValueChanged;
            combobox_timeSliced_qtyType.SelectionChanged += Combobox_timeSliced_qtyType_SelectionChanged;
            intUpDown_timeSliced_variance.ValueChanged += IntUpDown_timeSliced_variance_ValueChanged;
            combobox_timeSliced_leftOverAction.SelectionChanged += Combobox_timeSliced_leftOverAction_SelectionChanged;

            radioBtn_autoSliced_on.Click += RadioBtn_autoSliced_on_Click;
            radioBtn_autoSliced_off.Click += RadioBtn_autoSliced_off_Click;
            intUpDown_autoSliced_qty.ValueChanged += IntUpDown_autoSliced_qty_ValueChanged;
            combobox_autoSliced_type.SelectionChanged += Combobox_autoSliced_type_SelectionChanged;

            // This group name must match the check at the top of OnFrameworkMessageEx. The
            // finalizer unregisters the same name.
            Func.RegisterMessage(this, "APPM_AddSlicedProduct", false);

            Common.ReadProductKeyName();

            ReadDefaultINI(1);
            ReadDefaultINI(2);
            ReadDefaultINI(3);
            ReadDefaultINI(4);

            // ReadINI returns at once for types 3 and 4 when their feature flag is off, which
            // leaves those dictionaries empty.
            ReadINI(1);
            ReadINI(2);
            ReadINI(3);
            ReadINI(4);

            //版本更新檢查
            string keyFile = Prop.AppRootPath + "SlicedSetting.ini";
            // ConfirmChange always writes ENABLE:1 for types 1–3, so any stored ENABLE:0 in those
            // files is rewritten to ENABLE:1, one symbol at a time. Only the file changes; the
            // dictionary strings keep ENABLE:0 until the next ReadINI. AutoSliced values are not
            // touched because ConfirmChange writes their ENABLE from the radio buttons.
            if (File.Exists(keyFile))
            {
                foreach (var broker_acc in dict_acc_setting1.Keys.ToList())
                {
                    var dict = dict_acc_setting1[broker_acc];
                    foreach (var symbol in dict.Keys.ToList())
                    {
                        string value = dict[symbol];
                        value = value.Replace("ENABLE:0", "ENABLE:1");
                        Common.WriteString(broker_acc, symbol, value, keyFile);
                    }
                }
            }
            // The same rewrite is applied to the IcebergSetting.ini values held in
            // dict_acc_setting2.
            keyFile = Prop.AppRootPath + "IcebergSetting.ini";
            if (File.Exists(keyFile))
            {
                foreach (var broker_acc in dict_acc_setting2.Keys.ToList())
                {
                    var dict = dict_acc_setting2[broker_acc];
                    foreach (var symbol in dict.Keys.ToList())
                    {
                        string value = dict[symbol];
                        value = value.Replace("ENABLE:0", "ENABLE:1");
                        Common.WriteString(broker_acc, symbol, value, keyFile);
                    }
                }
            }
            // The same rewrite is applied to TimeSlicedSetting.ini. dict_acc_setting3 is empty
            // when time slicing is disabled, so nothing is written in that case.
            keyFile = Prop.AppRootPath + "TimeSlicedSetting.ini";
            if (File.Exists(keyFile))
            {
                foreach (var broker_acc in dict_acc_setting3.Keys.ToList())
                {
                    var dict = dict_acc_setting3[broker_acc];
                    foreach (var symbol in dict.Keys.ToList())
                    {
                        string value = dict[symbol];
                        value = value.Replace("ENABLE:0", "ENABLE:1");
                        Common.WriteString(broker_acc, symbol, value, keyFile);
                    }
                }
            }

            //風格調整
            try
            {
                // Applies the light border and square button styles only when MainWindowPostfix is
                // "4" and the extended resources are not "Dark". Any exception from the resource
                // lookup or colour conversion is swallowed, which leaves the XAML look in place.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);

                    btn_add.Style = Func.GetResource("BlueButtonSquare") as Style;
                    btn_remove.Style = Func.GetResource("RedButtonSquare") as Style;
                }
            }
            catch (Exception)
            {
            }

            // For a TC system name starting with JALRELOR, or for the TW and JALRELOR version
            // types, the stock, bond and three exchange-specific built-in product items are taken
            // out of the list.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.TW || Common.version_type == Common.VersionType.JALRELOR)
            {
                listBox_product.Items.Remove(listBoxItem_stock);
                listBox_product.Items.Remove(listBoxItem_bond);
                listBox_product.Items.Remove(listBoxItem_sse204);
                listBox_product.Items.Remove(listBoxItem_szse131);
                listBox_product.Items.Remove(listBoxItem_sse34);
            }

            // With time slicing off, the whole time-sliced grid is collapsed. The auto-sliced type
            // entry whose shown text equals resource SlicedSettingWindow.k06.2 is also hidden. The
            // match is made on display text, so it needs the XAML content and the resource to give
            // the same string.
            if (Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1") != "1")
            {
                grid_timeSliced.Visibility = Visibility.Collapsed;
                foreach (var item in combobox_autoSliced_type.Items)
                {
                    ComboBoxItem comboboxItem = item as ComboBoxItem;
                    if (comboboxItem != null && comboboxItem.Content.ToString() == Func.GetResource("SlicedSettingWindow.k06.2", "").ToString())
                    {
                        comboboxItem.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
            // Only the grid is hidden here. ReadINI(4), ReadDefaultINI(4) and ConfirmChange(4)
            // check the same flag and do nothing when it is off.
            if (Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1") != "1")
            {
                grid_autoSliced.Visibility = Visibility.Collapsed;
            }

            // The label of the TYPE34 item comes from resource TradePreference.TC.S.SSE.TYPE34,
            // with the given text as the second argument.
            listBoxItem_sse34.Content = Func.GetResource("TradePreference.TC.S.SSE.TYPE34", "科创板").ToString();
        }

        /// <summary>
        /// On first load, Reload fills the account combo and selects index 0. That selection runs
        /// comboBox_account_SelectionChanged, which fills the product list and, through the product
        /// handler, the controls.
        /// </summary>
        private void SlicedSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (fistLoaded)
                {
                    fistLoaded = false;
                    Reload();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The framework registration for APPM_AddSlicedProduct is undone only here, when the
        /// garbage collector finalizes the control.
        /// </summary>
        ~SlicedSetting()
        {
            Func.UnRegisterMessage(this, "APPM_AddSlicedProduct");
        }

        /// <summary>
        /// Deletes the selected account from all four user files. For each type it drops the
        /// account from the in-memory dictionary, writes the account section with a null key and
        /// value, and publishes sliced_setting_change, so the topic is published four times per
        /// delete. Afterwards the account item is removed and index 0 is selected.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tag_item = comboBox_account.SelectedItem;
                var comboboxItem = tag_item as ComboBoxItem;
                if (comboboxItem != null)
                {
                    // This local hides the field of the same name. The field still holds the
                    // deleted account until SelectedIndex = 0 at the end re-runs the account
                    // handler.
                    string select_broker_acc = comboboxItem.Tag.ToString();
                    for (int i = 1; i <= 4; i++)
                    {
                        string keyFile = Prop.AppRootPath + "SlicedSetting.ini";
                        if (i == 2)
                        {
                            keyFile = Prop.AppRootPath + "IcebergSetting.ini";
                        }
                        else if (i == 3)
                        {
                            keyFile = Prop.AppRootPath + "TimeSlicedSetting.ini";
                        }
                        else if (i == 4)
                        {
                            keyFile = Prop.AppRootPath + "AutoSlicedSetting.ini";
                        }

                        if (i == 1)
                        {
                            if (dict_acc_setting1.ContainsKey(select_broker_acc))
                            {
                                dict_acc_setting1.Remove(select_broker_acc);
                            }
                        }
                        else if (i == 2)
                        {
                            if (dict_acc_setting2.ContainsKey(select_broker_acc))
                            {
                                dict_acc_setting2.Remove(select_broker_acc);
                            }
                        }
                        else if (i == 3)
                        {
                            if (dict_acc_setting3.ContainsKey(select_broker_acc))
                            {
                                dict_acc_setting3.Remove(select_broker_acc);
                            }
                        }
                        else if (i == 4)
                        {
                            if (dict_acc_setting4.ContainsKey(select_broker_acc))
                            {
                                // Before the AutoSliced entries are forgotten, each symbol's
                                // merged JSON is sent to SetTradeCustom with ENABLE forced to "0".
                                // This has to run before the Remove below, because
                                // ConvertUserSettingToJson reads dict_acc_setting4.
                                foreach (var _symbol in dict_acc_setting4[select_broker_acc].Keys)
                                {
                                    // By this pass the account has already been removed from
                                    // dict_acc_setting1–3 in passes 1–3. The JSON therefore
                                    // carries only default values for those three strategies, plus
                                    // the stored auto-sliced values.
                                    JObject jsonObject = ConvertUserSettingToJson(select_broker_acc, _symbol);
                                    if (jsonObject != null)
                                    {
                                        jsonObject["Command"] = "AutoSliced";
                                        jsonObject["ENABLE"] = "0";
                                        string jsonString = jsonObject.ToString(Formatting.None); // Convert JObject to JSON string (no formatting)
                                        MainContent.TradeAdvAPI.SetTradeCustom(select_broker_acc, _symbol, jsonString);
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_delete_Click] SetTradeCustom " + select_broker_acc + " " + _symbol + " " + jsonString);
                                    }
                                }
                                dict_acc_setting4.Remove(select_broker_acc);
                            }
                        }
                        // Writes the account section of this type's file with null symbol and
                        // value. The dictionary entry is removed separately above, because ReadINI
                        // keeps sections that are no longer in the file.
                        Common.WriteString(select_broker_acc, null, null, keyFile);
                        //發訊告知交易已變更
                        object publishResult = null;
                        // Sits inside the type loop, so it is published once per file.
                        MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref publishResult);
                    }
                }

                // Selecting index 0, the entry the code's own comments call "select all", re-runs
                // comboBox_account_SelectionChanged. That resets select_broker_acc and rebuilds
                // the product list.
                comboBox_account.Items.Remove(tag_item);
                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides the hosting window instead of closing it, so the same window and this control keep
        /// their state and can be shown again.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window parent_win = Window.GetWindow(this);
                if (parent_win != null)
                {
                    parent_win.Hide();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the controls of one strategy type (1–4) for the current account and symbol,
        /// re-reads everything from disk and, with auto slicing enabled, sends that pair's merged
        /// JSON to TradeAdvAPI.SetTradeCustom. The edit handlers end here. That is why LoadSetting
        /// and LoadDefaultSetting detach them while filling controls; otherwise each value they set
        /// would be written straight back.
        /// </summary>
        private void ConfirmChange(int type)
        {
            try
            {
                // Types 3 and 4 are ignored while their feature flag is not "1", matching ReadINI
                // and ReadDefaultINI, so no file is written for a hidden section.
                string time_var = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1");
                string auto_var = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1");
                if (type == 3 && time_var != "1") //時間分批
                {
                    return;
                }
                if (type == 4 && auto_var != "1") //自動分批
                {
                    return;
                }
                // Nothing is written until both an account and a product have been selected, since
                // both fields start empty.
                if (select_broker_acc == "" || select_symbol == "")
                {
                    return;
                }

                string keyFile = Prop.AppRootPath + "SlicedSetting.ini";
                if (type == 2)
                {
                    keyFile = Prop.AppRootPath + "IcebergSetting.ini";
                }
                else if (type == 3)
                {
                    keyFile = Prop.AppRootPath + "TimeSlicedSetting.ini";
                }
                else if (type == 4)
                {
                    keyFile = Prop.AppRootPath + "AutoSlicedSetting.ini";
                }

                // Value strings are KEY:VALUE pairs joined by commas, the format every reader in
                // this class splits. Example for type 2 with the first type entry, quantity 500
                // and ratio 10: "ENABLE:1,TYPE:0,QTY:500,RATIO:10". A null spinner value turns
                // into empty text after the colon, which LoadSetting later parses as 0.
                string value = "";
                if (type == 1)
                {
                    value += "ENABLE:1";
                    value += ",TYPE:" + combobox_type1.SelectedIndex.ToString();
                    value += ",QTY:" + intUpDown_qty1.Value.ToString();
                }
                else if (type == 2)
                {
                    value += "ENABLE:1";
                    value += ",TYPE:" + combobox_type2.SelectedIndex.ToString();
                    value += ",QTY:" + intUpDown_qty2.Value.ToString();
                    value += ",RATIO:" + intUpDown_ratio.Value.ToString();
                }
                else if(type == 3)
                {
                    value += "ENABLE:1";
                    value += ",INTERVAL_TYPE:" + combobox_timeSliced_interval.SelectedIndex.ToString();
                    value += ",INTERVAL:" + intUpDown_timeSliced_interval.Value.ToString();
                    value += ",QTY_TYPE:" + combobox_timeSliced_qtyType.SelectedIndex.ToString();
                    value += ",QTY:" + intUpDown_timeSliced_qty.Value.ToString();
                    value += ",VARIANCE:" + intUpDown_timeSliced_variance.Value.ToString();
                    value += ",LEFTOVERACTION:" + combobox_timeSliced_leftOverAction.SelectedIndex.ToString();
                }
                else if (type == 4)
                {
                    // Type 4 is the only type whose ENABLE follows a control: it is 1 when the on
                    // radio is checked and 0 otherwise.
                    value += "ENABLE:" + (radioBtn_autoSliced_on.IsChecked.Value ? "1": "0");
                    value += ",TYPE:" + combobox_autoSliced_type.SelectedIndex.ToString();
                    value += ",QTY:" + intUpDown_autoSliced_qty.Value.ToString();
                }

                // Stores the value under the account section and symbol key of the file chosen
                // above.
                Common.WriteString(select_broker_acc, select_symbol, value, keyFile);

                //發訊告知交易已變更
                object publishResult = null;
                MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref publishResult);
                Func.SystemLogger(Define.LogStatus.DEBUG, null, "sliced_setting_change publish");

                // All eight dictionaries are re-read after each write, so ConvertUserSettingToJson
                // below sees the value just saved. The readers replace each section they find with
                // a fresh dictionary from the file but keep sections the file no longer has.
                // ReadDefaultINI(1) may also prune product items again.
                ReadDefaultINI(1);
                ReadDefaultINI(2);
                ReadDefaultINI(3);
                ReadDefaultINI(4);

                ReadINI(1);
                ReadINI(2);
                ReadINI(3);
                ReadINI(4);


                // Without the trade API, the file write and the publish above still stand; only
                // the JSON push is skipped.
                if (MainContent.TradeAdvAPI == null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ConfirmChange] TradeAdvAPI is null");
                    return;
                }

                // Only the current account and symbol are sent, so dict_json holds at most one
                // entry; the loops follow the same pattern as the bulk send in
                // RestoreSlicedSetting. Because the object combines all four strategies, a change
                // to any one type pushes the merged state of all of them. A null from
                // ConvertUserSettingToJson sends nothing.
                if (auto_var == "1")
                {
                    //產生json
                    var dict_json = new Dictionary<string, Dictionary<string, string>>();
                    JObject jsonObject = ConvertUserSettingToJson(select_broker_acc, select_symbol);
                    if (jsonObject != null)
                    {
                        string jsonString = jsonObject.ToString(Formatting.None); // Convert JObject to JSON string (no formatting)
                        if (!dict_json.ContainsKey(select_broker_acc))
                        {
                            Dictionary<string, string> _dict = new Dictionary<string, string>();
                            dict_json[select_broker_acc] = _dict;
                        }
                        dict_json[select_broker_acc][select_symbol] = jsonString;
                    }
                    foreach (var _broker_acc in dict_json.Keys.ToList())
                    {
                        foreach (var _symbol in dict_json[_broker_acc].Keys.ToList())
                        {
                            string _jsonString = dict_json[_broker_acc][_symbol];
                            MainContent.TradeAdvAPI.SetTradeCustom(_broker_acc, _symbol, _jsonString);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ConfirmChange] SetTradeCustom Account=" + _broker_acc + " Symbol=" + _symbol + " strParam=" + _jsonString);
                        }
                    }
                }
            }catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges the four strategies for one account and symbol into a single AutoSliced command
        /// object. Each strategy's values come from three layers in order: the default file's "ALL"
        /// section, the default file's section for the account, then the user file's section for
        /// the account; a later layer overrides only the keys it contains. Lookups use the exact
        /// symbol key, so a specific symbol does not inherit defaults stored under a product type
        /// such as FUTURE. It returns null only when all four strategies are skipped, or when an
        /// exception is logged before the object is created.
        /// </summary>
        private JObject ConvertUserSettingToJson(string broker_acc, string symbol)
        {
            bool time_var = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1") == "1";
            bool auto_var = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1") == "1";
            JObject jsonObject = null;
            try
            {
                // A strategy is marked skipped when any of its fields is still empty after all
                // three layers. skip_auto and skip_time are set only inside their feature-flag
                // blocks and stay false when that feature is off. So with either feature off, the
                // all-skipped check below can never pass and an object is always built.
                bool skip_auto = false;
                bool skip_all = false;
                bool skip_ice = false;
                bool skip_time = false;

                //自動分批預設值
                string _isEnable = "";
                string _slicedType = "";
                string _qty = "";
                // Auto layer example: default ALL holds "ENABLE:1,TYPE:0,QTY:3" and the user
                // section holds "ENABLE:0,TYPE:2" for the same symbol. The result is ENABLE "0"
                // and SlicedType "2" from the user layer, and QTY "3" from the defaults.
                if (auto_var)
                {
                    if (dict_acc_setting_default4.ContainsKey("ALL"))
                    {
                        if (dict_acc_setting_default4["ALL"].ContainsKey(symbol))
                        {
                            string[] values = dict_acc_setting_default4["ALL"][symbol].Split(',');
                            foreach (var value in values)
                            {
                                string[] array = value.Split(':');
                                // Pieces without a colon are ignored, and any text after a second
                                // colon is dropped.
                                if (array.Length >= 2)
                                {
                                    if (array[0] == "ENABLE")
                                    {
                                        _isEnable = array[1];
                                    }
                                    else if (array[0] == "TYPE")
                                    {
                                        // TYPE is translated from the combo index: 0 becomes "4",
                                        // while 1 and 2 stay as they are. Any other index leaves
                                        // the value from the earlier layer.
                                        if (array[1] == "0")
                                        {
                                            _slicedType = "4";
                                        }
                                        else if (array[1] == "1")
                                        {
                                            _slicedType = "1";
                                        }
                                        else if (array[1] == "2")
                                        {
                                            _slicedType = "2";
                                        }
                                    }
                                    else if (array[0] == "QTY")
                                    {
                                        _qty = array[1];
                                    }
                                }
                            }
                        }
                    }
                    // The account's own section in the default file overrides the ALL section key
                    // by key.
                    if (dict_acc_setting_default4.ContainsKey(broker_acc))
                    {
                        if (dict_acc_setting_default4[broker_acc].ContainsKey(symbol))
                        {
                            string[] values = dict_acc_setting_default4[broker_acc][symbol].Split(',');
                            foreach (var value in values)
                            {
                                string[] array = value.Split(':');
                                if (array.Length >= 2)
                                {
                                    if (array[0] == "ENABLE")
                                    {
                                        _isEnable = array[1];
                                    }
                                    else if (array[0] == "TYPE")
                                    {
                                        if (array[1] == "0")
                                        {
                                            _slicedType = "4";
                                        }
                                        else if (array[1] == "1")
                                        {
                                            _slicedType = "1";
                                        }
                                        else if (array[1] == "2")
                                        {
                                            _slicedType = "2";
                                        }
                                    }
                                    else if (array[0] == "QTY")
                                    {
                                        _qty = array[1];
                                    }
                                }
                            }
                        }
                    }
                    // User values come last and win. For a newly added product, these were written
                    // by ConfirmChange from the defaults that had been loaded into the controls.
                    if (dict_acc_setting4.ContainsKey(broker_acc))
                    {
                        if (dict_acc_setting4[broker_acc].ContainsKey(symbol))
                        {
                            string[] values = dict_acc_setting4[broker_acc][symbol].Split(',');
                            foreach (var value in values)
                            {
                                string[] array = value.Split(':');
                                if (array.Length >= 2)
                                {
                                    if (array[0] == "ENABLE")
                                    {
                                        _isEnable = array[1];
                                    }
                                    else if (array[0] == "TYPE")
                                    {
                                        if (array[1] == "0")
                                        {
                                            _slicedType = "4";
                                        }
                                        else if (array[1] == "1")
                                        {
                                            _slicedType = "1";
                                        }
                                        else if (array[1] == "2")
                                        {
                                            _slicedType = "2";
                                        }
                                    }
                                    else if (array[0] == "QTY")
                                    {
                                        _qty = array[1];
                                    }
                                }
                            }
                        }
                    }
                    // All three auto fields must be present, otherwise the auto strategy counts as
                    // skipped.
                    if (_isEnable == "" || _slicedType == "" || _qty == "")
                    {
                        skip_auto = true;
                    }
                }

                //全部分批預設值
                string _allSliced_qty = "";
                string _allSliced_qtyType = "";
                // The all-sliced strategy (type 1) is merged the same way, but no feature flag
                // gates it. Only QTY and TYPE are used, and TYPE is passed through unchanged, with
                // no index translation.
                if (dict_acc_setting_default1.ContainsKey("ALL"))
                {
                    if (dict_acc_setting_default1["ALL"].ContainsKey(symbol))
                    {
                        string[] values = dict_acc_setting_default1["ALL"][symbol].Split(',');
                        foreach (var value in values)
                        {
                            string[] array = value.Split(':');
                            if (array.Length >= 2)
                            {
                                if (array[0] == "QTY")
                                {
                                    _allSliced_qty = array[1];
                                }
                                else if (array[0] == "TYPE")
                                {
                                    _allSliced_qtyType = array[1];
                                }
                            }
                        }
                    }
                }
                if (dict_acc_setting_default1.ContainsKey(broker_acc))
                {
                    if (dict_acc_setting_default1[broker_acc].ContainsKey(symbol))
                    {
                        string[] values = dict_acc_setting_default1[broker_acc][symbol].Split(',');
                        foreach (var value in values)
                        {
                            string[] array = value.Split(':');
                            if (array.Length >= 2)
                            {
                                if (array[0] == "QTY")
                                {
                                    _allSliced_qty = array[1];
                                }
                                else if (array[0] == "TYPE")
                                {
                                    _allSliced_qtyType = array[1];
                                }
                            }
                        }
                    }
                }
                if (dict_acc_setting1.ContainsKey(broker_acc))
                {
                    if (dict_acc_setting1[broker_acc].ContainsKey(symbol))
                    {
                        string[] values = dict_acc_setting1[broker_acc][symbol].Split(',');
                        foreach (var value in values)
                        {
                            string[] array = value.Split(':');
                            if (array.Length >= 2)
                            {
                                if (array[0] == "QTY")
                                {
                                    _allSliced_qty = array[1];
                                }
                                else if (array[0] == "TYPE")
                                {
                                    _allSliced_qtyType = array[1];
                                }
                            }
                        }
                    }
                }
                // ENABLE is not read for this strategy; only quantity and type decide whether it
                // is skipped.
                if (_allSliced_qty == "" || _allSliced_qtyType == "")
                {
                    skip_all = true;
                }

                //冰山分批預設
                string _iceberg_qty = "";
                string _iceberg_qtyType = "";
                string _iceberg_var = "";
                // Iceberg strategy (type 2): QTY, TYPE and RATIO are layered in the same order and
                // end up in Iceberg_Qty, Iceberg_QtyType and Iceberg_Var.
                if (dict_acc_setting_default2.ContainsKey("ALL"))
                {
                    if (dict_acc_setting_default2["ALL"].ContainsKey(symbol))
                    {
                        string[] values = dict_acc_setting_default2["ALL"][symbol].Split(',');
                        foreach (var value in values)
                        {
                            string[] array = value.Split(':');
                            if (array.Length >= 2)
                            {
                                if (array[0] == "QTY")
                                {
                                    _iceberg_qty = array[1];
                                }
                                else if (array[0] == "TYPE")
                                {
                                    _iceberg_qtyType = array[1];
                                }
                                else if (array[0] == "RATIO")
                                {
                                    _iceberg_var = array[1];
                                }
                            }
                        }
                    }
                }
                if (dict_acc_setting_default2.ContainsKey(broker_acc))
                {
                    if (dict_acc_setting_default2[broker_acc].ContainsKey(symbol))
                    {
                        string[] values = dict_acc_setting_default2[broker_acc][symbol].Split(',');
                        foreach (var value in values)
                        {
                            string[] array = value.Split(':');
                            if (array.Length >= 2)
                            {
                                if (array[0] == "QTY")
                                {
                                    _iceberg_qty = array[1];
                                }
                                else if (array[0] == "TYPE")
                                {
                                    _iceberg_qtyType = array[1];
                                }
                                else if (array[0] == "RATIO")
                                {
                                    _iceberg_var = array[1];
                                }
                            }
                        }
                    }
                }
                if (dict_acc_setting2.ContainsKey(broker_acc))
                {
                    if (dict_acc_setting2[broker_acc].ContainsKey(symbol))
                    {
                        string[] values = dict_acc_setting2[broker_acc][symbol].Split(',');
                        foreach (var value in values)
                        {
                            string[] array = value.Split(':');
                            if (array.Length >= 2)
                            {
                                if (array[0] == "QTY")
                                {
                                    _iceberg_qty = array[1];
                                }
                                else if (array[0] == "TYPE")
                                {
                                    _iceberg_qtyType = array[1];
                                }
                                else if (array[0] == "RATIO")
                                {
                                    _iceberg_var = array[1];
                                }
                            }
                        }
                    }
                }
                if (_iceberg_qty == "" || _iceberg_qtyType == "" || _iceberg_var == "")
                {
                    skip_ice = true;
                }

                //時間分批
                string _time_qty = "";
                string _time_qtyType = "";
                string _time_var = "";
                string _time_interval = "";
                string _time_intervalType = "";
                string _time_action = "";
                // The time strategy (type 3) is merged only when time slicing is enabled.
                // Otherwise its fields stay empty and are left out of the object.
                if (time_var)
                {
                    if (dict_acc_setting_default3.ContainsKey("ALL"))
                    {
                        if (dict_acc_setting_default3["ALL"].ContainsKey(symbol))
                        {
                            string[] values = dict_acc_setting_default3["ALL"][symbol].Split(',');
                            foreach (var value in values)
                            {
                                string[] array = value.Split(':');
                                if (array.Length >= 2)
                                {
                                    if (array[0] == "QTY")
                                    {
                                        _time_qty = array[1];
                                    }
                                    else if (array[0] == "QTY_TYPE")
                                    {
                                        _time_qtyType = array[1];
                                    }
                                    else if (array[0] == "VARIANCE")
                                    {
                                        _time_var = array[1];
                                    }
                                    else if (array[0] == "INTERVAL")
                                    {
                                        _time_interval = array[1];
                                    }
                                    else if (array[0] == "INTERVAL_TYPE")
                                    {
                                        // The INTERVAL_TYPE index maps to a unit text: 0 to "m", 1
                                        // to "s", 2 to "ms". Other indexes keep the unit from the
                                        // earlier layer.
                                        if (array[1] == "0")
                                        {
                                            _time_intervalType = "m";
                                        }
                                        else if (array[1] == "1")
                                        {
                                            _time_intervalType = "s";
                                        }
                                        else if (array[1] == "2")
                                        {
                                            _time_intervalType = "ms";
                                        }
                                    }
                                    else if (array[0] == "LEFTOVERACTION")
                                    {
                                        _time_action = array[1];
                                    }
                                }
                            }
                        }
                    }
                    if (dict_acc_setting_default3.ContainsKey(broker_acc))
                    {
                        if (dict_acc_setting_default3[broker_acc].ContainsKey(symbol))
                        {
                            string[] values = dict_acc_setting_default3[broker_acc][symbol].Split(',');
                            foreach (var value in values)
                            {
                                string[] array = value.Split(':');
                                if (array.Length >= 2)
                                {
                                    if (array[0] == "QTY")
                                    {
                                        _time_qty = array[1];
                                    }
                                    else if (array[0] == "QTY_TYPE")
                                    {
                                        _time_qtyType = array[1];
                                    }
                                    else if (array[0] == "VARIANCE")
                                    {
                                        _time_var = array[1];
                                    }
                                    else if (array[0] == "INTERVAL")
                                    {
                                        _time_interval = array[1];
                                    }
                                    else if (array[0] == "INTERVAL_TYPE")
                                    {
                                        if (array[1] == "0")
                                        {
                                            _time_intervalType = "m";
                                        }
                                        else if (array[1] == "1")
                                        {
                                            _time_intervalType = "s";
                                        }
                                        else if (array[1] == "2")
                                        {
                                            _time_intervalType = "ms";
                                        }
                                    }
                                    else if (array[0] == "LEFTOVERACTION")
                                    {
                                        _time_action = array[1];
                                    }
                                }
                            }
                        }
                    }
                    if (dict_acc_setting3.ContainsKey(broker_acc))
                    {
                        if (dict_acc_setting3[broker_acc].ContainsKey(symbol))
                        {
                            string[] values = dict_acc_setting3[broker_acc][symbol].Split(',');
                            foreach (var value in values)
                            {
                                string[] array = value.Split(':');
                                if (array.Length >= 2)
                                {
                                    if (array[0] == "QTY")
                                    {
                                        _time_qty = array[1];
                                    }
                                    else if (array[0] == "QTY_TYPE")
                                    {
                                        _time_qtyType = array[1];
                                    }
                                    else if (array[0] == "VARIANCE")
                                    {
                                        _time_var = array[1];
                                    }
                                    else if (array[0] == "INTERVAL")
                                    {
                                        _time_interval = array[1];
                                    }
                                    else if (array[0] == "INTERVAL_TYPE")
                                    {
                                        if (array[1] == "0")
                                        {
                                            _time_intervalType = "m";
                                        }
                                        else if (array[1] == "1")
                                        {
                                            _time_intervalType = "s";
                                        }
                                        else if (array[1] == "2")
                                        {
                                            _time_intervalType = "ms";
                                        }
                                    }
                                    else if (array[0] == "LEFTOVERACTION")
                                    {
                                        _time_action = array[1];
                                    }
                                }
                            }
                        }
                    }
                    // All six fields are required. For example, a user entry with every key except
                    // INTERVAL, and no INTERVAL in either default layer, marks the time strategy
                    // skipped.
                    if (_time_qty == "" || _time_qtyType == "" || _time_var == "" || _time_interval == "" || _time_intervalType == "" || _time_action == "")
                    {
                        skip_time = true;
                    }
                }

                // Skipped strategies that are not all skipped together still appear in the object,
                // with empty strings.
                if (skip_auto && skip_all && skip_ice && skip_time)
                {
                    return jsonObject;
                }
                // btn_delete_Click and btn_remove_Click set Command again and overwrite ENABLE
                // with "0" after this returns.
                jsonObject = new JObject();
                jsonObject["Command"] =  "AutoSliced";
                jsonObject["ENABLE"] =  _isEnable;
                jsonObject["SlicedType"] = _slicedType;
                jsonObject["QTY"] = _qty;
                jsonObject["AllSliced_Qty"] = _allSliced_qty;
                jsonObject["AllSliced_QtyType"] = _allSliced_qtyType;
                jsonObject["Iceberg_Qty"] = _iceberg_qty;
                jsonObject["Iceberg_QtyType"] = _iceberg_qtyType;
                jsonObject["Iceberg_Var"] = _iceberg_var;
                // Time fields are added only with time slicing enabled, so the object has nine
                // keys without them and fifteen with them.
                if (time_var)
                {
                    jsonObject["TimeSliced_Qty"] = _time_qty;
                    jsonObject["TimeSliced_QtyType"] = _time_qtyType;
                    jsonObject["TimeSliced_Var"] = _time_var;
                    jsonObject["TimeSliced_Interval"] = _time_interval;
                    jsonObject["TimeSliced_IntType"] = _time_intervalType;
                    jsonObject["TimeSliced_Action"] = _time_action;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


            return jsonObject;
        }

        /// <summary>
        /// Fills the controls of all four strategies from the default files' "ALL" entry for
        /// productType (for example FUTURE or STOCK), with every change handler detached so nothing
        /// is written back. Values that fail to parse become 0, which selects the first combo entry
        /// or sets a spinner to 0. A key missing from the entry leaves its control as it was, and a
        /// productType with no entry changes nothing.
        /// </summary>
        private void LoadDefaultSetting(string productType)
        {
            try
            {
                // This detach list has to match the re-attach list at the end and the wiring in
                // the constructor. A handler left attached would call ConfirmChange for each value
                // set below.
                intUpDown_qty1.ValueChanged -= IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged -= Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged -= IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged -= Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged -= IntUpDown_ratio_ValueChanged;

                intUpDown_timeSliced_interval.ValueChanged -= IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged -= Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged -= IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged -= Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged -= IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged -= Combobox_timeSliced_leftOverAction_SelectionChanged;

                radioBtn_autoSliced_on.Click -= RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click -= RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged -= IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged -= Combobox_autoSliced_type_SelectionChanged;

                if (dict_acc_setting_default1.ContainsKey("ALL"))
                {
                    var dict = dict_acc_setting_default1["ALL"];
                    if (dict.ContainsKey(productType))
                    {
                        // Example: an entry "TYPE:1,QTY:20" selects the second entry of
                        // combobox_type1 and sets intUpDown_qty1 to 20.
                        string[] array = dict[productType].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "TYPE":
                                    combobox_type1.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_qty1.Value = _value_int;
                                    break;
                            }
                        }
                    }
                }
                if (dict_acc_setting_default2.ContainsKey("ALL"))
                {
                    var dict = dict_acc_setting_default2["ALL"];
                    if (dict.ContainsKey(productType))
                    {
                        string[] array = dict[productType].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "TYPE":
                                    combobox_type2.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_qty2.Value = _value_int;
                                    break;
                                case "RATIO":
                                    intUpDown_ratio.Value = _value_int;
                                    break;
                            }
                        }
                    }
                }
                if (dict_acc_setting_default3.ContainsKey("ALL"))
                {
                    var dict = dict_acc_setting_default3["ALL"];
                    if (dict.ContainsKey(productType))
                    {
                        string[] array = dict[productType].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "INTERVAL_TYPE":
                                    combobox_timeSliced_interval.SelectedIndex = _value_int;
                                    break;
                                case "INTERVAL":
                                    intUpDown_timeSliced_interval.Value = _value_int;
                                    break;
                                case "QTY_TYPE":
                                    combobox_timeSliced_qtyType.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_timeSliced_qty.Value = _value_int;
                                    break;
                                case "VARIANCE":
                                    intUpDown_timeSliced_variance.Value = _value_int;
                                    break;
                                case "LEFTOVERACTION":
                                    combobox_timeSliced_leftOverAction.SelectedIndex = _value_int;
                                    break;
                            }
                        }
                    }
                }
                // Auto defaults: ENABLE "1" checks the on radio, and any other value checks the
                // off radio. Setting IsChecked in code does not raise Click, and the Click
                // handlers are detached anyway.
                if (dict_acc_setting_default4.ContainsKey("ALL"))
                {
                    var dict = dict_acc_setting_default4["ALL"];
                    if (dict.ContainsKey(productType))
                    {
                        string[] array = dict[productType].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "ENABLE":
                                    if (_value == "1")
                                    {
                                        radioBtn_autoSliced_on.IsChecked = true;
                                    }
                                    else
                                    {
                                        radioBtn_autoSliced_off.IsChecked = true;
                                    }
                                    break;
                                case "TYPE": //類型,0部位,1比例,2金額
                                    combobox_autoSliced_type.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_autoSliced_qty.Value = _value_int;
                                    break;
                            }
                        }
                    }
                }
                // Handlers are re-attached in the same set they were detached, so later user edits
                // write through ConfirmChange again.
                intUpDown_qty1.ValueChanged += IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged += Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged += IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged += Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;

                intUpDown_timeSliced_interval.ValueChanged += IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged += Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged += IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged += Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged += IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged += Combobox_timeSliced_leftOverAction_SelectionChanged;

                radioBtn_autoSliced_on.Click += RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click += RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged += IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged += Combobox_autoSliced_type_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Overlays the stored user values for the current account and symbol onto the controls,
        /// again with handlers detached. It sets only the keys present in the stored entry and
        /// relies on LoadDefaultSetting having filled the rest; listBox_product_SelectionChanged
        /// calls the two in that order. It also sets which buttons are usable for the selection.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                intUpDown_qty1.ValueChanged -= IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged -= Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged -= IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged -= Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged -= IntUpDown_ratio_ValueChanged;

                intUpDown_timeSliced_interval.ValueChanged -= IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged -= Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged -= IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged -= Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged -= IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged -= Combobox_timeSliced_leftOverAction_SelectionChanged;

                radioBtn_autoSliced_on.Click -= RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click -= RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged -= IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged -= Combobox_autoSliced_type_SelectionChanged;

                // The ALL account hides grid_buttons; other accounts show it.
                if (select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }

                // Built-in category items (ALL, FUTURE, OPTION, STOCK, BOND and the three exchange
                // tags) cannot be removed; only specific symbols added for an account enable
                // btn_remove. btn_remove_Click repeats the same list as its own guard.
                if (select_symbol == "ALL" || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK" || select_symbol == "BOND"
                    || select_symbol == "TC.S.SSE.204"
                    || select_symbol == "TC.S.SZSE.131"
                    || select_symbol == "TC.S.SSE.TYPE34")
                {
                    btn_remove.IsEnabled = false;
                }
                else
                {
                    btn_remove.IsEnabled = true;
                }

                if (dict_acc_setting1.ContainsKey(select_broker_acc))
                {
                    var dict = dict_acc_setting1[select_broker_acc];
                    if (dict.ContainsKey(select_symbol))
                    {
                        string[] array = dict[select_symbol].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "TYPE": //類型,0手數,1金額
                                    combobox_type1.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_qty1.Value = _value_int;
                                    break;
                            }
                        }
                    }
                }
                if (dict_acc_setting2.ContainsKey(select_broker_acc))
                {
                    var dict = dict_acc_setting2[select_broker_acc];
                    if (dict.ContainsKey(select_symbol))
                    {
                        string[] array = dict[select_symbol].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "TYPE":
                                    combobox_type2.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_qty2.Value = _value_int;
                                    break;
                                case "RATIO":
                                    intUpDown_ratio.Value = _value_int;
                                    break;
                            }
                        }
                    }
                }
                if (dict_acc_setting3.ContainsKey(select_broker_acc))
                {
                    var dict = dict_acc_setting3[select_broker_acc];
                    if (dict.ContainsKey(select_symbol))
                    {
                        string[] array = dict[select_symbol].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "INTERVAL_TYPE":
                                    combobox_timeSliced_interval.SelectedIndex = _value_int;
                                    break;
                                case "INTERVAL":
                                    intUpDown_timeSliced_interval.Value = _value_int;
                                    break;
                                case "QTY_TYPE":
                                    combobox_timeSliced_qtyType.SelectedIndex = _value_int;
                                    break;
                                case "QTY":
                                    intUpDown_timeSliced_qty.Value = _value_int;
                                    break;
                                case "VARIANCE":
                                    intUpDown_timeSliced_variance.Value = _value_int;
                                    break;
                                case "LEFTOVERACTION":
                                    combobox_timeSliced_leftOverAction.SelectedIndex = _value_int;
                                    break;
                            }
                        }
                    }
                }
                if (dict_acc_setting4.ContainsKey(select_broker_acc))
                {
                    var dict = dict_acc_setting4[select_broker_acc];
                    if (dict.ContainsKey(select_symbol))
                    {
                        string[] array = dict[select_symbol].Split(',');
                        foreach (string item in array)
                        {
                            string[] items = item.Split(':');
                            string _key = items[0];
                            string _value = items[1];
                            int _value_int = 0;
                            int.TryParse(_value, out _value_int);
                            switch (_key)
                            {
                                case "ENABLE":
                                    if (_value == "1")
                                    {
                                        radioBtn_autoSliced_on.IsChecked = true;
                                    }
                                    else
                                    {
                                        radioBtn_autoSliced_off.IsChecked = true;
                                    }
                                    break;
                                case "TYPE": //類型,0部位,1比例,2金額
                                    combobox_autoSliced_type.SelectedIndex = _value_int;
                                    break;
                                case "QTY": //大於等於
                                    intUpDown_autoSliced_qty.Value = _value_int;
                                    break;
                            }
                        }
                    }
                }

                intUpDown_qty1.ValueChanged += IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged += Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged += IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged += Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;

                intUpDown_timeSliced_interval.ValueChanged += IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged += Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged += IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged += Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged += IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged += Combobox_timeSliced_leftOverAction_SelectionChanged;

                radioBtn_autoSliced_on.Click += RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click += RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged += IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged += Combobox_autoSliced_type_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 選擇事件處理
        /// <summary>
        /// Has two paths. The "+" item opens an account picker and adds the chosen account; any
        /// other item rebuilds the product list for that account and loads its settings. Several
        /// SelectedIndex assignments inside re-enter this handler or fire
        /// listBox_product_SelectionChanged synchronously, so the order of the steps matters.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex = -1 in Reload, and removal of the selected item, both arrive here
                // with no selection. They return without touching select_broker_acc.
                if (comboBox_account.SelectedItem == null)
                {
                    return;
                }
                if (comboBox_account.SelectedItem != null)
                {
                    var comboboxItem = comboBox_account.SelectedItem as ComboBoxItem;
                    if (comboboxItem != null && comboboxItem.Tag != null)
                    {
                        // An item without a Tag keeps the previous account.
                        select_broker_acc = comboboxItem.Tag.ToString();
                    }

                    // select_broker_acc holds "+" while the dialog is open; it is replaced when a
                    // new index is selected below.
                    if (select_broker_acc == "+")
                    {
                        Window parent_win = Window.GetWindow(this);
                        SelectTradeAlertAccountWindow win = new SelectTradeAlertAccountWindow();
                        if (parent_win != null)
                        {
                            win.Owner = parent_win;
                        }
                        win.ShowDialog();
                        if (win.DialogResult.HasValue)
                        {
                            if (win.DialogResult.Value)
                            {
                                if (!string.IsNullOrEmpty(win.select_broker_acc))
                                {
                                    //重複檢查
                                    int insertPos = -1;
                                    // Looks for an existing item with the picked account tag, so
                                    // the same account is never listed twice; a match is simply
                                    // selected.
                                    foreach (var _item in comboBox_account.Items)
                                    {
                                        ComboBoxItem comboboxItem2 = _item as ComboBoxItem;
                                        if (comboboxItem2 != null)
                                        {
                                            if (comboboxItem2.Tag.ToString() == win.select_broker_acc)
                                            {
                                                insertPos = comboBox_account.Items.IndexOf(_item);
                                                break;
                                            }
                                        }
                                    }
                                    if (insertPos < 0)
                                    {
                                        ComboBoxItem newItem = new ComboBoxItem();
                                        newItem.Content = win.select_account_name;
                                        newItem.Tag = win.select_broker_acc;
                                        // Inserting at Count - 1 keeps "+" last. Example: with
                                        // items ALL, A, + (count 3), the new account goes to index
                                        // 2 and + moves to index 3.
                                        insertPos = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(insertPos, newItem);
                                        // Selecting the new item re-enters this handler. That call
                                        // sets select_broker_acc to the new account, rebuilds the
                                        // product list, selects product index 0 and loads its
                                        // controls, all before control returns here.
                                        comboBox_account.SelectedIndex = insertPos;

                                        // FUTURE defaults are then loaded whatever the selected
                                        // product is, and ConfirmChange saves each type under the
                                        // new account and the product selected at index 0. The
                                        // type 1 entry also puts the account into
                                        // dict_acc_setting1, which is what Reload lists.
                                        LoadDefaultSetting("FUTURE");

                                        //建立一筆同預設專屬商品風控
                                        ConfirmChange(1);
                                        ConfirmChange(2);
                                        ConfirmChange(3);
                                        ConfirmChange(4);
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = insertPos;
                                    }
                                }
                                else
                                {
                                    // An empty pick or a cancelled dialog falls back to index 0,
                                    // which re-enters this handler with that item.
                                    comboBox_account.SelectedIndex = 0;// select all
                                }
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = 0;// select all
                            }
                        }
                    }
                    else
                    {
                        // Clears the selection, then removes every item whose tag is not one of
                        // the built-in categories, so only this account's own symbols are added
                        // back.
                        listBox_product.SelectedIndex = -1;

                        //移除專屬商品項
                        foreach (ListBoxItem _item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            if (_item.Tag.ToString() != "ALL" &&
                                _item.Tag.ToString() != "FUTURE" &&
                                _item.Tag.ToString() != "OPTION" &&
                                _item.Tag.ToString() != "STOCK" &&
                                _item.Tag.ToString() != "BOND" &&
                                _item.Tag.ToString() != "TC.S.SSE.204" &&
                                _item.Tag.ToString() != "TC.S.SZSE.131" &&
                                _item.Tag.ToString() != "TC.S.SSE.TYPE34")
                            {
                                listBox_product.Items.Remove(_item);
                            }
                        }
                        // Selecting index 0 here fires listBox_product_SelectionChanged before the
                        // account's own symbols are added, so this first selection is made among
                        // the remaining built-in items.
                        listBox_product.SelectedIndex = 0;

                        // The product list comes only from the account's keys in
                        // dict_acc_setting1; symbols stored only in the other three files are not
                        // listed. Names come from Common.dict_product_name, falling back to the
                        // raw symbol.
                        if (dict_acc_setting1.ContainsKey(select_broker_acc))
                        {
                            foreach (var symbol in dict_acc_setting1[select_broker_acc].Keys.ToList())
                            {
                                if (symbol != "ALL"
                                    && symbol != "FUTURE" && symbol != "OPTION" && symbol != "STOCK" && symbol != "BOND"
                                    && symbol != "TC.S.SSE.204"
                                    && symbol != "TC.S.SZSE.131"
                                    && symbol != "TC.S.SSE.TYPE34")
                                {
                                    ListBoxItem newItem = new ListBoxItem();
                                    newItem.Content = symbol;
                                    if (Common.dict_product_name.ContainsKey(symbol))
                                    {
                                        newItem.Content = Common.dict_product_name[symbol];
                                    }
                                    newItem.Tag = symbol;
                                    listBox_product.Items.Add(newItem);
                                }
                            }
                        }
                        // Loads the stored values for this account and the product selected above;
                        // the product handler has already done the same once.
                        LoadSetting();
                    }
                }
            }catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 讀取預設INI
        /// </summary>
        private void ReadDefaultINI(int type)
        {
            // Loads one *_default.ini file into the matching default dictionary; each section
            // becomes a dictionary of its key=value lines. Sections are replaced one at a time and
            // never removed, and a missing file leaves the dictionary as it was. For type 1 it
            // then removes from listBox_product each built-in category whose key is absent from
            // the ALL section, so that default file decides which categories are offered.
            try
            {
                string time_var = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1");
                string auto_var = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1");
                if (type == 3 && time_var != "1") //時間分批
                {
                    return;
                }
                if (type == 4 && auto_var != "1") //自動分批
                {
                    return;
                }

                string keyFile = Prop.AppRootPath + "SlicedSetting_default.ini";
                if (type == 2)
                {
                    keyFile = Prop.AppRootPath + "IcebergSetting_default.ini";
                }
                else if (type == 3)
                {
                    keyFile = Prop.AppRootPath + "TimeSlicedSetting_default.ini";
                }
                else if (type == 4)
                {
                    keyFile = Prop.AppRootPath + "AutoSlicedSetting_default.ini";
                }

                if (File.Exists(keyFile))
                {
                    string[] sections = Common.ReadSections(keyFile);
                    if (sections == null)
                    {
                        return;
                    }

                    foreach (string section in sections)
                    {
                        var data1 = new Dictionary<string, string>();
                        string[] keyValuePairs = Common.ReadKeyValuePairs(section, keyFile);
                        if (keyValuePairs != null)
                        {
                            foreach (string keyValuePair in keyValuePairs)
                            {
                                // Only the text between the first and second '=' is kept as the
                                // value.
                                string[] keyValue = keyValuePair.Split('=');
                                string key = keyValue[0];
                                string value = keyValue[1];
                                data1[key] = value;
                            }

                            if (type == 1)
                            {
                                dict_acc_setting_default1[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                            else if (type == 2)
                            {
                                dict_acc_setting_default2[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                            else if (type == 3)
                            {
                                dict_acc_setting_default3[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                            else if (type == 4)
                            {
                                dict_acc_setting_default4[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                        }
                    }
                }

                // Pruning runs only when an ALL section exists; with no default file, every
                // built-in item stays. Nothing in this class adds a removed item back, even though
                // this runs again after each ConfirmChange.
                if (type == 1 && dict_acc_setting_default1.ContainsKey("ALL"))
                {
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("FUTURE"))
                    {
                        listBox_product.Items.Remove(listBoxItem_future);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("OPTION"))
                    {
                        listBox_product.Items.Remove(listBoxItem_option);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("STOCK"))
                    {
                        listBox_product.Items.Remove(listBoxItem_stock);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("BOND"))
                    {
                        listBox_product.Items.Remove(listBoxItem_bond);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("TC.S.SSE.204"))
                    {
                        listBox_product.Items.Remove(listBoxItem_sse204);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("TC.S.SZSE.131"))
                    {
                        listBox_product.Items.Remove(listBoxItem_szse131);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("TC.S.SSE.TYPE34"))
                    {
                        listBox_product.Items.Remove(listBoxItem_sse34);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 讀取INI
        /// </summary>
        private void ReadINI(int type)
        {
            // Reads the four user files into dict_acc_setting1–4 the same way ReadDefaultINI reads
            // defaults, without the product pruning. A section that has vanished from the file
            // keeps its old entry in memory, which is why btn_delete_Click removes the account
            // from the dictionaries itself.
            try
            {
                string time_var = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1");
                string auto_var = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1");
                if (type == 3 && time_var != "1") //時間分批
                {
                    return;
                }
                if (type == 4 && auto_var != "1") //自動分批
                {
                    return;
                }

                string keyFile = Prop.AppRootPath + "SlicedSetting.ini";
                if (type == 2)
                {
                    keyFile = Prop.AppRootPath + "IcebergSetting.ini";
                }
                else if (type == 3)
                {
                    keyFile = Prop.AppRootPath + "TimeSlicedSetting.ini";
                }
                else if (type == 4)
                {
                    keyFile = Prop.AppRootPath + "AutoSlicedSetting.ini";
                }

                if (File.Exists(keyFile))
                {
                    string[] sections = Common.ReadSections(keyFile);
                    if (sections == null)
                    {
                        return;
                    }

                    foreach (string section in sections)
                    {
                        var data1 = new Dictionary<string, string>();
                        string[] keyValuePairs = Common.ReadKeyValuePairs(section, keyFile);
                        if (keyValuePairs != null)
                        {
                            foreach (string keyValuePair in keyValuePairs)
                            {
                                string[] keyValue = keyValuePair.Split('=');
                                string key = keyValue[0];
                                string value = keyValue[1];
                                data1[key] = value;
                            }

                            if (type == 1)
                            {
                                dict_acc_setting1[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                            else if (type == 2)
                            {
                                dict_acc_setting2[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                            else if (type == 3)
                            {
                                dict_acc_setting3[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                            else if (type == 4)
                            {
                                dict_acc_setting4[section] = data1; //查詢設定檔有此一帳號或帳號為ALL
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the files of disabled features, then resends the auto-slicing JSON for each
        /// account and symbol it knows about. With EnableSlicedSetting off, SlicedSetting.ini is
        /// deleted and processing continues; with auto slicing off, AutoSlicedSetting.ini is
        /// deleted and nothing is sent. It uses the dictionaries as currently loaded and re-reads
        /// no file.
        /// </summary>
        public void RestoreSlicedSetting()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1") != "1") //分批設定 開啟/關閉
                {
                    string keyFile = Prop.AppRootPath + "SlicedSetting.ini";
                    if (File.Exists(keyFile))
                    {
                        File.Delete(keyFile);
                    }
                }
                if (Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1") != "1") //刪除INI
                {
                    string keyFile = Prop.AppRootPath + "AutoSlicedSetting.ini";
                    if (File.Exists(keyFile))
                    {
                        File.Delete(keyFile);
                    }
                    return;
                }
                if (MainContent.TradeAdvAPI == null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[RestoreSlicedSetting] TradeAdvAPI is null");
                    return;
                }

                //產生json
                var dict_json = new Dictionary<string, Dictionary<string, string>>();
                // Pass 0 collects pairs from the AutoSliced defaults, including the "ALL" section,
                // and pass 1 collects them from the user AutoSliced file. ConvertUserSettingToJson
                // merges all layers itself, so a pair found in both passes gives the same JSON and
                // the second write only repeats it. The two passes simply form the union of pairs.
                for (int i = 0; i < 2; i++)
                {
                    var dict = new Dictionary<string, Dictionary<string, string>>();
                    if (i == 0)
                    {
                        dict = dict_acc_setting_default4;
                    }
                    else if (i == 1)
                    {
                        dict = dict_acc_setting4;
                    }

                    foreach (var broker_acc in dict.Keys.ToList())
                    {
                        foreach (var symbol in dict[broker_acc].Keys.ToList())
                        {
                            JObject jsonObject = ConvertUserSettingToJson(broker_acc, symbol);
                            if (jsonObject != null)
                            {
                                string jsonString = jsonObject.ToString(Formatting.None); // Convert JObject to JSON string (no formatting)
                                if (!dict_json.ContainsKey(broker_acc))
                                {
                                    Dictionary<string, string> _dict = new Dictionary<string, string>();
                                    dict_json[broker_acc] = _dict;
                                }
                                dict_json[broker_acc][symbol] = jsonString;
                            }
                        }
                    }
                }

                // Each account and symbol is sent once, in the order the entries were added to
                // dict_json.
                foreach (var broker_acc in dict_json.Keys.ToList())
                {
                    foreach (var symbol in dict_json[broker_acc].Keys.ToList())
                    {
                        string jsonString = dict_json[broker_acc][symbol];
                        MainContent.TradeAdvAPI.SetTradeCustom(broker_acc, symbol, jsonString);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[RestoreSlicedSetting] SetTradeCustom " + broker_acc + " " + symbol + " " + jsonString);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the account combo from SlicedSetting.ini. It clears the selection, removes each
        /// account item except ALL and "+", re-reads the four user files and inserts one item per
        /// dict_acc_setting1 section other than ALL. Each insert goes to index 1, so accounts end
        /// up between ALL and "+" in reverse order of the dictionary keys. Selecting index 0 at the
        /// end runs comboBox_account_SelectionChanged for it.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Setting -1 first makes the account handler return on its null check, so removing
                // items below reloads nothing.
                comboBox_account.SelectedIndex = -1;

                //移除帳號
                foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(item);
                    }
                }

                ReadINI(1);
                ReadINI(2);
                ReadINI(3);
                ReadINI(4);

                foreach (var broker_acc in dict_acc_setting1.Keys.ToList())
                {
                    if (broker_acc == "ALL")
                    {
                        continue;
                    }
                    ComboBoxItem newItem = new ComboBoxItem();
                    newItem.Tag = broker_acc;
                    // The shown name comes from TradeAccount.dict_showName when the account is
                    // known there, otherwise the raw account key is shown.
                    if (SystemManager.TradeAccount.dict_showName.ContainsKey(broker_acc))
                    {
                        newItem.Content = SystemManager.TradeAccount.dict_showName[broker_acc];
                    }
                    else
                    {
                        newItem.Content = broker_acc;
                    }
                    comboBox_account.Items.Insert(1, newItem);
                }

                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Opens the product picker as a modal dialog. It reuses
        /// RiskSettingProductSelectWindow.self when one exists and otherwise creates one with 1;
        /// m_type is set to 1 on either path. This control adds products when it receives
        /// APPM_AddSlicedProduct, handled in OnFrameworkMessageEx.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow win = null;
                if (RiskSettingProductSelectWindow.self == null)
                {
                    win = new RiskSettingProductSelectWindow(1); //分批策略
                }
                else
                {
                    win = RiskSettingProductSelectWindow.self;
                }
                win.m_type = 1;
                Window parent_win = Window.GetWindow(this);
                win.parent_win = parent_win;
                win.Owner = parent_win;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes one account-specific symbol. It drops the list item, clears the symbol key in
        /// all four files, sends its JSON with ENABLE "0", publishes the change, removes the symbol
        /// from the four dictionaries and selects the neighbouring item. Built-in categories and an
        /// empty selection return at once.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (select_symbol == "" || select_symbol == "ALL"
                    || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK" || select_symbol == "BOND"
                    || select_symbol == "TC.S.SSE.204"
                    || select_symbol == "TC.S.SZSE.131"
                    || select_symbol == "TC.S.SSE.TYPE34")
                {
                    return;
                }

                // index ends as the position before the removed item. Example: removing the item
                // at position 6 selects position 5, while removing the item at 0 gives -1 and
                // falls back to 0. If no item matches, index stays 0.
                int index = 0;
                foreach (ListBoxItem _item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (_item.Tag.ToString() == select_symbol)
                    {
                        index = listBox_product.Items.IndexOf(_item) - 1;
                        listBox_product.Items.Remove(_item);
                    }
                }

                for (int i = 1; i <= 4; i++)
                {
                    string keyFile = Prop.AppRootPath + "SlicedSetting.ini";
                    if (i == 2)
                    {
                        keyFile = Prop.AppRootPath + "IcebergSetting.ini";
                    }
                    else if (i == 3)
                    {
                        keyFile = Prop.AppRootPath + "TimeSlicedSetting.ini";
                    }
                    else if (i == 4)
                    {
                        keyFile = Prop.AppRootPath + "AutoSlicedSetting.ini";
                    }
                    // Writes a null value for the account section and symbol key, paired with the
                    // dictionary removals further down.
                    Common.WriteString(select_broker_acc, select_symbol, null, keyFile);
                }

                // The JSON is built before the dictionaries are edited, so it still carries this
                // pair's stored values; only ENABLE is forced to "0".
                JObject jsonObject = ConvertUserSettingToJson(select_broker_acc, select_symbol);
                if (jsonObject != null)
                {
                    jsonObject["Command"] = "AutoSliced";
                    jsonObject["ENABLE"] = "0";
                    string jsonString = jsonObject.ToString(Formatting.None); // Convert JObject to JSON string (no formatting)
                    MainContent.TradeAdvAPI.SetTradeCustom(select_broker_acc, select_symbol, jsonString);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_remove_Click] SetTradeCustom " + select_broker_acc + " " + select_symbol + " " + jsonString);
                }
                //發訊告知交易已變更
                object publishResult = null;
                MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref publishResult);
                Func.SystemLogger(Define.LogStatus.DEBUG, null, "sliced_setting_change publish");

                // Also removed from memory so the dictionaries match the files without waiting for
                // a re-read. ReadINI refreshes an account section only while the file still lists
                // it.
                if (dict_acc_setting1.ContainsKey(select_broker_acc) && dict_acc_setting1[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting1[select_broker_acc].Remove(select_symbol);
                }
                if (dict_acc_setting2.ContainsKey(select_broker_acc) && dict_acc_setting2[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting2[select_broker_acc].Remove(select_symbol);
                }
                if (dict_acc_setting3.ContainsKey(select_broker_acc) && dict_acc_setting3[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting3[select_broker_acc].Remove(select_symbol);
                }
                if (dict_acc_setting4.ContainsKey(select_broker_acc) && dict_acc_setting4[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting4[select_broker_acc].Remove(select_symbol);
                }

                // Changing the selection runs listBox_product_SelectionChanged for the neighbour,
                // which loads its controls.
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

        /// <summary>
        /// Handles the APPM_AddSlicedProduct message, whose data is "tag,display name"; other
        /// groups are ignored. A tag that is already listed is just selected. A new tag is added
        /// and selected, its product-type defaults are loaded, and ConfirmChange saves them for all
        /// four types under the current account.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddSlicedProduct")
                {
                    // Example: "TC.F.SAMPLE,Sample" gives the tag TC.F.SAMPLE, the shown text
                    // Sample and the product type FUTURE. A display name that contains a comma is
                    // cut at it.
                    string[] strData = MsgData.ToString().Split(',');
                    string strProduct = ""; int SelectIndex = -1;
                    foreach (var _item in listBox_product.Items)
                    {
                        var comboboxItem = _item as ListBoxItem;
                        if (comboboxItem != null)
                        {
                            if (comboboxItem.Tag.ToString() == strData[0])
                            {
                                SelectIndex = listBox_product.Items.IndexOf(_item);
                                break;
                            }
                        }
                    }
                    // For an existing tag, strProduct stays empty, so _productType stays "" and
                    // LoadDefaultSetting looks up an empty product type. ConfirmChange then saves
                    // what the controls already show.
                    if (SelectIndex >= 0)
                    {
                        listBox_product.SelectedIndex = SelectIndex;
                    }
                    else
                    {
                        ListBoxItem newItem = new ListBoxItem();
                        newItem.Content = strData[1];
                        newItem.Tag = strData[0];
                        strProduct = newItem.Tag.ToString();
                        listBox_product.Items.Add(newItem);
                        // Selecting the new item runs listBox_product_SelectionChanged
                        // synchronously, which sets select_symbol to the new tag. The TC.S branch
                        // below tests select_symbol and relies on that.
                        listBox_product.SelectedItem = newItem;
                    }

                    string _productType = "";
                    if (strProduct.StartsWith("TC.F."))
                    {
                        _productType = "FUTURE";
                    }
                    else if (strProduct.StartsWith("TC.O."))
                    {
                        _productType = "OPTION";
                    }
                    else if (strProduct.StartsWith("TC.S."))
                    {
                        // The bond, exchange and TYPE34 tests are the same ones
                        // listBox_product_SelectionChanged applies.
                        if (Util.GetBondsType(select_symbol) != "")
                        {
                            _productType = "BOND";
                            if (select_symbol.StartsWith("TC.S.SSE.204"))
                            {
                                _productType = "TC.S.SSE.204";
                            }
                            else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                            {
                                _productType = "TC.S.SZSE.131";
                            }
                        }
                        else if (select_symbol.StartsWith("TC.S.SSE.TYPE34"))
                        {
                            _productType = "TC.S.SSE.TYPE34";
                        }
                        else
                        {
                            _productType = "STOCK";
                        }
                    }

                    // Defaults for the type overwrite the controls, then each type is saved for
                    // the current account and the new symbol. ConfirmChange skips types 3 and 4
                    // when their feature is off.
                    LoadDefaultSetting(_productType);


                    ConfirmChange(1);
                    ConfirmChange(2);
                    ConfirmChange(3);
                    ConfirmChange(4);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes the selected item current. It sets select_symbol and productType, relabels the
        /// first entry of both type combos, loads defaults and then stored values into the
        /// controls, publishes sliced_setting_change, and sets the step and minimum of the quantity
        /// spinners for the product.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox_product.SelectedItem == null)
                {
                    return;
                }
                var comboboxItem = listBox_product.SelectedItem as ListBoxItem;
                if (comboboxItem != null)
                {
                    if (comboboxItem.Tag != null) {
                        select_symbol = comboboxItem.Tag.ToString();
                    }
                    // productType starts as the tag itself, so built-in items map to their own tag
                    // (ALL stays ALL, FUTURE stays FUTURE). Specific symbols are mapped by prefix:
                    // TC.F. to FUTURE and TC.O. to OPTION. TC.S. becomes BOND or one of its
                    // exchange tags when Util.GetBondsType returns non-empty text, and otherwise
                    // TC.S.SSE.TYPE34 or STOCK.
                    productType = select_symbol;
                    if (select_symbol.StartsWith("TC.F."))
                    {
                        productType = "FUTURE";
                    }
                    else if (select_symbol.StartsWith("TC.O."))
                    {
                        productType = "OPTION";
                    }
                    else if (select_symbol.StartsWith("TC.S."))
                    {
                        if (Util.GetBondsType(select_symbol) != "")
                        {
                            productType = "BOND";
                            if (select_symbol.StartsWith("TC.S.SSE.204"))
                            {
                                productType = "TC.S.SSE.204";
                            }
                            else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                            {
                                productType = "TC.S.SZSE.131";
                            }
                        }
                        else if (select_symbol.StartsWith("TC.S.SSE.TYPE34"))
                        {
                            productType = "TC.S.SSE.TYPE34";
                        }
                        else
                        {
                            productType = "STOCK";
                        }
                    }

                    // The first entry of combobox_type1 and combobox_type2 is relabelled from
                    // resources k07, k08 and k09 for these product types. Other product types keep
                    // whatever label was set last.
                    if (productType == "FUTURE" || productType == "OPTION")
                    {
                        (combobox_type1.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k07", "").ToString();
                        (combobox_type2.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k07", "").ToString();
                    }
                    else if (productType == "STOCK")
                    {
                        //預設值調整//股票
                        (combobox_type1.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k08", "").ToString();
                        (combobox_type2.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k08", "").ToString();
                    }
                    else if (productType == "BOND")
                    {
                        //預設值調整//債券
                        (combobox_type1.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k09", "").ToString();
                        (combobox_type2.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k09", "").ToString();
                    }

                    // Defaults go in first and stored values on top, because LoadSetting sets only
                    // the keys it finds.
                    LoadDefaultSetting(productType);
                    LoadSetting();

                    //發訊告知交易已變更
                    object publishResult = null;
                    MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref publishResult);
                    // Step and minimum follow the product. FUTURE and OPTION get 1. STOCK and BOND
                    // use 100 and 10 while the matching quantity type is on its first entry, and 1
                    // otherwise. Other types such as ALL keep the previous settings. The
                    // auto-sliced quantity spinner is not changed here.
                    if (productType == "FUTURE" || productType == "OPTION")
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;

                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                    else if (productType == "STOCK")
                    {
                        if (combobox_type1.SelectedIndex == 0)
                        {
                            intUpDown_qty1.Increment = 100;
                            intUpDown_qty1.Minimum = 100;
                        }
                        else
                        {
                            intUpDown_qty1.Increment = 1;
                            intUpDown_qty1.Minimum = 1;
                        }

                        if (combobox_type2.SelectedIndex == 0)
                        {
                            intUpDown_qty2.Increment = 100;
                            intUpDown_qty2.Minimum = 100;
                        }
                        else
                        {
                            intUpDown_qty2.Increment = 1;
                            intUpDown_qty2.Minimum = 1;
                        }

                        if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                        {
                            intUpDown_timeSliced_qty.Increment = 100;
                            intUpDown_timeSliced_qty.Minimum = 100;
                        }
                        else
                        {
                            intUpDown_timeSliced_qty.Increment = 1;
                            intUpDown_timeSliced_qty.Minimum = 1;
                        }
                    }
                    else if (productType == "BOND")
                    {
                        if (combobox_type1.SelectedIndex == 0)
                        {
                            intUpDown_qty1.Increment = 10;
                            intUpDown_qty1.Minimum = 10;
                        }
                        else
                        {
                            intUpDown_qty1.Increment = 1;
                            intUpDown_qty1.Minimum = 1;
                        }

                        if (combobox_type2.SelectedIndex == 0)
                        {
                            intUpDown_qty2.Increment = 10;
                            intUpDown_qty2.Minimum = 10;
                        }
                        else
                        {
                            intUpDown_qty2.Increment = 1;
                            intUpDown_qty2.Minimum = 1;
                        }

                        if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                        {
                            intUpDown_timeSliced_qty.Increment = 10;
                            intUpDown_timeSliced_qty.Minimum = 10;
                        }
                        else
                        {
                            intUpDown_timeSliced_qty.Increment = 1;
                            intUpDown_timeSliced_qty.Minimum = 1;
                        }
                    }

                    // Symbol prefixes are checked after the type block and override it.
                    // TC.S.SSE.204 uses 1000, TC.S.SZSE.131 uses 10 and TC.S.SSE.TYPE34 uses 200
                    // while the first quantity type is selected, and 1 otherwise. Example:
                    // TC.S.SSE.TYPE34 on the first entry gets step and minimum 200.
                    if (select_symbol.StartsWith("TC.S.SSE.204")) //債券(上交所股債通)
                    {
                        if (combobox_type1.SelectedIndex == 0)
                        {
                            intUpDown_qty1.Increment = 1000;
                            intUpDown_qty1.Minimum = 1000;
                        }
                        else
                        {
                            intUpDown_qty1.Increment = 1;
                            intUpDown_qty1.Minimum = 1;
                        }

                        if (combobox_type2.SelectedIndex == 0)
                        {
                            intUpDown_qty2.Increment = 1000;
                            intUpDown_qty2.Minimum = 1000;
                        }
                        else
                        {
                            intUpDown_qty2.Increment = 1;
                            intUpDown_qty2.Minimum = 1;
                        }

                        if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                        {
                            intUpDown_timeSliced_qty.Increment = 1000;
                            intUpDown_timeSliced_qty.Minimum = 1000;
                        }
                        else
                        {
                            intUpDown_timeSliced_qty.Increment = 1;
                            intUpDown_timeSliced_qty.Minimum = 1;
                        }
                    }
                    else if (select_symbol.StartsWith("TC.S.SZSE.131")) //債券(深交所通)
                    {
                        if (combobox_type1.SelectedIndex == 0)
                        {
                            intUpDown_qty1.Increment = 10;
                            intUpDown_qty1.Minimum = 10;
                        }
                        else
                        {
                            intUpDown_qty1.Increment = 1;
                            intUpDown_qty1.Minimum = 1;
                        }

                        if (combobox_type2.SelectedIndex == 0)
                        {
                            intUpDown_qty2.Increment = 10;
                            intUpDown_qty2.Minimum = 10;
                        }
                        else
                        {
                            intUpDown_qty2.Increment = 1;
                            intUpDown_qty2.Minimum = 1;
                        }

                        if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                        {
                            intUpDown_timeSliced_qty.Increment = 10;
                            intUpDown_timeSliced_qty.Minimum = 10;
                        }
                        else
                        {
                            intUpDown_timeSliced_qty.Increment = 1;
                            intUpDown_timeSliced_qty.Minimum = 1;
                        }
                    }
                    else if (select_symbol.StartsWith("TC.S.SSE.TYPE34"))
                    {
                        //股票科創板
                        if (combobox_type1.SelectedIndex == 0)
                        {
                            intUpDown_qty1.Increment = 200;
                            intUpDown_qty1.Minimum = 200;
                        }
                        else
                        {
                            intUpDown_qty1.Increment = 1;
                            intUpDown_qty1.Minimum = 1;
                        }

                        if (combobox_type2.SelectedIndex == 0)
                        {
                            intUpDown_qty2.Increment = 200;
                            intUpDown_qty2.Minimum = 200;
                        }
                        else
                        {
                            intUpDown_qty2.Increment = 1;
                            intUpDown_qty2.Minimum = 1;
                        }

                        if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                        {
                            intUpDown_timeSliced_qty.Increment = 200;
                            intUpDown_timeSliced_qty.Minimum = 200;
                        }
                        else
                        {
                            intUpDown_timeSliced_qty.Increment = 1;
                            intUpDown_timeSliced_qty.Minimum = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-derives the step and minimum of intUpDown_qty1 for the new quantity type, using the
        /// same rules as the product handler: STOCK 100 and BOND 10, then symbol overrides of 1000,
        /// 10 and 200 for the first entry, and 1 otherwise. It raises the value to the minimum if
        /// it is lower and saves type 1. FUTURE, OPTION and other types keep the step set when the
        /// product was selected.
        /// </summary>
        private void Combobox_type1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (productType == "STOCK")
                {
                    if (combobox_type1.SelectedIndex == 0)
                    {
                        intUpDown_qty1.Increment = 100;
                        intUpDown_qty1.Minimum = 100;
                    }
                    else
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                else if (productType == "BOND")
                {
                    if (combobox_type1.SelectedIndex == 0)
                    {
                        intUpDown_qty1.Increment = 10;
                        intUpDown_qty1.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }

                if (select_symbol.StartsWith("TC.S.SSE.204"))
                {
                    if (combobox_type1.SelectedIndex == 0)
                    {
                        intUpDown_qty1.Increment = 1000;
                        intUpDown_qty1.Minimum = 1000;
                    }
                    else
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                {
                    if (combobox_type1.SelectedIndex == 0)
                    {
                        intUpDown_qty1.Increment = 10;
                        intUpDown_qty1.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SSE.TYPE34"))
                {
                    //股票科創板
                    if (combobox_type1.SelectedIndex == 0)
                    {
                        intUpDown_qty1.Increment = 200;
                        intUpDown_qty1.Minimum = 200;
                    }
                    else
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }

                // Example: STOCK with quantity 5 switched to the first entry gets minimum 100, so
                // the value becomes 100. Setting Value raises ValueChanged, whose handler also
                // calls ConfirmChange(1), so the file may be written twice with the same text.
                if (intUpDown_qty1.Value < intUpDown_qty1.Minimum)
                {
                    intUpDown_qty1.Value = intUpDown_qty1.Minimum;
                }

                ConfirmChange(1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same rules to the iceberg quantity spinner and saves type 2.
        /// </summary>
        private void Combobox_type2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (productType == "STOCK")
                {
                    if (combobox_type2.SelectedIndex == 0)
                    {
                        intUpDown_qty2.Increment = 100;
                        intUpDown_qty2.Minimum = 100;
                    }
                    else
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                else if (productType == "BOND")
                {
                    if (combobox_type2.SelectedIndex == 0)
                    {
                        intUpDown_qty2.Increment = 10;
                        intUpDown_qty2.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }

                if (select_symbol.StartsWith("TC.S.SSE.204"))
                {
                    if (combobox_type2.SelectedIndex == 0)
                    {
                        intUpDown_qty2.Increment = 1000;
                        intUpDown_qty2.Minimum = 1000;
                    }
                    else
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                {
                    if (combobox_type2.SelectedIndex == 0)
                    {
                        intUpDown_qty2.Increment = 10;
                        intUpDown_qty2.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SSE.TYPE34"))
                {
                    //股票科創板
                    if (combobox_type2.SelectedIndex == 0)
                    {
                        intUpDown_qty2.Increment = 200;
                        intUpDown_qty2.Minimum = 200;
                    }
                    else
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }

                // A value below the new minimum is raised to it; for example, BOND quantity 3
                // becomes 10 on the first entry.
                if (intUpDown_qty2.Value < intUpDown_qty2.Minimum)
                {
                    intUpDown_qty2.Value = intUpDown_qty2.Minimum;
                }

                ConfirmChange(2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Both radio Click handlers save type 4. ConfirmChange reads the on radio to write ENABLE,
        /// so either click stores the current state.
        /// </summary>
        private void RadioBtn_autoSliced_off_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(4);
        }

        private void RadioBtn_autoSliced_on_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(4);
        }

        /// <summary>
        /// A change of auto-sliced type is saved at once and, with auto slicing enabled, pushed as
        /// JSON.
        /// </summary>
        private void Combobox_autoSliced_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmChange(4);
        }
        /// <summary>
        /// A change of the auto-sliced quantity threshold saves type 4 in the same way.
        /// </summary>
        private void IntUpDown_autoSliced_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(4);
        }

        /// <summary>
        /// Each time-sliced control saves type 3, which ConfirmChange ignores while time slicing is
        /// off.
        /// </summary>
        private void Combobox_timeSliced_leftOverAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmChange(3);
        }

        private void IntUpDown_timeSliced_variance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(3);
        }

        /// <summary>
        /// Applies the same step and minimum rules to intUpDown_timeSliced_qty, keyed on
        /// combobox_timeSliced_qtyType, then saves type 3.
        /// </summary>
        private void Combobox_timeSliced_qtyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (productType == "STOCK")
                {
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                    {
                        intUpDown_timeSliced_qty.Increment = 100;
                        intUpDown_timeSliced_qty.Minimum = 100;
                    }
                    else
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                else if (productType == "BOND")
                {
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                    {
                        intUpDown_timeSliced_qty.Increment = 10;
                        intUpDown_timeSliced_qty.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }

                if (select_symbol.StartsWith("TC.S.SSE.204")) //債券(上交所股債通)
                {
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                    {
                        intUpDown_timeSliced_qty.Increment = 1000;
                        intUpDown_timeSliced_qty.Minimum = 1000;
                    }
                    else
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SZSE.131")) //債券(深交所通)
                {
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                    {
                        intUpDown_timeSliced_qty.Increment = 10;
                        intUpDown_timeSliced_qty.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SSE.TYPE34"))
                {
                    //股票科創板
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0)
                    {
                        intUpDown_timeSliced_qty.Increment = 200;
                        intUpDown_timeSliced_qty.Minimum = 200;
                    }
                    else
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }

                // Example: a TC.S.SSE.204 symbol with quantity 200 on the first entry is raised to
                // 1000.
                if (intUpDown_timeSliced_qty.Value < intUpDown_timeSliced_qty.Minimum)
                {
                    intUpDown_timeSliced_qty.Value = intUpDown_timeSliced_qty.Minimum;
                }

                ConfirmChange(3);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void IntUpDown_timeSliced_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(3);
        }

        private void Combobox_timeSliced_interval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmChange(3);
        }

        private void IntUpDown_timeSliced_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(3);
        }

        /// <summary>
        /// A ratio change saves type 2 together with the current iceberg quantity and type.
        /// </summary>
        private void IntUpDown_ratio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(2);
        }

        private void IntUpDown_qty1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(1);
        }

        private void IntUpDown_qty2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(2);
        }

        /// <summary>
        /// Saves type 1 from the current controls. ConfirmChange reads no checkbox, so the stored
        /// ENABLE stays 1.
        /// </summary>
        private void CheckBox_enable1_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(1);
        }
        /// <summary>
        /// Saves type 2 from the current controls, in the same way as CheckBox_enable1_Click.
        /// </summary>
        private void CheckBox_enable2_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(2);
        }

        /// <summary>
        /// Builds the iceberg tooltip from the SlicedSettingWindow.k03.1 template. [N] is replaced
        /// with the ratio percent, and [X] and [Y] with the quantity minus and plus that percent.
        /// Example: quantity 1000 and ratio 10 give 900 and 1100; quantity 5 and ratio 50 give 2.5
        /// and 7.5, truncated to 2 and 7.
        /// </summary>
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                if (textBlock != null)
                {
                    // Value is a nullable int. An empty spinner throws on .Value, and the
                    // exception is logged, which leaves the old tooltip in place.
                    int qty = intUpDown_qty2.Value.Value;
                    int f = intUpDown_ratio.Value.Value;
                    double dx = qty - qty * f * 1.0 / 100;
                    double dy = qty + qty * f * 1.0 / 100;
                    int x = (int)dx;
                    int y = (int)dy;
                    // A bound at or below zero becomes 1. For example, quantity 10 with ratio 150
                    // gives -5, which is shown as 1.
                    if(x <= 0)
                    {
                        x = 1;
                    }
                    if (y <= 0)
                    {
                        y = 1;
                    }

                    textBlock.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1", "").ToString().Replace("[N]", f.ToString()).Replace("[X]", x.ToString()).Replace("[Y]", y.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the same text as TextBlock_ToolTipOpening, but sets it on the spinner that raised
        /// the event.
        /// </summary>
        private void intUpDown_ratio_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var intUpDown = sender as IntegerUpDown;
                if (intUpDown != null)
                {
                    int qty = intUpDown_qty2.Value.Value;
                    int f = intUpDown_ratio.Value.Value;
                    double dx = qty - qty * f * 1.0 / 100;
                    double dy = qty + qty * f * 1.0 / 100;
                    int x = (int)dx;
                    int y = (int)dy;
                    if (x <= 0)
                    {
                        x = 1;
                    }
                    if (y <= 0)
                    {
                        y = 1;
                    }

                    intUpDown.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1", "").ToString().Replace("[N]", f.ToString()).Replace("[X]", x.ToString()).Replace("[Y]", y.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the same range text for the time-sliced quantity and its variance percent. For
        /// example, quantity 300 with variance 20 shows 240 to 360.
        /// </summary>
        private void TextBlock_ToolTipOpening2(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                if (textBlock != null)
                {
                    int qty = intUpDown_timeSliced_qty.Value.Value;
                    int f = intUpDown_timeSliced_variance.Value.Value;
                    double dx = qty - qty * f * 1.0 / 100;
                    double dy = qty + qty * f * 1.0 / 100;
                    int x = (int)dx;
                    int y = (int)dy;
                    if (x <= 0)
                    {
                        x = 1;
                    }
                    if (y <= 0)
                    {
                        y = 1;
                    }

                    textBlock.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1", "").ToString().Replace("[N]", f.ToString()).Replace("[X]", x.ToString()).Replace("[Y]", y.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The spinner version of TextBlock_ToolTipOpening2, setting the time-sliced range text on
        /// the sending IntegerUpDown.
        /// </summary>
        private void intUpDown_ratio_ToolTipOpening2(object sender, ToolTipEventArgs e)
        {
            try
            {
                var intUpDown = sender as IntegerUpDown;
                if (intUpDown != null)
                {
                    int qty = intUpDown_timeSliced_qty.Value.Value;
                    int f = intUpDown_timeSliced_variance.Value.Value;
                    double dx = qty - qty * f * 1.0 / 100;
                    double dy = qty + qty * f * 1.0 / 100;
                    int x = (int)dx;
                    int y = (int)dy;
                    if (x <= 0)
                    {
                        x = 1;
                    }
                    if (y <= 0)
                    {
                        y = 1;
                    }

                    intUpDown.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1", "").ToString().Replace("[N]", f.ToString()).Replace("[X]", x.ToString()).Replace("[Y]", y.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
