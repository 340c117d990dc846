/*
 * Draws one symbol's intraday trend, with an optional second chart for the underlying and spread,
 * and a volume chart, all from minute bars the quote client delivers. The constructor registers
 * the host's message groups, makes three one-shot timers and logs in to the quote client on a
 * worker thread. A queued symbol reaches ChangeSymbol through m_timerChangeSymbol; it unsubscribes
 * the old legs, resets the chart and saves the setting, and DoSub then subscribes the new legs
 * once the client is connected and its symbols are loaded. Timer callbacks run off the UI thread,
 * so every helper that touches controls posts its work through Dispatcher.BeginInvoke.
 */
using GarviRex;
using I4Framework;
using LormeLinAdvAPILib;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.DiscontinuousAxis;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TWTickTrend;
using Xceed.Wpf.Toolkit;
using static I4Framework.Define;
using Timer = System.Timers.Timer;

namespace TWDayTrend
{
    /// <summary>
    /// The fields of the view and of the chart state, the constructor, and the set-up,
    /// subscription and drawing helpers that the other pieces call.
    /// </summary>
    public partial class SciDayTrendControl
    {
        #region view
        /// <summary>
        /// Kept by the hand-written InitializeComponent so the XAML content is loaded only once.
        /// </summary>
        private bool _contentLoaded;
        internal Grid tbSymbolNameContainer, HeaderBorder, ContentBorder, GridSlider, SeriesInfoGrid;
        internal TextBlock tbSymbolName, tbDateTimeTitle, tbPriceTitle, tbUpDnTitle, tbRecentMaxTitle, tbRecentMinTitle, tbSingleTitle, tbVolumeTitle,
            tbDateTime, tbPrice, tbUpDn, tbRecentMax, tbRecentMin, tbSingle, tbVolume, txtUpDown;
        internal ComboBox ComboBoxTrendTime, ComboBoxPriceScale;
        internal StackPanel stk1, spotInfoPanel;
        internal Border colorBorder, coverBorder;
        internal ToggleButton btn_Lock;
        internal Button Button1;
        internal CheckBox CheckBoxSpotTrend;
        internal RowDefinition RowSciMain, RowSciSpread, RowSciVolume;
        internal SciChartSurface sciChartSurface, sciChartSurfaceSpread, sciChartSurfaceVolume;
        internal FastLineRenderableSeries LineSeriesDayTrend, LineSeriesSpot;
        internal FastColumnRenderableSeries columnSeriesDayTrend, columnSeriesDayTrendSpread, columnSeriesDayTrendVolume;
        internal DiscontinuousDateTimeAxis TrendTimeAxis, SpotTimeAxis, VolumeTimeAxis;
        internal NumericAxis MainTrendAxis, SpotAxis, VolumeAxis;
        internal HorizontalLineAnnotation ReferencePriceAnnotation;
        internal TextAnnotation HighPriceAnnotation, LowPriceAnnotation, MaxVolAnnotation;
        internal ModifierGroup TrendGroup, VolumeGroup;
        internal CursorModifier DayTrendCursor, spotCursor, volumnCursor;
        internal Thumb chartSplitter1, chartSplitter2;
        internal RangeSlider slider;
        #endregion

        #region state
        private string TC_HashCode { get; set; }
        private LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// m_sOptUnderlying keeps the first four dot-separated parts of the symbol, so "A.B.C.D.E"
        /// gives "A.B.C.D".
        /// </summary>
        private string m_symbol = "", m_pureSymbol = "", m_symbolName = "", m_underlying = "", m_pureUnderlying = "", m_sOptUnderlying = "";
        private string m_sMyLayoutName = "", m_strVisibleLayout = "", tcore_exefile = "";
        /// <summary>
        /// TradeDate is a yyyyMMdd integer; zero makes UpdateOpenCloseTime fall back to today.
        /// </summary>
        private int TradeDate, iFilledTime, iTradeQuantity, iSingleColorType, m_nBeginDataIdx, m_nDockLayoutChanging, direction;
        /// <summary>
        /// long.MinValue marks a price not yet known; ResetInfo puts every one back to it, and the
        /// range, high/low and annotation code skip a value still at it.
        /// </summary>
        private long ReferencePrice = long.MinValue, LastPrice = long.MinValue, UpperLimitPrice = long.MinValue, LowerLimitPrice = long.MinValue,
            RecentHighPrice = long.MinValue, RecentLowPrice = long.MinValue, lYClosedPrice = long.MinValue, SpotReferencePrice = long.MinValue,
            lTradeVolume, lTradeVolumePrev = long.MinValue, lTradeDate, lTradeDatePrev, _lTradeDate, _lTradeDatePrev;
        private DateTime m_openTime, m_closeTime;
        private TimeSpan m_spanServerTimeDiff;
        private bool isQuoteAPIConnected, isOnSymbolLookupUpdate, _isShowSpotTrend, m_isShowSpotTrendBak, bUpdateLimit, IsLoadedRun, m_bVisibleStatus,
            m_bChangeSymbol, IsPopup, spreadMode, m_bIsLoadedOver, isRunInit, IsRestoreColumnsDone, IsDockLayoutChanging;
        private Spread SpreadParam;
        /// <summary>
        /// TrendData carries the price line's bars by time; UpdateHighLowPrice locks its SyncRoot
        /// while it reads the high and low arrays.
        /// </summary>
        private readonly OhlcDataSeries<DateTime, long> TrendData = new OhlcDataSeries<DateTime, long>();
        private readonly XyDataSeries<DateTime, long> VolumeData = new XyDataSeries<DateTime, long>(),
            SpotTrendData = new XyDataSeries<DateTime, long>(), SpreadTrendData = new XyDataSeries<DateTime, long>();
        private readonly List<TrendData> TrendDataList = new List<TrendData>(), SpotTrendDataList = new List<TrendData>(), SpreadTrendDataList = new List<TrendData>();
        private readonly Dictionary<string, bool> dictHoliday = new Dictionary<string, bool>();
        private readonly Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// listSub holds every symbol DoSub subscribed, so DoUnsub can undo exactly those and
        /// nothing else.
        /// </summary>
        private readonly List<string> m_listChangeSymbol = new List<string>(), listSub = new List<string>();
        private readonly ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
        private readonly double[] columnWidthDefine = { 1, 1, 1, 1, 1, 1, 1 };
        /// <summary>
        /// Each timer has AutoReset off, so a Start fires its callback once; a Start while the
        /// timer is still running adds no second call, which folds a burst of requests into one.
        /// </summary>
        private Timer m_timerChangeSymbol, m_timerSubSymbol, m_timerUpdateAnnotation;
        private Widget_VisibleStatus widget_VisibleStatus;
        private DiscontinuousLabelProvider LP;
        private SkipTimeSpan m_skipTimeSpan;
        private UpDownConverter upDownConverter;
        private MediaElement GifMedia;
        private long m_lHighPrice = long.MinValue, m_lLowPrice = long.MinValue, m_lMaxVolume = long.MinValue;
        private DateTime m_dtHighPrice, m_dtLowPrice, m_dtMaxVolume;
        #endregion

        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch { }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        /// <summary>
        /// Builds the view, wires the timers and palette providers, empties the series and hides
        /// the spot chart before any quote can arrive.
        /// </summary>
        public SciDayTrendControl()
        {
            InitializeComponent();
            TC_HashCode = GetHashCode().ToString();
            upDownConverter = (UpDownConverter)Resources["upDownConverter"];
            // UserControl_Unloaded unregisters these groups, plus "DockTrader_LastSymbol", when
            // the control leaves the layout; a group added here must be added there too.
            foreach (string group in new[] { "I4_ChangeSymbol", "DockTrader_SetLayoutName", "DockTrader_Visible", "DockTrader_Invisible",
                "DockTrader_PopupLayoutBegin", "DockTrader_PopupLayoutEnd", "DockTrader_LayoutChanging" })
            {
                Func.RegisterMessage(this, group);
            }

            // 100 ms after the newest symbol request, ChangeSymbol applies only the last one
            // queued.
            m_timerChangeSymbol = new Timer(100) { AutoReset = false };
            m_timerChangeSymbol.Elapsed += (s, e) => ChangeSymbol();
            m_timerSubSymbol = new Timer(100) { AutoReset = false };
            m_timerSubSymbol.Elapsed += (s, e) => DoSub();
            // 500 ms lets a run of bar updates settle before the marks are redrawn.
            m_timerUpdateAnnotation = new Timer(500) { AutoReset = false };
            m_timerUpdateAnnotation.Elapsed += (s, e) => UpdateAnnotation();

            // Set before Init, which reattaches the price line's series.
            LineSeriesDayTrend.PaletteProvider = new StrokePaletteProvider(this);
            columnSeriesDayTrendSpread.PaletteProvider = new SpreadPaletteProvider();
            Init();
            HideSpotTrend();

            // Logging in is kept off the UI thread. DoSub stays a no-op until the connection and
            // symbol lookup flags, which these handlers drive, are both true.
            new Thread(() =>
            {
                QuoteAPI = new LormeLinAPIEx();
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnServerTimeDiff += QuoteAPI_OnServerTimeDiff;
                QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
                QuoteAPI.Login();
            }).Start();
        }

        /// <summary>
        /// Bound to the spot-trend check box; the choice is kept for the next symbol.
        /// </summary>
        public bool IsShowSpotTrend
        {
            get { return _isShowSpotTrend; }
            set
            {
                // The copy in m_isShowSpotTrendBak is what SaveUserSetting writes out.
                _isShowSpotTrend = m_isShowSpotTrendBak = value;
                if (value)
                    ShowSpotTrend();
                else
                    HideSpotTrend();
                // Saving after the chart change means the host's stored setting always matches
                // what is shown.
                SaveUserSetting();
                Notify();
            }
        }

        /// <summary>
        /// Empties the series and the held bars and puts the price line back on its series.
        /// </summary>
        private void Init()
        {
            // ResetInfo runs first so no old price or extreme can be drawn against the emptied
            // series.
            ResetInfo();
            TrendData.Clear();
            VolumeData.Clear();
            SpotTrendData.Clear();
            SpreadTrendData.Clear();
            TrendDataList.Clear();
            SpotTrendDataList.Clear();
            SpreadTrendDataList.Clear();
            dictHoliday.Clear();
            // Bars are counted again from the start of the new data.
            m_nBeginDataIdx = 0;
            // Puts the emptied TrendData back on the price line in case another series was
            // attached to it.
            LineSeriesDayTrend.DataSeries = TrendData;
        }

        private void ResetInfo()
        {
            ReferencePrice = LastPrice = UpperLimitPrice = LowerLimitPrice = RecentHighPrice = RecentLowPrice = lYClosedPrice = SpotReferencePrice = long.MinValue;
            m_lHighPrice = m_lLowPrice = m_lMaxVolume = long.MinValue;
            lTradeVolume = 0;
            // Unlike lTradeVolume, the previous volume goes back to long.MinValue, so the first
            // volume after a reset has nothing to compare against.
            lTradeVolumePrev = long.MinValue;
            iFilledTime = iTradeQuantity = 0;
        }

        /// <summary>
        /// Applies the newest queued symbol: a new one resets the chart for it, the shown one is
        /// only subscribed again.
        /// </summary>
        private void ChangeSymbol()
        {
            try
            {
                // A fire with nothing queued does nothing.
                if (m_listChangeSymbol.Count == 0)
                    return;
                // Only the newest request counts; the older ones queued in the same 100 ms are
                // dropped by the Clear.
                string symbol = m_listChangeSymbol.Last();
                m_listChangeSymbol.Clear();
                // Asking again for the shown symbol keeps its bars and only renews the
                // subscriptions: unsubscribe, then DoSub on the next timer fire.
                if (symbol == m_symbol)
                {
                    DoUnsub();
                    m_timerSubSymbol?.Start();
                    return;
                }

                // Unsubscribing happens before m_symbol changes, while listSub still names the old
                // legs.
                DoUnsub();
                m_symbol = m_pureSymbol = symbol;
                // A symbol without an underlying leaves the field empty, and DoSub then skips it.
                m_underlying = m_pureUnderlying = TCoreAPI.Util.GetUnderlying(symbol) ?? "";
                m_sOptUnderlying = string.Join(".", symbol.Split('.').Take(4));
                // Cleared so UpdateSymbolName looks the name up again for the new symbol.
                m_symbolName = "";
                upDownConverter.Symbol = symbol;
                // An unset open time lets ExchangeClear rebuild the session range for the new symbol.
                m_openTime = new DateTime();
                // SaveUserSetting posts to the UI thread, so the message carries the new symbol.
                SaveUserSetting();
                ExchangeClear();
                Dispatcher.BeginInvoke(new Action(ShowLoading));
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error);
            }
        }

        /// <summary>
        /// Hands the host the state that ShowDefaultSymbol restores: symbol, lock, price scale,
        /// trend time and spot trend.
        /// </summary>
        private void SaveUserSetting()
        {
            // Posted to the UI thread because the lock button and combo boxes are read, and this
            // is called from timer threads too.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // For example "TXF,True,1,0,False" is symbol, lock checked, price scale index,
                // trend time index and spot-trend choice, in that order.
                string setting = string.Join(",", m_symbol, btn_Lock.IsChecked == true, ComboBoxPriceScale.SelectedIndex, ComboBoxTrendTime.SelectedIndex, m_isShowSpotTrendBak);
                Func.SendMessage(this, MessageType.Command, setting, "DockTrader_WriteUserSetting");
            }));
        }

        private DataParameters MinKParameters(string symbol)
        {
            // A symbol containing ".O." is requested with security type 3 and any other with 9; a
            // start and end of zero ask for no time bounds. DoSub and the unsubscribe calls build
            // the same parameters, so the unsubscribe matches the subscription.
            return new DataParameters { Symbol = symbol, SecurityType = symbol.IndexOf(".O.") < 0 ? 9 : 3, StartTime = 0, EndTime = 0 };
        }

        /// <summary>
        /// Subscribes quotes and minute bars of the symbol, its underlying and the spread, once
        /// the quote API is connected and its symbols are loaded.
        /// </summary>
        private void DoSub()
        {
            // Any missing piece makes this a no-op; the next symbol change or timer start tries
            // again.
            if (string.IsNullOrWhiteSpace(m_symbol) || QuoteAPI == null || !isQuoteAPIConnected || !isOnSymbolLookupUpdate)
                return;
            try
            {
                var symbols = new List<string> { m_symbol };
                // The underlying is added only when ChangeSymbol found one; the spread symbol only
                // in spread mode with parameters set.
                if (!string.IsNullOrEmpty(m_underlying))
                    symbols.Add(m_underlying);
                if (spreadMode && SpreadParam != null)
                    symbols.Add(SpreadParam.Symbol);
                foreach (string symbol in symbols)
                {
                    // Recorded before the calls so DoUnsub still knows the symbol even if a call
                    // below throws.
                    listSub.Add(symbol);
                    string result = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.TCIF_CODE.Price, symbol);
                    WriteLog($"SubSymbol {symbol} Result:{result}", LogStatus.Debug);
                    // Besides the price topic, each leg gets the minute-bar feed that fills the
                    // charts.
                    result = QuoteAPI.SubQuote((int)EQuoteType.emTechanicalAnalysis, MinKParameters(symbol));
                    WriteLog($"SubQuote MinK {symbol} Result:{result}", LogStatus.Debug);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error);
            }
        }

        /// <summary>
        /// Undoes every subscription DoSub recorded, for both the price topic and the minute bars.
        /// </summary>
        private void DoUnsub()
        {
            if (QuoteAPI == null)
                return;
            try
            {
                // Iterates a copy so the list can be cleared safely afterwards.
                foreach (string symbol in listSub.ToList())
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.TCIF_CODE.Price, symbol);
                    QuoteAPI.UnsubQuote((int)EQuoteType.emTechanicalAnalysis, MinKParameters(symbol));
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error);
            }
            // Outside the try, so the list is emptied even if an unsubscribe failed; a symbol is
            // never unsubscribed twice.
            listSub.Clear();
        }

        /// <summary>
        /// Drops only the spread leg's minute bars and leaves its price subscription as it is.
        /// </summary>
        private void UnsubSpread(string symbol)
        {
            QuoteAPI?.UnsubQuote((int)EQuoteType.emTechanicalAnalysis, MinKParameters(symbol));
        }

        private void ShowSpotTrend()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                columnSeriesDayTrendSpread.DataSeries = SpreadTrendData;
                LineSeriesSpot.DataSeries = SpotTrendData;
                SeriesValueModifier.SetIncludeSeries(LineSeriesSpot, true);
                // The spread row is given one star of height again, sharing the room with the main
                // and volume rows.
                RowSciSpread.Height = new GridLength(1, GridUnitType.Star);
                sciChartSurfaceSpread.Visibility = Visibility.Visible;
                LineSeriesSpot.Visibility = Visibility.Visible;
                spotInfoPanel.Visibility = Visibility.Visible;
            }));
        }

        private void UpdateSymbolName()
        {
            // Looks up once per symbol; ChangeSymbol clears m_symbolName so the next symbol is
            // looked up anew.
            if (!string.IsNullOrWhiteSpace(m_symbolName) || string.IsNullOrWhiteSpace(m_symbol))
                return;
            m_symbolName = TCoreAPI.Util.GetSymbolName(m_symbol) ?? "";
            // An unknown name shows the symbol code instead.
            Dispatcher.BeginInvoke(new Action(() => tbSymbolName.Text = string.IsNullOrWhiteSpace(m_symbolName) ? m_symbol : m_symbolName));
        }

        /// <summary>
        /// Reads the symbol's sessions ("08:45~13:45;15:00~05:00") for the trade date: the first
        /// open, the last close, and the sessions CanDraw keeps.
        /// </summary>
        private void UpdateOpenCloseTime()
        {
            if (string.IsNullOrWhiteSpace(m_symbol))
                return;
            try
            {
                var sessions = new List<TimeSpanRange>();
                // Each session is "open~close"; a malformed one is skipped rather than failing the
                // whole list.
                foreach (string session in TCoreAPI.Util.GetInstrumentInfo(m_symbol).TradableTime.Split(';'))
                {
                    string[] times = session.Split('~');
                    if (times.Length == 2 && TimeSpan.TryParse(times[0], out TimeSpan open) && TimeSpan.TryParse(times[1], out TimeSpan close))
                        sessions.Add(new TimeSpanRange(open, close));
                }
                // A yyyyMMdd trade date is split by division: year = /10000, month = %10000/100,
                // day = %100.
                DateTime tradeDay = TradeDate > 0 ? new DateTime(TradeDate / 10000, TradeDate % 10000 / 100, TradeDate % 100) : DateTime.Today;
                // With no sessions the chart spans the full day and no time is skipped.
                if (sessions.Count == 0)
                {
                    m_openTime = tradeDay;
                    m_closeTime = tradeDay.AddDays(1);
                    m_skipTimeSpan = null;
                    return;
                }
                // A first session that runs over midnight opens on the day before the trade date.
                DateTime start = tradeDay + sessions[0].Min;
                if (sessions[0].Min > sessions[0].Max)
                    start = start.AddDays(-1);
                // Each session opens at or after the previous close, moving to the next day where
                // the clock wraps. With "08:45~13:45;15:00~05:00" on day D: start D 08:45, first
                // close D 13:45, second open D 15:00, its close 05:00 falls before the open and
                // moves to D+1 05:00.
                DateTime end = start;
                foreach (var range in sessions)
                {
                    DateTime open = end.Date + range.Min;
                    if (open < end)
                        open = open.AddDays(1);
                    end = open.Date + range.Max;
                    if (end <= open)
                        end = end.AddDays(1);
                }
                m_openTime = start;
                m_closeTime = end;
                // The sessions are also kept so gaps between them are left out of the axes.
                m_skipTimeSpan = new SkipTimeSpan(sessions);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error);
            }
        }

        /// <summary>
        /// The overview slider spans the session in minutes.
        /// </summary>
        private void UpdateOverviewTradingTime()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                slider.Minimum = 0;
                // With the example sessions, D 08:45 to D+1 05:00 spans 1215 minutes; a close
                // before the open gives zero, not a negative range.
                slider.Maximum = Math.Max(0, (m_closeTime - m_openTime).TotalMinutes);
                // The slider starts selecting the whole session.
                slider.LowerValue = slider.Minimum;
                slider.HigherValue = slider.Maximum;
            }));
        }

        /// <summary>
        /// The three time axes show the whole session.
        /// </summary>
        private void UpdateVisibleRange()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var axis in new AxisBase[] { TrendTimeAxis, SpotTimeAxis, VolumeTimeAxis })
                {
                    axis.VisibleRange = new DateRange(m_openTime, m_closeTime);
                    // The limit keeps pan and zoom inside the session as well.
                    axis.VisibleRangeLimit = new DateRange(m_openTime, m_closeTime);
                }
            }));
        }

        /// <summary>
        /// The price axis follows the data, or with the second price scale spans the limit
        /// prices evenly around the reference price.
        /// </summary>
        private void UpdateTrendPriceVisibleRange()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The fixed scale needs both limits and the reference price known; otherwise the
                // axis follows the data.
                if (ComboBoxPriceScale.SelectedIndex != 0 && UpperLimitPrice != long.MinValue && LowerLimitPrice != long.MinValue && ReferencePrice != long.MinValue)
                {
                    // The wider of the two distances is used on both sides, so the reference stays
                    // centred: reference 100, upper 110 and lower 91 give 90 to 110.
                    long bound = Math.Max(Math.Abs(UpperLimitPrice - ReferencePrice), Math.Abs(LowerLimitPrice - ReferencePrice));
                    MainTrendAxis.AutoRange = AutoRange.Never;
                    MainTrendAxis.VisibleRange = new DoubleRange(ReferencePrice - bound, ReferencePrice + bound);
                }
                else
                {
                    MainTrendAxis.AutoRange = AutoRange.Always;
                }
            }));
        }

        /// <summary>
        /// Finds the session's highest and lowest price and largest volume, with their times.
        /// </summary>
        private void UpdateHighLowPrice()
        {
            // The lock keeps the arrays from changing under the scan while new bars are appended.
            lock (TrendData.SyncRoot)
            {
                for (int i = 0; i < TrendData.Count; i++)
                {
                    long high = TrendData.HighValues[i], low = TrendData.LowValues[i];
                    // Strict comparison keeps the time of the first bar on a tie. The extremes are
                    // not reset here, so they only widen until ResetInfo clears them.
                    if (high != long.MinValue && (m_lHighPrice == long.MinValue || high > m_lHighPrice))
                    {
                        m_lHighPrice = high;
                        m_dtHighPrice = TrendData.XValues[i];
                    }
                    if (low != long.MinValue && (m_lLowPrice == long.MinValue || low < m_lLowPrice))
                    {
                        m_lLowPrice = low;
                        m_dtLowPrice = TrendData.XValues[i];
                    }
                }
            }
            lock (VolumeData.SyncRoot)
            {
                for (int i = 0; i < VolumeData.Count; i++)
                {
                    // m_lMaxVolume starts at long.MinValue, so the first real volume always wins.
                    if (VolumeData.YValues[i] != long.MinValue && VolumeData.YValues[i] > m_lMaxVolume)
                    {
                        m_lMaxVolume = VolumeData.YValues[i];
                        m_dtMaxVolume = VolumeData.XValues[i];
                    }
                }
            }
        }

        /// <summary>
        /// Marks the high, the low, the largest volume and the reference price on the charts.
        /// </summary>
        private void UpdateAnnotation()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The reference line is set every time, even while the reference price is
                    // still unknown.
                    ReferencePriceAnnotation.Y1 = ReferencePrice;
                    // A mark whose value is still unknown is left where it was.
                    if (m_lHighPrice != long.MinValue)
                    {
                        HighPriceAnnotation.X1 = m_dtHighPrice;
                        HighPriceAnnotation.Y1 = m_lHighPrice;
                        HighPriceAnnotation.Text = TCoreAPI.Util.ConvertToDisplay(m_symbol, m_lHighPrice);
                    }
                    if (m_lLowPrice != long.MinValue)
                    {
                        LowPriceAnnotation.X1 = m_dtLowPrice;
                        LowPriceAnnotation.Y1 = m_lLowPrice;
                        LowPriceAnnotation.Text = TCoreAPI.Util.ConvertToDisplay(m_symbol, m_lLowPrice);
                    }
                    if (m_lMaxVolume != long.MinValue)
                    {
                        MaxVolAnnotation.X1 = m_dtMaxVolume;
                        MaxVolAnnotation.Y1 = m_lMaxVolume;
                        MaxVolAnnotation.Text = m_lMaxVolume.ToString();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error);
                }
            }));
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first so the Loaded handling runs again when the control comes back.
                IsLoadedRun = false;
                // A popup or a dock layout change unloads the control only for a while, so its
                // subscriptions are kept.
                if (!IsPopup && !IsDockLayoutChanging)
                    DoUnsub();
                if (IsDockLayoutChanging)
                    m_nDockLayoutChanging = 1;
                // A null Parent means the control was removed from the layout.
                if (Parent == null)
                {
                    foreach (string group in new[] { "I4_ChangeSymbol", "DockTrader_LastSymbol", "DockTrader_SetLayoutName", "DockTrader_Visible",
                        "DockTrader_Invisible", "DockTrader_PopupLayoutBegin", "DockTrader_PopupLayoutEnd", "DockTrader_LayoutChanging" })
                    {
                        Func.UnRegisterMessage(this, group);
                    }
                    // Only a control taken out of the layout stops its widget and releases
                    // everything; an unload with a parent keeps them.
                    widget_VisibleStatus?.Stop();
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error);
            }
        }

        private void ComboBoxTrendTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the control is loaded, as while settings are
            // restored, neither requery nor overwrite the saved setting.
            if (!IsLoaded)
                return;
            UpdateQuote();
            SaveUserSetting();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
                return;
            UpdateTrendPriceVisibleRange();
            SaveUserSetting();
        }

        private void btn_Lock_Click(object sender, RoutedEventArgs e)
        {
            SaveUserSetting();
        }

        /// <summary>
        /// A double click puts both the time axes and the price axis back to their full range after
        /// zooming or panning.
        /// </summary>
        private void sciChartSurface_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UpdateVisibleRange();
            UpdateTrendPriceVisibleRange();
        }

        /// <summary>
        /// The cursor readout follows the mouse over the charts.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(sender as IInputElement);
            // The 10-pixel offset keeps the readout beside the pointer instead of under it.
            SeriesInfoGrid.Margin = new Thickness(point.X + 10, point.Y + 10, 0, 0);
        }
    }
}
