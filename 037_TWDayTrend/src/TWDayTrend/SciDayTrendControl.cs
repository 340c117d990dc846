/*
 * Feeds minute-bar snapshots into the day-trend chart series, and also manages the column grid
 * beside the chart and a looping loading animation. AddMinKData, AddSpotMinKData and
 * AddSpreadMinKData each keep a cached bar list (TrendDataList, SpotTrendDataList,
 * SpreadTrendDataList) next to a chart data series. The first two compare each snapshot with their
 * cache: an empty snapshot clears, a mismatched first bar resets, an equal count replaces the last
 * bar, and a larger count appends only the new bars. AddSpreadMinKData rebuilds its series from
 * scratch on every call. Each bar is converted with UtcToLocal and is plotted only if CanDraw
 * accepts its time, and holiday lookups are memoized in the shared dictHoliday. Column visibility
 * is stored as a comma list, and RestoreColumnSetting must run before SaveColumnSetting will write
 * anything.
 */
using I4Framework;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;

namespace TWDayTrend
{
    public partial class SciDayTrendControl
    {
        /// <summary>
        /// Handles snapshots for m_symbol only. A snapshot is skipped when both StartTime and
        /// EndTime are non-zero, so a snapshot with just one non-zero bound still gets through. The
        /// method feeds the candle series TrendData, the volume series VolumeData and the raw cache
        /// TrendDataList.
        /// </summary>
        private void AddMinKData(GarviRex.TechanicalAnalysis Techanical)
        {
            if (Techanical == null)
                return;

            if (Techanical.Symbol != m_symbol || (Techanical.StartTime != 0 && Techanical.EndTime != 0))
                return;

            try
            {
                // An empty snapshot that still names a symbol is treated as a session clear. All
                // cached and plotted bars are dropped, and the trading window is recomputed for
                // today.
                if (Techanical.ItemCount <= 0)
                {
                    if (!string.IsNullOrWhiteSpace(Techanical.Symbol))
                    {
                        TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                        WriteLog($"[DayTrend] 清盤 : {Techanical.Symbol}, TradeDate:{TradeDate}", Define.LogStatus.Debug, nameof(AddMinKData));
                        m_nBeginDataIdx = 0;
                        ResetInfo();
                        TrendData.Clear();
                        VolumeData.Clear();
                        TrendDataList.Clear();

                        // The close time is saved first so that the overview and visible ranges
                        // are recomputed only when UpdateOpenCloseTime moves the close later. An
                        // equal or earlier close leaves the axes as they are.
                        var old_closeTime = m_closeTime;
                        UpdateOpenCloseTime();
                        if (m_closeTime > old_closeTime)
                        {
                            UpdateOverviewTradingTime();
                            UpdateVisibleRange();
                        }

                        // Annotation text and the loading element belong to the UI, so clearing
                        // them is queued on the Dispatcher at ContextIdle. The delegate runs after
                        // this method returns, so it needs its own try/catch; the outer handler
                        // does not cover it.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
                            try
                            {
                                HighPriceAnnotation.Text = "";
                                LowPriceAnnotation.Text = "";
                                MaxVolAnnotation.Text = "";

                                // The MediaEnded handler is detached before removal; otherwise
                                // gifMedia_MediaEnded could still fire and call ShowLoading, which
                                // would add a new animation.
                                if (GifMedia != null)
                                {
                                    GifMedia.MediaEnded -= gifMedia_MediaEnded;
                                    (sciChartSurface.Parent as Grid).Children.Remove(GifMedia);
                                    GifMedia = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddMinKData));
                            }
                        }));

                        // Records the current symbol in m_listChangeSymbol and starts
                        // m_timerChangeSymbol when that timer exists.
                        m_listChangeSymbol.Add(m_symbol);
                        m_timerChangeSymbol?.Start();
                    }

                    return;
                }

                // A single item object is reused, and each GetItem call refills it. For that
                // reason, every stored bar is copied into a new TrendData instead of keeping a
                // reference to item.
                var item = new GarviRex.TechanicalAnalysisItem();
                Techanical.GetItem(Techanical.ItemCount - 1, item);

                // With nothing plotted and the newest bar dated after TradeDate, a new session has
                // begun. TradeDate and the open/close window must move forward before CanDraw is
                // asked about the new bars, or they would all fall outside the old window.
                if (TrendData.Count == 0 && TradeDate < item.Date)
                {
                    WriteLog("New day and data count is zero.", Define.LogStatus.Debug, nameof(AddMinKData));
                    TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;

                    var old_closeTime = m_closeTime;
                    UpdateOpenCloseTime();
                    if (m_closeTime > old_closeTime)
                    {
                        UpdateOverviewTradingTime();
                        UpdateVisibleRange();
                    }
                }

                // The first bar of the snapshot is compared with the first cached bar. If the date
                // or time differs, the snapshot is a different series, so everything is cleared.
                // TrendDataList.Count then drops to 0, and the append branch below rebuilds all
                // bars from index 0.
                Techanical.GetItem(0, item);
                if (TrendDataList.Count > 0)
                {
                    if (TrendDataList.First().Date != item.Date || TrendDataList.First().Time != item.Time)
                    {
                        WriteLog("Data not fit", Define.LogStatus.Debug, nameof(AddMinKData));
                        ResetInfo();
                        TrendDataList.Clear();
                        TrendData.Clear();
                        VolumeData.Clear();

                        TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                        var old_closeTime = m_closeTime;
                        UpdateOpenCloseTime();
                        if (m_closeTime > old_closeTime)
                        {
                            UpdateOverviewTradingTime();
                            UpdateVisibleRange();
                        }
                    }
                }

                //沒有新原始的指數資料
                if (TrendDataList.Count == Techanical.ItemCount)
                {
                    // With equal counts, only the last bar can have changed (the minute still
                    // forming). It replaces the cached entry and, if drawable, updates the chart's
                    // last point in place instead of adding a new one.
                    Techanical.GetItem(Techanical.ItemCount - 1, item);
                    TrendData trends = new TrendData(item.Date, item.Time, item.Open, item.High, item.Low, item.Close, item.Volume);
                    DateTime dt = UtcToLocal(item.Date, item.Time);
                    TrendDataList[TrendDataList.Count - 1] = trends;
                    if (CanDraw(dt))
                    {
                        // long.MinValue marks a missing price or volume. Such values are left out
                        // of the chart, but the cached list still stores them.
                        if (item.Close != long.MinValue)
                            TrendData.Update(dt, item.Open, item.High, item.Low, item.Close);
                        if (item.Volume != long.MinValue)
                            VolumeData.Update(dt, item.Volume);

                        UpdateHighLowPrice();
                    }
                }
                else if (Techanical.ItemCount > TrendDataList.Count)
                {
                    //有新資料
                    int itemyCount = TrendDataList.Count;
                    // New bars are collected into sorted dictionaries keyed by local time.
                    // Repeated times collapse to the last write, and the keys come out in
                    // ascending order, which a single Append call needs.
                    var tempDatas = new SortedDictionary<DateTime, TrendData>();
                    var tempVolDatas = new SortedDictionary<DateTime, long>();
                    for (int i = itemyCount; i < Techanical.ItemCount; i++)
                    {
                        Techanical.GetItem(i, item);
                        TrendData trends = new TrendData(item.Date, item.Time, item.Open, item.High, item.Low, item.Close, item.Volume);

                        DateTime dt = UtcToLocal(item.Date, item.Time);

                        //最後一筆紀錄有跨日的現象 (修正清盤後的清單，時間在回溯的情況產生)
                        if (TrendDataList.Count > 0)
                        {
                            // When the new bar falls on a later date than the last cached bar and
                            // TrySetDayBack reports the previous day as a holiday, the plotted
                            // series are cleared. Every cached bar is then re-keyed onto the date
                            // string returned in ytday, keeping its own Time, and goes into the
                            // same batch as the new bars.
                            DateTime preDt = UtcToLocal(TrendDataList.Last().Date, TrendDataList.Last().Time);
                            if (TrySetDayBack(dt, preDt, out string ytday))
                            {
                                TrendData.Clear();
                                VolumeData.Clear();

                                for (int j = 0; j < TrendDataList.Count; j++)
                                {
                                    DateTime _dt = UtcToLocal(int.Parse(ytday), TrendDataList[j].Time);
                                    if (CanDraw(_dt))
                                    {
                                        tempDatas[_dt] = TrendDataList[j].Clone();
                                        tempVolDatas[_dt] = TrendDataList[j].Volume;
                                    }
                                }
                            }
                        }

                        // Every bar is cached, including ones CanDraw rejects, so
                        // TrendDataList.Count stays equal to the snapshot's ItemCount. The
                        // equal-count and append branches depend on that on the next call.
                        TrendDataList.Add(trends);

                        // Each bar has its own try block, so one bad bar is logged with its raw
                        // date and time and the loop continues with the rest.
                        try
                        {
                            if (CanDraw(dt))
                            {
                                if (item.Close != long.MinValue)
                                {
                                    tempDatas[dt] = new TrendData(item.Date, item.Time, item.Open, item.High, item.Low, item.Close, item.Volume);
                                }
                                if (item.Volume != long.MinValue)
                                {
                                    tempVolDatas[dt] = item.Volume;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddMinKData));
                            Func.SystemLogger(Define.LogStatus.Error, this, "item.Date=" + item.Date.ToString() + ", item.Time=" + item.Time.ToString());
                        }
                    }

                    // The batch is appended only if its earliest time is later than the series'
                    // current XMax, which keeps the x values ascending. Otherwise none of the
                    // batch is plotted, though the bars remain cached.
                    if (tempDatas.Keys.Count > 0 && tempDatas.Keys.First() > (DateTime)TrendData.XMax)
                    {
                        TrendData.Append(tempDatas.Keys, tempDatas.Values.Select(i => i.Open)
                            , tempDatas.Values.Select(i => i.High), tempDatas.Values.Select(i => i.Low), tempDatas.Values.Select(i => i.Close));

                        VolumeData.Append(tempVolDatas.Keys, tempVolDatas.Values);
                    }

                    // High/low, annotations and the price axis range are recomputed once per batch
                    // instead of once per bar.
                    UpdateHighLowPrice();
                    UpdateAnnotation();
                    UpdateTrendPriceVisibleRange();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddMinKData));
            }
        }

        /// <summary>
        /// Follows the same compare, update or append pattern for the underlying (m_underlying),
        /// but keeps only closing prices in SpotTrendData. A snapshot is ignored if either
        /// StartTime or EndTime is non-zero. An empty snapshot clears only the spot series, with no
        /// session reset.
        /// </summary>
        private void AddSpotMinKData(GarviRex.TechanicalAnalysis Techanical)
        {
            if (Techanical == null)
                return;

            if (Techanical.Symbol != m_underlying || Techanical.StartTime != 0 || Techanical.EndTime != 0)
                return;

            try
            {
                if (Techanical.ItemCount <= 0)
                {
                    if (!string.IsNullOrWhiteSpace(Techanical.Symbol))
                    {
                        SpotTrendData.Clear();
                        SpotTrendDataList.Clear();
                    }
                    return;
                }

                var item = new GarviRex.TechanicalAnalysisItem();

                Techanical.GetItem(0, item);
                if (SpotTrendDataList.Count > 0)
                {
                    if (SpotTrendDataList.First().Date != item.Date || SpotTrendDataList.First().Time != item.Time)
                    {
                        WriteLog("Data not fit", Define.LogStatus.Debug, nameof(AddSpotMinKData));

                        SpotTrendDataList.Clear();
                        SpotTrendData.Clear();
                    }
                }

                //沒有新原始的指數資料
                if (SpotTrendDataList.Count == Techanical.ItemCount)
                {
                    Techanical.GetItem(Techanical.ItemCount - 1, item);
                    TrendData trends = new TrendData(item.Date, item.Time, item.Open, item.High, item.Low, item.Close, item.Volume);

                    DateTime dt = UtcToLocal(item.Date, item.Time);
                    // The counts are equal in this branch, so ItemCount - 1 is also the last index
                    // of SpotTrendDataList.
                    SpotTrendDataList[Techanical.ItemCount - 1] = trends;
                    if (CanDraw(dt))
                    {
                        if (item.Close != long.MinValue)
                        {
                            // High/low is refreshed only when a valid close was written; a missing
                            // close leaves the spot line and high/low unchanged.
                            SpotTrendData.Update(dt, item.Close);
                            UpdateHighLowPrice();
                        }
                    }
                }
                else
                {
                    var tempDatas = new SortedDictionary<DateTime, long>();

                    for (int i = SpotTrendDataList.Count; i < Techanical.ItemCount; i++)
                    {
                        Techanical.GetItem(i, item);
                        TrendData trends = new TrendData(item.Date, item.Time, item.Open, item.High, item.Low, item.Close, item.Volume);

                        DateTime dt = UtcToLocal(item.Date, item.Time);

                        if (SpotTrendDataList.Count > 0)
                        {
                            DateTime preDt = UtcToLocal(SpotTrendDataList.Last().Date, SpotTrendDataList.Last().Time);
                            // Works like TrySetDayBack but inline: the holiday is looked up for
                            // m_pureUnderlying, and no LP day-back fields are set.
                            if (dt.Date > preDt.Date)
                            {
                                string ytday = getYesterday(int.Parse(dt.ToString("yyyyMMdd")));
                                // dictHoliday is keyed only by the date string and is shared with
                                // AddSpreadMinKData and TrySetDayBack, so an entry cached by one
                                // of them answers later lookups in all of them.
                                if (!dictHoliday.Keys.Contains(ytday))
                                {
                                    // An isHoliday result of exactly 1 is stored as a holiday; any
                                    // other return value is stored as false.
                                    dictHoliday.Add(ytday, QuoteAPI.isHoliday(ytday, m_pureUnderlying) == 1);
                                }

                                if (QuoteAPI != null && dictHoliday[ytday])
                                {
                                    SpotTrendData.Clear();

                                    for (int j = 0; j < SpotTrendDataList.Count; j++)
                                    {
                                        DateTime _dt = UtcToLocal(int.Parse(ytday), SpotTrendDataList[j].Time);
                                        if (CanDraw(_dt))
                                        {
                                            tempDatas[_dt] = SpotTrendDataList[j].Close;
                                        }
                                    }
                                }
                            }
                        }

                        SpotTrendDataList.Add(trends);

                        try
                        {
                            if (CanDraw(dt))
                            {
                                if (item.Close != long.MinValue)
                                {
                                    tempDatas[dt] = item.Close;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddSpotMinKData));
                            Func.SystemLogger(Define.LogStatus.Error, this, "item.Date=" + item.Date.ToString() + ", item.Time=" + item.Time.ToString());
                        }
                    }

                    if (tempDatas.Keys.Count > 0 && tempDatas.Keys.First() > (DateTime)SpotTrendData.XMax)
                    {
                        SpotTrendData.Append(tempDatas.Keys, tempDatas.Values);
                    }

                    UpdateHighLowPrice();
                    UpdateAnnotation();
                    UpdateTrendPriceVisibleRange();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddSpotMinKData));
            }
        }

        /// <summary>
        /// Runs only in spreadMode with SpreadParam set, and only for SpreadParam.Symbol snapshots
        /// with zero StartTime and EndTime. UnsubSpread is called on the symbol before anything
        /// else, and the spread series is always rebuilt from the full snapshot.
        /// </summary>
        private void AddSpreadMinKData(GarviRex.TechanicalAnalysis Techanical)
        {
            if (!spreadMode)
                return;

            if (Techanical == null || SpreadParam == null)
                return;

            if (Techanical.Symbol != SpreadParam.Symbol || Techanical.StartTime != 0 || Techanical.EndTime != 0)
                return;

            UnsubSpread(Techanical.Symbol);

            try
            {
                // Clearing happens before the count check, so an empty snapshot leaves the spread
                // series and cache empty.
                SpreadTrendData.Clear();
                SpreadTrendDataList.Clear();

                if (Techanical.ItemCount <= 0)
                    return;

                var item = new GarviRex.TechanicalAnalysisItem();

                var tempDatas = new SortedDictionary<DateTime, long>();
                // Starts at index 0 every time because the cache was just cleared. The cross-day
                // holiday handling matches AddSpotMinKData.
                for (int i = 0; i < Techanical.ItemCount; i++)
                {
                    Techanical.GetItem(i, item);
                    TrendData trends = new TrendData(item.Date, item.Time, item.Open, item.High, item.Low, item.Close, item.Volume);

                    DateTime dt = UtcToLocal(item.Date, item.Time);

                    if (SpreadTrendDataList.Count > 0)
                    {
                        DateTime preDt = UtcToLocal(SpreadTrendDataList.Last().Date, SpreadTrendDataList.Last().Time);
                        if (dt.Date > preDt.Date)
                        {
                            string ytday = getYesterday(int.Parse(dt.ToString("yyyyMMdd")));
                            if (!dictHoliday.Keys.Contains(ytday))
                            {
                                dictHoliday.Add(ytday, QuoteAPI.isHoliday(ytday, m_pureUnderlying) == 1);
                            }

                            if (QuoteAPI != null && dictHoliday[ytday])
                            {
                                SpreadTrendData.Clear();

                                for (int j = 0; j < SpreadTrendDataList.Count; j++)
                                {
                                    DateTime _dt = UtcToLocal(int.Parse(ytday), SpreadTrendDataList[j].Time);
                                    if (CanDraw(_dt))
                                    {
                                        tempDatas[_dt] = SpreadTrendDataList[j].Close;
                                    }
                                }
                            }
                        }
                    }

                    // Every bar is cached whether or not it is drawable; the cross-day check
                    // compares against the last cached bar.
                    SpreadTrendDataList.Add(trends);

                    try
                    {
                        if (CanDraw(dt))
                        {
                            if (item.Close != long.MinValue)
                            {
                                tempDatas[dt] = item.Close;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddSpreadMinKData));
                        Func.SystemLogger(Define.LogStatus.Error, this, "item.Date=" + item.Date.ToString() + ", item.Time=" + item.Time.ToString());
                    }
                }

                // After the Clear above, this guard decides whether the rebuilt batch is appended,
                // using the same rule of ascending time past XMax.
                if (tempDatas.Keys.Count > 0 && tempDatas.Keys.First() > (DateTime)SpreadTrendData.XMax)
                {
                    SpreadTrendData.Append(tempDatas.Keys, tempDatas.Values);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(AddSpreadMinKData));
            }
        }

        /// <summary>
        /// Returns true only when currentTime is on a later date than lastTime and the day from
        /// getYesterday is a holiday for m_pureSymbol. It then records the day-back request in LP,
        /// and the yesterday string is returned for re-keying bars. In every other case it returns
        /// false with an empty string.
        /// </summary>
        private bool TrySetDayBack(DateTime currentTime, DateTime lastTime, out string strYesterday)
        {
            if (currentTime.Date > lastTime.Date)
            {
                strYesterday = getYesterday(int.Parse(currentTime.ToString("yyyyMMdd")));

                // The isHoliday query runs at most once per date string. The debug log is written
                // only when a new entry is cached.
                if (!dictHoliday.Keys.Contains(strYesterday))
                {
                    dictHoliday.Add(strYesterday, QuoteAPI.isHoliday(strYesterday, m_pureSymbol) == 1);
                    WriteLog($"Check is holiday. dt:{currentTime}, ldt:{lastTime}, y:{strYesterday} = {dictHoliday[strYesterday]}", Define.LogStatus.Debug, nameof(TrySetDayBack));
                }

                if (QuoteAPI != null && dictHoliday[strYesterday])
                {
                    // Whole days between the two dates. A last bar on one date and a current bar
                    // three dates later give setBackDayCount = 3.
                    TimeSpan timeSpan = currentTime.Date - lastTime.Date;
                    LP.needSetDayBack = true;
                    LP.setBackDayCount = timeSpan.Days;
                    LP.BackTime = currentTime;
                    WriteLog($"Set day back. {LP.BackTime}, {LP.setBackDayCount}", Define.LogStatus.Debug, nameof(TrySetDayBack));
                    return true;
                }
            }

            // Callers read strYesterday only when the method returns true.
            strYesterday = "";
            return false;
        }

        /// <summary>
        /// A time is drawable only if it lies within m_openTime to m_closeTime inclusive and inside
        /// at least one BusinessHours range of m_skipTimeSpan. When m_skipTimeSpan is null, every
        /// time is rejected.
        /// </summary>
        private bool CanDraw(DateTime dateTime)
        {
            if (dateTime < m_openTime || dateTime > m_closeTime)
                return false;

            if (m_skipTimeSpan != null)
            {
                List<TimeSpanRange> dates_ = m_skipTimeSpan.BusinessHours.ToList();
                // Times of day are compared as HHmmss integers; for example, 09:05:30 becomes
                // 90530.
                int _time = dateTime.Hour * 10000 + dateTime.Minute * 100 + dateTime.Second;
                foreach (var range in dates_)
                {
                    // Here the local max holds the range's start (range.Min) and min holds its end
                    // (range.Max).
                    int max = range.Min.Hours * 10000 + range.Min.Minutes * 100 + range.Min.Seconds;
                    int min = range.Max.Hours * 10000 + range.Max.Minutes * 100 + range.Max.Seconds;

                    // An end of 00:00:00 stands for midnight and is raised to 240000. A
                    // 15:00–00:00 range then becomes 150000 to 240000, and 23:59:59 (235959) is
                    // inside it.
                    if (min == 0)
                        min = 240000;

                    // Covers a same-day range: the start is inclusive and the end exclusive. For
                    // 08:45–13:45 (84500 to 134500), 134459 is inside and 134500 is not.
                    if (min > max && _time >= max && _time < min)
                    {
                        return true;
                    }

                    // Covers an overnight range whose end is earlier than its start. For
                    // 15:00–05:00 (150000 and 50000), 160000 and 30000 are inside, but 100000 is
                    // not. A range whose start equals its end matches neither test.
                    if (min < max)
                    {
                        if (_time >= max || _time < min)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a context menu with one entry whose click opens the column-setting dialog. A
        /// failure while building it is logged, and the menu is still returned, possibly with no
        /// items.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();

            try
            {
                MenuItem item1 = new MenuItem();
                item1.Header = (Func.GetResource("TWWatchList.k18", "Column Setting")).ToString();
                item1.Tag = "1";
                item1.FontSize = 14;
                item1.Click += new RoutedEventHandler(item1_Click);
                contextMenu.Items.Add(item1);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(CreateContentMenu));
            }

            return contextMenu;
        }

        private void item1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowSettingWindow();
        }

        /// <summary>
        /// ShowDialog is modal, so this call blocks until the column-setting window closes.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow columnSettingWindow = new ColumnSettingWindow(this);
                columnSettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(ShowSettingWindow));
            }
        }

        /// <summary>
        /// Applies the checked column names from the static ColumnSettingWindow.colDatas to the
        /// grid, then saves the result. Header child i, content child i, both ColumnDefinitions[i]
        /// and columnWidthDefine[i] are treated as one column, so all of them must stay aligned by
        /// index.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                List<string> colNames = new List<string>();
                foreach (var col in ColumnSettingWindow.colDatas)
                {
                    if (col.Check && !string.IsNullOrWhiteSpace(col.Name))
                        colNames.Add(col.Name);
                }

                for (int i = 0; i < HeaderBorder.Children.Count; i++)
                {
                    TextBlock item = HeaderBorder.Children[i] as TextBlock;
                    TextBlock item1 = ContentBorder.Children[i] as TextBlock;
                    if (item != null)
                    {
                        //item應該是header
                        string name = item.Text;
                        // Columns are matched by the header's displayed Text, so a colDatas name
                        // must equal that text exactly to keep the column visible.
                        if (colNames.Contains(name))
                        {
                            // A visible column gets its star width from columnWidthDefine. A
                            // hidden one collapses to Auto width, which takes no space while its
                            // content is collapsed.
                            item.Visibility = item1.Visibility = Visibility.Visible;
                            HeaderBorder.ColumnDefinitions[i].Width = new GridLength(columnWidthDefine[i], GridUnitType.Star);
                            ContentBorder.ColumnDefinitions[i].Width = new GridLength(columnWidthDefine[i], GridUnitType.Star);
                        }
                        else
                        {
                            item.Visibility = item1.Visibility = Visibility.Collapsed;
                            HeaderBorder.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                            ContentBorder.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                        }
                    }
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(ModifyColumnSetting));
            }
        }

        /// <summary>
        /// Writes nothing until RestoreColumnSetting has run, so the grid's initial state cannot
        /// overwrite the saved one. One 0/1 flag is written per header child, and a child that is
        /// not a TextBlock counts as 0. For example, with seven text headers and the second and
        /// fifth hidden, the stored value is "1,0,1,1,0,1,1".
        /// </summary>
        private void SaveColumnSetting()
        {
            if (!IsRestoreColumnsDone)
                return;

            List<int> colVisibles = new List<int>();

            for (int i = 0; i < HeaderBorder.Children.Count; i++)
            {
                var item = HeaderBorder.Children[i] as TextBlock;
                if (item == null)
                {
                    colVisibles.Add(0);
                    continue;
                }

                colVisibles.Add(item.Visibility == Visibility.Visible ? 1 : 0);
            }

            Func.SetAppCommonProperty("TWDayTrend_ColumnVisible", string.Join(",", colVisibles.ToArray()), false);
        }

        /// <summary>
        /// Reads the stored flags, with a default of seven 1s. Only the first min(flag count,
        /// header count) columns are changed: extra flags are ignored, and columns beyond the list
        /// keep their current state. Any flag other than exactly "1" hides its column.
        /// </summary>
        private void RestoreColumnSetting()
        {
            var colVisibles = Func.GetAppCommonProperty("TWDayTrend_ColumnVisible", "1,1,1,1,1,1,1").ToString();

            var visibles = colVisibles.Split(',');
            for (int i = 0; i < visibles.Length && i < HeaderBorder.Children.Count; i++)
            {
                var item = HeaderBorder.Children[i] as TextBlock;
                var item1 = ContentBorder.Children[i] as TextBlock;
                if (item != null)
                {
                    item.Visibility = item1.Visibility = visibles[i].Equals("1") ? Visibility.Visible : Visibility.Collapsed;
                    HeaderBorder.ColumnDefinitions[i].Width = visibles[i].Equals("1") ? new GridLength(columnWidthDefine[i], GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
                    ContentBorder.ColumnDefinitions[i].Width = visibles[i].Equals("1") ? new GridLength(columnWidthDefine[i], GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
                }
            }

            // Setting this flag only after the loop lets SaveColumnSetting write from now on.
            IsRestoreColumnsDone = true;
        }

        /// <summary>
        /// When the animation finishes, the spent element is detached and removed, and ShowLoading
        /// adds a fresh one. The animation therefore loops until something else removes GifMedia
        /// and sets it to null, as the clear path in AddMinKData does.
        /// </summary>
        private void gifMedia_MediaEnded(object sender, RoutedEventArgs e)
        {
            GifMedia.MediaEnded -= gifMedia_MediaEnded;
            (sciChartSurface.Parent as Grid).Children.Remove(sender as UIElement);
            GifMedia = null;

            ShowLoading();
        }

        /// <summary>
        /// Any existing loading element is removed first, so at most one is in the grid. The new
        /// one goes into the Grid that is sciChartSurface's parent and depends on that parent being
        /// a Grid. It spans columns 0–3, sits at ZIndex 1 above the chart, and is 32×32 at 30%
        /// opacity.
        /// </summary>
        private void ShowLoading()
        {
            if (GifMedia != null)
            {
                GifMedia.MediaEnded -= gifMedia_MediaEnded;
                (sciChartSurface.Parent as Grid).Children.Remove(GifMedia);
                GifMedia = null;
            }

            GifMedia = new MediaElement();
            Grid.SetColumn(GifMedia, 0);
            Grid.SetColumnSpan(GifMedia, 4);
            GifMedia.HorizontalAlignment = HorizontalAlignment.Center;
            GifMedia.VerticalAlignment = VerticalAlignment.Top;
            GifMedia.MediaEnded += gifMedia_MediaEnded;
            GifMedia.Opacity = 0.3;
            Panel.SetZIndex(GifMedia, 1);

            GifMedia.Width = 32;
            GifMedia.Height = 32;
            // With Manual LoadedBehavior, nothing plays on load; playback starts only through the
            // Play call after the element is added.
            GifMedia.LoadedBehavior = MediaState.Manual;
            GifMedia.Source = new Uri("file:" + Prop.AppDictionariesAPath + "Images/loading.gif");
            (sciChartSurface.Parent as Grid).Children.Add(GifMedia);
            GifMedia.Play();
        }

        /// <summary>
        /// Stores the server time difference reported in seconds. A value of -3 becomes a TimeSpan
        /// of minus three seconds. Multiplying by the long TicksPerSecond makes the product a long,
        /// so large second counts do not overflow an int.
        /// </summary>
        private void QuoteAPI_OnServerTimeDiff(int iTimeDiff)
        {
            try
            {
                WriteLog($"OnServerTimeDiff:{iTimeDiff}", Define.LogStatus.Debug, nameof(QuoteAPI_OnServerTimeDiff));
                m_spanServerTimeDiff = TimeSpan.FromTicks(iTimeDiff * TimeSpan.TicksPerSecond);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, Define.LogStatus.Error, nameof(QuoteAPI_OnServerTimeDiff));
            }
        }

        private void UpdateScalePrice()
        {
            if (ComboBoxPriceScale.SelectedIndex != 0 && UpperLimitPrice != long.MinValue && LowerLimitPrice != long.MinValue && ReferencePrice != long.MinValue)
            {
                var absUpper = Math.Abs(UpperLimitPrice - ReferencePrice);
                var absLower = Math.Abs(LowerLimitPrice - ReferencePrice);
                var absBound = absUpper >= absLower ? absUpper : absLower;
            }
        }
    }
}
