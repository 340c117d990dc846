/*
 * Builds one chart controller and the pieces it shares with every other chart. The constructor
 * creates the per-chart lists, queues and timers, then calls CreatControl, starts the draw timer
 * and connects the member and quote APIs. Symbol requests wait in two queues, and SendOrder sends
 * only the newest request in each. TimerDrawTechs redraws either everything or only the newest
 * bars, depending on counters set elsewhere. Global settings live in static tables keyed by
 * binding name, so every chart with the same name shares them. Drawn lines and indicator
 * parameters are saved to files whose names include m_custSettingKey.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using GarviRex;
using I4Framework;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Container;
using ValleTix.DrawLine;
using static I4Framework.Define;

namespace ValleTix.Controller
{
    /// <summary>
    /// The controller's constructor, its shared tables and the members its callers use that the
    /// other pieces do not hold.
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Static, so every chart shares it. RestoreCustSetting only adds or overwrites keys and
        /// never clears the map, so entries from earlier loads stay in it and are written back by
        /// SaveCustSetting.
        /// </summary>
        private static Dictionary<string, string> MapCustSetting = new Dictionary<string, string>();
        private static List<string> m_indexList = new List<string>();
        private static Dictionary<string, string[]> m_mapTechIndex = new Dictionary<string, string[]>();
        /// <summary>
        /// Static and public. It holds the value from whichever chart's quote API reported the
        /// server time difference most recently.
        /// </summary>
        public static TimeSpan m_spanServerTimeDiff;
        /// <summary>
        /// Outer key is the binding name and inner key is the setting key; each value is the
        /// BaseProperty created by TC_getGlobalBinding.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> mapGlobalBinding = new Dictionary<string, Dictionary<string, object>>();
        private static Dictionary<string, DataTable> GlobalSetting_db = new Dictionary<string, DataTable>();
        private static Dictionary<string, int> GlobalKbarOffset = new Dictionary<string, int>();
        /// <summary>
        /// Drawing-tool classes by type id, shared by all charts. Registering the same type again
        /// replaces the earlier class.
        /// </summary>
        private static Dictionary<int, BaseDrawLine> mapLineClass = new Dictionary<int, BaseDrawLine>();
        private static string EnableTechAppDDJS = "";
        private static List<string> listDDJSIndex = new List<string>();
        private static List<string> listDDJSTechIndex = new List<string>();
        private static ValleTix.Container.myPopup myPopup;
        private TCMemberLoginAPILib.MemberLoginAPI memberAPI;
        private bool RealCloseLine;
        private bool addSnyData;
        /// <summary>
        /// Suffix added to the custom-setting and draw-line file names. It stays empty until
        /// RestoreCustSetting sets it.
        /// </summary>
        private string m_custSettingKey = "";

        /// <summary>
        /// Every collection and timer is created before CreatControl runs and before any API is
        /// connected, so code reached from those calls finds them in place rather than null.
        /// </summary>
        public MultiMainControl(string GlogbalBindingName)
        {
            KDataList = new List<KData>();
            XDataList = new List<KData>();
            XDataList2 = new List<KData>();
            OriDataList = new List<KData>();
            OriDataList2 = new List<KData>();
            todayDataList = new List<KData>();
            todayDataList2 = new List<KData>();
            todayData_db = new DataTable("REALTIME");
            realData = new KData();
            m_LastQuote1 = new KData();
            m_LastQuote2 = new KData();
            formulaTool = new FormulaTool();
            techList = new List<BaseControl>();
            RTList = new List<RealTimeInterface>();
            quoteSubTopicList = new List<string>();
            timeScaleMonthList = new List<int>();
            mouseMoveCollection = new BlockingCollection<int>();
            keyRLCollection = new BlockingCollection<int>();
            mapLine = new Dictionary<int, string>();
            lineList = new List<System.Windows.Shapes.Path>();
            mylineList = new List<System.Windows.Shapes.Path>();
            ordlineList = new List<System.Windows.Shapes.Path>();
            drawList = new List<BaseControl>();
            mapDrawLine = new Dictionary<BaseControl, List<int>>();
            mapScaleMaxList = new Dictionary<int, double>();
            mapScaleMinList = new Dictionary<int, double>();
            mapScaleList = new Dictionary<int, BaseScale>();
            mapTechContainers = new Dictionary<int, ValleTixContainer>();
            mapMainKBar = new Dictionary<int, BaseControl>();
            m_chgLimitList = new List<int>();
            m_quoteData = new Mutex();
            m_chgSymbolList = new ConcurrentQueue<SymbolOrder>();
            m_chgSymbolList2 = new ConcurrentQueue<SymbolOrder>();
            m_OrderDataQueue = new ConcurrentQueue<SymbolOrder>();
            m_stopWatch = new Stopwatch();
            m_stopQuoteData = new Stopwatch();
            m_iOpenTime = new List<int>();
            m_iCloseTime = new List<int>();
            m_iOpenTimeSpe = new List<int>();
            m_iCloseTimeSpe = new List<int>();
            m_iOpenTimeSpe2 = new List<int>();
            m_iCloseTimeSpe2 = new List<int>();
            mapSpecificOCT = new Dictionary<string, string[]>();
            remotepathlist = new List<System.Windows.Shapes.Path>();

            // All three timers tick every 100 ms on this control's dispatcher, so their handlers
            // run on the UI thread. This constructor starts only the draw timer.
            m_timerOrderData = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            m_timerOrderData.Interval = TimeSpan.FromMilliseconds(100);
            m_timerOrderData.Tick += DoOrderData;
            m_timerDrawTechs = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
            m_timerDrawTechs.Tick += TimerDrawTechs;
            m_timerChangeSymbol = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            m_timerChangeSymbol.Interval = TimeSpan.FromMilliseconds(100);
            m_timerChangeSymbol.Tick += TimerChangeSymbol;

            CreatControl(GlogbalBindingName);
            m_timerDrawTechs.Start();

            // The membership permission query (DDJS) runs once the member API reports it is signed in.
            memberAPI = new TCMemberLoginAPILib.MemberLoginAPI();
            memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
            Connect(memberAPI);

            // The handlers are attached before Connect and subTopic, so callbacks raised while
            // connecting or subscribing reach this chart.
            QuoteAPI = new LormeLinAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
            QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
            QuoteAPI.OnServerTimeDiff += QuoteAPI_OnServerTimeDiff;
            TCoreAPI.Quote.Connect(QuoteAPI);
            subTopic();
        }

        /// <summary>
        /// The comparison chart's controller: symbols are added to the chart, not swapped. The
        /// header ("symbols|...|minsIndex") is read by the chart's own TechControl, not here.
        /// </summary>
        public MultiMainControl(string header, string GlogbalBindingName) : this(GlogbalBindingName)
        {
            // Set only after the chained constructor has finished, including CreatControl and
            // subTopic. From then on the TC_ list properties return the comparison lists instead
            // of wrapping the single symbol.
            m_bMultiSymbol = true;
        }

        private void QuoteAPI_OnServerTimeDiff(int TimeDiff)
        {
            // TimeDiff is in seconds; for example, 3 becomes a span of three seconds.
            m_spanServerTimeDiff = TimeSpan.FromSeconds(TimeDiff);
        }

        /// <summary>
        /// Detaches the same five handlers the constructor attached, logs out, and drops the
        /// reference. Later code that uses QuoteAPI sees null.
        /// </summary>
        private void ReleaseQuoteAPI()
        {
            QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
            QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
            QuoteAPI.OnSymbolLookupUpdate -= QuoteAPI_OnSymbolLookupUpdate;
            QuoteAPI.OnSetTopic -= QuoteAPI_OnSetTopic;
            QuoteAPI.OnServerTimeDiff -= QuoteAPI_OnServerTimeDiff;
            QuoteAPI.LoginOut();
            QuoteAPI = null;
        }

        /// <summary>
        /// Symbol lookups use the signed-in kind the shell records as the "LoginType" property.
        /// </summary>
        public int m_loginType { get { return Convert.ToInt32(Func.GetAppCommonProperty("LoginType", "0").ToString()); } }
        public int TC_DrawCursorType { get; set; }

        /// <summary>
        /// Moves the crosshair's horizontal line to the close of the bar under it.
        /// </summary>
        public void UpdateCrossH()
        {
            // Scale 0 is the main chart's scale. The index check keeps ShowIdx inside KDataList,
            // so the line is not moved when the cursor is off the data or the list is empty.
            BaseScale scale = TC_GetMainScale(0);
            if (ttH != null && scale != null && ShowIdx >= 0 && ShowIdx < KDataList.Count)
                ttH.Y = scale.GetPriceYcoordinate(KDataList[ShowIdx].Close);
        }

        /// <summary>
        /// Exposes the controller's own mutex. TimerDrawTechs instead locks each tech control's own
        /// mutex.
        /// </summary>
        public System.Threading.Mutex M_QuoteData { get { return m_quoteData; } }
        /// <summary>
        /// Appending TC_HashCode makes the message names unique to each chart instance.
        /// </summary>
        public string TC_CloseLoading { get { return "CloseLoading" + TC_HashCode; } }
        public string M_OnQuoteDataEnd { get { return "OnQuoteDataEnd" + TC_HashCode; } }

        /// <summary>
        /// A one-symbol chart (a second symbol or a formula is folded into the same bars) has that
        /// one entry in the symbol list and the per-symbol lists; a comparison chart has its own
        /// lists, one entry a symbol.
        /// </summary>
        public List<string> TC_symbolList { get { return m_bMultiSymbol ? symbolList : string.IsNullOrEmpty(m_symbol) ? new List<string>() : new List<string> { m_symbol }; } }
        /// <summary>
        /// In a single-symbol chart a new outer list is built on each call. Adding to that outer
        /// list does not change the controller, but the KDataList inside it is the live list.
        /// </summary>
        public List<List<KData>> TC_allDrawDataList { get { return m_bMultiSymbol ? allDrawDataList : new List<List<KData>> { KDataList }; } }
        public List<KData> TC_allDataList { get { return KDataList; } }
        /// <summary>
        /// Lists the pending symbols, main queue first, without taking them off either queue.
        /// </summary>
        public List<string> TC_rerecordSymbol { get { return m_chgSymbolList.Concat(m_chgSymbolList2).Select(o => o.symbol).ToList(); } }
        /// <summary>
        /// In the single-symbol case the wrapped inner lists are the controller's own fields, so
        /// changes made through them reach the controller.
        /// </summary>
        private List<string> symbolForiOpeniCloseTimeList { get { return m_bMultiSymbol ? m_symbolsOCT : new List<string> { m_symbol }; } }
        private List<List<int>> m_iOpenTimeList { get { return m_bMultiSymbol ? m_iOpenTimesOCT : new List<List<int>> { m_iOpenTime }; } }
        private List<List<int>> m_iCloseTimeList { get { return m_bMultiSymbol ? m_iCloseTimesOCT : new List<List<int>> { m_iCloseTime }; } }
        private List<List<int>> m_iOpenTimeSpeList { get { return m_bMultiSymbol ? m_iOpenTimesSpeOCT : new List<List<int>> { m_iOpenTimeSpe }; } }
        private List<List<int>> m_iCloseTimeSpeList { get { return m_bMultiSymbol ? m_iCloseTimesSpeOCT : new List<List<int>> { m_iCloseTimeSpe }; } }

        /// <summary>
        /// Both numbers are split by decimal digits: idate as yyyyMMdd into year, month and day,
        /// and itime as HHmmss. For example, itime 93005 gives 9 hours, 30 minutes and 5 seconds.
        /// The result is then treated as UTC and converted to local time.
        /// </summary>
        public static DateTime UtcToLocal(int idate, int itime)
        {
            try
            {
                return new DateTime(idate / 10000, idate / 100 % 100, idate % 100, itime / 10000, itime / 100 % 100, itime % 100, DateTimeKind.Utc).ToLocalTime();
            }
            catch (ArgumentOutOfRangeException)
            {
                // Any field outside its range, such as month 13 or minute 75, gives
                // DateTime.MinValue instead of an exception.
                return new DateTime();
            }
        }

        /// <summary>
        /// Taiwan futures and options: the night session can be left out of minute bars.
        /// </summary>
        private bool isTWFSymbol(string symbol = null)
        {
            // With no symbol given, a chart that has a second symbol is a combined chart and never
            // counts as a TWF symbol. Otherwise the main symbol is tested.
            if (symbol == null)
            {
                if (!string.IsNullOrEmpty(m_symbol2)) return false;
                symbol = m_symbol;
            }
            // Each of the three prefixes must appear at the very start of the symbol.
            return symbol.IndexOf("TC.F.TWF.") == 0 || symbol.IndexOf("TC.O.TWF.") == 0 || symbol.IndexOf("TC.F2.TWF.") == 0;
        }

        /// <summary>
        /// Minute bars load "mDefaultDay" days (5), every other bar type "DDefaultDay" days (365).
        /// </summary>
        public int getDefaultDays(int type, int minute_interval)
        {
            // The property text is read again on every call. Text that is not a number makes
            // Convert.ToInt32 throw.
            if (type == (int)TimePeriodType.MINUTE)
                return Convert.ToInt32(Func.GetAppCommonProperty("mDefaultDay", "5").ToString());
            return Convert.ToInt32(Func.GetAppCommonProperty("DDefaultDay", "365").ToString());
        }

        public static string TC_getShowSymbol(string symbol)
        {
            // Falls back to the raw symbol code when the core has no name for it.
            string name = TCoreAPI.Util.GetSymbolName(symbol);
            return string.IsNullOrEmpty(name) ? symbol : name;
        }

        /// <summary>
        /// Key of a chart: the symbol alone, or formula, symbol and second symbol.
        /// </summary>
        public static string GetSymbolMapKey(string symbol, string symbol2, string formula)
        {
            // For example, symbol "A", symbol2 "B" and formula "F" give "F&A&B". When symbol2 is
            // empty the formula is ignored and the key is just "A".
            if (string.IsNullOrEmpty(symbol2))
                return symbol;
            return formula + "&" + symbol + "&" + symbol2;
        }

        /// <summary>
        /// Sends the newest queued request of the main symbol once the previous one has been
        /// answered; TimerOrderData2 does the same for the second symbol.
        /// </summary>
        private void TimerOrderData()
        {
            SendOrder(m_chgSymbolList, ref IsOrderDataIng, true);
        }

        private void TimerOrderData2()
        {
            SendOrder(m_chgSymbolList2, ref IsOrderData2Ing, false);
        }

        /// <summary>
        /// Returns while a request is outstanding or nothing is queued. Otherwise it drains the
        /// whole queue and keeps only the last item, so if requests for A and then B are queued,
        /// only B is sent. SendOrder sets isOrdering but never clears it, so the next request waits
        /// until the flag is reset.
        /// </summary>
        private void SendOrder(ConcurrentQueue<SymbolOrder> queue, ref bool isOrdering, bool isMain)
        {
            if (isOrdering || queue.IsEmpty)
                return;
            SymbolOrder so = new SymbolOrder();
            while (queue.TryDequeue(out SymbolOrder next))
                so = next;
            isOrdering = true;
            if (isMain)
            {
                // For the main symbol only, the request's start and end times are kept as the data
                // being processed, and the group is told a K-data query has started. int.Parse
                // throws if either time is not numeric.
                ProcessingDataParam = new DataParameters { Symbol = so.symbol, StartTime = int.Parse(so.start_time), EndTime = int.Parse(so.end_time) };
                Func.SendMessage(this, MessageType.Notify, M_StartQueryKData, M_GroupName);
            }
            // The symbol is subscribed before its K-data order is registered.
            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, so.symbol);
            RegistOrder(so.symbol, so.start_time, so.end_time, so.type);
        }

        /// <summary>
        /// A positive m_nDrawTechsCount means a full redraw. Otherwise a positive m_nDrawLastBar
        /// means only the newest bars are redrawn. If both are zero the tick does nothing.
        /// </summary>
        private void TimerDrawTechs(object sender, EventArgs e)
        {
            if (techList == null || isCloseing)
                return;
            if (m_nDrawTechsCount > 0)
            {
                // The counters and flags are cleared before drawing, so a request that arrives
                // during this redraw is handled on a later tick rather than lost.
                m_nDrawTechsCount = 0;
                m_nDrawLastBar = 0;
                // The refresh flag is copied before it is cleared. m_bDrawTechsReDrawLines is
                // cleared here but not read in this method.
                bool refresh = m_bDrawTechsRefreshData;
                m_bDrawTechsRefreshData = false;
                m_bDrawTechsReDrawLines = false;
                if (refresh)
                    SetTechData(false);
                // Each container's background and scale are drawn first, using that row's current
                // maximum and minimum.
                foreach (ValleTixContainer container in mapTechContainers.Values)
                {
                    int row = container.rowIndex;
                    container.background.TC_ScaleInterface.TC_DrawScale(TC_GetScaleMax(row), TC_GetScaleMin(row), 6);
                    container.background.TC_DrawTech();
                }
                // ToList takes a copy, so changes to techList while drawing do not break the loop.
                // Background controls are skipped here.
                foreach (BaseControl tech in techList.ToList())
                {
                    if (tech is Background)
                        continue;
                    // Each tech is drawn while holding its own mutex. Exceptions are logged and
                    // swallowed, so ReleaseMutex is still reached and one failing tech does not
                    // stop the others.
                    tech.m_quoteData.WaitOne();
                    try
                    {
                        tech.TC_ScaleInterface?.TC_DrawScale(TC_GetScaleMax(tech.TC_row), TC_GetScaleMin(tech.TC_row), 6);
                        tech.TC_DrawTech();
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                    tech.m_quoteData.ReleaseMutex();
                }
                if (timeLine != null)
                    timeLine.TC_DrawTech(false);
            }
            else if (m_nDrawLastBar > 0)
            {
                DrawTechs(m_nDrawLastBar);
            }
        }

        /// <summary>
        /// Redraws the newest bars only.
        /// </summary>
        private void DrawTechs(int lastBars)
        {
            // The counter is cleared first, and real-time data is set only when at least one bar
            // was asked for.
            m_nDrawLastBar = 0;
            if (lastBars > 0)
                SetRealTimeData(false);
        }

        public void DrawTechs(bool refreshData, bool redrawline, string symbol)
        {
            // Forwards to the two-argument overload; the symbol argument is not passed on.
            DrawTechs(refreshData, redrawline);
        }

        private void SetBarWidth()
        {
            // Width is split evenly over the days in view, and the gap is a fifth of the bar. For
            // example, 600 px and 60 days give a 10 px bar with a 2 px gap.
            if (m_viewDays > 0 && TC_ViewCanvasWidth > 0)
            {
                TC_BarWidth = TC_ViewCanvasWidth / m_viewDays;
                TC_BarGap = TC_BarWidth / 5;
            }
        }

        public void TC_SetScaleWidth(double dwidth)
        {
            // Zero, negative or unchanged widths are ignored. The redraw runs only once K data is
            // ready.
            if (dwidth <= 0 || dwidth == TC_ViewCanvasWidth)
                return;
            TC_ViewCanvasWidth = dwidth;
            SetBarWidth();
            if (IsKDataReady)
                QuoteDataDrawTechs(false, true);
        }

        /// <summary>
        /// sparam is "first,last": bar indexes in the view, in either order, that become the view.
        /// </summary>
        public void TC_ZoomView(string sparam)
        {
            // The indexes are counted from TC_ViewBarIndex. For example, "40,10" gives first 10,
            // last 40 and 31 bars in view; with 200 bars in total and TC_ViewBarIndex 100, shift
            // is 200 - 141 = 59 bars from the right edge. A negative shift becomes 0, and text
            // without two integers throws.
            string[] idx = sparam.Split(',');
            int first = Math.Min(int.Parse(idx[0]), int.Parse(idx[1]));
            int last = Math.Max(int.Parse(idx[0]), int.Parse(idx[1]));
            int views = last - first + 1;
            int shift = TC_TotalBarCount - (TC_ViewBarIndex + last + 1);
            TC_SetSlider(Math.Max(shift, 0), views);
        }

        public void KeyLeft()
        {
            // A step of 1 for left and -1 for right is queued in keyRLCollection for whatever
            // consumes it.
            keyRLCollection.Add(1);
        }

        public void KeyRight()
        {
            keyRLCollection.Add(-1);
        }

        public void TC_forceRecovery()
        {
            // Reloads with every current parameter, so the symbol, period and view are unchanged.
            TC_GetKData(m_symbol, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2);
        }

        public void TC_setDecimalCnt(string stick)
        {

            // The decimal count is the number of characters after the first dot: "0.05" gives 2,
            // and "1" gives 0.
            s_decimal = stick;
            m_DecimalCnt = 0;
            if (stick.IndexOf(".") != -1)
            {
                m_DecimalCnt = stick.Length - stick.IndexOf(".") - 1;
            }

            // Parallel.ForEach only posts the work with BeginInvoke to each tech's dispatcher, so
            // this method returns before any update has run. Only Background techs on row 0 get
            // the new decimal count.
            Parallel.ForEach(techList, tech =>
            {
                tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    if (tech.ChartType == (int)TechChartType.Background && tech is Background)
                    {


                        try
                        {
                            int row = tech.TC_row;
                            if (row == 0)
                            {
                                tech.DecimalCnt = m_DecimalCnt;
                                tech.TC_ScaleInterface.TC_Decimal = m_DecimalCnt;
                                TC_GetScaleMax(row);
                                TC_GetScaleMin(row);
                            }
                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                        }
                    }

                }));
            });
        }

        /// <summary>
        /// The day's first trade of the chart's symbol opens today's bar.
        /// </summary>
        private void UpdateReferPrice(string symbol)
        {
            // Only the chart's own symbol counts, and only a positive first-trade price turns the
            // flag on.
            if (symbol == m_symbol)
                bEnableFirstTradePrice = lFirstTradePrice > 0;
        }

        /// <summary>
        /// Valuations of an underlying's options, "name=value" pairs separated by ',' or ';', go
        /// into the live bar's Greeks of the same names.
        /// </summary>
        private void GreeksValueCalc(string symbol, string date, string option, string greeksType, string body)
        {
            // Only body is used. For example, "Delta=5,Gamma=2;Vega=1" sets those three fields of
            // realData. Names must match public KData fields exactly, including case. Pairs naming
            // a non-long field, lacking '=', or holding a value that is not a long are skipped.
            // Values are stored as given, without the 10^10 price scaling.
            foreach (string pair in body.Split(',', ';'))
            {
                string[] kv = pair.Split('=');
                long value;
                System.Reflection.FieldInfo field = typeof(KData).GetField(kv[0].Trim());
                if (kv.Length == 2 && field != null && field.FieldType == typeof(long) && long.TryParse(kv[1], out value))
                    field.SetValue(realData, value);
            }
        }

        /// <summary>
        /// The first bars of a load: the view is rebuilt around them.
        /// </summary>
        private void DrawReviseMoveTest()
        {
            // The order matters: first the view index, then the maximum and minimum over that
            // view, then the bar count.
            SetViewIndex();
            GetViewMaxMin();
            SendListCount();
        }

        private void AddData4UpdateTechs()
        {
            SetTechData(true);
        }

        /// <summary>
        /// Puts the readouts on the bar under the crosshair, or on the last bar.
        /// </summary>
        private void RedrawXLineCursor()
        {
            // With an empty list and the mouse outside, idx is -1.
            int idx = TC_MOUSEIN ? ShowIdx : TC_TotalBarCount - 1;
            foreach (BaseControl tech in techList)
                tech.TC_ShowInfo(idx);
        }

        /// <summary>
        /// Drawn lines of the chart are kept in lineList; TC_drawLineClear takes them off the chart
        /// and TC_SaveDrawLine writes them ("geometry|color|thickness") beside the custom settings.
        /// </summary>
        public void TC_drawLineClear()
        {
            // Each path is removed from its parent when that parent is a Panel. The saved
            // draw-line file is left as it is.
            foreach (System.Windows.Shapes.Path path in lineList)
                (path.Parent as Panel)?.Children.Remove(path);
            lineList.Clear();
        }

        /// <summary>
        /// Takes the newest drawn line off the chart; the Delete key does the same.
        /// </summary>
        public void TC_drawLineReverse()
        {
            if (lineList.Count == 0)
                return;
            // The last entry in lineList is the most recently added line.
            System.Windows.Shapes.Path path = lineList[lineList.Count - 1];
            (path.Parent as Panel)?.Children.Remove(path);
            lineList.Remove(path);
        }

        public void Delete_Key()
        {
            TC_drawLineReverse();
        }

        public void TC_SaveDrawLine()
        {
            // Overwrites the file with one line per path, built from each Data, Stroke and
            // StrokeThickness as text. An empty lineList writes an empty file.
            File.WriteAllLines(Prop.AppUsersRootPath + TC_customFileName + m_custSettingKey + "DrawLine.txt",
                lineList.Select(p => p.Data + "|" + p.Stroke + "|" + p.StrokeThickness));
        }

        /// <summary>
        /// Folds a tick into one minute-bar list; the list's bars carry the tick's symbol.
        /// </summary>
        private bool setNowDataToMK(KData pData, List<KData> dataList, bool bUpdateMulti = false)
        {
            // An empty list returns false and leaves pData alone. Otherwise the caller's pData has
            // its symbol overwritten before it is passed to the list-of-lists overload.
            if (dataList.Count == 0)
                return false;
            pData.symbol = dataList[0].symbol;
            return setNowDataToMK(pData, new List<List<KData>> { dataList }, bUpdateMulti);
        }

        public string TC_ValueFormat(double dval, string symbol)
        {
            string retVal = "";
            // Only an empty string takes the unscaled path; a null symbol goes to
            // ConvertToDisplay. For example, 12345000000000 / 10^10 gives 1234.5.
            if (symbol == "")
            {
                retVal = (dval / 10000000000).ToString();
            }
            else
            {
                retVal = TCoreAPI.Util.ConvertToDisplay(symbol, (long)dval);
            }
            return retVal;
        }

        /// <summary>
        /// Tooltip text of a bar: its time on the first line, then "name:close".
        /// </summary>
        public string GetValleTixInfo(int idx)
        {
            // An index outside KDataList gives an empty string.
            if (idx < 0 || idx >= KDataList.Count)
                return "";
            KData k = KDataList[idx];
            return TC_GetTimeFormat(k.Date.ToString(), 1) + " " + k.Time + "\n" + TC_SymbolName + ":" + TCoreAPI.Util.ConvertToDisplay(m_symbol, k.Close);
        }

        #region 全域設定
        /// <summary>
        /// A setting's text parsed by its type (int, double, bool "true"/"1", brush).
        /// </summary>
        private static object ParseGlobalValue(GlobalSettingType type, string value)
        {
            // Bad integer or double text throws. A boolean is true only for "1" or "true" in any
            // case; any other text is false. Any other type is treated as a brush: text the
            // converter cannot read throws, and a result that is not a Brush becomes null.
            switch (type)
            {
                case GlobalSettingType.IntegerProperty:
                    return int.Parse(value);
                case GlobalSettingType.DoubleProperty:
                    return double.Parse(value);
                case GlobalSettingType.BooleanProperty:
                    return value == "1" || value.ToLower() == "true";
                default:
                    return new BrushConverter().ConvertFromString(value) as Brush;
            }
        }

        /// <summary>
        /// A setting's value: the shared table's column when it exists, else the default text
        /// parsed by type.
        /// </summary>
        public object TC_GetGlobalValue(GlobalSettingType type, string skey, string value)
        {
            // The table must have at least one row, since row 0 is read. A stored value is
            // returned as stored, with its own type; only the default text is parsed.
            DataTable db = TC_GlobalSetDB;
            if (db.Columns.Contains(skey) && db.Rows[0][skey] != DBNull.Value)
                return db.Rows[0][skey];
            return ParseGlobalValue(type, value);
        }

        /// <summary>
        /// One BaseProperty per binding name and key, shared by every chart of that binding name,
        /// so a change made through one reaches all of them.
        /// </summary>
        public object TC_getGlobalBinding(GlobalSettingType type, string skey, string value)
        {
            // The BaseProperty for a key is built once, from the value available the first time
            // that key is asked for. Later changes reach it only through TC_SetGlobalValue.
            if (!mapGlobalBinding.ContainsKey(m_GlogbalBindingName))
                mapGlobalBinding[m_GlogbalBindingName] = new Dictionary<string, object>();
            Dictionary<string, object> map = mapGlobalBinding[m_GlogbalBindingName];
            if (!map.ContainsKey(skey))
            {
                object val = TC_GetGlobalValue(type, skey, value);
                switch (type)
                {
                    case GlobalSettingType.IntegerProperty:
                        // The casts unbox, so the value must be exactly the type of its case; for
                        // example, an int column under DoubleProperty would not convert.
                        map[skey] = new BaseProperty<int>((int)val);
                        break;
                    case GlobalSettingType.DoubleProperty:
                        map[skey] = new BaseProperty<double>((double)val);
                        break;
                    case GlobalSettingType.BooleanProperty:
                        map[skey] = new BaseProperty<bool>((bool)val);
                        break;
                    default:
                        map[skey] = new BaseProperty<Brush>((Brush)val);
                        break;
                }
            }
            return map[skey];
        }

        /// <summary>
        /// Writes a setting into the shared table (adding its column) and into its BaseProperty.
        /// </summary>
        public void TC_SetGlobalValue(GlobalSettingType type, string skey, string value)
        {
            DataTable db = TC_GlobalSetDB;
            object val = ParseGlobalValue(type, value);
            if (!db.Columns.Contains(skey))
                db.Columns.Add(skey, val.GetType() == typeof(SolidColorBrush) ? typeof(Brush) : val.GetType());
            db.Rows[0][skey] = val;
            Dictionary<string, object> map;
            // Uses reflection to set the BaseProperty's Value. This happens only when a binding
            // already exists for this binding name and key; otherwise only the table changes.
            if (mapGlobalBinding.TryGetValue(m_GlogbalBindingName, out map) && map.ContainsKey(skey))
                map[skey].GetType().GetProperty("Value").SetValue(map[skey], val);
        }

        /// <summary>
        /// Binds a property of a control to a column of the shared settings table.
        /// </summary>
        public void TC_SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key, IValueConverter BindConvert = null)
        {
            // The binding path is the enum name of Key, so it must match a column name in the
            // shared table.
            Binding binding = new Binding(Key.ToString());
            binding.Source = TC_GlobalSetDB;
            binding.Converter = BindConvert;
            control.SetBinding(dp, binding);
        }
        #endregion

        #region 畫線
        public void TC_AddLineClass(int type, BaseDrawLine lineComponent)
        {
            // Shared by all charts; the last registration for a type wins.
            mapLineClass[type] = lineComponent;
        }

        public BaseDrawLine TC_DrawLineClass(int type)
        {
            BaseDrawLine line;
            // An unregistered type gives null.
            return mapLineClass.TryGetValue(type, out line) ? line : null;
        }

        /// <summary>
        /// Drawing tools, one "id;image;class;tooltip key" line each, from DrawLineList.txt beside
        /// ValleTixList.txt.
        /// </summary>
        public List<string> TC_LoadLineList()
        {
            string file = Prop.AppConfituresPath + "DrawLineList.txt";
            // Blank lines are dropped, and a missing file gives an empty list.
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim() != "").ToList() : new List<string>();
        }
        #endregion

        #region 自訂參數
        /// <summary>
        /// The path depends on m_custSettingKey, so RestoreCustSetting must set the key before
        /// settings are saved.
        /// </summary>
        private string CustSettingFile { get { return Prop.AppUsersRootPath + TC_customFileName + m_custSettingKey + "CustSetting.txt"; } }

        /// <summary>
        /// Loads the indicator parameters saved for this chart ("chartType:code:class=params").
        /// </summary>
        public void RestoreCustSetting(string key = "")
        {
            // The key is stored even when no file exists, so a later save writes to the keyed
            // file.
            m_custSettingKey = key;
            if (!File.Exists(CustSettingFile))
                return;
            foreach (string line in File.ReadAllLines(CustSettingFile))
            {
                // Each line is split at its first '=', so parameters may themselves contain '='.
                // Lines with no '=' or with '=' at the start are skipped, and a later duplicate
                // key overwrites an earlier one.
                int i = line.IndexOf('=');
                if (i > 0)
                    MapCustSetting[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }

        private void SaveCustSetting()
        {
            // Writes the whole static map, including entries loaded by other charts or under other
            // keys.
            File.WriteAllLines(CustSettingFile, MapCustSetting.Select(kv => kv.Key + "=" + kv.Value));
        }
        #endregion
    }
}
