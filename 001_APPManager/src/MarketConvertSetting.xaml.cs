/*
 * Edits the market-order conversion settings (order type, time in force, tick) for each broker
 * account and symbol in a grid, and keeps them in MarketConvertSetting.ini and in each symbol's
 * trade custom JSON. ReadDefaultINI loads the defaults file, whose ALL section supplies the symbol
 * rows and their allowed order types. ReadINI loads the saved per-account sections into the static
 * dict_acc_setting. Choosing an account filters the rows by exchange and fills them from saved or
 * default values. Any edit disables the control and queues a save that a one-shot timer starts 500
 * ms later; a worker thread then writes changed rows to the INI and merges them into the trade
 * custom under MainContent.TradeCustomLockObj. After a save, a delete or
 * RestoreMarketConvertSetting, a second one-shot timer publishes App_MarketConvertUpdate and
 * re-enables the control.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MarketConvertSetting.xaml
    /// </summary>
    public partial class MarketConvertSetting : UserControl
    {
        /// <summary>
        /// 此實體
        /// </summary>
        public static MarketConvertSetting self = null;

        /// <summary>
        /// The grid is bound before any rows exist, so later Clear/Add calls on settingDatas show
        /// up in it. ReadDefaultINI must run before ReadINI, because ReadINI drops saved symbols
        /// that are missing from the defaults' ALL section. The rows themselves are built later, by
        /// Reload on the first Loaded event.
        /// </summary>
        public MarketConvertSetting()
        {
            InitializeComponent();
            // self holds the most recently constructed instance; a second construction replaces
            // it.
            self = this;
            dataGrid.ItemsSource = settingDatas;

            ReadDefaultINI();
            ReadINI();
            this.Loaded += MarketConvertSetting_Loaded;
            this.Unloaded += MarketConvertSetting_Unloaded;

            // In IsTW mode the account combo box is hidden and the Enable column is shown, with
            // its header text taken from the resource key MarketConvertSetting.Enable, with 啟用
            // passed alongside.
            if (Common.IsTW)
            {
                comboBox_account.Visibility = Visibility.Hidden;
                column1.Visibility = Visibility.Visible;
                column1.Header = (Func.GetResource("MarketConvertSetting.Enable","啟用")).ToString();
            }
        }

        /// <summary>
        /// 頁面關閉時更新載入狀態
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketConvertSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing m_loaded makes the edit handlers skip saving until the control is loaded
            // again.
            System.Diagnostics.Trace.WriteLine("MarketConvertSetting_Unloaded");
            m_loaded = false;
            m_unloaded = true;
        }

        /// <summary>
        /// 記錄所有商品當下的設定(只有字串代號的部分)
        /// </summary>
        private List<MarketSettingData> settingDatas_all = new List<MarketSettingData>();

        /// <summary>
        /// 當下畫面上的商品名單
        /// </summary>
        private ObservableCollection<MarketSettingData> settingDatas = new ObservableCollection<MarketSettingData>();

        /// <summary>
        /// 商品支援的下單類型
        /// </summary>
        Dictionary<string, List<int>> dict_symbol_orderTypeList = new Dictionary<string, List<int>>();

        /// <summary>
        /// 當下選擇的帳號
        /// </summary>
        private string select_broker_acc = "";

        /// <summary>
        /// 帳號下拉選單的Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // There are three paths: the + item opens an account picker, any other item loads that
            // account's rows, and a null selection (raised when items are removed or SelectedIndex
            // is -1) does nothing. Setting SelectedIndex inside this handler re-enters it, so the
            // + path ends with a nested run for whichever account gets selected.
            try
            {
                if (comboBox_account.SelectedItem == null)
                    return;
                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem cbi = comboBox_account.SelectedItem as ComboBoxItem;
                    if (cbi != null)
                    {
                        if (cbi.Tag != null)
                        {
                            // An item without a Tag leaves select_broker_acc at its previous
                            // value.
                            select_broker_acc = cbi.Tag.ToString();
                        }
                    }
                    if (select_broker_acc == "+")
                    {
                        // The picker is owned by this control's window when there is one, so it
                        // opens modally over that window.
                        SystemManager.SelectTradeAlertAccountWindow dialog = new SystemManager.SelectTradeAlertAccountWindow();
                        Window parent = Window.GetWindow(this);
                        if (parent != null)
                        {
                            dialog.Owner = parent;
                        }
                        // ShowDialog blocks until the picker closes; a cancel, or a close without
                        // a result, falls back to the first item.
                        dialog.ShowDialog();
                        if (dialog.DialogResult != null)
                        {
                            if (dialog.DialogResult == true)
                            {
                                if (!string.IsNullOrEmpty(dialog.select_broker_acc))
                                {
                                    // Looks for an existing item whose Tag equals the chosen
                                    // broker|account, so the same account is never listed twice.
                                    int index = -1;
                                    foreach (var item in comboBox_account.Items)
                                    {
                                        ComboBoxItem cbi_item = item as ComboBoxItem;
                                        if (cbi_item != null)
                                        {
                                            if (cbi_item.Tag.ToString() == dialog.select_broker_acc)
                                            {
                                                index = comboBox_account.Items.IndexOf(item);
                                                break;
                                            }
                                        }
                                    }
                                    if (index < 0)
                                    {
                                        ComboBoxItem add_item = new ComboBoxItem();
                                        add_item.Content = dialog.select_account_name;
                                        add_item.Tag = dialog.select_broker_acc;
                                        // The new item goes just before the last item so the +
                                        // item stays at the end; with 4 items it lands at index 3.
                                        // Selecting it re-enters this handler for the new account.
                                        index = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(index, add_item);
                                        comboBox_account.SelectedIndex = index;
                                        // The new account has no saved section yet, so its rows
                                        // come from the defaults; the queued save then writes
                                        // those rows as the account's first section in the INI.
                                        LoadDefaultSetting();
                                        select_broker_acc = dialog.select_broker_acc;
                                        #region Save File Setting
                                        AddSaveQueue();
                                        #endregion Save File Setting
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = index;
                                    }
                                }
                                else
                                {
                                    // A confirmed dialog that returns an empty account is treated
                                    // like a cancel.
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
                        if (grid_buttons != null)
                        {
                            if (select_broker_acc != "ALL")
                            {
                                grid_buttons.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                grid_buttons.Visibility = Visibility.Hidden;
                            }
                        }

                        // An account with a section in dict_acc_setting gets its saved values laid
                        // over the rows; otherwise the rows keep the first allowed order type set
                        // by SetOrderTypeVisibility.
                        if (dict_acc_setting.ContainsKey(select_broker_acc))
                        {
                            LoadSetting();
                        }
                        else
                        {
                            LoadDefaultSetting();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 頁面載入時更新載入狀態，第一次載入時重新讀取設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarketConvertSetting_Loaded(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("MarketConvertSetting_Loaded");
            m_loaded = true;
            m_unloaded = false;
            // Only the first Loaded event rebuilds the rows; later Loaded events keep the existing
            // rows and only toggle m_loaded.
            if (fistLoaded)
            {
                fistLoaded = false;
                Reload();
            }
        }

        /// <summary>
        /// 重新載入下單設定
        /// </summary>
        public void Reload()
        {
            // Rebuilds the account list and the symbol rows from scratch. It drops every account
            // item except ALL and +, re-reads the saved INI, re-adds one item per saved section,
            // then creates one MarketSettingData per symbol of the defaults' ALL section. The same
            // object sits in both settingDatas_all and settingDatas, so edits made through the
            // grid also show in the full list.
            try
            {
                #region READ FILE
                settingDatas.Clear();
                settingDatas_all.Clear();
                //移除掉ALL及+以外的帳號
                foreach (ComboBoxItem item_remove in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    // Iteration runs over a ToList copy, so removing from Items here does not
                    // disturb the loop; every item must carry a Tag or ToString throws into the
                    // catch.
                    if (item_remove.Tag.ToString() != "ALL" && item_remove.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(item_remove);
                    }
                }
                //重新讀取
                ReadINI();
                // ReadINI only adds or replaces sections in dict_acc_setting, so a section that
                // was removed from the file since an earlier read stays listed here.
                foreach (string key in dict_acc_setting.Keys.ToList())
                {
                    if (key != "ALL")
                    {
                        ComboBoxItem add_item = new ComboBoxItem();
                        add_item.Tag = key;
                        // Shows the account's display name from TradeAccount.dict_showName when
                        // one is known; otherwise it shows the raw broker|account key.
                        if (SystemManager.TradeAccount.dict_showName.ContainsKey(key))
                        {
                            add_item.Content = SystemManager.TradeAccount.dict_showName[key];
                        }
                        else
                        {
                            add_item.Content = key;
                        }
                        // Each insert at index 1 pushes earlier ones down, so accounts appear
                        // after the first item in reverse of the dictionary's key order: keys A, B
                        // give first item, B, A, then the rest.
                        comboBox_account.Items.Insert(1, add_item);
                    }
                }

                // This selection runs while settingDatas_all is still empty (it was cleared
                // above), so the handler shows no rows yet.
                comboBox_account.SelectedIndex = 0;
                #endregion READ FILE

                #region SET VALUE
                // Only the ALL section of the defaults decides which symbol rows exist; every
                // other default section is skipped here.
                foreach (string key in dict_acc_setting_default.Keys.ToList())
                {
                    if (key != "ALL")
                    {
                        continue;
                    }
                    foreach (string symbol in dict_acc_setting_default[key].Keys.ToList())
                    {
                        // This is a plain comma split in which values[0] is the display name, so
                        // "X,10:1:a:5" gives the name X. An entry with an empty name gets no row.
                        string[] values = dict_acc_setting_default[key][symbol].Split(',');
                        string SymbolName = "";
                        if (values.Length >= 1)
                        {
                            SymbolName = values[0];
                        }
                        if (SymbolName != "")
                        {
                            MarketSettingData data = new MarketSettingData(symbol, SymbolName);
                            settingDatas_all.Add(data);
                            settingDatas.Add(data);
                        }
                    }
                }

                // Going to -1 and back to 0 forces SelectionChanged to fire again even though
                // index 0 was already selected, so the first item's rows are now loaded from the
                // filled settingDatas_all.
                comboBox_account.SelectedIndex = -1;
                comboBox_account.SelectedIndex = 0;
                #endregion SET VALUE
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 讀取預設檔案(MarketConvertSetting_default.ini)
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                // Each section becomes a symbol-to-value map in dict_acc_setting_default. A
                // missing file or a null section list leaves both the defaults and the order-type
                // table unchanged.
                string path = Prop.AppRootPath + @"MarketConvertSetting_default.ini";
                if (File.Exists(path))
                {
                    string[] sections = Common.ReadSections(path);
                    if (sections == null)
                        return;
                    foreach (string section in sections)
                    {
                        Dictionary<string, string> dict_sybols = new Dictionary<string, string>();
                        // A section whose key list is null is not stored at all, while a section
                        // with keys replaces any earlier map of the same name.
                        string[] symbols = Common.ReadKeys(section, path);
                        if (symbols != null)
                        {
                            foreach (string symbol in symbols)
                            {
                                string value = Common.ReadValue(section, symbol, path, "");
                                dict_sybols[symbol] = value;
                            }

                            dict_acc_setting_default[section] = dict_sybols;
                        }
                    }
                }

                #region MarketOrderType
                // Builds, for each symbol of the ALL section, its list of allowed order types: the
                // leading number of each +-separated choice after the first comma that sits
                // outside brackets. Example: "X,10:1:a:5+11:[2,3]:b:4" splits into "X" and the
                // rest, whose two choices give [10, 11].
                if (dict_acc_setting_default.ContainsKey("ALL"))
                {
                    foreach (string symbol in dict_acc_setting_default["ALL"].Keys)
                    {
                        string[] values = Regex.Split(dict_acc_setting_default["ALL"][symbol], @",(?![^\[\]]*\])");
                        int t_val = -1;
                        List<int> tmp_ints = new List<int>();
                        if (values.Length > 1)
                        {
                            string[] valueLists = values[1].Split('+');
                            foreach (string value1 in valueLists)
                            {
                                string[] valueList = value1.Split(':');
                                if (valueList.Length > 0)
                                {
                                    // A choice whose first part is not an integer is dropped. A
                                    // symbol with no parsable choice still gets an empty list, and
                                    // SetOrderTypeVisibility leaves that symbol's rows alone.
                                    if (int.TryParse(valueList[0], out t_val))
                                    {
                                        tmp_ints.Add(t_val);
                                    }
                                }
                            }
                        }

                        dict_symbol_orderTypeList[symbol] = tmp_ints;
                    }
                }
                #endregion MarketOrderType

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 讀取檔案(MarketConvertSetting.ini)
        /// </summary>
        private void ReadINI()
        {
            try
            {
                // Loads each saved section into dict_acc_setting. When the defaults have an ALL
                // section, a saved symbol missing from it has null written as its value in the
                // file and is left out of the loaded map.
                string path = Prop.AppRootPath + @"MarketConvertSetting.ini";
                if (File.Exists(path))
                {
                    string[] sections = Common.ReadSections(path);
                    if (sections == null)
                        return;
                    foreach (string section in sections)
                    {
                        Dictionary<string, string> dict_sybols = new Dictionary<string, string>();
                        string[] symbols = Common.ReadKeys(section, path);
                        if (symbols != null)
                        {
                            foreach (string symbol in symbols)
                            {
                                if (dict_acc_setting_default.ContainsKey("ALL") && !dict_acc_setting_default["ALL"].ContainsKey(symbol))
                                {
                                    Common.WriteString(section, symbol, null, path, "utf-8");
                                }
                                else
                                {
                                    string value = Common.ReadValue(section, symbol, path, "");
                                    dict_sybols[symbol] = value;
                                }
                            }

                            // The freshly read map replaces the whole section entry, so symbols
                            // that are no longer in the file disappear from that section.
                            dict_acc_setting[section] = dict_sybols;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 預設的商品設定(MarketConvertSetting_default.ini)
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_acc_setting_default = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 商品 Broker|Account=>Symbol:Name,orderType,TimeInForce,EnableTick,Tick,Enable
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_acc_setting = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 將預設值及檔案中的設定寫回交易設定，並刷新行情轉發通知
        /// </summary>
        public void RestoreMarketConvertSetting()
        {
            // Pushes every configured symbol's settings into the trade custom in two layers. First
            // comes the first choice of each default-file entry under its section key; then come
            // the saved per-account values, which overwrite defaults for the same account and
            // symbol. The three Market keys are merged into any existing custom JSON, and the
            // JSON's other keys are kept.
            try
            {
                #region 組出預設值
                // Without TradeAdvAPI nothing can be written, so it logs a warning and returns
                // without arming the update timer.
                if (MainContent.TradeAdvAPI == null)
                {
                    Func.SystemLogger(Define.LogStatus.WARN, this, "[RestoreMarketConvertSetting] TradeAdvAPI is null");
                    return;
                }
                // Keyed first by section name (ALL or a broker|account), then by single symbol;
                // each value is a compact JSON object holding MarketOrderType, MarketTimeInForce
                // and MarketTick as strings.
                Dictionary<string/*broker|account*/, Dictionary<string/*symbol*/, string>> acc_symbol_setting = new Dictionary<string, Dictionary<string, string>>();
                foreach (string key in dict_acc_setting_default.Keys.ToList())
                {
                    foreach (string symbol in dict_acc_setting_default[key].Keys.ToList())
                    {
                        string[] values = Regex.Split(dict_acc_setting_default[key][symbol], @",(?![^\[\]]*\])");
                        string def_orderTypeName = "";
                        string def_TimeInForceName = "";
                        string def_Tick = "";
                        // Default line format is Name,Choice+Choice..., where each choice is
                        // OrderType:TimeInForce:?:Tick and the first choice is the default.
                        // Example: "X,10:1:a:5" gives type 10, TIF 1, tick 5. An entry that has
                        // no comma carries no choices and is skipped.
                        if (values.Length < 2)
                            continue;
                        string[] valueLists = values[1].Split('+');
                        if (valueLists.Length <= 0)
                            continue;
                        string[] valueList = valueLists[0].Split(':');
                        if (valueList.Length < 4)
                            continue;
                        def_orderTypeName = valueList[0];
                        def_TimeInForceName = valueList[1];
                        def_Tick = valueList[3];
                        // A bracketed TIF list such as "[2,3]" keeps only its first entry, giving
                        // "2". The outer split skips commas inside brackets, so the list arrives
                        // whole.
                        if (def_TimeInForceName.Contains("["))
                        {
                            def_TimeInForceName = def_TimeInForceName.Replace("[", "").Replace("]", "").Split(',')[0];
                        }

                        // A first choice with any empty field, such as "10::a:5", gives no default
                        // for that entry.
                        if (def_orderTypeName == "" || def_TimeInForceName == "" || def_Tick == "")
                            continue;

                        // An INI key can list several symbols separated by commas; each non-empty
                        // one gets the same JSON, so the key "S1,S2" yields two entries.
                        foreach (string symbol1 in symbol.Split(','))
                        {
                            if (symbol1 == "")
                                continue;
                            string symbol_value = new JObject
                            {
                                { "MarketOrderType", def_orderTypeName },
                                { "MarketTimeInForce",def_TimeInForceName },
                                { "MarketTick",def_Tick },
                            }.ToString(Newtonsoft.Json.Formatting.None);

                            if (!acc_symbol_setting.ContainsKey(key))
                            {
                                Dictionary<string, string> dict_symbols = new Dictionary<string, string>();
                                acc_symbol_setting[key] = dict_symbols;
                            }
                            acc_symbol_setting[key][symbol1] = symbol_value;
                        }
                    }
                }
                #endregion 組出預設值

                #region 組出實際使用值
                foreach (string key in dict_acc_setting.Keys.ToList())
                {
                    foreach (string symbol in dict_acc_setting[key].Keys.ToList())
                    {
                        // A saved line is Name,OrderType,TimeInForce,EnableTick,Tick[,Enable], and
                        // only fields 1, 2 and 4 (plus field 5 in IsTW) are used here. Example:
                        // "X,10,1,0,5" gives type 10, TIF 1 and tick 5. A line with fewer than
                        // five fields leaves them empty, and the entry is skipped.
                        string[] values = dict_acc_setting[key][symbol].Split(',');
                        string MarketOrderTypeName = "";
                        string MarketTimeInForceName = "";
                        string MarketTick = "";
                        // MarketEnableTick is filled from field 5 only in IsTW mode; outside IsTW
                        // its value is never consulted.
                        string MarketEnableTick = "0";
                        if (values.Length >= 5)
                        {
                            MarketOrderTypeName = values[1];
                            MarketTimeInForceName = values[2];
                            MarketTick = values[4];
                            if (Common.IsTW)
                            {
                                if (values.Length > 5)
                                {
                                    MarketEnableTick = values[5];
                                }
                            }
                        }
                        if (MarketOrderTypeName == "" || MarketTimeInForceName == "" || MarketTick == "")
                            continue;

                        foreach (string symbol1 in symbol.Split(','))
                        {
                            if (symbol1 == "")
                                continue;
                            string symbol_value = new JObject
                            {
                                { "MarketOrderType", MarketOrderTypeName },
                                { "MarketTimeInForce",MarketTimeInForceName },
                                { "MarketTick",MarketTick },
                            }.ToString(Newtonsoft.Json.Formatting.None);

                            if (!acc_symbol_setting.ContainsKey(key))
                            {
                                Dictionary<string, string> dict_symbols = new Dictionary<string, string>();
                                acc_symbol_setting[key] = dict_symbols;
                            }
                            // In IsTW mode a disabled symbol is removed from that account's map.
                            // This also drops a default the first pass may have put there under
                            // the same section key, so nothing is written for that symbol.
                            if (Common.IsTW)
                            {
                                if (MarketEnableTick == "1")
                                {
                                    acc_symbol_setting[key][symbol1] = symbol_value;
                                }
                                else
                                {
                                    acc_symbol_setting[key].Remove(symbol1);
                                }
                            }
                            else
                            {
                                acc_symbol_setting[key][symbol1] = symbol_value;
                            }

                        }
                    }
                }
                #endregion 組出實際使用值


                #region 寫入交易設定，保留原有的其他設定
                foreach (var broker_acc in acc_symbol_setting.Keys.ToList())
                {
                    foreach (var symbol in acc_symbol_setting[broker_acc].Keys.ToList())
                    {
                        string symbol_value = acc_symbol_setting[broker_acc][symbol];
                        // GetTradeCustom and SetTradeCustom run inside one lock on
                        // TradeCustomLockObj, so the read-modify-write of a symbol's custom cannot
                        // interleave with other code holding that lock.
                        lock (MainContent.TradeCustomLockObj)
                        {
                            //CUSTOM
                            string strCustom = MainContent.TradeAdvAPI.GetTradeCustom(broker_acc, symbol, "");
                            JObject jcustom = null;
                            try
                            {
                                // An empty or unparseable custom leaves jcustom null, and the bare
                                // three-key JSON is written in its place.
                                if (!string.IsNullOrEmpty(strCustom))
                                {
                                    jcustom = JObject.Parse(strCustom);
                                }
                            }
                            catch (Exception)
                            {

                            }
                            if (jcustom != null)
                            {
                                JObject jValueSetting = null;
                                try
                                {
                                    jValueSetting = JObject.Parse(symbol_value);
                                }
                                catch (Exception)
                                {

                                }
                                // Each Market key is copied as a string onto the existing custom,
                                // so unrelated keys in it survive.
                                foreach (var key in jValueSetting.Properties().Select(pp => pp.Name).ToList())
                                {
                                    jcustom[key] = jValueSetting[key].ToString();
                                }
                                symbol_value = jcustom.ToString(Newtonsoft.Json.Formatting.None);
                            }
                            MainContent.TradeAdvAPI.SetTradeCustom(broker_acc, symbol, symbol_value);
                            Func.SystemLogger(Define.LogStatus.WARN, this, "[RestoreMarketConvertSetting] SetTradeCustom " + broker_acc + " " + symbol + " " + symbol_value);
                        }

                    }
                }
                #endregion 寫入交易設定，保留原有的其他設定


                // The timer is one-shot, so MarketConvertUpdate runs once 500 ms later; if a timer
                // already exists it is re-armed instead of a second one being created.
                if (timer == null)
                {
                    timer = new System.Threading.Timer(MarketConvertUpdate, null, 500, 0);
                }
                else
                {
                    timer.Change(500, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, "MarketConvertSetting", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 下單類型ComboBox變動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_orderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The row's combo box carries its MarketSettingData in Tag, and each item carries the
            // numeric order type in its Tag; a non-numeric tag changes nothing. The row is updated
            // even before the control is loaded, but events raised before the first Loaded, or
            // while unloaded, do not queue a save.
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem == null)
                    return;
                string value = (cb.SelectedItem as ComboBoxItem).Tag.ToString();
                int orderType = -1;
                if (int.TryParse(value, out orderType))
                {
                    MarketSettingData data = cb.Tag as MarketSettingData;
                    if (data != null)
                    {
                        data.OrderType = orderType;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            if (!m_loaded)
            {
                return;
            }
            if (!this.IsLoaded)
            {
                return;
            }

            #region Save File Setting
            AddSaveQueue();
            #endregion Save File Setting
        }

        /// <summary>
        /// TIF ComboBox變動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_TIF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the order-type handler, this one does not write to the row; it only queues a
            // save once the control is loaded.
            if (!m_loaded)
            {
                return;
            }

            if (!this.IsLoaded)
            {
                return;
            }

            #region Save File Setting
            AddSaveQueue();
            #endregion Save File Setting
        }

        /// <summary>
        /// Tick 小數點調整
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Like the TIF handler, this only queues a save, and only while the control is loaded.
            if (!m_loaded)
            {
                return;
            }

            if (!this.IsLoaded)
            {
                return;
            }

            #region Save File Setting
            AddSaveQueue();
            #endregion Save File Setting
        }

        /// <summary>
        /// 取消選擇資料的自動降一階
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection at once keeps grid rows from staying selected; setting -1
            // when the index is already -1 raises no further event.
            dataGrid.SelectedIndex = -1;
        }

        /// <summary>
        /// 當OrderType發生異動時，其他設定的Visibility有需要異動時
        /// </summary>
        private void ChangeSettingByOrderType()
        {
            try
            {
                foreach (MarketSettingData data in settingDatas)
                {
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 當OrderType發生異動時，有可能會使得使用的TimeInForce無效
        /// </summary>
        private void CheckTimeIfForceIsVaild()
        {
            // For each shown row whose TimeInForce of 1, 2 or 3 maps to a Collapsed option,
            // switches to the lowest-numbered option that is Visible; TIF 1 collapsed with 2 and 3
            // visible becomes 2. If no option is Visible the value stays, but the row still counts
            // as changed. Any change queues one save for the whole pass.
            try
            {
                bool bool_save = false;
                foreach (MarketSettingData data in settingDatas)
                {
                    if (
                        (data.TimeInForceVisibility_1 == Visibility.Collapsed && data.TimeInForce == 1) ||
                        (data.TimeInForceVisibility_2 == Visibility.Collapsed && data.TimeInForce == 2) ||
                        (data.TimeInForceVisibility_3 == Visibility.Collapsed && data.TimeInForce == 3)
                        )
                    {
                        //當商品使用的TimeInForce=1，卻已經無效時需要採用這個商品可用的TimeInForce
                        if (data.TimeInForceVisibility_1 == Visibility.Visible)
                        {
                            data.TimeInForce = 1;
                        }
                        else if (data.TimeInForceVisibility_2 == Visibility.Visible)
                        {
                            data.TimeInForce = 2;
                        }
                        else if (data.TimeInForceVisibility_3 == Visibility.Visible)
                        {
                            data.TimeInForce = 3;
                        }

                        bool_save = true;
                    }
                }
                #region Save File Setting
                if (bool_save)
                {
                    AddSaveQueue();
                }
                #endregion Save File Setting
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 當切換帳號時，有可能會使得使用的OrderType無效( 只有在切換帳號才會判斷 )
        /// </summary>
        private void CheckOrderTypeIsVaild()
        {
            // A row counts as invalid only when its OrderType is one of 100, 10, 11, 22, 23 or 101
            // and is missing from its list_orderType; other values such as -1 are left alone. The
            // replacement follows that fixed priority, not list order, so list [22, 10] with
            // OrderType 11 becomes 10. When the list holds none of the six, the value stays but a
            // save is still queued.
            try
            {
                bool bool_save = false;
                foreach (MarketSettingData data in settingDatas)
                {
                    if (
                        (!data.list_orderType.Contains(100) && data.OrderType == 100) ||
                        (!data.list_orderType.Contains(10) && data.OrderType == 10) ||
                        (!data.list_orderType.Contains(11) && data.OrderType == 11) ||
                        (!data.list_orderType.Contains(22) && data.OrderType == 22) ||
                        (!data.list_orderType.Contains(23) && data.OrderType == 23) ||
                        (!data.list_orderType.Contains(101) && data.OrderType == 101)
                        )
                    {
                        //當商品使用的OrderType=100，卻已經無效時需要採用這個商品可用的OrderType
                        if (data.list_orderType.Contains(100))
                        {
                            data.OrderType = 100;
                        }
                        else if (data.list_orderType.Contains(10))
                        {
                            data.OrderType = 10;
                        }
                        else if (data.list_orderType.Contains(11))
                        {
                            data.OrderType = 11;
                        }
                        else if (data.list_orderType.Contains(22))
                        {
                            data.OrderType = 22;
                        }
                        else if (data.list_orderType.Contains(23))
                        {
                            data.OrderType = 23;
                        }
                        else if (data.list_orderType.Contains(101))
                        {
                            data.OrderType = 101;
                        }

                        bool_save = true;
                    }
                }
                #region Save File Setting
                if (bool_save)
                {
                    AddSaveQueue();
                }
                #endregion Save File Setting
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 選擇帳號時需要設定可以使用的OrderType及當下使用的OrderType
        /// </summary>
        private void SetOrderTypeVisibility()
        {
            try
            {
                // Resets every shown row whose symbol has a non-empty allowed list. OrderType
                // becomes the first listed type, so [11, 10] gives 11, and list_orderType is
                // replaced by a copy of the list before the row recomputes its own visibility.
                // Rows for symbols with no entry, or with an empty list, keep their current
                // values, including ones left from the previously selected account.
                foreach (MarketSettingData data in settingDatas)
                {
                    if (dict_symbol_orderTypeList.ContainsKey(data.Symbol))
                    {
                        if (dict_symbol_orderTypeList[data.Symbol].Count > 0)
                        {
                            data.OrderType = dict_symbol_orderTypeList[data.Symbol][0];
                            data.list_orderType.Clear();
                            foreach (int orderType in dict_symbol_orderTypeList[data.Symbol])
                            {
                                data.list_orderType.Add(orderType);
                            }
                            data.SetOrderTypeVisibility();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 替換目前的下單類型
        /// </summary>
        private void LoadDefaultSetting()
        {
            // Refills settingDatas for the selected account without applying any saved values. ALL
            // shows every row, while an account shows only rows whose exchange appears in its
            // TradeAccount.dict_orderExchange entry. An account that is missing from that table,
            // or whose entry is empty, shows no rows.
            try
            {
                string exchangeList = "";
                settingDatas.Clear();
                if (select_broker_acc == "ALL")
                {
                    foreach (MarketSettingData add_data in settingDatas_all)
                    {
                        settingDatas.Add(add_data);
                    }
                }
                else
                {
                    if (SystemManager.TradeAccount.dict_orderExchange.ContainsKey(select_broker_acc))
                    {
                        exchangeList = SystemManager.TradeAccount.dict_orderExchange[select_broker_acc];
                        if (exchangeList != null && exchangeList != "")
                        {
                            // The exchange list is colon-separated, and a symbol's exchange is its
                            // third dot-separated part, so the list "E1:E2" keeps the symbol
                            // "A.B.E2". A symbol with fewer than three parts throws here; the
                            // catch logs it, and only the rows added so far remain.
                            List<string> exchanges = exchangeList.Split(':').ToList();
                            foreach (MarketSettingData add_data in settingDatas_all)
                            {
                                string exchange = add_data.Symbol.Split('.')[2];
                                if (exchanges.Contains(exchange))
                                {
                                    settingDatas.Add(add_data);
                                }
                            }
                        }
                    }
                }
                // Each row is reset to its first allowed type before the validity check runs.
                SetOrderTypeVisibility();
                #region 避免切換交易所，原本使用的下單類型供應商無法支援
                CheckOrderTypeIsVaild();
                #endregion 避免切換交易所，原本使用的下單類型供應商無法支援
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 用檔案中的設定值覆蓋目前商品
        /// </summary>
        private void LoadSetting()
        {
            // Filters the rows the same way as LoadDefaultSetting, then copies each saved symbol
            // of the selected section onto the matching shown row. After that, the order-type and
            // TIF checks correct any value the row no longer allows, and each check queues a save
            // if it changed anything.
            try
            {
                string exchangeList = "";
                settingDatas.Clear();
                if (select_broker_acc == "ALL")
                {
                    foreach (MarketSettingData add_data in settingDatas_all)
                    {
                        settingDatas.Add(add_data);
                    }
                }
                else
                {
                    if (SystemManager.TradeAccount.dict_orderExchange.ContainsKey(select_broker_acc))
                    {
                        exchangeList = SystemManager.TradeAccount.dict_orderExchange[select_broker_acc];
                        if (exchangeList != null && exchangeList != "")
                        {
                            List<string> exchanges = exchangeList.Split(':').ToList();
                            foreach (MarketSettingData add_data in settingDatas_all)
                            {
                                string exchange = add_data.Symbol.Split('.')[2];
                                if (exchanges.Contains(exchange))
                                {
                                    settingDatas.Add(add_data);
                                }
                            }
                        }
                    }
                }
                SetOrderTypeVisibility();


                if (dict_acc_setting.ContainsKey(select_broker_acc))
                {
                    foreach (string symbol in dict_acc_setting[select_broker_acc].Keys)
                    {
                        // Fields after the name are parsed as integers. An unparsable field gets
                        // -1 for order type and TIF, or 0 for EnableTick and tick, and a missing
                        // field keeps those same starting values. Example: "X,10,abc" gives type
                        // 10, TIF -1, EnableTick 0 and tick 0.
                        string[] values = dict_acc_setting[select_broker_acc][symbol].Split(',');
                        int orderType = -1;
                        int exOrderType = -1;

                        int tick = 0;
                        int enableTick = 0;

                        string enable_value = "";

                        //values[0](symbol name)不讀取
                        if (values.Length > 1 && !int.TryParse(values[1], out orderType))
                        {
                            orderType = -1;
                        }

                        if (values.Length > 2 && !int.TryParse(values[2], out exOrderType))
                        {
                            exOrderType = -1;
                        }
                        if (values.Length > 3 && !int.TryParse(values[3], out enableTick))
                        {
                            enableTick = 0;
                        }
                        if (values.Length > 4 && !int.TryParse(values[4], out tick))
                        {
                            tick = 0;
                        }
                        // Outside IsTW, Enable is forced on for every loaded row; in IsTW a saved
                        // line without field 5 leaves enable_value empty, so that row is disabled.
                        if (Common.IsTW)
                        {
                            if (values.Length > 5)
                            {
                                enable_value = values[5];
                            }
                        }
                        else
                        {
                            enable_value = "1";//非台版一定要顯示
                        }

                        foreach (var data in settingDatas)
                        {
                            // Only the first row with exactly this key is updated; saved symbols
                            // that are not shown for this account are ignored.
                            if (data.Symbol == symbol)
                            {
                                // needChangeSettingByOrderType is cleared while the five saved
                                // values go in and set back afterwards, so MarketSettingData sees
                                // the flag as false during these assignments.
                                data.needChangeSettingByOrderType = false;

                                data.OrderType = orderType;
                                data.TimeInForce = exOrderType;
                                data.EnableTick = enableTick;
                                data.Tick = tick;
                                data.Enable = enable_value == "1" ? true : false;

                                data.needChangeSettingByOrderType = true;
                                break;
                            }
                        }
                    }
                }

                #region 避免切換交易所，原本使用的下單類型供應商無法支援
                CheckOrderTypeIsVaild();
                #endregion 避免切換交易所，原本使用的下單類型供應商無法支援

                #region 避免切換帳號或交易所，新設定有畫面上不提供的設定
                CheckTimeIfForceIsVaild();
                #endregion 避免切換帳號或交易所，新設定有畫面上不提供的設定
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定變動的存檔檢查
        /// </summary>
        private void AddSaveQueue()
        {
            // Debounces saves. The first edit starts a one-shot 500 ms timer, and edits made
            // before it fires only add queue entries, because the timer is created only while
            // saveTimer is null. SaveSetting then empties the queue, so a burst of edits produces
            // one save.
            try
            {
                // Disabling the control blocks further edits while a save is pending. A save
                // thread that ends without reaching MarketConvertUpdate re-enables the screen
                // itself.
                this.IsEnabled = false;
                saveQueue.Enqueue("save_setting");
                if (saveTimer == null)
                {
                    saveTimer = new System.Threading.Timer(new TimerCallback(this.SaveSetting), null, 500, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 儲存設定檔
        /// </summary>
        /// <param name="state"></param>
        private void SaveSetting(object state)
        {
            try
            {
                // This runs on a timer thread. An empty queue means there is nothing to save;
                // otherwise the queue is cleared, and the timer is disposed and set to null so the
                // next AddSaveQueue starts a fresh one. The writing itself runs on a new thread.
                if (saveQueue.Count > 0)
                {
                    saveQueue.Clear();
                }
                else
                {
                    return;
                }
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }
                #region 存檔
                Thread thread = new Thread(() =>
                    {
                        try
                        {
                            // No account, or the + placeholder, has no section to write to, so
                            // this path only re-enables the control; ALL is saved like any
                            // account, under a section named ALL.
                            if (select_broker_acc == "" || select_broker_acc == "+")
                            {
                                this.Dispatcher.BeginInvoke(new Action(() => { this.IsEnabled = true; }));
                                return;
                            }
                            #region 寫到檔案上
                            string path = Prop.AppRootPath + @"MarketConvertSetting.ini";
                            foreach (MarketSettingData data in settingDatas)
                            {
                                // Reads the current line with a 1024 buffer and builds the new one
                                // as Name,OrderType,TimeInForce,EnableTick,Tick, plus ,1 or ,0 for
                                // Enable in IsTW. Name X, type 10, TIF 1, EnableTick 0 and tick 5
                                // give "X,10,1,0,5". An unchanged line skips both the INI write
                                // and the trade custom update for that row.
                                string oldValue = Common.ReadString(select_broker_acc, data.Symbol, "", path, "utf-8", 1024);
                                string newValue = data.Name + "," + data.OrderType + "," + data.TimeInForce + "," + data.EnableTick + "," + data.Tick;
                                if (Common.IsTW)
                                {
                                    newValue = data.Name + "," + data.OrderType + "," + data.TimeInForce + "," + data.EnableTick + "," + data.Tick + "," + (data.Enable ? "1" : "0");
                                }
                                if (oldValue == newValue)
                                {
                                    continue;
                                }
                                Common.WriteString(select_broker_acc, data.Symbol, newValue, path, "utf-8");
                                // The row key may hold several comma-separated symbols, and each
                                // non-empty one has its own trade custom entry.
                                string[] symbols = data.Symbol.Split(',');
                                foreach (string symbol in symbols)
                                {
                                    if (symbol == "")
                                        continue;
                                    #region SET TO REDIS
                                    lock (MainContent.TradeCustomLockObj)
                                    {
                                        //CUSTOM
                                        string strCustom = MainContent.TradeAdvAPI.GetTradeCustom(select_broker_acc, symbol, "");
                                        JObject jcustom = null;
                                        try
                                        {
                                            // A null, empty or invalid custom leaves jcustom null,
                                            // and a fresh empty object is used instead so the
                                            // three keys can still be written.
                                            jcustom = JObject.Parse(strCustom);
                                        }
                                        catch (Exception)
                                        {

                                        }
                                        if (jcustom == null)
                                        {
                                            jcustom = new JObject();
                                        }

                                        string MarketOrderType = "";
                                        if (jcustom["MarketOrderType"] != null)
                                        {
                                            MarketOrderType = jcustom["MarketOrderType"].ToString();
                                        }
                                        string MarketTimeInForce = "";
                                        if (jcustom["MarketTimeInForce"] != null)
                                        {
                                            MarketTimeInForce = jcustom["MarketTimeInForce"].ToString();
                                        }
                                        string MarketTick = "";
                                        if (jcustom["MarketTick"] != null)
                                        {
                                            MarketTick = jcustom["MarketTick"].ToString();
                                        }

                                        //從有值=>沒值(台灣版)
                                        if (Common.IsTW && !data.Enable)
                                        {
                                            if (MarketOrderType != "" || MarketTimeInForce != "" || MarketTick != "")
                                            {
                                                jcustom.Remove("MarketOrderType");
                                                jcustom.Remove("MarketTimeInForce");
                                                jcustom.Remove("MarketTick");
                                                string custom1 = jcustom.ToString(Newtonsoft.Json.Formatting.None);

                                                Func.SystemLogger(Define.LogStatus.WARN, this, "[SaveSetting] start CLEAR SetTradeCustom " + select_broker_acc + " " + symbol + " " + custom1);
                                                MainContent.TradeAdvAPI.SetTradeCustom(select_broker_acc, symbol, custom1);
                                                Func.SystemLogger(Define.LogStatus.WARN, this, "[SaveSetting] end CLEAR SetTradeCustom " + select_broker_acc + " " + symbol + " " + custom1);
                                            }
                                        }
                                        else//沒有差異，不做SetToRedis
                                        {
                                            // An enabled row, or any row outside IsTW, is written
                                            // only when one of the three stored strings differs
                                            // from the row's values. A stored type "10" with row
                                            // type 10, and equal TIF and tick, skips the call.
                                            if (MarketOrderType == data.OrderType.ToString()
                                                && MarketTimeInForce == data.TimeInForce.ToString()
                                                && MarketTick == data.Tick.ToString())
                                                continue;

                                            //CUSTOM
                                            jcustom["MarketOrderType"] = data.OrderType.ToString();
                                            jcustom["MarketTimeInForce"] = data.TimeInForce.ToString();
                                            jcustom["MarketTick"] = data.Tick.ToString();

                                            string custom = jcustom.ToString(Newtonsoft.Json.Formatting.None);
                                            Func.SystemLogger(Define.LogStatus.WARN, this, "[SaveSetting] start SetTradeCustom " + select_broker_acc + " " + symbol + " " + custom);
                                            MainContent.TradeAdvAPI.SetTradeCustom(select_broker_acc, symbol, custom);
                                            Func.SystemLogger(Define.LogStatus.WARN, this, "[SaveSetting] end SetTradeCustom " + select_broker_acc + " " + symbol + " " + custom);
                                        }
                                    }

                                    #endregion SET TO REDIS
                                }
                            }

                            #endregion 寫到檔案上

                            // After the file is written, ReadINI refreshes dict_acc_setting so a
                            // later account switch loads the new values, and then the update timer
                            // is armed; on this path MarketConvertUpdate is what re-enables the
                            // control.
                            ReadINI();

                            if (timer == null)
                            {
                                timer = new System.Threading.Timer(MarketConvertUpdate, null, 500, 0);
                            }
                            else
                            {
                                timer.Change(500, 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            // A failure re-enables the control on the UI thread, because the
                            // update timer that normally does this is never armed.
                            this.Dispatcher.BeginInvoke(new Action(() => { this.IsEnabled = true; }));
                        }
                    });
                thread.Start();
                #endregion 存檔
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// One-shot timer that fires MarketConvertUpdate; it is set to null once it fires, so the
        /// next caller creates a new one.
        /// </summary>
        private System.Threading.Timer timer;
        /// <summary>
        /// Debounce timer for SaveSetting; it is non-null only between AddSaveQueue and the start
        /// of a SaveSetting run that finds queued entries.
        /// </summary>
        public System.Threading.Timer saveTimer;
        /// <summary>
        /// 是否為第一次載入
        /// </summary>
        private bool fistLoaded = true;
        /// <summary>
        /// 儲存設定檔的佇列
        /// </summary>
        private Queue<string> saveQueue = new Queue<string>();

        /// <summary>
        /// Deletes the selected account's settings, removes its item from the combo box and selects
        /// the first item.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var obj_selectItem = comboBox_account.SelectedItem;
                ComboBoxItem select_item = obj_selectItem as ComboBoxItem;
                if (select_item != null)
                {
                    string broker_acc = select_item.Tag.ToString();
                    DeleteAccount(broker_acc);
                    // Removing the selected item clears the selection, which the account handler
                    // ignores; selecting index 0 then loads the first item's rows.
                    comboBox_account.Items.Remove(obj_selectItem);
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 刪除帳號的設定
        /// </summary>
        /// <param name="broker_acc"></param>
        private void DeleteAccount(string broker_acc)
        {
            // Works on the account in select_broker_acc and the rows currently shown. For each of
            // their symbols it removes MarketOrderType, MarketTimeInForce and MarketTick from the
            // trade custom and writes it back, keeping the other keys; a custom that does not
            // parse is left untouched.
            try
            {
                //DELETE TO REDIS
                foreach (var data in settingDatas)
                {
                    string[] symbols = data.Symbol.Split(',');
                    foreach (string symbol in symbols)
                    {
                        if (symbol == "")
                            continue;
                        #region SET TO REDIS
                        lock (MainContent.TradeCustomLockObj)
                        {
                            //CUSTOM
                            string strCustom = MainContent.TradeAdvAPI.GetTradeCustom(select_broker_acc, symbol, "");
                            JObject jcustom = null;
                            try
                            {
                                jcustom = JObject.Parse(strCustom);
                            }
                            catch (Exception)
                            {

                            }
                            if (jcustom != null)
                            {
                                if (jcustom["MarketOrderType"] != null)
                                {
                                    jcustom.Remove("MarketOrderType");
                                }
                                if (jcustom["MarketTimeInForce"] != null)
                                {
                                    jcustom.Remove("MarketTimeInForce");
                                }
                                if (jcustom["MarketTick"] != null)
                                {
                                    jcustom.Remove("MarketTick");
                                }

                                string custom = jcustom.ToString(Newtonsoft.Json.Formatting.None);
                                MainContent.TradeAdvAPI.SetTradeCustom(select_broker_acc, symbol, custom);
                                Func.SystemLogger(Define.LogStatus.WARN, this, "[SaveSetting] SetTradeCustom " + select_broker_acc + " " + symbol + " delete MarketOrderType & MarketTimeInForce & MarketTick");

                            }
                        }

                        #endregion SET TO REDIS
                    }
                }

                #region 刪除檔案上的內容
                // Passes a null key and value for the account's section to Common.WriteString,
                // then drops the section from dict_acc_setting so a later selection of the account
                // falls back to defaults.
                string path = Prop.AppRootPath + @"MarketConvertSetting.ini";

                foreach (MarketSettingData data in settingDatas)
                {
                    Common.WriteString(select_broker_acc, null, null, path, "utf-8");
                }
                dict_acc_setting.Remove(select_broker_acc);
                #endregion 刪除檔案上的內容

                // Arms the update timer so listeners of App_MarketConvertUpdate hear about the
                // removal.
                if (timer == null)
                {
                    timer = new System.Threading.Timer(MarketConvertUpdate, null, 500, 0);
                }
                else
                {
                    timer.Change(500, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 刷新行情轉發通知
        /// </summary>
        /// <param name="state"></param>
        private void MarketConvertUpdate(object state)
        {
            // Runs once on a timer thread. It disposes and clears timer so the next save or delete
            // creates a new one, then publishes App_MarketConvertUpdate with an empty payload
            // through memberAPI. Last, it re-enables the control through the Dispatcher, because
            // IsEnabled cannot be set from this thread.
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            Func.SystemLogger(Define.LogStatus.WARN, this, "send topic App_MarketConvertUpdate");
            object topicData = "";
            MainContent.memberAPI.TopicPublish("App_MarketConvertUpdate", 0, "", ref topicData);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.IsEnabled = true;
            })
                );
        }

        /// <summary>
        /// 啟用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox carries its row in Tag, and an unchecked or indeterminate box turns
                // Enable off. Like the other edit handlers, it queues a save only once the control
                // is loaded.
                CheckBox check = sender as CheckBox;
                MarketSettingData data = check.Tag as MarketSettingData;
                if (check.IsChecked == true)
                {
                    data.Enable = true;
                }
                else
                {
                    data.Enable = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            if (!m_loaded)
            {
                return;
            }
            if (!this.IsLoaded)
            {
                return;
            }

            #region Save File Setting
            AddSaveQueue();
            #endregion Save File Setting
        }

        /// <summary>
        /// 控制事件是否觸發判斷
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// 控制事件是否觸發判斷
        /// </summary>
        private bool m_unloaded = true;
    }
}
