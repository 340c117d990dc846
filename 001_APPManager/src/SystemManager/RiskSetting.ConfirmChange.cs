/*
 * Applies one risk-setting change for the currently selected broker account and symbol, unless the
 * global EnableRiskSetting flag is "0". First it files the symbol into the alert symbol lists,
 * then creates any missing per-account entries in the shared TradeAccount and Setting collections.
 * Next it loads the JSON already stored for that account and symbol, or starts a new one. For the
 * given value_key it reads the matching up-down control and checkbox, passes them to
 * ModifyTradeAlertItem or ModifyOrderSecurityItem, and writes both into the JSON. The JSON is then
 * saved back into dict_account_setting and AddSetUserConfigQueue is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TCoreAPILib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// 確認value_key
        /// </summary>
        /// <param name="value_key"></param>
        private void ConfirmChange(string value_key)
        {
            // Any exception inside the block is only logged, so the change is dropped without an
            // error reaching the caller. One example is reading .Value.Value while a control's
            // value is null, which throws InvalidOperationException.
            try
            {
                // The default "1" means a missing setting counts as enabled; only an explicit "0"
                // turns this method into a no-op.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                {
                    return;
                }
                // With an empty symbol, no symbol is registered, but the account work still runs,
                // and the JSON is stored under the key "".
                if (select_symbol != "")
                {
                    // The account is only added to list_tradeAlertAccount further down. So on the
                    // first change for a new account, the symbol is filed under "ALL", and later
                    // calls file it under the account itself.
                    if (TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                    {
                        // The list is created on demand so that the Contains and Add calls below
                        // always find an entry for the account.
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            List<string> list_symbol = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc] = list_symbol;
                        }

                        // The check keeps each symbol in the list once, however often settings for
                        // it are changed.
                        if (!TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Add(select_symbol);
                        }

                    }
                    else
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey("ALL"))
                        {
                            List<string> list_symbol = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList["ALL"] = list_symbol;
                        }

                        if (!TradeAccount.dict_tradeAlertSymbolList["ALL"].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList["ALL"].Add(select_symbol);
                        }
                    }
                }
                // "ALL" is filed as a grouping key in the symbol lists, so it is kept out of the
                // account list and the per-account containers.
                if (select_broker_acc != "ALL")
                {
                    // Locking the shared list serializes this check-and-add with any other code
                    // that locks the same object.
                    lock (TradeAccount.list_tradeAlertAccount)
                    {
                        if (!TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                        {
                            TradeAccount.list_tradeAlertAccount.Add(select_broker_acc);
                            // The whole list is saved as one comma-joined string, e.g. accounts A1
                            // and B2 give "A1,B2". The save happens only when a new account was
                            // added.
                            Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                        }
                    }

                    // Creates an empty alert item list so the account has an entry here even
                    // before any item is modified.
                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (!TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            List<TradeAlertItem> list_item = new List<TradeAlertItem>();
                            TradeAccount.dict_tradeAlertItem[select_broker_acc] = list_item;
                        }
                    }

                    // Same for the order security items, which the OpenLimit and OcDelayTime cases
                    // update through ModifyOrderSecurityItem.
                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (!Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            List<OrderSecurityItem> list_item = new List<OrderSecurityItem>();
                            Setting.dict_orderSecurityItem[select_broker_acc] = list_item;
                        }
                    }
                }


                JObject json = null;

                // If the account is known but the symbol is not, json stays null and a new object
                // is used below.
                if (dict_account_setting.ContainsKey(select_broker_acc))
                {
                    if (dict_account_setting[select_broker_acc].ContainsKey(select_symbol))
                    {
                        // The "as JObject" cast yields null when the stored text is not a JSON
                        // object, so that case also falls back to a new object.
                        json = JsonConvert.DeserializeObject(dict_account_setting[select_broker_acc][select_symbol]) as JObject;
                    }
                }
                else
                {
                    // The inner dictionary is created here so the final assignment by symbol
                    // cannot fail on a missing account key.
                    Dictionary<string, string> dict_item = new Dictionary<string, string>();
                    dict_account_setting[select_broker_acc] = dict_item;
                }

                if (json == null)
                {
                    json = new JObject();
                }

                // Name is refreshed from the product table on every call when the symbol is listed
                // there; otherwise any stored Name is left unchanged.
                if (Common.dict_product_name.ContainsKey(select_symbol))
                {
                    string productName = Common.dict_product_name[select_symbol];
                    json["Name"] = productName;
                }

                // A null value_key skips the switch, but the JSON (with Name) is still stored and
                // the queue call still runs.
                if (value_key != null)
                {

                    // Each setting's value key and its _Enable key share one case, and both
                    // controls are read. So toggling the checkbox also rewrites the number, and
                    // changing the number rewrites the enable flag. Keys that match no case change
                    // nothing in the JSON except Name.
                    switch (value_key)
                    {

                        case "TradeAlert_Interval_Enable":
                        case "TradeAlert_Interval":
                            // Interval is applied only when the system name starts with "JALRELOR"
                            // or the version type is JALRELOR or TW. Otherwise the change is
                            // ignored but the JSON is still stored.
                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || APPManager.Common.version_type == Common.VersionType.JALRELOR || APPManager.Common.version_type == Common.VersionType.TW)
                            {
                                // The interval is passed as the numeric argument with an empty
                                // comment string.
                                int interval = intUpDown_interval.Value.Value;
                                string WindowName = "";
                                // IsChecked is a nullable bool, so both unchecked and
                                // indeterminate give 0.
                                int enable = checkBox_interval.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_Interval";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, interval, WindowName, enable, key, select_symbol);

                                json[@"TradeAlert_Interval"] = interval.ToString();
                                json[@"TradeAlert_Interval_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_Frequency_Enable":
                        case "TradeAlert_Frequency":
                            if (MainContent.TCSystemName.StartsWith("JALRELOR") ||APPManager.Common.version_type == Common.VersionType.JALRELOR || APPManager.Common.version_type == Common.VersionType.TW)
                            {
                                // Unlike the other cases, frequency passes 0 as the value and
                                // carries the control's number in the comment instead.
                                int value = 0;
                                // For a control value of 5, Comment becomes "5/1000".
                                String Comment = @intUpDown_frequency.Value.Value.ToString() + "/1000";
                                int enable = checkBox_frequency.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_Frequency";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                // The stored JSON field holds that same text, e.g. "5/1000", not a
                                // plain number.
                                json[@"TradeAlert_Frequency"] = Comment;
                                json[@"TradeAlert_Frequency_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_TradesAlert":
                        case "TradeAlert_TradesAlert_Enable":
                            // In TW builds this setting is applied only when
                            // ShowSetting_TradeAlertTradesAlert is "1"; in every other version
                            // type it is always applied.
                            if(!(Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesAlert != "1"))
                            {
                                int value = intUpDown_trades_alert.Value.Value;
                                string Comment = "";
                                int enable = checkBox_trades_alert.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_TradesAlert";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_TradesAlert"] = value.ToString();
                                json[@"TradeAlert_TradesAlert_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_TradesBlock":
                        case "TradeAlert_TradesBlock_Enable":
                            if (!(Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesBlock != "1"))
                            {
                                int value = intUpDown_trades_block.Value.Value;
                                string Comment = "";
                                int enable = checkBox_trades_block.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_TradesBlock";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_TradesBlock"] = value.ToString();
                                json[@"TradeAlert_TradesBlock_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_OpenLimit":
                        case "TradeAlert_OpenLimit_Enable":
                            if (!(Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1"))
                            {
                                int value = intUpDown_open_limit.Value.Value;
                                string Comment = "";
                                int enable = checkBox_open_limit.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_OpenLimit";

                                // Open limit goes to ModifyOrderSecurityItem rather than
                                // ModifyTradeAlertItem, so it updates the order security
                                // collection.
                                TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_OpenLimit"] = value.ToString();
                                json[@"TradeAlert_OpenLimit_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_OcDelayTime":
                        case "TradeAlert_OcDelayTime_Enable":
                            // In TW builds this case does nothing, not even a JSON update; the
                            // same holds for OCInterval, PlaceCount and CancelCount.
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                int value = intUpDown_oc_delay_time.Value.Value;
                                string Comment = "";
                                int enable = checkBox_oc_delay_time.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_OcDelayTime";

                                TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_OcDelayTime"] = value.ToString();
                                json[@"TradeAlert_OcDelayTime_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_MaxQty":
                        case "TradeAlert_MaxQty_Enable":
                            if (!(Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1"))
                            {
                                int value = intUpDown_maxQty.Value.Value;
                                string Comment = "";
                                int enable = checkBox_maxQty.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_MaxQty";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_MaxQty"] = value.ToString();
                                json[@"TradeAlert_MaxQty_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_OCInterval":
                        case "TradeAlert_OCInterval_Enable":
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                int value = intUpDown_oc_interval.Value.Value;
                                string Comment = "";
                                int enable = checkBox_oc_interval.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_OCInterval";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_OCInterval"] = value.ToString();
                                json[@"TradeAlert_OCInterval_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_PlaceCount":
                        case "TradeAlert_PlaceCount_Enable":
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                int value = intUpDown_place_count.Value.Value;
                                // The interval control is multiplied by 1000 and passed as the
                                // comment, e.g. 3 becomes "3000".
                                string Comment = (intUpDown_place_interval.Value.Value * 1000).ToString();
                                int enable = checkBox_place_count.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_PlaceCount";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_PlaceCount"] = value.ToString();
                                // The multiplied value is also stored as its own JSON field,
                                // TradeAlert_PlaceInterval, next to the count.
                                json[@"TradeAlert_PlaceInterval"] = Comment;
                                json[@"TradeAlert_PlaceCount_Enable"] = enable.ToString();
                            }
                            break;
                        case "TradeAlert_CancelCount":
                        case "TradeAlert_CancelCount_Enable":
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                int value = intUpDown_cancel_count.Value.Value;
                                // Same scaling as for placing, e.g. 2 becomes "2000", also stored
                                // as TradeAlert_CancelInterval.
                                string Comment = (intUpDown_cancel_interval.Value.Value * 1000).ToString();
                                int enable = checkBox_cancel_count.IsChecked == true ? 1 : 0;

                                string key = "TradeAlert_CancelCount";

                                TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, value, Comment, enable, key, select_symbol);

                                json[@"TradeAlert_CancelCount"] = value.ToString();
                                json[@"TradeAlert_CancelInterval"] = Comment;
                                json[@"TradeAlert_CancelCount_Enable"] = enable.ToString();
                            }
                            break;
                    }


                }

                // The compact JSON replaces the previous string for this account and symbol. The
                // inner dictionary is guaranteed to exist because of the else branch above.
                dict_account_setting[select_broker_acc][select_symbol] = json.ToString(Newtonsoft.Json.Formatting.None);

                // This is reached only if nothing above threw, so a failed change updates neither
                // the dictionary nor the queue.
                AddSetUserConfigQueue();
            }
            catch (Exception e)
            {
                // Message and stack trace are logged at Debug level. Calls already made to
                // ModifyTradeAlertItem or ModifyOrderSecurityItem are not reverted.
                Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
