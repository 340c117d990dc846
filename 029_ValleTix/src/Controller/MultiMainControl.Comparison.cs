/*
 * Shows several symbols in one chart on a shared time axis, with each close rebased to 100 at that
 * symbol's first nonzero close. OrderData decides whether a request only needs the loaded bars
 * re-aggregated, or needs a SymbolOrder queued on m_chgSymbolList with TimerOrderData started.
 * CombineData pads and gap-fills every symbol's bars to the common range startDt..endDt.
 * setMinsData or setDaysData then aggregate them into allDrawDataList, where CalculationRateClose
 * writes RateClose. Position i in symbolList, allDataList, oriAllDataList, the open/close time
 * lists and allDrawDataList belongs to one symbol, and TC_RemoveSymbol removes that position from
 * each.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using ValleTix.Components;
using ValleTix.Components.Base;
using static I4Framework.Define;

namespace ValleTix.Controller
{
    /// <summary>
    /// The comparison chart's members (044's multi-symbol half of the controller): several symbols
    /// in one chart on a common time axis, each close rebased to 100 (RateClose), symbols added and
    /// removed one by one. They run when the chart was created with its setting header
    /// (MultiMainControl(header, bindingName)); the other charts keep one symbol (and a second
    /// one for a formula) and do not use these lists.
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Set for a comparison chart; IsComparedSymbol and TC_GetKData branch on it, and when it
        /// is false TC_GetKData hands the request to the seven-argument overload.
        /// </summary>
        private bool m_bMultiSymbol;
        /// <summary>
        /// Order matters: an entry's position is the index of that symbol in every other per-symbol
        /// list, so inserts and removals must be mirrored in all of them.
        /// </summary>
        private List<string> symbolList = new List<string>();
        /// <summary>
        /// Non-empty only while a frequency change runs: OrderData moves the symbols here, empties
        /// symbolList, and orders cboChangesymbolList[0] first; while it has entries, further
        /// frequency calls skip the stash-and-clear step.
        /// </summary>
        private List<string> cboChangesymbolList = new List<string>();
        /// <summary>
        /// Per-symbol bar lists. CombineData replaces them with aligned, padded lists in the same
        /// order. The outer list is also the monitor that TC_RemoveSymbol, CombineData and
        /// setDaysData lock.
        /// </summary>
        private List<List<KData>> allDataList = new List<List<KData>>();
        /// <summary>
        /// Per-symbol bars as received; TC_RemoveSymbol recomputes startDt and endDt from these
        /// rather than from the padded allDataList.
        /// </summary>
        private List<List<KData>> oriAllDataList = new List<List<KData>>();
        /// <summary>
        /// Per-symbol lists after period aggregation, carrying RateClose; CalViewMaxMinRateClose
        /// scans these, and setDaysData/setMinsData replace the whole list when they build at least
        /// one series.
        /// </summary>
        private List<List<KData>> allDrawDataList = new List<List<KData>>();
        private List<string> m_symbolsOCT = new List<string>();
        private List<List<int>> m_iOpenTimesOCT = new List<List<int>>();
        private List<List<int>> m_iCloseTimesOCT = new List<List<int>>();
        private List<List<int>> m_iOpenTimesSpeOCT = new List<List<int>>();
        private List<List<int>> m_iCloseTimesSpeOCT = new List<List<int>>();
        private List<QuoteDataSync> quoteDataBuffer = new List<QuoteDataSync>();
        /// <summary>
        /// Start and end of the shared time axis; default(DateTime) means no axis, and the leading
        /// and trailing padding loops in CombineData are skipped while either bound has that value.
        /// </summary>
        private DateTime startDt;
        private DateTime endDt;
        /// <summary>
        /// Visible range of RateClose over all symbols, filled by CalViewMaxMinRateClose from the
        /// seeds 99.5 and 100.5.
        /// </summary>
        private double maxVisibleRateClose;
        private double minVisibleRateClose;
        /// <summary>
        /// Length of the longest per-symbol list, taken after CombineData and again after
        /// aggregation.
        /// </summary>
        private int oneSymbolDataCount;
        /// <summary>
        /// Interval of the last frequency change; OrderData compares it with the requested interval
        /// to decide whether the change needs a reload.
        /// </summary>
        private int old_minute_interval;
        private bool IsAddSymbol;
        /// <summary>
        /// IscboMins value saved for the deferred TC_GetKData call; it is recorded only when the
        /// timer is started, so later deferred calls keep the first value.
        /// </summary>
        private bool m_IscboMins;
        /// <summary>
        /// True while m_timerChangeSymbol is pending, so repeated deferred calls overwrite the
        /// saved arguments instead of restarting the timer.
        /// </summary>
        private bool m_bTimerChangeSymbol;
        private DispatcherTimer m_timerChangeSymbol;

        /// <summary>
        /// Static, so one instance's running quote job or recovery makes every instance's
        /// TC_GetKData defer through its own timer.
        /// </summary>
        public static bool m_bQuoteAPIJobRunning = false;
        public static bool m_bQuoteAPIRecovering = false;

        /// <summary>
        /// Replays the latest deferred TC_GetKData with the saved arguments; the timer is stopped
        /// and the flag cleared first, so if recovery is still running the call defers again and
        /// restarts the timer.
        /// </summary>
        private void TimerChangeSymbol(object sender, EventArgs e) {
            SystemLogger(Define.LogStatus.Record, this, "TimerChangeSymbol:" + m_Name + ":" + m_symbol_temp);
            m_timerChangeSymbol.Stop();
            m_bTimerChangeSymbol = false;
            TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_IscboMins);
        }

       

        #region "設定模式"

        /// <summary>
        /// Rebases each symbol's closes to 100. The first loop gives leading zero-close bars
        /// RateClose 0 and stops at the first nonzero close, which becomes the base. The second
        /// loop resumes at that same bar, so with positive High, Open and Low it gets 100 again.
        /// Later bars get round(Close / base * 100, 2): base 250, Close 275 gives 110. If every
        /// close is zero, the second loop never runs and no division happens.
        /// </summary>
        public void CalculationRateClose()
        {
            for (int i = 0; i < allDrawDataList.Count; i++)
            {
                int index = 0;
                // Holds the base close after the first loop; it stays 0 only when the list has no
                // nonzero close, and then the second loop does not execute.
                Int64 data_Close = 0;
                for (; index < allDrawDataList[i].Count; index++)
                {
                    KData data = allDrawDataList[i][index];
                    data_Close = allDrawDataList[i][index].Close;
                    if (data_Close == 0)
                    {
                        data.RateClose = 0;
                        continue;
                    }
                    else
                    {
                        data.RateClose = 100;
                        break;
                    }
                }
                for (; index < allDrawDataList[i].Count; index++)
                {
                    KData data = allDrawDataList[i][index];
                    // A bar with a nonpositive High, Open or Low, such as padding or a filler bar,
                    // repeats the previous bar's RateClose so the line stays flat. The index - 1
                    // >= 0 test keeps bar 0 on the ratio branch.
                    if ((data.High <= 0 || data.Open <= 0 || data.Low <= 0) && index - 1 >= 0)
                    {
                        data.RateClose = allDrawDataList[i][index - 1].RateClose;
                    }
                    else
                    {
                        data.RateClose = Math.Round(
                            (Convert.ToDouble(data.Close) / Convert.ToDouble(data_Close)) * 100, 2);
                    }
                    // Writes a clone of the updated bar back into its slot, so the list holds the
                    // bar with its new RateClose.
                    allDrawDataList[i][index] = data.Clone();
                }
            }
        }

        /// <summary>
        /// A comparison chart takes the live ticks of every symbol it shows.
        /// </summary>
        private bool IsComparedSymbol(string symbol)
        {
            // False for single-symbol charts even if symbolList happens to hold entries.
            return m_bMultiSymbol && symbolList.Contains(symbol);
        }

        /// <summary>
        /// Drops one symbol from the comparison. It finds the first matching position, removes that
        /// index from every per-symbol list and recomputes the axis bounds. It then rebuilds
        /// through CombineData, tells each tech control except Background and Foundation to drop
        /// the symbol, and redraws only when symbols remain. An unknown symbol or an empty list
        /// returns with nothing changed. Holding the allDataList monitor keeps CombineData and
        /// setDaysData of other threads out, and the same thread may re-enter it inside
        /// CombineData.
        /// </summary>
        public void TC_RemoveSymbol(string symbol)
        {
            lock (allDataList)
            {
                if (symbolList.Count() == 0) { return; }

                int i;
                for (i = 0; i < symbolList.Count; i++)
                {
                    if (symbolList[i] == symbol)
                    {
                        break;
                    }
                }
                if (i >= symbolList.Count)
                {
                    return;
                }
                // Every list removed from here must have an entry at i, otherwise RemoveAt throws
                // after symbolList has already shrunk and the lists fall out of step.
                symbolList.RemoveAt(i);
                symbolForiOpeniCloseTimeList.RemoveAt(i);
                allDataList.RemoveAt(i);
                oriAllDataList.RemoveAt(i);
                if (oriAllDataList.Count == 0)
                {
                    // With no symbols left the axis is reset to default(DateTime), which the
                    // padding loops treat as no range.
                    startDt = new DateTime();
                    endDt = new DateTime();
                }
                else
                {
                    //取最小最大時間
                    startDt = oriAllDataList.Min(x => x.Min(d => d.dateTime));
                    // Min and Max throw on an empty inner list, so every remaining symbol must
                    // still have at least one bar.
                    endDt = oriAllDataList.Max(x => x.Max(d => d.dateTime));
                }
                m_iOpenTimeList.RemoveAt(i);
                m_iCloseTimeList.RemoveAt(i);
                m_iOpenTimeSpeList.RemoveAt(i);
                m_iCloseTimeSpeList.RemoveAt(i);
                allDrawDataList.RemoveAt(i);
                // With symbolList now empty, CombineData returns at once, leaving XDataList and
                // KDataList as they were.
                CombineData("");

                foreach (BaseControl bCon in techList)
                {
                    if (bCon is Background || bCon is Foundation) { continue; }
                    bCon.RemoveSymbol(symbol);
                }
                //有數列才Set
                if (symbolList.Count() == 0) { return; }
                // View index, scale, list count, tech data and drawing run in this order, because
                // each step uses the one before it.
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();

                SystemLogger(Define.LogStatus.Record, this, "RemoveSymbol:" + m_symbol);
                SetTechData(true);
                DrawTechs(true, true, null);
            }
        }
        #endregion

        /// <summary>
        /// Walks up the WPF visual tree recursively and returns the first ancestor whose runtime
        /// type name equals the literal shown, or null at the root; matching by name string means
        /// the type need not be referenced here.
        /// </summary>
        public static DependencyObject FindParentUserControl1(DependencyObject child)
        {
            //We use VisualTreeHelper to get the parent of the visual
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            //We've reached the end of the tree
            if (parent == null) return null;
            //Check if the parent matches the type we're looking for
            if (parent.GetType().ToString() == "MelneTec.UserControl1")
                return parent;
            else
                return FindParentUserControl1(parent);
        }

        /// <summary>
        /// Element type of quoteDataBuffer: one quote with its security type, data type, payload
        /// object and modified-field string.
        /// </summary>
        public struct QuoteDataSync
        {
            public int SecurityType;
            public int DataType;
            public Object QuoteData;
            public String bstrModifiedFields;
        }

        /// <summary>
        /// Always switches the chart into dock mode. It redraws only when the chart was not docked
        /// before or is being made visible. Docked and visible, or undocked and hidden, redraws;
        /// already docked and now hidden only records the flag.
        /// </summary>
        public void TC_DockMode(bool isDockModeVisible)
        {
            bool bDraw = false;
            if (m_bDockMode == false || isDockModeVisible == true)
            {
                bDraw = true;
            }
            m_bDockMode = true;
            m_bDockModeVisible = isDockModeVisible;
            if (bDraw)
            {
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);

                // Only the quote-driven redraw runs here, after the view and tech data are set up.
                QuoteDataDrawTechs(false, false);
            }
           
        }

        /// <summary>
        /// Finds the highest and lowest RateClose over the visible window of every symbol, from
        /// TC_ViewBarIndex to TC_ViewBarIndex + TC_ViewBarCount. A symbol whose list is shorter
        /// than the start index is skipped.
        /// </summary>
        public void CalViewMaxMinRateClose() {
            int start = TC_ViewBarIndex;

            // The seeds make the range always reach the 99.5..100.5 band around the base: if every
            // visible rate is 120, max becomes 120 but min stays 100.5; if every one is 80, min
            // becomes 80 and max stays 99.5. With no visible bars max (99.5) stays below min
            // (100.5).
            maxVisibleRateClose = 99.5;
            minVisibleRateClose = 100.5;

            foreach (List<KData> xDataList in allDrawDataList)
            {
                if (start >=0 && start < xDataList.Count)
                {
                    KData data = xDataList[start];
                    int end = start + TC_ViewBarCount;
                    // The loop begins at start + 1, so the bar at start itself does not affect the
                    // range; the value read above is overwritten before use.
                    for (int i = start + 1; i < end && i < xDataList.Count; i++)
                    {
                         data = xDataList[i].Clone();
                        // Bars with a nonpositive High, Open or Low (padding and fillers) are left
                        // out of the range.
                        if (data.High > 0 && data.Open > 0 && data.Low > 0)
                        {
                            if (data.RateClose > maxVisibleRateClose)
                                maxVisibleRateClose = data.RateClose;
                            if (data.RateClose < minVisibleRateClose)
                                minVisibleRateClose = data.RateClose;
                        }
                    }
                 }
             }
        }

        /// <summary>
        /// Aggregates each symbol's aligned daily bars into the current period (m_type) and makes
        /// the result the new allDrawDataList, then rebases it. xList is scratch space cleared per
        /// symbol, and each stored series is a ToList copy so later clears do not touch it.
        /// KDataList ends up holding the last symbol's series. Every inner list must hold at least
        /// one bar, because First throws on an empty one.
        /// </summary>
        void setDaysData(List<List<KData>> aDList, List<KData> xList) {
            xList.Clear();
            if (aDList.Count < 1)
                return;
            // Local list that shadows the field; the field is replaced only at the end, so nothing
            // sees a half-built set.
            List<List<KData>> allDrawDataList = new List<List<KData>>();
            lock (aDList) {
                switch (m_type) {
                    case (int)TimePeriodType.DAY:
                        for (int i = 0; i < aDList.Count; i++) {
                            xList.Clear();
                            xList.AddRange(aDList[i].ToList());
                            // Each ToList makes a new list, so the series added below is separate
                            // from xList.
                            KDataList = xList.ToList();

                            allDrawDataList.Add(KDataList);
                        }
                        break;
                    // Bars are merged while their week-of-year stays the same under the current
                    // culture's calendar, week rule and first day. The first bar of a run keeps
                    // its Open. High becomes the maximum, Low the minimum, Close the latest,
                    // Volume the sum, and the other fields come from the latest bar.
                    case (int)TimePeriodType.WEEK:
                        if (aDList.Count > 0) {
                            for (int iSymbol = 0; iSymbol < aDList.Count; iSymbol++) {
                                xList.Clear();
                                xList.Add(aDList[iSymbol].First<KData>());
                                DateTimeFormatInfo dfi = DateTimeFormatInfo.CurrentInfo;
                                System.Globalization.Calendar cal = dfi.Calendar;
                                // Date is an integer yyyyMMdd: 20240315 / 10000 = 2024, 20240315 /
                                // 100 % 100 = 3, 20240315 % 100 = 15.
                                DateTime date = new DateTime(xList.First().Date / 10000, xList.First().Date / 100 % 100, xList.First().Date % 100);
                                int work_week = cal.GetWeekOfYear(date, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
                                for (int i = 1; i < aDList[iSymbol].Count; i++) {
                                    KData current = aDList[iSymbol][i];
                                    date = new DateTime(current.Date / 10000, current.Date / 100 % 100, current.Date % 100);
                                    int work_week_current = cal.GetWeekOfYear(date, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
                                    // Only the week number is compared, not the year, and only
                                    // against the previous run, so two bars merge exactly when
                                    // they are consecutive with the same week number.
                                    if (work_week == work_week_current) {
                                        KData showK = xList.Last();
                                        // The merged bar takes the latest bar's Date, so a weekly
                                        // bar is stamped with the last trading day of its week.
                                        showK.Date = current.Date;
                                        if (current.High > showK.High) showK.High = current.High;
                                        if (current.Low < showK.Low) showK.Low = current.Low;
                                        showK.Close = current.Close;
                                        showK.Volume = showK.Volume + current.Volume;
                                        showK.UnchVolume = current.UnchVolume;
                                        showK.ImpVol = current.ImpVol;
                                        showK.VIX = current.VIX;
                                        showK.Delta = current.Delta;
                                        showK.Gamma = current.Gamma;
                                        showK.Vega = current.Vega;
                                        showK.Theta = current.Theta;
                                        showK.Rho = current.Rho;
                                        showK.CallOI = current.CallOI;
                                        showK.CallVol = current.CallVol;
                                        showK.PutOI = current.PutOI;
                                        showK.PutVol = current.PutVol;
                                        showK.VIX1 = current.VIX1;
                                        showK.VIX2 = current.VIX2;
                                        // The updated bar is stored back into the last slot,
                                        // replacing the earlier value.
                                        xList[xList.Count - 1] = showK;
                                    }
                                    else {
                                        work_week = work_week_current;
                                        xList.Add(current);
                                    }
                                }
                                KDataList = xList.ToList();
                                allDrawDataList.Add(KDataList);
                            }
                        }
                        break;
                    // Months are keyed by Date / 100 (20240315 gives 202403), merged with the same
                    // field rules as weeks, and stamped with the latest Date.
                    case (int)TimePeriodType.MONTH:
                        if (aDList.Count > 0) {
                            for (int iSymbol = 0; iSymbol < aDList.Count; iSymbol++) {
                                xList.Clear();
                                xList.Add(aDList[iSymbol].First<KData>());
                                int dMonth = xList.Last().Date / 100;
                                for (int i = 1; i < aDList[iSymbol].Count; i++) {
                                    KData current = aDList[iSymbol][i];
                                    int currentMonth = current.Date / 100;
                                    if (dMonth == currentMonth) {
                                        KData showK = xList.Last();
                                        showK.Date = current.Date;
                                        if (current.High > showK.High) showK.High = current.High;
                                        if (current.Low < showK.Low) showK.Low = current.Low;
                                        showK.Close = current.Close;
                                        showK.Volume = showK.Volume + current.Volume;
                                        showK.UnchVolume = current.UnchVolume;
                                        showK.ImpVol = current.ImpVol;
                                        showK.VIX = current.VIX;
                                        showK.Delta = current.Delta;
                                        showK.Gamma = current.Gamma;
                                        showK.Vega = current.Vega;
                                        showK.Theta = current.Theta;
                                        showK.Rho = current.Rho;
                                        showK.CallOI = current.CallOI;
                                        showK.CallVol = current.CallVol;
                                        showK.PutOI = current.PutOI;
                                        showK.PutVol = current.PutVol;
                                        showK.VIX1 = current.VIX1;
                                        showK.VIX2 = current.VIX2;
                                        xList[xList.Count - 1] = showK;
                                    }
                                    else {
                                        dMonth = currentMonth;
                                        xList.Add(current);
                                    }
                                }
                                KDataList = xList.ToList();
                                allDrawDataList.Add(KDataList);
                            }
                        }
                        break;
                    // Years are keyed by Date / 10000. Unlike weeks and months, the merged bar
                    // keeps the Date of the year's first bar.
                    case (int)TimePeriodType.YEAR:
                        if (aDList.Count > 0) {
                            for (int iSymbol = 0; iSymbol < aDList.Count; iSymbol++) {
                                xList.Clear();
                                xList.Add(aDList[iSymbol].First<KData>());
                                int dYear = xList.Last().Date / 10000;
                                for (int i = 1; i < aDList[iSymbol].Count; i++) {
                                    KData current = aDList[iSymbol][i];
                                    int currentYear = current.Date / 10000;
                                    if (dYear == currentYear) {
                                        KData showK = xList.Last();
                                        if (current.High > showK.High) showK.High = current.High;
                                        if (current.Low < showK.Low) showK.Low = current.Low;
                                        showK.Close = current.Close;
                                        showK.Volume = showK.Volume + current.Volume;
                                        showK.UnchVolume = current.UnchVolume;
                                        showK.ImpVol = current.ImpVol;
                                        showK.VIX = current.VIX;
                                        showK.Delta = current.Delta;
                                        showK.Gamma = current.Gamma;
                                        showK.Vega = current.Vega;
                                        showK.Theta = current.Theta;
                                        showK.Rho = current.Rho;
                                        showK.CallOI = current.CallOI;
                                        showK.CallVol = current.CallVol;
                                        showK.PutOI = current.PutOI;
                                        showK.PutVol = current.PutVol;
                                        showK.VIX1 = current.VIX1;
                                        showK.VIX2 = current.VIX2;
                                        xList[xList.Count - 1] = showK;
                                    }
                                    else {
                                        dYear = currentYear;
                                        xList.Add(current);
                                    }
                                }
                                KDataList = xList.ToList();
                                allDrawDataList.Add(KDataList);
                            }
                        }
                        break;
                }
                // The longest aggregated series sets oneSymbolDataCount; the field and RateClose
                // are updated only when at least one series was built.
                oneSymbolDataCount = allDrawDataList.Max(a=>a.Count());
                if (allDrawDataList.Count > 0) {
                    this.allDrawDataList = allDrawDataList.ToList();
                    CalculationRateClose();
                }
            }
        }

        /// <summary>
        /// Builds allDrawDataList for minute charts. With interval 1 every bar is cloned unchanged.
        /// With 2 or more, consecutive bars with the same Date and Time string are merged using the
        /// same field rules as the daily periods, with utcDate and utcTime taken from the latest
        /// bar. An interval below 1 or no symbols returns without touching the field. Each symbol
        /// list must be non-empty because of First.
        /// </summary>
        void setMinsData(List<List<KData>> aDList, List<KData> xList) {
            if (m_minute_interval < 1 || aDList.Count == 0)
                return;

            List<List<KData>> allDrawDataList = new List<List<KData>>();
            if (m_minute_interval == 1) {
                for (int iSymbol = 0; iSymbol < aDList.Count; iSymbol++) {
                    xList.Clear();
                    KData current = aDList[iSymbol].First<KData>().Clone();
                    xList.Add(current);
                    for (int i = 1; i < aDList[iSymbol].Count; i++) {
                        current = aDList[iSymbol][i].Clone();

                        xList.Add(current);
                    }
                    KDataList = xList.ToList();
                    allDrawDataList.Add(KDataList);
                }
            }
            else if (m_minute_interval >= 2) {
                for (int iSymbol = 0; iSymbol < aDList.Count; iSymbol++) {
                    xList.Clear();
                    KData current = aDList[iSymbol].First<KData>().Clone();
                    xList.Add(current);
                    // Locks the symbol's entry in m_iOpenTimeList, so that list must have an entry
                    // for every index in aDList.
                    lock (m_iOpenTimeList[iSymbol]) {
                        //符合原始資訊，並按照不同週期聚合
                        for (int i = 1; i < aDList[iSymbol].Count; i++) {
                            current = aDList[iSymbol][i].Clone();

                            if (xList.Count < 1) {
                                xList.Add(current);
                            }
                            else if (current.Date == xList.Last().Date && current.Time == xList.Last().Time) {
                                KData showK = xList.Last().Clone();
                                showK.utcDate = current.utcDate;
                                showK.utcTime = current.utcTime;
                                if (current.High > showK.High) showK.High = current.High;
                                if (current.Low < showK.Low) showK.Low = current.Low;
                                showK.Close = current.Close;
                                showK.Volume = showK.Volume + current.Volume;
                                showK.UnchVolume = current.UnchVolume;
                                showK.ImpVol = current.ImpVol;
                                showK.VIX = current.VIX;
                                showK.Delta = current.Delta;
                                showK.Gamma = current.Gamma;
                                showK.Vega = current.Vega;
                                showK.Theta = current.Theta;
                                showK.Rho = current.Rho;
                                showK.CallOI = current.CallOI;
                                showK.CallVol = current.CallVol;
                                showK.PutOI = current.PutOI;
                                showK.PutVol = current.PutVol;
                                showK.VIX1 = current.VIX1;
                                showK.VIX2 = current.VIX2;
                                xList[xList.Count - 1] = showK;
                            }
                            else {
                                xList.Add(current);
                            }
                        }
                    }
                    KDataList = xList.ToList();
                    allDrawDataList.Add(KDataList);
                }
            }

            // As in setDaysData, the longest series sets oneSymbolDataCount and the field is
            // replaced before rebasing.
            oneSymbolDataCount = allDrawDataList.Max(a => a.Count());

            if (allDrawDataList.Count > 0) {
                this.allDrawDataList = allDrawDataList.ToList();
                CalculationRateClose();
            }
        }
        /// <summary>
        /// Aligns every symbol to one time axis, then aggregates it. It locks allDataList, then
        /// KDataList, and needs KDataList and XDataList non-null and at least one symbol. The
        /// minute branch (m_type 4) steps by m_minute_interval minutes; the other branch steps by
        /// days. Leading placeholders, gap fillers and trailing bars give every series the range
        /// startDt..endDt. The rebuilt lists go back into allDataList in the original order, so
        /// indices still match symbolList. Exceptions are logged rather than rethrown.
        /// </summary>
        private void CombineData(string symbol = "")
        {
            lock (allDataList)
            {
                try
                {
                    if (KDataList != null && XDataList != null)
                    {
                        lock (KDataList)
                        {
                            try
                            {
                                if (symbolList.Count == 0)
                                {
                                    return;
                                }
                                XDataList.Clear();

                                List<List<KData>> allDataListCopy = new List<List<KData>>();
                                List<KData> xlist = new List<KData>();

                                // ToList copies only the outer list; the inner bar lists are the
                                // same objects, so the InsertRange calls below change them in
                                // place.
                                allDataListCopy = allDataList.ToList();
                                allDataList.Clear();
                                lock (allDataListCopy)
                                {
                                    if (m_type == 4)
                                    {
                                        if (allDataListCopy.Count == 0) return;
                                        // In minute mode the axis runs from the earliest to the
                                        // latest dateTime of any bar across all symbols.
                                        startDt = allDataListCopy.Min((List<KData> x) =>
                                        {
                                            return x.Min((KData d) => { return d.dateTime; });
                                        });
                                        endDt = allDataListCopy.Max((List<KData> x) => { return x.Max((KData d) => { return d.dateTime; }); });

                                        for (int i = 0; i < allDataListCopy.Count; i++)
                                        {
                                            xlist.Clear();
                                            KData se1 = new KData();
                                            var first = allDataListCopy[i].First();
                                            se1 = first.Clone(); //取第一筆資料

                                            // The first bar's date and time are re-parsed into a
                                            // DateTime through TC_GetTimeFormat, so the comparison
                                            // with startDt uses Date and Time rather than the
                                            // stored dateTime field.
                                            DateTime mdatetimeX = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                            // 總時間軸開始日 
                                            DateTime pointDateTime = this.startDt;

                                            //檢查是否需要補足開始時間軸資料
                                            if (mdatetimeX > this.startDt)
                                            {
                                                // Prepends zero-close placeholders, one per interval
                                                // from startDt, up to the first real bar. With
                                                // startDt 09:00, first bar 09:15 and interval 5, the
                                                // placeholders are 09:00, 09:05 and 09:10. An
                                                // interval of 0 never advances pointDateTime, so
                                                // this loop needs m_minute_interval of at least 1,
                                                // which OrderData enforces for type 4.
                                                if (this.startDt != default(DateTime))
                                                {
                                                    List<KData> emptyKDataX = new List<KData>();
                                                    do
                                                    {
                                                        KData se2 = new KData();
                                                        se2.symbol = se1.symbol;
                                                        DateTime rO_endtime1 = new DateTime();
                                                        rO_endtime1 = pointDateTime.ToUniversalTime();
                                                        se2.utcDate = int.Parse(rO_endtime1.ToString("yyyyMMdd"));
                                                        se2.utcTime = int.Parse(rO_endtime1.ToString("HHmmss"));
                                                        se2.Date = int.Parse(pointDateTime.ToString("yyyyMMdd"));
                                                        se2.Time = pointDateTime.ToString("HH:mm");
                                                        se2.dateTime = DateTime.Parse(TC_GetTimeFormat(se2.Date.ToString(), 1) + " " + se2.Time);
                                                        se2.Close = 0;

                                                        pointDateTime = pointDateTime.AddMinutes((double)this.m_minute_interval);
                                                        emptyKDataX.Add(se2.Clone());
                                                    }
                                                    while (pointDateTime < mdatetimeX);

                                                    XDataList.InsertRange(0, emptyKDataX.ToList());
                                                    xlist.InsertRange(0, emptyKDataX.ToList());
                                                    allDataListCopy[i].InsertRange(0, emptyKDataX.ToList());
                                                }
                                            }

                                            List<KData> dataList = new List<KData>();

                                            DateTime startDateTime = default(DateTime);
                                            DateTime endDateTime = default(DateTime);

                                            long firstClose = 0;

                                            //沒開盤 有資料但是沒開盤的資料先塞進去
                                            int m = 0;
                                            // Copies bars up to and including the first nonzero
                                            // close; those leading bars are not gap-filled. If
                                            // every close is zero, the whole list is copied, and m
                                            // passes the end so the next loop does not run.
                                            for (m = 0; m < allDataListCopy[i].Count; m++)
                                            {
                                                se1 = allDataListCopy[i][m];
                                                se1 = se1.Clone();
                                                dataList.Add(se1.Clone());
                                                if (se1.Close != 0)
                                                {
                                                    break;
                                                }
                                            }

                                            //沒開盤結束開始開盤時間
                                            m++;
                                            se1.RateClose = 100;
                                            se1.dateTime = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);
                                            firstClose = se1.Close;
                                            endDateTime = se1.dateTime;
                                            startDateTime = endDateTime; // 開盤的起始時間

                                            //從開盤開始 到 收尾
                                            lock (dataList)
                                            {
                                                for (; m < allDataListCopy[i].Count; m++)
                                                {
                                                    se1 = allDataListCopy[i][m];
                                                    se1 = se1.Clone();
                                                    se1.dateTime = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time); //計算時間
                                                    endDateTime = se1.dateTime;
                                                    // Fills gaps longer than one interval with clones of
                                                    // the previous source bar, stamped at each missing
                                                    // slot. With interval 5, a previous bar at 10:00 and
                                                    // a next at 10:20, the fillers are 10:05, 10:10 and
                                                    // 10:15; the loop stops because 10:20 is not after
                                                    // 10:15 + 5.
                                                    while (endDateTime > startDateTime.AddMinutes((double)this.m_minute_interval))
                                                    {
                                                        //先把上一筆資料塞進去
                                                        var previous = allDataListCopy[i][m - 1];
                                                        KData tempP = previous.Clone();

                                                        //時間繼續往後撥
                                                        startDateTime = startDateTime.AddMinutes((double)this.m_minute_interval);
                                                        tempP.Date = int.Parse(startDateTime.ToString("yyyyMMdd"));
                                                        tempP.Time = startDateTime.ToString("HH:mm");
                                                        DateTime rO_endtime2 = new DateTime();
                                                        rO_endtime2 = startDateTime.ToUniversalTime();
                                                        tempP.utcDate = int.Parse(rO_endtime2.ToString("yyyyMMdd"));
                                                        tempP.utcTime = int.Parse(rO_endtime2.ToString("HHmmss"));
                                                        tempP.dateTime = DateTime.Parse(TC_GetTimeFormat(tempP.Date.ToString(), 1) + " " + tempP.Time);
                                                        tempP.RateClose = Math.Round((double)tempP.Close / (double)firstClose * 100, 2);
                                                        dataList.Add(tempP.Clone());
                                                    }


                                                    //來了之後在重新塞
                                                    se1.RateClose = Math.Round((double)se1.Close / (double)firstClose * 100, 2);
                                                    se1.dateTime = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                                    if (se1.dateTime == dataList.Last().dateTime)
                                                    {
                                                        var last = dataList.Last();
                                                        KData tempStatuslast = last.Clone();
                                                        dataList[dataList.Count - 1] = tempStatuslast;
                                                    }

                                                    dataList.Add(se1.Clone());

                                                    //製作另一個時間調整
                                                    startDateTime = endDateTime;
                                                }
                                            }

                                            //換資料
                                            allDataListCopy[i] = dataList.ToList();

                                            // XDataList and xlist are refilled from the aligned
                                            // list, so XDataList holds only the symbol being
                                            // processed.
                                            XDataList.Clear();
                                            xlist.Clear();
                                            XDataList.AddRange(allDataListCopy[i].ToList());
                                            xlist.AddRange(allDataListCopy[i].ToList());

                                            var s = allDataListCopy[i].Last();
                                            se1 = s.Clone();
                                            DateTime trueEndTimeX = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                            //分鐘填補價格
                                            if (trueEndTimeX < this.endDt)
                                            {
                                                if (this.endDt != default(DateTime))
                                                {
                                                    do
                                                    {
                                                        trueEndTimeX = trueEndTimeX.AddMinutes((double)this.m_minute_interval);

                                                        KData se3 = se1;
                                                        DateTime rO_endtime = new DateTime();

                                                        rO_endtime = trueEndTimeX.ToUniversalTime();
                                                        se3.utcDate = int.Parse(rO_endtime.ToString("yyyyMMdd"));
                                                        se3.utcTime = int.Parse(rO_endtime.ToString("HHmmss"));

                                                        se3.Date = int.Parse(trueEndTimeX.ToString("yyyyMMdd"));
                                                        se3.Time = trueEndTimeX.ToString("HH:mm");
                                                        se3.dateTime = DateTime.Parse(TC_GetTimeFormat(se3.Date.ToString(), 1) + " " + se3.Time);

                                                        XDataList.Add(se3);
                                                        xlist.Add(se3);
                                                    }
                                                    while (trueEndTimeX < this.endDt);
                                                }
                                            }

                                            // Added in the same loop order as allDataListCopy, so
                                            // position i still matches symbolList.
                                            allDataList.Add(xlist.ToList());
                                        }
                                    }
                                    else
                                    {
                                        if (allDataListCopy.Count == 0) return;

                                        // In day modes the axis uses whole days: the minimum and
                                        // maximum Date across all symbols, each at 00:00.
                                        startDt = DateTime.Parse(TC_GetTimeFormat(allDataListCopy.Min((List<KData> x) =>
                                        {
                                            return x.Min((KData d) => { return d.Date; });
                                        }).ToString(), 1) + " 00:00");
                                        endDt = DateTime.Parse(TC_GetTimeFormat(allDataListCopy.Max((List<KData> x) =>
                                        {
                                            return x.Max((KData d) => { return d.Date; });
                                        }).ToString(), 1) + " 00:00");

                                        for (int i = 0; i < allDataListCopy.Count; i++)
                                        {
                                            xlist.Clear();
                                            KData se1 = new KData();
                                            var oo = allDataListCopy[i].First();
                                            se1 = oo.Clone(); //取第一筆資料

                                            DateTime mdatetimeX = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " 00:00");

                                            // 總時間軸開始日 
                                            DateTime pointDateTime = this.startDt;

                                            //檢查是否需要補足開始時間軸資料
                                            if (mdatetimeX > this.startDt)
                                            {
                                                // Leading placeholders are one per day with Close 0,
                                                // from startDt up to the first bar's date.
                                                if (this.startDt != default(DateTime))
                                                {
                                                    List<KData> emptyKDataX = new List<KData>();
                                                    do
                                                    {
                                                        KData se2 = new KData();
                                                        se2.symbol = se1.symbol;
                                                        DateTime rO_endtime1 = new DateTime();
                                                        rO_endtime1 = pointDateTime.ToUniversalTime();
                                                        se2.utcDate = int.Parse(rO_endtime1.ToString("yyyyMMdd"));
                                                        se2.utcTime = int.Parse(rO_endtime1.ToString("HHmmss"));
                                                        se2.Date = int.Parse(pointDateTime.ToString("yyyyMMdd"));
                                                        se2.Time = pointDateTime.ToString("HH:mm");
                                                        se2.dateTime = DateTime.Parse(TC_GetTimeFormat(se2.Date.ToString(), 1) + " " + se2.Time);
                                                        se2.Close = 0;

                                                        pointDateTime = pointDateTime.AddDays(1);
                                                        emptyKDataX.Add(se2);
                                                    }
                                                    while (pointDateTime < mdatetimeX);

                                                    XDataList.InsertRange(0, emptyKDataX);
                                                    xlist.InsertRange(0, emptyKDataX);
                                                    allDataListCopy[i].InsertRange(0, emptyKDataX);
                                                }
                                            }

                                            List<KData> dataList = new List<KData>();

                                            DateTime startDateTime = default(DateTime);
                                            DateTime endDateTime = default(DateTime);

                                            long firstClose = 0;

                                            //沒開盤 有資料但是沒開盤的資料先塞進去
                                            int m = 0;
                                            for (m = 0; m < allDataListCopy[i].Count; m++)
                                            {
                                                se1 = allDataListCopy[i][m];
                                                se1 = se1.Clone();
                                                dataList.Add(se1.Clone());
                                                if (se1.Close != 0)
                                                {
                                                    break;
                                                }
                                            }

                                            //沒開盤結束開始開盤時間
                                            m++;
                                            se1.RateClose = 100;
                                            se1.dateTime = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);
                                            firstClose = se1.Close;
                                            endDateTime = se1.dateTime;
                                            startDateTime = endDateTime; // 開盤的起始時間

                                            //從開盤開始 到 收尾
                                            lock (dataList)
                                            {
                                                for (; m < allDataListCopy[i].Count; m++)
                                                {
                                                    se1 = allDataListCopy[i][m];
                                                    se1 = se1.Clone();
                                                    se1.dateTime = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time); //計算時間
                                                    endDateTime = se1.dateTime;

                                                    //補足跳空的時間
                                                    while (int.Parse(endDateTime.ToString("yyyyMMdd")) > int.Parse(startDateTime.AddDays(1).ToString("yyyyMMdd")))
                                                    {

                                                        //先把上一筆資料塞進去
                                                        var lastXX = allDataListCopy[i][m - 1];
                                                        KData tempP = lastXX.Clone();

                                                        //時間繼續往後撥
                                                        startDateTime = startDateTime.AddDays(1);
                                                        tempP.Date = int.Parse(startDateTime.ToString("yyyyMMdd"));
                                                        tempP.Time = startDateTime.ToString("HH:mm");
                                                        DateTime rO_endtime2 = new DateTime();
                                                        rO_endtime2 = startDateTime.ToUniversalTime();
                                                        tempP.utcDate = int.Parse(rO_endtime2.ToString("yyyyMMdd"));
                                                        tempP.utcTime = int.Parse(rO_endtime2.ToString("HHmmss"));
                                                        tempP.dateTime = DateTime.Parse(TC_GetTimeFormat(tempP.Date.ToString(), 1) + " " + tempP.Time);
                                                        tempP.RateClose = Math.Round((double)tempP.Close / (double)firstClose * 100, 2);
                                                        dataList.Add(tempP.Clone());

                                                    }


                                                    //來了之後在重新塞
                                                    se1.RateClose = Math.Round((double)se1.Close / (double)firstClose * 100, 2);
                                                    se1.dateTime = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                                    if (se1.Date == dataList.Last().Date)
                                                    {
                                                        KData tempStatuslast = dataList.Last().Clone();
                                                        dataList[dataList.Count - 1] = tempStatuslast;
                                                    }

                                                    dataList.Add(se1.Clone());

                                                    //製作另一個時間調整
                                                    startDateTime = endDateTime;
                                                }
                                            }

                                            //換資料
                                            allDataListCopy[i] = dataList.ToList();

                                            XDataList.Clear();
                                            xlist.Clear();
                                            XDataList.AddRange(allDataListCopy[i]);
                                            xlist.AddRange(allDataListCopy[i]);

                                            var oot = allDataListCopy[i].Last();
                                            se1 = oot.Clone();

                                            // The last bar's date at 00:00 is the start point for
                                            // trailing padding.
                                            DateTime trueEndTimeX = DateTime.Parse(TC_GetTimeFormat(se1.Date.ToString(), 1) + " 00:00");

                                            //日線填補價格
                                            if (trueEndTimeX < this.endDt)
                                            {
                                                // Trailing daily padding is new bars with Close 0
                                                // for each day up to endDt, unlike the minute
                                                // branch, which carries the last bar forward.
                                                if (this.endDt != default(DateTime))
                                                {
                                                    do
                                                    {
                                                        trueEndTimeX = trueEndTimeX.AddDays(1);

                                                        KData se3 = new KData();
                                                        se3.symbol = se1.symbol;
                                                        DateTime rO_endtime = new DateTime();
                                                        rO_endtime = trueEndTimeX.ToUniversalTime();
                                                        se3.utcDate = int.Parse(rO_endtime.ToString("yyyyMMdd"));
                                                        se3.utcTime = int.Parse(rO_endtime.ToString("HHmmss"));
                                                        se3.Date = int.Parse(trueEndTimeX.ToString("yyyyMMdd"));
                                                        se3.Time = trueEndTimeX.ToString("HH:mm");
                                                        se3.dateTime = DateTime.Parse(TC_GetTimeFormat(se3.Date.ToString(), 1) + " " + se3.Time);
                                                        se3.Close = 0;

                                                        XDataList.Add(se3);
                                                        xlist.Add(se3);
                                                    }
                                                    while (trueEndTimeX < this.endDt);
                                                }
                                            }
                                            // Sorted by symbol and then time, so the placeholders
                                            // inserted at the front and the appended bars end up
                                            // in time order.
                                            xlist = xlist.OrderBy((KData p) => p.symbol).ThenBy((KData p) => p.dateTime).ToList();
                                            allDataList.Add(xlist.ToList());
                                        }
                                    }
                                }

                                // XDataList holds only the last symbol processed, so KDataList
                                // becomes that symbol's aligned series, sorted by symbol then
                                // time.
                                KDataList = XDataList.OrderBy((KData p) => p.symbol).ThenBy((KData p) => p.dateTime).ToList();

                                //oneSymbolData 
                                oneSymbolDataCount = allDataList.Max((List<KData> a) => { return a.Count(); });

                                //時間軸判斷
                                this.timeScaleMonthList.Clear();
                                // First date, month (yyyyMM) and year from bar 0; a label index is
                                // added only where a later bar differs, so index 0 gets no label.
                                int firstDate = 0;
                                int firstMon = 0;
                                int firstYear = 0;

                                if (KDataList.Count > 0)
                                {
                                    firstDate = KDataList[0].Date;
                                    firstMon = KDataList[0].Date / 100;
                                    firstYear = firstMon / 100;
                                }

                                // Distinct (Date, utcTime) pairs in time order; the day-mode label
                                // indices count positions in this list.
                                var newKDataList = KDataList.OrderBy((KData p) => p.Date).ThenBy((KData p) => p.utcTime).Select((KData p) => new Tuple<int, int>(p.Date, p.utcTime)).Distinct().ToList();

                                // Minute mode marks each index where the Date changes. When the
                                // interval is 10 or less it also marks bars on a whole UTC hour.
                                // utcTime 143000 gives (14 * 60 + 30) % 60 = 30, so no mark;
                                // 150000 gives 900 % 60 = 0, so a mark.
                                if (m_type == 4)
                                {
                                    //分線
                                    for (int s = 1; s < KDataList.Count; s++)
                                    {
                                        var data = KDataList[s];
                                        int nextDate = data.Date;
                                        if (firstDate != nextDate)
                                        {
                                            firstDate = nextDate;
                                            timeScaleMonthList.Add(s);
                                        }
                                        else
                                        {
                                            //間隔標示文字
                                            if (m_minute_interval <= 10)
                                            {
                                                //抓時間
                                                int s1time = data.utcTime;
                                                if (((s1time / 10000) * 60 + (s1time / 100) % 100) % 60 == 0)
                                                {
                                                    timeScaleMonthList.Add(s);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //日線
                                    for (int s = 0; s < newKDataList.Count; s++)
                                    {
                                        // Day modes mark the first index of each new yyyyMM. When
                                        // the year changes too, the same index is added a second
                                        // time.
                                        int nextDate = newKDataList[s].Item1 / 100;
                                        if (firstMon != nextDate)
                                        {
                                            firstMon = nextDate;
                                            timeScaleMonthList.Add(s);

                                            //年線
                                            int nextYear = newKDataList[s].Item1 / 10000;
                                            if (firstYear != nextYear)
                                            {
                                                firstYear = nextYear;
                                                timeScaleMonthList.Add(s);
                                            }
                                        }
                                    }
                                }

                                // Aggregation runs last, on the aligned allDataList, with
                                // XDataList as scratch space.
                                if (m_type == 4)
                                {
                                    setMinsData(allDataList, XDataList);
                                }
                                else
                                {
                                    setDaysData(allDataList, XDataList);
                                }
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    this.SystemLogger(LogStatus.SERIOUS, this, ex.StackTrace);
                }
            }
        }


        /// <summary>
        /// Handles a chart request on the UI thread while holding KDataList. It works out the date
        /// range, decides whether anything changed, and then takes one of three paths. A frequency
        /// change either re-aggregates in place or starts a reload of all symbols. A request for
        /// loaded data only redraws. Otherwise a new symbol is queued for download. Unknown types
        /// return early. Exceptions are logged.
        /// </summary>
        private void OrderData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool bForce = false, bool IscboMins = false)
        {
            lock (KDataList)
            {
                try
                {

                    //計算應該要抓幾天K線的數量
                    int iDefaultDays = getDefaultDays(type, minute_interval);

                    SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:Days:" + iDefaultDays + ":" + symbol);

                    string startTime_temp = "";
                    string endTime_temp = "";
                    // Day-type ranges use local time shifted by m_spanServerTimeDiff; the minute
                    // range below uses plain DateTime.Now.
                    DateTime dtServerNow1 = DateTime.Now;
                    dtServerNow1 = dtServerNow1.Add(m_spanServerTimeDiff);
                    DateTime dt_temp1 = dtServerNow1;

                    bool bChangeMinsOrDays = false;     //紀錄最後是否要改變頻率或天數

                    //現在的設定跟最後一次的設定不同時,做記號為true
                    if (m_day_count_minK != iDefaultDays) bChangeMinsOrDays = true;

                    if (type == 0 || type == 1 || type == 2 || type == 3)
                    {//日 周 月 年
                        dtServerNow1 = dt_temp1.AddDays(-1 * iDefaultDays);
                        // The format gives two-digit year, month and day followed by a literal 00.
                        // The end is one day past today, and for minute data with iDefaultDays 5
                        // the start is 4 days before today.
                        startTime_temp = string.Format("{0:yyMMdd00}", dtServerNow1);
                        endTime_temp = string.Format("{0:yyMMdd00}", dt_temp1.AddDays(1));          //另外+1天, 要不然會少到今天
                        if (m_type == 4) bChangeMinsOrDays = true;                //不同種type要做記號為ture
                    }
                    else if (type == 4)
                    {//分時日K
                        startTime_temp = string.Format("{0:yyMMdd00}", DateTime.Now.AddDays(-(iDefaultDays - 1)));
                        endTime_temp = string.Format("{0:yyMMdd00}", DateTime.Now.AddDays(1));      //另外+1天, 要不然會少到今天
                        if (m_type != type) bChangeMinsOrDays = true;             //不同種type要做記號為ture
                    }
                    else
                    {
                        SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:Days:" + iDefaultDays + ":" + symbol + ":1");
                        return;
                    }

                    //頻率改變時的處理
                    if (IscboMins)
                    {
                        m_minute_interval = minute_interval;

                        //看看最後一次的type和現在的type是否相同
                        //看cboChangesymbolList是不是都為0
                        //看切換時間週期前後的K棒日期是否相同
                        //看切換時間週期前後的分鐘是否相同
                        if (m_type != type || cboChangesymbolList.Count > 0 || m_startTime != startTime_temp || m_endTime != endTime_temp || old_minute_interval != minute_interval)
                        {
                            old_minute_interval = minute_interval;
                            //1.切換api時cboChangesymbolList資料會持續被加入
                            //2.這個function內在k線資料回補完後第一次讀取的switch case如果是這個部分就會執行其他程式碼,!=0時就不執行
                            if (cboChangesymbolList.Count == 0)
                            {
                                SystemLogger(LogStatus.WARNING, this, "cboMinsType_SelectionChanged - minute_interval: " + minute_interval + " type:" + type + " start_time:" + startTime_temp + " end_time:" + endTime_temp);

                                //先把symbolList存於cboChangesymbolList更新完畢後再放回symbolList
                                cboChangesymbolList = symbolList.ToList();
                                symbolList = new List<string>();//清除symbolList，用來存放cboChangesymbolList的內容

                                //在symbolList中找要change的symbol清除
                                BaseControl valletix = null;
                                allDataList.Clear();
                                foreach (BaseControl item in techList)
                                {
                                    valletix = item;
                                }
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    TC_GetTechContainer(0).ClearAllInfoItem(valletix, IscboMins);
                                }));
                            }
                        }
                        else
                        {
                            // Nothing changed: the loaded bars are re-aggregated and, unless the
                            // chart is docked and hidden, redrawn without a new download.
                            if (type == 4)
                            {
                                setMinsData(allDataList, XDataList);
                            }
                            else
                            {
                                setDaysData(allDataList, XDataList);
                            }

                            {
                                bool go = true;
                                if (m_bDockMode && !m_bDockModeVisible)
                                    go = false;
                                if (go)
                                {
                                    SetViewIndex();
                                    GetViewMaxMin();
                                    SendListCount();
                                    SetTechData(true);
                                    ReDrawChart(0);
                                    QuoteDataDrawTechs(false, false);


                                    //For Time Line or Star Hour by Time Line
                                    timeLine.TC_DrawTech(true);
                                }
                                return;
                            }
                        }


                        m_type = type;

                        //三個條件都成立才會做給下面的程式碼做處理
                        //切換前後的q5資料日期不同
                        //觀察字串main:(切換後的值):(切換前的值)
                        //繪製K棒
                        m_startTime = startTime_temp;
                        m_endTime = endTime_temp;
                    }

                    // From here the request is accepted: recovery flags are reset and the view
                    // settings stored.
                    IsExtendDataRecovering = false;
                    IsRecoverNoData = false;


                    m_start_date_k = start_date_k;

                    m_type = type;
                    m_day_count_minK = iDefaultDays;
                    m_viewDays = views;
                    m_oldViewDays = views;
                    m_shift = shift;
                    //分K時間倍率小於1時設為1, 非分K時設為0
                    if (m_type == 4)
                    {
                        if (m_minute_interval < 1)
                            m_minute_interval = 1;
                    }
                    else
                    {
                        m_minute_interval = 0;
                    }

                    // Until the quote connection, subscription level and symbol lookup are all
                    // ready, only the symbol and its volume divisor are stored; no order is
                    // queued.
                    if (isQuoteApiConnected == false || isSetSubscriptionLevel == false || isOnSymbolLookupUpdate == false)
                    {
                        SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:Days:" + iDefaultDays + ":" + symbol + ":2");
                        m_symbol = symbol;

                        //台股指數成交量須除以100
                        if (symbol.IndexOf("TC.S.SSE") >= 0)
                        {
                            m_nShowVolumeDivUnit = 100;
                        }
                        else
                        {
                            m_nShowVolumeDivUnit = 1;
                        }

                        return;
                    }

                    //全部的頻率都更改完後去取代symbolList
                    if (IscboMins && cboChangesymbolList.Count > 0)
                    {
                        lock (cboChangesymbolList)
                        {
                            m_symbol = cboChangesymbolList[0];
                            SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:start_time:" + startTime_temp + ":end_time:" + endTime_temp);
                            m_chgSymbolList.Enqueue(new SymbolOrder()
                            {
                                symbol = cboChangesymbolList[0],
                                start_time = startTime_temp,
                                end_time = endTime_temp,
                                type = type
                            });
                            TimerOrderData();
                        }
                    }
                    else
                    {
                        //currentSymbol不同時需更新symbol
                        //currentend_time不同時需更新end_time, 要抓新的功能啟用時需要


                        if (!bForce && m_symbol == symbol && IsKDataReady && bChangeMinsOrDays == false)
                        {
                            if (m_type != type || m_minute_interval != minute_interval)
                            {//封包代入時時但週期沒改變，不用回補而直接繪圖
                                m_minute_interval = minute_interval;

                                SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:Days:" + iDefaultDays + ":" + symbol + ":3");
                                CombineData("");
                                bool go = true;
                                if (m_bDockMode && !m_bDockModeVisible)
                                    go = false;

                                if (!go)
                                    return;

                                SetViewIndex();
                                GetViewMaxMin();
                                SendListCount();
                                SetTechData(true);
                                DrawTechs(true, true, symbol);
                                return;
                            }
                        }

                        // A new download is needed when forced, when the symbol or range changed,
                        // or when the days or type changed.
                        if ((bForce || m_symbol != symbol || m_endTime != endTime_temp) || bChangeMinsOrDays || m_startTime != startTime_temp)
                        {


                            SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:Days:" + iDefaultDays + ":" + symbol + ":4");
                            //避免因回補線程未完成而造成起始值    if== 0
                            if (allDrawDataList.Count == 0)
                                allDrawDataList = allDataList;

                            if (m_symbol != symbol)
                            {
                                // On a symbol change, the live bar and last quote are reset on the
                                // UI thread at Send priority, ahead of normal dispatcher work.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        realData = new KData();
                                        m_LastQuote1 = new KData();
                                    }
                                    catch (Exception ex)
                                    {
                                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                                    }
                                }));
                            }

                            // A symbol already in the comparison is not added twice; the request
                            // ends here.
                            if (symbolList.Contains(symbol))
                            {
                                return;
                            }


                            m_symbol = symbol;

                            //台股指數成交量須除以100
                            if (symbol.IndexOf("TC.S.SSE") >= 0)
                            {
                                m_nShowVolumeDivUnit = 100;
                            }
                            else
                            {
                                m_nShowVolumeDivUnit = 1;
                            }

                            TC_SymbolName = TC_GetSymbolName(symbol);
                            if (string.IsNullOrEmpty(TC_SymbolName))
                                TC_SymbolName = TC_getShowSymbol(symbol);

                            if (symbol == "")
                                return;

                            //切換商品時先將名稱設定成期指名稱, 以免此商品未得到期指名稱時得到錯誤的名稱(如sgp的名稱設成上證指數)
                            string Name = "";
                            // The display name gets the Formula text as a prefix when one is set.
                            if (!string.IsNullOrEmpty(Formula))
                                Name = Name + Formula + " ";
                            Name += TC_GetSymbolName(m_symbol);
                            TC_SymbolName = Name;


                            m_dtLastFirst = DateTime.UtcNow;


                            // IsKDataReady stays false until the queued download completes, which
                            // keeps the redraw-only path above closed.
                            IsKDataReady = false;
                            TC_GetSymbolInfo(symbol);
                            SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:start_time:" + startTime_temp + ":end_time:" + endTime_temp);
                            m_chgSymbolList.Enqueue(new SymbolOrder()
                            {
                                symbol = symbol,
                                start_time = startTime_temp,
                                end_time = endTime_temp,
                                type = type
                            });
                            TimerOrderData();
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Entry point for loading a symbol. An empty symbol does nothing, and a single-symbol
        /// chart goes to the seven-argument overload. While the static job or recovery flag is set,
        /// the arguments are saved and replayed by TimerChangeSymbol. Otherwise OrderData runs
        /// forced on the dispatcher.
        /// </summary>
        public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool IscboMins = false)
        {
            SystemLogger(LogStatus.WARNING, this, m_Name + "-TC_GetKData A:" + symbol);
            if (symbol == "")
                return;
            if (!m_bMultiSymbol)
            {
                // With seven arguments, C# overload resolution prefers an overload whose
                // parameters are all supplied over this one, whose eighth parameter is optional.
                TC_GetKData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK);
                return;
            }

            //線程未回補爆
            if (m_bQuoteAPIRecovering == true || m_bQuoteAPIJobRunning == true)
            {
                // Later deferred calls overwrite these saved values, so only the latest request is
                // replayed.
                m_symbol_temp = symbol;
                m_start_date_k = start_date_k;
                m_viewDays = views;
                m_type = type;
                m_shift = shift;
                m_minute_interval = minute_interval;
                m_day_count_minK = day_count_minK;

                if (m_bTimerChangeSymbol == false)
                {
                    Func.SystemLogger(LogStatus.WARNING, this, "TimerChangeSymbol Start");
                    m_bTimerChangeSymbol = true;
                    m_IscboMins = IscboMins;
                    m_timerChangeSymbol.Start();
                }
                return;
            }


            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    // bForce is true, so OrderData never takes its redraw-only path for this call.
                    OrderData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, true, IscboMins);
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            }));
        }
    }
}
