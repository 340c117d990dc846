/*
 * Sets up a WPF panel with two symbol legs (buy/sell, call/put, month and strike selectors),
 * strategy inputs and two data grids, and keeps its quote subscriptions in step with the strategy
 * rows. The constructor sizes and localizes the controls from app settings and resources, fixes
 * the retry count shown in the warning tab, and starts the quote connection on its own thread.
 * When the DataContext changes, the host Grid's string setting is parsed into an account lock
 * flag, an account mask and a position symbol. The account is then either applied at once or asked
 * for through framework messages. Entries in WidgetCheckUnSubQueue are consumed by doCheckUnsub,
 * which runs one CheckUnsub pass that unsubscribes each priced symbol that no row in
 * ConditionList1 and neither current leg symbol still uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using TCoreAPI;
using System.Threading;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Collections.Concurrent;

namespace TWConsecutive
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl, IDisposable
    {
        #region Logging

        /// <summary>
        /// 顯示Log
        /// </summary>
        /// <param name="status"></param>
        /// <param name="owner"></param>
        /// <param name="args"></param>
        private void SystemLogger(LogStatus status, Object owner, params string[] args)
        {
            // If Func.SystemLogger itself throws, the exception text goes to WriteLog instead,
            // tagged "SystemLogger", so a logging failure never escapes to the caller.
            try
            {
                // The args are joined with no separator and prefixed with the instance hash code.
                // For example, hash 1234 and args ("a", "b") give "[1234] ab".
                Func.SystemLogger(status, owner, "[" + TC_HashCode + "] " + string.Concat(args));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SystemLogger");
            }
        }
        #endregion Logging

        #region 變數宣告
        /// <summary>
        /// 是否初始化
        /// </summary>
        private bool m_isInit;

        /// <summary>
        /// Connection object for quotes. The constructor starts ConnectQuoteApi on a new thread
        /// only while this is null.
        /// </summary>
        private GarviRex.LormeLinAPIEx QuoteAPI;

        private bool isQuoteApiConnected;

        /// <summary>
        /// 訂閱symbol1
        /// </summary>
        private string m_symbol1 = "";

        /// <summary>
        /// 保存symbol1以顯示名稱
        /// </summary>
        private string m_symbolName1 = "";

        /// <summary>
        /// 訂閱方式，預設L1 2，L2為1
        /// </summary>
        private int m_nPriceType1 = 2;

        /// <summary>
        /// 訂閱symbol2
        /// </summary>
        private string m_symbol2 = "";

        /// <summary>
        /// 保存symbol2以顯示名稱
        /// </summary>
        private string m_symbolName2 = "";

        /// <summary>
        /// 訂閱方式，預設L1 2，L2為1
        /// </summary>
        private int m_nPriceType2 = 1;

        /// <summary>
        /// (1)用來判斷是否OnSymbolLookupUpdate,是的話，會被帶入Symbol2Changed事件的訂閱方式會是L2，如果(1)為False,OnSymbolLookupUpdate直接返回
        /// (2)用來判斷Symbol2Changed事件訂閱的方式是否是L2
        /// (3)用來判斷m_nPriceType1
        /// </summary>
        private bool isOnSymbolLookupUpdate;

        /// <summary>
        /// 暫存Symbol1最後成交價
        /// </summary>
        private long m_lLastPrice1 = long.MinValue;
        /// <summary>
        /// 暫存Symbol2最後成交價
        /// </summary>
        private long m_lLastPrice2 = long.MinValue;

        /// <summary>
        /// 暫存Symbol1 Bid價
        /// </summary>
        private long m_lBidPrice1 = long.MinValue;
        /// <summary>
        /// 暫存Symbol2 Bid價
        /// </summary>
        private long m_lBidPrice2 = long.MinValue;

        /// <summary>
        /// 暫存Symbol1 Ask價
        /// </summary>
        private long m_lAskPrice1 = long.MinValue;
        /// <summary>
        /// 暫存Symbol2 Ask價
        /// </summary>
        private long m_lAskPrice2 = long.MinValue;

        /// <summary>
        /// 判斷商品種類期貨、海外期貨、勞務選擇權、櫃買股票等
        /// </summary>
        private string m_classify;

        private string[] classifyAry;

        private bool isNightTime;

        List<string> list_strategy_symbol = new List<string>();


        # region Widget

        /// <summary>
        /// Widget的佇列
        /// </summary>
        ConcurrentQueue<string> WidgetUpdateStrategyPriceQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Widget的佇列
        /// </summary>
        ConcurrentQueue<string> WidgetCheckUnSubQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Widget的佇列
        /// </summary>
        ConcurrentQueue<TCoreAPI.DataObject> WidgetChangeSymbolOPT2Queue = new ConcurrentQueue<TCoreAPI.DataObject>();

        /// <summary>
        /// Widget策略的檢查logon後的佇列
        /// </summary>
        ConcurrentQueue<string> LoadStrategyQueue = new ConcurrentQueue<string>();

        #endregion Widget

        int m_nStrategyPriceType = 0;

        Guid guidStrategy;

        bool m_bUpdateStrategyPrice = false;

        int m_nUpdateStrategyPrice = 0;

        Widget_UpdateStrategyPrice widget_UpdateStrategyPrice;

        Widget_CheckUnSub widget_CheckUnSub;

        Widget_ChangeSymbolOPT2 widget_ChangeSymbolOPT2;

        Worker_LoadStrategy worker_LoadStrategy;

        /// <summary>
        /// 暫存TradingPrice
        /// </summary>
        private ConcurrentDictionary<string, long> m_dicUnderlyingTradingPrice = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// 暫存每筆策略最終送出去的價格，才能和成交價比對
        /// </summary>
        private Dictionary<string, string> m_dicUserKeyStrategyPrice = new Dictionary<string, string>();

        private ConcurrentQueue<string> ExecutionReportQueue = new ConcurrentQueue<string>();

        private TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;

        public TCTradeWrapperAPILib.ADIAccount selectedAccount;

        public string m_strSelectedAccMask;

        public ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> dict_AcctData = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();

        ConcurrentDictionary<string, List<string>> dict_userkey_report = new ConcurrentDictionary<string, List<string>>();

        ConcurrentDictionary<string, int> dict_userkey_NumberOfRetries = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dict_userkey_Times = new ConcurrentDictionary<string, int>();

        ConcurrentDictionary<string, int> dict_userkey_NumberOfRetries_0 = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> dict_userkey_Times_0 = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Replaced in the constructor by the configured TWConsecutive_RetriesTime plus one, or by
        /// 1 when that setting is not an integer. The default "100" therefore becomes 101.
        /// </summary>
        int m_iRetriesTime = 100;

        /// <summary>
        /// 字型大小
        /// </summary>
        public double dbFontsize = 13d;

        Worker_ExecutionReport worker_ExecutionReport;

        bool bDoneLoadReport = false;

        // The index to be frozen
        private int frozenColumnIndex = -1;

        bool IsEnableAccountOBType = false;

        List<string> listUpdateAcct = new List<string>();

        private bool isLoaded2 = false;

        bool IsPopup = false;

        bool IsDockLayoutChanging = false;

        int m_nDockLayoutChanging = 0;

        ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, int>> m_dicPositionKeyCumQty = new ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, int>>();

        ConcurrentDictionary<string, string> dict_userkey_price = new ConcurrentDictionary<string, string>();

        bool isStrategyChange = false;

        bool iscbMonthChange = false;

        /// <summary>
        /// array of 使用者在AddIn中的設定
        /// </summary>
        string[] Symbols;

        // 小帳號的組數
        const int nGroupNormalcount = 3;

        /// <summary>
        /// 欄位大小、位置等
        /// </summary>
        public string m_strColumnVisible;

        /// <summary>
        /// 欄位大小、位置等
        /// </summary>
        public string m_strColumnOrder;

        /// <summary>
        /// 欄位大小、位置等
        /// </summary>
        public string m_strColumnWidth;

        public Widget_ColumnSizeChange WiddgetColumnSizeChange;

        public ConcurrentQueue<string> WidgetColumnSizeChangeQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// 暫存訂閱報價數據
        /// </summary>
        public ConcurrentDictionary<string, priceData> dictPrice = new ConcurrentDictionary<string, priceData>();

        /// <summary>
        /// Symbol to Group Key Mapping
        /// </summary>
        public Dictionary<string, string> dict_SymbolToGroup = new Dictionary<string, string>();

        public Dictionary<string, string> dict_Calssification = new Dictionary<string, string>();

        private TCoreAPI.DataObject m_dataObj;

        /// <summary>
        /// Holds the SynchronizationContext of the thread that constructs the control, which is the
        /// dispatcher's context when the control is built on a WPF UI thread.
        /// </summary>
        private SynchronizationContext sync;

        /// <summary>
        /// 保存畫面上Tag的名稱，原本文字以做判斷
        /// </summary>
        public string m_strTCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();

        private string m_strUnderlying1 = "";
        private string m_strUnderlying2 = "";

        private string m_sInnerText = "";
        private string m_sOBText = "";
        private string m_sBothText = "";

        string m_sMyLayoutName = "";
        /// <summary>
        /// 特殊Layout 隱藏特定列
        /// dictVisibleLayout = ["OBLayoutVisible", "xxxx,xxxx,xxxx,xxxx"];
        /// dictVisibleLayout = ["InnerLayoutVisible", "xxxx,xxxx,xxxx,xxxx"];
        /// </summary>
        Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();

        string m_strSortGrid1Header = "";

        int m_intSortGrid1Count = 0;

        ListCollectionView m_listGrid1CollectionView = null;

        string m_strSortGrid2Header = "";

        int m_intSortGrid2Count = 0;

        ListCollectionView m_listGrid2CollectionView = null;
        #endregion 變數宣告

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControl1"/> class.
        /// </summary>
        public UserControl1()
        {
            // Must run first, because every named control used below is created by the XAML load.
            this.InitializeComponent();

            this.sync = SynchronizationContext.Current;

            // Subscribed in the constructor so that any DataContext assigned later runs the
            // settings parse in UserControl_DataContextChanged.
            DataContextChanged += new DependencyPropertyChangedEventHandler(UserControl_DataContextChanged);

            // Stored as a string so SystemLogger can put it in front of every message and tell
            // this instance's log lines from those of other instances.
            TC_HashCode = this.GetHashCode().ToString();

            string EnableFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", "0").ToString();
            // Only the exact value "1" turns on configurable sizes. Otherwise dbFontsize keeps its
            // field default of 13.
            if (EnableFontSize == "1")
            {
                // The value passed with the key is EnableFontSize, which can only be "1" inside
                // this branch. If that value comes back, the Small case is taken.
                string sFontSize = Func.GetAppGlobalPermanentData("FontSize", EnableFontSize).ToString();
                string sFontNumber = "13";

                // Codes "1", "2" and "3" pick the Small, Medium and Large common properties. Any
                // other code keeps "13".
                switch (sFontSize)
                {
                    case "1":
                        sFontNumber = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                        break;
                    case "2":
                        sFontNumber = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                        break;
                    case "3":
                        sFontNumber = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                        break;
                }
                // The chosen text is parsed as a double.
                double dbFontSize = double.Parse(sFontNumber);

                // Clamps the size to the range 8 to 30. For example, a configured "40" becomes 30
                // and "6" becomes 8.
                if (dbFontSize < 8)
                {
                    dbFontSize = 8;
                }
                else if (dbFontSize > 30)
                {
                    dbFontSize = 30;
                }
                dbFontsize = dbFontSize;
            }

            // Only the controls listed here get the size. Anything not named keeps its own font
            // size.
            btnAddStrategy.FontSize = dbFontsize;
            btnDelAllStrategy.FontSize = dbFontsize;
            btnDelStrategy.FontSize = dbFontsize;
            btnStart.FontSize = dbFontsize;
            btnStartAll.FontSize = dbFontsize;
            btnStop.FontSize = dbFontsize;
            btnStopAll.FontSize = dbFontsize;
            AccountSelector.FontSize = dbFontsize;
            cbBuySell1.FontSize = dbFontsize;
            cbBuySell2.FontSize = dbFontsize;
            cbCallPut1.FontSize = dbFontsize;
            cbCallPut2.FontSize = dbFontsize;
            cbMonth1.FontSize = dbFontsize;
            cbMonth2.FontSize = dbFontsize;
            cbPositionEffect.FontSize = dbFontsize;
            cbStrategy.FontSize = dbFontsize;
            cbStrategyCondition.FontSize = dbFontsize;
            cbStrike1.FontSize = dbFontsize;
            cbStrike2.FontSize = dbFontsize;
            cbSymbol.FontSize = dbFontsize;
            cbTimeInForce.FontSize = dbFontsize;
            tBlock00.FontSize = dbFontsize;
            tBlock13.FontSize = dbFontsize;
            tBlock14.FontSize = dbFontsize;
            tBlock16.FontSize = dbFontsize;
            tBlock17.FontSize = dbFontsize;
            tBlock18.FontSize = dbFontsize;
            tBlock25.FontSize = dbFontsize;
            tBlock26.FontSize = dbFontsize;
            tBlock27.FontSize = dbFontsize;
            tBlockPrice.FontSize = dbFontsize;
            tBlockTriggerWarning.FontSize = dbFontsize;
            tBoxPrice.FontSize = dbFontsize;
            tBoxVolume.FontSize = dbFontsize;
            tab1.FontSize = dbFontsize;
            tabItem1.FontSize = dbFontsize;
            dataGrid1.FontSize = dbFontsize;
            tabItem2.FontSize = dbFontsize;
            dataGrid2.FontSize = dbFontsize;
            tabItemWarning.FontSize = dbFontsize;
            chBoxMarket.FontSize = dbFontsize;

            // A missing resource converts to null, so the default foreground is kept. An
            // unparsable colour string makes ConvertFromString throw.
            string strFore = Convert.ToString(Func.GetResource("TWConsecutive.UserControl.Foreground", null));
            if (strFore != null && strFore != string.Empty)
            {
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(strFore));
            }
            // The check box gets its own clone of the control's current foreground brush, whether
            // or not the resource colour above was applied.
            chBoxMarket.Foreground = Foreground.Clone();

            // Each label's current XAML text is passed along with its resource key, so the text
            // the control already has goes into the lookup.
            string st = tBlock00.Text;
            tBlock00.Text = Func.GetResource("TWConsecutive.k00", st).ToString();
            // Combo items are localized by index, so each combo must hold at least the items
            // addressed here as ComboBoxItem objects: two for each buy/sell combo, five for
            // cbStrategy, three for cbPositionEffect and two for cbStrategyCondition.
            st = (cbBuySell1.Items[0] as ComboBoxItem).Content as string;
            (cbBuySell1.Items[0] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k01", st).ToString();
            st = (cbBuySell1.Items[1] as ComboBoxItem).Content as string;
            (cbBuySell1.Items[1] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k02", st).ToString();



            // Both buy/sell combos share keys k01 and k02, so the two legs show the same wording.
            st = (cbBuySell2.Items[0] as ComboBoxItem).Content as string;
            (cbBuySell2.Items[0] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k01", st).ToString();
            st = (cbBuySell2.Items[1] as ComboBoxItem).Content as string;
            (cbBuySell2.Items[1] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k02", st).ToString();


            // The five strategy choices map in order to keys k03 through k07.
            st = (cbStrategy.Items[0] as ComboBoxItem).Content as string;
            (cbStrategy.Items[0] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k03", st).ToString();
            st = (cbStrategy.Items[1] as ComboBoxItem).Content as string;
            (cbStrategy.Items[1] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k04", st).ToString();
            st = (cbStrategy.Items[2] as ComboBoxItem).Content as string;
            (cbStrategy.Items[2] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k05", st).ToString();
            st = (cbStrategy.Items[3] as ComboBoxItem).Content as string;
            (cbStrategy.Items[3] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k06", st).ToString();
            st = (cbStrategy.Items[4] as ComboBoxItem).Content as string;
            (cbStrategy.Items[4] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k07", st).ToString();


            // The three position-effect choices map in order to keys k08 through k10.
            st = (cbPositionEffect.Items[0] as ComboBoxItem).Content as string;
            (cbPositionEffect.Items[0] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k08", st).ToString();
            st = (cbPositionEffect.Items[1] as ComboBoxItem).Content as string;
            (cbPositionEffect.Items[1] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k09", st).ToString();
            st = (cbPositionEffect.Items[2] as ComboBoxItem).Content as string;
            (cbPositionEffect.Items[2] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k10", st).ToString();


            // Key k27 is used for tBlock27 ahead of the condition choices, which use k11 and k12.
            tBlock27.Text = Func.GetResource("TWConsecutive.k27", tBlock27.Text).ToString();
            st = (cbStrategyCondition.Items[0] as ComboBoxItem).Content as string;
            (cbStrategyCondition.Items[0] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k11", st).ToString();
            st = (cbStrategyCondition.Items[1] as ComboBoxItem).Content as string;
            (cbStrategyCondition.Items[1] as ComboBoxItem).Content = Func.GetResource("TWConsecutive.k12", st).ToString();


            // Labels and buttons map to keys k13 through k26, except that btnDelAllStrategy uses
            // "k20.1" beside btnDelStrategy's "k20".
            tBlock13.Text = Func.GetResource("TWConsecutive.k13", tBlock13.Text).ToString();
            tBlock14.Text = Func.GetResource("TWConsecutive.k14", tBlock14.Text).ToString();
            chBoxMarket.Content = Func.GetResource("TWConsecutive.k15", chBoxMarket.Content as string).ToString();
            tBlock16.Text = Func.GetResource("TWConsecutive.k16", tBlock16.Text).ToString();
            tBlock17.Text = Func.GetResource("TWConsecutive.k17", tBlock17.Text).ToString();
            tBlock18.Text = Func.GetResource("TWConsecutive.k18", tBlock18.Text).ToString();
            btnAddStrategy.Content = Func.GetResource("TWConsecutive.k19", btnAddStrategy.Content as string).ToString();
            btnDelStrategy.Content = Func.GetResource("TWConsecutive.k20", btnDelStrategy.Content as string).ToString();
            btnDelAllStrategy.Content = Func.GetResource("TWConsecutive.k20.1", btnDelAllStrategy.Content as string).ToString();
            btnStart.Content = Func.GetResource("TWConsecutive.k21", btnStart.Content as string).ToString();
            btnStop.Content = Func.GetResource("TWConsecutive.k22", btnStop.Content as string).ToString();
            btnStartAll.Content = Func.GetResource("TWConsecutive.k23", btnStartAll.Content as string).ToString();
            btnStopAll.Content = Func.GetResource("TWConsecutive.k24", btnStopAll.Content as string).ToString();
            tBlock25.Text = Func.GetResource("TWConsecutive.k25", tBlock25.Text).ToString();
            tBlock26.Text = Func.GetResource("TWConsecutive.k26", tBlock26.Text).ToString();
            tabItem1.Header = Func.GetResource("TWConsecutive.k28", tabItem1.Header as string).ToString();
            tabItem2.Header = Func.GetResource("TWConsecutive.k29", tabItem2.Header as string).ToString();
            // The warning tab is shown only when the property is exactly "1". The default "0" and
            // any other value collapse it.
            string sWarnTab = Func.GetAppCommonProperty("TWConsecutive_EnableWarningTab", "0").ToString();
            tabItemWarning.Visibility = (sWarnTab == "1") ? Visibility.Visible : Visibility.Collapsed;


            #region tab2 dataGrid2 Trigger Warning

            // The dataGrid2 columns must exist at indexes 0 to 5. Columns 0 to 3 use keys k00 to
            // k03, and columns 4 and 5 use k07 and k08.
            st = dataGrid2.Columns[0].Header as string;
            dataGrid2.Columns[0].Header = Func.GetResource("TWConsecutive.DataGrid.k00", st).ToString();
            st = dataGrid2.Columns[1].Header as string;
            dataGrid2.Columns[1].Header = Func.GetResource("TWConsecutive.DataGrid.k01", st).ToString();
            st = dataGrid2.Columns[2].Header as string;
            dataGrid2.Columns[2].Header = Func.GetResource("TWConsecutive.DataGrid.k02", st).ToString();
            st = dataGrid2.Columns[3].Header as string;
            dataGrid2.Columns[3].Header = Func.GetResource("TWConsecutive.DataGrid.k03", st).ToString();
            st = dataGrid2.Columns[4].Header as string;
            dataGrid2.Columns[4].Header = Func.GetResource("TWConsecutive.DataGrid.k07", st).ToString();
            st = dataGrid2.Columns[5].Header as string;
            dataGrid2.Columns[5].Header = Func.GetResource("TWConsecutive.DataGrid.k08", st).ToString();

            int result = 0;

            // For example, a setting of "5" gives 6 and "abc" gives 1. A negative integer is also
            // accepted and incremented as it is.
            m_iRetriesTime = (int.TryParse(Func.GetAppCommonProperty("TWConsecutive_RetriesTime", "100").ToString(), out result)) ? result + 1 : 1;

            // The warning text places m_iRetriesTime, already incremented, between resources k30
            // and k31, so the default setting shows 101.
            tBlockTriggerWarning.Text = Func.GetResource("TWConsecutive.k30", "").ToString() + m_iRetriesTime.ToString() + Func.GetResource("TWConsecutive.k31", "").ToString();
            #endregion


            // The connection runs on a new thread so the constructor does not wait for it. A new
            // Thread is a foreground thread by default, so it can keep the process alive until
            // ConnectQuoteApi returns.
            if (QuoteAPI == null)
            {
                new Thread(ConnectQuoteApi).Start();
            }


        }
        #region DataContext

        /// <summary>
        /// Set once in the constructor from GetHashCode and used only as the log prefix in
        /// SystemLogger.
        /// </summary>
        private string TC_HashCode { get; set; }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The settings come from the parent Grid's DataContext, not from the new value in
                // the event args. A parent that is not a Grid, or whose DataContext is null or not
                // a string, leaves everything unchanged.
                if (Parent != null && (Parent is Grid) && (Parent as Grid).DataContext != null)
                {
                    string s = (Parent as Grid).DataContext as string;
                    string accountMaskId = null;

                    if (s != null)
                    {
                        // Only the last '|' segment is used. For example, "X|True,ACC1,SYM" yields
                        // the segment "True,ACC1,SYM".
                        Symbols = s.Split('|');

                        if (Symbols.Length >= 0 && Symbols.Last().Contains(","))
                        {
                            // After this split, Symbols holds the comma-separated fields: index 0
                            // is the lock flag, 1 the account mask and 2 an optional position
                            // symbol.
                            Symbols = Symbols.Last().Split(',');

                            // The unlock branch is taken when the first field is exactly "False",
                            // compared case-sensitively, or when there are fewer than two fields.
                            // Any other flag, such as "True", locks the account.
                            if (Symbols[0] == "False" || Symbols.Count() < nGroupNormalcount - 1)
                            {
                                // In the unlocked state the user may change the account, so the
                                // selector stays enabled and the unlock image is shown.
                                btnLockAcc.Style = Func.GetResource("UnLockImageStyle", null) as Style;
                                accountMaskId = Symbols[1];

                                AccountSelector.IsEnabled = true;
                            }
                            else
                            {
                                // In the locked state the account comes only from the settings
                                // string, so the selector is disabled.
                                btnLockAcc.Style = Func.GetResource("LockImageStyle", null) as Style;
                                accountMaskId = Symbols[1];

                                AccountSelector.IsEnabled = false;
                            }

                            // A blank mask, such as in "True,,SYM", means the account must come
                            // from elsewhere.
                            if (string.IsNullOrWhiteSpace(accountMaskId))
                            {
                                // Registers for "DockTrader_SelectedAccount" before sending the
                                // request, so the reply message can reach this control.
                                Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
                                Func.SendMessage(this, MessageType.ThirdPartyOther, null, "DockTrader_RequestSelectedAccount");
                            }
                            else
                            {
                                // Feeds the stored mask through the same
                                // "DockTrader_SelectedAccount" message path a reply would take, so
                                // account selection works the same way in both cases.
                                OnFrameworkMessageEx(this, MessageType.ThirdPartyOther, accountMaskId, "DockTrader_SelectedAccount");

                                // A third field is needed for a position symbol. For example,
                                // "False,ACC1" selects ACC1 but shows no position symbol, while
                                // "True,ACC1,SYM" also calls ShowPositionSymbol("SYM").
                                if (Symbols.Count() > nGroupNormalcount - 1)
                                {
                                    ShowPositionSymbol(Symbols[2]);
                                }
                            }
                        }
                        else 
                        {
                            // A last segment without a comma, as in "A|B", carries no account, so
                            // the account is requested the same way as for a blank mask.
                            Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);
                            Func.SendMessage(this, MessageType.ThirdPartyOther, null, "DockTrader_RequestSelectedAccount");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during parsing or account setup is logged at Error level with its
                // stack trace rather than thrown to WPF.
                SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// The (object state) signature fits a timer or thread-pool callback.
        /// </summary>
        public void doCheckUnsub(Object state)
        {
            try
            {
                // A non-empty queue triggers exactly one pass no matter how many entries it holds,
                // so bursts of requests collapse into one CheckUnsub.
                if (WidgetCheckUnSubQueue.Count > 0)
                {
                    string m_strcheck;

                    // The empty loop body drains every queued entry. Their contents are discarded,
                    // because CheckUnsub scans the full state anyway. Entries added after the
                    // drain wait for the next call.
                    do
                    {
                    }
                    while (WidgetCheckUnSubQueue.TryDequeue(out m_strcheck));

                    // Runs only after the drain, so requests queued during the scan trigger
                    // another pass on the next call.
                    CheckUnsub();
                }
            }
            catch (Exception ex)
            {
                // Errors are written with WriteLog tagged "doCheckUnsub" and not rethrown, so a
                // failing pass does not stop later calls.
                WriteLog(string.Format("{0}", ex), true, "doCheckUnsub");
            }
        }

        /// <summary>
        /// Unsubscribes each symbol that has price data but is no longer referenced by a condition
        /// row or by the current leg inputs.
        /// </summary>
        private void CheckUnsub()
        {
            try
            {
                // Candidates are gathered first, and DoUnSubSymbol runs only after the scan of
                // dictPrice keys has finished.
                List<string> unsubList = new List<string>();
                bool isfind = false;

                // Each key starts as unused and is marked as found when any row matches.
                foreach (string skey in dictPrice.Keys)
                {
                    isfind = false;

                    foreach (ConditionRowData cd in ConditionList1)
                    {
                        // A key matches a row when it equals that row's SymbolID1 or SymbolID2,
                        // compared as exact, case-sensitive strings. The first match ends the
                        // inner loop.
                        if (cd.SymbolID1.Equals(skey) || cd.SymbolID2.Equals(skey))
                        {
                            isfind = true;
                            break;
                        }
                    }

                    // With no rows in ConditionList1, every priced symbol becomes a candidate.
                    if (!isfind) unsubList.Add(skey);
                }

                foreach (string sunsub in unsubList)
                {
                    // Symbols still held in m_symbol1 or m_symbol2 are kept. For example, with
                    // priced keys A, B and C, rows using A and B, and m_symbol1 equal to C,
                    // nothing is unsubscribed. If m_symbol1 is something else, C is unsubscribed.
                    if (!m_symbol1.Equals(sunsub) && !m_symbol2.Equals(sunsub))
                    {
                        DoUnSubSymbol(sunsub);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with WriteLog tagged "CheckUnsub" and not rethrown.
                WriteLog(string.Format("{0}", ex), true, "CheckUnsub");
            }
        }

        #endregion DataContext

    }
}
