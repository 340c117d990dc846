/*
 * A WPF options board that shows four grids (strike prices, calls, puts and call/put
 * combinations), each bound to its own ListCollectionView over an observable collection. The
 * constructor wires the grid and border events, reads saved settings, makes sure a per-user
 * watchlist file exists, registers for the trader's named messages, and starts a 100 ms timer. On
 * each tick UpdateData copies the latest quote values from the host's temporary dictionaries into
 * the bound row objects, and it also works out the combination rows from the call and put quotes.
 * setUserControlhandle must supply the host before a tick finds bUpdateGrid set, because
 * UpdateData reads all its data through that host. CalcMidPrice turns a bid/ask pair into a price
 * on the instrument's tick grid, choosing the one nearest the last trade.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;

namespace RenteTo
{
    /// <summary>
    ///     Binding to DataGrid
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Win32 entry point that writes a key into a section of an ini file at the given path.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        #region Global Variable Declaration
        /// <summary>
        /// The four views each wrap their own ObservableCollection, in order: strike prices, calls,
        /// puts and combinations. The constructor binds each to its grid, so code that fills a grid
        /// goes through the matching view.
        /// </summary>
        public ListCollectionView view1;        //資料來源繫結
        public ListCollectionView view2;
        public ListCollectionView view3;
        public ListCollectionView view4;
        /// <summary>
        /// Shared by every instance. Each new board takes the current value as its own number and
        /// then bumps it.
        /// </summary>
        public static int nGroupCount;
        public int nLocalGroupCount;
        /// <summary>
        /// The host control whose mCommon holds the quote dictionaries that UpdateData reads. It
        /// stays null until setUserControlhandle is called.
        /// </summary>
        private UserControl1 globalUserControl;

        /// <summary>
        /// Fires every 100 ms on a thread-pool thread. The callback can overlap itself, which is
        /// why UpdateData takes a lock.
        /// </summary>
        public Timer tm_UpdateGrid;
        /// <summary>
        /// Gate for the timer: while false, each tick returns without touching any data.
        /// </summary>
        public bool bUpdateGrid;
        private bool isLoaded;
        private double width_old;
        private OptionData temp_option_data;
        public ColumnSettingWindow setting_win;
        public bool noDisableCheckBox;

        #endregion Global Variable Declaration

        /// <summary>
        /// Stores the host and registers a second, host-specific name for the column show/hide
        /// message. The suffix is the host's hash code, for example
        /// "OptionTrader_ChangeColumnShowHide" followed by "12345678". UpdateData dereferences the
        /// stored host, so this call has to come before updates are switched on.
        /// </summary>
        public void setUserControlhandle(UserControl1 input) {
            globalUserControl = input;
            // The column settings window sends its show/hide change with the host's hash, so only
            // this host's board reacts.
            Func.RegisterMessage(this, "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode().ToString(), false);
        }
        /// <summary>
        /// The defaults set here are replaced in the constructor by the saved app properties, which
        /// also fall back to "1".
        /// </summary>
        public string ColumnSync = "1";
        public string ColumnSymmetry = "1";
        /// <summary>
        /// Applied to the four grids only once, in the constructor, so changing this field
        /// afterwards does not resize the grids by itself.
        /// </summary>
        public int fontsize = 14;
        public string enddate = "";

        /// <summary>
        /// Holds the watchlist group names as one semicolon-separated string, read in the
        /// constructor. The default gives three entries.
        /// </summary>
        private string WatchlistMenuText = "";
        /// <summary>
        /// Ends up as either the per-user path or the app-root path, depending on which file
        /// existed when the constructor ran.
        /// </summary>
        private string ListFilePath = "";

        /// <summary>
        ///     static 物件鎖定用增加Timer執行緒安全
        /// </summary>
        private object lockerUpdateGrid = new object();

        /// <summary>
        /// Text loaded from the resource key RenteTo.k03402, with the literal in the constructor as
        /// its fallback.
        /// </summary>
        public string strMarketPrice = "";

        //同步滾軸開關
        private bool enableScrollSync = true;

        // 同步滾軸組別
        private string scrollGroup = Guid.NewGuid().ToString();

        public bool first_time_quote_coming = true;
        public decimal old_target_price = -1;

        /// <summary>
        /// Redraws the bar values (after a font change has laid out the rows again).
        /// </summary>
        private void UpdateExtensitionBar()
        {
            ChangeBarValue();
        }

        public TQuote()
        {
            // Must run first, because the grids and borders used below are created by the XAML it
            // loads.
            this.InitializeComponent();

            #region Initiate Variable

            // Post-increment gives the first board 0, the second 1, and so on. The static counter
            // then holds the number of boards created so far.
            nLocalGroupCount = nGroupCount++;

            #region FontSize

            // Sets all four grids from the one field, so the grids start out the same size.
            this.dataGrid_Price.FontSize = fontsize;
            this.dataGrid_Call.FontSize = fontsize;
            this.dataGrid_Put.FontSize = fontsize;
            this.dataGrid_Com.FontSize = fontsize;

            #endregion FontSize

            // Each grid gets a fresh collection of its own row type: PriceData for strikes,
            // OptionData for calls and puts, and CombineData for combinations.
            this.view1 = new ListCollectionView(new ObservableCollection<PriceData>());

            // Bind to DataGrid
            this.dataGrid_Price.ItemsSource = view1;
            this.dataGrid_Price.DataContext = new EndDateData();
            // The call and put views hold separate collections even though both use OptionData
            // rows.
            this.view2 = new ListCollectionView(new ObservableCollection<OptionData>());
            this.dataGrid_Call.ItemsSource = view2;
            this.view3 = new ListCollectionView(new ObservableCollection<OptionData>());
            this.dataGrid_Put.ItemsSource = view3;
            this.view4 = new ListCollectionView(new ObservableCollection<CombineData>());
            this.dataGrid_Com.ItemsSource = view4;

            // The call and put borders share one handler. That handler has to tell them apart by
            // the event sender.
            this.border_Call.MouseLeftButtonDown += this.border_CallPut_MouseLeftButtonDown;
            this.border_Put.MouseLeftButtonDown += this.border_CallPut_MouseLeftButtonDown;

            #region 註冊Grid Event

            // Set Event for Subscription
            this.dataGrid_Price.SelectedCellsChanged += dataGrid_Price_SelectedCellsChanged;
            // Each grid has its own handlers for selection change, left click and right click, so
            // behavior can differ per column group.
            this.dataGrid_Call.SelectedCellsChanged += dataGrid_Call_SelectedCellsChanged;
            this.dataGrid_Put.SelectedCellsChanged += dataGrid_Put_SelectedCellsChanged;
            this.dataGrid_Com.SelectedCellsChanged += dataGrid_Com_SelectedCellsChanged;

            this.dataGrid_Price.MouseLeftButtonUp += dataGrid_Price_MouseLeftButtonUp;
            this.dataGrid_Call.MouseLeftButtonUp += dataGrid_Call_MouseLeftButtonUp;
            this.dataGrid_Put.MouseLeftButtonUp += dataGrid_Put_MouseLeftButtonUp;
            this.dataGrid_Com.MouseLeftButtonUp += dataGrid_Com_MouseLeftButtonUp;

            this.dataGrid_Price.MouseRightButtonUp += dataGrid_Price_MouseRightButtonUp;
            this.dataGrid_Call.MouseRightButtonUp += dataGrid_Call_MouseRightButtonUp;
            this.dataGrid_Put.MouseRightButtonUp += dataGrid_Put_MouseRightButtonUp;
            this.dataGrid_Com.MouseRightButtonUp += dataGrid_Com_MouseRightButtonUp;

            #endregion 註冊Grid Event

            // SizeChanged and Loaded are hooked here. Layout-dependent work waits for these
            // events, because the visual tree is not ready while the constructor runs.
            this.SizeChanged += TQuote_SizeChanged;

            this.Loaded += TQuote_Loaded;

            #endregion Initiate Variable

            // Both column flags are kept as the strings returned by the property store ("1" by
            // default), not as bools.
            ColumnSync = Func.GetAppCommonProperty("RenteTo_ColumnSync", "1").ToString();
            ColumnSymmetry = Func.GetAppCommonProperty("RenteTo_ColumnSymmetry", "1").ToString();
            strMarketPrice = Func.GetResource("RenteTo.k03402", "市價").ToString();
            // The watchlist group names come from the app property store, with three default names
            // joined by semicolons.
            WatchlistMenuText = Func.GetAppCommonProperty("TWWatchList_GroupCombo", "我的自選1;我的自選2;我的自選3").ToString();
            // Prefers the per-user copy of the watchlist file. If it is missing, the app-root copy
            // is copied into the user folder. ListFilePath then keeps pointing at the app-root
            // file for this instance. File.Copy throws if the root file is absent, and that
            // exception escapes the constructor.
            ListFilePath = Prop.AppUsersRootPath + "TWWatchList.ini";
            if (!File.Exists(ListFilePath)) {
                ListFilePath = Prop.AppRootPath + "TWWatchList.ini";
                File.Copy(ListFilePath, Prop.AppUsersRootPath + "TWWatchList.ini");
            }

            #region RegisterMessage
            // Each name registered here routes that named message to this control. The trailing
            // false is passed the same way for every registration.
            Func.RegisterMessage(this, "OptionTrader_UnSubSymbols", false); // 指令代碼：清除報價
            Func.RegisterMessage(this, "OptionTrader_SetATM", false);   // 指令代碼：設定平價
            Func.RegisterMessage(this, "OptionTrader_ChangeBarValue", false);   // 指令代碼：調整標準報價
            Func.RegisterMessage(this, "OptionTrader_ClearBarValue", false);    // 指令代碼：清除標準報價
            Func.RegisterMessage(this, "OptionTrader_ChangeStrikePriceSort", false);    // 價格排序
            Func.RegisterMessage(this, "OptionTrader_ChangeColumnShowHide", false);    // 即時損益台顯示/隱藏欄位
            Func.RegisterMessage(this, "OptionTrader_ChangeFontSize", false);    // 本機設定字型
            Func.RegisterMessage(this, "OrderManager_UpdatePosition", false);   // 未平倉
            Func.RegisterMessage(this, "OptionTrader_ResetToDefault", false);   // 重置設定
            Func.RegisterMessage(this, "OptionTrader_ChangeHeaderEndDate", false);  // 切換switch Status
            Func.RegisterMessage(this, "OptionTrader_TQuoteClassificationsUpdate", false);  // 分類  
            Func.RegisterMessage(this, "OptionTrader_ChangeExchange", false);   //交易所切換
            // Handled in TQuote.Messages.cs: the strategy order side marking and unmarking legs, enabling and
            // disabling the buy/sell boxes, and the style switch.
            Func.RegisterMessage(this, "ChangeStyle", false);
            // These order and buy/sell messages let other windows mark legs on this board and lock
            // or unlock its trade boxes.
            Func.RegisterMessage(this, "OptionTrader_AddOrderToTQuote", false);
            Func.RegisterMessage(this, "OptionTrader_DeleteOrder", false);
            Func.RegisterMessage(this, "OptionTrader_DeleteAllOrder", false);
            Func.RegisterMessage(this, "OptionTrader_EnableBuySell", false);
            Func.RegisterMessage(this, "OptionTrader_DisableBuySell", false);

            #endregion RegisterMessage

            // Updates start switched off, so the timer's immediate first tick does nothing until a
            // host is set and the flag is raised.
            this.bUpdateGrid = false;
            // Due time 0 and period 100 mean the callback runs right away and then every 100 ms
            // for the life of the board.
            if (this.tm_UpdateGrid == null)
            {
                //Timer: 無延遲啟用timer, 時間間隔100毫秒
                // due time parameter為0，表示timer馬上會被啟用
                tm_UpdateGrid = new System.Threading.Timer(UpdateData, null, 0, 100);
            }
        }


        ScrollViewer _scrollViewer_Call;
        ScrollViewer _scrollViewer_Price;
        ScrollViewer _scrollViewer_Put;
        ScrollViewer _scrollViewer_Com;

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found under
        /// the element, or null if there is none. A null element also gives null.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) return null;

            ScrollViewer result = null;
            // The result == null test stops the scan of siblings as soon as a deeper branch has
            // found a viewer.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && result == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    result = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    // A child that is not a UIElement becomes null through the as cast, the
                    // recursion returns null for it, and the loop goes on to the next sibling.
                    result = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return result;
        }

        /// <summary>
        /// Timer callback that pushes buffered quotes into the rows the grids display. Row objects
        /// are updated in place rather than replaced, so the grids keep their items and selection.
        /// Any exception, such as a missing key or bad number, is logged and ends only the current
        /// tick.
        /// </summary>
        public void UpdateData(object state) {
            try {
                // The flag is checked outside the lock, so a tick with updates off does not wait
                // behind one that is still copying.
                if (this.bUpdateGrid) {
                    // The lock keeps overlapping ticks from copying into the same row objects at
                    // the same time. All three dictionaries are copied in one pass under it.
                    lock (this.lockerUpdateGrid) {
                        // Every key in the call buffer must also exist in dict_optionDatas_call. A
                        // missing key throws KeyNotFoundException, and the catch below skips the
                        // rest of this tick.
                        foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_call_tempkeep.Keys) {
                            // item_call is the row object shown in the grid. The lines below copy
                            // every quote, Greek and color field from the buffered entry onto it.
                            OptionData item_call = globalUserControl.mCommon.dict_optionDatas_call[key];
                            item_call.ProductStatus = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ProductStatus;
                            item_call.IntProductStatus = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].IntProductStatus;
                            item_call.Ask = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Ask;
                            item_call.Bid = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Bid;
                            item_call.TradingPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradingPrice;
                            item_call.ReferencePrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ReferencePrice;
                            item_call.OpeningPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].OpeningPrice;
                            item_call.HighPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].HighPrice;
                            item_call.LowPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].LowPrice;
                            item_call.YClosedPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].YClosedPrice;
                            item_call.UpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].UpperLimitPrice;
                            item_call.LowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].LowerLimitPrice;
                            item_call.TradeQuantity = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradeQuantity;
                            item_call.TradeVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradeVolume;
                            item_call.YTradeVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].YTradeVolume;
                            item_call.Change = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Change;
                            item_call.ChangePercent = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ChangePercent;
                            item_call.OpenInterest = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].OpenInterest;
                            item_call.YOpenInterest = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].YOpenInterest;
                            item_call.SettlementPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SettlementPrice;
                            item_call.UpdateTime = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].UpdateTime;
                            item_call.ColorChange = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorChange;
                            item_call.ColorSettlement = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorSettlement;
                            item_call.ColorOpeningPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorOpeningPrice;
                            item_call.ColorHighPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorHighPrice;
                            item_call.ColorLowPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorLowPrice;
                            item_call.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorLowerLimitPrice;
                            item_call.ColorYClosedPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorYClosedPrice;
                            item_call.ColorUpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorUpperLimitPrice;
                            item_call.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorLowerLimitPrice;
                            item_call.SecurityName = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SecurityName;
                            item_call.Month = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Month;
                            item_call.CallPut = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].CallPut;
                            item_call.BidVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BidVolume;
                            item_call.AskVolume = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].AskVolume;
                            item_call.TradeSymbol = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TradeSymbol;
                            item_call.SetPRIADJ = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SetPRIADJ;
                            item_call.BarValue = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BarValue;
                            item_call.Leverage = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Leverage;
                            item_call.RealLeverage = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].RealLeverage;
                            item_call.PremiumRate = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].PremiumRate;
                            item_call.BreakEvenRate = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BreakEvenRate;
                            item_call.SellNakedRate = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SellNakedRate;
                            item_call.HV20 = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].HV20;
                            item_call.IV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].IV;
                            item_call.Delta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Delta;
                            item_call.Gamma = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Gamma;
                            item_call.Theta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Theta;
                            item_call.Vega = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Vega;
                            item_call.Rho = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Rho;
                            item_call.Theory = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Theory;
                            item_call.TimeValue = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].TimeValue;
                            item_call.InnerValue = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].InnerValue;
                            item_call.BIV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].BIV;
                            item_call.SIV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].SIV;
                            item_call.PreIV = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].PreIV;
                            item_call.Margin = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Margin;
                            item_call.IVChange = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].IVChange;
                            item_call.ColorDelta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorDelta;
                            item_call.ColorGamma = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorGamma;
                            item_call.ColorTheta = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorTheta;
                            item_call.ColorVega = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorVega;
                            item_call.ColorRho = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].ColorRho;
                        }
                        // Same copy for the put side, keyed by the same decimal keys into the put
                        // dictionaries.
                        foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_put_tempkeep.Keys) {
                            OptionData item_put = globalUserControl.mCommon.dict_optionDatas_put[key];
                            item_put.ProductStatus = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ProductStatus;
                            item_put.IntProductStatus = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].IntProductStatus;
                            item_put.Ask = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Ask;
                            item_put.Bid = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Bid;
                            item_put.TradingPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradingPrice;
                            item_put.ReferencePrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ReferencePrice;
                            item_put.OpeningPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].OpeningPrice;
                            item_put.HighPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].HighPrice;
                            item_put.LowPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].LowPrice;
                            item_put.YClosedPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].YClosedPrice;
                            item_put.UpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].UpperLimitPrice;
                            item_put.LowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].LowerLimitPrice;
                            item_put.TradeQuantity = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradeQuantity;
                            item_put.TradeVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradeVolume;
                            item_put.YTradeVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].YTradeVolume;
                            item_put.Change = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Change;
                            item_put.ChangePercent = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ChangePercent;
                            item_put.OpenInterest = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].OpenInterest;
                            item_put.YOpenInterest = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].YOpenInterest;
                            item_put.SettlementPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SettlementPrice;
                            item_put.UpdateTime = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].UpdateTime;
                            item_put.ColorChange = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorChange;
                            item_put.ColorSettlement = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorSettlement;
                            item_put.ColorOpeningPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorOpeningPrice;
                            item_put.ColorHighPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorHighPrice;
                            item_put.ColorLowPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorLowPrice;
                            item_put.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorLowerLimitPrice;
                            item_put.ColorYClosedPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorYClosedPrice;
                            item_put.ColorUpperLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorUpperLimitPrice;
                            item_put.ColorLowerLimitPrice = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorLowerLimitPrice;
                            item_put.SecurityName = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SecurityName;
                            item_put.Month = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Month;
                            item_put.CallPut = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].CallPut;
                            item_put.BidVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BidVolume;
                            item_put.AskVolume = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].AskVolume;
                            item_put.TradeSymbol = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TradeSymbol;
                            item_put.SetPRIADJ = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SetPRIADJ;
                            item_put.BarValue = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BarValue;
                            item_put.Leverage = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Leverage;
                            item_put.RealLeverage = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].RealLeverage;
                            item_put.PremiumRate = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].PremiumRate;
                            item_put.BreakEvenRate = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BreakEvenRate;
                            item_put.SellNakedRate = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SellNakedRate;
                            item_put.HV20 = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].HV20;
                            item_put.IV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].IV;
                            item_put.Delta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Delta;
                            item_put.Gamma = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Gamma;
                            item_put.Theta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Theta;
                            item_put.Vega = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Vega;
                            item_put.Rho = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Rho;
                            item_put.Theory = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Theory;
                            item_put.TimeValue = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].TimeValue;
                            item_put.InnerValue = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].InnerValue;
                            item_put.BIV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].BIV;
                            item_put.SIV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].SIV;
                            item_put.PreIV = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].PreIV;
                            item_put.Margin = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Margin;
                            item_put.IVChange = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].IVChange;
                            item_put.ColorDelta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorDelta;
                            item_put.ColorGamma = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorGamma;
                            item_put.ColorTheta = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorTheta;
                            item_put.ColorVega = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorVega;
                            item_put.ColorRho = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].ColorRho;
                        }
                        // Each combination key is also looked up in both the call and put buffers,
                        // so a key missing from either one aborts the pass.
                        foreach (decimal key in globalUserControl.mCommon.dict_optionDatas_com_tempkeep.Keys) {
                            CombineData item_com = globalUserControl.mCommon.dict_optionDatas_com[key];
                            // A null or empty bid or ask counts as 0. Any other text that
                            // decimal.Parse rejects throws, and the catch ends the pass.
                            decimal TargetBid = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Bid == null
                                || globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Bid == "" ? 0
                                : decimal.Parse(globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Bid);
                            decimal TargetAsk = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Ask == null
                                || globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Ask == "" ? 0
                                : decimal.Parse(globalUserControl.mCommon.dict_optionDatas_call_tempkeep[key].Ask);
                            decimal SemiTargetBid = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Bid == null
                                || globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Bid == "" ? 0
                                : decimal.Parse(globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Bid);
                            decimal SemiTargetAsk = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Ask == null
                                || globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Ask == "" ? 0
                                : decimal.Parse(globalUserControl.mCommon.dict_optionDatas_put_tempkeep[key].Ask);
                            // The target's best prices count as 0 when they are null or "-". An
                            // empty string is not mapped to 0 and would make Parse throw.
                            decimal best_buy_price = (globalUserControl.mCommon.target.BestBuyPrice == null
                                || globalUserControl.mCommon.target.BestBuyPrice == "-") ? 0
                                : decimal.Parse(globalUserControl.mCommon.target.BestBuyPrice);
                            decimal best_sell_price = (globalUserControl.mCommon.target.BestSellPrice == null
                                || globalUserControl.mCommon.target.BestSellPrice == "-") ? 0
                                : decimal.Parse(globalUserControl.mCommon.target.BestSellPrice);
                            

                            // Example: strike 18000, call ask 120 and put bid 95 give BidCom =
                            // 18000 + (120 - 95) = 18025. With put ask 100 and call bid 115,
                            // AskCom = 18000 - (100 - 115) = 18015.
                            item_com.BidCom = globalUserControl.mCommon.dict_optionDatas_com[key].StrikePrice
                                            + (TargetAsk - SemiTargetBid);
                            item_com.AskCom = globalUserControl.mCommon.dict_optionDatas_com[key].StrikePrice
                                            - (SemiTargetAsk - TargetBid);
                            // Example: point value 50, best buy 18030 and BidCom 18025 give 50 × 5
                            // = 250, shown as "250". The format keeps up to six decimals and drops
                            // trailing zeros.
                            item_com.BidIncome = (globalUserControl.mCommon.target_point_value *
                                                 (best_buy_price - item_com.BidCom)).ToString("#0.######");
                            item_com.AskIncome = (globalUserControl.mCommon.target_point_value *
                                                 (best_sell_price - item_com.AskCom)).ToString("#0.######");
                            item_com.SecurityName = globalUserControl.mCommon.dict_optionDatas_com_tempkeep[key].SecurityName;
                        }
                    }
                }
            }
            catch (Exception exc) {
                // Logs the message with its stack trace as Severe. The next tick starts a fresh
                // pass.
                Func.SystemLogger(Define.LogStatus.Severe, this, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
            }
        }

        /// <summary>
        /// Returns a price string on the tick grid between bid and ask, or "-" if anything throws.
        /// Inputs that fail to parse become 0.
        /// </summary>
        private string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice) {
            string new_price = "-";
            try {
                decimal lastprice, bid, ask, mid;
                lastprice = 0;
                bid = 0;
                ask = 0;
                mid = 0;
                // TryParse results are ignored, so unparsable text simply leaves the value at 0.
                // For example, an empty TradingPrice makes the last price 0.
                decimal.TryParse(TradingPrice, out lastprice);
                decimal.TryParse(Bid, out bid);
                decimal.TryParse(Ask, out ask);
                mid = (bid + ask) / 2;
                decimal ticksize = 0;
                // The tick size comes from the instrument info for Symbol. If it does not parse,
                // ticksize stays 0, an error is logged, and the divisions below then throw
                // DivideByZeroException, so "-" is returned.
                string TSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                if (decimal.TryParse(TSize, out ticksize))
                    decimal.TryParse(TSize, out ticksize);
                else
                    Func.SystemLogger(Define.LogStatus.Error, this, new string[] { "TickSize error!! symbol=" + Symbol });
                // Example: bid 10.0, ask 10.5 and tick 0.1 give mid 10.25, N11 = (int)102.5 = 102,
                // NN = 100 and N2 = 2. The casts truncate toward zero.
                int N11 = (int)(mid / ticksize);
                int NN = (int)(bid / ticksize);
                decimal pp1, pp2;
                pp1 = 0;
                pp2 = 0;
                // N2 is mid's distance from bid in whole ticks. It serves as the first offset
                // tried for the two candidate prices around mid.
                int N2 = N11 - NN;
                int count = 0;
                do {
                    count++;
                    // pp1 and pp2 are the prices GetPriceByTick returns for offsets N2 and N2 + 1
                    // from bid. They are compared against mid below.
                    pp1 = TCoreAPI.Util.GetPriceByTick(Symbol, bid, N2);
                    pp2 = TCoreAPI.Util.GetPriceByTick(Symbol, bid, N2 + 1);
                    // A candidate that equals mid exactly means mid is already on the tick grid,
                    // so mid itself is returned.
                    if (pp1 == mid) {
                        new_price = mid.ToString();
                        break;
                    } else if (pp2 == mid) {
                        new_price = mid.ToString();
                        break;
                    } else if (pp1 > mid) {
                        // pp1 is above mid: pick whichever of bid and pp1 is closer to the last
                        // trade, with a tie going to bid.
                        decimal diff = Math.Abs(bid - lastprice);
                        decimal dif = Math.Abs(pp1 - lastprice);
                        if (diff > dif)
                            new_price = pp1.ToString();
                        else if (diff < dif)
                            new_price = bid.ToString();
                        else
                            new_price = bid.ToString();
                        break;
                    } else if (pp2 < mid) {
                        // pp2 is below mid: pick whichever of ask and pp2 is closer to the last
                        // trade, with a tie going to ask.
                        decimal diff = Math.Abs(ask - lastprice);
                        decimal dif = Math.Abs(pp2 - lastprice);
                        if (diff > dif)
                            new_price = pp2.ToString();
                        else if (diff < dif)
                            new_price = ask.ToString();
                        else
                            new_price = ask.ToString();
                        break;
                    } else if (pp1 < mid && pp2 > mid) {
                        // mid lies strictly between the two candidates: pick the one closer to the
                        // last trade, with a tie going to the lower one, pp1. In the example, pp1
                        // = 10.2 and pp2 = 10.3 with last price 10.28 give 10.3.
                        decimal diff = Math.Abs(pp1 - lastprice);
                        decimal dif = Math.Abs(pp2 - lastprice);
                        if (diff > dif)
                            new_price = pp2.ToString();
                        else if (diff < dif)
                            new_price = pp1.ToString();
                        else
                            new_price = pp1.ToString();
                        break;
                    }
                    N2++;
                }
                while (pp1 <= ask && count < 10);
            } catch (Exception exc) {
                Func.SystemLogger(Define.LogStatus.Severe, this, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
            }
            // The caller gets "-" only when an exception occurred before any branch set a price.
            return new_price;
        }
    }
}
