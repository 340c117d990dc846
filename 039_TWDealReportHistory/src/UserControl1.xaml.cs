/*
 * Shows the current account's filled trades for a chosen date range in a WPF DataGrid. The
 * constructor reads font and column settings and registers for the host's account messages. It
 * also starts a background thread that waits for the shared trade API and hooks its events.
 * Button_Click checks the dates and sends a QueryHistoryFilled request tagged with nThreadID.
 * TradeAPI_OnGeneralQueryReturn accepts only replies with that ID, takes a file path from the
 * reply, then starts or resumes a Widget_ProcessData. ProcessData turns each valid file line into
 * a HistoryDealData row, deletes the file and binds the rows to the grid on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using System.IO;
using TCTradeWrapperAPILib;
using TWOrderReportHistory;
using System.Windows.Threading;
using I4Framework;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace TWDealReportHistory
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl, IDisposable
    {
        #region 變數宣告
        /// <summary>
        /// Shared by every instance of the control. Each constructor takes the current value and
        /// then increments it, so successive instances get 50000, 50001, 50002 and so on.
        /// </summary>
        public static int nGlobalThreadID = 50000;   //宣告一個全域靜態變數
        /// <summary>
        /// Sent as the request index with GeneralQuery. TradeAPI_OnGeneralQueryReturn compares it
        /// with lIndex, so each instance handles only the replies to its own requests.
        /// </summary>
        public int nThreadID;       //報價伺服器連線代號

        /// <summary>
        /// 交易伺服器物件
        /// </summary>
        public CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Starts at 14. It is replaced only when EnableFontSize is "1" and a size property
        /// resolves to a number, and the constructor applies it to the controls only when it is not
        /// 0.
        /// </summary>
        private int fontSize = 14;      //字體大小
        /// <summary>
        /// Display index of the column whose header or cell was last right-clicked. The default of
        /// -1 makes the lock menu item set FrozenColumnCount to 0.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Path of the result file, taken from the query reply. ProcessData reads this file and
        /// then deletes it, and an empty string makes ProcessData show the no-data border instead.
        /// </summary>
        private string m_strLogPath;
        /// <summary>
        /// Button_Click sets this to false and ProcessData sets it to true. If a new query starts
        /// while ProcessData is still copying rows, the copy loop stops and the old rows are not
        /// bound to the grid.
        /// </summary>
        private bool m_bIsProcessData;
        /// <summary>
        /// Account part of the "broker-account" tag from the framework's account messages. It is
        /// used in the query parameters and in the GeneralQuery call.
        /// </summary>
        public string strAccount = "";
        /// <summary>
        /// Broker part of the same tag. Button_Click uses it both in ACCOUNT_MASK and in
        /// CHECKBROKERID.
        /// </summary>
        public string strBrokerID = "";
        /// <summary>
        /// Lets UserControl_Loaded build the menu and restore columns only once, even when the
        /// control is loaded again after re-entering the visual tree.
        /// </summary>
        private bool bIsLoaded;
        /// <summary>
        /// Started when a query is sent and stopped when a matching reply arrives. If no reply
        /// comes within 10 seconds, its Tick swaps the loading border for the timeout border.
        /// </summary>
        private DispatcherTimer tm_borderTimeout;
        /// <summary>
        /// One entry per file line that split into more than 14 comma-separated fields. It is
        /// rebuilt on each ProcessData run.
        /// </summary>
        private List<List<string>> listAllData = new List<List<string>>();
        /// <summary>
        /// The collection bound to myDataGrid. ProcessData replaces it with a new instance on each
        /// run, and DataGrid_LoadingRow locks on it.
        /// </summary>
        public ObservableCollection<HistoryDealData> historyDealDataSet = new ObservableCollection<HistoryDealData>();
        /// <summary>
        /// Rows built by ProcessData before they are copied into historyDealDataSet.
        /// </summary>
        private List<HistoryDealData> listAllHistoryDealDataSet = new List<HistoryDealData>();

        /// <summary>
        /// Largest allowed number of days between start and end date. It is taken from the digits
        /// in the text of resource k0401, so text reading "not over 90 days" gives 90. When the
        /// resource is empty there is no limit.
        /// </summary>
        private int iExcessDateNumber;
        /// <summary>
        /// Divisor for raw strike prices in the TCore layout. A raw strike of 170000000000000
        /// becomes 170000000000000 / 10000000000 = 17000.
        /// </summary>
        public long iPriceFactor = 10000000000L;
        /// <summary>
        /// Cache from counter key to the product name returned by SymbolLookup, with the
        /// contract-specific parts stripped. It lives across queries and is cleared on unload.
        /// </summary>
        public Dictionary<string, string> dict_SymbolName = new Dictionary<string, string>();
        /// <summary>
        /// Counter keys whose SymbolLookup returned nothing, mapped to their exchange key. This
        /// stops the lookup from being repeated for each row, and the row keeps its built default
        /// name.
        /// </summary>
        public Dictionary<string, string> dict_SymbolID = new Dictionary<string, string>();
        /// <summary>
        /// Set from the global TCSystemName value when present. RestoreColumnSetting hides the
        /// DealTime and OpenClose columns when it starts with "HN".
        /// </summary>
        public string m_strTcSystemName = "";
        // For the week symbol hashmap
        public static Dictionary<string, string> mapWeekSymbool = new Dictionary<string, string>();
        /// <summary>
        /// Created by the first matching query reply and resumed by later ones. Dispose releases
        /// it.
        /// </summary>
        private Widget_ProcessData widget_ProcessData;

        #endregion
        /// <summary>
        /// Each instance gets its own request ID. The account tag and the shared trade API arrive
        /// later, through a framework message and a background thread.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
            tm_borderTimeout = new DispatcherTimer();
            tm_borderTimeout.Tick += new EventHandler(borderTimeoutClose);
            // A reply must arrive within 10000 ms or borderTimeoutClose shows the timeout border.
            tm_borderTimeout.Interval = TimeSpan.FromMilliseconds(10000);
            string strGlobalTcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
            if (!string.IsNullOrEmpty(strGlobalTcSystemName))
            {
                m_strTcSystemName = strGlobalTcSystemName;
            }
            nThreadID = nGlobalThreadID++;      //爲每一個Thread建立一個全域唯一的代號
            Func.SystemLogger(Define.LogStatus.NORMAL, this, "nThreadID=" + nThreadID);

            // Both account groups are registered before the request is sent. OnFrameworkMessageEx
            // handles both group names in the same way to fill strBrokerID and strAccount.
            Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
            Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);
            Func.SendMessage(this, Define.MessageType.MT_TO_MODULE, null, "DockTrader_RequestSelectedAccount");
            // The end date is set twice and keeps the second value. The default range is today to
            // tomorrow, which is 1 day and passes the range check in Button_Click.
            this.startDate.Text = DateTime.Today.ToString();
            this.endDate.Text = DateTime.Today.ToString();
            this.endDate.Text = DateTime.Today.AddDays(1).ToString();

            // An ini value of "1", "2" or "3" picks the Small, Medium or Large product property.
            // Any other value leaves strChangeFontSize empty and keeps 14.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "0", false).ToString() == "1")
            {
                string strFontSize = "";
                //讀取ini字型大小設定
                strFontSize = ((Func.GetAppGlobalPermanentData("FontSize", "1", false)).ToString());
                // 讀取產品介面Resource檔大小設定
                string strChangeFontSize = "";
                if (strFontSize == "1") strChangeFontSize = ((Func.GetAppCommonProperty("DockTrader.FontSize.Small", "1"))).ToString();
                else if (strFontSize == "2") strChangeFontSize = ((Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "1"))).ToString();
                else if (strFontSize == "3") strChangeFontSize = ((Func.GetAppCommonProperty("DockTrader.FontSize.Large", "1"))).ToString();
                if (strChangeFontSize != "") fontSize = int.Parse(strChangeFontSize);
            }
            // A font size of 0 leaves the XAML font sizes unchanged.
            if (fontSize != 0)
            {
                this.startDate_title.FontSize = fontSize;
                this.startDate.FontSize = fontSize;
                this.endDate_title.FontSize = fontSize;
                this.endDate.FontSize = fontSize;
                this.query_button.FontSize = fontSize;
                this.myDataGrid.FontSize = fontSize;
                this.FontSize = fontSize;
            }

            // The map is static, so only the first instance in a process fills it. Each weekly
            // contract symbol maps to a base symbol, which ProcessData uses to build the counter
            // key for name lookup.
            if (mapWeekSymbool.Count < 1)
            {
                // For week symbool to weekly no weekday symbol
                if (Environment.Is64BitProcess)
                {
                    // In a 64-bit process these eight weekly symbols map to "MXF". In a 32-bit
                    // process the else branch maps the same keys to "FIMTX".
                    mapWeekSymbool["FIMT1"] = "MXF";
                    mapWeekSymbool["FIMT2"] = "MXF";
                    mapWeekSymbool["FIMT4"] = "MXF";
                    mapWeekSymbool["FIMT5"] = "MXF";
                    mapWeekSymbool["MX1"] = "MXF";
                    mapWeekSymbool["MX2"] = "MXF";
                    mapWeekSymbool["MX4"] = "MXF";
                    mapWeekSymbool["MX5"] = "MXF";
                }
                else
                {
                    mapWeekSymbool["FIMT1"] = "FIMTX";
                    mapWeekSymbool["FIMT2"] = "FIMTX";
                    mapWeekSymbool["FIMT4"] = "FIMTX";
                    mapWeekSymbool["FIMT5"] = "FIMTX";
                    mapWeekSymbool["MX1"] = "FIMTX";
                    mapWeekSymbool["MX2"] = "FIMTX";
                    mapWeekSymbool["MX4"] = "FIMTX";
                    mapWeekSymbool["MX5"] = "FIMTX";
                }
                // The TX and OTX weekly symbols map to "TXO" whatever the process bitness.
                mapWeekSymbool["TX1"] = "TXO";
                mapWeekSymbool["TX2"] = "TXO";
                mapWeekSymbool["TX3"] = "TXO";
                mapWeekSymbool["TX4"] = "TXO";
                mapWeekSymbool["OTX1"] = "TXO";
                mapWeekSymbool["OTX2"] = "TXO";
                mapWeekSymbool["OTX4"] = "TXO";
                mapWeekSymbool["OTX5"] = "TXO";
            }
            // Records which column was right-clicked, so the lock menu item knows how many columns
            // to freeze.
            myDataGrid.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            // Restores the frozen column count saved by subitem_Click. It defaults to 0 when no
            // value has been saved.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("TWDealReportHistory_ReportFrozenColumn", "0").ToString());

            string strExcessDateNumber = Func.GetResource("TWDealReportHistory.k0401", "").ToString();
            if (strExcessDateNumber != "")
            {
                // Keeps only the digit characters of the resource text. For example, "up to 90
                // days" gives "90", which gives 90.
                iExcessDateNumber = Convert.ToInt32(new string(strExcessDateNumber.Where(x => char.IsDigit(x)).ToArray()));
            }
            else
            {
                // With no resource text the range check in Button_Click can never fail on length.
                iExcessDateNumber = Int32.MaxValue;
            }

            // TradeAPI has not been assigned inside the constructor, so this branch runs for every
            // new instance.
            if (TradeAPI == null)
            {
                // Polls once a second until the host shares the trade API object, then hooks the
                // query-result and command-message events. Both handlers can therefore run off the
                // UI thread, which is why they reach the UI through Dispatcher.BeginInvoke.
                new Thread(delegate()
                {
                    // 等待交易物件建立後，隨即註冊物件事件
                    while (!Func.HasShare("DockTrader.TradeAPI"))
                    {
                        Thread.Sleep(1000);
                    }
                    object obj = Func.Share("DockTrader.TradeAPI");
                    TradeAPI = obj as CTCTradeAPIEx;
                    TradeAPI.OnGeneralQueryReturn += new _ICTCTradeAPIExEvents_OnGeneralQueryReturnEventHandler(TradeAPI_OnGeneralQueryReturn);
                    TradeAPI.OnCommandMsg += new _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(TradeAPI_OnCommandMsg);
                }).Start();
            }
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header
        /// and records its DisplayIndex. Display order is used because FrozenColumnCount counts
        /// from the left as shown. For example, a right-click on the third visible column gives 2,
        /// and the lock then freezes 3 columns.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject d = (DependencyObject)e.OriginalSource;
                while (d != null && !(d is DataGridCell) && !(d is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    d = System.Windows.Media.VisualTreeHelper.GetParent(d);
                }
                // A right-click outside any cell or header leaves frozenColumnIndex as it was.
                if (d == null) return;
                if (d is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    System.Windows.Controls.Primitives.DataGridColumnHeader columnheader = d as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    frozenColumnIndex = columnheader.DisplayIndex;
                }
                else if (d is System.Windows.Controls.DataGridCell)
                {
                    DataGridCell cell = d as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// The context menu and column restore run only on the first Loaded event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!bIsLoaded)
                {
                    bIsLoaded = true;
                    myDataGrid.ContextMenu = CreateContentMenu();
                    // The reorder handler is detached while RestoreColumnSetting assigns
                    // DisplayIndex values. Otherwise each assignment would call SaveColumnSetting
                    // and overwrite the saved order before the restore had finished.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    RestoreColumnSetting();
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Cleanup runs only when the control has no parent, that is when it has been removed from
        /// its host rather than just hidden. It is deferred to ContextIdle priority.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Filled/Deal query all cleared when system management screen changed
            if (this.Parent == null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        // The collections and name caches are cleared only once the trade API has
                        // been obtained. The global symbol-name cache is cleared on a separate
                        // thread.
                        if (TradeAPI != null)
                        {
                            new System.Threading.Thread(delegate()
                            {
                                TCoreAPI.Util.ClearAllCacheSymbolName();    // Clear cached symbolname memory
                            }).Start();
                            historyDealDataSet.Clear();
                            listAllData.Clear();
                            dict_SymbolName.Clear();
                            dict_SymbolID.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.StackTrace);
                    }
                }));
            }
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }

        #region event
        /// <summary>
        /// Only command messages of type 2 are handled, and only codes 0 and 1 are logged. Every
        /// other message is ignored.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 0:		// 已斷線
                            Func.SystemLogger(Define.LogStatus.NORMAL, this, "[TradeAPI] Disconnected");
                            break;
                        case 1:		// 已連線
                            Func.SystemLogger(Define.LogStatus.NORMAL, this, "[TradeAPI] Connected");
                            break;
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Handles the result of a GeneralQuery. It reacts only when lIndex equals this instance's
        /// nThreadID and the query name is QueryHistoryFilled. Because it can run off the UI
        /// thread, every UI change goes through Dispatcher.BeginInvoke.
        /// </summary>
        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            if (nThreadID == lIndex)
            {
                if (strQueryName == "QueryHistoryFilled")
                {
                    Func.SystemLogger(Define.LogStatus.NORMAL, this, "nThreadID = " + nThreadID + " ,lIndex= " + lIndex);

                    try
                    {
                        String strPackage = null;
                        if (varQueryResult != null)
                        {
                            strPackage = varQueryResult.ToString();
                            // Error replies start with "ERROR", in any case. After upper-casing
                            // and removing "ERROR:", a code starting with -201 or -202 shows the
                            // matching failure text. Other error codes leave the banner as it was.
                            if (strPackage.ToUpper().StartsWith("ERROR"))
                            {
                                string strMsg = strPackage.ToString().ToUpper().Replace("ERROR:", "");
                                if (strMsg.StartsWith("-201"))
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        tbQueryFailed.Text = Func.GetResource("TWDealReportHistory.QueryFailed", "國內查詢失敗!").ToString();
                                        tbQueryFailed.Visibility = System.Windows.Visibility.Visible;
                                    }));
                                }
                                else if (strMsg.StartsWith("-202"))
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        tbQueryFailed.Text = Func.GetResource("TWDealReportHistory.QueryOBFailed", "國外查詢失敗!").ToString();
                                        tbQueryFailed.Visibility = System.Windows.Visibility.Visible;
                                    }));
                                }
                            }
                            else
                            {
                                // Any reply that is not an error hides the failure banner left by
                                // an earlier query.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    tbQueryFailed.Text = "";
                                    tbQueryFailed.Visibility = System.Windows.Visibility.Collapsed;
                                }));
                            }
                        }

                        Func.SystemLogger(Define.LogStatus.NORMAL, this, "[TradeAPI_OnGeneralQueryReturn] strQueryName = " + strQueryName);
                        // A string reply carries the result file path. When it contains a comma,
                        // the second field is the path, so "A,B" gives "B". Otherwise the whole
                        // string is used.
                        if (varQueryResult != null && varQueryResult.GetType().FullName == "System.String" && nThreadID == lIndex)
                        {
                            string[] strAry;
                            string strPackageTemp = varQueryResult.ToString();

                            strAry = strPackageTemp.Split(new char[] { ',' });
                            if (strAry.Length > 1)
                            {
                                m_strLogPath = strAry[1];
                            }
                            else
                            {
                                m_strLogPath = strPackageTemp;
                            }

                            // Stopping the timer here keeps the timeout border from appearing
                            // after a reply has arrived.
                            if (tm_borderTimeout != null && tm_borderTimeout.IsEnabled)
                            {
                                tm_borderTimeout.Stop();
                            }

                            // One widget serves every query of this control. It is created and
                            // started on the first reply and resumed on later ones.
                            if (widget_ProcessData == null)
                            {
                                widget_ProcessData = new Widget_ProcessData(this);
                                widget_ProcessData.Start();
                            }
                            else
                            {
                                widget_ProcessData.Resume();
                            }
                        }
                    }
                    catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                }
            }
        }
        #endregion
        #region IFx func
        /// <summary>
        /// The account tag has the form "broker-account" and is split at the first dash. "B1-A2-3"
        /// gives broker "B1" and account "A2-3". A tag with no dash gives IndexOf -1 + 1 = 0, so
        /// both broker and account become the whole tag.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string group = Group.ToString();
                if (group == "DockTrader_SelectedAccount" || group == "DockTrader_ChangeAccount")
                {
                    string strTag = MsgData as string;
                    string[] splitStrings = strTag.Split('-');
                    strBrokerID = splitStrings[0];
                    int iIndex = strTag.IndexOf("-") + 1;
                    strAccount = strTag.Substring(iIndex);
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        #endregion
        #region 右鍵選單
        /// <summary>
        /// Builds three menu items whose Tag strings "1", "3" and "2" choose the action in
        /// subitem_Click, with a separator before the column-settings item. If an icon fails to
        /// load, the exception is logged and the partly built menu is still returned.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem colLockItem = new MenuItem();
                colLockItem.Header = Func.GetResource("TWDealReportHistory_ColumnSettingWindow.k0100", "鎖定欄位").ToString();
                colLockItem.Tag = "1";
                colLockItem.FontSize = fontSize;
                colLockItem.Click += new RoutedEventHandler(subitem_Click);
                System.Windows.Controls.Image lockImage = new System.Windows.Controls.Image();
                lockImage.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                lockImage.Height = 18;
                lockImage.Width = 18;
                colLockItem.Icon = lockImage;
                menu.Items.Add(colLockItem);

                MenuItem csvItem = new MenuItem();
                csvItem.Header = Func.GetResource("TWDealReportHistory_ColumnSettingWindow.k0102", "匯出檔案").ToString();
                csvItem.Tag = "3";
                csvItem.FontSize = fontSize;
                csvItem.Click += new RoutedEventHandler(subitem_Click);
                System.Windows.Controls.Image csvImage = new System.Windows.Controls.Image();
                csvImage.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                csvImage.Height = 18;
                csvImage.Width = 18;
                csvItem.Icon = csvImage;
                menu.Items.Add(csvItem);

                menu.Items.Add(new Separator());
                MenuItem setItem = new MenuItem();
                setItem.Header = Func.GetResource("TWDealReportHistory_ColumnSettingWindow.k0101", "欄位設定").ToString();
                setItem.Tag = "2";
                setItem.FontSize = fontSize;
                setItem.Click += new RoutedEventHandler(subitem_Click);
                System.Windows.Controls.Image toolsImage = new System.Windows.Controls.Image();
                toolsImage.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                toolsImage.Height = 18;
                toolsImage.Width = 18;
                setItem.Icon = toolsImage;

                menu.Items.Add(setItem);
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }

            return menu;
        }

        /// <summary>
        /// Turns the clicked item's Tag string into the action number used by the switch.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subitem = sender as MenuItem;

                int r = int.Parse(subitem.Tag.ToString());
                switch (r)
                {
                    case 1://鎖定欄位
                        {
                            // Acts as a toggle. If any columns are frozen, the next click
                            // unfreezes all of them. Otherwise it freezes everything up to the
                            // last right-clicked column. For example, with none frozen and
                            // frozenColumnIndex 2, the count becomes 3, and a second click sets it
                            // back to 0. The result is saved for the next session.
                            if (myDataGrid.FrozenColumnCount > 0)
                                frozenColumnIndex = -1;
                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                            Func.SetAppCommonProperty("TWDealReportHistory_ReportFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false, null);
                            break;
                        }
                    case 2://欄位設定
                        {
                            // Converts the mouse position to screen coordinates so the settings
                            // window opens near the menu item.
                            System.Windows.Point position = Mouse.GetPosition(subitem);
                            System.Windows.Point screenPoint = subitem.PointToScreen(position);
                            ShowSettingWindow(screenPoint);
                            break;
                        }
                    case 3://匯出檔案
                        // Exports the grid as it is shown, with the file name defaulting to the
                        // localized report title.
                        ExportCsv(this.myDataGrid, Func.GetResource("TWDealReportHistory.k0300", "歷史成交回報").ToString());
                        break;
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Writes the visible text columns of a grid as CSV, in display order. The outer loop walks
        /// display positions and the inner loop finds the column shown there. Each cell value is
        /// read by reflection through the column's binding path, and each item must be a
        /// HistoryDealData. Template columns and hidden columns are skipped.
        /// </summary>
        public static void ExportCsv(DataGrid dataGrid, string name)
        {
            #region
            try
            {
                string strTable = "";
                // 先取出要回放的欄列
                List<string> strLine = new List<string>();
                // Starts one empty CSV line per grid item. Each visible column then appends its
                // value to every line.
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    string strLineTmp = "";
                    strLine.Add(strLineTmp);
                }

                for (int iColDisplayIndex = 0; iColDisplayIndex < dataGrid.Columns.Count; iColDisplayIndex++)
                {
                    foreach (DataGridColumn col in dataGrid.Columns)
                    {
                        DataGridTextColumn c = col as DataGridTextColumn;
                        if (c != null && c.Visibility == System.Windows.Visibility.Visible && c.DisplayIndex == iColDisplayIndex)
                        {
                            if (iColDisplayIndex > 0) strTable += ",";
                            strTable += c.Header?.ToString();
                            for (int i = 0; i < dataGrid.Items.Count; i++)
                            {
                                string str = strLine[i];
                                if (iColDisplayIndex > 0) str += ",";
                                HistoryDealData hisReportData = dataGrid.Items[i] as HistoryDealData;
                                System.Windows.Data.Binding iBinding = c.Binding as System.Windows.Data.Binding;
                                if (iBinding != null && iBinding.Path != null)
                                {
                                    string propertyName = iBinding.Path.Path;
                                    object objValue = hisReportData.GetType().GetProperty(propertyName).GetValue(hisReportData, null);
                                    if (objValue != null)
                                    {
                                        // Commas are removed from the values so they cannot split
                                        // a field. "1,234" is written as "1234".
                                        str += objValue.ToString().Replace(",", "");
                                    }
                                    else
                                    {
                                        // A null value adds nothing after the separator, so the
                                        // field stays empty.
                                        str = str == null ? "" : str;
                                    }
                                }
                                else
                                {
                                    str = str == null ? "" : str;
                                }
                                strLine[i] = str;
                            }
                            // Only one column can hold a given display index, so the search stops
                            // at the first match.
                            break;
                        }
                    }
                }

                //建立存檔對話盒
                Microsoft.Win32.SaveFileDialog sfdSave = new Microsoft.Win32.SaveFileDialog();
                // The save dialog opens in the user's documents folder with a suggested
                // "name.csv".
                sfdSave.Filter = "CSV File|*.csv";
                sfdSave.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfdSave.Title = Func.GetResource("TWDealReportHistory_ColumnSettingWindow.k0102", "匯出檔案").ToString();
                sfdSave.FileName = name + ".csv";

                bool? bSaved = sfdSave.ShowDialog();

                string strFileName;

                //開啟檔案
                if (bSaved == true && sfdSave.FileName != "")
                {
                    strFileName = sfdSave.FileName;
                }
                else
                {
                    // 取消另存新檔
                    return;
                }

                try
                {
                    // Creates or overwrites the chosen file. Encoding.UTF8 makes StreamWriter
                    // write a byte-order mark first.
                    StreamWriter sw = new StreamWriter(new FileStream(strFileName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);

                    sw.WriteLine(strTable);
                    for(int i = 0; i < strLine.Count; i++) 
                    {
                        sw.WriteLine(strLine[i]);
                    }

                    sw.Close();
                }
                catch (Exception er)
                {
                    // Write errors are shown to the user instead of being logged.
                    MessageBox.Show(er.Message);
                }
                #endregion
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Restores two comma lists saved by SaveColumnSetting: a 1/0 visibility flag and a display
        /// index for each column, both in collection order. Some columns are then forced hidden
        /// whatever was saved: Profit, DealTime and OpenClose on HN systems, and headers reading
        /// "null".
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                //從資料庫讀取設定並設定到Datagrid
                string strVisibles = Func.GetAppCommonProperty("TWDealReportHistory_ColumnVisible", "").ToString();
                string strIndexs = Func.GetAppCommonProperty("TWDealReportHistory_ColumnIndex", "").ToString();
                if (strVisibles != "")
                {
                    string[] newea = strVisibles.Split(',');
                    List<string> li = new List<string>(newea);
                    // Columns added since the settings were saved are appended as hidden, with
                    // display indexes that follow on. For example, 10 saved flags for 12 columns
                    // add "0", "0" and the indexes ",10,11".
                    if (li.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - newea.Length; i++)
                        {
                            li.Add("0");
                            strIndexs += "," + ((newea.Length - 1) + i).ToString();
                        }
                    }

                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn d = col as DataGridTextColumn;
                        if (d != null)
                        {
                            int currentIndex = myDataGrid.Columns.IndexOf(d);
                            if (li.Count > currentIndex)
                            {
                                // The Profit column is always collapsed, whatever flag was saved
                                // for it.
                                if (d.SortMemberPath == "Profit")
                                {
                                    d.Visibility = System.Windows.Visibility.Collapsed;
                                    continue;
                                }

                                // HN systems hide these columns
                                if (m_strTcSystemName.StartsWith("HN"))
                                {
                                    if (d.SortMemberPath == "DealTime" || d.SortMemberPath == "OpenClose")
                                    {
                                        d.Visibility = System.Windows.Visibility.Collapsed;
                                        continue;
                                    }
                                }

                                // A saved "0" hides the column and any other value shows it.
                                if (li[currentIndex] == "0")
                                {
                                    d.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    d.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            // Template columns follow the same rules, but only those that have a
                            // header.
                            DataGridTemplateColumn t = col as DataGridTemplateColumn;
                            if (t != null && t.Header != null)
                            {
                                int currentIndex = myDataGrid.Columns.IndexOf(t);
                                if (li.Count > currentIndex)
                                {
                                    if (t.SortMemberPath == "Profit")
                                    {
                                        t.Visibility = System.Windows.Visibility.Collapsed;
                                        continue;
                                    }

                                    // HN systems hide these columns
                                    if (m_strTcSystemName.StartsWith("HN"))
                                    {
                                        if (t.SortMemberPath == "DealTime" || t.SortMemberPath == "OpenClose")
                                        {
                                            t.Visibility = System.Windows.Visibility.Collapsed;
                                            continue;
                                        }
                                    }

                                    if (li[currentIndex] == "0")
                                    {
                                        t.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        t.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }
                if (strIndexs != "")
                {
                    // The saved list gives each column's display index. Inverting it gives the
                    // column to place at each display position. For example, "2,0,1" gives intN =
                    // [1,2,0], so column 1 is placed first, then column 2, then column 0.
                    string[] tmp = strIndexs.Split(',');
                    int[] intN = new int[tmp.Length];
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        // An index at or beyond the list length throws. The outer catch logs it
                        // and the remaining restore steps are skipped.
                        intN[int.Parse(tmp[i])] = i;
                    }
                    // Positions are assigned in ascending order. Setting one column's DisplayIndex
                    // shifts only the columns at or after that position, so the columns already
                    // placed at lower positions stay where they are.
                    for (int i = 0; i < intN.Length; i++)
                    {
                        if (myDataGrid.Columns.Count > intN[i])
                        {
                            myDataGrid.Columns[intN[i]].DisplayIndex = i;
                        }
                    }
                }
                // This runs after visibility and order are restored, so columns with the header
                // text "null" stay hidden whatever was saved.
                foreach (DataGridColumn col in myDataGrid.Columns)
                {
                    DataGridTextColumn c = col as DataGridTextColumn;
                    if (c != null && c.Header.ToString().Equals("null"))
                    {
                        c.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Opens the column settings dialog as a modal window owned by the host window, offset up
        /// and left from the click point.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow wcs = new ColumnSettingWindow(this);
                wcs.Owner = Window.GetWindow(this);
                wcs.Top = point.Y - 100;
                wcs.Left = point.X - 70;
                wcs.ShowDialog();
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        #endregion
        #region 修改顯示欄位
        /// <summary>
        /// Applies the Check flags from ColumnSettingWindow.colDatas to the grid, matching each
        /// column by its header text, and then saves the result. A column with an empty header
        /// takes the Check of the first entry in colDatas, because that test succeeds on the first
        /// pass of the loop.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dc = col as DataGridTextColumn;
                    if (dc != null && dc.Header != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (dc.Header.ToString() == data.Name)
                            {
                                // Only the first entry whose name matches is applied.
                                dc.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }

                            if (dc.Header.ToString() == "") // 過濾掉 <Separator>
                            {
                                dc.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn dt = col as DataGridTemplateColumn;
                        if (dt != null && dt.Header != null)
                        {
                            foreach (ColumnData data in ColumnSettingWindow.colDatas)
                            {
                                if (dt.Header.ToString() == data.Name)
                                {
                                    dt.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                if (dt.Header.ToString() == "") // 過濾掉 <Separator>
                                {
                                    dt.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Saving here keeps the stored settings in step with what the dialog just applied.
                SaveColumnSetting();
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Every drag-reorder of a column is saved at once. This handler is detached during
        /// RestoreColumnSetting.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Saves one visibility flag and one DisplayIndex per text or template column, in
        /// collection order. For example, with columns A, B and C where B is hidden and dragged to
        /// the front, it saves "1,0,1" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                //儲存到資料庫
                List<int> listVisible = new List<int>();
                List<int> listIndex = new List<int>();
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dc = col as DataGridTextColumn;
                    if (dc != null)
                    {
                        listVisible.Add(dc.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                        listIndex.Add(dc.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dt = col as DataGridTemplateColumn;
                        if (dt != null)
                        {
                            listVisible.Add(dt.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                            listIndex.Add(dt.DisplayIndex);
                        }
                    }
                }
                Func.SetAppCommonProperty("TWDealReportHistory_ColumnVisible", string.Join(",", listVisible.ToArray()), false, null);
                Func.SetAppCommonProperty("TWDealReportHistory_ColumnIndex", string.Join(",", listIndex.ToArray()), false, null);
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        #endregion
        #region 查詢區
        //超過10秒沒收到查詢結果則顯示 查詢超時,請重試!,並關閉查詢中特效
        private void borderTimeoutClose(object state, EventArgs e)
        {
            // Runs when no reply has arrived 10 seconds after a query. It swaps the loading border
            // for the timeout border.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    border_timeout.Visibility = Visibility.Visible;
                }
                catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
            }));
        }

        /// <summary>
        /// Starts a query. It cancels any ProcessData run in progress, empties the grid, shows the
        /// loading border and checks the date range. It then sends the request on a new thread and
        /// starts the reply timer.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A ProcessData run that is still copying rows sees this flag, stops, and does not
                // bind its results.
                m_bIsProcessData = false;
                // Replaces the ItemsSource with an empty collection, so the old rows disappear as
                // soon as the query starts.
                this.myDataGrid.ItemsSource = new ObservableCollection<HistoryDealData>();
                border_loading.Visibility = Visibility.Visible;
                border_noData.Visibility = Visibility.Collapsed;
                border_timeout.Visibility = Visibility.Collapsed;

                // Date text that cannot be parsed throws, and the outer catch logs it.
                DateTime dtStartDate = Convert.ToDateTime(this.startDate.Text);
                DateTime dtEndDate = Convert.ToDateTime(this.endDate.Text);

                // The span is counted in whole days. From the 1st to the 31st of a month is 30
                // days, which passes only if iExcessDateNumber is at least 30. An end date before
                // the start date gives a negative span and the date-error message.
                if (dtEndDate.Subtract(dtStartDate).Days < 0 || dtEndDate.Subtract(dtStartDate).Days > iExcessDateNumber)
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    border_noData.Visibility = Visibility.Visible;
                    if (dtEndDate.Subtract(dtStartDate).Days < 0)
                    {
                        MessageBox.Show(Func.GetResource("TWDealReportHistory.k0402", "查詢起迄日期異常").ToString());
                    }
                    else if (dtEndDate.Subtract(dtStartDate).Days > iExcessDateNumber)
                    {
                        MessageBox.Show(Func.GetResource("TWDealReportHistory.k0401", "每次查詢起迄日期不得超過90天").ToString());
                    }

                    return;
                }

                // The server receives the dates as eight-digit yyyyMMdd strings.
                String strStartDate = dtStartDate.ToString("yyyyMMdd");
                String strEndDate = dtEndDate.ToString("yyyyMMdd");

                // For broker B and account A this produces
                // "ACCOUNT_MASK=B-A&CHECKBROKERID=B&START_DATE=yyyyMMdd&END_DATE=yyyyMMdd".
                String strParam = "ACCOUNT_MASK=" + strBrokerID + "-" + strAccount
                + "&CHECKBROKERID=" + strBrokerID + "&START_DATE=" + strStartDate + "&END_DATE=" + strEndDate;
                String strFunc = "QueryHistoryFilled";
                //查詢有結果會觸發事件: TradeAPI_OnGeneralQueryReturn
                Func.SystemLogger(Define.LogStatus.NORMAL, this, "[Button_Click] strParam:" + strParam);

                // Fault tolerance: data retrieval can't find a response unless the socket package is found
                if (tm_borderTimeout != null && !tm_borderTimeout.IsEnabled)
                {
                    tm_borderTimeout.Start();
                }

                new Thread(delegate ()
                {
                    // Needs TradeAPI, which is set by the background thread in the constructor. A
                    // click before the shared API exists is logged on this thread.
                    try
                    {
                        // The request index is nThreadID, which is how the reply handler
                        // recognises its own replies.
                        TradeAPI.GeneralQuery(nThreadID, strFunc, strParam, 1, strBrokerID + "-" + strAccount);
                    }
                    catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                }).Start();

                Func.SystemLogger(Define.LogStatus.NORMAL, this, "[Button_Click] end");
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Reads the result file named by m_strLogPath and deletes it. Each line with more than 14
        /// fields becomes a HistoryDealData row, using the Dcore layout if any line contained '*'
        /// and the TCore layout otherwise. The rows are copied into a new collection, which is
        /// bound on the dispatcher only if no newer query has started.
        /// </summary>
        public void ProcessData(Object state)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, this, "[processData] start");

                // Marks this run as current. A later Button_Click sets the flag back to false to
                // stop it.
                m_bIsProcessData = true;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        border_loading.Visibility = Visibility.Collapsed;
                        border_noData.Visibility = Visibility.Collapsed;
                        border_timeout.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                }));

                // An empty path means the reply named no file, so only the no-data border is
                // shown.
                if (m_strLogPath == "")
                {
                    Func.SystemLogger(Define.LogStatus.NORMAL, this, "[processData] m_strLogPath = \"\"");
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            border_noData.Visibility = Visibility.Visible;
                        }
                        catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                    }));
                    return;
                }

                // Clearing first keeps lines from an earlier result file out of this run.
                listAllData.Clear();
                int iTotalCounts = 0;
                {
                    #region For File package retrieved
                    string strLine;
                    // A line containing '*' is never kept as data. It only switches the whole file
                    // to the Dcore layout, even if it appears after the data lines.
                    StreamReader srAnalysis = new StreamReader(m_strLogPath);
                    bool bIsDcorePackage = false;
                    while ((strLine = srAnalysis.ReadLine()) != null)
                    {
                        if (strLine.Contains("*"))  // 識別 Dcore 的封包
                        {
                            bIsDcorePackage = true;
                        }
                        else
                        {
                            // 用於存取該行封包，初始 Empty
                            List<string> listPackageBuffer = new List<string>();
                            // 列出讀取的資訊
                            Func.SystemLogger(Define.LogStatus.NORMAL, this, "[processData] data : " + strLine);
                            // 切離出各欄位坐標讓迴圈堆疊至封包
                            string[] strAryData = strLine.Split(new char[] { ',' });
                            for (int iAryCounter = 0; iAryCounter < strAryData.Length; iAryCounter++)
                            {
                                listPackageBuffer.Add(strAryData[iAryCounter]);
                            }
                            // 若封包內含有大於14組欄位，則為正確的資料
                            if (listPackageBuffer.Count > 14)
                            {
                                // 加入接收封包至已讀取成功之清單中
                                listAllData.Add(listPackageBuffer);
                                // 用於計算共有幾比交易歷史數
                                iTotalCounts++;
                            }
                        }
                    }
                    // The file is closed before it is deleted. Each result file can therefore be
                    // processed only once.
                    srAnalysis.Close();
                    // 用過就丟
                    System.IO.File.Delete(m_strLogPath);
                    #endregion
                    // This check runs on the dispatcher, after all lines have been read.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // 判斷是否有查詢到交易歷史單
                            if (listAllData.Count <= 0)
                            {
                                border_noData.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                    }));

                    listAllHistoryDealDataSet.Clear();

                    // 供以下各類檢索迴圈使用
                    Func.SystemLogger(Define.LogStatus.NORMAL, this, "[processData] Loop Begin.");
                    // Counts only accepted rows. ItemNO is padded to three digits, so 7 becomes
                    // "007", while 1234 stays "1234".
                    int historyDealIndex = 0;

                    #region Dcore 包
                    if (bIsDcorePackage) // DcorePackage
                    {
                        // 迴圈檢索各有效封包
                        for (int i = 0; i < listAllData.Count; i++)
                        {
                            // 宣告檢索封包暫存器
                            var obj = listAllData[i];
                            // 檢查封包頭是否有效
                            if (obj.Count >= 15)
                            {
                                // A row is kept only when both its deal-date field and its
                                // quantity field are not blank.
                                string strDi = obj[(int)DCoreDATAINDEX.DATAINDEX_ORDERNO];
                                string strJournalno = obj[(int)DCoreDATAINDEX.DATAINDEX_DEALDATE];
                                string strOrderqty = obj[(int)DCoreDATAINDEX.DATAINDEX_DEALQTY];

                                // 有效封包
                                if (!string.IsNullOrWhiteSpace(strJournalno) && !string.IsNullOrWhiteSpace(strOrderqty))
                                {
                                    HistoryDealData hisReportData = new HistoryDealData();
                                    historyDealIndex++;
                                    hisReportData.ItemNO = historyDealIndex.ToString().PadLeft(3, '0');
                                    hisReportData.OrderNumber = strDi;
                                    hisReportData.DealDate = strJournalno;
                                    hisReportData.DealTime = obj[(int)DCoreDATAINDEX.DATAINDEX_DEALTIME];
                                    hisReportData.TradingQty = strOrderqty;
                                    hisReportData.TradingPrice = obj[(int)DCoreDATAINDEX.DATAINDEX_DEALPRICE];
                                    hisReportData.BuySell = obj[(int)DCoreDATAINDEX.DATAINDEX_BS1];
                                    // "B" shows as buy with colour 1. Every other value shows as
                                    // sell with colour 2.
                                    if (hisReportData.BuySell.Equals("B"))
                                    {
                                        hisReportData.BuySell = "買";
                                        hisReportData.ColorSide = hisReportData.ColorSide1 = 1;
                                    }
                                    else
                                    {
                                        hisReportData.BuySell = "賣";
                                        hisReportData.ColorSide = hisReportData.ColorSide1 = 2;
                                    }
                                    // Shows the symbol name from TCoreAPI, falling back to the raw
                                    // symbol when the name is blank.
                                    hisReportData.ProductName = TCoreAPI.Util.GetSymbolName(obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1]);
                                    if (string.IsNullOrWhiteSpace(hisReportData.ProductName))
                                    {
                                        hisReportData.ProductName = obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1];
                                    }
                                    // The second leg is filled only when SYMBOL2 is not empty.
                                    // Otherwise ProductName2 stays null, and the row is styled as
                                    // a single row.
                                    if (!string.IsNullOrEmpty(obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL2]))
                                    {
                                        hisReportData.BuySell2 = obj[(int)DCoreDATAINDEX.DATAINDEX_BS2];
                                        if (hisReportData.BuySell2.Equals("B"))
                                        {
                                            hisReportData.BuySell2 = "買";
                                            hisReportData.ColorSide2 = 1;
                                        }
                                        else
                                        {
                                            hisReportData.BuySell2 = "賣";
                                            hisReportData.ColorSide2 = 2;
                                        }
                                        hisReportData.ProductName2 = TCoreAPI.Util.GetSymbolName(obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL2]);
                                        if (string.IsNullOrWhiteSpace(hisReportData.ProductName2))
                                        {
                                            hisReportData.ProductName2 = obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL2];
                                        }
                                    }
                                    // A symbol containing ".TWF." is labelled domestic and any
                                    // other is labelled foreign.
                                    if (obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1].Contains(".TWF."))
                                    {
                                        hisReportData.OBSymbol = Func.GetResource("TWDealReportHistory.k0203", "國內").ToString();
                                    }
                                    else
                                    {
                                        hisReportData.OBSymbol = Func.GetResource("TWDealReportHistory.k0204", "國外").ToString();
                                    }
                                    // An option symbol is split on '.', with part 5 as call/put
                                    // and part 6 as strike. For example, "a.O.c.d.e.F.G" gives
                                    // CallPut "F" and StrikePrice "G".
                                    if (obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1].Contains(".O."))
                                    {
                                        hisReportData.CallPut = obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1].Split(new char[] { '.' })[5];
                                        hisReportData.StrikePrice = obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1].Split(new char[] { '.' })[6];
                                    }
                                    // An empty profit becomes "0". The sign of the profit sets
                                    // ColorProfit to 0 for zero, 1 for positive and 2 for
                                    // negative, and text that does not parse counts as zero.
                                    hisReportData.Profit = obj[(int)DCoreDATAINDEX.DATAINDEX_PROFIT] == "" ? "0" : obj[(int)DCoreDATAINDEX.DATAINDEX_PROFIT];
                                    decimal tradingProfit = 0;
                                    decimal.TryParse(hisReportData.Profit, out tradingProfit);
                                    if (tradingProfit == 0)
                                    {
                                        hisReportData.ColorProfit = 0;
                                    }
                                    else if (tradingProfit > 0)
                                    {
                                        hisReportData.ColorProfit = 1;
                                    }
                                    else
                                    {
                                        hisReportData.ColorProfit = 2;
                                    }
                                    // Empty fee and tax fields are shown as "0".
                                    hisReportData.Fee = obj[(int)DCoreDATAINDEX.DATAINDEX_FEE] == "" ? "0" : obj[(int)DCoreDATAINDEX.DATAINDEX_FEE];
                                    hisReportData.Tax = obj[(int)DCoreDATAINDEX.DATAINDEX_TAX] == "" ? "0" : obj[(int)DCoreDATAINDEX.DATAINDEX_TAX];
                                    hisReportData.OpenClose = obj[(int)DCoreDATAINDEX.DATAINDEX_OPENCLOSE];
                                    // The raw values CLOSE and OPEN are replaced with localized
                                    // text. Any other value is shown as it arrives.
                                    if (hisReportData.OpenClose == "CLOSE")
                                    {
                                        hisReportData.OpenClose = Func.GetResource("TWDealReportHistory.k0202", "平倉").ToString();
                                    }
                                    else if (hisReportData.OpenClose == "OPEN")
                                    {
                                        hisReportData.OpenClose = Func.GetResource("TWDealReportHistory.k0201", "新倉").ToString();
                                    }
                                    // Month is the fifth dot-separated part of SYMBOL1, so
                                    // "a.b.c.d.E" gives "E".
                                    hisReportData.Month = obj[(int)DCoreDATAINDEX.DATAINDEX_SYMBOL1].Split(new char[] { '.' })[4];

                                    listAllHistoryDealDataSet.Add(hisReportData);
                                }
                            }
                        }
                    }
                    #endregion
                    else  // TCore side
                    {
                        // Loop through each query result for all received 相關成交回報 packages to show
                        for (int i = 0; i < listAllData.Count; i++)
                        {
                            var obj = listAllData[i];
                            // The TCore layout is used only for rows with at least 20 fields,
                            // because it reads indexes up to 19.
                            if (obj.Count >= 20)
                            {
                                string strDi = obj[(int)DATAINDEX.DATAINDEX_ORDERNO];
                                string strJournalno = obj[(int)DATAINDEX.DATAINDEX_DEALDATE];
                                string strOrderqty = obj[(int)DATAINDEX.DATAINDEX_DEALQTY];
                                if (!string.IsNullOrWhiteSpace(strJournalno) && !string.IsNullOrWhiteSpace(strOrderqty))  // 有效封包
                                {
                                    HistoryDealData hisReportData = new HistoryDealData();
                                    historyDealIndex++;
                                    hisReportData.ItemNO = historyDealIndex.ToString().PadLeft(3, '0');
                                    hisReportData.OrderNumber = strDi;
                                    hisReportData.DealDate = strJournalno;
                                    hisReportData.DealTime = obj[(int)DATAINDEX.DATAINDEX_DEALTIME];
                                    hisReportData.BuySell = obj[(int)DATAINDEX.DATAINDEX_BS];
                                    hisReportData.BuySell2 = obj[(int)DATAINDEX.DATAINDEX_BS2];
                                    hisReportData.TradingQty = strOrderqty;
                                    hisReportData.TradingPrice = obj[(int)DATAINDEX.DATAINDEX_DEALPRICE];
                                    if (hisReportData.BuySell == "B")
                                    {
                                        hisReportData.BuySell = "買";
                                        hisReportData.ColorSide = hisReportData.ColorSide1 = 1;
                                    }
                                    else
                                    {
                                        hisReportData.BuySell = "賣";
                                        hisReportData.ColorSide = hisReportData.ColorSide1 = 2;
                                    }
                                    if (hisReportData.BuySell2 == "B")
                                    {
                                        hisReportData.BuySell2 = "買";
                                        hisReportData.ColorSide2 = 1;
                                    }
                                    else
                                    {
                                        hisReportData.BuySell2 = "賣";
                                        hisReportData.ColorSide2 = 2;
                                    }
                                    string strCPS;
                                    // A call/put code of "C" or "P" gives product type "O", and
                                    // anything else gives "F". This type is the second part of
                                    // every exchange and counter key.
                                    if (obj[(int)DATAINDEX.DATAINDEX_CP] == "P" || obj[(int)DATAINDEX.DATAINDEX_CP] == "C") strCPS = "O"; else strCPS = "F";
                                    string strCPS2;
                                    if (obj[(int)DATAINDEX.DATAINDEX_CP2] == "P" || obj[(int)DATAINDEX.DATAINDEX_CP2] == "C") strCPS2 = "O"; else strCPS2 = "F";
                                    string strCallPut = obj[(int)DATAINDEX.DATAINDEX_CP];
                                    string strCallPut2 = obj[(int)DATAINDEX.DATAINDEX_CP2];
                                    decimal strikePrice = 0;
                                    decimal strikePrice2 = 0;
                                    decimal.TryParse(obj[(int)DATAINDEX.DATAINDEX_STRIKEPRICE], out strikePrice);
                                    decimal.TryParse(obj[(int)DATAINDEX.DATAINDEX_STRIKEPRICE2], out strikePrice2);
                                    // Raw strikes are divided by iPriceFactor. A strike field that
                                    // does not parse gives "0".
                                    string strStrikePrice = (strikePrice / iPriceFactor).ToString();
                                    string strStrikePrice2 = (strikePrice2 / iPriceFactor).ToString();

                                    string strSymbol = obj[(int)DATAINDEX.DATAINDEX_SYMBOL];
                                    string strWeekSybol = "";
                                    string strSymbol2 = obj[(int)DATAINDEX.DATAINDEX_SYMBOL2];
                                    string strWeekSybol2 = "";
                                    bool bIsWeek = false;
                                    bool bIsWeek2 = false;

                                    // 1  Regular Future
                                    // 2. Weekly Option
                                    if (mapWeekSymbool.ContainsKey(strSymbol))
                                    {
                                        bIsWeek = true;
                                        strWeekSybol = mapWeekSymbool[strSymbol];
                                    }
                                    if (mapWeekSymbool.ContainsKey(strSymbol2))
                                    {
                                        bIsWeek2 = true;
                                        strWeekSybol2 = mapWeekSymbool[strSymbol2];
                                    }
                                    string strExchangeKey, strProductName, strCounterKey;
                                    string strExchangeKey2 = "", strProductName2 = "", strCounterKey2 = "";
                                    decimal precision_pp;
                                    decimal.TryParse(strStrikePrice, out precision_pp);
                                    // The option branch runs only when the call/put code is C or P
                                    // and the scaled strike is above zero. Anything else is named
                                    // as a future, and no second-leg name is built, so such rows
                                    // render as single rows.
                                    if ((strCallPut == "C" || strCallPut == "P") && precision_pp > 0)
                                    {
                                        #region Option
                                        if (bIsWeek)
                                        {
                                            // For exchange "TWF", weekly symbol "TX4", month M,
                                            // call "C" and strike 17000, the exchange key is
                                            // "TC.O.TWF.TX4" and the default name is
                                            // "TC.O.TWF.TX4.M.C.17000". The counter key is
                                            // "TC.O.TWF.TXO".
                                            strExchangeKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strSymbol;
                                            strProductName = strExchangeKey + "." + obj[(int)DATAINDEX.DATAINDEX_DATEMONTH] + "." + obj[(int)DATAINDEX.DATAINDEX_CP] + "." + strStrikePrice;
                                            strCounterKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strWeekSybol;
                                        }
                                        else
                                        {
                                            strExchangeKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + obj[(int)DATAINDEX.DATAINDEX_SYMBOL];
                                            strProductName = strExchangeKey + "." + obj[(int)DATAINDEX.DATAINDEX_DATEMONTH] + "." + obj[(int)DATAINDEX.DATAINDEX_CP] + "." + strStrikePrice;
                                            strCounterKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strSymbol;
                                        }

                                        if (!String.IsNullOrEmpty(strSymbol2))
                                        {
                                            if (bIsWeek2)
                                            {
                                                // The second leg uses the first leg's exchange
                                                // field, but its own symbol, month, call/put code
                                                // and strike.
                                                strExchangeKey2 = "TC." + strCPS2 + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + obj[(int)DATAINDEX.DATAINDEX_SYMBOL2];
                                                strProductName2 = strExchangeKey2 + "." + obj[(int)DATAINDEX.DATAINDEX_DATEMONTH2] + "." + obj[(int)DATAINDEX.DATAINDEX_CP2] + "." + strStrikePrice2;
                                                strCounterKey2 = "TC." + strCPS2 + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strWeekSybol2;
                                            }
                                            else
                                            {
                                                strExchangeKey2 = "TC." + strCPS2 + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + obj[(int)DATAINDEX.DATAINDEX_SYMBOL2];
                                                strProductName2 = strExchangeKey2 + "." + obj[(int)DATAINDEX.DATAINDEX_DATEMONTH2] + "." + obj[(int)DATAINDEX.DATAINDEX_CP2] + "." + strStrikePrice2;
                                                strCounterKey2 = "TC." + strCPS2 + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strSymbol2;
                                            }
                                        }

                                        // 1 Find SymbolName by searching symbol master
                                        if (dict_SymbolName.ContainsKey(strCounterKey))
                                        {
                                            strProductName = dict_SymbolName[strCounterKey];
                                            if (bIsWeek)
                                            {
                                                // A weekly contract adds "W" and the last character
                                                // of its symbol, so "TX4" adds "W4". The month,
                                                // call/put code and strike are then appended without
                                                // separators.
                                                strProductName += "W" + obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Substring(obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Length - 1);
                                            }
                                            strProductName += obj[(int)DATAINDEX.DATAINDEX_DATEMONTH] + obj[(int)DATAINDEX.DATAINDEX_CP] + strStrikePrice;
                                        }
                                        else if (!dict_SymbolID.ContainsKey(strCounterKey))
                                        {
                                            // Takes the first lookup result as "id,name". When the
                                            // id has at least 7 dot parts, parts 4 to 6 (and
                                            // ".part 7" if present) are joined and removed from
                                            // the name. For example, id "a.b.c.d.E.F.G" removes
                                            // "EFG", leaving the base name that is cached.
                                            List<string> li = TCoreAPI.Util.SymbolLookup(0, strCounterKey);
                                            if (li.Count > 0)
                                            {
                                                var strList = li[0].Split(',');
                                                var strSplit = strList[0].Split('.');
                                                string m_strSplit = "";
                                                if (strSplit.Length >= 7)
                                                {
                                                    m_strSplit = strSplit[4] + strSplit[5] + strSplit[6] + (strSplit.Length > 7 ? "." + strSplit[7] : "");
                                                }
                                                string m_strName = strList[1];
                                                if (m_strSplit != "")
                                                {
                                                    m_strName = strList[1].Replace(m_strSplit, "");
                                                }
                                                strProductName = m_strName;
                                                if (bIsWeek)
                                                {
                                                    strProductName += "W" + obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Substring(obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Length - 1);
                                                }
                                                strProductName += obj[(int)DATAINDEX.DATAINDEX_DATEMONTH] + obj[(int)DATAINDEX.DATAINDEX_CP] + strStrikePrice;
                                                dict_SymbolName[strCounterKey] = m_strName;
                                            }
                                            else
                                            {
                                                // Records that the lookup returned nothing, so later
                                                // rows with this key skip the lookup and keep the
                                                // default name.
                                                dict_SymbolID[strCounterKey] = strExchangeKey;
                                            }
                                        }

                                        // The second leg follows the same cache-or-lookup steps
                                        // with its own counter key.
                                        if (!String.IsNullOrEmpty(strCounterKey2))
                                        {
                                            if (dict_SymbolName.ContainsKey(strCounterKey2))
                                            {
                                                strProductName2 = dict_SymbolName[strCounterKey2];
                                                if (bIsWeek2)
                                                {
                                                    strProductName2 += "W" + obj[(int)DATAINDEX.DATAINDEX_SYMBOL2].Substring(obj[(int)DATAINDEX.DATAINDEX_SYMBOL2].Length - 1);
                                                }
                                                strProductName2 += obj[(int)DATAINDEX.DATAINDEX_DATEMONTH2] + obj[(int)DATAINDEX.DATAINDEX_CP2] + strStrikePrice2;
                                            }
                                            else if (!dict_SymbolID.ContainsKey(strCounterKey2))
                                            {
                                                List<string> li = TCoreAPI.Util.SymbolLookup(0, strCounterKey2);
                                                if (li.Count > 0)
                                                {
                                                    var m_strList = li[0].Split(',');
                                                    var m_strSplit = m_strList[0].Split('.');
                                                    string m_strSplit2 = "";
                                                    if (m_strSplit.Length >= 7)
                                                    {
                                                        m_strSplit2 = m_strSplit[4] + m_strSplit[5] + m_strSplit[6] + (m_strSplit.Length > 7 ? "." + m_strSplit[7] : "");
                                                    }
                                                    string m_strName = m_strList[1];
                                                    if (m_strSplit2 != "")
                                                    {
                                                        m_strName = m_strList[1].Replace(m_strSplit2, "");
                                                    }
                                                    strProductName2 = m_strName;
                                                    if (bIsWeek2)
                                                    {
                                                        strProductName2 += "W" + obj[(int)DATAINDEX.DATAINDEX_SYMBOL2].Substring(obj[(int)DATAINDEX.DATAINDEX_SYMBOL2].Length - 1);
                                                    }
                                                    strProductName2 += obj[(int)DATAINDEX.DATAINDEX_DATEMONTH2] + obj[(int)DATAINDEX.DATAINDEX_CP2] + strStrikePrice2;
                                                    dict_SymbolName[strCounterKey2] = m_strName;
                                                }
                                                else
                                                {
                                                    dict_SymbolID[strCounterKey2] = strExchangeKey2;
                                                }
                                            }
                                        }

                                        // The option fields are set only in this branch. Future
                                        // rows leave CallPut and StrikePrice null.
                                        hisReportData.CallPut = strCallPut;
                                        hisReportData.StrikePrice = strStrikePrice;
                                        hisReportData.CallPut2 = strCallPut2;
                                        hisReportData.StrikePrice2 = strStrikePrice2;
                                        #endregion
                                    }
                                    else
                                    {
                                        // For futures the name has no call/put code or strike,
                                        // only the symbol and month.
                                        if (bIsWeek)
                                        {
                                            strExchangeKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strSymbol;
                                            strProductName = strExchangeKey + "." + obj[(int)DATAINDEX.DATAINDEX_DATEMONTH];
                                            strCounterKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strWeekSybol;
                                        }
                                        else
                                        {
                                            strExchangeKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strSymbol;
                                            strProductName = strExchangeKey + "." + obj[(int)DATAINDEX.DATAINDEX_DATEMONTH];
                                            strCounterKey = "TC." + strCPS + "." + obj[(int)DATAINDEX.DATAINDEX_EXCHANGE] + "." + strSymbol;
                                        }

                                        // 1 Find symbol name from Symbol master
                                        if (dict_SymbolName.ContainsKey(strCounterKey))
                                        {
                                            strProductName = dict_SymbolName[strCounterKey];
                                            if (bIsWeek)
                                            {
                                                strProductName += "W" + obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Substring(obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Length - 1);
                                            }
                                            strProductName += obj[(int)DATAINDEX.DATAINDEX_DATEMONTH];
                                        }
                                        else if (!dict_SymbolID.ContainsKey(strCounterKey))
                                        {
                                            // For futures, only part 4 of the looked-up id is
                                            // removed from the name.
                                            List<string> li = TCoreAPI.Util.SymbolLookup(0, strCounterKey);
                                            if (li.Count > 0)
                                            {
                                                var strList = li[0].Split(',');
                                                var strSplit = strList[0].Split('.');
                                                string strSplit2 = "";
                                                if (strSplit.Length >= 5)
                                                {
                                                    strSplit2 = strSplit[4];
                                                }
                                                string strName = strList[1];
                                                if (strSplit2 != "")
                                                {
                                                    strName = strList[1].Replace(strSplit2, "");
                                                }
                                                strProductName = strName;
                                                if (bIsWeek)
                                                {
                                                    strProductName += "W" + obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Substring(obj[(int)DATAINDEX.DATAINDEX_SYMBOL].Length - 1);
                                                }
                                                strProductName += obj[(int)DATAINDEX.DATAINDEX_DATEMONTH];
                                                // The ContainsKey checks above mean the key is
                                                // absent here, so Add meets no duplicate.
                                                dict_SymbolName.Add(strCounterKey, strName);
                                            }
                                            else
                                            {
                                                dict_SymbolID.Add(strCounterKey, strExchangeKey);
                                            }
                                        }
                                    }
                                    // ProductName2 stays empty unless the option branch built a
                                    // second leg, and that emptiness is what selects the
                                    // single-row styles.
                                    hisReportData.ProductName = strProductName;
                                    hisReportData.ProductName2 = strProductName2;
                                    // Define variables for holding price precision in Long
                                    long precision_ll = 0;
                                    long.TryParse(hisReportData.TradingPrice, out precision_ll);
                                    decimal precision_dd;
                                    decimal.TryParse(hisReportData.TradingPrice, out precision_dd);
                                    // Retrieve precision digit located in symbol master 
                                    hisReportData.TradingPrice = TCoreAPI.Util.ConvertToDisplay(strExchangeKey, (long)precision_dd);
                                    // Profit, fee and tax follow the same rules as in the Dcore
                                    // branch: an empty field becomes "0", and the sign sets
                                    // ColorProfit.
                                    hisReportData.Profit = obj[(int)DATAINDEX.DATAINDEX_PROFIT] == "" ? "0" : obj[(int)DATAINDEX.DATAINDEX_PROFIT];

                                    decimal tradingProfit = 0;
                                    decimal.TryParse(hisReportData.Profit, out tradingProfit);
                                    if (tradingProfit == 0)
                                    {
                                        hisReportData.ColorProfit = 0;
                                    }
                                    else if (tradingProfit > 0)
                                    {
                                        hisReportData.ColorProfit = 1;
                                    }
                                    else
                                    {
                                        hisReportData.ColorProfit = 2;
                                    }
                                    hisReportData.Fee = obj[(int)DATAINDEX.DATAINDEX_FEE] == "" ? "0" : obj[(int)DATAINDEX.DATAINDEX_FEE];
                                    hisReportData.Tax = obj[(int)DATAINDEX.DATAINDEX_TAX] == "" ? "0" : obj[(int)DATAINDEX.DATAINDEX_TAX];
                                    hisReportData.OpenClose = obj[(int)DATAINDEX.DATAINDEX_OPENCLOSE];
                                    if (hisReportData.OpenClose == "CLOSE")
                                    {
                                        hisReportData.OpenClose = Func.GetResource("TWDealReportHistory.k0202", "平倉").ToString();
                                    }
                                    else if (hisReportData.OpenClose == "OPEN")
                                    {
                                        hisReportData.OpenClose = Func.GetResource("TWDealReportHistory.k0201", "新倉").ToString();
                                    }
                                    // A four-character month gets "20" in front, which makes it
                                    // six characters.
                                    hisReportData.Month = obj[(int)DATAINDEX.DATAINDEX_DATEMONTH];
                                    if (hisReportData.Month.Length == 4)
                                    {
                                        hisReportData.Month = "20" + hisReportData.Month;
                                    }
                                    // The TCore layout decides domestic or foreign from the
                                    // exchange field, not from the symbol.
                                    if (obj[(int)DATAINDEX.DATAINDEX_EXCHANGE].Contains("TWF")) hisReportData.OBSymbol = Func.GetResource("TWDealReportHistory.k0203", "國內").ToString();
                                    else hisReportData.OBSymbol = Func.GetResource("TWDealReportHistory.k0204", "國外").ToString();

                                    listAllHistoryDealDataSet.Add(hisReportData);
                                }
                            }
                        }
                    }
                    Func.SystemLogger(Define.LogStatus.NORMAL, this, "[processData] Loop End.");

                    // A new collection is built instead of clearing the bound one, so the grid
                    // keeps its current ItemsSource until the dispatcher swaps it.
                    historyDealDataSet = new ObservableCollection<HistoryDealData>();
                    for (int i = 0; i < listAllHistoryDealDataSet.Count; i++)
                    {
                        try
                        {
                            // Checked before each row, so a query started meanwhile stops the copy
                            // at once.
                            if (!m_bIsProcessData) break;
                            historyDealDataSet.Add(listAllHistoryDealDataSet[i]);
                        }
                        catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                    }
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // The results are bound only if this run is still the current one when
                            // the dispatcher gets to it.
                            if (m_bIsProcessData)
                                this.myDataGrid.ItemsSource = historyDealDataSet;
                        }
                        catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, null, ex.Message + System.Environment.NewLine + ex.StackTrace); }
                    }));
                }
                    
                Func.SystemLogger(Define.LogStatus.NORMAL, this, "[processData] end");

            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// For each new row, sets the buy/sell cell and the product-name cell to the two-line or
        /// single-line style, depending on whether the row has a second-leg product name. Columns
        /// are found by their localized header text.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            lock (historyDealDataSet)
            {
                int row = e.Row.GetIndex();   // 這邊就是 index

                // A blank or null ProductName2 counts as a single-leg row.
                bool hasTwoRow = !String.IsNullOrWhiteSpace(((HistoryDealData)this.myDataGrid.Items[row]).ProductName2);

                /* 1.設置 買/賣 Column 色塊 */
                DataGridColumn c = null;
                // If several columns carry the buy/sell header, the last one wins.
                foreach (var col in myDataGrid.Columns)
                {
                    if (col.Header != null && col.Header.ToString().Equals(Func.GetResource("TWDealReportHistory.k0103", "買/賣").ToString()))
                    {
                        c = col;
                    }
                }

                // GetCellContent returns null when the cell content does not exist yet, and the
                // style is then left unchanged. The Grid Loaded handlers below apply the same
                // style pairs cell by cell.
                FrameworkElement frameworkElement = c.GetCellContent(e.Row);

                if (frameworkElement != null)
                {
                    if (frameworkElement.Parent != null && frameworkElement.Parent is DataGridCell)
                    {
                        if (hasTwoRow)
                        {
                            ((DataGridCell)frameworkElement.Parent).Style = this.FindResource("BuySellCellStyle2") as Style;
                        }
                        else
                        {
                            ((DataGridCell)frameworkElement.Parent).Style = this.FindResource("BuySellCellStyle") as Style;
                        }
                    }
                }

                /* 2.設置 商品名稱 Column 靠左邊距 */
                FrameworkElement fElement =
                    myDataGrid.Columns.Where(p => p.Header.Equals(Func.GetResource("TWDealReportHistory.k0104", "商品名稱").ToString())).FirstOrDefault().GetCellContent(e.Row);
                if (fElement != null)
                {
                    if (fElement.Parent != null && fElement.Parent is DataGridCell)
                    {
                        if (hasTwoRow)
                        {
                            ((DataGridCell)fElement.Parent).Style = this.FindResource("TWHisDealReport_LeftAlignedCellStyleProductName2") as Style;
                        }
                        else
                        {
                            ((DataGridCell)fElement.Parent).Style = this.FindResource("TWHisDealReport_LeftAlignedCellStyleProductName") as Style;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks up from the event source to find the row's HistoryDealData, then to the enclosing
        /// cell. It gives that cell the two-row style when ProductName2 is not blank and the
        /// single-row style otherwise. Nothing happens when the source is not inside a row with an
        /// index, or not inside a cell.
        /// </summary>
        private void UpdateTwoRowCellStyle(ref object sender, ref RoutedEventArgs e, string strSingleRow, string strTwoRow)
        {
            try
            {
                HistoryDealData item = null;
                int iRow = -1;

                DependencyObject d = (DependencyObject)e.OriginalSource;
                while (d != null && !(d is DataGridRow))
                {
                    d = System.Windows.Media.VisualTreeHelper.GetParent(d);
                }
                if (d != null)
                {
                    DataGridRow row = d as DataGridRow;
                    // A row whose DataContext is not a HistoryDealData leaves item null, and no
                    // style is applied.
                    if (row.DataContext is HistoryDealData) item = (HistoryDealData)((DataGridRow)d).DataContext;

                    iRow = row.GetIndex();
                }
                if (iRow < 0)
                    return;
                if (item != null)
                {
                    lock (item)
                    {
                        d = (DependencyObject)e.OriginalSource;
                        while (d != null && !(d is DataGridCell))
                        {
                            d = System.Windows.Media.VisualTreeHelper.GetParent(d);
                        }
                        if (d == null) return;
                        DataGridCell cell = d as DataGridCell;

                        if (!String.IsNullOrWhiteSpace(item.ProductName2))
                        {
                            cell.Style = this.FindResource(strTwoRow) as Style;
                        }
                        else
                        {
                            cell.Style = this.FindResource(strSingleRow) as Style;
                        }
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Styles the product-name cell that contains this Grid, using the left-aligned single-row
        /// or two-row style.
        /// </summary>
        private void ProductNameGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Grid).Loaded -= this.ProductNameGrid_Loaded;  // 只需要設置一次該欄位的靠左邊距即可

            UpdateTwoRowCellStyle(ref sender, ref e, "TWHisDealReport_LeftAlignedCellStyleProductName", "TWHisDealReport_LeftAlignedCellStyleProductName2");
        }
        /// <summary>
        /// Styles the buy/sell cell that contains this Grid, after removing its own Loaded handler
        /// so the style is set only once.
        /// </summary>
        private void BuySellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Grid).Loaded -= this.BuySellGrid_Loaded;  // 只需要設置一次該欄位的靠左邊距即可

            UpdateTwoRowCellStyle(ref sender, ref e, "BuySellCellStyle", "BuySellCellStyle2");
        }
        /// <summary>
        /// Uses the same product-name style pair for the cell that contains this Grid.
        /// </summary>
        private void TradingPriceGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Grid).Loaded -= this.ProductNameGrid_Loaded;  // 只需要設置一次該欄位的靠左邊距即可

            UpdateTwoRowCellStyle(ref sender, ref e, "TWHisDealReport_LeftAlignedCellStyleProductName", "TWHisDealReport_LeftAlignedCellStyleProductName2");
        }

        /// <summary>
        /// One grid row of display strings. Each setter raises PropertyChanged only when the value
        /// actually changes. ColorSide, ColorSide1 and ColorSide2 hold 1 for buy and 2 for sell,
        /// and ColorProfit holds 0, 1 or 2 for zero, positive or negative profit.
        /// </summary>
        public class HistoryDealData : INotifyPropertyChanged
        {
            #region Private Member Variables

            private String _ItemNO;
            private String _OrderNumber;
            private String _DealDate;
            private String _DealTime;
            private String _BuySell;
            private String _BuySell2;
            private String _ProductName;
            private String _ProductName2;
            private String _TradingQty;
            private String _TradingPrice;
            private String _TradingPrice2;
            private String _Profit;
            private String _Fee;
            private String _Tax;
            private String _OpenClose;
            private String _Month;
            private String _CallPut;
            private String _StrikePrice;
            private String _Month2;
            private String _CallPut2;
            private String _StrikePrice2;
            private String _OBSymbol;

            private int _ColorProfit;
            private int _ColorSide;
            private int _ColorSide1;
            private int _ColorSide2;
            #endregion

            #region Constructors

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The event is raised only when at least one handler is attached.
            /// </summary>
            protected void Notify(String propName)
            {
                if (this.PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the value of the title for each row (always empty)
            /// </summary>
            public String RowTitle
            {
                get { return ""; }
                // Values assigned to this property are discarded.
                set { }
            }
            /// <summary>
            /// Gets or sets the value of the ItemNO
            /// </summary>
            public String ItemNO
            {
                get { return _ItemNO; }
                set
                {
                    // Assigning the current value returns early, so no redundant PropertyChanged
                    // is raised. Every setter below follows the same rule.
                    if (_ItemNO == value) return;

                    _ItemNO = value;
                    this.Notify("ItemNO");
                }
            }

            /// <summary>
            /// Gets or sets the value of the OrderNumber
            /// </summary>
            public String OrderNumber
            {
                get { return _OrderNumber; }
                set
                {
                    if (_OrderNumber == value) return;

                    _OrderNumber = value;
                    this.Notify("OrderNumber");
                }
            }

            /// <summary>
            /// Gets or sets the value of the DealDate
            /// </summary>
            public String DealDate
            {
                get { return _DealDate; }
                set
                {
                    if (_DealDate == value) return;

                    _DealDate = value;
                    this.Notify("DealDate");
                }
            }

            /// <summary>
            /// Gets or sets the value of the DealTime
            /// </summary>
            public String DealTime
            {
                get { return _DealTime; }
                set
                {
                    if (_DealTime == value) return;

                    _DealTime = value;
                    this.Notify("DealTime");
                }
            }

            /// <summary>
            /// Gets or sets the value of the BS
            /// </summary>
            public String BuySell
            {
                get { return _BuySell; }
                set
                {
                    if (_BuySell == value) return;

                    _BuySell = value;
                    this.Notify("BuySell");
                }
            }
            /// <summary>
            /// Gets or sets the value of the BS
            /// </summary>
            public String BuySell2
            {
                get { return _BuySell2; }
                set
                {
                    if (_BuySell2 == value) return;

                    _BuySell2 = value;
                    this.Notify("BuySell2");
                }
            }

            /// <summary>
            /// Gets or sets the value of the ProductName
            /// </summary>
            public String ProductName
            {
                get { return _ProductName; }
                set
                {
                    if (_ProductName == value) return;

                    _ProductName = value;
                    this.Notify("ProductName");
                }
            }
            /// <summary>
            /// Gets or sets the value of the ProductName
            /// </summary>
            public String ProductName2
            {
                get { return _ProductName2; }
                set
                {
                    if (_ProductName2 == value) return;

                    _ProductName2 = value;
                    this.Notify("ProductName2");
                }
            }
            /// <summary>
            /// Gets or sets the value of the TradingQty
            /// </summary>
            public String TradingQty
            {
                get { return _TradingQty; }
                set
                {
                    if (_TradingQty == value) return;

                    _TradingQty = value;
                    this.Notify("TradingQty");
                }
            }

            /// <summary>
            /// Gets or sets the value of the TradingPrice
            /// </summary>
            public String TradingPrice
            {
                get { return _TradingPrice; }
                set
                {
                    if (_TradingPrice == value) return;

                    _TradingPrice = value;
                    this.Notify("TradingPrice");
                }
            }
            public String TradingPrice2
            {
                get { return _TradingPrice2; }
                set
                {
                    if (_TradingPrice2 == value) return;

                    _TradingPrice2 = value;
                    this.Notify("TradingPrice2");
                }
            }

            /// <summary>
            /// Gets or sets the value of the profit
            /// </summary>
            public String Profit
            {
                get { return _Profit; }
                set
                {
                    if (_Profit == value) return;

                    _Profit = value;
                    this.Notify("Profit");
                }
            }
            /// <summary>
            /// Gets or sets the Fee
            /// </summary>
            public String Fee
            {
                get { return _Fee; }
                set
                {
                    if (_Fee == value) return;

                    _Fee = value;
                    this.Notify("Fee");
                }
            }
            /// <summary>
            /// Gets or sets the Tax
            /// </summary>
            public String Tax
            {
                get { return _Tax; }
                set
                {
                    if (_Tax == value) return;

                    _Tax = value;
                    this.Notify("Tax");
                }
            }
            /// <summary>
            /// Gets or sets the OpenClose
            /// </summary>
            public String OpenClose
            {
                get { return _OpenClose; }
                set
                {
                    if (_OpenClose == value) return;

                    _OpenClose = value;
                    this.Notify("OpenClose");
                }
            }
            /// <summary>
            /// Gets or sets the Month
            /// </summary>
            public String Month
            {
                get { return _Month; }
                set
                {
                    if (_Month == value) return;

                    _Month = value;
                    this.Notify("Month");
                }
            }
            /// <summary>
            /// Gets or sets the CallPut
            /// </summary>
            public String CallPut
            {
                get { return _CallPut; }
                set
                {
                    if (_CallPut == value) return;

                    _CallPut = value;
                    this.Notify("CallPut");
                }
            }
            /// <summary>
            /// Gets or sets the StrikePrice
            /// </summary>
            public String StrikePrice
            {
                get { return _StrikePrice; }
                set
                {
                    if (_StrikePrice == value) return;

                    _StrikePrice = value;
                    this.Notify("StrikePrice");
                }
            }
            /// <summary>
            /// Gets or sets the Month
            /// </summary>
            public String Month2
            {
                get { return _Month2; }
                set
                {
                    if (_Month2 == value) return;

                    _Month2 = value;
                    this.Notify("Month2");
                }
            }
            /// <summary>
            /// Gets or sets the CallPut
            /// </summary>
            public String CallPut2
            {
                get { return _CallPut2; }
                set
                {
                    if (_CallPut2 == value) return;

                    _CallPut2 = value;
                    this.Notify("CallPut2");
                }
            }
            /// <summary>
            /// Gets or sets the StrikePrice
            /// </summary>
            public String StrikePrice2
            {
                get { return _StrikePrice2; }
                set
                {
                    if (_StrikePrice2 == value) return;

                    _StrikePrice2 = value;
                    this.Notify("StrikePrice2");
                }
            }

            /// <summary>
            /// Gets or sets the OBSymbol
            /// </summary>
            public String OBSymbol
            {
                get { return _OBSymbol; }
                set
                {
                    if (_OBSymbol == value) return;

                    _OBSymbol = value;
                    this.Notify("OBSymbol");
                }
            }

            /// <summary>
            /// Gets or sets the value of the ColorProfit
            /// </summary>
            public Int32 ColorProfit
            {
                // ProcessData sets this to 0, 1 or 2 from the sign of the parsed profit.
                get { return _ColorProfit; }
                set
                {
                    if (_ColorProfit == value) return;

                    _ColorProfit = value;
                    this.Notify("ColorProfit");
                }
            }
            /// <summary>
            /// Gets or sets the value of the Color
            /// </summary>
            public Int32 ColorSide
            {
                // ProcessData always sets this together with ColorSide1, from the first leg's
                // buy/sell code.
                get { return _ColorSide; }
                set
                {
                    if (_ColorSide == value) return;

                    _ColorSide = value;
                    this.Notify("ColorSide");
                }
            }
            public Int32 ColorSide1
            {
                get { return _ColorSide1; }
                set
                {
                    if (_ColorSide1 == value) return;

                    _ColorSide1 = value;
                    this.Notify("ColorSide1");
                }
            }
            public Int32 ColorSide2
            {
                // Set from the second leg's buy/sell code: always in the TCore layout, and only
                // when SYMBOL2 is present in the Dcore layout.
                get { return _ColorSide2; }
                set
                {
                    if (_ColorSide2 == value) return;

                    _ColorSide2 = value;
                    this.Notify("ColorSide2");
                }
            }
            #endregion
        }

        /// <summary>
        /// Field positions in a TCore result line. There are 20 fields, which is why ProcessData
        /// requires at least 20 before reading one.
        /// </summary>
        private enum DATAINDEX : int
        {
            DATAINDEX_ORDERNO = 0,
            DATAINDEX_DEALDATE = 1,
            DATAINDEX_DEALTIME = 2,
            DATAINDEX_BS = 3,
            DATAINDEX_SYMBOL = 4,
            DATAINDEX_CP = 5,
            DATAINDEX_DATEMONTH = 6,
            DATAINDEX_STRIKEPRICE = 7,
            DATAINDEX_DEALQTY = 8,
            DATAINDEX_DEALPRICE = 9,
            DATAINDEX_PROFIT = 10,
            DATAINDEX_EXCHANGE = 11,
            DATAINDEX_FEE = 12,
            DATAINDEX_TAX = 13,
            DATAINDEX_OPENCLOSE = 14,
            DATAINDEX_BS2 = 15,
            DATAINDEX_SYMBOL2 = 16,
            DATAINDEX_CP2 = 17,
            DATAINDEX_DATEMONTH2 = 18,
            DATAINDEX_STRIKEPRICE2 = 19,
        }

        /// <summary>
        /// Field positions in a Dcore result line. The buy/sell and symbol fields for both legs
        /// come in adjacent pairs, and the call/put code and month are taken from the symbol
        /// itself.
        /// </summary>
        private enum DCoreDATAINDEX : int
        {
            DATAINDEX_ORDERNO = 0,
            DATAINDEX_DEALDATE = 1,
            DATAINDEX_DEALTIME = 2,
            DATAINDEX_BS1 = 3,
            DATAINDEX_BS2 = 4,
            DATAINDEX_SYMBOL1 = 5,
            DATAINDEX_SYMBOL2 = 6,
            DATAINDEX_DEALQTY = 7,
            DATAINDEX_DEALPRICE = 8,
            DATAINDEX_PROFIT = 9,
            DATAINDEX_EXCHANGE = 10,
            DATAINDEX_FEE = 11,
            DATAINDEX_TAX = 12,
            DATAINDEX_OPENCLOSE = 13,
            DATAINDEX_MAX = 14,
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Only the processing widget is released here, and only if a reply ever created it.
        /// </summary>
        public void Dispose()
        {
            if (widget_ProcessData != null)
            {
                widget_ProcessData.Dispose();
            }
        }

        #endregion
    }
}
