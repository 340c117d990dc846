/*
 * Turns queued per-account, per-product JSON risk settings into trade-alert items and
 * order-security items and registers them with the trading API wrapper once both API connections
 * report connected. It also parses INI files into nested dictionaries (section, then key to value)
 * and makes sure an "ALL" section holds default price-shift entries for FUTURE, OPTION and STOCK.
 * It adjusts this panel's controls by version type and by the selected product. Checkbox clicks go
 * to ConfirmChange with the matching "_Enable" key. Deleting an account removes its registered
 * items, cached settings and INI section. Per-account item lists live in static dictionaries on
 * TradeAccount and Setting, which are locked while items are added or removed.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// One queued unit of work for SetToTCore. It is a class, so queued entries are references.
        /// </summary>
        class myStruct
        {
            public string account { get; set; }
            public string product { get; set; }
            /// <summary>
            /// Property names are the setting keys that SetToTCore's switches match. Each value key
            /// such as "TradeAlert_Interval" is read together with a sibling
            /// "TradeAlert_Interval_Enable" key, which supplies the item's Status.
            /// </summary>
            public JObject jobj_setting { get; set; }
        }
        /// <summary>
        /// The signature fits a timer or thread-pool callback. It blocks the calling thread,
        /// polling every 500 ms until both API flags are true, then drains the queue. For each
        /// property of each queued object it builds at most one alert item and at most one
        /// order-security item, because no key appears in both switches. Keys that match neither
        /// switch, such as the "_Enable" and interval keys, produce nothing. An exception ends the
        /// whole pass in the catch, and entries not yet dequeued stay in the queue.
        /// </summary>
        private void SetToTCore(object state)
        {
            try
            {
                // There is no timeout: if either connection flag never becomes true, this thread
                // waits here indefinitely.
                while (!MainContent.tradeAccountAPI_connected || !MainContent.tradeAdvAPI_connected)
                {
                    Thread.Sleep(500);
                }
                // Loops until TryDequeue returns false, so every entry already queued is processed
                // in one call.
                while (setToTCoreQueue.TryDequeue(out myStruct myStruct))
                {
                    string account = myStruct.account;
                    string product = myStruct.product;
                    JObject jobj = myStruct.jobj_setting;
                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[SetToTCore] account=" + account + " product=" + product + " jobj_setting=" + jobj.ToString(Formatting.None) });
                    // The names are copied into a list so the PlaceCount and CancelCount cases can
                    // test for their sibling interval keys with Contains.
                    List<string> prop_list = jobj.Properties().Select(p => p.Name).ToList();
                    foreach (string prop in prop_list)
                    {
                        // A new alert item is requested for every property, including keys that
                        // hit the default case. Those items are then set to null and never passed
                        // to AddTradeAlertItem.
                        TCTradeAccountAPILib.TradeAlertItem tradeAlertItem = TradeAccount.self.NewTradeAlertItem(account, product);
                        tradeAlertItem.Action = 1;
                        tradeAlertItem.UserKey = prop;
                        int intVal = 0;
                        // TryParse sets intVal to 0 on failure, so "abc" or "1.5" both give 0. The
                        // Frequency case uses the raw string instead.
                        int.TryParse(jobj[prop].ToString(), out intVal);
                        string stringVal = jobj[prop].ToString();
                        switch (prop)
                        {
                            // Every case fills a value and ConditionType, then reads Status from
                            // the sibling "_Enable" key. JObject returns null for a missing
                            // property, so a value key without its "_Enable" partner throws on
                            // ToString and aborts the pass.
                            case "TradeAlert_Interval":
                                tradeAlertItem.Interval = intVal;
                                tradeAlertItem.ConditionType = 1;
                                int intVal2 = 0;
                                int.TryParse(jobj["TradeAlert_Interval_Enable"].ToString(), out intVal2);
                                tradeAlertItem.Status = intVal2;
                                break;
                            case "TradeAlert_Frequency":
                                tradeAlertItem.Frequency = stringVal;
                                tradeAlertItem.ConditionType = 1;
                                int intVal3 = 0;
                                int.TryParse(jobj["TradeAlert_Frequency_Enable"].ToString(), out intVal3);
                                tradeAlertItem.Status = intVal3;
                                break;
                            // On TW builds, Trades, ConditionType and Status are only filled in
                            // when ShowSetting_TradeAlertTradesAlert is "1". The inner break exits
                            // the whole switch, not just the if.
                            case "TradeAlert_TradesAlert":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesAlert != "1")
                                {
                                    break;
                                }
                                tradeAlertItem.Trades = intVal;
                                // TradesAlert is the only alert case that sets ConditionType to 0.
                                // TradesBlock fills the same Trades field but uses ConditionType 1
                                // and its own enable key.
                                tradeAlertItem.ConditionType = 0;
                                int intVal4 = 0;
                                int.TryParse(jobj["TradeAlert_TradesAlert_Enable"].ToString(), out intVal4);
                                tradeAlertItem.Status = intVal4;
                                break;
                            case "TradeAlert_TradesBlock":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesBlock != "1")
                                {
                                    break;
                                }
                                tradeAlertItem.Trades = intVal;
                                tradeAlertItem.ConditionType = 1;
                                int intVal5 = 0;
                                int.TryParse(jobj["TradeAlert_TradesBlock_Enable"].ToString(), out intVal5);
                                tradeAlertItem.Status = intVal5;
                                break;
                            // MaxQty has no dedicated field, so the value travels in Extend as
                            // compact JSON: a setting of "500" becomes {"MaxQty":500}.
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1")
                                {
                                    break;
                                }
                                JObject jobj_extend = new JObject();
                                jobj_extend["MaxQty"] = intVal;
                                tradeAlertItem.Extend = jobj_extend.ToString(Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                int intVal6 = 0;
                                int.TryParse(jobj["TradeAlert_MaxQty_Enable"].ToString(), out intVal6);
                                tradeAlertItem.Status = intVal6;
                                break;
                            // OCInterval, PlaceCount and CancelCount are never filled on TW
                            // builds, whatever the ShowSetting flags say.
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend2 = new JObject();
                                jobj_extend2["OCInterval"] = intVal;
                                tradeAlertItem.Extend = jobj_extend2.ToString(Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                int intVal7 = 0;
                                int.TryParse(jobj["TradeAlert_OCInterval_Enable"].ToString(), out intVal7);
                                tradeAlertItem.Status = intVal7;
                                break;
                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend3 = new JObject();
                                jobj_extend3["PlaceCount"] = intVal;
                                // PlaceInterval is added only when the sibling key is in the same
                                // object, and it is clamped to at least 1000. The 1000 initializer
                                // is overwritten by TryParse, so the clamp alone enforces the
                                // floor. Worked values: "300" gives 1000, "abc" parses to 0 and
                                // becomes 1000, and "2500" stays 2500. For example,
                                // {"PlaceCount":5,"PlaceInterval":1000}.
                                if (prop_list.Contains("TradeAlert_PlaceInterval"))
                                {
                                    int PlaceInterval = 1000;
                                    int.TryParse(jobj["TradeAlert_PlaceInterval"].ToString(), out PlaceInterval);
                                    if (PlaceInterval < 1000)
                                    {
                                        PlaceInterval = 1000;
                                    }
                                    jobj_extend3["PlaceInterval"] = PlaceInterval;
                                }
                                tradeAlertItem.Extend = jobj_extend3.ToString(Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                int intVal8 = 0;
                                int.TryParse(jobj["TradeAlert_PlaceCount_Enable"].ToString(), out intVal8);
                                tradeAlertItem.Status = intVal8;
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend4 = new JObject();
                                jobj_extend4["CancelCount"] = intVal;
                                // This uses the same rule as PlaceInterval: included only if the
                                // sibling key is present, and floored at 1000 ms.
                                if (prop_list.Contains("TradeAlert_CancelInterval"))
                                {
                                    int CancelInterval = 1000;
                                    int.TryParse(jobj["TradeAlert_CancelInterval"].ToString(), out CancelInterval);
                                    if (CancelInterval < 1000)
                                    {
                                        CancelInterval = 1000;
                                    }
                                    jobj_extend4["CancelInterval"] = CancelInterval;
                                }
                                tradeAlertItem.Extend = jobj_extend4.ToString(Formatting.None);
                                tradeAlertItem.ConditionType = 1;
                                int intVal9 = 0;
                                int.TryParse(jobj["TradeAlert_CancelCount_Enable"].ToString(), out intVal9);
                                tradeAlertItem.Status = intVal9;
                                break;
                            default:
                                tradeAlertItem = null;
                                break;
                                
                        }
                        // The item is registered with the API first and then recorded under its
                        // account. DeleteAccount walks these per-account lists to know which items
                        // to delete.
                        if (tradeAlertItem != null)
                        {
                            TradeAccount.self.AddTradeAlertItem(tradeAlertItem);
                            // The lock is taken on the dictionary object itself. DeleteAccount
                            // locks the same object, so adding and deleting for an account do not
                            // interleave.
                            lock (TradeAccount.dict_tradeAlertItem)
                            {
                                if (!TradeAccount.dict_tradeAlertItem.ContainsKey(account))
                                {
                                    List<TCTradeAccountAPILib.TradeAlertItem> tradeAlertItemList = new List<TCTradeAccountAPILib.TradeAlertItem>();
                                    TradeAccount.dict_tradeAlertItem[account] = tradeAlertItemList;
                                }
                                TradeAccount.dict_tradeAlertItem[account].Add(tradeAlertItem);
                            }
                        }


                        //Function For TCTradeAdvAPI.dll
                        TCTradeAdvAPILib.OrderSecurityItem orderSecurityItem = Setting.NewOrderSecurityItem(account, product);

                        // The second switch covers the keys handled by the advanced order API. The
                        // item comes from Setting.NewOrderSecurityItem but is registered through
                        // TradeAccount.self.AddOrderSecurity.
                        orderSecurityItem.Action = 1;
                        orderSecurityItem.UserKey = prop;
                        intVal = 0;
                        int.TryParse(jobj[prop].ToString(), out intVal);
                        stringVal = "";
                        switch (prop)
                        {
                            // On TW builds OpenLimit and Status are only filled when
                            // ShowSetting_TradeAlertOpenLimit is "1". OcDelayTime below is never
                            // filled on TW.
                            case "TradeAlert_OpenLimit":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1")
                                {
                                    break;
                                }
                                orderSecurityItem.OpenLimit = intVal;
                                int intVal10 = 0;
                                int.TryParse(jobj["TradeAlert_OpenLimit_Enable"].ToString(), out intVal10);
                                orderSecurityItem.Status = intVal10;
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                orderSecurityItem.OcDelayTime = intVal;
                                int intVal11 = 0;
                                int.TryParse(jobj["TradeAlert_OcDelayTime_Enable"].ToString(), out intVal11);
                                orderSecurityItem.Status = intVal11;
                                break;
                            default:
                                orderSecurityItem = null;
                                break;

                        }
                        // This mirrors the alert-item bookkeeping: register with the API, then
                        // append to Setting.dict_orderSecurityItem under a lock so DeleteAccount
                        // can remove it later.
                        if (orderSecurityItem != null)
                        {
                            TradeAccount.self.AddOrderSecurity(orderSecurityItem);
                            lock (Setting.dict_orderSecurityItem)
                            {
                                if (!Setting.dict_orderSecurityItem.ContainsKey(account))
                                {
                                    List<TCTradeAdvAPILib.OrderSecurityItem> orderSecurityItemList = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                                    Setting.dict_orderSecurityItem[account] = orderSecurityItemList;
                                }
                                Setting.dict_orderSecurityItem[account].Add(orderSecurityItem);
                            }
                        }

                    }

                }
                // The timer is disposed and nulled only after a full drain. If an exception jumps
                // to the catch, this is skipped and the timer field stays set.
                if (setToTCoreTimer != null)
                {
                    setToTCoreTimer.Dispose();
                    setToTCoreTimer = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs only on non-TW builds. It loads RiskSetting.ini into dict_account_setting2, then
        /// makes sure an "ALL" section carries FUTURE, OPTION and STOCK price-shift entries. Both
        /// branches below end by calling SaveToUserSettingINI for the three products of "ALL".
        /// </summary>
        private void ReadINI()
        {
            try
            {
                if (Common.version_type == Common.VersionType.TW)
                {
                    return;
                }
                string inifile = Prop.AppRootPath + "RiskSetting.ini";
                if (File.Exists(inifile))
                {
                    var sections = Common.ReadSections(inifile);
                    if (sections != null)
                    {
                        for (var i = 0; i < sections.Length; i++)
                        {
                            string section = sections[i];
                            Dictionary<string, string> dict_key_value = new Dictionary<string, string>();
                            var key_values = Common.ReadKeyValuePairs(section, inifile);
                            if (key_values != null)
                            {
                                foreach (string key_value in key_values)
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ReadINI] key_value=" + key_value });
                                    // Only the text between the first and second '=' is kept as
                                    // the value. A line with no '=' makes code_list[1] throw,
                                    // which ends ReadINI in the catch and also skips the default
                                    // block below.
                                    string[] code_list = key_value.Split('=');
                                    string key = code_list[0];
                                    string value = code_list[1];
                                    // A key named "ALL" is stored under the empty string. Section
                                    // names are kept as written, so a section called "ALL" stays
                                    // "ALL".
                                    if (key == "ALL")
                                    {
                                        key = "";
                                    }
                                    dict_key_value[key] = value;
                                }
                                dict_account_setting2[section] = dict_key_value;
                            }
                        }
                    }
                }

                // The defaults serialize compactly as
                // {"OrderPriceShift_Enable1":"1","OrderPriceShift_Enable2":"1","OrderPriceShift_Ratio":"50","OrderPriceShift_Tick":"10"},
                // with every value stored as a string.
                JObject jobj = new JObject();
                jobj["OrderPriceShift_Enable1"] = "1";
                jobj["OrderPriceShift_Enable2"] = "1";
                jobj["OrderPriceShift_Ratio"] = "50";
                jobj["OrderPriceShift_Tick"] = "10";
                // With no "ALL" section, all three products get the default JSON in memory before
                // being saved.
                if (!dict_account_setting2.ContainsKey("ALL"))
                {
                    Dictionary<string, string> dict_key_value = new Dictionary<string, string>();
                    dict_key_value["FUTURE"] = jobj.ToString(Formatting.None);
                    dict_key_value["OPTION"] = jobj.ToString(Formatting.None);
                    dict_key_value["STOCK"] = jobj.ToString(Formatting.None);
                    dict_account_setting2["ALL"] = dict_key_value;

                    //RiskSetting.ini
                    SaveToUserSettingINI("ALL", "FUTURE");
                    SaveToUserSettingINI("ALL", "OPTION");
                    SaveToUserSettingINI("ALL", "STOCK");
                }
                else
                {
                    Dictionary<string, string> dict_key_value = dict_account_setting2["ALL"];
                    // In memory, only missing products get the defaults, and existing entries are
                    // kept.
                    if (!dict_key_value.ContainsKey("FUTURE"))
                    {
                        dict_key_value["FUTURE"] = jobj.ToString(Formatting.None);
                    }
                    if (!dict_key_value.ContainsKey("OPTION"))
                    {
                        dict_key_value["OPTION"] = jobj.ToString(Formatting.None);
                    }
                    if (!dict_key_value.ContainsKey("STOCK"))
                    {
                        dict_key_value["STOCK"] = jobj.ToString(Formatting.None);
                    }
                    dict_account_setting2["ALL"] = dict_key_value;


                    // Each product's default JSON is passed to WriteString for section "ALL",
                    // whether or not that product already had an entry in memory. A
                    // SaveToUserSettingINI("", "") call follows each write.
                    TCoreAPI.Util.WriteString("ALL", "FUTURE", jobj.ToString(Formatting.None), inifile);
                    SaveToUserSettingINI("", "");
                    TCoreAPI.Util.WriteString("ALL", "OPTION", jobj.ToString(Formatting.None), inifile);
                    SaveToUserSettingINI("", "");
                    TCoreAPI.Util.WriteString("ALL", "STOCK", jobj.ToString(Formatting.None), inifile);
                    SaveToUserSettingINI("", "");

                    //RiskSetting.ini
                    SaveToUserSettingINI("ALL", "FUTURE");
                    SaveToUserSettingINI("ALL", "OPTION");
                    SaveToUserSettingINI("ALL", "STOCK");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// It uses the same parsing as ReadINI: the "=" split and "ALL" key mapped to "". Here it
        /// fills dict_account_setting_default from RiskSetting_default.ini. Unlike ReadINI it runs
        /// on every version type, returns when no sections are found, and adds no defaults.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                string inifile = Prop.AppRootPath + "RiskSetting_default.ini";
                if (File.Exists(inifile))
                {
                    var sections = Common.ReadSections(inifile);
                    if (sections == null)
                    { 
                        return;
                    }
                    for (var i = 0; i < sections.Length; i++)
                    {
                        string section = sections[i];
                        Dictionary<string, string> dict_key_value = new Dictionary<string, string>();
                        var key_values = Common.ReadKeyValuePairs(section, inifile);
                        if (key_values != null)
                        {
                            foreach (string key_value in key_values)
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ReadDefaultINI] key_value=" + key_value });
                                string[] code_list = key_value.Split('=');
                                string key = code_list[0];
                                string value = code_list[1];
                                if (key == "ALL")
                                {
                                    key = "";
                                }
                                dict_key_value[key] = value;
                            }
                            dict_account_setting_default[section] = dict_key_value;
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
        /// When the "EnableRiskSetting" global is "0" (default "1"), the method returns before the
        /// first-load check, so Reload never runs. API users always get the place/cancel count rows
        /// enabled. Other users get them enabled only when "EnablePlaceCancelCountModify" is "1".
        /// </summary>
        private void RiskSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                {
                    return;
                }
                if (MainContent.IsApiUser)
                {
                    row_place_count_enable.IsEnabled = true;
                    row_place_count.IsEnabled = true;
                    row_cancel_count_enable.IsEnabled = true;
                    row_cancel_count.IsEnabled = true;
                }
                else
                {
                    string val = Func.GetAppGlobalPermanentData("EnablePlaceCancelCountModify", "1");
                    TCoreAPI.Logger.Debug(this, "[RiskSetting_Loaded] EnablePlaceCancelCountModify=" + val);
                    if (val == "1")
                    {
                        row_place_count_enable.IsEnabled = true;
                        row_place_count.IsEnabled = true;
                        row_cancel_count_enable.IsEnabled = true;
                        row_cancel_count.IsEnabled = true;
                    }
                    else
                    {
                        row_place_count_enable.IsEnabled = false;
                        row_place_count.IsEnabled = false;
                        row_cancel_count_enable.IsEnabled = false;
                        row_cancel_count.IsEnabled = false;
                    }
                }
                // WPF can raise Loaded more than once, for example when the control is re-attached
                // to a window. The flag limits Reload to the first time.
                if (fistLoaded)
                {
                    fistLoaded = false;
                    Reload();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        #region checkBox_Click
        /// <summary>
        /// Each checkbox passes its "_Enable" key to ConfirmChange. These are the same keys
        /// SetToTCore reads for Status.
        /// </summary>
        private void checkBox_interval_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Interval_Enable");
        }

        private void checkBox_frequency_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Frequency_Enable");
        }

        private void checkBox_trades_alert_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesAlert_Enable");
        }

        private void checkBox_trades_block_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesBlock_Enable");
        }

        private void checkBox_open_limit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_OpenLimit_Enable");
        }

        /// <summary>
        /// The version guards in these handlers follow SetToTCore. OcDelayTime, OCInterval,
        /// PlaceCount and CancelCount are ignored on TW, and MaxQty is ignored on TW unless its
        /// ShowSetting flag is "1".
        /// </summary>
        private void checkBox_oc_delay_time_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime_Enable");
            }
        }
        private void CheckBox_maxQty_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1")
            {
                return;
            }
            ConfirmChange("TradeAlert_MaxQty_Enable");
        }

        private void CheckBox_oc_interval_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval_Enable");
            }
        }

        private void CheckBox_place_count_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount_Enable");
            }
        }

        private void CheckBox_cancel_count_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount_Enable");
            }
        }
        #endregion

        /// <summary>
        /// The selected item's Tag becomes select_symbol. If the selection is not a ListBoxItem or
        /// has no Tag, the previous symbol stays in use. After adjusting the controls for that
        /// product, LoadSetting fills them.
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
                if (item != null && item.Tag != null)
                {
                    select_symbol = item.Tag.ToString();
                }

                // The price-shift rows are shown, at Auto height, only for FUTURE and OPTION, and
                // only outside TW and MCTrader builds. Otherwise they collapse to zero height.
                if (!Common.IsTW && Common.version_type != Common.VersionType.MCTrader)
                {
                    if (select_symbol == "FUTURE" || select_symbol == "OPTION")
                    {
                        row_price_shift1.Height = new GridLength(1, GridUnitType.Auto);
                        row_price_shift2.Height = new GridLength(1, GridUnitType.Auto);
                    }
                    else
                    {
                        row_price_shift1.Height = new GridLength(0);
                        row_price_shift2.Height = new GridLength(0);
                    }
                }

                // Stock is either the "STOCK" group or any symbol starting with "TC.S.". For stock
                // the open-limit controls are hidden, the frequency and open-limit spinners step
                // by 100, and MaxQty is capped lower than for other products.
                if (select_symbol == "STOCK" || select_symbol.StartsWith("TC.S."))
                {
                    text_open_limit.Visibility = System.Windows.Visibility.Collapsed;
                    checkBox_open_limit.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanel_open_limit.Visibility = System.Windows.Visibility.Collapsed;
                    line1.Visibility = System.Windows.Visibility.Collapsed;
                    text_unit2.Text = Func.GetResource("APPM.k3614.2", "").ToString();
                    intUpDown_open_limit.Increment = 100;
                    intUpDown_frequency.Increment = 100;

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        intUpDown_maxQty.Increment = 100;
                    }
                    // This cap is set even on TW builds, while the MaxQty increment above is only
                    // changed outside TW.
                    intUpDown_maxQty.Maximum = 1000000;//預設1000000
                }
                else
                {
                    text_open_limit.Visibility = System.Windows.Visibility.Visible;
                    checkBox_open_limit.Visibility = System.Windows.Visibility.Visible;
                    stackPanel_open_limit.Visibility = System.Windows.Visibility.Visible;
                    line1.Visibility = System.Windows.Visibility.Visible;
                    text_unit2.Text = Func.GetResource("APPM.k3614.1", "").ToString();
                    intUpDown_open_limit.Increment = 1;
                    intUpDown_frequency.Increment = 1;

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        intUpDown_maxQty.Increment = 1;
                    }
                    intUpDown_maxQty.Maximum = int.MaxValue;//預設2147483647
                }

                // This block runs after the stock/non-stock block and overrides it on TW. For
                // example, a TW stock product still shows the open-limit controls when
                // ShowSetting_TradeAlertOpenLimit is "1".
                if (Common.version_type == Common.VersionType.TW)
                {
                    line_oc_delay_time.Visibility = System.Windows.Visibility.Collapsed;
                    title_oc_delay_time.Visibility = System.Windows.Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = System.Windows.Visibility.Collapsed;
                    text_open_limit.Visibility = System.Windows.Visibility.Collapsed;
                    checkBox_open_limit.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanel_open_limit.Visibility = System.Windows.Visibility.Collapsed;
                    if (ShowSetting_TradeAlertOpenLimit == "1")
                    {
                        text_open_limit.Visibility = System.Windows.Visibility.Visible;
                        checkBox_open_limit.Visibility = System.Windows.Visibility.Visible;
                        stackPanel_open_limit.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The finalizer runs on the garbage collector's finalizer thread at an unpredictable time.
        /// The "APPM_AddRiskProduct" registration therefore lasts until the instance is collected.
        /// </summary>
        ~RiskSetting()
        {
            Func.UnRegisterMessage(this, "APPM_AddRiskProduct");
        }


        /// <summary>
        /// This needs a selected ComboBoxItem with a non-null Tag, which is the account key passed
        /// to DeleteAccount. A null Tag throws and is logged. After removal the first entry is
        /// selected.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = comboBox_account.SelectedItem;
                ComboBoxItem item = selectedItem as ComboBoxItem;
                if (item != null)
                {
                    string account_tag = item.Tag.ToString();
                    DeleteAccount(account_tag);
                    comboBox_account.Items.Remove(selectedItem);
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Removes every trace of an account in this order: the alert-account list and its
        /// persisted copy, then each alert item and order-security item deleted through the API,
        /// then cached symbol and setting entries, then a user-config update, and finally its INI
        /// section and dict_account_setting2 entry. The per-account lists are walked before being
        /// cleared, because they say which registered items to delete.
        /// </summary>
        private void DeleteAccount(string broker_acc)
        {
            try
            {
                //TradeAlertAccount
                lock (TradeAccount.list_tradeAlertAccount)
                {
                    // The remaining accounts are persisted comma-joined: ["A1","B2"] becomes
                    // "A1,B2", and an empty list becomes "".
                    if (TradeAccount.list_tradeAlertAccount.Contains(broker_acc))
                    {
                        TradeAccount.list_tradeAlertAccount.Remove(broker_acc);
                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                    }
                }

                #region TCTradeAccountAPILib.TradeAlertItem
                //for TCTradeAccountAPILib.TradeAlertItem
                lock (TradeAccount.dict_tradeAlertItem)
                {
                    // Each stored item is deleted through the API before the list is cleared and
                    // the key removed. The same lock as SetToTCore keeps new items from being
                    // appended mid-delete.
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem tradeAlertItem in TradeAccount.dict_tradeAlertItem[broker_acc])
                        {
                            TradeAccount.self.DeleteTradeAlertItem(tradeAlertItem);

                        }
                        TradeAccount.dict_tradeAlertItem[broker_acc].Clear();
                        TradeAccount.dict_tradeAlertItem.Remove(broker_acc);
                    }
                }
                #endregion


                #region TCTradeAdvAPILib.OrderSecurityItem
                //for TCTradeAdvAPILib.OrderSecurityItem
                lock (Setting.dict_orderSecurityItem)
                {
                    // AlertID is logged for each deletion. It is read from the item held in the
                    // list built by SetToTCore.
                    if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem tradeOrderItem in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[DeleteAccount] DeleteOrderSecurity AlertID=" + tradeOrderItem.AlertID });
                            TradeAccount.self.DeleteOrderSecurity(tradeOrderItem);
                        }
                        Setting.dict_orderSecurityItem[broker_acc].Clear();
                        Setting.dict_orderSecurityItem.Remove(broker_acc);
                    }
                }
                #endregion
                // These two dictionaries are changed without a lock, unlike the item dictionaries
                // above.
                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc))
                {
                    TradeAccount.dict_tradeAlertSymbolList.Remove(broker_acc);
                }
                if (dict_account_setting.ContainsKey(broker_acc))
                {
                    dict_account_setting.Remove(broker_acc);
                }

                AddSetUserConfigQueue();

                //RiskSetting.ini
                string inifile = Prop.AppRootPath + "RiskSetting.ini";
                // WriteString receives the account as the section with a null key and value.
                // Nothing is written when RiskSetting.ini does not exist.
                if (File.Exists(inifile))
                {
                    TCoreAPI.Util.WriteString(broker_acc, null, null, inifile);
                }
                // Dictionary.Remove returns false for an absent key instead of throwing, so this
                // is safe for accounts never read from the INI.
                dict_account_setting2.Remove(broker_acc);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The parent window is hidden, not closed, so this control and its dictionaries stay alive
        /// for the next show. Nothing happens when the parent is not a Window.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window window = this.Parent as Window;
                if (window != null)
                {
                    window.Hide();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

    }
}
