/*
 * Loads and cleans up the alert (risk) rules held by the trade account API. It also copies each
 * broker's capability flags onto connection data and reacts to the API's command messages. The
 * command handler ties these together: a broker-ready message may start a one-time reload of rules
 * through GetTradeAlertSettingFromTCore. The same message fills the broker name, password-change,
 * certificate and license-key dictionaries that UpdateNeedCert, UpdateNeedLicenKey and
 * GetDisplayBrokerName read later. Alert-changed messages update known rules or delete unknown
 * IDs, and disconnect messages retry the connection up to three times. ClearData empties the
 * shared dictionaries and rearms the first-time flag, so the next broker-ready message reloads the
 * rules.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using Common = APPManager.Common;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataObject = System.Windows.DataObject;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using SystemColors = System.Windows.SystemColors;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
//-----------------------------------------------------------------------------------------


namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : System.Windows.Controls.UserControl
    {
        //-----------------------------------------------------------------------------------------

        public void GetTradeAlertSettingFromTCore()
        {
            // Any exception is logged and the rest of the rebuild is skipped. If it is thrown
            // after tradeAlertItemReady is cleared, that flag stays false, because it is only set
            // again after the lock is released.
            try
            {
                Func.SystemLogger(Define.LogStatus.STEP, this, "[GetTradeAlertSettingFromTCore] start");

                // The command handler takes this same lock when it clears the account list. That
                // clear therefore cannot run between the list being rebuilt here and being
                // iterated further down.
                lock (list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();
                    // "ALL" always goes in first. Rules stored under the account "ALL" are then
                    // queried and pass the membership check further down, even when no account is
                    // saved.
                    list_tradeAlertAccount.Add("ALL");

                    // The stored value is a comma-separated list of broker-account keys such as
                    // "B1-123,B2-45". An empty stored value splits into one empty entry, which the
                    // check below skips, so the list then holds only "ALL".
                    string TradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
                    Func.SystemLogger(Define.LogStatus.STEP, this, "TradeAlertAccount=" + TradeAlertAccount);

                    string[] arr_acc = TradeAlertAccount.Split(',');
                    for (int i = 0; i < arr_acc.Length; i++)
                    {
                        string tmp_acc = arr_acc[i];

                        // Empty entries come from trailing or doubled commas in the stored value.
                        // The Contains check compares the raw key here, and the remapped key is
                        // checked again before it is added, so each account appears only once.
                        if (tmp_acc != "" && !list_tradeAlertAccount.Contains(tmp_acc))
                        {
                            // The first dash-separated part is replaced by its broker group and
                            // the other parts are joined back with dashes. For example,
                            // "B1-123-4", with GetBrokerGroup("B1") returning "G1", becomes
                            // "G1-123-4".
                            string[] arr_item = tmp_acc.Split('-');

                            //舊的key需換成券商群組代碼
                            string new_broker_id = arr_item[0];
                            // With no API object the first part is kept unchanged, so the stored
                            // key is used as it is.
                            if (MainContent.TradeAccountAPI != null) {
                                new_broker_id = MainContent.TradeAccountAPI.GetBrokerGroup(arr_item[0]);
                            }
                            string tmp_new_broker_acc = new_broker_id;
                            for (int tmp_i = 1; tmp_i < arr_item.Length; tmp_i++)
                            {
                                tmp_new_broker_acc = tmp_new_broker_acc + "-" + arr_item[tmp_i];
                            }
                            if (!list_tradeAlertAccount.Contains(tmp_new_broker_acc))
                            {
                                list_tradeAlertAccount.Add(tmp_new_broker_acc);
                            }
                        }
                    }


                    // The rule dictionaries are emptied and the ready flag is cleared before the
                    // refill. The flag only turns true again after the whole account-by-symbol
                    // scan below has finished.
                    dict_tradeAlertItem.Clear();
                    dict_tradeAlertSymbolList.Clear();
                    tradeAlertItemReady = false;

                    // The symbol list is separated by semicolons. Every account in the list is
                    // queried with every symbol: for example, 3 accounts and 4 symbols make 12
                    // count queries. An empty reply splits into a single empty symbol "".
                    string tradeAlertSymbolList = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
                    Func.SystemLogger(Define.LogStatus.STEP, this, "GetTradeAlertSymbolList=" + tradeAlertSymbolList);
                    List<string> symbolList = tradeAlertSymbolList.Split(';').ToList();

                    foreach (string tmp_acc in list_tradeAlertAccount)
                    {
                        foreach (string symbol in symbolList)
                        {
                            // Each index from 0 to count-1 is fetched. A count of zero fetches
                            // nothing for that pair.
                            int count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(tmp_acc, symbol);
                            Func.SystemLogger(Define.LogStatus.STEP, this, "[GetTradeAlertSettingFromTCore] GetTradeAlertItemCount count=" + count + " broker_acc=" + tmp_acc + " symbol=" + symbol);
                            for (int i = 0; i < count; i++)
                            {
                                // Each index gets its own item from the factory call, because the
                                // item is kept by reference in the dictionaries below.
                                TCTradeAccountAPILib.TradeAlertItem tradeAlert = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                MainContent.TradeAccountAPI.GetTradeAlert(tmp_acc, symbol, i, tradeAlert);
                                Func.SystemLogger(Define.LogStatus.STEP, this, "[GetTradeAlertSettingFromTCore] GetTradeAlert Account=" + tradeAlert.Account + " Action=" + tradeAlert.Action + " AlertID=" + tradeAlert.AlertID + " ConditionType=" + tradeAlert.ConditionType + " Exchange=" + tradeAlert.Exchange + " Frequency=" + tradeAlert.Frequency + " Interval=" + tradeAlert.Interval + " Side=" + tradeAlert.Side + " Status=" + tradeAlert.Status + " Symbol=" + tradeAlert.Symbol + " SymbolType=" + tradeAlert.SymbolType + " Trades=" + tradeAlert.Trades + " UserKey=" + tradeAlert.UserKey + " Extend=" + tradeAlert.Extend);

                                // Every fetched rule is indexed by AlertID before any filtering,
                                // so rules deleted below can still be found by the message-8 path
                                // of the command handler. A later rule with the same AlertID
                                // replaces the earlier entry.
                                dict_tradeAlertID[tradeAlert.AlertID] = tradeAlert;

                                if (Common.version_type == Common.VersionType.TW) // 要過濾掉交易安全3組(權益價值/商品口數/留倉口數)
                                {
                                    // In the TW build, rules whose Symbol is one of these three
                                    // group names are deleted from the core, and continue moves on
                                    // to the next index.
                                    if (tradeAlert.Symbol == "FUTURE" || tradeAlert.Symbol == "OPTION" || tradeAlert.Symbol == "STOCK")
                                    {
                                        DeleteTradeAlertItem(tradeAlert);
                                        continue;
                                    }
                                    else
                                    {
                                        if (Common.version_type == Common.VersionType.TW)
                                        {
                                            // Each of these three user keys is deleted unless its
                                            // show setting is exactly "1". The user keys differ,
                                            // so at most one branch of this chain can match a
                                            // rule.
                                            if (ShowSetting_TradeAlertMaxQty != "1" && tradeAlert.UserKey == "TradeAlert_MaxQty")
                                            {
                                                Func.SystemLogger(Define.LogStatus.STEP, "APPManager.SystemManager.TradeAccount", "[GetTradeAlertSettingFromTCore] 1 DeleteTradeAlertItem AlertID=" + tradeAlert.AlertID + " ShowSetting_TradeAlertMaxQty != 1");

                                                DeleteTradeAlertItem(tradeAlert);
                                                continue;
                                            }
                                            else if (ShowSetting_TradeAlertTradesAlert != "1" && tradeAlert.UserKey == "TradeAlert_TradesAlert")
                                            {
                                                Func.SystemLogger(Define.LogStatus.STEP, "APPManager.SystemManager.TradeAccount", "[GetTradeAlertSettingFromTCore] 2 DeleteTradeAlertItem AlertID=" + tradeAlert.AlertID + " ShowSetting_TradeAlertTradesAlert != 1");

                                                DeleteTradeAlertItem(tradeAlert);
                                                continue;
                                            }
                                            else if (ShowSetting_TradeAlertTradesBlock != "1" && tradeAlert.UserKey == "TradeAlert_TradesBlock")
                                            {
                                                Func.SystemLogger(Define.LogStatus.STEP, "APPManager.SystemManager.TradeAccount", "[GetTradeAlertSettingFromTCore] 3 DeleteTradeAlertItem AlertID=" + tradeAlert.AlertID + " ShowSetting_TradeAlertTradesBlock != 1");

                                                DeleteTradeAlertItem(tradeAlert);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                // For JALRELOR systems and for the JALRELOR and TW builds, the
                                // OCInterval and PlaceCount rules are always removed from the core
                                // rather than shown.
                                if (MainContent.TCSystemName.StartsWith("JALRELOR")
                                    || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                                {
                                    if (tradeAlert.UserKey == "TradeAlert_OCInterval" || tradeAlert.UserKey == "TradeAlert_PlaceCount")
                                    {
                                        DeleteTradeAlertItem(tradeAlert);
                                        continue;
                                    }
                                }

                                // Rules reach three exclusive branches. A rule with an empty user
                                // key is deleted. A rule whose account is neither "ALL" nor in the
                                // rebuilt list is deleted. Otherwise the rule is kept only when
                                // Action is not 3, and rules with Action 3 are neither deleted nor
                                // kept.
                                if (tradeAlert.UserKey == null || tradeAlert.UserKey == "")
                                {
                                    DeleteTradeAlertItem(tradeAlert);
                                }
                                else if (tradeAlert.Account != "ALL" && !list_tradeAlertAccount.Contains(tradeAlert.Account))
                                {
                                    DeleteTradeAlertItem(tradeAlert);
                                }
                                else if (tradeAlert.Action != 3)
                                {
                                    // The account's list is fetched or created and written back,
                                    // so the account key exists before the duplicate scan reads
                                    // it.
                                    List<TCTradeAccountAPILib.TradeAlertItem> tmp_list = null;

                                    if (dict_tradeAlertItem.ContainsKey(tradeAlert.Account))
                                    {
                                        tmp_list = dict_tradeAlertItem[tradeAlert.Account];
                                    }
                                    else
                                    {
                                        tmp_list = new List<TCTradeAccountAPILib.TradeAlertItem>();
                                    }
                                    dict_tradeAlertItem[tradeAlert.Account] = tmp_list;

                                    // Duplicates are matched on Account, Symbol and UserKey
                                    // together, and the first rule in fetch order wins. For
                                    // example, two "ALL"/"FUTURE" rules with the same user key,
                                    // fetched as A1 then A2, keep A1 and delete A2 from the core.
                                    // A2 still remains in dict_tradeAlertID.
                                    bool duplicated = false;
                                    foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[tradeAlert.Account])
                                    {
                                        if (tmp_item.Account == tradeAlert.Account && tmp_item.Symbol == tradeAlert.Symbol && tmp_item.UserKey == tradeAlert.UserKey)
                                        {
                                            Func.SystemLogger(Define.LogStatus.STEP, this, "[GetTradeAlertSettingFromTCore] setting duplicated --> delete AlertID=" + tradeAlert.AlertID + " Account=" + tradeAlert.Account + " Symbol=" + tradeAlert.Symbol + " UserKey=" + tradeAlert.UserKey);
                                            DeleteTradeAlertItem(tradeAlert);
                                            duplicated = true;
                                            break;
                                        }
                                    }

                                    if (!duplicated)
                                    {
                                        tmp_list.Add(tradeAlert);
                                        Func.SystemLogger(Define.LogStatus.STEP, this, "[GetTradeAlertSettingFromTCore] add to list AlertID=" + tradeAlert.AlertID);

                                        // Kept rules with a non-empty Symbol add that symbol once
                                        // to the symbol list for their account. This builds a
                                        // per-account set of symbols that have rules.
                                        if (tradeAlert.Symbol != null && tradeAlert.Symbol != "")
                                        {
                                            if (list_tradeAlertAccount.Contains(tradeAlert.Account))
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey(tradeAlert.Account))
                                                {
                                                    List<string> new_symbolList = new List<string>();
                                                    dict_tradeAlertSymbolList[tradeAlert.Account] = new_symbolList;
                                                }
                                                if (!dict_tradeAlertSymbolList[tradeAlert.Account].Contains(tradeAlert.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList[tradeAlert.Account].Add(tradeAlert.Symbol);
                                                }
                                            }
                                            else
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey("ALL"))
                                                {
                                                    List<string> new_symbolList = new List<string>();
                                                    dict_tradeAlertSymbolList["ALL"] = new_symbolList;
                                                }
                                                if (!dict_tradeAlertSymbolList["ALL"].Contains(tradeAlert.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList["ALL"].Add(tradeAlert.Symbol);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                // The flag is set outside the lock and only when no exception occurred during the
                // rebuild.
                tradeAlertItemReady = true;

                // For the name-prefix and build checks here, a single SetTradeAlertItem with an
                // empty symbol is pushed. Other systems push the three group symbols, depending on
                // SyncApConfig.
                if (MainContent.TCSystemName.StartsWith("JALRELOR")
                    || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                {
                    SetTradeAlertItem("ALL", ""); //前端只靠 symbol == "" 判斷 put ALL
                }
                else
                {
                    //有讀到使用者設定就以使用者設定為主
                    string syncApConfig = TCoreAPI.Util.ReadString("AppManager", "SyncApConfig", null, user_setting);
                    // A value in the user setting file takes priority, and the global stored
                    // value, defaulting to "0", is used only when it is missing or empty.
                    if (string.IsNullOrEmpty(syncApConfig))
                    {
                        syncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    }
                    Func.SystemLogger(Define.LogStatus.STEP, this, "SyncApConfig=" + syncApConfig);

                    // With "1" or "2", the three groups are pushed only while the user or default
                    // risk setting is not yet loaded or is empty. Any other value, including the
                    // default "0", always pushes them.
                    if (syncApConfig == "1" || syncApConfig == "2")
                    {
                        //設定都讀完才不需再寫入
                        if (!RiskSetting.getUserSetting || !RiskSetting.getDefaultSetting || RiskSetting.userSettingData == "" || RiskSetting.defaultSettingData == "")
                        {
                            SetTradeAlertItem("ALL", "FUTURE");
                            SetTradeAlertItem("ALL", "OPTION");
                            SetTradeAlertItem("ALL", "STOCK");
                        }
                    }
                    else
                    {
                        SetTradeAlertItem("ALL", "FUTURE");
                        SetTradeAlertItem("ALL", "OPTION");
                        SetTradeAlertItem("ALL", "STOCK");
                    }
                }

                // A pending order-security fetch is started only after the alert rules have been
                // rebuilt and pushed.
                if (Setting.waiting_get_orderSecurity)
                {
                    Setting.GetOrderSecurity();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// NeedCert codes from the broker dictionary: "1" maps to PIN, "3" maps to key path plus
        /// password, and every other value maps to None. A broker missing from the dictionary also
        /// gets None, which happens when its flag was not recorded because the API was not ready.
        /// The lookup uses SelectBrokerID, not BrokerID.
        /// </summary>
        public void UpdateNeedCert(ConnectionData connData)
        {
            try
            {
                if (dict_broker_NeedCert.ContainsKey(connData.SelectBrokerID))
                {
                    if (dict_broker_NeedCert[connData.SelectBrokerID] == "1")  // 1. : 需要輸入PIN碼
                    {
                        connData.NeedCert = NeedCertType.NeedPIN;
                    }
                    else if (dict_broker_NeedCert[connData.SelectBrokerID] == "3")  // 3. : 需要選擇金鑰路徑與輸入密碼
                    {
                        connData.NeedCert = NeedCertType.NeedPathPwd;
                    }
                    else  // 2. : 不需要
                    {
                        connData.NeedCert = NeedCertType.None;
                    }
                }
                else
                {
                    connData.NeedCert = NeedCertType.None;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Code mapping: "1" means App ID only, "2" means license key only, "3" means both, and any
        /// other value or a missing broker means neither. For example, a broker stored with "2"
        /// sets NeedAppID false and NeedLicenseKey true.
        /// </summary>
        public void UpdateNeedLicenKey(ConnectionData connData)
        {
            try
            {
                if (dict_broker_NeedLicenseKey.ContainsKey(connData.SelectBrokerID))
                {
                    if (dict_broker_NeedLicenseKey[connData.SelectBrokerID] == "1")  // 1. : 需要App ID
                    {
                        connData.NeedAppID = true;
                        connData.NeedLicenseKey = false;
                    }
                    else if (dict_broker_NeedLicenseKey[connData.SelectBrokerID] == "2")  // 2. : 需要授權碼(LicenseKey)
                    {
                        connData.NeedAppID = false;
                        connData.NeedLicenseKey = true;
                    }
                    else if (dict_broker_NeedLicenseKey[connData.SelectBrokerID] == "3")  // 3. : 需要App ID與授權碼(LicenseKey)
                    {
                        connData.NeedAppID = true;
                        connData.NeedLicenseKey = true;
                    }
                    else  // 0. : 不需要
                    {
                        connData.NeedAppID = false;
                        connData.NeedLicenseKey = false;
                    }
                }
                else
                {
                    connData.NeedAppID = false;
                    connData.NeedLicenseKey = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        public void UpdateBrokerName(ConnectionData connData)
        {
            try
            {
                // GetDisplayBrokerName catches its own errors and falls back to the raw BrokerID.
                // This catch therefore mainly covers the assignment itself.
                connData.BrokerName = GetDisplayBrokerName(connData);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Two modes are chosen by the global ShowBrokerGroupName flag, which defaults to "0". Mode
        /// "0" maps each comma-separated id in BrokerID to its name, keeps unknown ids as they are,
        /// and joins the results with commas. Other values return a single name and may return an
        /// empty string when nothing matches.
        /// </summary>
        private string GetDisplayBrokerName(ConnectionData connData)
        {
            string BrokerName = "";

            try
            {
                if (Func.GetAppGlobalPermanentData("ShowBrokerGroupName", "0") == "0")
                {
                    // For example, BrokerID "A,B" with only A known as "Alpha" yields "Alpha,B".
                    string[] BrokerIDArray = connData.BrokerID.Split(',');
                    for (int i = 0; i < BrokerIDArray.Length; i++)
                    {
                        if (dict_broker_name.ContainsKey(BrokerIDArray[i]))
                        {
                            if (BrokerName.Length > 0)
                            {
                                BrokerName += ",";
                            }
                            BrokerName += dict_broker_name[BrokerIDArray[i]];
                        }
                        else
                        {
                            if (BrokerName.Length > 0)
                            {
                                BrokerName += ",";
                            }
                            BrokerName += BrokerIDArray[i];
                        }
                    }
                }
                else
                {
                    // The selected broker's name is tried first. If that gives nothing, a multi-id
                    // BrokerID uses the group of its first id, and a single id is looked up
                    // directly.
                    if (!string.IsNullOrEmpty(connData.SelectBrokerID) && dict_broker_name.ContainsKey(connData.SelectBrokerID))
                    {
                        BrokerName = dict_broker_name[connData.SelectBrokerID];
                    }

                    if (BrokerName == "")
                    {
                        if (connData.BrokerID.Contains(","))
                        {
                            string[] BrokerIDArray = connData.BrokerID.Split(',');
                            string tmp_brokerID = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerIDArray[0]);
                            if (!string.IsNullOrEmpty(tmp_brokerID) && dict_broker_name.ContainsKey(tmp_brokerID))
                            {
                                BrokerName = dict_broker_name[tmp_brokerID];
                            }
                        }
                        else if (dict_broker_name.ContainsKey(connData.BrokerID))
                        {
                            BrokerName = dict_broker_name[connData.BrokerID];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // On any failure the raw BrokerID is returned, so callers still get a non-empty
                // label when BrokerID has one.
                BrokerName = connData.BrokerID;
            }

            return BrokerName;
        }
        //--------------------------------------------------------------------------------------
        /// <summary>
        /// MsgType =1  斷線中
        /// MsgType =2  ConnectChanged (MsgCode =1 ttmcConnected, MsgCode =0 ttmcConnecting)
        /// MsgType =3  BrokerReady (MsgCode = 券商數量)
        /// MsgType =8  OnOrderSecurityChanged (Msg = AlertID)
        /// </summary>
        public void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            try
            {
                // Connection messages with code -1 are dropped before logging.
                if (MsgType == 2 && MsgCode == -1)
                    return;

                Func.SystemLogger(Define.LogStatus.STEP, this, string.Format("[TradeAccountAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, Msg={2}", MsgType, MsgCode, Msg));

                if (MsgType == 2) //ConnectChanged
                {
                    // A connected message resets the retry counter, so the three-attempt limit in
                    // the MsgType 1 branch starts over after each successful connection.
                    if (MsgCode == 1) //ttmcConnected
                    {
                        MainContent.tradeAccountAPI_connected = true;

                        MainContent.tradeAccountAPI_connect_count = 0; //連線成功重設重連次數
                    }
                    else if (MsgCode == 0) //ttmcConnecting
                    {
                        MainContent.tradeAccountAPI_connected = false;
                    }
                }
                else if (MsgType == 3) //BrokerReady
                {
                    is_COMMAND_MSG_BROKER_READY = true;
                    // The rule reload runs once per ClearData cycle and only in the window whose
                    // postfix is "4". The flag is cleared first, so repeated broker-ready messages
                    // skip the reload.
                    if (MainContent.MainWindowPostfix == "4" && is_first_time_GetTradeAlertItemCount) // APManager.exe 有讀過 .ini 才需要再設定一次
                    {
                        is_first_time_GetTradeAlertItemCount = false;

                        // With risk settings disabled, the saved account list is emptied and one
                        // SetTradeAlert is sent with a fresh item whose Action is set to -1. The
                        // log line names this as deleting all risk setting items. The local rule
                        // dictionaries are cleared only when the API object exists.
                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                        {
                            lock (list_tradeAlertAccount)
                            {
                                list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");

                            if (MainContent.TradeAccountAPI != null)
                            {
                                TCTradeAccountAPILib.TradeAlertItem tradeAlert = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                tradeAlert.Action = -1; //先設定刪除
                                MainContent.TradeAccountAPI.SetTradeAlert(tradeAlert);
                                Func.SystemLogger(Define.LogStatus.STEP, this, "[TradeAccountAPI_OnCommandMsg] delete RiskSetting all item SetTradeAlert Action=" + tradeAlert.Action);

                                dict_tradeAlertItem.Clear();
                                dict_tradeAlertSymbolList.Clear();
                            }
                        }
                        else if (!MainContent.TCSystemName.StartsWith("JALRELOR")
                            && Common.version_type != Common.VersionType.JALRELOR && Common.version_type != Common.VersionType.TW)
                        {
                            //有讀到使用者設定就以使用者設定為主
                            string syncApConfig = TCoreAPI.Util.ReadString("AppManager", "SyncApConfig", null, user_setting);
                            if (string.IsNullOrEmpty(syncApConfig))
                            {
                                syncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                            }
                            Func.SystemLogger(Define.LogStatus.STEP, null, "[TradeAccountAPI_OnCommandMsg] SyncApConfig=" + syncApConfig);

                            // With "1" or "2", rules are read from the core only when the user
                            // setting has loaded and is empty. The reload runs before
                            // SetTCoreSavedSettingToApConfig, so that call follows a fresh
                            // rebuild.
                            if (syncApConfig == "1" || syncApConfig == "2")
                            {
                                //使用者設定為空時才讀 TCore 的設定
                                if (RiskSetting.getUserSetting && string.IsNullOrEmpty(RiskSetting.userSettingData))
                                {
                                    Func.SystemLogger(Define.LogStatus.STEP, this, "[TradeAccountAPI_OnCommandMsg] userSettingData is empty --> 取 tcore 交易安全設定 GetTradeAlertSettingFromTCore");
                                    GetTradeAlertSettingFromTCore();
                                    RiskSetting.self.SetTCoreSavedSettingToApConfig();
                                }
                            }
                            else
                            {
                                GetTradeAlertSettingFromTCore();
                            }
                        }
                        else
                        {
                            // For the name-prefix and build checks, the rules are always reloaded.
                            GetTradeAlertSettingFromTCore();
                        }
                    }

                    // MsgCode is the broker count, so indices 0 to MsgCode-1 are fetched, and a
                    // GetBroker result above 0 counts as success. Each dictionary is filled only
                    // the first time a broker ID is seen, so later broker-ready messages never
                    // overwrite stored values.
                    for (int i = 0; i < MsgCode; i++)
                    {
                        TCTradeAccountAPILib.BrokerItem tmp_BrokerItem = Common.Get_TCTradeAccountAPILib_BrokerItem();
                        if (MainContent.TradeAccountAPI.GetBroker(i, tmp_BrokerItem) > 0)
                        {
                            // 交易下單商的下拉選單
                            if (!dict_broker_name.ContainsKey(tmp_BrokerItem.BrokerID))
                            {
                                // The empty catch keeps a failed log line, such as a GetItemData
                                // error, from stopping the name from being recorded just below.
                                try
                                {
                                    if (Common.TCTradeAccountAPI_is_ready)
                                    {
                                        Func.SystemLogger(Define.LogStatus.STEP, this, string.Format("[TradeAccountAPI_OnCommandMsg] BrokerID={0} BrokerName={1} CanChangePassword={2} NeedCert={3}", tmp_BrokerItem.BrokerID, tmp_BrokerItem.BrokerName, tmp_BrokerItem.CanChangePassword, tmp_BrokerItem.GetItemData("NeedCert")));
                                    }
                                    else
                                    {
                                        Func.SystemLogger(Define.LogStatus.STEP, this, string.Format("[TradeAccountAPI_OnCommandMsg] BrokerID={0} BrokerName={1} CanChangePassword={2}", tmp_BrokerItem.BrokerID, tmp_BrokerItem.BrokerName, tmp_BrokerItem.CanChangePassword));
                                    }
                                }
                                catch (Exception) { }
                                dict_broker_name[tmp_BrokerItem.BrokerID] = tmp_BrokerItem.BrokerName;
                            }

                            if (!dict_broker_canChangePwd.ContainsKey(tmp_BrokerItem.BrokerID))
                            {
                                dict_broker_canChangePwd[tmp_BrokerItem.BrokerID] = tmp_BrokerItem.CanChangePassword;
                            }


                            if (!dict_broker_NeedCert.ContainsKey(tmp_BrokerItem.BrokerID))
                            {
                                try
                                {
                                    // The flag is recorded only while the API reports ready.
                                    // Otherwise the entry stays absent, a later broker-ready
                                    // message can fill it, and UpdateNeedCert treats it as None
                                    // until then.
                                    if (Common.TCTradeAccountAPI_is_ready)
                                    {
                                        string NeedCert = tmp_BrokerItem.GetItemData("NeedCert");
                                        dict_broker_NeedCert[tmp_BrokerItem.BrokerID] = NeedCert;
                                        TCoreAPI.Logger.Debug(this, "[TradeAccountAPI_OnCommandMsg] BrokerID=" + tmp_BrokerItem.BrokerID + " NeedCert=" + NeedCert);
                                    }
                                }
                                catch (Exception) { }
                            }


                            if (!dict_broker_NeedLicenseKey.ContainsKey(tmp_BrokerItem.BrokerID))
                            {
                                try
                                {
                                    // As with NeedCert, the entry is added only when the API is
                                    // ready. A missing entry makes UpdateNeedLicenKey clear both
                                    // flags.
                                    if (Common.TCTradeAccountAPI_is_ready)
                                    {
                                        string NeedLicenseKey = tmp_BrokerItem.GetItemData("NeedLicenseKey");
                                        dict_broker_NeedLicenseKey[tmp_BrokerItem.BrokerID] = NeedLicenseKey;
                                        TCoreAPI.Logger.Debug(this, "[TradeAccountAPI_OnCommandMsg] BrokerID=" + tmp_BrokerItem.BrokerID + " NeedLicenseKey=" + NeedLicenseKey);
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    // Both update messages are sent after the broker loop, so whatever handles
                    // them reads the filled flag dictionaries.
                    Func.SendMessage(this, Define.MessageType.USER_MESSAGE1, null, "UpdateNeedCert");
                    Func.SendMessage(this, Define.MessageType.USER_MESSAGE1, null, "UpdateNeedLicenseKey");

                    SaveBrokerName();

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                    {

                    }));
                }
                else if (MsgType == 8) // OnOrderSecurityChanged
                {
                    // Msg carries the AlertID. For codes -1 and -2, a known alert rule is set to
                    // Status 1 and updated first. Otherwise a known order-security item is updated
                    // the same way. An ID found in both dictionaries updates only the alert rule.
                    string alertID = Msg;
                    if (MsgCode == -1 || MsgCode == -2)
                    {
                        if (dict_tradeAlertID.ContainsKey(alertID))
                        {
                            dict_tradeAlertID[alertID].Status = 1;
                            UpdateTradeAlertItem(dict_tradeAlertID[alertID]);
                        }
                        else if (dict_orderSecurityID.ContainsKey(alertID))
                        {
                            dict_orderSecurityID[alertID].Status = 1;
                            UpdateOrderSecurity(dict_orderSecurityID[alertID]);
                        }
                        else
                        {
                            // An ID unknown to both dictionaries is deleted as both an alert rule
                            // and an order-security item, using items that carry only the AlertID.
                            TCTradeAccountAPILib.TradeAlertItem tradeAlert = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                            tradeAlert.AlertID = alertID;

                            Func.SystemLogger(Define.LogStatus.STEP, this, "[TradeAccountAPI_OnCommandMsg] 都找不到相對應的 AlertID DeleteTradeAlertItem AlertID=" + tradeAlert.AlertID);

                            DeleteTradeAlertItem(tradeAlert);

                            TCTradeAdvAPILib.OrderSecurityItem orderSecurity = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                            orderSecurity.AlertID = alertID;

                            Func.SystemLogger(Define.LogStatus.STEP, this, "[TradeAccountAPI_OnCommandMsg] 都找不到相對應的 AlertID DeleteOrderSecurity AlertID=" + orderSecurity.AlertID);

                            DeleteOrderSecurity(orderSecurity);
                        }
                    }

                    // The notice is shown for every MsgType 8 message, whatever the code. It is
                    // queued to the control's dispatcher, so Show runs on the UI thread at
                    // background priority.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(new TradeAlertNotice { alertID = alertID, page = this }.Show));
                }
                else if (MsgType == 1) //在斷線中
                {
                    // Retries happen only while disconnected. Counts 0, 1 and 2 each increment and
                    // reconnect, giving three attempts. At 3 the error banner is shown instead,
                    // until a connected message resets the count.
                    if (!MainContent.tradeAccountAPI_connected)
                    {
                        if (MainContent.tradeAccountAPI_connect_count < 3)
                        {
                            MainContent.tradeAccountAPI_connect_count++;
                            TradeAccountAPIConnect();
                        }
                        else
                        {
                            // The banner changes touch WPF elements, so they are queued to the
                            // control's dispatcher.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                bdrCommandMsg.Visibility = Visibility.Visible;
                                tbCommandMsg.Foreground = System.Windows.Media.Brushes.Red;
                                tbCommandMsg.Text = "登入帳號無法連線，請重新選擇非連線中帳號";
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        public void ClearData()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STEP, this, "[ClearData]");
                // Rearming this flag makes the next broker-ready message in the postfix "4" window
                // reload the alert rules again.
                is_first_time_GetTradeAlertItemCount = true;

                dict_broker_name.Clear();
                dict_last_acc_broker.Clear();
                dict_account.Clear();
                dict_conn.Clear();
                hash_trade_account.Clear();
                hash_trade_account2.Clear();
                hash_trade_group_default.Clear();
                hash_trade_group.Clear();
                dict_broker_canChangePwd.Clear();
                dict_orderExchange.Clear();
                dict_binding_account_status.Clear();
                dict_tradeAlertItem.Clear();
                dict_tradeAlertID.Clear();
                dict_orderSecurityID.Clear();
                list_tradeAlertAccount.Clear();
                dict_tradeAlertSymbolList.Clear();
                dict_showName.Clear();
                // The ready flag is cleared along with the rule dictionaries, so it only turns
                // true after the next full rebuild.
                tradeAlertItemReady = false;
                dict_broker_group.Clear();
                dict_broker_adapter.Clear();

                dict_subBrokerAcc_status.Clear();
                dict_brokerAcc_subAcc.Clear();
                dict_account_inventorID.Clear();
                dict_mainBrokerAcc_status.Clear();
                dict_brokerGroupAcc_status.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void DoGeneralQueryAfterTradeAccountLogined(string BrokerID, string Account)
        {
            try
            {
                // The query key joins broker and account with a dash, so "B1" and "123" give
                // "B1-123". This matches the broker-account format used in the saved alert account
                // list.
                string qs_id = BrokerID + "-" + Account;
                int iGroup = 0;

                // The five queries run in sequence with group 0. If one throws, the later ones are
                // skipped and only the error is logged.
                MainContent.QuoteAPI.GeneralQuery(iGroup, "QueryExecEtfOptExercise", "", 1, qs_id);
                Func.SystemLogger(Define.LogStatus.STEP, this, "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + qs_id);
                MainContent.QuoteAPI.GeneralQuery(iGroup, "QueryHoldPrompt", "", 1, qs_id);
                Func.SystemLogger(Define.LogStatus.STEP, this, "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryHoldPrompt " + qs_id);
                MainContent.QuoteAPI.GeneralQuery(iGroup, "QueryCoverShortage", "", 1, qs_id);
                Func.SystemLogger(Define.LogStatus.STEP, this, "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryCoverShortage " + qs_id);
                MainContent.QuoteAPI.GeneralQuery(iGroup, "QueryRiskToday", "", 1, qs_id);
                Func.SystemLogger(Define.LogStatus.STEP, this, "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryRiskToday " + qs_id);
                MainContent.QuoteAPI.GeneralQuery(iGroup, "QueryDerivativesMsg", "", 1, qs_id);
                Func.SystemLogger(Define.LogStatus.STEP, this, "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryDerivativesMsg " + qs_id);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
