using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting's constructor and the state its pieces share: the selected account and
    /// product, the limits queued for the trading core (setToTCoreQueue, drained by SetToTCore)
    /// and the user config the core keeps under queryName (the platform's defaults and the
    /// user's own limits).
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>User config function codes: the platform's default limits and the user's own.</summary>
        private const int configDefault = 2, configUser = 7;

        private string select_broker_acc = "ALL";
        private string select_symbol = "";
        public bool fistLoaded = true;
        private string user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";
        private string ShowSetting_TradeAlertMaxQty = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertMaxQty", "0");
        private string ShowSetting_TradeAlertOpenLimit = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertOpenLimit", "0");
        private string ShowSetting_TradeAlertTradesAlert = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesAlert", "0");
        private string ShowSetting_TradeAlertTradesBlock = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesBlock", "0");

        private readonly ConcurrentQueue<myStruct> setToTCoreQueue = new ConcurrentQueue<myStruct>();
        private Timer setToTCoreTimer;
        private Timer setUserConfigTimer;
        private bool userConfigSubscribed = false;

        public RiskSetting()
        {
            InitializeComponent();
            self = this;
            Func.RegisterMessage(this, "APPM_AddRiskProduct", false);
            Func.RegisterMessage(this, "APPM_RemoveAllAccountItem", false);
            Func.RegisterMessage(this, "APPM_RemoveAllSymbolItem", false);
            ReadDefaultINI();
            ReadINI();
        }

        /// <summary>
        /// Asks the core for the limits kept under queryName, once its login is reported
        /// (queryUserConfig_ready); the answers come back through OnUserConfigUpdate.
        /// </summary>
        public void QueryUserConfig()
        {
            try
            {
                if (!queryUserConfig_ready || MainContent.QuoteAPI == null)
                    return;
                if (!userConfigSubscribed)
                {
                    userConfigSubscribed = true;
                    MainContent.QuoteAPI.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                    MainContent.QuoteAPI.SubUserConfig(queryName, configUser);
                }
                MainContent.QuoteAPI.QueryUserConfig(queryName, configDefault);
                MainContent.QuoteAPI.QueryUserConfig(queryName, configUser);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Data arrives as "code|json". Once both the defaults and the user's limits are in, they
        /// are taken into the page (RiskSetting_ApConfig_To_Local); later changes of the user's
        /// limits are taken again.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            if (strQueryName != queryName || strData == null)
                return;
            string[] parts = strData.Split(new[] { '|' }, 2);
            string data = parts.Length > 1 ? parts[1] : "";
            if (parts[0] == configDefault.ToString())
            {
                getDefaultSetting = true;
                defaultSettingData = data;
                isFirstTimeDefaultUserConfigUpdate = false;
            }
            else if (parts[0] == configUser.ToString())
            {
                // The limits this page saved itself come back through the subscription; they are in place already.
                if (getUserSetting && data == userSettingData)
                    return;
                getUserSetting = true;
                userSettingData = data;
                isFirstTimeUserConfigUpdate = false;
            }
            if (getDefaultSetting && getUserSetting)
                Dispatcher.BeginInvoke(new Action(RiskSetting_ApConfig_To_Local));
        }

        /// <summary>
        /// Queues every account's product limits for the trading core; with setToTCore the queue
        /// is sent once both trade clients are connected (SetToTCore).
        /// </summary>
        public void CheckDefaultAndUserSetting(bool setToTCore)
        {
            foreach (string account in dict_account_setting.Keys.ToList())
            {
                foreach (KeyValuePair<string, string> product in dict_account_setting[account].ToList())
                {
                    JObject jobj = JsonConvert.DeserializeObject(product.Value) as JObject;
                    if (jobj != null)
                        setToTCoreQueue.Enqueue(new myStruct { account = account, product = product.Key, jobj_setting = jobj });
                }
            }
            if (setToTCore && setToTCoreTimer == null)
                setToTCoreTimer = new Timer(SetToTCore, null, 0, Timeout.Infinite);
        }

        /// <summary>
        /// Saves the user's limits (dict_account_setting) in the core's user config; edits made
        /// within half a second are saved once.
        /// </summary>
        private void AddSetUserConfigQueue()
        {
            if (setUserConfigTimer != null)
                setUserConfigTimer.Dispose();
            setUserConfigTimer = new Timer(state =>
            {
                try
                {
                    JObject jobj = new JObject();
                    foreach (string account in dict_account_setting.Keys.ToList())
                    {
                        JObject products = new JObject();
                        foreach (KeyValuePair<string, string> product in dict_account_setting[account].ToList())
                            products[product.Key] = JsonConvert.DeserializeObject(product.Value) as JObject;
                        jobj[account] = products;
                    }
                    userSettingData = jobj.ToString(Formatting.None);
                    if (MainContent.QuoteAPI != null)
                        MainContent.QuoteAPI.SetUserConfig(queryName, configUser, userSettingData);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }, null, 500, Timeout.Infinite);
        }

        /// <summary>Writes one account's product entry of dict_account_setting2 to RiskSetting.ini ("" is the ALL product); no account, nothing.</summary>
        private void SaveToUserSettingINI(string account, string product)
        {
            if (string.IsNullOrEmpty(account) || !dict_account_setting2.ContainsKey(account))
                return;
            string key = product == "" ? "ALL" : product;
            string value;
            if (dict_account_setting2[account].TryGetValue(product, out value))
                TCoreAPI.Util.WriteString(account, key, value, Prop.AppRootPath + "RiskSetting.ini");
        }
    }
}
