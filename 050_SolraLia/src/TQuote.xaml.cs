/*
 * Shows an option quote board with a price grid between a call grid and a put grid, each bound to
 * its own ListCollectionView over an ObservableCollection. Quote values sit in dictionaries on the
 * parent control's mCommon object. A 100 ms thread-pool timer copies those values into the
 * OptionData rows the grids already display, so the bindings refresh without the lists being
 * rebuilt. The parent must be handed in through setUserControlhandle before bUpdateGrid is
 * switched on and before the shared scroll bar moves, because both paths read globalUserControl.
 * Vertical scrolling of the put grid drives a shared scroll bar that brings rows of the parent's
 * price grid into view. Horizontal scrolling of the put grid is copied to the call grid, either
 * mirrored or in the same direction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
namespace SolraLia
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl, IDisposable
    {
        /// <summary>
        /// Views over the price, call and put collections, in that order; each wraps an
        /// ObservableCollection created in the constructor and is the ItemsSource of its grid.
        /// </summary>
        public ListCollectionView view1, view2, view3;
        /// <summary>
        /// Shared by all instances: the constructor takes the current value as this instance's
        /// nLocalGroupCount and then increments it, so instances created one after another get 0,
        /// 1, 2 and so on.
        /// </summary>
        public static int nGroupCount = 0;
        public int nLocalGroupCount = 0;
        /// <summary>
        /// Parent control, set by setUserControlhandle; UpdateShowData and DGscrollBar_ValueChanged
        /// dereference it, so it must be set before either runs.
        /// </summary>
        UserControl1 globalUserControl;
        /// <summary>
        /// Horizontal sync mode read by scrollViewer_Put_ScrollChanged: "0" turns syncing off; "1"
        /// also pins the call grid to an end when the put grid reaches its right end; any other
        /// value syncs offsets without that end handling.
        /// </summary>
        public String ColumnSync = "1";
        /// <summary>
        /// "1" mirrors the put grid's horizontal offset onto the call grid; any other value copies
        /// the offset in the same direction.
        /// </summary>
        public String ColumnSymmetry = "1";
        /// <summary>
        /// Default font size applied to all three grids in the constructor.
        /// </summary>
        public int fontsize = 14;
        public String enddate = "";
        private String WatchlistMenuText = "";
        private String ListFilePath = "";
        /// <summary>
        /// Thread-pool timer that drives UpdateShowData; its callback does not run on the UI
        /// thread.
        /// </summary>
        public Timer tm_UpdateGrid;
        /// <summary>
        /// Gate for UpdateShowData; it is false after construction, so timer ticks do nothing until
        /// it is set to true elsewhere.
        /// </summary>
        public bool bUpdateGrid;
        /// <summary>
        /// Serializes UpdateShowData: System.Threading.Timer can start a new callback while an
        /// earlier one is still running if a copy takes longer than the 100 ms period.
        /// </summary>
        object lockerUpdateGrid = new object();
        private bool isLoaded = false;
        /// <summary>
        /// Market-price label text, read from resources in the constructor with a built-in
        /// fallback.
        /// </summary>
        public String strMarketPrice = "";
        public string SelectedSymbol = "";
        private List<string> RTDHeader = new List<string>();
        private List<string> RTDList = new List<string>();
        private Worker_SaveSetting worker_SaveSetting;
        /// <summary>
        /// Last seen ActualWidth of the call scroll viewer; it starts at 0, so the first size
        /// change that gives a nonzero width calls SetScrollBarVisibility.
        /// </summary>
        private double dbLastWidth;
        OptionData temp_option_data;

        //儲存設定的Queue
        private ConcurrentQueue<String> SaveSettongQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Guard for horizontal sync: the put handler clears it before moving the call viewer, and
        /// a dispatcher callback sets it again, so no second copy starts while the first is
        /// settling.
        /// </summary>
        private bool enableScrollSync = true;
        /// <summary>
        /// A fresh GUID per instance, so its value differs between any two TQuote controls.
        /// </summary>
        private string scrollGroup = Guid.NewGuid().ToString();
        private List<int> list_rtd_index = new List<int>();
        public bool first_time_quote_coming = true;
        public decimal old_target_price = -1;

        public ColumnSettingWindow setting_win;
        public bool noDisableCheckBox = false;

        private ScrollViewer _scrollViewer_Call;
        private ScrollViewer _scrollViewer_Price;
        private ScrollViewer _scrollViewer_Put;

        /// <summary>
        /// Win32 INI file functions from kernel32. GetPrivateProfileSectionNames fills the byte
        /// buffer with section names, each ending in a null character, with one extra null after
        /// the last, and returns the count of characters written. With no CharSet given, strings
        /// are marshaled as ANSI.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSectionNames")]
        private static extern int GetPrivateProfileSectionNames(byte[] retByte, int size, string filePath);
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Builds the three views and wires the mouse, scroll and size events. It reads localized
        /// texts and the watch list path, registers for framework messages, starts the update timer
        /// and hides placeholder columns. The timer ticks from the start, but they stay idle
        /// because bUpdateGrid is false.
        /// </summary>
        public TQuote()
        {
            InitializeComponent();
            
            // Reads the shared counter before incrementing it, so the first control gets 0.
            nLocalGroupCount = nGroupCount++;
            dataGrid_Price.FontSize = fontsize;
            dataGrid_Call.FontSize = fontsize;
            dataGrid_Put.FontSize = fontsize;

            view1 = new ListCollectionView(new System.Collections.ObjectModel.ObservableCollection<PriceData>());
            dataGrid_Price.ItemsSource = view1;
            // The price grid alone gets an EndDateData object as its DataContext, apart from its
            // item source.
            dataGrid_Price.DataContext = new EndDateData();

            view2 = new ListCollectionView(new System.Collections.ObjectModel.ObservableCollection<OptionData>());
            dataGrid_Call.ItemsSource = view2;

            view3 = new ListCollectionView(new System.Collections.ObjectModel.ObservableCollection<OptionData>());
            dataGrid_Put.ItemsSource = view3;

            // Both borders share one left-click handler, which can tell them apart through its
            // sender argument.
            border_Call.MouseLeftButtonDown += new MouseButtonEventHandler(border_CallPut_MouseLeftButtonDown);
            border_Put.MouseLeftButtonDown += new MouseButtonEventHandler(border_CallPut_MouseLeftButtonDown);

            // Button-up events get one handler per grid, so each grid's clicks reach their own
            // method.
            dataGrid_Price.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_Price_MouseLeftButtonUp);
            dataGrid_Call.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_Call_MouseLeftButtonUp);
            dataGrid_Put.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_Put_MouseLeftButtonUp);

            dataGrid_Price.MouseRightButtonUp += new MouseButtonEventHandler(dataGrid_Price_MouseRightButtonUp);
            dataGrid_Call.MouseRightButtonUp += new MouseButtonEventHandler(dataGrid_Call_MouseRightButtonUp);
            dataGrid_Put.MouseRightButtonUp += new MouseButtonEventHandler(dataGrid_Put_MouseRightButtonUp);
            dataGrid_Call.MouseDoubleClick += new MouseButtonEventHandler(CallDataGrid_MouseDoubleClick);
            dataGrid_Put.MouseDoubleClick += new MouseButtonEventHandler(PutDataGrid_MouseDoubleClick);
            // Only the call and put viewers are watched for scrolling; the price grid is moved
            // through DGscrollBar instead.
            scrollViewer_Call.ScrollChanged += scrollViewer_Call_ScrollChanged;
            scrollViewer_Put.ScrollChanged += scrollViewer_Put_ScrollChanged;

            DGscrollBar.ValueChanged += DGscrollBar_ValueChanged;
            this.SizeChanged += TQuote_SizeChanged;
            this.Loaded += new RoutedEventHandler(TQuote_Loaded);

            // Each lookup takes a fallback as its second argument, used when nothing is stored:
            // the market-price label, and a semicolon-separated list of three watch list group
            // names.
            strMarketPrice = I4Framework.Func.GetResource("OptionTQuote.k03402", "市價").ToString();
            WatchlistMenuText = I4Framework.Func.GetAppCommonProperty("TWWatchList_GroupCombo", "我的自選1;我的自選2;我的自選3").ToString();
            // Prefers the UTF-8 watch list file and falls back to the other file name only when
            // the first does not exist.
            ListFilePath = I4Framework.Prop.AppUsersRootPath + "TWWatchList_utf8.ini";
            if (!System.IO.File.Exists(ListFilePath))
            {
                ListFilePath = I4Framework.Prop.AppUsersRootPath + "TWWatchList.ini";
            }
            
            // Subscribes this control to the named framework messages. The per-parent column
            // show/hide message is added later in setUserControlhandle, because its name needs the
            // parent's hash code.
            I4Framework.Func.RegisterMessage(this, "OptionTrader_UnSubSymbols", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_SetATM", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeBarValue", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ClearBarValue", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeStrikePriceSort", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeFontSize", false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_UpdatePosition", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ResetToDefault", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeHeaderEndDate", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_TQuoteClassificationsUpdate", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeExchange", false);

            bUpdateGrid = false;
            if (tm_UpdateGrid == null)
            {
                // Due time 0 and period 100 ms: the first tick comes at once, then about ten per
                // second.
                tm_UpdateGrid = new Timer(UpdateShowData, null, 0, 100);
            }
            // RTD lists are set up only when the global permanent setting EnableRTD is exactly
            // "1"; its fallback value is "0".
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableRTD", "0", false).ToString() == "1")
            {
                SetRTDToList(false);
                SetRTDMap();
            }
            // Collapses every call column whose header text contains "null", so such columns never
            // show; the loop below repeats this for the put grid.
            for (int i = 0; i < dataGrid_Call.Columns.Count; i++)
            {
                if (dataGrid_Call.Columns[i].Header.ToString().Contains("null"))
                {
                    dataGrid_Call.Columns[i].Visibility = Visibility.Collapsed;
                }
            }

            for (int i = 0; i < dataGrid_Put.Columns.Count; i++)
            {
                if (dataGrid_Put.Columns[i].Header.ToString().Contains("null"))
                {
                    dataGrid_Put.Columns[i].Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Turns a move of the shared scroll bar into a ScrollIntoView call on the parent's price
        /// grid. Dif is the call grid's item count minus the bar's Maximum, and it serves as the
        /// page size. Example: 50 call rows and Maximum 40 give Dif 10, LargeChange 10 and
        /// ViewportSize 10. Moving down to 20 brings item 29 (20 + 10 - 1) into view, the last row
        /// of the page, while moving up to 20 brings item 20, the first row.
        /// </summary>
        private void DGscrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips events where the value did not change.
            if (e.NewValue.Equals(e.OldValue))
            {
                return;
            }

            int Dif = dataGrid_Call.Items.Count - (int)DGscrollBar.Maximum;

            DGscrollBar.LargeChange = Dif;
            // Integer division truncates: a Maximum of 42 gives a viewport of 10.
            DGscrollBar.ViewportSize = (int)DGscrollBar.Maximum / 4;

            // Acts only when the new value is a valid index into view1; a value at or past the end
            // leaves the price grid where it is.
            if (view1.Count > (int)e.NewValue)
            {
                // Moving down targets the bottom row of the new page and moving up the top row, so
                // the price grid scrolls just far enough to show that edge.
                if (e.NewValue > e.OldValue)
                {
                    globalUserControl.TQuoteControl.dataGrid_Price.ScrollIntoView(view1.GetItemAt((int)e.NewValue + Dif - 1));
                }
                else
                {
                    globalUserControl.TQuoteControl.dataGrid_Price.ScrollIntoView(view1.GetItemAt((int)e.NewValue));
                }
            }
        }

        /// <summary>
        /// Stores the parent and registers for a column show/hide message whose name ends with the
        /// parent's hash code, so the message name differs for each parent. Call it once after
        /// construction, before bUpdateGrid is set or the scroll bar moves.
        /// </summary>
        public void setUserControlhandle(UserControl1 input)
        {
            globalUserControl = input;
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode().ToString(), false);
        }

        #region UpdateGrid use real-time item setter

        /// <summary>
        /// 更新Option報價
        /// </summary>
        public void UpdateShowData(object state)
        {
            // Timer callback. While bUpdateGrid is true, it copies every quote, price, Greek and
            // color field from the parent's tempkeep dictionaries into the OptionData objects the
            // grids already display, matched by decimal key. The bound objects are updated in
            // place rather than replaced, so the views keep their rows. Any exception, such as an
            // unset parent, is logged, the rest of the tick is skipped, and the next tick tries
            // again.
            try
            {
                if (bUpdateGrid)
                {
                    // Holds lockerUpdateGrid for the whole copy, so overlapping ticks run one at a
                    // time.
                    lock (lockerUpdateGrid)
                    {
                        // Keys come from the call UpdateQuote dictionary; each key is then read
                        // from both dict_optionDatas_call and the call tempkeep dictionary, so
                        // every pending key is expected in both.
                        foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_call_UpdateQuote.Keys)
                        {
                            OptionData to_option_data = globalUserControl.mCommon.dict_optionDatas_call[key];
                            to_option_data.ProductStatus = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ProductStatus;
                            to_option_data.IntProductStatus = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].IntProductStatus;
                            to_option_data.Ask = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Ask;
                            to_option_data.Bid = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Bid;
                            to_option_data.TradingPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradingPrice;
                            to_option_data.ReferencePrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ReferencePrice;
                            to_option_data.OpeningPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].OpeningPrice;
                            to_option_data.HighPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].HighPrice;
                            to_option_data.LowPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].LowPrice;
                            to_option_data.YClosedPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].YClosedPrice;
                            to_option_data.UpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].UpperLimitPrice;
                            to_option_data.LowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].LowerLimitPrice;
                            to_option_data.TradeQuantity = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradeQuantity;
                            to_option_data.TradeVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradeVolume;
                            to_option_data.YTradeVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].YTradeVolume;
                            to_option_data.Change = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Change;
                            to_option_data.ChangePercent = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ChangePercent;
                            to_option_data.OpenInterest = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].OpenInterest;
                            to_option_data.YOpenInterest = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].YOpenInterest;
                            to_option_data.SettlementPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SettlementPrice;
                            to_option_data.UpdateTime = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].UpdateTime;
                            to_option_data.ColorChange = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorChange;
                            to_option_data.ColorSettlement = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorSettlement;
                            to_option_data.ColorOpeningPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorOpeningPrice;
                            to_option_data.ColorHighPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorHighPrice;
                            to_option_data.ColorLowPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorLowPrice;
                            to_option_data.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorLowerLimitPrice;
                            to_option_data.ColorYClosedPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorYClosedPrice;
                            to_option_data.ColorUpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorUpperLimitPrice;
                            to_option_data.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorLowerLimitPrice;
                            to_option_data.SecurityName = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SecurityName;
                            to_option_data.Month = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Month;
                            to_option_data.CallPut = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].CallPut;
                            to_option_data.BidVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BidVolume;
                            to_option_data.AskVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].AskVolume;
                            to_option_data.TradeSymbol = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradeSymbol;
                            to_option_data.SetPRIADJ = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SetPRIADJ;
                            to_option_data.BarValue = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BarValue;
                            to_option_data.Leverage = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Leverage;
                            to_option_data.RealLeverage = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].RealLeverage;
                            to_option_data.PremiumRate = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].PremiumRate;
                            to_option_data.BreakEvenRate = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BreakEvenRate;
                            to_option_data.SellNakedRate = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SellNakedRate;
                            to_option_data.HV20 = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].HV20;
                            to_option_data.IV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].IV;
                            to_option_data.Delta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Delta;
                            to_option_data.Gamma = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Gamma;
                            to_option_data.Theta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Theta;
                            to_option_data.Vega = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Vega;
                            to_option_data.Rho = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Rho;
                            to_option_data.Theory = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Theory;
                            to_option_data.TimeValue = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TimeValue;
                            to_option_data.InnerValue = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].InnerValue;
                            to_option_data.BIV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BIV;
                            to_option_data.SIV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SIV;
                            to_option_data.PreIV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].PreIV;
                            to_option_data.Margin = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Margin;
                            to_option_data.IVChange = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].IVChange;
                            to_option_data.ColorDelta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorDelta;
                            to_option_data.ColorGamma = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorGamma;
                            to_option_data.ColorTheta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorTheta;
                            to_option_data.ColorVega = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorVega;
                            to_option_data.ColorRho = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorRho;
                        }
                        // Empties the pending call keys, so the next tick copies only the keys
                        // added after this point.
                        globalUserControl.mCommon.dict_optionDatas_call_UpdateQuote.Clear();

                        // The put pass walks the keys of the put tempkeep dictionary and copies
                        // the same set of fields into the matching dict_optionDatas_put entries.
                        foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_put_tempkeep.Keys)
                        {
                            OptionData to_option_data = globalUserControl.mCommon.dict_optionDatas_put[key];
                            to_option_data.ProductStatus = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ProductStatus;
                            to_option_data.IntProductStatus = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].IntProductStatus;
                            to_option_data.Ask = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Ask;
                            to_option_data.Bid = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Bid;
                            to_option_data.TradingPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradingPrice;
                            to_option_data.ReferencePrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ReferencePrice;
                            to_option_data.OpeningPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].OpeningPrice;
                            to_option_data.HighPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].HighPrice;
                            to_option_data.LowPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].LowPrice;
                            to_option_data.YClosedPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].YClosedPrice;
                            to_option_data.UpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].UpperLimitPrice;
                            to_option_data.LowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].LowerLimitPrice;
                            to_option_data.TradeQuantity = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradeQuantity;
                            to_option_data.TradeVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradeVolume;
                            to_option_data.YTradeVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].YTradeVolume;
                            to_option_data.Change = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Change;
                            to_option_data.ChangePercent = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ChangePercent;
                            to_option_data.OpenInterest = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].OpenInterest;
                            to_option_data.YOpenInterest = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].YOpenInterest;
                            to_option_data.SettlementPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SettlementPrice;
                            to_option_data.UpdateTime = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].UpdateTime;
                            to_option_data.ColorChange = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorChange;
                            to_option_data.ColorSettlement = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorSettlement;
                            to_option_data.ColorOpeningPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorOpeningPrice;
                            to_option_data.ColorHighPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorHighPrice;
                            to_option_data.ColorLowPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorLowPrice;
                            to_option_data.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorLowerLimitPrice;
                            to_option_data.ColorYClosedPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorYClosedPrice;
                            to_option_data.ColorUpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorUpperLimitPrice;
                            to_option_data.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorLowerLimitPrice;
                            to_option_data.SecurityName = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SecurityName;
                            to_option_data.Month = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Month;
                            to_option_data.CallPut = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].CallPut;
                            to_option_data.BidVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BidVolume;
                            to_option_data.AskVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].AskVolume;
                            to_option_data.TradeSymbol = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradeSymbol;
                            to_option_data.SetPRIADJ = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SetPRIADJ;
                            to_option_data.BarValue = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BarValue;
                            to_option_data.Leverage = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Leverage;
                            to_option_data.RealLeverage = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].RealLeverage;
                            to_option_data.PremiumRate = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].PremiumRate;
                            to_option_data.BreakEvenRate = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BreakEvenRate;
                            to_option_data.SellNakedRate = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SellNakedRate;
                            to_option_data.HV20 = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].HV20;
                            to_option_data.IV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].IV;
                            to_option_data.Delta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Delta;
                            to_option_data.Gamma = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Gamma;
                            to_option_data.Theta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Theta;
                            to_option_data.Vega = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Vega;
                            to_option_data.Rho = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Rho;
                            to_option_data.Theory = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Theory;
                            to_option_data.TimeValue = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TimeValue;
                            to_option_data.InnerValue = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].InnerValue;
                            to_option_data.BIV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BIV;
                            to_option_data.SIV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SIV;
                            to_option_data.PreIV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].PreIV;
                            to_option_data.Margin = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Margin;
                            to_option_data.IVChange = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].IVChange;
                            to_option_data.ColorDelta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorDelta;
                            to_option_data.ColorGamma = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorGamma;
                            to_option_data.ColorTheta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorTheta;
                            to_option_data.ColorVega = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorVega;
                            to_option_data.ColorRho = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorRho;
                        }
                        // Empties the pending put key list, as the call list was emptied above.
                        globalUserControl.mCommon.dict_optionDatas_put_UpdateQuote.Clear();

                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace at error level; the timer keeps running.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.msg_error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算中間價
        /// </summary>
        private String CalcMidPrice(String Symbol, String Bid, String Ask, String TradingPrice)
        {
            // Returns, as a string, a price near the bid/ask midpoint, picking between candidates
            // from GetPriceByTick by their distance to the trading price. It returns "-" when an
            // exception occurs or no branch sets a result.
            String Result = "-";
            try
            {
                Decimal MarketPrice = 0;
                Decimal AskPrice = 0;
                Decimal BidPrice = 0;
                Decimal TargetPrice = 0;
                // All three inputs go through ConvertToTrade and the same divisor, so they share
                // one scale and can be compared directly.
                MarketPrice = (Decimal)TCoreAPI.Util.ConvertToTrade(Symbol, TradingPrice) / 10000000000;
                BidPrice = (Decimal)TCoreAPI.Util.ConvertToTrade(Symbol, Bid) / 10000000000;
                AskPrice = (Decimal)TCoreAPI.Util.ConvertToTrade(Symbol, Ask) / 10000000000;
                // Midpoint; for example, Bid 10 and Ask 10.5 give 10.25.
                TargetPrice = (AskPrice + BidPrice) / 2;

                // GetTickSize stays 0 when the instrument's tick size text does not parse. Only a
                // warning is logged, and the divisions below then throw DivideByZeroException,
                // which the catch turns into the "-" result.
                Decimal GetTickSize = 0;
                String temptickSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                if (Decimal.TryParse(temptickSize, out GetTickSize))
                {
                    Decimal.TryParse(temptickSize, out GetTickSize);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.msg_warn, this, "TickSize error!! symbol=" + Symbol);
                }

                // Tick counts by truncating division. With Bid 10, Ask 10.5 and tick size 0.5,
                // TargetPrice 10.25 gives AddTick 20 and BidTick 20, so FirstGuess is 0.
                int AddTick = (int)(TargetPrice / GetTickSize);
                int BidTick = (int)(BidPrice / GetTickSize);

                Decimal pplus = 0;
                Decimal pminus = 0;
                Decimal getpplus = 0;
                Decimal getpminus = 0;

                int FirstGuess = AddTick - BidTick;
                int j = 0;
                // Each pass asks GetPriceByTick for two neighbouring candidates from BidPrice, at
                // FirstGuess and FirstGuess + 1 ticks, and stops as soon as a branch picks a
                // result.
                do
                {
                    j++;
                    pplus = TCoreAPI.Util.GetPriceByTick(Symbol, BidPrice, FirstGuess);
                    pminus = TCoreAPI.Util.GetPriceByTick(Symbol, BidPrice, FirstGuess + 1);
                    // A candidate exactly equal to the midpoint is returned as the midpoint
                    // itself.
                    if (pplus == TargetPrice)
                    {
                        Result = TargetPrice.ToString();
                        break;
                    }
                    else if (pminus == TargetPrice)
                    {
                        Result = TargetPrice.ToString();
                        break;
                    }
                    else if (pplus > TargetPrice)
                    {
                        getpplus = Math.Abs(BidPrice - MarketPrice);
                        getpminus = Math.Abs(pplus - MarketPrice);
                        if (getpplus > getpminus)
                        {
                            Result = pplus.ToString();
                            break;
                        }
                        else if (getpplus < getpminus)
                        {
                            Result = BidPrice.ToString();
                            break;
                        }
                        else
                        {
                            Result = BidPrice.ToString();
                            break;
                        }
                    }
                    else if (pminus < TargetPrice)
                    {
                        getpplus = Math.Abs(AskPrice - MarketPrice);
                        getpminus = Math.Abs(pminus - MarketPrice);
                        if (getpplus > getpminus)
                        {
                            Result = pminus.ToString();
                            break;
                        }
                        else if (getpplus < getpminus)
                        {
                            Result = AskPrice.ToString();
                            break;
                        }
                        else
                        {
                            Result = AskPrice.ToString();
                            break;
                        }
                    }
                    else if (pplus < TargetPrice && pminus > TargetPrice)
                    {
                        getpplus = Math.Abs(pplus - MarketPrice);
                        getpminus = Math.Abs(pminus - MarketPrice);
                        if (getpplus > getpminus)
                        {
                            Result = pminus.ToString();
                            break;
                        }
                        else if (getpplus < getpminus)
                        {
                            Result = pplus.ToString();
                            break;
                        }
                        else  //getpplus == getpminus, choose pplus
                        {
                            Result = pplus.ToString();
                            break;
                        }
                    }
                    FirstGuess = FirstGuess + 1;

                } while (!(pplus > AskPrice || j >= 10));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.msg_error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // The result is a decimal formatted with the current culture, or "-".
            return Result;
        }

        private void CallDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void PutDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Defers the width check to ApplicationIdle priority, so the layout triggered by the size
        /// change has finished and ActualWidth holds the new value. SetScrollBarVisibility runs
        /// only when the call viewer's width differs from the last one recorded, so height-only
        /// changes do nothing.
        /// </summary>
        private void TQuote_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                 new ThreadStart(() =>
                 {
                     try
                     {
                         if (!dbLastWidth.Equals(scrollViewer_Call.ActualWidth))
                         {
                             dbLastWidth = scrollViewer_Call.ActualWidth;
                             SetScrollBarVisibility();
                         }
                     }
                     catch (Exception ex)
                     {
                         I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.msg_error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                     }
                 }));
        }

        /// <summary>
        /// Handles scrolling of the put grid. A vertical move sets the shared scroll bar's range
        /// and position, which raises DGscrollBar_ValueChanged. A horizontal move is copied to the
        /// call viewer according to ColumnSync and ColumnSymmetry.
        /// </summary>
        private void scrollViewer_Put_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (!e.VerticalChange.Equals(0))
                {
                    // Maximum is set before Value, so the new offset is not coerced down to an
                    // older, smaller range.
                    DGscrollBar.Maximum = ((ScrollViewer)e.OriginalSource).ScrollableHeight;
                    DGscrollBar.Value = e.VerticalOffset;
                }
                // The sync checks come after the vertical update, so vertical tracking still works
                // when horizontal sync is off.
                if (ColumnSync == "0") { return; } //不同步
                if (e.HorizontalChange.Equals(0)) { return; }
                // Skips the copy while enableScrollSync is false, which it is between a sync below
                // and the dispatcher callback that resets it.
                if (!enableScrollSync) { return; }
                enableScrollSync = false;
                // Mirrored: the call offset is the call viewer's scrollable width minus the put
                // offset. Example: call ScrollableWidth 300 and put offset 100 give a call offset
                // of 200; a put offset of 0 puts the call grid at its right end.
                if (ColumnSymmetry == "1") //鏡像
                {
                    if (ColumnSync == "1") //固定行
                    {
                        // When the put viewer is exactly at its right end, the call viewer goes to
                        // its left end rather than to a computed offset, which keeps the ends
                        // paired even when the two viewers' scrollable widths differ.
                        if (scrollViewer_Put.ScrollableWidth.Equals(e.HorizontalOffset))
                        {
                            scrollViewer_Call.ScrollToLeftEnd();
                        }
                        else
                        {
                            scrollViewer_Call.ScrollToHorizontalOffset(scrollViewer_Call.ScrollableWidth - e.HorizontalOffset);
                        }
                    }
                    else
                    {
                        scrollViewer_Call.ScrollToHorizontalOffset(scrollViewer_Call.ScrollableWidth - e.HorizontalOffset);
                    }
                }
                else //同向
                {
                    // Same direction: the put offset is copied as is, but at the put viewer's
                    // right end the call viewer is sent to its own right end, which a copied
                    // offset would not reach if the call side is wider.
                    if (ColumnSync == "1") //固定行
                    {
                        if (scrollViewer_Put.ScrollableWidth.Equals(e.HorizontalOffset))
                        {
                            scrollViewer_Call.ScrollToRightEnd();
                        }
                        else
                        {
                            scrollViewer_Call.ScrollToHorizontalOffset(e.HorizontalOffset);
                        }
                    }
                    else
                    {
                        scrollViewer_Call.ScrollToHorizontalOffset(e.HorizontalOffset);
                    }
                }
                // Re-enables syncing in a callback queued at Loaded priority. The dispatcher runs
                // that priority after layout work at Render priority, so a ScrollChanged raised by
                // moving the call viewer arrives while the guard is still off.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            enableScrollSync = true;
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.msg_error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.msg_error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
