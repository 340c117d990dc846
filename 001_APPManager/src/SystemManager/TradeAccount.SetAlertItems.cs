/*
 * Builds the trade-alert and order-security rules for one broker account and one product, and
 * creates a blank alert item. SetTradeAlertItem and SetOrderSecurityItem both read a JSON
 * risk-setting string from RiskSetting.dict_account_setting_default["ALL"][product], using
 * defaults for any key that is missing. The version type and the ShowSetting_* flags decide which
 * rules are read and sent. Each rule is sent once, through self.ModifyTradeAlertItem or
 * self.ModifyOrderSecurityItem. It is skipped when the account's shared list already holds a
 * matching item for the product whose Action is not 3. Both lists are per-account dictionaries,
 * locked while they are scanned.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Data.OleDb;

using System.Diagnostics;

using I4Framework;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;

using TCTradeAccountAPILib;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    public partial class TradeAccount : UserControl
	{
        /// <summary>
        /// Returns an alert item for the account and symbol with every numeric field set to 0 and
        /// every free-text field set to empty. SymbolType and Exchange come from the second and
        /// third dot-separated parts of the symbol.
        /// </summary>
        public TradeAlertItem NewTradeAlertItem(string broker_acc, string symbol)
		{
            TradeAlertItem tradeAlertItem = null;

            try
            {
                // The item comes from the shared factory, so if a later step throws, the item is
                // still returned, only partly filled.
                tradeAlertItem = Common.Get_TCTradeAccountAPILib_TradeAlertItem();

                string type = "";
                string exchange = "";
                //symbol 可能為此格式
                //2330 || F.CME.ES_1406
                if (symbol != "")
                {
                    // Tracing "F.CME.ES_1406": the parts are "F", "CME" and "ES_1406", so type
                    // becomes "CME" and exchange becomes "ES_1406". A plain "2330" has one part,
                    // so both stay empty. A null symbol passes the empty-string test and throws
                    // here, which goes to the catch.
                    string[] temp = symbol.Split('.');
                    if (temp.Length >= 2)
                        type = temp[1];
                    if (temp.Length >= 3)
                        exchange = temp[2];
                }

                // Account, Symbol, SymbolType and Exchange come from the inputs. Every other field
                // is reset to 0 or to an empty string.
                tradeAlertItem.Account = broker_acc;
                tradeAlertItem.Action = 0;
                tradeAlertItem.ConditionType = 0;
                tradeAlertItem.Exchange = exchange;
                tradeAlertItem.Frequency = "";
                tradeAlertItem.Interval = 0;
                tradeAlertItem.Side = 0;
                tradeAlertItem.Status = 0;
                tradeAlertItem.Symbol = symbol;
                tradeAlertItem.SymbolType = type;
                tradeAlertItem.Trades = 0;
                tradeAlertItem.UserKey = "";

            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown. The caller then gets null if the factory
                // failed, or an item whose fields were never assigned if a later step failed.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return tradeAlertItem;
		}

        /// <summary>
        /// Reads the product's default trade-alert settings and sends each alert rule that the
        /// account does not yet hold for this product. Up to eight rules are sent: Interval,
        /// Frequency, TradesAlert, TradesBlock, MaxQty, OCInterval, PlaceCount and CancelCount.
        /// Rules already present are left unchanged.
        /// </summary>
        public void SetTradeAlertItem(string broker_acc, string product)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetTradeAlertItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                // These are the values used when the settings entry, or a key inside it, is
                // missing. Every count is later run through int.Parse, so each one must stay an
                // integer string.
                string interval = "0";
                string frequency = "0";
                string OwnTradesAlert = "0";
                string DealTradesBlock = "0";
                string MaxQty = "0";
                string OCInterval = "0";
                string CancelCount = "0";
                // CancelInterval and PlaceInterval are never parsed. They are passed as the string
                // argument of their rules, so the default "1000" reaches the call as text.
                string CancelInterval = "1000";
                string PlaceCount = "0";
                string PlaceInterval = "1000";

                // An enable flag turns on its rule only when it is exactly "1". Any other text,
                // including "True", gives 0.
                string Interval_Enable = "0";
                string Frequency_Enable = "0";
                string OwnTradesAlert_Enable = "0";
                string DealTradesBlock_Enable = "0";
                string MaxQty_Enable = "0";
                string OCInterval_Enable = "0";
                string CancelCount_Enable = "0";
                string PlaceCount_Enable = "0";

                // Only the "ALL" group is consulted. If the group or the product is missing, every
                // rule is still sent, using the defaults above.
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") && RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    string AccountSettingItem = RiskSetting.dict_account_setting_default["ALL"][product];

                    // Any failure while reading the JSON is swallowed. Values read before the
                    // failure are kept, and the rest keep their defaults.
                    try
                    {
                        // If the text is valid JSON but not an object, the cast gives null and the
                        // first indexer throws into the empty catch, so all defaults are kept.
                        JObject j_AccountSettingItem = JsonConvert.DeserializeObject(AccountSettingItem) as JObject;

                        // Interval and Frequency are read in every version type. JToken.ToString
                        // on a plain value gives its text without quotes, so 5 becomes "5".
                        if (j_AccountSettingItem["TradeAlert_Interval_Enable"] != null) Interval_Enable = j_AccountSettingItem["TradeAlert_Interval_Enable"].ToString();
                        if (j_AccountSettingItem["TradeAlert_Interval"] != null) interval = j_AccountSettingItem["TradeAlert_Interval"].ToString();
                        if (j_AccountSettingItem["TradeAlert_Frequency_Enable"] != null) Frequency_Enable = j_AccountSettingItem["TradeAlert_Frequency_Enable"].ToString();
                        if (j_AccountSettingItem["TradeAlert_Frequency"] != null) frequency = j_AccountSettingItem["TradeAlert_Frequency"].ToString();

                        // Outside the TW version, every alert key is read.
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (j_AccountSettingItem["TradeAlert_MaxQty_Enable"] != null) MaxQty_Enable = j_AccountSettingItem["TradeAlert_MaxQty_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_MaxQty"] != null) MaxQty = j_AccountSettingItem["TradeAlert_MaxQty"].ToString();
                            if (j_AccountSettingItem["TradeAlert_OCInterval_Enable"] != null) OCInterval_Enable = j_AccountSettingItem["TradeAlert_OCInterval_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_OCInterval"] != null) OCInterval = j_AccountSettingItem["TradeAlert_OCInterval"].ToString();
                            if (j_AccountSettingItem["TradeAlert_PlaceCount_Enable"] != null) PlaceCount_Enable = j_AccountSettingItem["TradeAlert_PlaceCount_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_PlaceCount"] != null) PlaceCount = j_AccountSettingItem["TradeAlert_PlaceCount"].ToString();
                            if (j_AccountSettingItem["TradeAlert_PlaceInterval"] != null) PlaceInterval = j_AccountSettingItem["TradeAlert_PlaceInterval"].ToString();
                            if (j_AccountSettingItem["TradeAlert_CancelCount_Enable"] != null) CancelCount_Enable = j_AccountSettingItem["TradeAlert_CancelCount_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_CancelCount"] != null) CancelCount = j_AccountSettingItem["TradeAlert_CancelCount"].ToString();
                            if (j_AccountSettingItem["TradeAlert_CancelInterval"] != null) CancelInterval = j_AccountSettingItem["TradeAlert_CancelInterval"].ToString();
                            if (j_AccountSettingItem["TradeAlert_TradesAlert_Enable"] != null) OwnTradesAlert_Enable = j_AccountSettingItem["TradeAlert_TradesAlert_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_TradesAlert"] != null) OwnTradesAlert = j_AccountSettingItem["TradeAlert_TradesAlert"].ToString();
                            if (j_AccountSettingItem["TradeAlert_TradesBlock_Enable"] != null) DealTradesBlock_Enable = j_AccountSettingItem["TradeAlert_TradesBlock_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_TradesBlock"] != null) DealTradesBlock = j_AccountSettingItem["TradeAlert_TradesBlock"].ToString();
                        }
                        else
                        {
                            // In the TW version, only MaxQty, TradesAlert and TradesBlock are
                            // read, each only when its ShowSetting flag is "1". The OC-interval,
                            // place and cancel keys keep their defaults.
                            if (ShowSetting_TradeAlertMaxQty == "1")
                            {
                                if (j_AccountSettingItem["TradeAlert_MaxQty_Enable"] != null) MaxQty_Enable = j_AccountSettingItem["TradeAlert_MaxQty_Enable"].ToString();
                                if (j_AccountSettingItem["TradeAlert_MaxQty"] != null) MaxQty = j_AccountSettingItem["TradeAlert_MaxQty"].ToString();
                            }
                            if (ShowSetting_TradeAlertTradesAlert == "1")
                            {
                                if (j_AccountSettingItem["TradeAlert_TradesAlert_Enable"] != null) OwnTradesAlert_Enable = j_AccountSettingItem["TradeAlert_TradesAlert_Enable"].ToString();
                                if (j_AccountSettingItem["TradeAlert_TradesAlert"] != null) OwnTradesAlert = j_AccountSettingItem["TradeAlert_TradesAlert"].ToString();
                            }
                            if (ShowSetting_TradeAlertTradesBlock == "1")
                            {
                                if (j_AccountSettingItem["TradeAlert_TradesBlock_Enable"] != null) DealTradesBlock_Enable = j_AccountSettingItem["TradeAlert_TradesBlock_Enable"].ToString();
                                if (j_AccountSettingItem["TradeAlert_TradesBlock"] != null) DealTradesBlock = j_AccountSettingItem["TradeAlert_TradesBlock"].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // When the app-wide EnableRiskSetting value is "0" (it defaults to "1"), every
                // rule is forced off. The values are still sent, but with a use flag of 0.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false)=="0") //風控設定停用
                {
                    Interval_Enable = "0";
                    Frequency_Enable = "0";
                    OwnTradesAlert_Enable = "0";
                    DealTradesBlock_Enable = "0";
                    MaxQty_Enable = "0";
                    OCInterval_Enable = "0";
                    CancelCount_Enable = "0";
                    PlaceCount_Enable = "0";
                }

                // Makes sure the account has a list before it is scanned, so the lookups below
                // find an entry even for a new account.
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TradeAlertItem> list;
                    list = new List<TradeAlertItem>();

                    dict_tradeAlertItem[broker_acc] = list;
                }
                // Each block below follows the same steps: parse its count, scan the account's
                // list for an item with this product and rule key, and send the rule only if none
                // is found. The order matters, because a failed int.Parse in one block throws to
                // the outer catch and the later blocks are never reached.
                lock (dict_tradeAlertItem)
                {
                        // Example: if TradeAlert_Interval was "1.5", the parse throws here, so no
                        // alert rule is sent at all for this call.
                        int _Interval = int.Parse(interval);
                        string _Frequency = "";
                        int _UseInterval = Interval_Enable == "1" ? 1 : 0;
                        string _TradeAlert_Interval = "TradeAlert_Interval";

                        bool bAdd_TradeAlert_Interval = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                // Items whose Action is 3 do not count as matches. A product whose
                                // only item for this key has Action 3 gets the rule sent again.
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_Interval))
                                {
                                    bAdd_TradeAlert_Interval = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_Interval)
                        {
                            // For the interval rule, the count argument carries the interval and
                            // the string argument is empty.
                            self.ModifyTradeAlertItem(broker_acc, _Interval, _Frequency, _UseInterval, _TradeAlert_Interval, product);
                        }

                        // The frequency rule swaps the roles of the arguments: the count is 0 and
                        // the frequency text goes in the string argument.
                        int _Interval2 = 0;
                        string _Frequency2 = frequency;
                        int _UseFrequency = Frequency_Enable == "1" ? 1 : 0;
                        string _TradeAlert_Frequency = "TradeAlert_Frequency";

                        bool bAdd_TradeAlert_Frequency = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_Frequency))
                                {
                                    bAdd_TradeAlert_Frequency = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_Frequency)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Interval2, _Frequency2, _UseFrequency, _TradeAlert_Frequency, product);
                        }

                    // The TW version sends the TradesAlert, TradesBlock and MaxQty rules only when
                    // their ShowSetting flags are "1". Other versions always send them.
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                    {
                        int _Trades_OwnTradesAlert = int.Parse(OwnTradesAlert);
                        string _OrderQty = "";
                        int _Use_OwnTradesAlert = OwnTradesAlert_Enable == "1" ? 1 : 0;
                        string _TradeAlert_TradesAlert = "TradeAlert_TradesAlert";

                        bool bAdd_TradeAlert_OwnTradesAlert = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_TradesAlert))
                                {
                                    bAdd_TradeAlert_OwnTradesAlert = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_OwnTradesAlert)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Trades_OwnTradesAlert, _OrderQty, _Use_OwnTradesAlert, _TradeAlert_TradesAlert, product);
                        }
                    }

                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                    {
                        int _Trades_DealTradesBlock = int.Parse(DealTradesBlock);
                        string _OrderQty_DealTradesBlock = "";
                        int _Use_DealTradesBlock = DealTradesBlock_Enable == "1" ? 1 : 0;
                        string _TradeAlert_TradesBlock = "TradeAlert_TradesBlock";

                        bool bAdd_TradeAlert_DealTradesBlock = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_TradesBlock))
                                {
                                    bAdd_TradeAlert_DealTradesBlock = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_DealTradesBlock)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Trades_DealTradesBlock, _OrderQty_DealTradesBlock, _Use_DealTradesBlock, _TradeAlert_TradesBlock, product);
                        }
                    }

                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                    {
                        // A MaxQty that is not an integer stops here, which also skips OCInterval,
                        // PlaceCount and CancelCount.
                        int _Trades2 = int.Parse(MaxQty);
                        string _OrderQty2 = "";
                        int _Use2 = MaxQty_Enable == "1" ? 1 : 0;
                        string _TradeAlert_MaxQty = "TradeAlert_MaxQty";

                        bool bAdd_TradeAlert_MaxQty = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_MaxQty))
                                {
                                    bAdd_TradeAlert_MaxQty = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_MaxQty)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Trades2, _OrderQty2, _Use2, _TradeAlert_MaxQty, product);
                        }
                    }
                    // The OCInterval, PlaceCount and CancelCount rules are sent only outside the
                    // TW version.
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        int _Trades3 = int.Parse(OCInterval);
                        string _OrderQty3 = "";
                        int _Use3 = OCInterval_Enable == "1" ? 1 : 0;
                        string _TradeAlert_OCInterval = "TradeAlert_OCInterval";

                        bool bAdd_TradeAlert_OCInterval = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_OCInterval))
                                {
                                    bAdd_TradeAlert_OCInterval = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_OCInterval)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Trades3, _OrderQty3, _Use3, _TradeAlert_OCInterval, product);
                        }
                    }
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        int _Trades4 = int.Parse(PlaceCount);
                        // For PlaceCount, the count is the number of orders placed and the string
                        // argument carries PlaceInterval, for example "1000" when the key is
                        // absent.
                        string _OrderQty4 = PlaceInterval;
                        int _Use4 = PlaceCount_Enable == "1" ? 1 : 0;
                        string _TradeAlert_PlaceCount = "TradeAlert_PlaceCount";

                        bool bAdd_TradeAlert_PlaceCount = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_PlaceCount))
                                {
                                    bAdd_TradeAlert_PlaceCount = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_PlaceCount)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Trades4, _OrderQty4, _Use4, _TradeAlert_PlaceCount, product);
                        }
                    }
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        int _Trades5 = int.Parse(CancelCount);
                        // CancelCount is built the same way as PlaceCount, with CancelInterval
                        // passed as the string argument.
                        string _OrderQty5 = CancelInterval;
                        int _Use5 = CancelCount_Enable == "1" ? 1 : 0;
                        string _TradeAlert_CancelCount = "TradeAlert_CancelCount";

                        bool bAdd_TradeAlert_CancelCount = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TradeAlertItem _item in dict_tradeAlertItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_CancelCount))
                                {
                                    bAdd_TradeAlert_CancelCount = false;
                                    break;
                                }
                            }
                        }
                        if (bAdd_TradeAlert_CancelCount)
                        {
                            self.ModifyTradeAlertItem(broker_acc, _Trades5, _OrderQty5, _Use5, _TradeAlert_CancelCount, product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse failures and failed Modify calls land here. Rules sent before the failure
                // stay sent.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Reads the product's default OpenLimit and OcDelayTime settings into the account's
        /// order-security list, sending each rule only when no matching item for the product
        /// exists. The EnableRiskSetting switch is not read here, so the enable flags come straight
        /// from the settings.
        /// </summary>
        public void SetOrderSecurityItem(string broker_acc, string product)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetOrderSecurityItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                string TradesItem = "0";
                string OCDelayTime = "0";
                string OpenLimitEnable = "0";
                string OcDelayTimeEnable = "0";

                // This uses the same "ALL" lookup and the same silent fallback to "0" defaults as
                // the trade-alert settings.
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") && RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    string AccountSettingItem = RiskSetting.dict_account_setting_default["ALL"][product];

                    try
                    {
                        JObject j_AccountSettingItem = JsonConvert.DeserializeObject(AccountSettingItem) as JObject;
                        // Outside the TW version, both keys are read. The TW version reads only
                        // OpenLimit, and only when ShowSetting_TradeAlertOpenLimit is "1".
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (j_AccountSettingItem["TradeAlert_OpenLimit_Enable"] != null) OpenLimitEnable = j_AccountSettingItem["TradeAlert_OpenLimit_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_OpenLimit"] != null) TradesItem = j_AccountSettingItem["TradeAlert_OpenLimit"].ToString();
                            if (j_AccountSettingItem["TradeAlert_OcDelayTime_Enable"] != null) OcDelayTimeEnable = j_AccountSettingItem["TradeAlert_OcDelayTime_Enable"].ToString();
                            if (j_AccountSettingItem["TradeAlert_OcDelayTime"] != null) OCDelayTime = j_AccountSettingItem["TradeAlert_OcDelayTime"].ToString();
                        }
                        else
                        {
                            if (ShowSetting_TradeAlertOpenLimit == "1")
                            {
                                if (j_AccountSettingItem["TradeAlert_OpenLimit_Enable"] != null) OpenLimitEnable = j_AccountSettingItem["TradeAlert_OpenLimit_Enable"].ToString();
                                if (j_AccountSettingItem["TradeAlert_OpenLimit"] != null) TradesItem = j_AccountSettingItem["TradeAlert_OpenLimit"].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Creating the list here is what makes the direct indexer reads inside the lock
                // below succeed for an account seen for the first time.
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<OrderSecurityItem> list;
                    list = new List<OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = list;
                }
                lock (Setting.dict_orderSecurityItem)
                {
                        // OpenLimit is sent with its count and an empty string argument. It is
                        // skipped in the TW version unless its ShowSetting flag is "1".
                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                        {
                            int _Trades = int.Parse(TradesItem);
                        string _OrderQty = "";
                            int _Use = OpenLimitEnable == "1" ? 1 : 0;
                            string _TradeAlert_OpenLimit = "TradeAlert_OpenLimit";

                            bool bAdd_TradeAlert_OpenLimit = true;
                            // As with the alert rules, items whose Action is 3 are ignored, so
                            // only an item with another Action and the same product and key blocks
                            // the send.
                            foreach (OrderSecurityItem _item in Setting.dict_orderSecurityItem[broker_acc])
                            {
                                if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_OpenLimit))
                                {
                                    bAdd_TradeAlert_OpenLimit = false;
                                    break;
                                }
                            }
                            if (bAdd_TradeAlert_OpenLimit)
                            {
                                self.ModifyOrderSecurityItem(broker_acc, _Trades, _OrderQty, _Use, _TradeAlert_OpenLimit, product);
                            }
                        }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        // OcDelayTime is sent only outside the TW version. A value that is not an
                        // integer throws here to the outer catch after OpenLimit has already been
                        // sent.
                        int _Trades2 = int.Parse(OCDelayTime);
                        string _OrderQty2 = "";
                        int _Use2 = OcDelayTimeEnable == "1" ? 1 : 0;
                        string _TradeAlert_OcDelayTime = "TradeAlert_OcDelayTime";

                        bool bAdd_TradeAlert_OcDelayTime = true;
                        foreach (OrderSecurityItem _item in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            if ((_item.Action != 3) && (_item.Symbol == product) && (_item.UserKey == _TradeAlert_OcDelayTime))
                            {
                                bAdd_TradeAlert_OcDelayTime = false;
                                break;
                            }
                        }
                        if (bAdd_TradeAlert_OcDelayTime)
                        {
                            self.ModifyOrderSecurityItem(broker_acc, _Trades2, _OrderQty2, _Use2, _TradeAlert_OcDelayTime, product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the caller gets no sign that a rule was
                // skipped.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
