/*
 * Implements a WPF user control for entering and listing touch-condition alert orders, with small
 * kernel32 INI-file helpers. The constructor fills the option combo boxes, applies the configured
 * font size, registers host messages, asks the host for the selected account and starts
 * ConnectClients on a new thread. On each Loaded event the control reads its account lock and
 * classifications once, resolves its layout name, and may queue an "Update" command for a worker
 * widget that refreshes the alert report. Unloaded saves alert files, unregisters messages,
 * disconnects on another thread and clears the shared dictionaries, but only once the control has
 * no parent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using I4Framework;
using TCTradeAdvAPILib;
using TCTradeWrapperAPILib;
using static I4Framework.Define;


namespace TWAlertOrder
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    public partial class TWAlertOrderControl : UserControl, IDisposable
    {
     

        /// <summary>
        /// Writes an entire section of an INI file in one call; SetLastError lets callers read the
        /// Win32 error through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WritePrivateProfileSection(
            [In] string section,
            [In] string lpString,
            [In] string filePath);
        /// <summary>
        /// The buffer is a raw IntPtr because the section comes back as null-separated key=value
        /// strings, and StringBuilder marshalling would stop at the first null.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern uint GetPrivateProfileSection(
             string section,
            IntPtr retVal,
            uint size,
             string filePath
            );
        /// <summary>
        /// Allocates an unmanaged buffer, fills it with the section and hands it to IntPtrToString,
        /// which frees it. The result keeps the null separators, so callers must split on '\0'. It
        /// is null when nothing was read.
        /// </summary>
        public string GetSection(string section, string path)
        {
            // The same size is passed as nSize; with the default ANSI marshalling one character is
            // one byte, so the counts match.
            uint MAX_BUFFER = 65535;
            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER);
            // The returned count excludes the final terminating null, so it can be used directly
            // as a string length.
            uint bytesReturned = GetPrivateProfileSection(section, pReturnedString, MAX_BUFFER, path);
            return IntPtrToString(pReturnedString, bytesReturned);
        }
        /// <summary>
        /// Takes ownership of the buffer and frees it on both branches, so it must run exactly once
        /// for each allocation made in GetSection.
        /// </summary>
        private string IntPtrToString(IntPtr pReturnedString, uint bytesReturned)
        {
            // Zero bytes means the section is missing or empty; the caller then gets null rather
            // than an empty string.
            if (bytesReturned == 0)
            {
                Marshal.FreeCoTaskMem(pReturnedString);
                return null;
            }
            else
            {
                // Reading exactly bytesReturned bytes keeps embedded nulls: a section holding a=1
                // and b=2 yields "a=1\0b=2", seven characters.
                string retVal = Marshal.PtrToStringAnsi(pReturnedString, (int)bytesReturned).ToString();
                Marshal.FreeCoTaskMem(pReturnedString);
                return retVal;
            }
        }
        /// <summary>
        /// Writes one key's value into a section of the given INI file.
        /// </summary>
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// The size argument should not exceed the StringBuilder's capacity, since the function
        /// writes up to that many characters into it.
        /// </summary>
        [DllImport("kernel32")]
        public static extern Int32 GetPrivateProfileString(string section,string key, string def,StringBuilder retVal, int size,string filePath);
        /// <summary>
        /// Byte-array overload; it returns the raw bytes, which keeps any null separators in the
        /// result.
        /// </summary>
        [DllImport("kernel32")]
        public static extern UInt32 GetPrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpDefault,
        [Out] byte[] lpReturnedString,
        UInt32 nSize,
        string lpFileName);

        /// <summary>
        /// Reads a key as an integer, returning nDefault when the key is absent.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);
        /// <summary>
        /// 使用者各帳號明細
        /// </summary>
        public ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();

        /// <summary>
        /// 帳號群組內的所有子帳戶
        /// </summary>
        public ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// 使用者各帳號
        /// </summary>
        public ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();

        #region Variable
        /// <summary>
        /// ****Q Api Object****
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// ****T Api Object****
        /// </summary>
        public TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// TradeAdvAPI
        /// </summary>
        public TCTradeAdvAPILib.TradeAdvAPI TradeAdvAPI;
        /// <summary>
        /// TradeAdvAPI Connect次數計算(coa)
        /// </summary>
        private int nTradeAdvAPIConnected;
        /// <summary>
        /// 設定帳號或portfolio是否可更改
        /// </summary>
        private string[] acclock;

        /// <summary>
        /// Set by the constructor: true only when the EnableAccountOBType global data equals "1".
        /// </summary>
        private bool bShowRegion;

        /// <summary>
        /// Guards the one-time setup in Loaded, which runs again each time the control is
        /// re-attached to the visual tree.
        /// </summary>
        private bool bFirstLoaded;
        /// <summary>
        /// True between Loaded and Unloaded.
        /// </summary>
        private bool isLoaded2;
        /// <summary>
        /// Read in Loaded: while true, a repeated Loaded does not queue a report refresh.
        /// </summary>
        private bool IsPopup;
        /// <summary>
        /// When this is still true at Unloaded, m_nDockLayoutChanging becomes 1 so the next Loaded
        /// skips its refresh. Loaded then resets both flags.
        /// </summary>
        private bool IsDockLayoutChanging;
        private int m_nDockLayoutChanging;
        public bool bCheckTheSameSymbol;
        private bool NeedloadSaveAlertData;
        /// <summary>
        /// All of these report dictionaries are keyed by string and are cleared on the dispatcher
        /// when the control is finally unloaded.
        /// </summary>
        private Dictionary<string, RPTExecutionReport> reportMap;
        private Dictionary<string, AlertReportData> dict_reportData;
        private Dictionary<string, AlertReportData> dict_alertData;
        private Dictionary<string, AlertReportData> dict_SaveData;
        private Dictionary<string, string> dict_HideReport;
        private ObservableCollection<AlertReportData> AlertReportDatas;
        private ObservableCollection<AlertReportData> AlertReportTriggeredDatas;
        /// <summary>
        /// While true, Loaded does not queue another update.
        /// </summary>
        private bool bAlertReportUpdating;
        /// <summary>
        /// Loaded starts or resumes the update worker only when this buffer holds entries.
        /// </summary>
        private List<AlertReportData> listAlertReportDataBuffer;
        public SymbolGroup BaseGroup;
        private bool bLoadAlertDataFile;
        /// <summary>
        /// Created lazily the first time Loaded needs a refresh; later refreshes call Resume on the
        /// same instance.
        /// </summary>
        private Widget_UpdateAlertReport widget_UpdateAlertReport;
        /// <summary>
        /// Set at the very end of Loaded, including the first run, and cleared in Unloaded.
        /// </summary>
        private bool m_bIsLoadedOver;
        /// <summary>
        /// Visibility-related state used together with widget_VisibleStatus and
        /// WidgetVisibleStatusQueue.
        /// </summary>
        private string m_strVisibleLayout;
        private Widget_VisibleStatus widget_VisibleStatus;
        /// <summary>
        /// Sort header name and click count, kept per grid together with that grid's collection
        /// view.
        /// </summary>
        private string m_strGridAlertSortHeader;
        private int m_intGridAlertSortCount;
        private ListCollectionView m_listGridAlertCollectionView;
        private string m_strGridAlertTriggeredSortHeader;
        private int m_intGridAlertTriggeredSortCount;
        private ListCollectionView m_listGridAlertTriggeredCollectionView;
        private AlertInfoView AlertInfoViewWindow;

        /// <summary>
        /// Initialized before the constructor body runs, because the constructor uses it to decide
        /// whether Button_AlertInfo is shown.
        /// </summary>
        public string m_strTCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
        private string MainAccount = "";
        #endregion

        #region 設定檔相關

        /// <summary>
        /// Holds the second comma-separated item of the parent's DataContext when the account is
        /// locked.
        /// </summary>
        private string strDockAccount = "";
        /// <summary>
        /// Resolved in Loaded from the visual tree or requested from the host; Loaded looks this
        /// name up in dictVisibleLayout to decide whether to refresh.
        /// </summary>
        private string m_sMyLayoutName = "";
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Key and value are the same string, one entry per comma-separated item of the control's
        /// Tag.
        /// </summary>
        public Dictionary<string, string> dict_Classification = new Dictionary<string, string>();
        private List<string> list_Classifications = new List<string>();
        private List<string> list_Group = new List<string>();
        /// <summary>
        /// Symbols
        /// </summary>
        public Dictionary<string, List<string>> dict_GroupToSymbol = new Dictionary<string, List<string>>();
        /// <summary>
        /// Symbol + Group
        /// </summary>
        public Dictionary<string, string> dict_SymbolToGroup = new Dictionary<string, string>();

        public string AlertDataFilePath = "";
        Dictionary<string, List<string>> dict_TouchSymbol2ReportId = new Dictionary<string, List<string>>();
        Dictionary<string, List<AlertReportData>> dict_TouchSymbol2SaveReportData = new Dictionary<string, List<AlertReportData>>();

        /// <summary>
        /// Commands for the update widget; Loaded enqueues "Update" before starting or resuming it.
        /// </summary>
        private ConcurrentQueue<string> WidgetUpdateAlertReportQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Command queue for widget_VisibleStatus.
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();

        private bool m_bVisibleStatus = true;

        #endregion

        #region 一般控件服務
        /// <summary>
        /// UserControl 型別的建構函式
        /// </summary>
        public TWAlertOrderControl()
        {
            //載入元件
            InitializeComponent();
            //監聽交易軟體元件傳遞的訊息
            I4Framework.Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);
            // These six layout messages are the same six that Unloaded unregisters when the
            // control is removed from its parent.
            I4Framework.Func.RegisterMessage(this, "DockTrader_Visible", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_Invisible", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);
            // Only these four system names show the alert info button; any other name collapses
            // it. Invoke runs synchronously on the application dispatcher.
            if (m_strTCSystemName.Equals("ICEDEV64") || m_strTCSystemName.Equals("ICEUAT64") || m_strTCSystemName.Equals("ML") || m_strTCSystemName.Equals("MLUAT"))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                  Button_AlertInfo.Visibility = Visibility.Visible;
                });
                
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Button_AlertInfo.Visibility = Visibility.Collapsed;
                });
            }
            //初始控件
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString()== "1")
            {
                // The setting "1", "2" or "3" selects the small, medium or large common property,
                // and "2" is used when the setting is absent.
                string strFontSize = I4Framework.Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                // double.TryParse writes 0 when parsing fails, so this 13 survives only when
                // strFontSize matches none of the three values.
                double dblFontSize = 13;

                if (strFontSize == "1")
                {
                    double.TryParse(I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dblFontSize);
                }
                else if (strFontSize == "2")
                {
                    double.TryParse(I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dblFontSize);
                }
                else if (strFontSize == "3")
                {
                    double.TryParse(I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dblFontSize);
                }
                // The size is copied to each named child explicitly, so a control added to the
                // layout needs its own line here.
                FontSize = dblFontSize;
                comboAccount.FontSize = dblFontSize;
                TextBlockTiTle.FontSize = dblFontSize;
                TextBlockTouch.FontSize = dblFontSize;
                TextBlockOrder.FontSize = dblFontSize;
                CheckBoxOrder.FontSize = dblFontSize;
                TextBlockField.FontSize = dblFontSize;
                ComboBoxField.FontSize = dblFontSize;
                ComboBoxCondition.FontSize = dblFontSize;
                TextBlockValue.FontSize = dblFontSize;
                TextBoxValue.FontSize = dblFontSize;
                TextBoxValueFraction.FontSize = dblFontSize;
                TextBoxValueDeno.FontSize = dblFontSize;
                CheckBoxSetSymbol.FontSize = dblFontSize;
                BtnBuy.FontSize = dblFontSize;
                BtnSell.FontSize = dblFontSize;
                TextBlockOrderType.FontSize = dblFontSize;
                ComboBoxOrderType.FontSize = dblFontSize;
                ComboBoxOpenClose.FontSize = dblFontSize;
                CheckBoxDayTrade.FontSize = dblFontSize;
                TextBlockQty.FontSize = dblFontSize;
                TextBlockPrice.FontSize = dblFontSize;
                Text_Price.FontSize = dblFontSize;
                Text_PriceFraction.FontSize = dblFontSize;
                TextBoxPriceDeno.FontSize = dblFontSize;
                ComboBoxPriceType.FontSize = dblFontSize;
                CheckBoxChase.FontSize = dblFontSize;
                TextBlockTick.FontSize = dblFontSize;
                btn_Add.FontSize = dblFontSize;
                btn_Modify.FontSize = dblFontSize;
                TextBoxWording1.FontSize = dblFontSize;
                TextBoxWording2.FontSize = dblFontSize;
                TextBoxWording3.FontSize = dblFontSize;
                dataGridAlert.FontSize = dblFontSize;
                dataGridAlertTriggered.FontSize = dblFontSize;
                TabCondition.FontSize = dblFontSize;
                TabTriggered.FontSize = dblFontSize;

            }
            // The order of Items.Add fixes each entry's index. The five fields and the five
            // conditions (greater than through less than) default to index 0. Text comes from
            // resources, with the literal as fallback.
            ComboBoxField.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchField.k1", "成交價").ToString());
            ComboBoxField.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchField.k2", "買價").ToString());
            ComboBoxField.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchField.k3", "賣價").ToString());
            ComboBoxField.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchField.k4", "單量").ToString());
            ComboBoxField.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchField.k5", "總量").ToString());
            ComboBoxField.SelectedIndex = 0;
            ComboBoxCondition.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchCondition.k1", "大於").ToString());
            ComboBoxCondition.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchCondition.k2", "大於等於").ToString());
            ComboBoxCondition.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchCondition.k3", "等於").ToString());
            ComboBoxCondition.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchCondition.k4", "小於等於").ToString());
            ComboBoxCondition.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TouchCondition.k5", "小於").ToString());
            ComboBoxCondition.SelectedIndex = 0;
            // Time-in-force choices; index 0, ROD, is selected by default.
            ComboBoxOrderType.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TimeInForceText.k1", "ROD").ToString());
            ComboBoxOrderType.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TimeInForceText.k2", "IOC").ToString());
            ComboBoxOrderType.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.TimeInForceText.k3", "IOC").ToString());
            ComboBoxOrderType.SelectedIndex = 0;
            // Price types: limit, market and ranged market, at indices 0 to 2.
            ComboBoxPriceType.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.OrderType.k1", "限價").ToString());
            ComboBoxPriceType.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.OrderType.k2", "市價").ToString());
            ComboBoxPriceType.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.OrderType.k3", "一定範圍市價").ToString());
            ComboBoxPriceType.SelectedIndex = 0;
            // The index does not follow the resource suffix: index 0 is key k4 (auto), index 1 is
            // k0 (new position) and index 2 is k1 (close).
            ComboBoxOpenClose.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.PositionEffect.k4", "自動").ToString());
            ComboBoxOpenClose.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.PositionEffect.k0", "新倉").ToString());
            ComboBoxOpenClose.Items.Add(I4Framework.Func.GetResource("TWAlertOrder.PositionEffect.k1", "平倉").ToString());
            ComboBoxOpenClose.SelectedIndex = 0;

            // Binding to the ObservableCollection makes accounts added to accountDataList appear
            // in the combo box without resetting ItemsSource.
            comboAccount.ItemsSource = accountDataList;
            //鎖control
            acclockimage.Style = I4Framework.Func.GetResource("UnLockImageStyle", null) as Style;
            acclockimage.MouseDown += new MouseButtonEventHandler(AccImg_MouseLeftButtonDown);
            ButtonSpinner_Price.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Price_Spin);
            ButtonSpinner_Price.PreviewMouseWheel += new MouseWheelEventHandler(ButtonSpinner_Price_PreviewMouseWheel);
            ButtonSpinner_PriceFraction.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_PriceFraction_Spin);
            ButtonSpinner_PriceFraction.PreviewMouseWheel += new MouseWheelEventHandler(ButtonSpinner_PriceFraction_PreviewMouseWheel);
            // Caps the quantity at 9999 whenever the value changes.
            intUpDown_Qty.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(Text_Qty_ValueChanged);
            //檢查是否顯示區域
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableAccountOBType", "", false).ToString() == "1")
            {
                bShowRegion = true;
            }
            else
            {
                bShowRegion = false;
            }

            // Both selectors get a reference back to this control; only the first is flagged as
            // the touch selector.
            this.FSelectorCtrl1.SetMainControl(this);
            this.FSelectorCtrl1.bTouch = true;
            this.FSelectorCtrl2.SetMainControl(this);


            dataGridAlert.MouseLeftButtonUp += new MouseButtonEventHandler(dataGridAlert_MouseLeftButtonUp);

            // The report collections are created here and cleared, not recreated, in Unloaded.
            this.listAlertReportDataBuffer = new List<AlertReportData>();
            this.dict_reportData = new Dictionary<string, AlertReportData>();
            this.dict_alertData = new Dictionary<string, AlertReportData>();
            this.dict_SaveData = new Dictionary<string, AlertReportData>();
            this.dict_HideReport = new Dictionary<string, string>();
            this.reportMap = new Dictionary<string, RPTExecutionReport>();
            this.AlertReportDatas = new ObservableCollection<AlertReportData>();
            this.AlertReportTriggeredDatas = new ObservableCollection<AlertReportData>();
            //監聽交易軟體元件傳遞的訊息
            I4Framework.Func.RegisterMessage(this, "I4_ChangeSymbol", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);
            I4Framework.Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
            //取得交易軟體當前選取帳號透過訊息
            I4Framework.Func.SendMessage(this, MessageType.Plugin, null, "DockTrader_RequestSelectedAccount");

            // ConnectClients runs on its own thread so the constructor does not wait on it. A new
            // Thread is a foreground thread by default.
            new Thread(ConnectClients).Start();
        }
        #region Option


        /// <summary>
        /// Clamps the quantity spinner: 12000 becomes 9999. Setting Value raises ValueChanged
        /// again, but 9999 is not greater than the limit, so the second call changes nothing. A
        /// null value fails the comparison and is left alone.
        /// </summary>
        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var val = this.intUpDown_Qty.Value;
            int controlMax = 9999;

            if (val > controlMax)
            {
                this.intUpDown_Qty.Value = 9999;
            }


        }
        #endregion

     

        /// <summary>
        /// Handles every attach to the visual tree. The first run does one-time setup; every run
        /// resets the layout-changing flags and resolves the layout name if it is still unknown.
        /// Errors are logged rather than rethrown.
        /// </summary>
        private void TWAlertOrderControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, new[] {
                    "[" + this.GetHashCode().ToString() + "]" + "[UserControl1_Loaded]"});

                isLoaded2 = true;
                if (!bFirstLoaded)
                {
                    // Set before the setup steps, so if a step throws, the setup is not retried on
                    // the next Loaded.
                    bFirstLoaded = true;
                    //設定帳號是否為可改變
                    string strUIDataContext = (this.Parent as Grid).DataContext as string;
                    if (!string.IsNullOrEmpty(strUIDataContext))
                    {
                        this.acclock = strUIDataContext.Split(',');
                        if (this.acclock[0] == "False" || this.acclock.Count() < 2)
                        {
                            this.acclockimage.Style = I4Framework.Func.GetResource("UnLockImageStyle", null) as Style;
                            this.comboAccount.IsEnabled = true;
                        }
                        else
                        {
                            this.acclockimage.Style = I4Framework.Func.GetResource("LockImageStyle", null) as Style;
                            this.strDockAccount = this.acclock[1];
                            this.comboAccount.IsEnabled = false;
                        }
                    }
                    //新增Classification
                    foreach (string strItem in this.Tag.ToString().Split(','))
                    {
                        dict_Classification[strItem] = strItem;
                    }
                    // Classifications can only be refreshed once the quote API object has been
                    // assigned.
                    if (this.QuoteAPI != null)
                    {
                        this.QuoteAPI_OnSymbolClassificationsUpdate();
                    }
                    // The refresh runs only when this control's layout name is recorded as
                    // visible.
                    if (isLoaded2 && dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
                    {
                        // Nothing is queued while an update is already running or when the buffer
                        // is empty. Otherwise the worker is created on first need and resumed
                        // afterwards.
                        if (!this.bAlertReportUpdating && listAlertReportDataBuffer.Count > 0)
                        {
                            WidgetUpdateAlertReportQueue.Enqueue("Update");
                            // 製作第二執行緒，更新AlertReport
                            if (widget_UpdateAlertReport == null)
                            {
                                widget_UpdateAlertReport = new Widget_UpdateAlertReport(this);
                                widget_UpdateAlertReport.Start();
                            }
                            else
                            {
                                widget_UpdateAlertReport.Resume();
                            }
                        }
                    }
                }
                else
                {
                    // Later Loaded events add two more conditions: skip the refresh while popped
                    // up, or when Unloaded marked a layout change with m_nDockLayoutChanging = 1.
                    if (!this.IsPopup && dictVisibleLayout.ContainsKey(this.m_sMyLayoutName) && this.m_nDockLayoutChanging != 1 && !this.bAlertReportUpdating && listAlertReportDataBuffer.Count > 0)
                    {
                        WidgetUpdateAlertReportQueue.Enqueue("Update");
                        if (widget_UpdateAlertReport == null)
                        {
                            widget_UpdateAlertReport = new Widget_UpdateAlertReport(this);
                            widget_UpdateAlertReport.Start();
                        }
                        else
                        {
                            widget_UpdateAlertReport.Resume();
                        }
                    }
                }
                // Cleared after use so that only the Loaded immediately following a layout change
                // is suppressed.
                this.m_nDockLayoutChanging = 0;//處理完清空
                this.IsDockLayoutChanging = false;
                // The name is looked up through the parent Grid, then that Grid's parent Control,
                // whose Tag holds another Grid whose Tag is the layout name. Any null along this
                // chain simply leaves the name empty.
                if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                {
                    //取得我的佈局名稱
                    var parent = this.Parent as Grid;
                    if (parent != null)
                    {
                        var mostInnerParent = (parent.Parent as Control)?.Tag as Grid;
                        if (mostInnerParent != null)
                        {
                            var layoutName = mostInnerParent.Tag as string;
                            if (layoutName != null) this.m_sMyLayoutName = layoutName;
                        }
                    }
                    if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                    {
                        // Fallback: ask the host, which answers through the registered
                        // DockTrader_SetLayoutName message.
                        Func.SendMessage(this, MessageType.Plugin, null, "DockTrader_GetLayoutName");
                    }
                }
                m_bIsLoadedOver = true;
            }
            catch (Exception ex)
            {
                // The managed thread id is logged with the message and stack trace to show which
                // thread failed.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] {
                    "(" +
                    Thread.CurrentThread.ManagedThreadId.ToString() + ") " +
                    ex.Message + Environment.NewLine +
                    ex.StackTrace});
            }
        }

        /// <summary>
        /// Runs on every detach. A layout shuffle only sets flags, while a detach with no parent
        /// triggers the full teardown. Errors are logged.
        /// </summary>
        private void TWAlertOrderControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, new[] { "[" + this.GetHashCode().ToString() + "]" + "[UserControl1_Unloaded]" });

                this.isLoaded2 = false;

                this.m_bIsLoadedOver = false;

                // Remembers that this detach came from a layout change, so the next Loaded skips
                // its refresh.
                if (this.IsDockLayoutChanging)
                {
                    this.m_nDockLayoutChanging = 1;
                }
                // A null parent means the control has been removed rather than moved, so only then
                // are files saved and resources released.
                if (this.Parent == null)
                {
                    // Runs before the dictionaries are cleared below, while the report data is
                    // still there to be written.
                    SaveAllAlertReportFile();
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_Visible");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");

                    // Disconnection runs on its own thread so the UI thread is not blocked while
                    // clients close.
                    new Thread(DisconnectClients).Start();

                    // At ContextIdle priority, clearing waits until the dispatcher has finished
                    // its higher-priority work. Any failure is only logged.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            accountMap.Clear();
                            dict_accountName.Clear();
                            dict_reportData.Clear();
                            dict_alertData.Clear();
                            dict_SaveData.Clear();
                            dict_HideReport.Clear();
                            reportMap.Clear();
                            AlertReportDatas.Clear();
                            AlertReportTriggeredDatas.Clear();
                            dict_TouchSymbol2ReportId.Clear();
                            dict_TouchSymbol2SaveReportData.Clear();
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.StackTrace });
            }
        }
        #endregion
    }
}
