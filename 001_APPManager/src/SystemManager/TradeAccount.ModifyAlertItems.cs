/*
 * Keeps per-account, per-symbol risk settings in step between local caches and the trading APIs.
 * Trade alerts go through MainContent.TradeAccountAPI and order-security limits through
 * MainContent.TradeAdvAPI. The two Modify methods take one setting kind, named by valueType, for a
 * broker account and symbol. They scan the cached list for that account, delete conflicting or
 * duplicate entries, then either build a new item or change the surviving one, and call the Add or
 * Update method only when something differs. Add stamps Action 1, Update 2 and Delete 3, and every
 * scan ignores items already at 3. The Add methods first sweep the API's own entries with the same
 * account, symbol and UserKey, then send the item, record the symbol in dict_tradeAlertSymbolList
 * and map the item by AlertID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using TCoreAPI;
using TCTradeAPILib;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using I4Framework;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// value1 carries the numeric setting (Interval, Trades, MaxQty, OCInterval, PlaceCount or
        /// CancelCount) and value2 the string one (Frequency, or the PlaceInterval or
        /// CancelInterval text). enable becomes Status. Any exception is logged and swallowed, so
        /// the caller gets no failure signal.
        /// </summary>
        public void ModifyTradeAlertItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
        {
            // Every argument is logged on entry, before any check, so the log shows calls that end
            // up changing nothing.
            Logger.Debug(this, "[UpdateTradeAlertItem] broker_acc=" + broker_acc + " value1=" + value1 + " value2=" + value2 + " enable=" + enable + " valueType=" + valueType + " symbol=" + symbol);

            try
            {
                // The account's list is created before the lock is taken, so the foreach below
                // always has a list to walk. A new account therefore always ends in the create
                // branch.
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TradeAlertItem> item = new List<TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = item;
                }

                TradeAlertItem update = null;
                // The scan, the choice of the item to reuse, and any add to the list all happen
                // under this one lock on the dictionary.
                lock (dict_tradeAlertItem)
                {
                    foreach (TradeAlertItem item in dict_tradeAlertItem[broker_acc])
                    {
                        // Only live entries (Action not 3) for this exact symbol and setting kind
                        // are looked at. UserKey is set to valueType when an item is created, so
                        // it names the kind.
                        if (item.Action != 3 && item.Symbol == symbol && item.UserKey == valueType)
                        {
                            if (valueType == "TradeAlert_Interval")
                            {
                                // && binds tighter than ||, so this reads (Frequency set) ||
                                // Trades != 0 || Extend != "", where "" and "/" both mean no
                                // Frequency. An Interval entry that carries any other kind's value
                                // is deleted rather than reused. For example, Frequency "/",
                                // Trades 0 and Extend "" passes the test and can be kept.
                                if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Extend != "")
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }

                                // The item already matches the symbol, so the Symbol test always
                                // holds and only SymbolType decides. A later item with the same
                                // SymbolType as the chosen one is deleted. One with a different
                                // SymbolType replaces update, so the last such item wins. Every
                                // kind below repeats this step.
                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_Frequency")
                            {
                                // A Frequency entry must carry no Interval, no Trades and no
                                // Extend, or it is deleted.
                                if (item.Interval != 0 || item.Trades != 0 || item.Extend != "")
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }

                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_TradesAlert")
                            {
                                // In the TW version this kind is handled only when its show
                                // setting is "1". Otherwise matching entries are neither deleted
                                // nor chosen, which leaves update null for them.
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesAlert != "1")
                                {
                                    continue;
                                }

                                // The Trades kinds must carry no Interval, no set Frequency and no
                                // Extend. TradesAlert and TradesBlock share the Trades field and
                                // differ only by UserKey and ConditionType.
                                if (item.Interval != 0 || item.Frequency != "" && item.Frequency != "/" || item.Extend != "")
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }

                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_TradesBlock")
                            {
                                // Same gate as TradesAlert, keyed on the TradesBlock show setting.
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesBlock != "1")
                                {
                                    continue;
                                }

                                if (item.Interval != 0 || item.Frequency != "" && item.Frequency != "/" || item.Extend != "")
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }
                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_MaxQty")
                            {
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1")
                                {
                                    continue;
                                }
                                // MaxQty lives in the Extend JSON. An entry is kept only when the
                                // plain fields are empty and the raw Extend text contains "MaxQty"
                                // as a substring.
                                if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("MaxQty"))
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }
                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_OCInterval")
                            {
                                // OCInterval, PlaceCount and CancelCount are never handled in the
                                // TW version. Matching entries are skipped here, and the write
                                // branches below leave their values unset.
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    continue;
                                }
                                if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("OCInterval"))
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }

                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_PlaceCount")
                            {
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    continue;
                                }
                                // The Contains test works on raw text, so an Extend such as
                                // {"PlaceCount":5,"PlaceInterval":1000} passes.
                                if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("PlaceCount"))
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }

                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_CancelCount")
                            {
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    continue;
                                }
                                // Same shape as PlaceCount, checked on the "CancelCount"
                                // substring.
                                if (item.Frequency != "" && item.Frequency != "/" || item.Trades != 0 || item.Interval != 0 || !item.Extend.Contains("CancelCount"))
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }

                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol && update.SymbolType == item.SymbolType)
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                        }
                    }

                    // No entry survived the scan, so a fresh one is built. Its kind-specific field
                    // is set only for the kind named, and only when that kind's version gate
                    // passes.
                    if (update == null)
                    {
                        update = NewTradeAlertItem(broker_acc, symbol);
                        if (valueType == "TradeAlert_Interval")
                        {
                            update.Interval = value1;
                            // ConditionType is 1 for every kind except TradesAlert, which uses 0.
                            // Apart from UserKey, this is the only field that tells a new
                            // TradesAlert from a TradesBlock.
                            update.ConditionType = 1;
                        }
                        else if (valueType == "TradeAlert_Frequency")
                        {
                            update.Frequency = value2;
                            update.ConditionType = 1;
                        }
                        else if (valueType == "TradeAlert_TradesAlert")
                        {
                            // Same gate as in the scan. When it fails, the new entry gets no
                            // Trades value and no ConditionType here.
                            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                            {
                                update.Trades = value1;
                                update.ConditionType = 0;
                            }
                        }
                        else if (valueType == "TradeAlert_TradesBlock")
                        {
                            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                            {
                                update.Trades = value1;
                                update.ConditionType = 1;
                            }
                        }
                        else if (valueType == "TradeAlert_MaxQty")
                        {
                            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                            {
                                // Extend holds compact JSON with one key. For example, value1 = 50
                                // gives {"MaxQty":50}.
                                JObject temp = new JObject();
                                temp["MaxQty"] = value1;
                                update.Extend = temp.ToString(Formatting.None, null);
                                update.ConditionType = 1;
                            }
                        }
                        else if (valueType == "TradeAlert_OCInterval")
                        {
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                JObject temp = new JObject();
                                temp["OCInterval"] = value1;
                                update.Extend = temp.ToString(Formatting.None, null);
                                update.ConditionType = 1;
                            }
                        }
                        else if (valueType == "TradeAlert_PlaceCount")
                        {
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                JObject temp = new JObject();
                                temp["PlaceCount"] = value1;
                                // int.TryParse overwrites the initial 1 with the parsed value, or
                                // with 0 on failure. The clamp then raises anything under 1000:
                                // value2 "500", "abc" or "" all give 1000, while "2500" stays
                                // 2500. So value1 = 5 with value2 = "500" yields
                                // {"PlaceCount":5,"PlaceInterval":1000}.
                                int temp_PlaceInterval = 1;
                                int.TryParse(value2, out temp_PlaceInterval);
                                if (temp_PlaceInterval < 1000)
                                {
                                    temp_PlaceInterval = 1000;
                                }
                                temp["PlaceInterval"] = temp_PlaceInterval;
                                update.Extend = temp.ToString(Formatting.None, null);
                                update.ConditionType = 1;
                            }
                        }
                        else if (valueType == "TradeAlert_CancelCount")
                        {
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                JObject temp = new JObject();
                                temp["CancelCount"] = value1;
                                // Same parse and 1000 floor as PlaceCount, stored under
                                // CancelInterval.
                                int temp_CancelInterval = 1;
                                int.TryParse(value2, out temp_CancelInterval);
                                if (temp_CancelInterval < 1000)
                                {
                                    temp_CancelInterval = 1000;
                                }
                                temp["CancelInterval"] = temp_CancelInterval;
                                update.Extend = temp.ToString(Formatting.None, null);
                                update.ConditionType = 1;
                            }
                        }
                        // Status and UserKey are set on every new entry, including one where a
                        // version gate left the value unset. The entry is cached in the account
                        // list before AddTradeAlertItem sends it.
                        update.Status = enable;
                        update.UserKey = valueType;
                        dict_tradeAlertItem[broker_acc].Add(update);

                        AddTradeAlertItem(update);
                    }
                    else
                    {
                        // change records whether anything differs, so a call that repeats the
                        // current values sends nothing to the API.
                        bool change = false;
                        if (valueType == "TradeAlert_Interval")
                        {
                            if (update.Interval != value1)
                            {
                                update.Interval = value1;
                                change = true;
                            }
                        }
                        else if (valueType == "TradeAlert_Frequency")
                        {
                            // Frequency is compared as a string, so "5" and "05" count as
                            // different.
                            if (update.Frequency != value2)
                            {
                                update.Frequency = value2;
                                change = true;
                            }
                        }
                        else if (valueType == "TradeAlert_TradesAlert")
                        {
                            // The version gate and the value comparison are combined, so in a
                            // gated-off TW setup only a Status change can cause a send.
                            if ((Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1") && update.Trades != value1)
                            {
                                update.Trades = value1;
                                change = true;
                            }
                        }
                        else if (valueType == "TradeAlert_TradesBlock")
                        {
                            if ((Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1") && update.Trades != value1)
                            {
                                update.Trades = value1;
                                change = true;
                            }
                        }
                        else if (valueType == "TradeAlert_MaxQty")
                        {
                            // A null Extend skips this whole block, so value1 is not applied in
                            // that case. Otherwise the stored value is parsed back and compared
                            // with value1.
                            if ((Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1") && update.Extend != null)
                            {
                                try
                                {
                                    // Parse failure, a missing key or a non-integer value all
                                    // count as changed. So does a JSON value that is not an
                                    // object: the as cast yields null, the indexer throws, and the
                                    // catch sets change.
                                    JObject temp = JsonConvert.DeserializeObject(update.Extend) as JObject;
                                    if (temp["MaxQty"] != null)
                                    {
                                        string temp2 = (temp["MaxQty"]).ToString();
                                        int temp3 = 0;
                                        if (int.TryParse(temp2, out temp3))
                                        {
                                            if (temp3 != value1)
                                            {
                                                change = true;
                                            }
                                        }
                                        else
                                        {
                                            change = true;
                                        }
                                    }
                                    else
                                    {
                                        change = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    change = true;
                                }

                                // On change, Extend is rebuilt from scratch with only the MaxQty
                                // key, so any other keys it held are dropped.
                                if (change)
                                {
                                    JObject temp = new JObject();
                                    temp["MaxQty"] = value1;
                                    update.Extend = temp.ToString(Formatting.None, null);
                                }
                            }
                        }
                        else if (valueType == "TradeAlert_OCInterval")
                        {
                            // Same reparse-and-compare as MaxQty for the OCInterval key, skipped
                            // entirely in the TW version.
                            if (Common.version_type != Common.VersionType.TW && update.Extend != null)
                            {
                                try
                                {
                                    JObject temp = JsonConvert.DeserializeObject(update.Extend) as JObject;
                                    if (temp["OCInterval"] != null)
                                    {
                                        string temp2 = (temp["OCInterval"]).ToString();
                                        int temp3 = 0;
                                        if (int.TryParse(temp2, out temp3))
                                        {
                                            if (temp3 != value1)
                                            {
                                                change = true;
                                            }
                                        }
                                        else
                                        {
                                            change = true;
                                        }
                                    }
                                    else
                                    {
                                        change = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    change = true;
                                }

                                if (change)
                                {
                                    JObject temp = new JObject();
                                    temp["OCInterval"] = value1;
                                    update.Extend = temp.ToString(Formatting.None, null);
                                }
                            }
                        }
                        else if (valueType == "TradeAlert_PlaceCount")
                        {
                            // PlaceCount needs both keys to match. Either one differing, missing
                            // or unparsable sets change.
                            if (Common.version_type != Common.VersionType.TW && update.Extend != null)
                            {
                                try
                                {
                                    JObject temp = JsonConvert.DeserializeObject(update.Extend) as JObject;
                                    if (temp["PlaceCount"] != null)
                                    {
                                        string temp2 = (temp["PlaceCount"]).ToString();
                                        int temp3 = 0;
                                        if (int.TryParse(temp2, out temp3))
                                        {
                                            if (temp3 != value1)
                                            {
                                                change = true;
                                            }
                                        }
                                        else
                                        {
                                            change = true;
                                        }
                                    }
                                    else
                                    {
                                        change = true;
                                    }

                                    if (temp["PlaceInterval"] != null)
                                    {
                                        string temp2 = (temp["PlaceInterval"]).ToString();
                                        int temp3 = 0;
                                        if (int.TryParse(temp2, out temp3))
                                        {
                                            // The stored interval is compared as text against the
                                            // raw value2, not against its clamped form. For
                                            // example, stored 1000 with value2 "500" differs, so
                                            // change is set, the rebuilt Extend again holds 1000,
                                            // and the entry is still resent.
                                            if (temp3.ToString() != value2)
                                            {
                                                change = true;
                                            }
                                        }
                                        else
                                        {
                                            change = true;
                                        }
                                    }
                                    else
                                    {
                                        change = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    change = true;
                                }

                                if (change)
                                {
                                    JObject temp = new JObject();
                                    temp["PlaceCount"] = value1;
                                    // Same parse and floor as the create branch. TryParse also
                                    // overwrites this 1000 initializer, so the clamp is what keeps
                                    // the floor.
                                    int temp_PlaceInterval = 1000;
                                    int.TryParse(value2, out temp_PlaceInterval);
                                    if (temp_PlaceInterval < 1000)
                                    {
                                        temp_PlaceInterval = 1000;
                                    }
                                    temp["PlaceInterval"] = temp_PlaceInterval;
                                    update.Extend = temp.ToString(Formatting.None, null);
                                }
                            }
                        }
                        else if (valueType == "TradeAlert_CancelCount")
                        {
                            if (Common.version_type != Common.VersionType.TW && update.Extend != null)
                            {
                                try
                                {
                                    JObject temp = JsonConvert.DeserializeObject(update.Extend) as JObject;
                                    if (temp["CancelCount"] != null)
                                    {
                                        string temp2 = (temp["CancelCount"]).ToString();
                                        int temp3 = 0;
                                        if (int.TryParse(temp2, out temp3))
                                        {
                                            if (temp3 != value1)
                                            {
                                                change = true;
                                            }
                                        }
                                        else
                                        {
                                            change = true;
                                        }
                                    }
                                    else
                                    {
                                        change = true;
                                    }
                                    if (temp["CancelInterval"] != null)
                                    {
                                        string temp2 = (temp["CancelInterval"]).ToString();
                                        int temp3 = 0;
                                        if (int.TryParse(temp2, out temp3))
                                        {
                                            // CancelInterval is compared as text with value2, in
                                            // the same way as PlaceInterval.
                                            if (temp3.ToString() != value2)
                                            {
                                                change = true;
                                            }
                                        }
                                        else
                                        {
                                            change = true;
                                        }
                                    }
                                    else
                                    {
                                        change = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    change = true;
                                }

                                // The rebuilt Extend holds exactly CancelCount and the clamped
                                // CancelInterval.
                                if (change)
                                {
                                    JObject temp = new JObject();
                                    temp["CancelCount"] = value1;
                                    int temp_CancelInterval = 1000;
                                    int.TryParse(value2, out temp_CancelInterval);
                                    if (temp_CancelInterval < 1000)
                                    {
                                        temp_CancelInterval = 1000;
                                    }
                                    temp["CancelInterval"] = temp_CancelInterval;
                                    update.Extend = temp.ToString(Formatting.None, null);
                                }
                            }
                        }
                        // A Status change alone is enough to resend the entry.
                        if (update.Status != enable)
                        {
                            update.Status = enable;
                            change = true;
                        }
                        if (change)
                        {
                            // An entry that has no AlertID yet is sent as new, otherwise as an
                            // update. UpdateTradeAlertItem repeats this test.
                            if (update.AlertID == null || update.AlertID == "")
                            {
                                AddTradeAlertItem(update);
                            }
                            else
                            {
                                UpdateTradeAlertItem(update);
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Any changes already made to cached entries before the exception stay in place.
                // No rollback is done here.
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        /// <summary>
        /// Same scan-then-create-or-update flow as ModifyTradeAlertItem, for the OpenLimit and
        /// OcDelayTime kinds cached in Setting.dict_orderSecurityItem. Any exception is logged and
        /// swallowed.
        /// </summary>
        public void ModifyOrderSecurityItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
        {
            try
            {
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<OrderSecurityItem> item = new List<OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = item;
                }

                OrderSecurityItem update = null;
                lock (Setting.dict_orderSecurityItem)
                {
                    foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        // Only live entries for this symbol and kind are considered, as in the
                        // trade-alert scan.
                        if (item.Action != 3 && item.Symbol == symbol && item.UserKey == valueType)
                        {
                            if (valueType == "TradeAlert_OpenLimit")
                            {
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1")
                                {
                                    continue;
                                }

                                // OpenLimit and OcDelayTime exclude each other: an OpenLimit entry
                                // that carries an OcDelayTime is deleted. The numbered log lines
                                // tell the four delete paths apart.
                                if (item.OcDelayTime != 0)
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[ModifyOrderSecurityItem] 1 DeleteOrderSecurity AlertID=" + item.AlertID });
                                    DeleteOrderSecurity(item);
                                    continue;
                                }

                                // Only Symbol is compared here, and every matched entry already
                                // has that symbol. So each entry after the first is deleted and
                                // the first match is kept, unlike trade alerts, which also compare
                                // SymbolType.
                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol)
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[ModifyOrderSecurityItem] 2 DeleteOrderSecurity AlertID=" + item.AlertID });
                                        DeleteOrderSecurity(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                            else if (valueType == "TradeAlert_OcDelayTime")
                            {
                                // OcDelayTime is never handled in the TW version; matching entries
                                // are skipped.
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    continue;
                                }

                                // An OcDelayTime entry carrying an OpenLimit is deleted rather
                                // than reused.
                                if (item.OpenLimit != 0)
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[ModifyOrderSecurityItem] 3 DeleteOrderSecurity AlertID=" + item.AlertID });
                                    DeleteOrderSecurity(item);
                                    continue;
                                }

                                if (update != null)
                                {
                                    if (update.Symbol == item.Symbol)
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[ModifyOrderSecurityItem] 4 DeleteOrderSecurity AlertID=" + item.AlertID });
                                        DeleteOrderSecurity(item);
                                        continue;
                                    }
                                }
                                update = item;
                            }
                        }
                    }

                    if (update == null)
                    {
                        // Setting.NewOrderSecurityItem supplies the base entry. Unlike trade
                        // alerts, there is no ConditionType to set.
                        update = Setting.NewOrderSecurityItem(broker_acc, symbol);
                        if (valueType == "TradeAlert_OpenLimit")
                        {
                            // When the gate fails, the new entry keeps whatever OpenLimit the base
                            // entry had, yet it is still cached and sent with Status and UserKey.
                            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                            {
                                update.OpenLimit = value1;
                            }
                        }
                        else if (valueType == "TradeAlert_OcDelayTime")
                        {
                            if (Common.version_type != Common.VersionType.TW)
                            {
                                update.OcDelayTime = value1;
                            }
                        }
                        // The entry goes into the cached list before it is sent.
                        update.Status = enable;
                        update.UserKey = valueType;
                        Setting.dict_orderSecurityItem[broker_acc].Add(update);

                        self.AddOrderSecurity(update);
                    }
                    else
                    {
                        bool change = false;
                        if (valueType == "TradeAlert_OpenLimit")
                        {
                            // The gate and the comparison are combined, so an unchanged value or a
                            // gated-off kind leaves change false.
                            if ((Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1") && update.OpenLimit != value1)
                            {
                                update.OpenLimit = value1;
                                change = true;
                            }
                        }
                        else if (valueType == "TradeAlert_OcDelayTime")
                        {
                            if (Common.version_type != Common.VersionType.TW && update.OcDelayTime != value1)
                            {
                                update.OcDelayTime = value1;
                                change = true;
                            }
                        }
                        // As with trade alerts, a Status change alone forces a send.
                        if (update.Status != enable)
                        {
                            update.Status = enable;
                            change = true;
                        }
                        if (change)
                        {
                            // An entry with no AlertID is added, otherwise updated.
                            if (update.AlertID == null || update.AlertID == "")
                            {
                                self.AddOrderSecurity(update);
                            }
                            else
                            {
                                self.UpdateOrderSecurity(update);
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        /// <summary>
        /// The symbol is recorded in dict_tradeAlertSymbolList before the TradeAdvAPI null check,
        /// so this happens even when the API is absent; AddTradeAlertItem records it only when its
        /// API exists. Then Action is set to 1, older API entries of the same kind are cleared, the
        /// item is sent and it is mapped by AlertID.
        /// </summary>
        public void AddOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                {
                    var templist = new List<string>();
                    dict_tradeAlertSymbolList[item.Account] = templist;
                }

                // The Contains check keeps each symbol once per account.
                if (dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol) == false)
                {
                    dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                }


                item.Action = 1;
                if (MainContent.TradeAdvAPI != null)
                {
                    // The sweep must run before SetOrderSecurity. It deletes every live API entry
                    // with this account, symbol and UserKey, which afterwards could include the
                    // item just sent.
                    DeleteUnnecessaryOrderSecurity(item.Account, item.Symbol, item.UserKey);
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    // The map uses AlertID as it stands after SetOrderSecurity returns.
                    // DeleteOrderSecurity and the sweep remove entries from it.
                    dict_orderSecurityID[item.AlertID] = item;
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[AddOrderSecurity] Account=" + item.Account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " UserKey=" + item.UserKey });
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[AddOrderSecurity] TradeAdvAPI is null" });
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        /// <summary>
        /// Walks the API's entries for one account and symbol by index and deletes every one that
        /// is live and has the given UserKey. The count is read once before the loop. Failures go
        /// to Logger.Exception rather than SystemLogger.
        /// </summary>
        public void DeleteUnnecessaryOrderSecurity(string account, string symbol, string userkey)
        {
            try
            {
                if (MainContent.TradeAdvAPI != null)
                {
                    int count = MainContent.TradeAdvAPI.GetSecurityItemCount(account, symbol);


                    for (int i = 0; i < count; i++)
                    {
                        // A fresh item per index, so each entry handed to DeleteOrderSecurity
                        // keeps its own fields.
                        OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                        MainContent.TradeAdvAPI.GetOrderSecurity(account, symbol, i, item);
                        if (item.Action != 3 && item.UserKey == userkey)
                        {
                            // The mapping is removed here. DeleteOrderSecurity also removes it
                            // when present, so either path leaves no stale ID.
                            dict_orderSecurityID.Remove(item.AlertID);
                            OrderSecurityItem delete = item;
                            Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[DeleteUnnecessaryOrderSecurity] delete AlertID=" + delete.AlertID + " Account=" + delete.Account + " Symbol=" + delete.Symbol + " UserKey=" + delete.UserKey });
                            self.DeleteOrderSecurity(delete);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Logger.Exception(this, ee);
            }
        }

        /// <summary>
        /// Trade-alert counterpart of DeleteUnnecessaryOrderSecurity: it reads entries from
        /// TradeAccountAPI by index and deletes matches through DeleteTradeAlertItem. It does
        /// nothing when TradeAccountAPI is null.
        /// </summary>
        public void DeleteUnnecessaryTradeAlert(string account, string symbol, string userkey)
        {
            try
            {
                if (MainContent.TradeAccountAPI != null)
                {
                    int count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(account, symbol);


                    for (int i = 0; i < count; i++)
                    {
                        TradeAlertItem item  = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                        MainContent.TradeAccountAPI.GetTradeAlert(account, symbol, i, item);
                        // Only live entries whose UserKey equals the kind being added are removed;
                        // other kinds on the same symbol are left alone.
                        if (item.Action != 3 && item.UserKey == userkey)
                        {
                            dict_tradeAlertID.Remove(item.AlertID);
                            TradeAlertItem delete = item;
                            Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[DeleteUnnecessaryTradeAlert] delete AlertID=" + delete.AlertID + " Account=" + delete.Account + " Symbol=" + delete.Symbol + " UserKey=" + delete.UserKey });
                            DeleteTradeAlertItem(delete);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Logger.Exception(this, ee);
            }
        }

        /// <summary>
        /// An item never sent (no AlertID) is routed to AddOrderSecurity, so callers can use this
        /// method in either case. Otherwise Action is set to 2 and the item is pushed. No cache or
        /// map is touched here.
        /// </summary>
        public void UpdateOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                if (item.AlertID == null || item.AlertID == "")
                {
                    AddOrderSecurity(item);
                    return;
                }
                item.Action = 2;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[UpdateOrderSecurity] Account=" + item.Account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " UserKey=" + item.UserKey });
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[UpdateOrderSecurity] TradeAdvAPI is null" });
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        public void DeleteOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                // Action 3 is set first, so the item sent below carries the delete marker.
                item.Action = 3;

                // Every cached entry for this account that shares the AlertID is also marked 3. It
                // stays in the list, but later scans in ModifyOrderSecurityItem skip it. This
                // local marking happens even when TradeAdvAPI is null.
                if (Setting.dict_orderSecurityItem.ContainsKey(item.Account))
                {
                    foreach (OrderSecurityItem temp in Setting.dict_orderSecurityItem[item.Account])
                    {
                        if (temp.AlertID == item.AlertID)
                        {
                            temp.Action = 3;
                        }
                    }
                }

                if (dict_orderSecurityID.ContainsKey(item.AlertID))
                {
                    dict_orderSecurityID.Remove(item.AlertID);
                }

                // The item is sent with Action 3 through the same SetOrderSecurity call that Add
                // and Update use.
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[DeleteOrderSecurity] Account=" + item.Account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " UserKey=" + item.UserKey });
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[DeleteOrderSecurity] TradeAdvAPI is null" });
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        /// <summary>
        /// Action 1 is set even when TradeAccountAPI is null. With the API present, this sweeps
        /// older entries of this kind, records the symbol, sends the item and maps it in
        /// dict_tradeAlertID.
        /// </summary>
        public void AddTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                item.Action = 1;
                if (MainContent.TradeAccountAPI != null)
                {
                    // The sweep precedes SetTradeAlert for the same reason as in AddOrderSecurity:
                    // run later, it could match the item just sent.
                    DeleteUnnecessaryTradeAlert(item.Account, item.Symbol, item.UserKey);
                    if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                    {
                        var templist = new List<string>();
                        dict_tradeAlertSymbolList[item.Account] = templist;
                    }

                    if (dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol) == false)
                    {
                        dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                    }

                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    // The mapping uses AlertID as it stands after SetTradeAlert returns;
                    // DeleteUnnecessaryTradeAlert removes entries from this map.
                    dict_tradeAlertID[item.AlertID] = item;
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[AddTradeAlertItem] Account=" + item.Account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend });
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[AddTradeAlertItem] TradeAccountAPI is null" });
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        /// <summary>
        /// Same routing as UpdateOrderSecurity: with no AlertID the item goes through
        /// AddTradeAlertItem, otherwise Action is set to 2 and it is sent with SetTradeAlert.
        /// </summary>
        public void UpdateTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                if (item.AlertID == null || item.AlertID == "")
                {
                    AddTradeAlertItem(item);
                    return;
                }
                // Action is set before the null check, so the item keeps 2 even when nothing is
                // sent.
                item.Action = 2;
                if (MainContent.TradeAccountAPI != null)
                {
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[UpdateTradeAlertItem] Account=" + item.Account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend });
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new[] { "[UpdateTradeAlertItem] TradeAccountAPI is null" });
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.FAILURE, this, new[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }
    }
}
