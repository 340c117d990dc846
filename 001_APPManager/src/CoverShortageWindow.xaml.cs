/*
 * A window that hides on close shows cover-shortage rows in a data grid bound to a static
 * collection shared across instances. SetData parses a JSON message and drops rows whose broker
 * and inventor are no longer among logged-in connections. It then removes the message account's
 * old rows and adds one row per object in its Data array. UpdateBrokerName reruns the
 * display-account calculation for every row when the "UpdateBrokerName" framework message arrives.
 * A per-row button sends the row's pre-short amount as a COVER_LOCK query through the quote API.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using APPManager.SystemManager;
using System.Collections.ObjectModel;

namespace APPManager
{
    /// <summary>
    /// CoverShortageWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CoverShortageWindow : Window
    {
        /// <summary>
        /// Holds the last constructed window so static callers can reach it.
        /// </summary>
        public static CoverShortageWindow self = null;
        #region General
        public CoverShortageWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            self = this;
            #region Window Icon
            //設定Window的圖示
            if (Prop.MainWindow != null)
                this.Icon = Prop.MainWindow.Icon;
            // When the main window supplies no icon, the app logo under the resources path is
            // loaded instead.
            if (this.Icon == null)
            {
                Uri iconUri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            }
            #endregion

            // Wires close and drag handlers to the template parts that already exist; missing
            // parts are skipped.
            OnApplyTemplate();

            dataGrid.ItemsSource = shortageDatas;   //設定DataGrid來源資料

            this.Loaded += CoverShortageWindow_Loaded;
            this.Closing += CoverShortageWindow_Closing;

            #region Style
            // Only the "Dark" resource setting swaps in the "BlackWindow" style.
            if (MainContent.AppExtendedResources == "Dark") this.Style = Func.GetResource("BlackWindow") as Style;
            #endregion

            // Registers for the group name that OnFrameworkMessageEx compares against.
            Func.RegisterMessage(this, "UpdateBrokerName");
        }

        /// <summary>
        /// Static and shared by every instance; SetData locks on it while removing or adding rows,
        /// and the grid reads it as its ItemsSource.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<CoverShortageData> shortageDatas = new System.Collections.ObjectModel.ObservableCollection<CoverShortageData>();
        #region UpdateBrokerName
        /// <summary>
        /// Walks every row and rebuilds ShowAccount from its BrokerID and InventorID; the
        /// ShowAccount setter raises PropertyChanged, so the grid cell changes without reloading
        /// the list.
        /// </summary>
        private void UpdateBrokerName()
        {
            try
            {
                try
                {
                    foreach (CoverShortageData tdata in shortageDatas)
                    {
                        string brokerid = tdata.BrokerID;
                        string inventorid = tdata.InventorID;

                        // Trace output only: logs each dict_account key that ends with the row's
                        // inventor id.
                        foreach (string key in SystemManager.TradeAccount.dict_account.Keys)
                        {
                            if (key.EndsWith(inventorid))
                            {
                                System.Diagnostics.Trace.WriteLine("dict_account key=" + key);
                            }
                        }

                        string brokerName = "";
                        // A broker name is used only when dict_account holds the "broker,inventor"
                        // key; otherwise the broker id is shown.
                        if (SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                        {
                            brokerName = SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                        }

                        if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid))
                        {
                            List<string> list = (List<string>)SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid];

                            // More than one entry shows the row's own inventor id; for example,
                            // broker name "ABC" and inventor "12" give "ABC 12".
                            if (list.Count > 1) //選擇帳號
                            {
                                if (brokerName == "")
                                    tdata.ShowAccount = brokerid + " " + inventorid;
                                else
                                    tdata.ShowAccount = brokerName + " " + inventorid;
                            }
                            else
                            {
                                // With zero or one entry, the first comma-separated entry supplies
                                // its leading part; for example, "9876,XYZ" gives "ABC 9876". If
                                // no entry has a comma, the old ShowAccount is left.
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
        /// Returns true once any Data object becomes a row. It returns false otherwise, including
        /// when JSON parsing throws (which is logged) or when Data is missing or not an array.
        /// </summary>
        public bool SetData(string param)
        {
            bool ret = false;
            try
            {
                #region 刪掉沒有的券商、帳號
                try
                {
                    lock (shortageDatas)
                    {
                        // A copy is enumerated because matching rows are removed from the live
                        // collection.
                        foreach (CoverShortageData cinfo in shortageDatas.ToList())
                        {
                            bool find = false;
                            // A row is kept only if some logged-in connection matches both its
                            // broker id and inventor id; exceptions in this pruning pass are
                            // discarded.
                            foreach (SystemManager.ConnectionData cdata in SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if (cdata.BrokerID == cinfo.BrokerID && cdata.InventorID == cinfo.InventorID)
                                {
                                    find = true;
                                }
                            }
                            if (!find)
                            {
                                shortageDatas.Remove(cinfo);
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
                            // Splitting on '-' only decides whether a hyphen exists; the broker is
                            // the text before the first hyphen and the inventor is the rest, so
                            // "ABC-12" gives "ABC" and "12". With no hyphen the ids stay empty and
                            // the raw ACCOUNT text is displayed.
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

                                // The display text follows the same rules as UpdateBrokerName.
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
                        lock (shortageDatas)
                        {
                            // All rows of this broker and inventor are removed first, so a message
                            // replaces the account's rows; if ACCOUNT was not parsed, this removes
                            // rows with empty ids.
                            foreach (CoverShortageData cinfo in shortageDatas.ToList())
                            {
                                if (cinfo.BrokerID == brokerid && cinfo.InventorID == inventorid)
                                {
                                    shortageDatas.Remove(cinfo);
                                }
                            }
                        }
                    }

                    // A Data value that is not an array adds nothing, and the account's previous
                    // rows are already gone.
                    if (jData["Data"] != null)
                    {
                        #region .. Data

                        JArray jArr = jData["Data"] as JArray;
                        if (jArr != null)
                        {
                            #region .. Foreach data
                            // Each element must be a JObject; any other element type makes the
                            // cast throw, which the outer catch logs, and rows added so far stay.
                            foreach (JObject jObj in jArr)
                            {
                                if (jObj != null)
                                {
                                    // Every field missing from the object becomes an empty string;
                                    // amounts stay strings here and are parsed only when a lock is
                                    // requested.
                                    string TYPE = "";
                                    if (jObj["TYPE"] != null)
                                    {
                                        TYPE = jObj["TYPE"].ToString();
                                    }
                                    string ACCOUNT = "";
                                    if (jObj["ACCOUNT"] != null)
                                    {
                                        ACCOUNT = jObj["ACCOUNT"].ToString();
                                    }
                                    string STK_ID = "";
                                    if (jObj["STK_ID"] != null)
                                    {
                                        STK_ID = jObj["STK_ID"].ToString();
                                    }
                                    string LOCK_AMOUNT = "";
                                    if (jObj["LOCK_AMOUNT"] != null)
                                    {
                                        LOCK_AMOUNT = jObj["LOCK_AMOUNT"].ToString();
                                    }
                                    string SHORT_AMOUNT = "";
                                    if (jObj["SHORT_AMOUNT"] != null)
                                    {
                                        SHORT_AMOUNT = jObj["SHORT_AMOUNT"].ToString();
                                    }
                                    string PRESHORT_AMOUNT = "";
                                    if (jObj["PRESHORT_AMOUNT"] != null)
                                    {
                                        PRESHORT_AMOUNT = jObj["PRESHORT_AMOUNT"].ToString();
                                    }
                                    string NOTICE = "";
                                    if (jObj["NOTICE"] != null)
                                    {
                                        NOTICE = jObj["NOTICE"].ToString();
                                    }
                                    // Broker, inventor and display account are the message-level
                                    // values shared by every row of this message.
                                    CoverShortageData info = new CoverShortageData(TYPE,brokerid,inventorid,showaccount,STK_ID,LOCK_AMOUNT,SHORT_AMOUNT,PRESHORT_AMOUNT, NOTICE);

                                    lock (shortageDatas)
                                    {
                                        ret = true;
                                        shortageDatas.Add(info);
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

        /// <summary>
        /// Cancels the close and hides instead, so this instance, self and its grid binding survive
        /// for later reuse.
        /// </summary>
        private void CoverShortageWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private void CoverShortageWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region OnFrameworkMessageEx
        /// <summary>
        /// Acts only on the "UpdateBrokerName" group; a null Group throws on ToString and the error
        /// is logged.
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
        #endregion

        #region OnApplyTemplate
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
        /// Hides the window like Closing does and activates the application's main window.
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
                // DragMove throws when the left button is not down; that exception is caught and
                // logged.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Sends a lock request for the row bound to the clicked button through its Tag. A sender
        /// that is not a Button throws on the Tag access, and the error is logged.
        /// </summary>
        private void btn_cover_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    CoverShortageData data = btn.Tag as CoverShortageData;
                    if (data != null)
                    {
                        int volum;
                        // A non-numeric or empty PRESHORT_AMOUNT parses to 0, so a request with
                        // volume 0 is still sent.
                        int.TryParse(data.PRESHORT_AMOUNT, out volum);

                        // The broker argument is "broker-inventor", the same hyphen form that
                        // SetData splits, for example "ABC-12".
                        string broker = data.BrokerID + "-" + data.InventorID;

                        string actiontype = "1";//1 鎖券張數
                        // For example, STK_ID "2330" and PRESHORT_AMOUNT "5" give
                        // "SYMBOL=2330&VOLUME=5&ACTIONTYPE=1".
                        string extdata = "SYMBOL=" + data.STK_ID + "&VOLUME=" + volum.ToString() + "&ACTIONTYPE=" + actiontype;
                        // Without a quote API connection nothing is sent; only a debug log line
                        // records it.
                        if (MainContent.QuoteAPI != null)
                        {
                            MainContent.QuoteAPI.GeneralQuery(0, "COVER_LOCK", extdata, 1, broker);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_cover_lock_Click] QuoteAPI.GeneralQuery COVER_LOCK " + extdata + " " + broker);
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_cover_lock_Click] QuoteAPI is null");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
