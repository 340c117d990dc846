/*
 * Charts two per-minute series named UV and DV as lines, a third futures series as a line, and the
 * UV minus DV difference as columns, all from one quote API connection. The constructor starts a
 * worker thread that hooks the API callbacks and logs in. Subscribing (DoSub) needs the
 * connection, a finished symbol lookup and a layout known to be visible, so Loaded, the framework
 * layout messages and the connect and lookup callbacks each re-check these and may call
 * UpdateOpenCloseTime and then DoSub. Minute bars reach OnMinKData, which appends or updates the
 * series, and snapshot quotes set the trade date and time that UpdateQuote shows on the UI thread.
 * Invisible, Unloaded and a product-status reset unsubscribe or clear, with listSub marking
 * whether a subscription has been started.
 */
using I4Framework;
using static I4Framework.Define;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Themes;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using GarviRex;

namespace TWBidAskVolDiff
{
    /// <summary>
    /// Interaction logic for SciChartWindow.xaml
    /// </summary>
    public partial class SciChartWindow : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// UV line data: X is the bar's UTC date and time turned into local time, Y is the raw
        /// close divided by 10000000000 with integer division.
        /// </summary>
        private IXyDataSeries<DateTime, long> lineDataUV = new XyDataSeries<DateTime, long>();
        /// <summary>
        /// DV line data, built the same way as the UV line and kept the same length as it by
        /// OnMinKData's carry-forward step.
        /// </summary>
        private IXyDataSeries<DateTime, long> lineDataDV = new XyDataSeries<DateTime, long>();
        /// <summary>
        /// Line data for the main futures symbol (m_symbol), filled from its own minute bars; its
        /// latest Y feeds LatestPriceAnnotation.
        /// </summary>
        private IXyDataSeries<DateTime, long> lineDataTXF = new XyDataSeries<DateTime, long>();
        /// <summary>
        /// Difference columns: each point is UV minus DV at the same series index, appended only
        /// once both lines hold that index.
        /// </summary>
        private IXyDataSeries<DateTime, long> columnDataUVDV = new XyDataSeries<DateTime, long>();
        private List<DateTime> dtList = new List<DateTime>();


        /// <summary>
        /// 個股代碼
        /// </summary>
        private string m_symbol = "";

        /// <summary>
        /// Second and third parts of the control's Tag, the symbols whose minute bars fill the UV
        /// and DV lines.
        /// </summary>
        private string m_symbolUV = "";
        private string m_symbolDV = "";
        /// <summary>
        /// Display name built by UpdateSymbolName; an empty value makes the next UpdateSymbolName
        /// call rebuild it.
        /// </summary>
        private string m_symbolName = "";
        /// <summary>
        /// Set from the instrument info's Numerator in UpdateSymbolName.
        /// </summary>
        private int Numerator = 1;

        /// <summary>
        /// Subscription marker: DoSub's worker thread adds m_symbol and DoUnsub clears the list, so
        /// callers treat Count &lt; 1 as not yet subscribed before calling DoSub.
        /// </summary>
        List<string> listSub = new List<string>();

        /// <summary>
        /// Created on the worker thread in InitThread, so it can still be null while Loaded and the
        /// first messages run.
        /// </summary>
        LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// This control's layout name, taken from the parent chain in Loaded or from a
        /// DockTrader_SetLayoutName reply; an empty value means it is not yet known.
        /// </summary>
        string m_sMyLayoutName = "";
        /// <summary>
        /// Set of layout names currently shown, with key equal to value; DockTrader_Visible adds a
        /// name and DockTrader_Invisible removes it.
        /// </summary>
        Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Guards the one-time message registration and SciChart OnLoad in UserControl_Loaded.
        /// </summary>
        bool isRunInit = false;
        /// <summary>
        /// Both this flag and isOnSymbolLookupUpdate must be true for DoSub to subscribe; a server
        /// disconnect clears both.
        /// </summary>
        bool isQuoteApiConnected = false;
        bool isOnSymbolLookupUpdate = false;//QuoteAPI的商品代碼載入
        /// <summary>
        /// Becomes true after the first ZoomExtents, done once UV and DV report equal item counts;
        /// every clear of the series resets it so the next full load zooms again.
        /// </summary>
        bool isFirstViewRangeSet = false;

        #region Line Time Section
        /// <summary>
        /// 開市時間之迭代器
        /// </summary>
        public List<int> m_iOpenTime = new List<int>(); // 現貨所有時段的start

        /// <summary>
        /// 休市時間之迭代器
        /// </summary>
        public List<int> m_iCloseTime = new List<int>(); // 現貨所有時段的end
        /// <summary>
        /// Session bounds parsed from the new-format entry in UpdateOpenCloseTime, in the same
        /// HHMM00 integer form as m_iOpenTime and m_iCloseTime.
        /// </summary>
        public List<int> m_iOpenTimeSpe = new List<int>(); // 期貨所有時段的start
        public List<int> m_iCloseTimeSpe = new List<int>(); // 期貨所有時段的end
        /// <summary>
        /// Filled from SpecificOCT: key before ':' maps to the value split on '-' and ','.
        /// </summary>
        Dictionary<string, string[]> mapSpecificOCT = new Dictionary<string, string[]>();//特定一天收盤時間
        /// <summary>
        /// Cleared in UpdateOpenCloseTime together with the other session lists.
        /// </summary>
        public List<int> m_iOpenTimeSpe2 = new List<int>(); // 期貨所有時段的start
        public List<int> m_iCloseTimeSpe2 = new List<int>(); // 期貨所有時段的end
        #endregion

        #region Update Dispatcher Section
        /// <summary>
        /// Raw session strings read from the instrument info in UpdateOpenCloseTime and parsed into
        /// the open and close lists there.
        /// </summary>
        private string m_openclose = "";
        private string m_NewFormatOCT = "";// for II，特定星期幾
        public bool m_bNewFormatOCT = false;
        private string m_SpecificOCT = "";// for TC，特定一天收盤時間
        #endregion Update Dispatcher Section

        /// <summary>
        /// IndexRange
        /// </summary>
        private IndexRange _visibleRange = new IndexRange();

        /// <summary>
        /// When a set range reaches the last data index, the latest-price annotation is shown and
        /// TXFValueModifier is turned off; when the view is scrolled back from the end, the
        /// modifier is turned on and the annotation hidden.
        /// </summary>
        public IndexRange VisibleRange
        {
            get
            {
                return _visibleRange;
            }
            set
            {
                // A null range is ignored, so the stored range is never null.
                if (value == null) return;
                _visibleRange = value;
                // Before any data exists DataRange is null, so the range is only stored and
                // announced.
                if (TimeAxis.DataRange != null)
                {
                    if (_visibleRange.Max >= (int)TimeAxis.DataRange.Max)
                    {
                        TXFValueModifier.IsEnabled = false;
                        LatestPriceAnnotation.Show();
                    }
                    else
                    {
                        TXFValueModifier.IsEnabled = true;
                        LatestPriceAnnotation.Hide();
                    }
                    LatestPriceAnnotation.Refresh();
                }
                // Raises PropertyChanged so anything bound to VisibleRange picks up the new range,
                // including ranges set by calViewRange.
                Notify("VisibleRange");
            }
        }

        /// <summary>
        /// 開盤時間 gmtTime
        /// </summary>
        private string m_sGmtDate = "";

        /// <summary>
        /// 開盤時間總秒數
        /// </summary>
        private int m_nTotalTradingMins = 0;
        /// <summary>
        /// Reset to 0 whenever the series are cleared in OnMinKData or Unloaded.
        /// </summary>
        int m_nBeginDataIdx = 0;
        /// <summary>
        /// Trade date as a yyyyMMdd integer from the latest futures snapshot; UpdateQuote pairs it
        /// with iFilledTime for the time display.
        /// </summary>
        int m_nTradeDate = 0;
        /// <summary>
        /// Filled time of the latest snapshot as an HHmmss integer, read by UpdateQuote.
        /// </summary>
        int iFilledTime = 0;
        /// <summary>
        /// Last ItemCount handled for each symbol's minute bars; 0 means none yet, and the UV and
        /// DV values gate the difference columns, the carry-forward step and the first zoom.
        /// </summary>
        int lastUVCount = 0;
        int lastDVCount = 0;
        int lastTXFCount = 0;
        /// <summary>
        /// Per-symbol count of feed items rejected as non-trading or malformed; series index equals
        /// item index minus this count, and it is kept between callbacks so the next callback
        /// resumes at Count plus skips.
        /// </summary>
        int UVSkipTimes = 0;
        int DVSkipTimes = 0;
        int TXFSkipTimes = 0;
        string sTickSize = "";
        /// <summary>
        /// Tick size scaled by 10000000000, the same factor used on the bar closes, or -1 when the
        /// tick size text does not parse.
        /// </summary>
        decimal m_priceInterval = 1;
        /// <summary>
        /// True from Loaded to Unloaded; the message handlers subscribe only while it is set.
        /// </summary>
        bool IsLoadedRun = false;
        /// <summary>
        /// Set by DockTrader_LayoutChanging; at Unloaded it stops the unsubscribe and sets
        /// m_nDockLayoutChanging to 1, which blocks the re-subscribe in the next Loaded before
        /// Loaded resets both.
        /// </summary>
        bool IsDockLayoutChanging = false;
        int m_nDockLayoutChanging = 0;
        /// <summary>
        /// True between PopupLayoutBegin and PopupLayoutEnd for this layout; it keeps Unloaded from
        /// unsubscribing and Loaded from re-subscribing.
        /// </summary>
        bool IsPopup = false;
        /// <summary>
        /// Re-entry guard so a second product-status reset arriving during ExchangeClear is
        /// dropped.
        /// </summary>
        bool m_bChangeSymbol = false;
        bool isAddToVisible = false;//前面跑時，GetLayoutName的Tag，沒抓到，後續要自己加入dictVisibleLayout

        /// <summary>
        /// Builds the visuals, applies the optional font and theme settings, then starts the quote
        /// API login on a worker thread so construction does not wait for it.
        /// </summary>
        public SciChartWindow()
        {
            // Registers the SciChart runtime license before InitializeComponent creates the chart
            // surface.
            SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_LICENSE_KEY");
            // Makes XAML bindings resolve against this control's own public properties.
            DataContext = this;
            this.InitializeComponent();
            // Cached hash string: SystemLogger puts it in front of every log line, and
            // DockTrader_SetLayoutName replies are matched against the same hash.
            this.TC_HashCode = this.GetHashCode().ToString();

            // Font sizing applies only when the global flag is "1". The size index is read with
            // the flag itself as default, so a missing index gives "1".
            string bEnableFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", "0");
            if (bEnableFontSize == "1")
            {
                string nFontIndex = Func.GetAppGlobalPermanentData("FontSize", bEnableFontSize);
                string nFontDef = "13";
                // Index "1", "2" or "3" picks the small, medium or large common property, with
                // defaults 11, 13 and 15; any other index keeps 13. The chosen text goes through
                // double.Parse, which throws on non-numeric text.
                switch (nFontIndex)
                {
                    case "1":
                        {
                            nFontDef = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                            break;
                        }
                    case "2":
                        {
                            nFontDef = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                            break;
                        }
                    case "3":
                        {
                            nFontDef = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                            break;
                        }
                }
                double nFont = double.Parse(nFontDef);
                this.FontSize = nFont;
                tbDateTime.FontSize = nFont;
                tbDateTimeTitle.FontSize = nFont;
                tbDV.FontSize = nFont;
                tbDVTitle.FontSize = nFont;
                tbInfo.FontSize = nFont;
                tbMaxUVDVDiff.FontSize = nFont;
                tbMaxUVDVDiffTitle.FontSize = nFont;
                tbMinUVDVDiff.FontSize = nFont;
                tbMinUVDVDiffTitle.FontSize = nFont;
                tbNowUVDVDiff.FontSize = nFont;
                tbNowUVDVDiffTitle.FontSize = nFont;
                tbUV.FontSize = nFont;
                tbUVTitle.FontSize = nFont;
                sciChartSurface.FontSize = nFont;
                // Makes the theme's grid and chart backgrounds and grid border transparent before
                // applying it to the surface, so the control's own background shows through.
                string sThemeName = Func.GetResource("TWBidAskVolDiff.scichartTheme", "SciChartv4Dark").ToString();
                ThemeColorProvider themeProvider = (ThemeColorProvider)ThemeManager.GetThemeProvider(sThemeName);
                themeProvider.GridBackgroundBrush = Brushes.Transparent;
                themeProvider.SciChartBackground = Brushes.Transparent;
                themeProvider.GridBorderBrush = Brushes.Transparent;
                ThemeManager.SetTheme(sciChartSurface, sThemeName);
                EffectManager.EnableDropShadows = false;
                // Axis labels use one point less than the panel text, for example 13 becomes 12.
                nFont = nFont - 1;
                TimeAxis.FontSize = nFont;
                VolumeYAxis.FontSize = nFont;
                TrendYAxis.FontSize = nFont;
                DiffYAxis.FontSize = nFont;
            }

            // QuoteAPI has no value at construction, so this starts the login thread for each new
            // control.
            if (QuoteAPI == null)
            {
                Thread thd = new Thread(new ThreadStart(this.InitThread));
                thd.Start();
            }
        }

        #region I4 Func Section

        /// <summary>
        /// Loaded can run again after re-docking. The first run registers the framework messages; a
        /// later run re-subscribes when the panel is not a popup, its layout is visible, no layout
        /// change is pending and nothing is subscribed. Each run then rebinds the series, re-reads
        /// the symbols from Tag and resolves the layout name if it is still unknown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IsLoadedRun = true;
            if (!isRunInit)
            {
                isRunInit = true;
                Func.RegisterMessage(this, "DockTrader_Visible");
                Func.RegisterMessage(this, "DockTrader_Invisible");
                Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
                Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
                Func.RegisterMessage(this, "DockTrader_SetLayoutName");
                Func.RegisterMessage(this, "DockTrader_LayoutChanging");
                SystemLogger(LogStatus.NORMAL, this, "UserControl_Loaded Begin");
                sciChartSurface.OnLoad();
            }
            else if (!IsPopup && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1 && listSub.Count < 1)
            {
                UpdateOpenCloseTime();
                DoSub();
            }
            // The series objects are created once with the control and rebound on each Loaded, so
            // data already loaded stays on screen after re-docking.
            lineDataUV.SeriesName = "UV";
            LineSeriesUV.DataSeries = lineDataUV;
            // Line colours come from the up and down quote brushes, which must be SolidColorBrush
            // resources.
            LineSeriesUV.Stroke = (Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush).Color;
            lineDataDV.SeriesName = "DV";
            LineSeriesDV.DataSeries = lineDataDV;
            LineSeriesDV.Stroke = (Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush).Color;
            lineDataTXF.SeriesName = "TXF";
            LineSeriesTXF.DataSeries = lineDataTXF;
            columnDataUVDV.SeriesName = "UV-DV";
            columnSeriesUVDV.DataSeries = columnDataUVDV;
            columnSeriesUVDV.PaletteProvider = new ColumnPaletteProvider();
            // Tag holds "future,UV,DV" separated by commas; fewer than three parts falls back to
            // the default symbol triple.
            string[] arrsSymbolInfo = this.Tag.ToString().Split(',');
            if (arrsSymbolInfo.Length < 3)
            {
                arrsSymbolInfo = new string[] { "TC.F.TWF.TXF.HOT", "TC.F.TWF.UV", "TC.F.TWF.DV" };
            }
            m_symbol = arrsSymbolInfo[0];
            m_symbolUV = arrsSymbolInfo[1];
            m_symbolDV = arrsSymbolInfo[2];
            tbInfo.Foreground = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush;
            tbInfo.ToolTip = Func.GetResource("TWBidAskVolDiff.Tip.k002", null).ToString();
            tbInfo.ToolTip += "\n" + Func.GetResource("TWBidAskVolDiff.Tip.k003", null).ToString();
            // Layout-change state is reset only after the re-subscribe check above has read it.
            m_nDockLayoutChanging = 0;
            IsDockLayoutChanging = false;
            // The name is looked for at this.Parent (a Grid), then that Grid's parent Control,
            // whose Tag is a Grid whose Tag is the name. When found, the layout counts as visible
            // at once; otherwise an inquiry is sent and the name arrives through
            // DockTrader_SetLayoutName.
            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
            {
                Grid gp = this.Parent as Grid;
                if (gp != null)
                {
                    Grid g = (gp.Parent as Control)?.Tag as Grid;
                    if (g != null)
                    {
                        string Tname = g.Tag as string;
                        if (Tname != null)
                        {
                            m_sMyLayoutName = Tname;
                            dictVisibleLayout[m_sMyLayoutName] = m_sMyLayoutName;
                            isAddToVisible = false;
                        }
                    }
                }
                if(string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    Func.SendMessage(this, MessageType.INQUIRY, null, "DockTrader_GetLayoutName");
                    isAddToVisible = true;
                }
            }
        }

        /// <summary>
        /// Returns without doing anything until the symbol, API, connection and symbol lookup are
        /// all ready; the connect and lookup callbacks call it again when they complete. The work
        /// runs on a new thread, so listSub is filled only after this method returns.
        /// </summary>
        private void DoSub()
        {
            try
            {
                // The main symbol is read before the thread starts; the UV and DV symbols are read
                // from the fields inside the thread.
                string symbol = m_symbol;
                if (string.IsNullOrWhiteSpace(symbol) || QuoteAPI == null || !isQuoteApiConnected || !isOnSymbolLookupUpdate)
                    return;
                Thread thd = new Thread(delegate ()
                {
                    listSub.Add(m_symbol);
                    // Real-time quote subscriptions for all three symbols, each as a futures type;
                    // their snapshots reach QuoteAPI_OnQuoteDataSyn.
                    string sResult = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, symbol);
                    SystemLogger(LogStatus.NORMAL, this, "SubSymbol 即時訂閱 " + symbol + " Result:" + sResult);
                    sResult = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, m_symbolUV);
                    SystemLogger(LogStatus.NORMAL, this, "SubSymbol 即時訂閱 " + m_symbolUV + " Result:" + sResult);
                    sResult = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, m_symbolDV);
                    SystemLogger(LogStatus.NORMAL, this, "SubSymbol 即時訂閱 " + m_symbolDV + " Result:" + sResult);

                    // One parameter object is reused for the three minute-bar requests, changing
                    // only Symbol. StartTime and EndTime of 0 match the only requests that
                    // OnMinKData accepts.
                    DataParameters pams = new DataParameters();
                    pams.SecurityType = (int)ESecurityType.emTStrategy;
                    pams.StartTime = 0;
                    pams.EndTime = 0;
                    pams.Symbol = symbol;

                    //SubQuote 訂閱個股 symbol
                    sResult = QuoteAPI.SubQuote((int)EQuoteType.emTechanicalAnalysis, pams);
                    SystemLogger(LogStatus.NORMAL, this, "SubQuote 1分走勢訂閱 " + symbol + " Result:" + sResult);

                    pams.Symbol = m_symbolUV;
                    //SubQuote 訂閱個股 symbol
                    sResult = QuoteAPI.SubQuote((int)EQuoteType.emTechanicalAnalysis, pams);
                    SystemLogger(LogStatus.NORMAL, this, "SubQuote 1分走勢訂閱 " + m_symbolUV + " Result:" + sResult);

                    pams.Symbol = m_symbolDV;
                    //SubQuote 訂閱個股 symbol
                    sResult = QuoteAPI.SubQuote((int)EQuoteType.emTechanicalAnalysis, pams);
                    SystemLogger(LogStatus.NORMAL, this, "SubQuote 1分走勢訂閱 " + m_symbolDV + " Result:" + sResult);
                });
                thd.Start();
            }
            catch (Exception ex)
            {
                // Only errors raised while starting the thread reach this handler.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses DoSub with the same symbols and parameters. It does nothing when QuoteAPI is
        /// null; otherwise listSub is cleared even when a call throws, so a later DoSub is not
        /// blocked.
        /// </summary>
        private void DoUnsub()
        {
            if (QuoteAPI != null)
            {
                try
                {
                    string sResult = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, m_symbol);
                    SystemLogger(LogStatus.NORMAL, this, "UnSubSymbol 取消即時訂閱 " + m_symbol + " Result:" + sResult);

                    sResult = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, m_symbolUV);
                    SystemLogger(LogStatus.NORMAL, this, "UnSubSymbol 取消即時訂閱 " + m_symbolUV + " Result:" + sResult);

                    sResult = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, m_symbolDV);
                    SystemLogger(LogStatus.NORMAL, this, "UnSubSymbol 取消即時訂閱 " + m_symbolDV + " Result:" + sResult);

                    DataParameters pams = new DataParameters();
                    pams.SecurityType = (int)ESecurityType.emTStrategy;
                    pams.StartTime = 0;
                    pams.EndTime = 0;
                    pams.Symbol = m_symbol;

                    // Unsub 訂閱個股 symbol
                    sResult = QuoteAPI.UnsubQuote((int)EQuoteType.emTechanicalAnalysis, pams);
                    SystemLogger(LogStatus.NORMAL, this, "UnsubQuote 取消1分走勢訂閱 " + m_symbol + " Result:" + sResult);

                    pams.Symbol = m_symbolUV;
                    // Unsub 訂閱個股 symbol
                    sResult = QuoteAPI.UnsubQuote((int)EQuoteType.emTechanicalAnalysis, pams);
                    SystemLogger(LogStatus.NORMAL, this, "UnsubQuote 取消1分走勢訂閱 " + m_symbolUV + " Result:" + sResult);

                    pams.Symbol = m_symbolDV;
                    // Unsub 訂閱個股 symbol
                    sResult = QuoteAPI.UnsubQuote((int)EQuoteType.emTechanicalAnalysis, pams);
                    SystemLogger(LogStatus.NORMAL, this, "UnsubQuote 取消1分走勢訂閱 " + m_symbolDV + " Result:" + sResult);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                listSub.Clear();
            }
        }

        /// <summary>
        /// Runs on a product-status message: unsubscribes, empties all four series on the UI
        /// thread, resets counts and skips, then reloads sessions and subscribes again.
        /// </summary>
        private void ExchangeClear()
        {
            if (m_bChangeSymbol)
            {
                return;
            }
            m_bChangeSymbol = true;
            DoUnsub();
            // Invoke waits for the UI thread to finish clearing before the counters are reset, so
            // a bar handled afterwards starts from empty series.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    lineDataDV.Clear();
                    lineDataUV.Clear();
                    lineDataTXF.Clear();
                    columnDataUVDV.Clear();
                }
                catch (Exception ex2)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex2.Message + Environment.NewLine + ex2.StackTrace);
                }
            }));
            lastDVCount = 0;
            lastUVCount = 0;
            lastTXFCount = 0;
            UVSkipTimes = 0;
            DVSkipTimes = 0;
            TXFSkipTimes = 0;
            isFirstViewRangeSet = false;
            m_bChangeSymbol = false;
            SystemLogger(LogStatus.NORMAL, this, "DoSub On Exchange");
            UpdateOpenCloseTime();
            DoSub();
        }

        /// <summary>
        /// 路由通行表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group as string)
                {
                    case "DockTrader_PopupLayoutBegin":
                        {
                            // Popup begin and end change IsPopup only when the payload names this
                            // control's layout.
                            if (MsgData != null && MsgData is string)
                            {
                                string sPopupLayoutBegin = MsgData as string;
                                if (!string.IsNullOrWhiteSpace(sPopupLayoutBegin) && sPopupLayoutBegin == m_sMyLayoutName)
                                {
                                    IsPopup = true;
                                }
                            }
                            break;
                        }
                    case "DockTrader_PopupLayoutEnd":
                        {
                            if (MsgData != null && MsgData is string)
                            {
                                string sPopupLayoutEnd = MsgData as string;
                                if (!string.IsNullOrWhiteSpace(sPopupLayoutEnd) && sPopupLayoutEnd == m_sMyLayoutName)
                                {
                                    IsPopup = false;
                                }
                            }
                            break;
                        }
                    case "DockTrader_SetLayoutName":
                        {
                            // Used only while the name is unknown and the control is parented. The
                            // payload is "LayoutName,Hash", and the name is accepted only when the
                            // hash equals this control's GetHashCode.
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null)
                            {
                                if (MsgData != null && MsgData is string)
                                {
                                    string[] sArray = (MsgData as string).Split(',');
                                    if (sArray.Length > 1)
                                    {
                                        // [LayoutName][Hash]
                                        if (sArray[1] == this.GetHashCode().ToString())
                                        {
                                            m_sMyLayoutName = sArray[0];    // LayoutName
                                            SystemLogger(LogStatus.NORMAL, this, "DockTrader_SetLayoutName " + MsgData.ToString());
                                            // When Loaded sent the inquiry, the newly learned name
                                            // is marked visible here.
                                            if (isAddToVisible && !dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                                            {
                                                isAddToVisible = false;
                                                dictVisibleLayout[m_sMyLayoutName] = m_sMyLayoutName;
                                            }
                                        }
                                    }
                                    // Runs whether or not the name matched: a loaded control with
                                    // a visible layout subscribes if not yet subscribed, and any
                                    // other case unsubscribes.
                                    if (IsLoadedRun && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                                    {
                                        if (listSub.Count < 1)
                                        {
                                            SystemLogger(LogStatus.NORMAL, this, "DoSub On Set Layout");
                                            // 檢查開收市時間
                                            UpdateOpenCloseTime();
                                            DoSub();
                                        }
                                    }
                                    else
                                    {
                                        DoUnsub();
                                    }
                                }
                            }
                            break;
                        }
                    case "DockTrader_Visible":
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.INQUIRY, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData != null && MsgData is string)
                            {
                                string sMyLayoutName = MsgData as string;
                                // A name already in dictVisibleLayout, including one Loaded added,
                                // leaves isShow false so no second subscription starts; a new name
                                // is recorded as visible.
                                bool isShow = true;
                                if (!string.IsNullOrWhiteSpace(sMyLayoutName))
                                {
                                    if(dictVisibleLayout.ContainsKey(sMyLayoutName))
                                    {
                                        isShow = false;
                                    }
                                    else
                                    {
                                        dictVisibleLayout[sMyLayoutName] = sMyLayoutName;
                                    }
                                }
                                // Only a visible message for this control's own layout can start a
                                // subscription.
                                if (IsLoadedRun && this.Parent != null && sMyLayoutName == m_sMyLayoutName)
                                {
                                    SystemLogger(LogStatus.NORMAL, this, "DockTrader_Visible " + m_sMyLayoutName);
                                    if (isShow && IsLoadedRun && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && listSub.Count < 1)
                                    {
                                        SystemLogger(LogStatus.NORMAL, this, "DoSub On Visible");
                                        // 檢查開收市時間
                                        UpdateOpenCloseTime();
                                        DoSub();
                                    }
                                }
                            }
                            break;
                        }
                    case "DockTrader_Invisible":
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.INQUIRY, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData != null && MsgData is string)
                            {
                                string sMyLayoutName = MsgData as string;
                                if (!string.IsNullOrWhiteSpace(sMyLayoutName))
                                {
                                    // The name is removed for any layout, but only this control's
                                    // own layout unsubscribes it.
                                    dictVisibleLayout.Remove(sMyLayoutName);
                                }
                                if (IsLoadedRun && this.Parent != null && sMyLayoutName == m_sMyLayoutName)
                                {
                                    SystemLogger(LogStatus.NORMAL, this, "DockTrader_Invisible " + m_sMyLayoutName);
                                    DoUnsub();
                                }
                            }
                            break;
                        }
                    case "DockTrader_LayoutChanging":
                        {
                            // Consumed by UserControl_Unloaded, which runs during the layout
                            // change.
                            IsDockLayoutChanging = true;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, without the exception message.
                SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }
        #endregion
        #region 行情傳送

        /// <summary>
        /// Runs on the worker thread started by the constructor. The handlers are attached before
        /// Login, so callbacks raised during login are handled.
        /// </summary>
        private void InitThread()
        {
            QuoteAPI = new LormeLinAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
            QuoteAPI.OnQuoteDataSyn += QuoteAPI_OnQuoteDataSyn;
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.Login();
        }

        /// <summary>
        /// Started by Unloaded once the control has no parent: detaches every handler, then logs
        /// out.
        /// </summary>
        private void InitUnregThread()
        {
            QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
            QuoteAPI.OnSymbolLookupUpdate -= QuoteAPI_OnSymbolLookupUpdate;
            QuoteAPI.OnQuoteDataSyn -= QuoteAPI_OnQuoteDataSyn;
            QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
            QuoteAPI.LoginOut();
        }

        /// <summary>
        /// Reacts only to callback messages: connect, server disconnect and product status.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == (int)ECommandMessageType.emCallBackMessage)
            {
                switch (MsgCode)
                {
                    case (int)ECommandMessageCode.emConnected:
                        // The lookup flag may already be set if the lookup finished first; in that
                        // case the connect completes the readiness and a shown panel subscribes
                        // here.
                        isQuoteApiConnected = true;
                        if (isQuoteApiConnected && isOnSymbolLookupUpdate)
                        {
                            SystemLogger(LogStatus.NORMAL, this, "OnCommandMsg isQuoteApiConnected:" + isQuoteApiConnected.ToString() + " isOnSymbolLookupUpdate:" + isOnSymbolLookupUpdate.ToString());
                            // A Visible or layout message that came before the connect found
                            // DoSub not ready, so a shown panel subscribes now.
                            if (IsLoadedRun && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && listSub.Count < 1)
                            {
                                // 檢查開收市時間
                                UpdateOpenCloseTime();
                                DoSub();
                            }
                        }
                        break;
                    case (int)ECommandMessageCode.emServerDisconnected:
                        SystemLogger(LogStatus.NORMAL, this, "OnCommandMsg QuoteAPI Disconnected");
                        // Clearing both flags makes DoSub return until a new connect and a new
                        // lookup both arrive.
                        isQuoteApiConnected = false;
                        isOnSymbolLookupUpdate = false;
                        break;
                    case (int)ECommandMessageCode.emProductStatus://本日存檔結束 清除緩存資料，重新插入
                        {
                            SystemLogger(LogStatus.NORMAL, this, "PRODUCT Clear:" + MsgString);
                            // MsgString must be a prefix of one of the three symbols (IndexOf
                            // returns 0); for example "TC.F.TWF" matches "TC.F.TWF.UV" and
                            // triggers ExchangeClear.
                            if (!string.IsNullOrWhiteSpace(MsgString) && (
                                m_symbolUV.IndexOf(MsgString) == 0 || m_symbolDV.IndexOf(MsgString) == 0 ||
                                m_symbol.IndexOf(MsgString) == 0))
                            {
                                ExchangeClear();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the symbol name, then marks the lookup as done. When already connected and not
        /// subscribed, it sets the flag first because DoSub checks it, and subscribes a shown
        /// panel.
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            m_symbolName = "";
            UpdateSymbolName();
            if (isQuoteApiConnected)
            {
                if (listSub.Count < 1)
                {
                    SystemLogger(LogStatus.NORMAL, this, "OnSymbolLookupUpdate isQuoteApiConnected:" + isQuoteApiConnected.ToString() + " isOnSymbolLookupUpdate:" + isOnSymbolLookupUpdate.ToString());
                    // A Visible or layout message that came before the lookup found DoSub not
                    // ready, so a shown panel subscribes now.
                    isOnSymbolLookupUpdate = true;
                    if (IsLoadedRun && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        // 檢查開收市時間
                        UpdateOpenCloseTime();
                        DoSub();
                    }
                }
            }
            // Also set when not yet connected, so the later connect callback finds the lookup
            // done.
            isOnSymbolLookupUpdate = true;
        }

        /// <summary>
        /// Fills the display name and instrument fields once; a non-empty name means the work is
        /// already done. Errors are logged and leave earlier values in place.
        /// </summary>
        private void UpdateSymbolName()
        {
            if (!string.IsNullOrWhiteSpace(m_symbolName))
                return;
            if (QuoteAPI == null)
                return;
            try
            {
                m_symbolName = TCoreAPI.Util.GetSymbolName(m_symbol);

                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(m_symbol);
                Numerator = Convert.ToInt32(info.Numerator);
                sTickSize = info.TickSize;
                // On a parse failure TryParse leaves 0, which is then replaced by -1.
                if (decimal.TryParse(sTickSize, out m_priceInterval))
                {
                    m_priceInterval *= 10000000000L;
                }
                else
                {
                    m_priceInterval = -1;
                }
                // For a ".HOT" symbol, the last dot-separated part of HotMonth plus " *" replaces
                // "HOT" in the name; a HotMonth of "A.B.C" turns "xHOT" into "xC *".
                if (!string.IsNullOrWhiteSpace(m_symbolName) && m_symbol.EndsWith(".HOT"))
                {
                    //回月
                    string sHotMonth = info.HotMonth.Split('.').Last();
                    m_symbolName = m_symbolName.Replace("HOT", sHotMonth + " *");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// idate is yyyyMMdd and itime is HHmmss, split by division: itime 134500 gives 13:45:00.
        /// The built value has Unspecified kind, which ToLocalTime treats as UTC. Out-of-range
        /// parts throw in the DateTime constructor; the error is logged and default(DateTime) is
        /// returned.
        /// </summary>
        private static DateTime UtcToLocal(int idate, int itime)
        {
            DateTime localTime = new DateTime();
            try
            {
                DateTime utcTime = new DateTime(
               idate / 10000,
               idate / 100 % 100,
               idate % 100,
               itime / 10000,
               itime / 100 % 100,
               itime % 100);
                localTime = utcTime.ToLocalTime();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "MainControl", ex.StackTrace);
                Func.SystemLogger(LogStatus.ERROR, "UtcToLocal:", idate.ToString() + "Time:" + itime);
            }

            return localTime;
        }

        /// <summary>
        /// 回呼(主要用來同步即時行情)
        /// </summary>
        /// <param name="SecurityType"></param>
        /// <param name="DataType"></param>
        /// <param name="QuoteData"></param>
        /// <param name="bstrModifiedFields"></param>
        private void QuoteAPI_OnQuoteDataSyn(int SecurityType, int DataType, object QuoteData, string bstrModifiedFields)
        {
            if (DataType == (int)EQuoteDataType.emQuote)
            {
                try
                {
                    if (SecurityType == (int)ESecurityType.emTFuture)
                    {
                        QuoteDataFuture quoteTF;
                        quoteTF = ((QuoteDataFuture)(QuoteData));
                        if (quoteTF.Symbol != m_symbol && quoteTF.Symbol != m_symbolUV && quoteTF.Symbol != m_symbolDV)
                            return;
                        UpdateSymbolName();
                        // A missing open, high, low or trade price is marked by long.MinValue, and
                        // such a snapshot is skipped.
                        if (quoteTF.OpeningPrice == long.MinValue || quoteTF.HighPrice == long.MinValue || quoteTF.LowPrice == long.MinValue || quoteTF.TradingPrice == long.MinValue)//開市前快照不處理 早盤收盤價等資料會有問題
                        {
                            return;
                        }
                        if (quoteTF.TradeDate == 0)//開市前快照不處理 交易日當開市時才有 ，否則等於 0
                        {
                            return;
                        }
                        if (m_nTradeDate != quoteTF.TradeDate)
                        {
                            m_nTradeDate = quoteTF.TradeDate;
                            // A trade date below 20180830 is replaced by today's local date,
                            // year*10000 + month*100 + day.
                            if (m_nTradeDate < 20180830)
                            {
                                m_nTradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                            }
                        }
                        iFilledTime = quoteTF.FilledTime;
                        UpdateQuote();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Routes pushed data: quotes go through the snapshot handler with an empty field list, and
        /// technical-analysis data goes to OnMinKData.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                switch (DataType)
                {
                    case (int)EQuoteDataType.emQuote:
                        QuoteAPI_OnQuoteDataSyn(SecurityType, DataType, QuoteData, "");
                        break;
                    case (int)EQuoteDataType.emTechnicalAnalysis:
                        OnMinKData(SecurityType, DataType, QuoteData);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Merges a symbol's minute-bar buffer into its series. The feed sends the whole day each
        /// time, so only items past Count plus skips are new; when nothing new has arrived only the
        /// last bar is refreshed.
        /// </summary>
        private void OnMinKData(int SecurityType, int DataType, object QuoteData)
        {
            TechanicalAnalysis analysis = ((TechanicalAnalysis)(QuoteData));
            // Only whole-day data (start and end both 0), as requested by DoSub, is used.
            if (analysis.StartTime != 0 || analysis.EndTime != 0)
                return;
            try
            {
                // An empty buffer for a named symbol empties all four series and every counter,
                // whichever of the three symbols it names.
                if (analysis.ItemCount <= 0 && !string.IsNullOrWhiteSpace(analysis.Symbol))
                {
                    {
                        lineDataDV.Clear();
                        lineDataUV.Clear();
                        lineDataTXF.Clear();
                        lastDVCount = 0;
                        lastUVCount = 0;
                        lastTXFCount = 0;
                        UVSkipTimes = 0;
                        DVSkipTimes = 0;
                        TXFSkipTimes = 0;

                        columnDataUVDV.Clear();
                        isFirstViewRangeSet = false;
                        m_nBeginDataIdx = 0;
                        Func.SystemLogger(LogStatus.NORMAL, this, "[DayTrend] 清盤 : " + analysis.Symbol);
                    }
                }
                else
                {
                    TechanicalAnalysisItem item = new GarviRex.TechanicalAnalysisItem();
                    int i = 0;
                    int nCompareEnd = 0;
                    int skipTimes = 0;

                    IXyDataSeries<DateTime, long> lineData1 = null;
                    IXyDataSeries<DateTime, long> lineData2 = null;
                    // i selects the counters to store afterwards: 0 UV, 1 DV, 2 the futures
                    // symbol. lineData2 is the other volume line and stays null for the futures
                    // symbol.
                    if (analysis.Symbol == m_symbolUV)
                    {
                        i = 0;
                        nCompareEnd = lineDataUV.Count - 1;
                        lineData1 = lineDataUV;
                        lineData2 = lineDataDV;
                        skipTimes = UVSkipTimes;
                    }
                    else if (analysis.Symbol == m_symbolDV)
                    {
                        i = 1;
                        nCompareEnd = lineDataDV.Count - 1;
                        lineData1 = lineDataDV;
                        lineData2 = lineDataUV;
                        skipTimes = DVSkipTimes;
                    }
                    else if (analysis.Symbol == m_symbol)
                    {
                        i = 2;
                        nCompareEnd = lineDataTXF.Count - 1;
                        lineData1 = lineDataTXF;
                        skipTimes = TXFSkipTimes;
                    }
                    // Clamped to 0 for an empty series, which the in-place update below skips.
                    if (nCompareEnd < 0)
                    {
                        nCompareEnd = 0;
                    }
                    // Series length plus skips equal to ItemCount means no new bar. Example: Count
                    // 100, skips 3, ItemCount 103 reads item 99 + 3 = 102 and rewrites series
                    // index 99.
                    if (lineData1 != null && lineData1.Count > 0 && lineData1.Count + skipTimes == analysis.ItemCount)
                    {
                        analysis.GetItem(nCompareEnd + skipTimes, item);
                        if (item.Close == long.MinValue)
                        {
                            Func.SystemLogger(LogStatus.NORMAL, this, "1 Strange 1MK, Symbol = " + analysis.Symbol + ", DataTime = " + item.Time + ", DataDate = " + item.Date);
                            return;
                        }
                        if (item.Time < 0 || item.Time > 240000 || item.Date < 19000000 || item.Date > 30000000)
                        {
                            Func.SystemLogger(LogStatus.NORMAL, this, "2 Strange 1MK, Symbol = " + analysis.Symbol + ", DataTime = " + item.Time + ", DataDate = " + item.Date);
                            return;
                        }
                        lineData1.Update(lineData1.Count - 1, item.Close / 10000000000);
                        // The last difference column is recomputed only after both UV and DV have
                        // loaded.
                        if (lastUVCount > 0 && lastDVCount > 0)
                        {
                            columnDataUVDV.Update(columnDataUVDV.Count - 1, (long)lineDataUV.LatestYValue - (long)lineDataDV.LatestYValue);
                        }
                        if (i == 0)
                        {
                            lastUVCount = analysis.ItemCount;
                        }
                        else if (i == 1)
                        {
                            lastDVCount = analysis.ItemCount;
                        }
                        else if (i == 2)
                        {
                            lastTXFCount = analysis.ItemCount;
                        }
                    }
                    else
                    {
                        // New items start right after the last handled one: series Count plus
                        // earlier skips.
                        int nStart = skipTimes;
                        if(lineData1!=null)
                        {
                            nStart += lineData1.Count;
                        }
                        for (int j = nStart; j < analysis.ItemCount; j++)
                        {
                            analysis.GetItem(j, item);
                            bool isTradingTime = false;
                            int op, cl;
                            // Each item's time must fall in a session. open == close means trading
                            // all day; open < close is an inclusive range. open > close crosses
                            // midnight: with 150000~050000, 230000 and 030000 pass and 100000
                            // fails. With no sessions loaded, every item is skipped.
                            for (int k = 0; k < m_iOpenTime.Count && k < m_iCloseTime.Count; k++)
                            {
                                op = m_iOpenTime[k];
                                cl = m_iCloseTime[k];
                                if (op == cl) // 整天24小時交易
                                {
                                    isTradingTime = true;
                                    break;
                                }
                                else if (op < cl && item.Time >= op && item.Time <= cl) // 代表op為起始, cl為結束
                                {
                                    isTradingTime = true;
                                    break;
                                }
                                else if (op > cl && item.Time >= op && item.Time < 240000) // 代表cl為隔天數來, op為開始
                                {
                                    isTradingTime = true;
                                    break;
                                }
                                else if (op > cl && item.Time >= 0 && item.Time <= cl) // 代表cl為今天到這時, op為開始
                                {
                                    isTradingTime = true;
                                    break;
                                }
                            }
                            if (!isTradingTime)
                            {
                                Func.SystemLogger(LogStatus.NORMAL, this, "Not Trading Tick, Symbol = " + analysis.Symbol + ", DataTime = " + item.Time + ", DataDate = " + item.Date + ", Close = " + item.Close);
                                // Each rejected item raises skipTimes, so the following items map
                                // to series index j - skipTimes.
                                skipTimes++;
                                continue;
                            }
                            if (item.Close == long.MinValue)
                            {
                                Func.SystemLogger(LogStatus.NORMAL, this, "3 Strange 1MK, Symbol = " + analysis.Symbol + ", DataTime = " + item.Time + ", DataDate = " + item.Date);
                                skipTimes++;
                                continue;
                            }
                            if (item.Time < 0 || item.Time > 240000 || item.Date < 19000000 || item.Date > 30000000)
                            {
                                Func.SystemLogger(LogStatus.NORMAL, this, "4 Strange 1MK, Symbol = " + analysis.Symbol + ", DataTime = " + item.Time + ", DataDate = " + item.Date);
                                skipTimes++;
                                continue;
                            }
                            // An index already present is rewritten in place; otherwise a new
                            // point is appended with the bar's local time.
                            if (lineData1.Count > j - skipTimes)
                            {
                                lineData1.Update(j - skipTimes, item.Close / 10000000000);
                            }
                            else
                            {
                                lineData1.Append(UtcToLocal(item.Date, item.Time), item.Close / 10000000000);
                            }
                            // Once UV and DV have both loaded, the shorter line gets a copy of its
                            // latest value at this bar's time, keeping both lines the same length
                            // so the difference uses matching indices.
                            if (i == 0 || i == 1)
                            {
                                if (lastDVCount != 0 && lastUVCount != 0)
                                {
                                    if (lineData1.Count != lineData2.Count)
                                    {
                                        if (lineData1.Count > lineData2.Count && lineData2.Count>0)
                                        {
                                            lineData2.Append(lineData1.XValues[j - skipTimes], (long)lineData2.LatestYValue);
                                        }
                                    }
                                }
                                // A column is appended only when both lines hold this index and
                                // the column series does not, so the column count never passes the
                                // shorter line.
                                if(lineDataUV.Count > j - skipTimes && lineDataDV.Count > j - skipTimes && columnDataUVDV.Count <= j - skipTimes)
                                columnDataUVDV.Append(UtcToLocal(item.Date, item.Time), lineDataUV.YValues[j - skipTimes] - lineDataDV.YValues[j - skipTimes]);
                            }
                        }
                        // The item count and skips are kept for the next callback; only UV and DV
                        // updates move the view.
                        if (i == 0)
                        {
                            lastUVCount = analysis.ItemCount;
                            UVSkipTimes = skipTimes;
                            calViewRange();
                        }
                        else if (i == 1)
                        {
                            lastDVCount = analysis.ItemCount;
                            DVSkipTimes = skipTimes;
                            calViewRange();
                        }
                        else if (i == 2)
                        {
                            lastTXFCount = analysis.ItemCount;
                            TXFSkipTimes = skipTimes;
                        }
                    }
                    // The first full load zooms to the data once UV and DV report the same item
                    // count; Invoke waits for the zoom before this method goes on.
                    if (!isFirstViewRangeSet && lastUVCount != 0 && lastDVCount != 0 && lastDVCount == lastUVCount)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        { 
                            sciChartSurface.ZoomExtents();
                            isFirstViewRangeSet = true;
                        }));
                    }
                    UpdateQuote();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Queued at Background priority on the UI thread. If the view's right edge is within one
        /// index of the last data index, it moves the view to end at that index, raising Min by one
        /// unless Min is 0. Example: view 10..99 with data max 100 becomes 11..100.
        /// </summary>
        public void calViewRange()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    if (VisibleRange == null || sciChartSurface?.XAxis?.DataRange?.Max == null)
                        return;
                    var max = (int)sciChartSurface.XAxis.DataRange.Max;
                    // Assigning through the VisibleRange setter also switches the latest-price
                    // annotation and the value modifier.
                    if (VisibleRange.Max >= max - 1)
                        VisibleRange = new IndexRange(VisibleRange.Min == 0 ? 0 : VisibleRange.Min + 1, max);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// Pushes the current values to the text blocks on the UI thread. The time shown comes from
        /// the last snapshot, or the clock when no trade date or a filled time outside 0..320000 is
        /// held.
        /// </summary>
        void UpdateQuote()
        {
            if (columnDataUVDV == null || lineDataUV == null || lineDataDV == null)
                return;
            DateTime dt = DateTime.Now;
            if (m_nTradeDate >= 1 && iFilledTime >= 0 && iFilledTime <= 320000)
            {
                dt = UtcToLocal(m_nTradeDate, iFilledTime);
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
           {
               try
               {
                   tbDateTime.Text = string.Format("{0:yy/MM/dd HH:mm:ss}", dt);
                   if (columnDataUVDV.Count > 0)
                   {
                       // Highest and lowest difference over all columns held.
                       tbMaxUVDVDiff.Text = string.Format("{0}", columnDataUVDV.YMax);
                       tbMinUVDVDiff.Text = string.Format("{0}", columnDataUVDV.YMin);

                       // The current difference is shown only while UV and DV have equal length;
                       // otherwise the text keeps its last value.
                       if (lineDataUV.Count == lineDataDV.Count)
                       {
                           tbNowUVDVDiff.Text = string.Format("{0}", columnDataUVDV.LatestYValue);
                       }

                       tbUV.Text = string.Format("{0}", lineDataUV.LatestYValue);
                       tbDV.Text = string.Format("{0}", lineDataDV.LatestYValue);
                   }
                   // The futures line's latest value positions LatestPriceAnnotation.
                   LatestPriceAnnotation.Y1 = lineDataTXF.LatestYValue;
               }
               catch (Exception ex)
               {
                   Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
               }
           }));
        }

        /// <summary>
        /// Reloads the trading sessions for m_symbol from the instrument info. Everything is
        /// cleared first, so an empty symbol or a parse error leaves empty or partly filled lists,
        /// and with empty lists OnMinKData skips every bar.
        /// </summary>
        private void UpdateOpenCloseTime()
        {
            try
            {
                m_sGmtDate = "";
                m_iOpenTime.Clear();
                m_iCloseTime.Clear();
                m_bNewFormatOCT = false;
                m_iOpenTimeSpe.Clear();
                m_iCloseTimeSpe.Clear();
                m_iOpenTimeSpe2.Clear();
                m_iCloseTimeSpe2.Clear();
                if (string.IsNullOrWhiteSpace(m_symbol))
                {
                    return;
                }
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(m_symbol);
                m_openclose = info.TradableTime;
                m_NewFormatOCT = info.NewFormatOCT;
                m_SpecificOCT = info.SpecificOCT;

                SystemLogger(LogStatus.NORMAL, this, m_symbol + "-SpecificOCT:" + m_SpecificOCT);
                mapSpecificOCT.Clear();
                char[] ocSplit = new char[] { '-', ',' };
                // SpecificOCT holds entries separated by '|', each "key:value". The value must
                // split on '-' or ',' into at least two non-blank parts; for example "k:a-b"
                // stores ["a","b"] under "k".
                string[] arrOCSpecial = m_SpecificOCT.Split('|');
                for (int i = 0; i < arrOCSpecial.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(arrOCSpecial[i]))
                    {
                        string[] arrOCSpecial2 = arrOCSpecial[i].Split(':');
                        if (arrOCSpecial2.Length > 1 &&
                            !string.IsNullOrWhiteSpace(arrOCSpecial2[0]) && !string.IsNullOrWhiteSpace(arrOCSpecial2[1]))
                        {
                            string[] arrOCSpecial3 = arrOCSpecial2[1].Split(ocSplit);
                            if (arrOCSpecial3.Length > 1 &&
                                !string.IsNullOrWhiteSpace(arrOCSpecial3[0]) && !string.IsNullOrWhiteSpace(arrOCSpecial3[1]))
                            {
                                string key = arrOCSpecial2[0];
                                mapSpecificOCT[key] = arrOCSpecial3;
                            }
                        }
                    }
                }
                SystemLogger(LogStatus.NORMAL, this, m_symbol + "-OpenCloseTime:" + m_openclose);
                m_bNewFormatOCT = false;
                if (string.IsNullOrWhiteSpace(m_NewFormatOCT))// for TC，無trading day
                {
                    // TradableTime holds ';'-separated "HH:MM~HH:MM" sessions, and a piece without
                    // exactly one '~' is ignored.
                    string[] openclose = m_openclose.Split(';');
                    foreach (string s in openclose)
                    {
                        string[] timezone = s.Split('~');
                        if (timezone.Length == 2)
                        {
                            // Hours times 10000 plus minutes times 100: "08:45" becomes 84500,
                            // matching the HHmmss form of bar times.
                            int opend = int.Parse(timezone[0].Substring(0, 2)) * 10000 + int.Parse(timezone[0].Substring(3)) * 100;
                            m_iOpenTime.Add(opend);
                            int closed = int.Parse(timezone[1].Substring(0, 2)) * 10000 + int.Parse(timezone[1].Substring(3)) * 100;
                            m_iCloseTime.Add(closed);
                        }
                    }
                }
                else // for II，特定星期幾
                {
                    // The new format must have exactly two '|' parts: the first is a session list
                    // parsed like TradableTime into the main lists.
                    string[] sOpenCloseSpNewFormat = m_NewFormatOCT.Split('|');
                    if (sOpenCloseSpNewFormat.Length == 2)
                    {
                        string[] sOpenCloseTimes = sOpenCloseSpNewFormat[0].Split(';');
                        foreach (string s in sOpenCloseTimes)
                        {
                            string[] timezone = s.Split('~');
                            if (timezone.Length == 2)
                            {
                                int opend = int.Parse(timezone[0].Substring(0, 2)) * 10000 + int.Parse(timezone[0].Substring(3)) * 100;
                                m_iOpenTime.Add(opend);
                                int closed = int.Parse(timezone[1].Substring(0, 2)) * 10000 + int.Parse(timezone[1].Substring(3)) * 100;
                                m_iCloseTime.Add(closed);
                            }
                        }
                        // The second part is split on ':'; with two parts and a non-blank second
                        // one, the first is parsed as sessions into the Spe lists and
                        // m_bNewFormatOCT is set.
                        string[] sOpenCloseEachDay = sOpenCloseSpNewFormat[1].Split(':');
                        if (sOpenCloseEachDay.Length == 2 && !string.IsNullOrWhiteSpace(sOpenCloseEachDay[1]))
                        {
                            m_bNewFormatOCT = true;
                            string[] sOpenCloseEachDayArray = sOpenCloseEachDay[0].Split(';');
                            foreach (string s in sOpenCloseEachDayArray)
                            {
                                string[] timezone = s.Split('~');
                                if (timezone.Length == 2)
                                {
                                    int opend = int.Parse(timezone[0].Substring(0, 2)) * 10000 + int.Parse(timezone[0].Substring(3)) * 100;
                                    m_iOpenTimeSpe.Add(opend);
                                    int closed = int.Parse(timezone[1].Substring(0, 2)) * 10000 + int.Parse(timezone[1].Substring(3)) * 100;
                                    m_iCloseTimeSpe.Add(closed);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void Notify([CallerMemberName] string propName = "")
        {
            // Raised on the calling thread; VisibleRange is set on the UI thread.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Also runs during re-docking and popups, so unsubscribing and tear-down depend on
        /// IsPopup, IsDockLayoutChanging and whether a parent remains.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //點登出會進入此區段，關閉看盤程式不會進入此區段
                IsLoadedRun = false;
                // A popup or layout change keeps the subscription; any other unload drops it.
                if (!IsPopup && !IsDockLayoutChanging)// 因為換膚關閉也會進入此區段，如果不是換膚或login，而是收到移除訊息，則Disconnect Quote
                {
                    DoUnsub();
                }
                // Recorded so the next Loaded does not re-subscribe straight away after the layout
                // change.
                if(IsDockLayoutChanging)
                {
                    m_nDockLayoutChanging = 1;
                }
                // No parent means the control has been removed: messages are unregistered, logout
                // runs on a worker thread and the chart is emptied.
                if (this.Parent == null && QuoteAPI != null)
                {
                    Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    Thread thdUnreg = new Thread(new ThreadStart(this.InitUnregThread));
                    thdUnreg.Start();
                    // Queued at ContextIdle on the UI thread; after it runs, the series references
                    // are null and the grid has no children.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        try
                        {
                            m_nBeginDataIdx = 0;
                            lineDataDV.Clear();
                            lineDataUV.Clear();
                            lineDataTXF.Clear();
                            LineSeriesDV = null;
                            LineSeriesUV = null;
                            LineSeriesTXF = null;
                            columnDataUVDV.Clear();
                            columnSeriesUVDV = null;
                            MainGrid.Children.Clear();
                        }
                        catch (Exception ex)
                        {
                            this.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                this.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Every line carries this control's hash in brackets, and the arguments are joined with no
        /// separator.
        /// </summary>
        private void SystemLogger(LogStatus status, object owner, params string[] args)
        {
            Func.SystemLogger(status, owner, "[" + this.TC_HashCode + "] " + string.Concat(args));
        }
        /// <summary>
        /// Set once in the constructor from GetHashCode.
        /// </summary>
        private string TC_HashCode { get; set; }
    }
}
