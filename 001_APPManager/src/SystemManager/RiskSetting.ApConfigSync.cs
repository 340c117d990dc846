/*
 * Moves per-account, per-product risk settings in both directions between the trading core's alert
 * and order-security items and the shared static table dict_account_setting.
 * SetTCoreSavedSettingToApConfig folds each core item into that product's JSON object string and
 * then queues the table for saving. RiskSetting_Local_To_ApConfig gates that push: it refetches
 * core items when their lists are empty and pushes only when the SyncApConfig flag reads "1" or
 * "2". RiskSetting_ApConfig_To_Local goes the other way, rebuilding the table from the stored user
 * JSON, or from the default JSON when no user text is held, and then asks the instance in self to
 * check default against user settings. All state lives in static fields, so every instance and
 * caller shares the same table.
 */
using TCoreAPI;
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Shared instance that RiskSetting_ApConfig_To_Local calls through after loading; it has
        /// to point at a live control before that method runs, or the call throws and is only
        /// logged.
        /// </summary>
        public static RiskSetting self = null;

        public static Dictionary<string, Dictionary<string, string>> dict_account_setting_default = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Maps account id to product symbol to one compact JSON object string. That string holds
        /// the product's Name plus each setting key and its matching "_Enable" key, all as string
        /// values.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting2 = new Dictionary<string, Dictionary<string, string>>();

        public static string queryName = "RiskSetting";
        public static bool queryUserConfig_ready = false;
        public static bool getDefaultSetting = false;
        public static bool getUserSetting = false;
        /// <summary>
        /// Raw JSON text of the default and user configs; RiskSetting_ApConfig_To_Local uses
        /// userSettingData and falls back to defaultSettingData only when the user text is empty.
        /// </summary>
        public static string defaultSettingData = "";
        public static string userSettingData = "";
        public static bool isFirstTimeDefaultUserConfigUpdate = true;
        public static bool isFirstTimeUserConfigUpdate = true;

        /// <summary>
        /// Pushes the core's saved alert and order-security settings into dict_account_setting,
        /// then queues the table for upload. A product's existing keys are kept and only the keys
        /// of each visited item are overwritten, so several items for one product accumulate in one
        /// object. Any exception ends the whole pass and is logged, and the queue and name-save
        /// calls are then skipped.
        /// </summary>
        public void SetTCoreSavedSettingToApConfig()
        {
            try
            {
                Func.SystemLogger(LogStatus.Info, this, "[SetTCoreSavedSettingToApConfig] start");

                // Accounts that have trade alert items or order security items are visited. The key
                // list is copied first so the dictionary is not enumerated directly.
                foreach (string account in TradeAccount.dict_tradeAlertItem.Keys.Union(Setting.dict_orderSecurityItem.Keys).ToList())
                {
                    // An account seen for the first time gets an empty product map, so the lookups
                    // below can index it directly.
                    if (!dict_account_setting.ContainsKey(account))
                    {
                        Dictionary<string, string> d_setting = new Dictionary<string, string>();
                        dict_account_setting[account] = d_setting;
                    }

                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(account))
                        foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[account])
                        {
                            JObject jobj_setting = new JObject();
                            Dictionary<string, string> setting = dict_account_setting[account];
                            string product = item.Symbol;
                            // Starting from the stored object keeps keys written by earlier items
                            // or loaded from the config; a product not seen yet starts as an empty
                            // object.
                            if (setting.ContainsKey(product))
                            {
                                JObject jobj_item = JsonConvert.DeserializeObject(setting[product]) as JObject;
                                jobj_setting[product] = jobj_item;
                            }
                            else
                            {
                                JObject jobj = new JObject();
                                jobj_setting[product] = jobj;
                            }
                            try
                            {
                                // Names come from the cache in Common.dict_product_name first, and
                                // a name found by lookup is cached for later items. Symbols
                                // containing ".*" are never looked up. A failing lookup is
                                // ignored, so the item is still written, just without Name.
                                if (Common.dict_product_name.ContainsKey(product) && Common.dict_product_name[product] != "")
                                {
                                    jobj_setting[product]["Name"] = Common.dict_product_name[product];
                                }
                                else if (!product.Contains(".*"))
                                {
                                    string name = Util.GetSymbolName(product);
                                    if (name != "")
                                    {
                                        jobj_setting[product]["Name"] = name;
                                        Common.dict_product_name[product] = name;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            string key = item.UserKey;
                            // Each listed UserKey writes its value keys plus a matching "_Enable"
                            // key from Status, all as strings; for example, a
                            // TradeAlert_TradesAlert item with Trades 3 yields
                            // "TradeAlert_TradesAlert":"3". An unlisted UserKey adds nothing
                            // beyond Name, yet the product entry is still stored.
                            switch (key)
                            {
                                case "TradeAlert_TradesAlert":
                                    jobj_setting[product]["TradeAlert_TradesAlert"] = item.Trades.ToString();
                                    jobj_setting[product]["TradeAlert_TradesAlert_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_TradesBlock":
                                    jobj_setting[product]["TradeAlert_TradesBlock"] = item.Trades.ToString();
                                    jobj_setting[product]["TradeAlert_TradesBlock_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_CancelCount":
                                    // These cases read their numbers from the JSON in item.Extend.
                                    // If Extend is not a JSON object or lacks the named property,
                                    // the indexing throws and the outer catch ends the whole pass.
                                    JObject jobj_extend_cancel = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj_setting[product]["TradeAlert_CancelCount"] = jobj_extend_cancel["CancelCount"].ToString();
                                    jobj_setting[product]["TradeAlert_CancelInterval"] = jobj_extend_cancel["CancelInterval"].ToString();
                                    jobj_setting[product]["TradeAlert_CancelCount_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_OCInterval":
                                    JObject jobj_extend_oc = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj_setting[product]["TradeAlert_OCInterval"] = jobj_extend_oc["OCInterval"].ToString();
                                    jobj_setting[product]["TradeAlert_OCInterval_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_PlaceCount":
                                    JObject jobj_extend_place = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj_setting[product]["TradeAlert_PlaceCount"] = jobj_extend_place["PlaceCount"].ToString();
                                    jobj_setting[product]["TradeAlert_PlaceInterval"] = jobj_extend_place["PlaceInterval"].ToString();
                                    jobj_setting[product]["TradeAlert_PlaceCount_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_Interval":
                                    jobj_setting[product]["TradeAlert_Interval"] = item.Interval.ToString();
                                    jobj_setting[product]["TradeAlert_Interval_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_Frequency":
                                    jobj_setting[product]["TradeAlert_Frequency"] = item.Frequency.ToString();
                                    jobj_setting[product]["TradeAlert_Frequency_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_MaxQty":
                                    JObject jobj_extend_max = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj_setting[product]["TradeAlert_MaxQty"] = jobj_extend_max["MaxQty"].ToString();
                                    jobj_setting[product]["TradeAlert_MaxQty_Enable"] = item.Status.ToString();
                                    break;
                            }
                            // Stored back as single-line JSON, the same form
                            // RiskSetting_ApConfig_To_Local writes, so each direction can parse
                            // the other's entries.
                            setting[product] = jobj_setting[product].ToString(Formatting.None);
                            dict_account_setting[account] = setting;
                        }

                    // Order-security items merge into the same per-product objects after the
                    // account's trade alert items, so a product with both kinds ends up with all
                    // of its keys in one string.
                    if (Setting.dict_orderSecurityItem.ContainsKey(account))
                        foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[account])
                        {
                            JObject jobj_setting = new JObject();
                            Dictionary<string, string> setting = dict_account_setting[account];
                            string product = item.Symbol;
                            if (setting.ContainsKey(product))
                            {
                                JObject jobj_item = JsonConvert.DeserializeObject(setting[product]) as JObject;
                                jobj_setting[product] = jobj_item;
                            }
                            else
                            {
                                JObject jobj = new JObject();
                                jobj_setting[product] = jobj;
                            }
                            try
                            {
                                if (Common.dict_product_name.ContainsKey(product) && Common.dict_product_name[product] != "")
                                {
                                    jobj_setting[product]["Name"] = Common.dict_product_name[product];
                                }
                                else if (!product.Contains(".*"))
                                {
                                    string name = Util.GetSymbolName(product);
                                    if (name != "")
                                    {
                                        jobj_setting[product]["Name"] = name;
                                        Common.dict_product_name[product] = name;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            string key = item.UserKey;
                            switch (key)
                            {
                                // Only these two UserKeys add values; any other key leaves the
                                // object as it was, apart from Name.
                                case "TradeAlert_OpenLimit":
                                    jobj_setting[product]["TradeAlert_OpenLimit"] = item.OpenLimit.ToString();
                                    jobj_setting[product]["TradeAlert_OpenLimit_Enable"] = item.Status.ToString();
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    jobj_setting[product]["TradeAlert_OcDelayTime"] = item.OcDelayTime.ToString();
                                    jobj_setting[product]["TradeAlert_OcDelayTime_Enable"] = item.Status.ToString();
                                    break;
                            }
                            setting[product] = jobj_setting[product].ToString(Formatting.None);
                            dict_account_setting[account] = setting;
                        }
                }

                // Runs once, after every account has been merged and after the name cache may have
                // gained entries above.
                AddSetUserConfigQueue();
                Common.SaveProductName("", "");
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the local table from the config text. Both tables are cleared first, so
        /// products absent from the text disappear locally. Each product's Name is copied into the
        /// name cache and its object is stored as compact JSON. Example: with empty user text and
        /// default text {"A1":{"X":{"Name":"n"}}}, the table becomes A1 → X → {"Name":"n"}, and the
        /// cache maps X to "n".
        /// </summary>
        public void RiskSetting_ApConfig_To_Local()
        {
            try
            {
                Func.SystemLogger(LogStatus.Info, this, "[RiskSetting_ApConfig_To_Local] start");

                dict_account_setting.Clear();
                dict_account_setting_default.Clear();

                string queryData = userSettingData;

                if (userSettingData != "")
                {
                    queryData = userSettingData;
                }
                else
                {
                    queryData = defaultSettingData;
                }

                // Text that is not a JSON object gives null here, and the method returns with both
                // tables left empty and without calling CheckDefaultAndUserSetting; malformed text
                // throws instead and is logged.
                JObject jobj = JsonConvert.DeserializeObject(queryData) as JObject;

                if (jobj == null) return;

                foreach (string account in jobj.Properties().Select(p => p.Name).ToList())
                {
                    Dictionary<string, string> d_dict_setting = null;

                    if (dict_account_setting.ContainsKey(account))
                    {
                        d_dict_setting = dict_account_setting[account];
                    }
                    else
                    {
                        d_dict_setting = new Dictionary<string, string>();
                        dict_account_setting[account] = d_dict_setting;
                    }

                    // Each account value must be an object of products, and each product value an
                    // object of settings. Any other shape makes obj or jobj1 null, so the next
                    // access throws, which is logged and stops the load.
                    JObject obj = jobj[account] as JObject;

                    foreach (string product in obj.Properties().Select(p => p.Name).ToList())
                    {
                        JObject jobj1 = obj[product] as JObject;

                        if (jobj1["Name"] != null)
                        {
                            string name = jobj1["Name"].ToString();
                            Common.dict_product_name[product] = name;
                        }

                        // The merge path copies each incoming key over the existing object as a
                        // string and keeps keys the incoming object lacks; otherwise the incoming
                        // object is stored unchanged.
                        if (d_dict_setting.ContainsKey(product))
                        {
                            JObject jobj_setting = JsonConvert.DeserializeObject(d_dict_setting[product]) as JObject;

                            foreach (string key in jobj1.Properties().Select(p => p.Name).ToList())
                            {
                                jobj_setting[key] = jobj1[key].ToString();
                            }
                            string setting = jobj_setting.ToString(Formatting.None);
                            d_dict_setting[product] = setting;
                        }
                        else
                        {
                            string setting = jobj1.ToString(Formatting.None);
                            d_dict_setting[product] = setting;
                        }
                    }
                }

                // Called through the shared instance only after every account is loaded, and
                // fistLoaded is set afterwards; neither step runs when loading returned early or
                // threw.
                self.CheckDefaultAndUserSetting(true);
                self.fistLoaded = true;
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for pushing core settings, acting only when the broker message or the
        /// permission message is ready. Empty item lists are first refilled from the core, then the
        /// SyncApConfig flag decides whether SetTCoreSavedSettingToApConfig runs.
        /// </summary>
        public void RiskSetting_Local_To_ApConfig()
        {
            try
            {
                Func.SystemLogger(LogStatus.Info, this, "[RiskSetting_Local_To_ApConfig] start");

                if (TradeAccount.is_COMMAND_MSG_BROKER_READY || Setting.is_COMMAND_MSG_PERMISSION_READY)
                {
                    // Each source is fetched only when its own ready flag is set and its list is
                    // empty, so lists that are already filled are not fetched again.
                    if (TradeAccount.is_COMMAND_MSG_BROKER_READY && TradeAccount.dict_tradeAlertItem.Count == 0)
                    {
                        TradeAccount.self.GetTradeAlertSettingFromTCore();
                    }

                    if (Setting.is_COMMAND_MSG_PERMISSION_READY && Setting.dict_orderSecurityItem.Count == 0)
                    {
                        Setting.GetOrderSecuritySettingFromTCore();
                    }

                    // The per-user setting is checked first; when it is missing or empty, the
                    // app-wide value is used instead, with a default of "0", which skips the push.
                    // Example: empty user value and global "2" → the push runs.
                    string sync = Util.ReadString("AppManager", "SyncApConfig", null, user_setting, "utf-8", 1024);

                    if (string.IsNullOrEmpty(sync))
                        sync = Func.GetAppGlobalPermanentData("SyncApConfig", "0");

                    if (sync == "1" || sync == "2")
                        SetTCoreSavedSettingToApConfig();
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
    }
}
