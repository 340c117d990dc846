/*
 * Fills the risk-setting panel for the account in select_broker_acc and the symbol in
 * select_symbol, then puts the control event handlers back. The steps run in a fixed order: check
 * the enable switch, detach the handlers, decide between global defaults and account-specific
 * items, fill the controls, load the price-shift section in non-TW builds, and reattach the
 * handlers. State is shared through TradeAccount.dict_tradeAlertItem,
 * Setting.dict_orderSecurityItem and dict_account_setting2, which are read inside lock statements,
 * and through dict_account_setting_default, which is read without one. Common.version_type and the
 * ShowSetting_ flags decide which controls are touched at all, so one call can leave some controls
 * as they were.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        #region 私有函數

        /// <summary>
        /// Loads the risk settings for the selected account and symbol into the panel. When the
        /// account has no alert item for the symbol, values come from the global defaults under
        /// "ALL". Otherwise they come from the account's own trade alert and order security items.
        /// Any exception is logged, not rethrown.
        /// </summary>
        private void LoadSetting()
        {
            // The whole body sits in one try block. The smaller try blocks around the JSON parsing
            // catch their own errors, so one bad stored entry does not reach this outer catch.
            try
            {
                // If the method throws partway, the handlers removed below are not added back. The
                // catch at the end only logs, so the controls stay unwired until the next
                // successful load.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[LoadSetting] start");
                // Only the exact value "0" turns risk settings off. Any other value, including a
                // missing key that falls back to "1", keeps loading.
                string enableRiskSetting = Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false);
                // Returning here leaves every control showing whatever it already had. Nothing is
                // cleared, and the save and reset buttons keep their current visibility.
                if(enableRiskSetting == "0") //風控設定開關，關閉的話就不打開風控相關
                {
                    // This early return happens before any handler is removed. Handlers from an
                    // earlier load therefore stay attached.
                    return;
                }

                //避免被註冊多次
                this.checkBox_open_limit.Click -= checkBox_open_limit_Click;
                // Every -= here must have a matching += at the end under the same condition.
                // Otherwise a handler either stays detached or gets attached twice on the next
                // load.
                this.checkBox_interval.Click -= checkBox_interval_Click;
                // Removing a handler that is not attached does nothing. These removals are
                // therefore harmless on the first load, when no handler has been added yet.
                this.checkBox_frequency.Click -= checkBox_frequency_Click;
                this.checkBox_oc_delay_time.Click -= checkBox_oc_delay_time_Click;
                this.checkBox_trades_alert.Click -= checkBox_trades_alert_Click;
                this.checkBox_trades_block.Click -= checkBox_trades_block_Click;
                // TW builds attach the max quantity, OC interval, place and cancel handlers only
                // through the max quantity flag. This condition must match the re-registration
                // block at the end.
                if (Common.version_type != Common.VersionType.TW)
                {
                    // In non-TW builds all four extra checkboxes are detached without checking
                    // ShowSetting_TradeAlertMaxQty. That flag only matters in TW builds.
                    this.checkBox_maxQty.Click -= CheckBox_maxQty_Click;
                    this.checkBox_oc_interval.Click -= CheckBox_oc_interval_Click;
                    this.checkBox_place_count.Click -= CheckBox_place_count_Click;
                    this.checkBox_cancel_count.Click -= CheckBox_cancel_count_Click;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    // In TW builds with the max quantity flag at "1", only the max quantity
                    // checkbox is detached. The OC interval, place count and cancel count
                    // checkboxes are never detached, filled or reattached in TW builds.
                    this.checkBox_maxQty.Click -= CheckBox_maxQty_Click;
                }
                // Value changes are detached for the same reason as clicks. Setting Value below
                // would otherwise fire ValueChanged and be treated as a user edit.
                this.intUpDown_open_limit.ValueChanged -= intUpDown_open_limit_ValueChanged;
                // These six value boxes are detached in every build. On the defaults path,
                // interval, frequency, trades alert, trades block and open limit get a Value in
                // every build.
                this.intUpDown_interval.ValueChanged -= intUpDown_interval_ValueChanged;
                this.intUpDown_frequency.ValueChanged -= intUpDown_frequency_ValueChanged;
                this.intUpDown_oc_delay_time.ValueChanged -= intUpDown_oc_delay_time_ValueChanged;
                this.intUpDown_trades_alert.ValueChanged -= intUpDown_trades_alert_ValueChanged;
                this.intUpDown_trades_block.ValueChanged -= intUpDown_trades_block_ValueChanged;
                if (Common.version_type != Common.VersionType.TW)
                {
                    // Non-TW builds detach the max quantity box and all five boxes for the OC
                    // interval, place and cancel rules, because all of them are written later in
                    // those builds.
                    this.intUpDown_maxQty.ValueChanged -= IntUpDown_maxQty_ValueChanged;
                    this.intUpDown_oc_interval.ValueChanged -= IntUpDown_oc_interval_ValueChanged;
                    this.intUpDown_place_count.ValueChanged -= IntUpDown_place_count_ValueChanged;
                    // The place and cancel interval boxes have no checkbox of their own. They are
                    // only wired in non-TW builds.
                    this.intUpDown_place_interval.ValueChanged -= IntUpDown_place_interval_ValueChanged;
                    this.intUpDown_cancel_count.ValueChanged -= IntUpDown_cancel_count_ValueChanged;
                    this.intUpDown_cancel_interval.ValueChanged -= IntUpDown_cancel_interval_ValueChanged;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    // In TW builds without the max quantity flag, no max quantity handler is
                    // touched here or at the end.
                    this.intUpDown_maxQty.ValueChanged -= IntUpDown_maxQty_ValueChanged;
                }

                // This stays true unless an alert item exists for this exact account and symbol.
                // In that case the account-specific branch is used instead of the global defaults.
                bool showGlobal = true;
                // The save and reset buttons are hidden when the "ALL" pseudo-account is selected.
                // That view shows the defaults rather than one account.
                if(select_broker_acc == "ALL")
                {
                    // Collapsed removes the button grid from layout as well as hiding it, so it
                    // takes no space in the panel.
                    this.grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Any account other than "ALL" shows the buttons, even one that appears in
                    // none of the dictionaries below.
                    this.grid_buttons.Visibility = Visibility.Visible;
                }

                // dict_tradeAlertItem is shared and locked by this code while it is read, so it is
                // not modified mid-enumeration.
                lock (TradeAccount.dict_tradeAlertItem)
                {
                    // ContainsKey is checked before indexing. An account missing from the
                    // dictionary leaves showGlobal true and goes straight to the defaults path.
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                    {
                        // Both branches run the same symbol scan. The "ALL" split does not change
                        // the result.
                        if (select_broker_acc == "ALL")
                        {
                            // Symbol matching here is exact string equality. An item stored for
                            // "FUTURE" does not match a selected symbol starting with "TC.F.",
                            // because the class mapping only applies to
                            // dict_account_setting_default.
                            foreach (var item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (item.Symbol == select_symbol)
                                {
                                    // A match counts even when the item's Action is 3. The account
                                    // branch later skips such items, so its controls could keep
                                    // their previous values.
                                    showGlobal = false;
                                    // One match is enough to switch sources. The items are read
                                    // again, in full, by the account branch.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // For example, with select_symbol "TC.F.X.Y" and one item for that
                            // symbol under the account, the loop stops at that item and the
                            // account branch runs. With no item for the symbol, the defaults path
                            // runs even though the account has other items.
                            foreach (var item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (item.Symbol == select_symbol)
                                {
                                    showGlobal = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Every value starts at a fallback. Enables are "0", counts are "0", and the place
                // and cancel intervals are "1000" ms. A key missing from the stored JSON therefore
                // shows as disabled or zero, or as a 1-second window.
                if (showGlobal)
                {
                    // These locals exist only on the defaults path. The account path writes
                    // straight to the controls instead of collecting strings first.
                    string interval = "0";
                    string frequency = "0";
                    string openLimit = "0";
                    string trades1 = "0";
                    string trades2 = "0";
                    string ocDelayTime = "0";
                    string maxQty = "0";
                    string ocInterval = "0";
                    string placeCount = "0";
                    string placeInterval = "1000";
                    string cancelCount = "0";
                    string cancelInterval = "1000";
                    string intervalEnable = "0";
                    string freqenecyEnable = "0";
                    string openLimitEnable = "0";
                    string ocDelayTimeEnable = "0";
                    string maxQtyEnable = "0";
                    string ocIntervalEnable = "0";
                    string placeCountEnable = "0";
                    string cancelCountEnable = "0";
                    string trades1Enable = "0";
                    string trades2Enable = "0";
                    // Defaults are looked up only under the "ALL" account. If it is missing, every
                    // control gets the fallbacks above.
                    if (dict_account_setting_default.ContainsKey("ALL"))
                    {
                        // match_symbol starts as the full selected symbol and is narrowed only by
                        // the prefix checks below. The three prefixes cannot overlap, so at most
                        // one branch applies.
                        string match_symbol = this.select_symbol;
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "select_symbol=" + select_symbol);
                        // Symbols with the TC.F., TC.O. or TC.S. prefix use the product-class
                        // default (FUTURE, OPTION or STOCK). Any other symbol is looked up by its
                        // full name. For example, "TC.F.X.Y" reads the "FUTURE" entry.
                        if (select_symbol.StartsWith("TC.F."))
                        {
                            match_symbol = "FUTURE";
                        }
                        else if (select_symbol.StartsWith("TC.O."))
                        {
                            match_symbol = "OPTION";
                        }
                        else if (select_symbol.StartsWith("TC.S."))
                        {
                            match_symbol = "STOCK";
                        }
                        // An empty symbol means no instrument is chosen, so the account-wide "ALL"
                        // entry is used.
                        if (select_symbol == "")
                        {
                            // This test runs after the prefix checks, and an empty string matches
                            // none of the prefixes, so "ALL" is the only result for an empty
                            // selection.
                            match_symbol = "ALL";
                        }

                        // When the chosen key is missing, no other key is tried, and every local
                        // keeps its initial value. For example, "TC.S.A" with no "STOCK" entry
                        // shows every rule off at zero and both intervals at 1 second.
                        if (dict_account_setting_default["ALL"].ContainsKey(match_symbol))
                        {
                            // The stored value is a JSON text keyed by rule name, as the lookups
                            // below show. Any key may be missing.
                            string setting = dict_account_setting_default["ALL"][match_symbol];
                            // A parse failure is swallowed. Values read before the failing step
                            // are kept, and the rest stay at their fallbacks.
                            try
                            {
                                // If the JSON is valid but not an object, o is null. The first
                                // indexer then throws into the empty catch, and all values stay at
                                // their fallbacks.
                                JObject o = JsonConvert.DeserializeObject(setting) as JObject;
                                // Indexing a JObject by a missing property name returns null,
                                // which is why each lookup is guarded. A stored number such as 1
                                // and a stored string "1" both turn into "1" through ToString.
                                if (o["TradeAlert_Interval_Enable"] != null)
                                {
                                    intervalEnable = o["TradeAlert_Interval_Enable"].ToString();
                                }
                                if (o["TradeAlert_Interval"] != null)
                                {
                                    interval = o["TradeAlert_Interval"].ToString();
                                }
                                if (o["TradeAlert_Frequency_Enable"] != null)
                                {
                                    freqenecyEnable = o["TradeAlert_Frequency_Enable"].ToString();
                                }
                                if (o["TradeAlert_Frequency"] != null)
                                {
                                    // Frequency is kept here as the whole stored text. It is split
                                    // into count and period only when the control is filled.
                                    frequency = o["TradeAlert_Frequency"].ToString();
                                }
                                // Non-TW builds read every key. TW builds read only interval and
                                // frequency, plus whichever optional groups the ShowSetting_ flags
                                // turn on.
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    // The keys come in pairs, an _Enable flag plus its value. The
                                    // place and cancel intervals are the exceptions.
                                    if (o["TradeAlert_OpenLimit_Enable"] != null)
                                    {
                                        openLimitEnable = o["TradeAlert_OpenLimit_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_OpenLimit"] != null)
                                    {
                                        openLimit = o["TradeAlert_OpenLimit"].ToString();
                                    }
                                    if (o["TradeAlert_OcDelayTime_Enable"] != null)
                                    {
                                        ocDelayTimeEnable = o["TradeAlert_OcDelayTime_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_OcDelayTime"] != null)
                                    {
                                        ocDelayTime = o["TradeAlert_OcDelayTime"].ToString();
                                    }
                                    // In non-TW builds max quantity is read whatever
                                    // ShowSetting_TradeAlertMaxQty holds.
                                    if (o["TradeAlert_MaxQty_Enable"] != null)
                                    {
                                        maxQtyEnable = o["TradeAlert_MaxQty_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_MaxQty"] != null)
                                    {
                                        maxQty = o["TradeAlert_MaxQty"].ToString();
                                    }
                                    if (o["TradeAlert_OCInterval_Enable"] != null)
                                    {
                                        ocIntervalEnable = o["TradeAlert_OCInterval_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_OCInterval"] != null)
                                    {
                                        ocInterval = o["TradeAlert_OCInterval"].ToString();
                                    }
                                    if (o["TradeAlert_PlaceCount_Enable"] != null)
                                    {
                                        placeCountEnable = o["TradeAlert_PlaceCount_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_PlaceCount"] != null)
                                    {
                                        placeCount = o["TradeAlert_PlaceCount"].ToString();
                                    }
                                    // PlaceInterval and CancelInterval have no enable flag of
                                    // their own. They are stored in milliseconds and shown later
                                    // in seconds.
                                    if (o["TradeAlert_PlaceInterval"] != null)
                                    {
                                        placeInterval = o["TradeAlert_PlaceInterval"].ToString();
                                    }
                                    if (o["TradeAlert_CancelCount_Enable"] != null)
                                    {
                                        cancelCountEnable = o["TradeAlert_CancelCount_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_CancelCount"] != null)
                                    {
                                        cancelCount = o["TradeAlert_CancelCount"].ToString();
                                    }
                                    if (o["TradeAlert_CancelInterval"] != null)
                                    {
                                        cancelInterval = o["TradeAlert_CancelInterval"].ToString();
                                    }
                                    // Trades alert maps to the trades1 locals and trades block to
                                    // the trades2 locals. The checkbox and value steps below use
                                    // the same mapping.
                                    if (o["TradeAlert_TradesAlert_Enable"] != null)
                                    {
                                        trades1Enable = o["TradeAlert_TradesAlert_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_TradesAlert"] != null)
                                    {
                                        trades1 = o["TradeAlert_TradesAlert"].ToString();
                                    }
                                    if (o["TradeAlert_TradesBlock_Enable"] != null)
                                    {
                                        trades2Enable = o["TradeAlert_TradesBlock_Enable"].ToString();
                                    }
                                    if (o["TradeAlert_TradesBlock"] != null)
                                    {
                                        trades2 = o["TradeAlert_TradesBlock"].ToString();
                                    }
                                }
                                else
                                {
                                    // Only the exact string "1" turns on each optional TW group.
                                    if (ShowSetting_TradeAlertMaxQty == "1")
                                    {
                                        // Each TW group reads its enable flag and its value
                                        // together. A group whose flag is not "1" leaves both at
                                        // "0".
                                        if (o["TradeAlert_MaxQty_Enable"] != null)
                                        {
                                            maxQtyEnable = o["TradeAlert_MaxQty_Enable"].ToString();
                                        }
                                        if (o["TradeAlert_MaxQty"] != null)
                                        {
                                            maxQty = o["TradeAlert_MaxQty"].ToString();
                                        }
                                    }
                                    if (ShowSetting_TradeAlertOpenLimit == "1")
                                    {
                                        if (o["TradeAlert_OpenLimit_Enable"] != null)
                                        {
                                            openLimitEnable = o["TradeAlert_OpenLimit_Enable"].ToString();
                                        }
                                        if (o["TradeAlert_OpenLimit"] != null)
                                        {
                                            openLimit = o["TradeAlert_OpenLimit"].ToString();
                                        }
                                    }
                                    if (ShowSetting_TradeAlertTradesAlert == "1")
                                    {
                                        if (o["TradeAlert_TradesAlert_Enable"] != null)
                                        {
                                            trades1Enable = o["TradeAlert_TradesAlert_Enable"].ToString();
                                        }
                                        if (o["TradeAlert_TradesAlert"] != null)
                                        {
                                            trades1 = o["TradeAlert_TradesAlert"].ToString();
                                        }
                                    }
                                    // TW builds never read OC delay, OC interval, place or cancel
                                    // keys, whatever the stored JSON contains.
                                    if (ShowSetting_TradeAlertTradesBlock == "1")
                                    {
                                        if (o["TradeAlert_TradesBlock_Enable"] != null)
                                        {
                                            trades2Enable = o["TradeAlert_TradesBlock_Enable"].ToString();
                                        }
                                        if (o["TradeAlert_TradesBlock"] != null)
                                        {
                                            trades2 = o["TradeAlert_TradesBlock"].ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // 台灣通路版風控條件設定
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        // These common properties are strings. "1" locks the checkbox so the user
                        // cannot toggle that rule.
                        string interval_block = Func.GetAppCommonProperty("TradeAlert_Interval_Block", "1").ToString();            // 預設為鎖住
                        // This block is inside the defaults path. Checkbox locking and the
                        // interval and frequency bounds are applied only when defaults are shown,
                        // and an account-specific load leaves whatever locking and bounds the
                        // controls already had.
                        string frequency_block = Func.GetAppCommonProperty("TradeAlert_Frequency_Block", "1").ToString();          // 預設為鎖住
                        string interval_default = Func.GetAppCommonProperty("TradeAlert_Interval_Min", "10").ToString();            // 預設為10秒
                        string frequency_default = Func.GetAppCommonProperty("TradeAlert_Frequency_Max", "100").ToString();         // 預設為100

                        // Locking controls only whether the checkbox can be edited. The checked
                        // state is still set from intervalEnable below.
                        if (interval_block == "1")
                        {
                            this.checkBox_interval.IsEnabled = false;                                                               // 停用開關
                        }
                        else
                        {
                            // Locking is lifted explicitly with IsEnabled = true. A property
                            // changed from "1" to another value therefore unlocks the checkbox on
                            // the next defaults load.
                            this.checkBox_interval.IsEnabled = true;                                                                // 啟用開關
                        }
                        if (frequency_block == "1")
                        {
                            this.checkBox_frequency.IsEnabled = false;                                                              // 停用開關
                        }
                        else
                        {
                            this.checkBox_frequency.IsEnabled = true;                                                               // 啟用開關
                        }


                        int val_interval_default = 0;
                        // A missing or non-numeric property falls back to 10 seconds for the
                        // interval minimum and 100 for the frequency maximum.
                        if (!int.TryParse(interval_default, out val_interval_default))
                        {
                            // TryParse sets its out value to 0 when it fails, so this reassignment
                            // is needed. Without it, a non-numeric property would set an interval
                            // minimum of 0.
                            val_interval_default = 10;
                        }
                        int val_frequency_default = 0;
                        if (!int.TryParse(frequency_default, out val_frequency_default))
                        {
                            // Without this reassignment, a non-numeric property would cap the
                            // frequency at 0.
                            val_frequency_default = 100;
                        }
                        // The bounds are set before Value is assigned below. A stored interval
                        // under this minimum, or a frequency over this maximum, then meets the new
                        // limits.
                        this.intUpDown_interval.Minimum = val_interval_default;                                                    // 最小秒數設定
                        this.intUpDown_frequency.Maximum = val_frequency_default;                                                  // 次數最大上限
                    }

                    // Enable flags are checked only when the value is exactly "1". "true", "True"
                    // or a number other than 1 all show as unchecked.
                    if (intervalEnable == "1")
                    {
                        // Setting IsChecked in code raises Checked or Unchecked. Click is raised
                        // only by user interaction.
                        this.checkBox_interval.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_interval.IsChecked = false;
                    }
                    if (freqenecyEnable == "1")
                    {
                        this.checkBox_frequency.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_frequency.IsChecked = false;
                    }
                    // Trades alert and trades block checkboxes are set in every build. In TW
                    // builds whose flag is not "1", their enable string is still the "0" fallback,
                    // so they end up unchecked.
                    if (trades1Enable == "1")
                    {
                        this.checkBox_trades_alert.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_trades_alert.IsChecked = false;
                    }
                    if (trades2Enable == "1")
                    {
                        this.checkBox_trades_block.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_trades_block.IsChecked = false;
                    }
                    // The open limit checkbox follows the same rule. In TW builds without
                    // ShowSetting_TradeAlertOpenLimit it is always unchecked here.
                    if (openLimitEnable == "1")
                    {
                        this.checkBox_open_limit.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_open_limit.IsChecked = false;
                    }
                    // In TW builds these checkboxes other than max quantity are never set here.
                    // They keep whatever state they had before.
                    if(Common.version_type != Common.VersionType.TW)
                    {
                        if (ocDelayTimeEnable == "1")
                        {
                            this.checkBox_oc_delay_time.IsChecked = true;
                        }
                        else
                        {
                            this.checkBox_oc_delay_time.IsChecked = false;
                        }
                        if (maxQtyEnable == "1")
                        {
                            this.checkBox_maxQty.IsChecked = true;
                        }
                        else
                        {
                            this.checkBox_maxQty.IsChecked = false;
                        }
                        if (ocIntervalEnable == "1")
                        {
                            this.checkBox_oc_interval.IsChecked = true;
                        }
                        else
                        {
                            this.checkBox_oc_interval.IsChecked = false;
                        }
                        if (placeCountEnable == "1")
                        {
                            this.checkBox_place_count.IsChecked = true;
                        }
                        else
                        {
                            this.checkBox_place_count.IsChecked = false;
                        }
                        if (cancelCountEnable == "1")
                        {
                            this.checkBox_cancel_count.IsChecked = true;
                        }
                        else
                        {
                            this.checkBox_cancel_count.IsChecked = false;
                        }
                    }
                    else if (ShowSetting_TradeAlertMaxQty == "1")
                    {
                        // In TW builds with the max quantity flag, the checkbox comes from the
                        // value read above. Without the flag, it is not touched.
                        if (maxQtyEnable == "1")
                        {
                            this.checkBox_maxQty.IsChecked = true;
                        }
                        else
                        {
                            this.checkBox_maxQty.IsChecked = false;
                        }
                    }
                    // A value that is not an integer, such as a decimal or a value too large for
                    // int, shows as 0 rather than failing the load.
                    int tmp;
                    // tmp is reused for every parse, and each TryParse overwrites it, so no value
                    // carries over from one control to the next.
                    if (int.TryParse(interval, out tmp))
                    {
                        this.intUpDown_interval.Value = tmp;
                    }
                    else
                    {
                        this.intUpDown_interval.Value = 0;
                    }
                    // Frequency is stored as "count/period", and only the count part is shown. For
                    // example, "5/60" shows 5. Anything without exactly one '/' shows 0.
                    string[] strs = frequency.Split('/');
                    // Examples: "5/60" shows 5; "5" splits into one piece and shows 0; "" also
                    // gives one piece and shows 0; "a/60" gives two pieces but fails to parse and
                    // shows 0. The period after the slash is never shown.
                    if(strs.Length == 2)
                    {
                        if (int.TryParse(strs[0], out tmp))
                        {
                            this.intUpDown_frequency.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_frequency.Value = 0;
                        }
                    }
                    else
                    {
                        this.intUpDown_frequency.Value = 0;
                    }
                    // Trades alert and block values are assigned in every build. In TW builds
                    // without their flags, they get 0 from the fallback strings.
                    if (int.TryParse(trades1, out tmp))
                    {
                        this.intUpDown_trades_alert.Value = tmp;
                    }
                    else
                    {
                        this.intUpDown_trades_alert.Value = 0;
                    }
                    if (int.TryParse(trades2, out tmp))
                    {
                        this.intUpDown_trades_block.Value = tmp;
                    }
                    else
                    {
                        this.intUpDown_trades_block.Value = 0;
                    }
                    if (int.TryParse(openLimit, out tmp))
                    {
                        this.intUpDown_open_limit.Value = tmp;
                    }
                    else
                    {
                        this.intUpDown_open_limit.Value = 0;
                    }

                    // OC delay, max quantity, OC interval, and the place and cancel boxes are
                    // filled only in non-TW builds.
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (int.TryParse(ocDelayTime, out tmp))
                        {
                            this.intUpDown_oc_delay_time.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_oc_delay_time.Value = 0;
                        }

                        if (int.TryParse(maxQty, out tmp))
                        {
                            this.intUpDown_maxQty.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_maxQty.Value = 0;
                        }
                        if (int.TryParse(ocInterval, out tmp))
                        {
                            this.intUpDown_oc_interval.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_oc_interval.Value = 0;
                        }
                        if (int.TryParse(placeCount, out tmp))
                        {
                            this.intUpDown_place_count.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_place_count.Value = 0;
                        }
                        // The stored value is in milliseconds. It is shown in whole seconds,
                        // floored, with at least 1. For example, 2500 shows 2, 500 shows 1, and a
                        // non-number shows 1.
                        if (int.TryParse(placeInterval, out tmp))
                        {
                            if (tmp < 1000)
                            {
                                tmp = 1000;
                            }
                            this.intUpDown_place_interval.Value = tmp / 1000;
                        }
                        else
                        {
                            this.intUpDown_place_interval.Value = 1;
                        }
                        if (int.TryParse(cancelCount, out tmp))
                        {
                            this.intUpDown_cancel_count.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_cancel_count.Value = 0;
                        }
                        if (int.TryParse(cancelInterval, out tmp))
                        {
                            // A zero or negative stored interval is also raised to 1000, so it
                            // shows as 1. For example, 1500 shows 1 and 60000 shows 60.
                            if (tmp < 1000)
                            {
                                tmp = 1000;
                            }
                            this.intUpDown_cancel_interval.Value = tmp / 1000;
                        }
                        else
                        {
                            this.intUpDown_cancel_interval.Value = 1;
                        }
                    }
                    else if (ShowSetting_TradeAlertMaxQty == "1")
                    {
                        if (int.TryParse(maxQty, out tmp))
                        {
                            this.intUpDown_maxQty.Value = tmp;
                        }
                        else
                        {
                            this.intUpDown_maxQty.Value = 0;
                        }
                    }

                    // ConfirmChange is called once per rule key after all controls are filled. TW
                    // builds call it only for interval, frequency and the enabled optional groups.
                    ConfirmChange("TradeAlert_Interval");
                    ConfirmChange("TradeAlert_Frequency");
                    // In non-TW builds all eight further rule keys are confirmed, whatever the
                    // ShowSetting_ flags hold.
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ConfirmChange("TradeAlert_TradesAlert");
                        ConfirmChange("TradeAlert_TradesBlock");
                        ConfirmChange("TradeAlert_OpenLimit");
                        ConfirmChange("TradeAlert_OcDelayTime");
                        ConfirmChange("TradeAlert_MaxQty");
                        ConfirmChange("TradeAlert_OCInterval");
                        ConfirmChange("TradeAlert_PlaceCount");
                        ConfirmChange("TradeAlert_CancelCount");
                    }
                    else
                    {
                        // In TW builds each optional key is confirmed at most once, and only when
                        // its flag is exactly "1". The keys follow the flag order.
                        if (ShowSetting_TradeAlertMaxQty == "1")
                        {
                            ConfirmChange("TradeAlert_MaxQty");
                        }
                        if (ShowSetting_TradeAlertOpenLimit == "1")
                        {
                            ConfirmChange("TradeAlert_OpenLimit");
                        }
                        if (ShowSetting_TradeAlertTradesAlert == "1")
                        {
                            ConfirmChange("TradeAlert_TradesAlert");
                        }
                        if (ShowSetting_TradeAlertTradesBlock == "1")
                        {
                            ConfirmChange("TradeAlert_TradesBlock");
                        }
                    }
                }
                else
                {
                    // Account-specific branch. Controls start cleared so that rules without an item
                    // do not keep values from a previous selection.
                    this.intUpDown_interval.Value = 0;
                    // Each checkbox is cleared right after its value box, so a rule with no
                    // matching item shows as off at zero.
                    checkBox_interval.IsChecked = false;
                    this.intUpDown_frequency.Value = 0;
                    checkBox_frequency.IsChecked = false;
                    // In TW builds the trades, max quantity and open limit controls are cleared
                    // only when their ShowSetting_ flag is "1". This matches the conditions under
                    // which the item loops below can write them.
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                    {
                        this.intUpDown_trades_alert.Value = 0;
                        checkBox_trades_alert.IsChecked = false;
                    }
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                    {
                        this.intUpDown_trades_block.Value = 0;
                        checkBox_trades_block.IsChecked = false;
                    }
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                    {
                        this.intUpDown_maxQty.Value = 0;
                        checkBox_maxQty.IsChecked = false;
                    }
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                    {
                        this.intUpDown_open_limit.Value = 0;
                        checkBox_open_limit.IsChecked = false;
                    }
                    // The place and cancel intervals reset to 1 second, not 0. This is the same
                    // value the defaults path shows for an unset interval.
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        this.intUpDown_oc_interval.Value = 0;
                        checkBox_oc_interval.IsChecked = false;
                        this.intUpDown_place_count.Value = 0;
                        checkBox_place_count.IsChecked = false;
                        this.intUpDown_place_interval.Value = 1;
                        this.intUpDown_cancel_count.Value = 0;
                        checkBox_cancel_count.IsChecked = false;
                        this.intUpDown_cancel_interval.Value = 1;
                        this.intUpDown_oc_delay_time.Value = 0;
                        checkBox_oc_delay_time.IsChecked = false;
                    }
                    // The lock is taken again because the dictionary can change after the first
                    // check.
                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        //買賣開關單
                        if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            foreach (var item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                // Items with Action 3 are skipped. Every matching item is applied
                                // in order, so for a given rule a later item overwrites an earlier
                                // one.
                                if (item != null && item.Action != 3 && item.Symbol == select_symbol)
                                {
                                    // String concatenation turns a null text field into an empty
                                    // string, so building this log line does not fail on null
                                    // Account, Frequency or Extend values.
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[LoadSetting] TradeAlertItem Account=" + item.Account +
                                        " Symbol=" + item.Symbol + " Action=" + item.Action.ToString() + " AlertID=" + item.AlertID +
                                        " ConditionType=" + item.ConditionType.ToString() + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency +
                                        " Interval=" + item.Interval.ToString() + " Side=" + item.Side.ToString() + " Status=" + item.Status.ToString() +
                                        " SymbolType=" + item.SymbolType + " Trades=" + item.Trades.ToString() + " UserKey=" + item.UserKey + " Extend=" + item.Extend);
                                    // Each item is classified by UserKey, or else by which field
                                    // it fills. An item with Interval > 0 is treated as the
                                    // interval rule even when its UserKey names another rule.
                                    if (item.UserKey == "TradeAlert_Interval" || item.Interval > 0)
                                    {
                                        // For example, an item with Interval 30 and Status 1 shows
                                        // 30 with the box checked. Any Status other than 1
                                        // unchecks it.
                                        this.intUpDown_interval.Value = item.Interval;
                                        checkBox_interval.IsChecked = (item.Status == 1);
                                    }
                                    else if (item.UserKey == "TradeAlert_Frequency" ||
                                        (item.Frequency != null && item.Frequency != "" && item.Frequency != "/"))
                                    {
                                        // This path is entered when UserKey matches even if
                                        // Frequency is null. Split would then throw, and the outer
                                        // catch would end the whole load with handlers still
                                        // detached.
                                        string[] strs = item.Frequency.Split('/');
                                        // Unlike the defaults path, more than one '/' is accepted
                                        // here. The count is still strs[0].
                                        if (strs.Length > 1)
                                        {
                                            // For example, "8/60" splits into two parts and shows
                                            // 8. "8/60/5" has three parts and also shows 8. "8"
                                            // alone has one part and leaves both the value and the
                                            // checkbox untouched.
                                            int count;
                                            if (int.TryParse(strs[0], out count))
                                            {
                                                this.intUpDown_frequency.Value = count;
                                            }
                                            else
                                            {
                                                this.intUpDown_frequency.Value = 0;
                                            }
                                            // The checkbox follows Status whenever the text
                                            // contains a '/', even if the count failed to parse
                                            // and the value was set to 0.
                                            checkBox_frequency.IsChecked = (item.Status == 1);
                                        }
                                    }
                                    else if (item.UserKey == "TradeAlert_TradesAlert"
                                        || (item.Trades > 0 && item.ConditionType == 0))
                                    {
                                        // The Trades and ConditionType test still decides the
                                        // branch in TW builds. The flag only decides whether the
                                        // controls are written, so a matching item cannot fall
                                        // through to the trades block branch.
                                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                                        {
                                            this.intUpDown_trades_alert.Value = item.Trades;
                                            checkBox_trades_alert.IsChecked = (item.Status == 1);
                                        }
                                    }
                                    else if (item.UserKey == "TradeAlert_TradesBlock"
                                        || (item.Trades > 0 && item.ConditionType == 1))
                                    {
                                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                                        {
                                            this.intUpDown_trades_block.Value = item.Trades;
                                            checkBox_trades_block.IsChecked = (item.Status == 1);
                                        }
                                    }
                                    // The Extend rules are separate if statements, not else-ifs.
                                    // One item can fill several of them. A null Extend throws
                                    // here, outside the inner try, and the outer catch ends the
                                    // load.
                                    if (item.UserKey == "TradeAlert_MaxQty" || item.Extend.Contains("MaxQty"))
                                    {
                                        // Each Extend rule has its own try block. A parse failure
                                        // for one rule does not stop the other rules for the same
                                        // item, or later items.
                                        try
                                        {
                                            // The build check comes after the UserKey or Contains
                                            // test. In TW builds without the flag, the item
                                            // matches but nothing is written.
                                            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                                            {
                                                // Extend holds JSON. A parse failure or a non-object
                                                // result is swallowed, and the control keeps its
                                                // prior value.
                                                JObject o = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                                // Contains is a plain case-sensitive substring test
                                                // on the raw text. The parsed JSON must still have a
                                                // MaxQty property for any value to be written.
                                                if (o["MaxQty"] != null)
                                                {
                                                    string maxQty = o["MaxQty"].ToString();
                                                    int count;
                                                    if (int.TryParse(maxQty, out count))
                                                    {
                                                        this.intUpDown_maxQty.Value = count;
                                                        // The checkbox is updated only when MaxQty parses as
                                                        // an int. A non-numeric value leaves both the box
                                                        // and the value unchanged.
                                                        if (item.Status == 1)
                                                        {
                                                            this.checkBox_maxQty.IsChecked = true;
                                                        }
                                                        else
                                                        {
                                                            this.checkBox_maxQty.IsChecked = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                    // An Extend text that mentions several keys, for example
                                    // MaxQty and OCInterval, is parsed once for each rule it
                                    // mentions.
                                    if (item.UserKey == "TradeAlert_OCInterval" || item.Extend.Contains("OCInterval"))
                                    {
                                        try
                                        {
                                            if (Common.version_type != Common.VersionType.TW)
                                            {
                                                JObject o = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                                if (o["OCInterval"] != null)
                                                {
                                                    string ocInterval = o["OCInterval"].ToString();
                                                    int count;
                                                    if (int.TryParse(ocInterval, out count))
                                                    {
                                                        this.intUpDown_oc_interval.Value = count;
                                                        // Unlike max quantity, the checkbox is set with a
                                                        // direct comparison. The effect is the same: it is
                                                        // checked only for Status 1.
                                                        checkBox_oc_interval.IsChecked = (item.Status == 1);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                    if (item.UserKey == "TradeAlert_PlaceCount" || item.Extend.Contains("PlaceCount"))
                                    {
                                        try
                                        {
                                            if (Common.version_type != Common.VersionType.TW)
                                            {
                                                // Place count and place interval come from the same
                                                // Extend object. The interval is applied even when
                                                // PlaceCount itself is missing or non-numeric.
                                                JObject o = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                                if (o["PlaceCount"] != null)
                                                {
                                                    string placeCount = o["PlaceCount"].ToString();
                                                    int count;
                                                    if (int.TryParse(placeCount, out count))
                                                    {
                                                        this.intUpDown_place_count.Value = count;
                                                        checkBox_place_count.IsChecked = (item.Status == 1);
                                                    }
                                                }
                                                // PlaceInterval is optional in Extend. When it is
                                                // missing or unparsable, the display is reset to 1
                                                // second. Values under 1000 ms are raised to 1000
                                                // before dividing. For example, 3999 shows 3.
                                                if (o["PlaceInterval"] != null)
                                                {
                                                    string placeInterval = o["PlaceInterval"].ToString();
                                                    int count;
                                                    if (int.TryParse(placeInterval, out count))
                                                    {
                                                        if (count < 1000)
                                                        {
                                                            count = 1000;
                                                        }
                                                        this.intUpDown_place_interval.Value = count / 1000;
                                                    }
                                                    else
                                                    {
                                                        this.intUpDown_place_interval.Value = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    // A missing PlaceInterval resets the display to 1,
                                                    // even if an earlier item had set another value.
                                                    this.intUpDown_place_interval.Value = 1;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                    if (item.UserKey == "TradeAlert_CancelCount" || item.Extend.Contains("CancelCount"))
                                    {
                                        try
                                        {
                                            if (Common.version_type != Common.VersionType.TW)
                                            {
                                                // Cancel count mirrors place count: the count and
                                                // the interval come from the same Extend object, and
                                                // the interval is applied on its own.
                                                JObject o = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                                if (o["CancelCount"] != null)
                                                {
                                                    string cancelCount = o["CancelCount"].ToString();
                                                    int count;
                                                    if (int.TryParse(cancelCount, out count))
                                                    {
                                                        this.intUpDown_cancel_count.Value = count;
                                                        checkBox_cancel_count.IsChecked = (item.Status == 1);
                                                    }
                                                }
                                                // This follows the same millisecond-to-second rule
                                                // as PlaceInterval. When the value is missing or
                                                // unparsable, it shows 1.
                                                if (o["CancelInterval"] != null)
                                                {
                                                    string cancelInterval = o["CancelInterval"].ToString();
                                                    int count;
                                                    if (int.TryParse(cancelInterval, out count))
                                                    {
                                                        if (count < 1000)
                                                        {
                                                            count = 1000;
                                                        }
                                                        this.intUpDown_cancel_interval.Value = count / 1000;
                                                    }
                                                    else
                                                    {
                                                        this.intUpDown_cancel_interval.Value = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    this.intUpDown_cancel_interval.Value = 1;
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                            }
                        }
                    }

                    //鎖單
                    lock (Setting.dict_orderSecurityItem)
                    {
                        // Open limit and OC delay come from order security items in a separate
                        // locked dictionary, not from trade alert items.
                        if (Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            // Items with Action 3 are skipped, and a later match overwrites an
                            // earlier one, in the same way as the trade alert loop.
                            foreach (var item in Setting.dict_orderSecurityItem[select_broker_acc])
                            {
                                if (item != null && item.Action != 3 && item.Symbol == select_symbol)//只取SymbolInfo
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[LoadSetting] OrderSecurityItem Account=" + item.Account +
                                        " Symbol=" + item.Symbol + " Action=" + item.Action.ToString() + " AlertID=" + item.AlertID +
                                        " OcDelayTime=" + item.OcDelayTime.ToString() + " OpenLimit=" + item.OpenLimit.ToString() +
                                        " Status=" + item.Status.ToString() + " UserKey=" + item.UserKey);
                                    // An item with OpenLimit > 0 is treated as the open limit rule
                                    // even if its UserKey is OC delay, because this check comes
                                    // first.
                                    if (item.UserKey == "TradeAlert_OpenLimit" || item.OpenLimit > 0)
                                    {
                                        // In TW builds the open limit control is written only when
                                        // the flag is set. The item still takes this branch, so it
                                        // is never treated as an OC delay item.
                                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                                        {
                                            this.intUpDown_open_limit.Value = item.OpenLimit;
                                            checkBox_open_limit.IsChecked = (item.Status == 1);
                                        }
                                    }
                                    else if (item.UserKey == "TradeAlert_OcDelayTime" || item.OcDelayTime > 0)
                                    {
                                        // OC delay is never written in TW builds. This matches the
                                        // clearing step above, which also skips it in TW builds.
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            this.intUpDown_oc_delay_time.Value = item.OcDelayTime;
                                            checkBox_oc_delay_time.IsChecked = (item.Status == 1);
                                        }
                                    }
                                }
                            }
                        }
                    }

                } // End else showGlobal

                //更新最新常用價位回歸設定
                if (Common.version_type != Common.VersionType.TW)
                {
                    // These fallbacks are 1 for enabled, 50 for each ratio and 10 for tick. They
                    // are used for any key missing from the symbol's JSON.
                    string ppos2_buy = "1";
                    // The enable flags are compared with "1", and the ratio and tick strings are
                    // parsed as integers. All of this happens only after a matching entry is
                    // found.
                    string ppos2_sell = "1";
                    string ppos2_3 = "1";
                    string ratio_buy = "50";
                    string ratio_sell = "50";
                    string tick = "10";
                    //優先順序：帳號+品項->帳號+ALL->全帳號+品項->全帳號+ALL
                    lock (dict_account_setting2)
                    {
                        // Only two sources are used: the account itself when it holds this exact
                        // symbol, and otherwise the "ALL" account.
                        string pos2_acc = select_broker_acc; //優先使用此帳號
                        // For example, account A with an entry only for "TC.F.X" and a selected
                        // "TC.O.Y" switches to "ALL". The same account with "TC.F.X" selected
                        // keeps A.
                        if (dict_account_setting2.ContainsKey(select_broker_acc))
                        {
                            // The account's own entry is used only when it has the exact symbol.
                            // Otherwise the "ALL" account is used.
                            if (!dict_account_setting2[pos2_acc].Keys.ToList().Contains(select_symbol))
                            {
                                pos2_acc = "ALL";
                            }
                        }
                        else
                        {
                            pos2_acc = "ALL";
                        }

                        // Only an entry for the exact symbol is read. If the "ALL" account lacks
                        // it too, the price-shift controls are not touched and keep their previous
                        // values.
                        if (dict_account_setting2.ContainsKey(pos2_acc))
                        {
                            // The keys are copied with ToList before the loop. The loop is a
                            // linear search for select_symbol and visits every key.
                            foreach (var item in dict_account_setting2[pos2_acc].Keys.ToList())
                            {
                                if (item == select_symbol) //只取SymbolInfo
                                {
                                    // This parse is not wrapped in its own try. Bad JSON throws to
                                    // the outer catch and ends the load before the handlers are
                                    // added back.
                                    JObject o = JsonConvert.DeserializeObject(dict_account_setting2[pos2_acc][item]) as JObject;
                                    // Every key is optional. A found entry with no keys at all
                                    // still writes all six controls from the fallback strings.
                                    if (o["OrderPriceShift_Enable1_Buy"] != null)
                                    {
                                        ppos2_buy = o["OrderPriceShift_Enable1_Buy"].ToString();
                                    }
                                    if (o["OrderPriceShift_Enable1_Sell"] != null)
                                    {
                                        ppos2_sell = o["OrderPriceShift_Enable1_Sell"].ToString();
                                    }
                                    if (o["OrderPriceShift_Enable2"] != null)
                                    {
                                        ppos2_3 = o["OrderPriceShift_Enable2"].ToString();
                                    }
                                    if (o["OrderPriceShift_Ratio_Buy"] != null)
                                    {
                                        ratio_buy = o["OrderPriceShift_Ratio_Buy"].ToString();
                                    }
                                    if (o["OrderPriceShift_Ratio_Sell"] != null)
                                    {
                                        ratio_sell = o["OrderPriceShift_Ratio_Sell"].ToString();
                                    }
                                    if (o["OrderPriceShift_Tick"] != null)
                                    {
                                        tick = o["OrderPriceShift_Tick"].ToString();
                                    }

                                    // Each missing key falls back to "1", so each shift checkbox
                                    // defaults to checked.
                                    if (ppos2_buy == "1")
                                    {
                                        this.checkBox_OrderPriceShift_Enable1_Buy.IsChecked = true;
                                    }
                                    else
                                    {
                                        this.checkBox_OrderPriceShift_Enable1_Buy.IsChecked = false;
                                    }
                                    if (ppos2_sell == "1")
                                    {
                                        this.checkBox_OrderPriceShift_Enable1_Sell.IsChecked = true;
                                    }
                                    else
                                    {
                                        this.checkBox_OrderPriceShift_Enable1_Sell.IsChecked = false;
                                    }
                                    if (ppos2_3 == "1")
                                    {
                                        this.checkBox_OrderPriceShift_Enable2.IsChecked = true;
                                    }
                                    else
                                    {
                                        this.checkBox_OrderPriceShift_Enable2.IsChecked = false;
                                    }

                                    int val;
                                    // A non-numeric ratio falls back to 50, the same as the
                                    // initial string, so a missing key and a bad value look the
                                    // same.
                                    if (int.TryParse(ratio_buy, out val))
                                    {
                                        this.intUpDown_OrderPriceShift_Ratio_Buy.Value = val;
                                    }
                                    else
                                    {
                                        this.intUpDown_OrderPriceShift_Ratio_Buy.Value = 50;
                                    }

                                    if (int.TryParse(ratio_sell, out val))
                                    {
                                        this.intUpDown_OrderPriceShift_Ratio_Sell.Value = val;
                                    }
                                    else
                                    {
                                        this.intUpDown_OrderPriceShift_Ratio_Sell.Value = 50;
                                    }

                                    // Tick falls back to 10 in the same way as the ratios.
                                    if (int.TryParse(tick, out val))
                                    {
                                        this.intUpDown_OrderPriceShift_Tick.Value = val;
                                    }
                                    else
                                    {
                                        this.intUpDown_OrderPriceShift_Tick.Value = 10;
                                    }
                                }
                            }
                        }
                    }
                }

                //恢復註冊
                this.checkBox_open_limit.Click += checkBox_open_limit_Click;
                // Handlers are re-attached only after all values are set. This way the
                // programmatic changes above do not reach the change handlers.
                this.checkBox_interval.Click += checkBox_interval_Click;
                // Each += mirrors a -= above, with the same build and flag conditions, so every
                // detached handler is attached exactly once.
                this.checkBox_frequency.Click += checkBox_frequency_Click;
                this.checkBox_oc_delay_time.Click += checkBox_oc_delay_time_Click;
                this.checkBox_trades_alert.Click += checkBox_trades_alert_Click;
                this.checkBox_trades_block.Click += checkBox_trades_block_Click;
                // A non-TW build reattaches ten Click and twelve ValueChanged handlers. A TW build
                // with the max quantity flag reattaches seven of each, and without the flag six of
                // each.
                if (Common.version_type != Common.VersionType.TW)
                {
                    this.checkBox_maxQty.Click += CheckBox_maxQty_Click;
                    this.checkBox_oc_interval.Click += CheckBox_oc_interval_Click;
                    this.checkBox_place_count.Click += CheckBox_place_count_Click;
                    this.checkBox_cancel_count.Click += CheckBox_cancel_count_Click;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    this.checkBox_maxQty.Click += CheckBox_maxQty_Click;
                }
                this.intUpDown_open_limit.ValueChanged += intUpDown_open_limit_ValueChanged;
                this.intUpDown_interval.ValueChanged += intUpDown_interval_ValueChanged;
                this.intUpDown_frequency.ValueChanged += intUpDown_frequency_ValueChanged;
                this.intUpDown_oc_delay_time.ValueChanged += intUpDown_oc_delay_time_ValueChanged;
                this.intUpDown_trades_alert.ValueChanged += intUpDown_trades_alert_ValueChanged;
                this.intUpDown_trades_block.ValueChanged += intUpDown_trades_block_ValueChanged;
                if (Common.version_type != Common.VersionType.TW)
                {
                    this.intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                    this.intUpDown_oc_interval.ValueChanged += IntUpDown_oc_interval_ValueChanged;
                    this.intUpDown_place_count.ValueChanged += IntUpDown_place_count_ValueChanged;
                    this.intUpDown_place_interval.ValueChanged += IntUpDown_place_interval_ValueChanged;
                    this.intUpDown_cancel_count.ValueChanged += IntUpDown_cancel_count_ValueChanged;
                    this.intUpDown_cancel_interval.ValueChanged += IntUpDown_cancel_interval_ValueChanged;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    this.intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                }
            }
            catch (Exception ex)
            {
                // Only the message and stack trace are logged. The caller sees a normal return and
                // cannot tell that the load stopped partway.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
