/*
 * A tool window lists contract-info rows in a data grid bound to a static collection shared by
 * every instance of the window. SetData receives a JSON message and first drops rows whose broker
 * and inventor pair no longer appears among logged-in connections. It then replaces all rows of
 * the message's account with rows built from its Data array. The display account text comes from
 * the TradeAccount lookups, and the same calculation is rerun over all rows when an
 * "UpdateBrokerName" framework message arrives. Closing only hides the window, so the instance and
 * its rows persist.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using APPManager.SystemManager;
using static TCoreAPI.Util;

namespace APPManager
{
    /// <summary>
    /// ContractInfoWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ContractInfoWindow : Window
    {
        /// <summary>
        /// Set to the most recently constructed window, giving other code a static handle to it.
        /// </summary>
        public static ContractInfoWindow self = null;
        #region General
        public ContractInfoWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            self = this;
            #region Window Icon
            //設定Window的圖示
            if (Prop.MainWindow != null)
                this.Icon = Prop.MainWindow.Icon;
            // Falls back to the app's own icon file when the main window is absent or has no icon.
            if (this.Icon == null)
            {
                Uri iconUri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            }
            #endregion

            // Hooks the close button and title bar from the template right away; GetTemplateChild
            // returns null for parts that are not present, and each part is checked before use.
            OnApplyTemplate();

            dataGrid.ItemsSource = infoDatas;   //設定DataGrid來源資料

            this.Loaded += ContractInfoWindow_Loaded;
            this.Closing += ContractInfoWindow_Closing;

            #region Style
            // With the "Dark" resource setting the window takes the "BlackWindow" style; any other
            // value keeps the default style.
            if (MainContent.AppExtendedResources == "Dark") this.Style = Func.GetResource("BlackWindow") as Style;
            #endregion

            // Subscribes to the "UpdateBrokerName" group that OnFrameworkMessageEx tests for.
            Func.RegisterMessage(this, "UpdateBrokerName");
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance alive, so self and the grid
        /// binding stay valid and the window can be shown again with its rows.
        /// </summary>
        private void ContractInfoWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Static, so every window instance and every SetData call share one list; SetData locks on
        /// this object while it removes or adds rows.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ContractInfoData> infoDatas = new System.Collections.ObjectModel.ObservableCollection<ContractInfoData>();
        private void ContractInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region OnFrameworkMessageEx
        /// <summary>
        /// Only the "UpdateBrokerName" group triggers work and other groups are ignored; a null
        /// Group throws on ToString and is logged here.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateBrokerName")
                {
                    UpdateBrokerName();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Recomputes ShowAccount for every row from its stored BrokerID and InventorID, using the
        /// same rules as SetData; setting ShowAccount raises PropertyChanged, so the grid updates
        /// in place.
        /// </summary>
        private void UpdateBrokerName()
        {
            try
            {
                try
                {
                    foreach (ContractInfoData tdata in infoDatas)
                    {
                        string brokerid = tdata.BrokerID;
                        string inventorid = tdata.InventorID;

                        // Only writes trace output for account keys that end with this row's
                        // inventor id; no value is changed.
                        foreach (string key in SystemManager.TradeAccount.dict_account.Keys)
                        {
                            if (key.EndsWith(inventorid))
                            {
                                System.Diagnostics.Trace.WriteLine("dict_account key=" + key);
                            }
                        }

                        // The broker name stays empty unless dict_account has the
                        // "broker,inventor" key, for example "ABC,12".
                        string brokerName = "";
                        if (SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                        {
                            brokerName = SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                        }

                        if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid))
                        {
                            List<string> list = (List<string>)SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid];

                            // With more than one entry, the display is the broker name (or the
                            // broker id when no name is known) plus the inventor id, for example
                            // "ABC 12".
                            if (list.Count > 1) //選擇帳號
                            {
                                if (brokerName == "")
                                    tdata.ShowAccount = brokerid + " " + inventorid;
                                else
                                    tdata.ShowAccount = brokerName + " " + inventorid;
                            }
                            else
                            {
                                // With zero or one entry, the leading part of the first
                                // comma-separated entry follows the broker; for example, entry
                                // "9876,XYZ" with no broker name gives "ABC 9876". Entries without
                                // a comma are skipped, and if none qualifies ShowAccount keeps its
                                // old value.
                                foreach (string inventor in list)
                                {
                                    string[] inventorids = inventor.Split(',');
                                    if (inventorids.Length > 1)
                                    {
                                        if (brokerName == "")
                                            tdata.ShowAccount = brokerid + " " + inventorids[0];
                                        else
                                            tdata.ShowAccount = brokerName + " " + inventorids[0];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + System.Environment.NewLine + e.StackTrace);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region SetData
        /// <summary>
        /// Returns true only when at least one row was added from the Data array, so a message
        /// carrying only ACCOUNT still clears that account's rows but returns false. Malformed JSON
        /// throws in DeserializeObject, is logged, and yields false.
        /// </summary>
        public bool SetData(string param)
        {
            bool ret = false;
            try
            {
                #region 刪掉沒有的券商、帳號
                try
                {
                    lock (infoDatas)
                    {
                        // Iterates a ToList copy because rows are removed from infoDatas inside
                        // the loop.
                        foreach (ContractInfoData cinfo in infoDatas.ToList())
                        {
                            bool find = false;
                            // A row survives only if some logged-in connection has both the same
                            // broker id and the same inventor id; errors in this pass are
                            // swallowed.
                            foreach (SystemManager.ConnectionData cdata in SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if (cdata.BrokerID == cinfo.BrokerID && cdata.InventorID == cinfo.InventorID)
                                {
                                    find = true;
                                }
                            }
                            if (!find)
                            {
                                infoDatas.Remove(cinfo);
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                #endregion

                JObject jData = JsonConvert.DeserializeObject(param) as JObject;
                if (jData != null)
                {
                    string brokerid = ""; string inventorid = "";
                    string showaccount = "";
                    if (jData["ACCOUNT"] != null)
                    {
                        showaccount = jData["ACCOUNT"].ToString();

                        try
                        {
                            // ACCOUNT is split at the first hyphen: "ABC-12-34" gives broker "ABC"
                            // and inventor "12-34" once Replace strips "ABC-". Without a hyphen
                            // both ids stay empty and showaccount keeps the raw ACCOUNT text.
                            string[] baccounts = showaccount.Split('-');
                            if (baccounts.Length > 1)
                            {
                                brokerid = baccounts[0];
                                inventorid = showaccount.Replace(brokerid + "-", "");

                                string brokerName = "";
                                if (SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                                {
                                    brokerName = SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                                }

                                // The display text is built as in UpdateBrokerName, from the same
                                // dict_account and hash_trade_account lookups.
                                if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid))
                                {
                                    List<string> list = (List<string>)SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid];

                                    if (list.Count > 1) //選擇帳號
                                    {
                                        if (brokerName == "")
                                            showaccount = brokerid + " " + inventorid;
                                        else
                                            showaccount = brokerName + " " + inventorid;
                                    }
                                    else
                                    {
                                        foreach (string inventor in list)
                                        {
                                            string[] inventorids = inventor.Split(',');
                                            if (inventorids.Length > 1)
                                            {
                                                if (brokerName == "")
                                                    showaccount = brokerid + " " + inventorids[0];
                                                else
                                                    showaccount = brokerName + " " + inventorids[0];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + System.Environment.NewLine + e.StackTrace);
                        }

                        //刪除同一帳號的即時資料
                        lock (infoDatas)
                        {
                            // Rows of this account are removed before the Data rows are added, so
                            // each message replaces that account's rows instead of appending
                            // duplicates; this step also runs when the id parse failed, using
                            // empty ids.
                            foreach (ContractInfoData cinfo in infoDatas.ToList())
                            {
                                if (cinfo.BrokerID == brokerid && cinfo.InventorID == inventorid)
                                {
                                    infoDatas.Remove(cinfo);
                                }
                            }
                        }
                    }

                    // Without ACCOUNT, brokerid and inventorid stay empty, so new rows carry empty
                    // ids and the next call's pruning pass removes them unless a logged-in
                    // connection has empty ids.
                    if (jData["Data"] != null)
                    {
                        #region .. Data

                        JArray jArr = jData["Data"] as JArray;
                        if (jArr != null)
                        {
                            #region .. Foreach data
                            // Each element is cast to JObject; a non-object element throws, the
                            // outer catch logs it, and rows already added stay in the list.
                            foreach (JObject jObj in jArr)
                            {
                                if (jObj != null)
                                {
                                    // Missing Symbol or Notice fields become empty strings.
                                    string Symbol = "";
                                    if (jObj["Symbol"] != null)
                                    {
                                        Symbol = jObj["Symbol"].ToString();
                                    }

                                    string Notice = "";
                                    if (jObj["Notice"] != null)
                                    {
                                        Notice = jObj["Notice"].ToString();
                                    }
                                    ContractInfoData info = new ContractInfoData(brokerid, inventorid, showaccount, Symbol, Notice);

                                    lock (infoDatas)
                                    {
                                        ret = true;
                                        infoDatas.Add(info);
                                    }
                                }
                            }
                            #endregion
                        }
                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
            return ret;
        }

        #endregion

        #region OnApplyTemplate
        /// <summary>
        /// Attaches the close and drag handlers to the template parts named PART_Close and
        /// PART_TITLEBAR when they exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn = GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += btn_close_Click;
            }

            Border titleBorder = GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBorder != null)
            {
                titleBorder.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        #endregion

        #region btn+Click
        /// <summary>
        /// Hides rather than closes, like the Closing handler, and hands focus back to the
        /// application's main window.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            System.Windows.Application.Current.MainWindow.Activate();
        }
        #endregion
        #region bdr_MouseLeftButtonDown
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is not pressed; the exception is logged
                // instead of propagating.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion
    }
}
