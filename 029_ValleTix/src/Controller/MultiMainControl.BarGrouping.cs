/*
 * Builds the bar series that this control draws. Raw bars from one or two symbols are regrouped
 * into week, month, year or N-minute bars, and minute bars can be filtered to a trading session.
 * When a second symbol is set, its bars are paired with the first symbol's bars and merged through
 * a formula string into one synthetic series. ResetData regroups OriDataList and OriDataList2 into
 * XDataList and XDataList2, CombineData turns those into KDataList and its time-scale break
 * indexes, and UpdateMuiltiData applies live updates to the tail of KDataList on the dispatcher
 * thread. Dates are yyyymmdd integers, times are hhmmss integers or "HH:mm" strings, and prices
 * are longs scaled by 1E10.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using static I4Framework.Func;
using Util = TCoreAPI.Util;
using Thread = System.Threading.Thread;
using Microsoft.Win32;
using System.Windows.Threading;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : System.Windows.Controls.UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Returns the display name that TCoreAPI.Util gives for the symbol. For a symbol ending in
        /// ".HOT", the text "HOT" in that name is replaced by the last dot-separated part of the
        /// instrument's HotMonth followed by " *". For example, a HotMonth of "A.B.C" turns "HOT"
        /// into "C *". When QuoteAPI is null the symbol comes back unchanged.
        /// </summary>
        public string TC_GetSymbolName(string symbol)
        {
            // Seeded with the input, so a null QuoteAPI or an exception thrown before the lookup
            // still returns the raw symbol.
            string target = symbol;

            try
            {
                if (QuoteAPI != null)
                {
                    target = TCoreAPI.Util.GetSymbolName(symbol);
                    // The ".HOT" suffix test runs on the raw symbol, not on the looked-up name,
                    // and a blank symbol skips it.
                    if (!string.IsNullOrWhiteSpace(symbol) && symbol.EndsWith(".HOT"))
                    {
                        var hotmonth = TCoreAPI.Util.GetInstrumentInfo(symbol).HotMonth.Split('.').Last();
                        target = target.Replace("HOT", hotmonth + " *");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the caller receives whatever target held when the
                // failure happened.
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, ex.StackTrace);
            }
            return target;
        }

        /// <summary>
        /// Finds the highest High, the lowest Low (with their bar indexes) and the volume range
        /// over the visible window. The window starts at TC_ViewBarIndex, spans TC_ViewBarCount
        /// bars and is clipped to the end of KDataList. Results go into the shared max_/min_ fields
        /// that the drawing code reads, so this must run after KDataList and the view index are
        /// settled.
        /// </summary>
        public void GetViewMaxMin()
        {
            try
            {
                int tc_view_beginBar = TC_ViewBarIndex;
                int tc_kdataCount = KDataList.Count;
                // A start index outside the list, which includes every call on an empty list,
                // resets all six extremes to zero.
                if (tc_view_beginBar >= 0 && tc_view_beginBar < tc_kdataCount)
                {
                    this.max_price_index = tc_view_beginBar;
                    min_price_index = tc_view_beginBar;

                    KData data = KDataList[tc_view_beginBar];
                    long volumeMax = data.Volume;
                    long volumeMin = data.Volume;
                    max_price = data.High;
                    min_price = data.Low;

                    // The loop bound is whichever is smaller, the window end or the list end. With
                    // a start of 10, a count of 5 and 12 bars, j visits only 11, so the window
                    // covers bars 10 and 11.
                    for (int i = tc_view_beginBar + TC_ViewBarCount, j = tc_view_beginBar + 1; j < i && j < tc_kdataCount; j++)
                    {
                        data = KDataList[j].Clone();
                        if (data.Volume > volumeMax)
                            volumeMax = data.Volume;
                        if (data.Volume < volumeMin)
                            volumeMin = data.Volume;

                        // A High or Low of long.MinValue marks a bar with no price. Such a bar is
                        // skipped for the price extremes but still counts toward the volume range.
                        if (data.High != long.MinValue && data.Low != long.MinValue)
                        {
                            if (data.High > max_price) { max_price = data.High; max_price_index = j; }
                            // The extra long.MinValue test lets the first priced bar replace a
                            // starting bar that had no Low, because no Low can be smaller than
                            // long.MinValue. The High side needs no such test, since any real High
                            // exceeds long.MinValue.
                            if (data.Low < min_price || min_price == long.MinValue) { min_price = data.Low; min_price_index = j; }
                        }
                    }

                    // The padding of 50 is added in raw volume units, before both bounds are
                    // divided by m_nShowVolumeDivUnit.
                    volumeMax += 50;

                    this.max_volume = volumeMax / m_nShowVolumeDivUnit;
                    this.min_volume = volumeMin / m_nShowVolumeDivUnit;
                }
                else
                {
                    this.max_price_index = 0;
                    this.min_price_index = 0;
                    this.max_volume = 0;
                    this.min_volume = 0;
                    this.max_price = 0;
                    this.min_price = 0;
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Debug, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Regroups daily bars into xList according to m_type: 0 copies them, 1 makes weeks, 2
        /// makes months and 3 makes years. Any other m_type leaves xList empty. Only consecutive
        /// bars are merged, into the last output bar. In a merged bar High is the maximum, Low the
        /// minimum, Volume the sum, and Close plus all option and VIX fields take the newest bar's
        /// values. Open is never touched, so it keeps the first bar's value.
        /// </summary>
        private void setDaysData(List<KData> oriList, List<KData> xList)
        {
            // xList is cleared first, so repeated calls rebuild it instead of appending, and an
            // empty input leaves it empty.
            xList.Clear();
            if (oriList.Count < 1) return;
            switch (m_type)
            {
                case 0: //DAYS
                    xList.AddRange(oriList.ToList());
                    break;
                case 1: //WEEKS
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());

                        System.Globalization.DateTimeFormatInfo dfi = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                        System.Globalization.Calendar cal = dfi.Calendar;
                        // Splits the yyyymmdd integer: 20240315 gives year 2024, month 3 and day
                        // 15.
                        DateTime dt = new DateTime(xList.First().Date / 10000, xList.First().Date / 100 % 100, xList.First().Date % 100);
                        // Week numbers come from the current culture's calendar, week rule and
                        // first day of week. A new weekly bar starts whenever the number differs
                        // from that of the previous bar.
                        int lastWeekNum = cal.GetWeekOfYear(dt, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData o = oriList[i];
                            dt = new DateTime(o.Date / 10000, o.Date / 100 % 100, o.Date % 100);
                            int weekNum = cal.GetWeekOfYear(dt, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
                            if (lastWeekNum == weekNum)
                            {
                                KData last = xList.Last();
                                last.Date = o.Date;
                                if (o.High > last.High) last.High = o.High;
                                if (o.Low < last.Low) last.Low = o.Low;
                                last.Close = o.Close;
                                last.Volume += o.Volume;
                                last.UnchVolume = o.UnchVolume;
                                last.ImpVol = o.ImpVol;
                                last.VIX = o.VIX;
                                last.Delta = o.Delta;
                                last.Gamma = o.Gamma;
                                last.Vega = o.Vega;
                                last.Theta = o.Theta;
                                last.Rho = o.Rho;
                                last.CallOI = o.CallOI;
                                last.CallVol = o.CallVol;
                                last.PutOI = o.PutOI;
                                last.PutVol = o.PutVol;
                                last.VIX1 = o.VIX1;
                                last.VIX2 = o.VIX2;
                                // The merged bar is written back into the list. If KData is a
                                // value type, the edits to last would otherwise be lost.
                                xList[xList.Count - 1] = last;
                            }
                            else
                            {
                                lastWeekNum = weekNum;
                                // openDate marks the first day of each new group. The first
                                // group's opening bar is added without it being set.
                                o.openDate = o.Date;
                                xList.Add(o);
                            }
                        }
                    }
                    break;
                case 2: //MONTHS
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // The month key is yyyymm, e.g. 20240315 / 100 = 202403, so the same month
                        // in different years stays apart.
                        int lastMonth = xList.Last().Date / 100;
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData o = oriList[i];
                            int month = o.Date / 100;
                            if (lastMonth == month)
                            {
                                KData last = xList.Last();
                                // Date moves to the newest merged bar, so weekly and monthly bars
                                // carry the date of their last day.
                                last.Date = o.Date;
                                if (o.High > last.High) last.High = o.High;
                                if (o.Low < last.Low) last.Low = o.Low;
                                last.Close = o.Close;
                                last.Volume += o.Volume;
                                last.UnchVolume = o.UnchVolume;
                                last.ImpVol = o.ImpVol;
                                last.VIX = o.VIX;
                                last.Delta = o.Delta;
                                last.Gamma = o.Gamma;
                                last.Vega = o.Vega;
                                last.Theta = o.Theta;
                                last.Rho = o.Rho;
                                last.CallOI = o.CallOI;
                                last.CallVol = o.CallVol;
                                last.PutOI = o.PutOI;
                                last.PutVol = o.PutVol;
                                last.VIX1 = o.VIX1;
                                last.VIX2 = o.VIX2;
                                xList[xList.Count - 1] = last;
                            }
                            else
                            {
                                lastMonth = month;
                                o.openDate = o.Date;
                                xList.Add(o);
                            }
                        }
                    }
                    break;
                case 3: //YEARS
                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // The year key is the yyyy part, e.g. 20240315 / 10000 = 2024.
                        int lastYear = xList.Last().Date / 10000;
                        for (int i = 1; i < oriList.Count; i++)
                        {
                            KData o = oriList[i];
                            int year = o.Date / 10000;
                            if (lastYear == year)
                            {
                                // Unlike the week and month cases, Date is not updated here, so a
                                // yearly bar keeps the date of its first bar.
                                KData last = xList.Last();
                                if (o.High > last.High) last.High = o.High;
                                if (o.Low < last.Low) last.Low = o.Low;
                                last.Close = o.Close;
                                last.Volume += o.Volume;
                                last.UnchVolume = o.UnchVolume;
                                last.ImpVol = o.ImpVol;
                                last.VIX = o.VIX;
                                last.Delta = o.Delta;
                                last.Gamma = o.Gamma;
                                last.Vega = o.Vega;
                                last.Theta = o.Theta;
                                last.Rho = o.Rho;
                                last.CallOI = o.CallOI;
                                last.CallVol = o.CallVol;
                                last.PutOI = o.PutOI;
                                last.PutVol = o.PutVol;
                                last.VIX1 = o.VIX1;
                                last.VIX2 = o.VIX2;
                                xList[xList.Count - 1] = last;
                            }
                            else
                            {
                                lastYear = year;
                                o.openDate = o.Date;
                                xList.Add(o);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Rebuilds xList as bars of m_minute_interval minutes from oriList. When the
        /// Taiwan-futures minute mode applies (isTWF_MinK_Mode and isTWFSymbol()), bars outside the
        /// trading session are dropped first. Each remaining bar is then labeled with the end of
        /// its bucket, counted from its session open, and bars that end up with the same Date and
        /// Time are merged.
        /// </summary>
        private void setMinsData(List<KData> oriList, List<KData> xList, int nTodayType)
        {
            xList.Clear();
            // An interval below 1, or an empty source, leaves xList empty.
            if (m_minute_interval < 1 || oriList.Count == 0) return;

            // With a one-minute interval the bars are copied one for one, and only the session
            // filter applies.
            if (m_minute_interval == 1)
            {
                // 轉換週期與原週期相同
                var first = oriList.First();
                KData data = first.Clone();
                xList.Add(data);
                int iCount = oriList.Count;
                for (int i = 1; i < iCount; i++)
                {
                    var oriData = oriList[i];
                    data = oriData.Clone();
                    if (isTWF_MinK_Mode && isTWFSymbol())
                    {
                        // The filter needs more than one entry in both the open and close time
                        // lists, although only the first entry of each is used.
                        if (m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                        {
                            int iOpenTime = m_iOpenTime.First();
                            int iCloseTime = m_iCloseTime.First();

                            var dtUtc = UtcToLocal(data.utcDate, data.utcTime);
                            int iDayOfWeek = (int)dtUtc.DayOfWeek;
                            // On the weekday given by m_iNewFormatOCT, the alternative open and
                            // close times are used when m_bNewFormatOCT is set. The weekday is
                            // taken from the bar's local time.
                            if (m_bNewFormatOCT && iDayOfWeek == m_iNewFormatOCT)
                            {
                                iOpenTime = m_iOpenTimeSpe.First();
                                iCloseTime = m_iCloseTimeSpe.First();
                            }

                            // A bar is kept when open equals close, when its time falls inside a
                            // same-day window, or, for an overnight window (open later than
                            // close), when it is at or after the open or at or before the close.
                            // For example, with open 150000 and close 050000, a bar at 030000 is
                            // kept and one at 100000 is dropped.
                            if (iOpenTime != iCloseTime &&
                                !(iOpenTime < iCloseTime && data.utcTime >= iOpenTime && data.utcTime <= iCloseTime) &&
                                !(iOpenTime > iCloseTime && ((data.utcTime >= iOpenTime && data.utcTime < 240000) || (data.utcTime >= 0 && data.utcTime <= iCloseTime))))
                            {
                                continue;
                            }
                        }
                    }
                    xList.Add(data);
                }
                return;
            }

            int target_minute = m_minute_interval;

            if (target_minute < 2) return;
            // The first bar is added as is, without the session filter and without rounding.
            var first2 = oriList.First();
            KData data2 = first2.Clone();
            xList.Add(data2);
            var dtStart = UtcToLocal(data2.utcDate, data2.utcTime);
            DateTime dt = DateTime.UtcNow;


            // The lock is held for the whole loop, which keeps reading m_iOpenTime and
            // m_iCloseTime.
            lock (m_iOpenTime)
            {
                for (int i = 1; i < oriList.Count; i++)
                {
                    var oriData = oriList[i];
                    data2 = oriData.Clone();

                    if (isTWF_MinK_Mode && isTWFSymbol())
                    {
                        if (m_iOpenTime.Count > 1 && m_iCloseTime.Count > 1)
                        {
                            int iOpenTime = m_iOpenTime.First();
                            int iCloseTime = m_iCloseTime.First();

                            var dtUtc = UtcToLocal(data2.utcDate, data2.utcTime);
                            int iDayOfWeek = (int)dtUtc.DayOfWeek;
                            if (m_bNewFormatOCT && iDayOfWeek == m_iNewFormatOCT)
                            {
                                iOpenTime = m_iOpenTimeSpe.First();
                                iCloseTime = m_iCloseTimeSpe.First();
                            }

                            if (iOpenTime != iCloseTime &&
                                !(iOpenTime < iCloseTime && data2.utcTime >= iOpenTime && data2.utcTime <= iCloseTime) &&
                                !(iOpenTime > iCloseTime && ((data2.utcTime >= iOpenTime && data2.utcTime < 240000) || (data2.utcTime >= 0 && data2.utcTime <= iCloseTime))))
                            {
                                continue;
                            }
                        }
                    }

                    dtStart = UtcToLocal(data2.utcDate, data2.utcTime);
                    // A bar stamped exactly at its session close keeps its own time; every other
                    // bar is moved to the end of its bucket.
                    if (data2.utcTime != data2.iCloseTime)
                    {
                        // The bucket is counted from the bar's session open. With open 084500, a
                        // 5-minute interval and a bar at 085300, OpenMin is 525 and CurMin is 8.
                        // The remainder is 3, so the bar moves forward 2 minutes to 08:55. Times
                        // before the open wrap around by adding a day of minutes.
                        int OpenMin = ((data2.iOpenTime / 10000) * 60) + (data2.iOpenTime / 100 % 100);
                        int CurMin = ((data2.utcTime / 10000) * 60) + (data2.utcTime / 100 % 100) - OpenMin;
                        if (CurMin < 0)
                            CurMin += 24 * 60;
                        int modVal = CurMin % target_minute;
                        if (modVal != 0)
                            dtStart = dtStart.AddMinutes(m_minute_interval - modVal);

                        // The utc fields are rewritten from the rounded local time. The session
                        // window below is therefore computed for the bar's rounded UTC date.
                        dt = dtStart.ToUniversalTime();
                        data2.utcDate = dt.Year * 10000 + dt.Month * 100 + dt.Day;
                        data2.utcTime = dt.Hour * 10000 + dt.Minute * 100 + dt.Second;

                        // A close time of 240000 or more means a close after midnight and is
                        // wrapped into 0..235959. An end that is not after the start is pushed to
                        // the next day.
                        DateTime dtStart_OT = UtcToLocal(data2.utcDate, data2.iOpenTime);
                        int closeTime_int = data2.iCloseTime;
                        if (closeTime_int >= 240000)
                            closeTime_int -= 240000;
                        DateTime dtEnd_OT = UtcToLocal(data2.utcDate, closeTime_int);
                        if (dtStart_OT >= dtEnd_OT)
                            dtEnd_OT = dtEnd_OT.AddDays(1);
                        // For a same-day session only, a bucket end that falls after the session
                        // close is clamped to the close. For example, with 60-minute buckets, a
                        // bucket that would end 5 minutes after the close is labeled with the
                        // close time instead.
                        if (data2.iOpenTime < data2.iCloseTime && dtStart > dtEnd_OT)
                        {
                            dtStart = dtEnd_OT;
                            dt = dtStart.ToUniversalTime();
                            data2.utcDate = dt.Year * 10000 + dt.Month * 100 + dt.Day;
                            data2.utcTime = dt.Hour * 10000 + dt.Minute * 100 + dt.Second;
                        }
                        
                        // Date and Time are taken from the rounded local time. Time is "HH:mm"
                        // without seconds, and this pair is the key used for merging.
                        data2.Date = dtStart.Year * 10000 + dtStart.Month * 100 + dtStart.Day;
                        data2.Time = string.Format("{0:00}:{1:00}", dtStart.Hour, dtStart.Minute);
                    }

                    if (xList.Count < 1)
                    {
                        xList.Add(data2);
                    }
                    else if (data2.Date == xList.Last().Date && data2.Time == xList.Last().Time)
                    {
                        // A bar with the same Date and Time as the last output bar is folded into
                        // it. For example, with a 5-minute interval, bars from 08:51 to 08:55 all
                        // become 08:55 and merge into one bar: High is the maximum, Low the
                        // minimum, Volume the sum, and the utc stamp and other fields come from
                        // the newest bar.
                        KData last = xList.Last().Clone();
                        last.utcDate = data2.utcDate;
                        last.utcTime = data2.utcTime;
                        if (data2.High > last.High) last.High = data2.High;
                        if (data2.Low < last.Low) last.Low = data2.Low;
                        last.Close = data2.Close;
                        last.Volume += data2.Volume;
                        last.UnchVolume = data2.UnchVolume;
                        last.ImpVol = data2.ImpVol;
                        last.VIX = data2.VIX;
                        last.Delta = data2.Delta;
                        last.Gamma = data2.Gamma;
                        last.Vega = data2.Vega;
                        last.Theta = data2.Theta;
                        last.Rho = data2.Rho;
                        last.CallOI = data2.CallOI;
                        last.CallVol = data2.CallVol;
                        last.PutOI = data2.PutOI;
                        last.PutVol = data2.PutVol;
                        last.VIX1 = data2.VIX1;
                        last.VIX2 = data2.VIX2;
                        xList[xList.Count - 1] = last;
                    }
                    else
                    {
                        xList.Add(data2);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the formula used to merge two symbols and, if stick is given, the tick/decimal
        /// text used to round merged prices.
        /// </summary>
        public void TC_setOprate(string Formula, string stick)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "TC_setOprate:" + Formula);
            this.Formula = Formula;
            if (!string.IsNullOrEmpty(stick))
            {
                s_decimal = stick;
                sRealDecimal = stick;
            }
            // The data is rebuilt only when a second symbol is set, because the formula and
            // decimal text only affect merged bars.
            if (m_symbol2 != "")
            {
                ResetData();
            }
        }

        /// <summary>
        /// Rebuilds everything from the raw bars, between Loading start and end messages sent for
        /// the group. It regroups both symbols, folds in the last quotes, rebuilds KDataList, and
        /// then, unless the control is docked and hidden, recomputes the view and redraws.
        /// </summary>
        public void ResetData()
        {
            I4Framework.Func.SendMessage(this, MessageType.Loading, M_StartQueryKData, M_GroupName);
            // m_type 4 selects minute bars, handled by setMinsData; every other type goes through
            // setDaysData.
            if (m_type == 4)            //分K
            {
                setMinsData(OriDataList, XDataList, 1);
                
                if (m_symbol2 != "")
                {
                    setMinsData(OriDataList2, XDataList2, 2);
                }
            }
            else
            {
                bool isKChanged1 = false;
                bool isKChanged2 = false;

                setDaysData(OriDataList, XDataList);
                // A last quote is folded into the grouped bars through setNowData only when it
                // carries a positive Date.
                if (m_LastQuote1.Date > 0)
                {
                    setNowData(m_symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref isKChanged1, ref isKChanged2);
                }

                if (m_symbol2 != "")
                {
                    setDaysData(OriDataList2, XDataList2);
                    if (m_LastQuote2.Date > 0)
                    {
                        setNowData(m_symbol2, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref isKChanged1, ref isKChanged2);
                    }
                }
            }
            
            // CombineData must follow the regrouping, because it reads XDataList and XDataList2.
            CombineData();
            
            bool isDrawTech = true;
            // When the control is docked and hidden, KDataList is still rebuilt, but view,
            // indicator and drawing updates are skipped.
            if(m_bDockMode && !m_bDockModeVisible)
            {
                isDrawTech = false;
            }
            if (isDrawTech)
            {
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                DrawTechs(true, true);
            }
            // The end message is sent whether or not drawing took place.
            I4Framework.Func.SendMessage(this, MessageType.Loading, M_EndQueryKData, M_GroupName);
        }
        /// <summary>
        /// Rebuilds KDataList from XDataList, or, when a second symbol is set, from both X lists
        /// paired by time and merged by setMuiltiData. It then records in timeScaleMonthList the
        /// bar indexes where a new day, hour, month or year starts.
        /// </summary>
        private void CombineData()
        {
            // If any of the three lists is null, nothing is done.
            if (KDataList != null && XDataList != null && XDataList2 != null)
            {
                // Locks are taken in the order XDataList then KDataList.
                lock (XDataList)
                {
                    lock (KDataList)
                    {
                        KDataList.Clear();

                        SystemLogger(LogStatus.Info, this, "CombineData:" + XDataList.Count.ToString() + "," + XDataList2.Count.ToString());

                        if (m_symbol2 == "")
                        {
                            this.KDataList = XDataList.ToList();
                        }
                        else
                        {
                            // With a second symbol, an empty first list gives an empty KDataList.
                            // Only minute bars (m_type 4) and daily bars (m_type 0) are paired;
                            // other types also give an empty KDataList.
                            if (XDataList.Count > 0)
                            {
                                int iBeginIndexOfSymbolKData2 = 0;

                                if (m_type == 4)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Info, this, "CombineData 分K:" + XDataList.Count.ToString() + "," + XDataList2.Count.ToString());
                                    // This is a two-pointer merge. For each first-list bar, the
                                    // second-list pointer skips bars that are strictly earlier,
                                    // and a bar is produced only on an exact Date and Time match.
                                    // For example, first-list bars at 09:00, 09:01 and 09:02
                                    // against second-list bars at 09:00 and 09:02 give 09:00 and
                                    // 09:02; 09:01 is dropped.
                                    for (int i = 0; i < XDataList.Count; i++)
                                    {
                                        while (iBeginIndexOfSymbolKData2 < XDataList2.Count)
                                        {
                                            int date1 = XDataList[i].Date;
                                            // "HH:mm" becomes an integer for ordering, e.g.
                                            // "09:05" gives 905.
                                            int time1 = int.Parse(XDataList[i].Time.Replace(":", ""));
                                            int date2 = XDataList2[iBeginIndexOfSymbolKData2].Date;
                                            int time2 = int.Parse(XDataList2[iBeginIndexOfSymbolKData2].Time.Replace(":", ""));
                                            if (!(date1 > date2 || (date1 == date2 && time1 > time2))) break;
                                            iBeginIndexOfSymbolKData2++;
                                        }

                                        if (iBeginIndexOfSymbolKData2 < XDataList2.Count)
                                        {
                                            if (XDataList[i].Date == XDataList2[iBeginIndexOfSymbolKData2].Date
                                            && XDataList[i].Time == XDataList2[iBeginIndexOfSymbolKData2].Time)
                                            {
                                                KData data = setMuiltiData(XDataList[i], XDataList2[iBeginIndexOfSymbolKData2]);
                                                KDataList.Add(data);
                                                iBeginIndexOfSymbolKData2++;
                                            }
                                        }
                                        else if (XDataList2.Count > 0)
                                        {
                                            // Once the second list is used up, each remaining
                                            // first-list bar is paired with the second list's last
                                            // bar.
                                            KData data = setMuiltiData(XDataList[i], XDataList2.Last());
                                            KDataList.Add(data);
                                        }
                                    }
                                }
                                else if (m_type == 0)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Info, this, "CombineData 日K:" + XDataList.Count.ToString());
                                    for (int i = 0; i < XDataList.Count; i++)
                                    {
                                        // Daily pairing advances the pointer on utcDate but tests
                                        // the match on Date.
                                        while (iBeginIndexOfSymbolKData2 < XDataList2.Count && XDataList[i].utcDate > XDataList2[iBeginIndexOfSymbolKData2].utcDate)
                                        {
                                            iBeginIndexOfSymbolKData2++;
                                        }
                                        if (iBeginIndexOfSymbolKData2 < XDataList2.Count)
                                        {
                                            if (XDataList[i].Date == XDataList2[iBeginIndexOfSymbolKData2].Date)
                                            {
                                                KData data = setMuiltiData(XDataList[i], XDataList2[iBeginIndexOfSymbolKData2]);
                                                KDataList.Add(data);
                                                iBeginIndexOfSymbolKData2++;
                                            }
                                        }
                                        else if (XDataList2.Count > 0)
                                        {
                                            KData data = setMuiltiData(XDataList[i], XDataList2.Last());
                                            KDataList.Add(data);
                                        }
                                    }
                                }
                            }
                        }

                        // The list is rebuilt from scratch. Index 0 is never added, because each
                        // bar is compared with the one before it.
                        timeScaleMonthList.Clear();
                        int lastDate = 0, lastMonth = 0, lastYear = 0;
                        if (KDataList.Count > 0)
                        {
                            lastDate = KDataList[0].Date;
                            lastMonth = KDataList[0].Date / 100;
                            lastYear = lastMonth / 100;
                        }
                        if (m_type == 4)
                        {
                            for (int i = 1; i < KDataList.Count; i++)
                            {
                                KData data = KDataList[i];
                                int date = data.Date;
                                if (lastDate != date)
                                {
                                    lastDate = date;
                                    timeScaleMonthList.Add(i);
                                }
                                else if (m_minute_interval <= 10)
                                {
                                    // For intervals of 10 minutes or less, hour marks within a day
                                    // are also added, counted from the session open. For example,
                                    // with open 084500, a bar at 094500 gives CurMin 60 and is
                                    // added.
                                    int OpenMin = ((data.iOpenTime / 10000) * 60) + (data.iOpenTime / 100 % 100);
                                    int CurMin = ((data.utcTime / 10000) * 60) + (data.utcTime / 100 % 100) - OpenMin;
                                    if (CurMin < 0)
                                        CurMin += 24 * 60;
                                    if (CurMin % 60 == 0)
                                        timeScaleMonthList.Add(i);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 1; i < KDataList.Count; i++)
                            {
                                // A change of month adds the index. If the year changes as well,
                                // the same index is added a second time.
                                int month = KDataList[i].Date / 100;
                                if (lastMonth != month)
                                {
                                    lastMonth = month;
                                    timeScaleMonthList.Add(i);

                                    int year = KDataList[i].Date / 10000;
                                    if (lastYear != year)
                                    {
                                        lastYear = year;
                                        timeScaleMonthList.Add(i);
                                    }
                                }
                            }
                        }

                        // This runs while both the XDataList and KDataList locks are held.
                        UpdateRealTimeInfo();
                    }
                }
                SystemLogger(LogStatus.Info, this, "CombineData:End");
            }
        }

        /// <summary>
        /// Pushes the newest X bar into KDataList on the dispatcher thread. isAddData lets a bar
        /// with a new time or date be appended; otherwise only the last bar is replaced. Nothing
        /// happens before the K data is ready or while XDataList is empty.
        /// </summary>
        private void UpdateMuiltiData(bool isAddData)
        {

            if (!IsKDataReady || XDataList.Count < 1) return;
            if (m_symbol2 == "")
            {
                // With a single symbol, the work is queued at Background priority and not waited
                // on, so the caller returns before KDataList changes.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        // When m_sFrameworkShowMenu is empty the update runs under the KDataList
                        // lock; otherwise the same steps run without it.
                        if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
                        {
                            lock (KDataList)
                            {
                                // XDataList is checked again because it may have changed between
                                // queuing and running.
                                if (XDataList.Count < 1) return;
                                KData data = XDataList.Last().Clone();
                                // Minute bars compare Time and other types compare Date with the
                                // last bar. Since && binds tighter than ||, an empty KDataList is
                                // appended to only when isAddData is set.
                                if (isAddData && KDataList.Count == 0 ||
                                    (isAddData && data.Time != KDataList[KDataList.Count - 1].Time && m_type == 4) ||
                                    (isAddData && data.Date != KDataList[KDataList.Count - 1].Date && m_type != 4)
                                    )
                                {
                                    // Appending a bar triggers the full refresh: view index,
                                    // extremes, count, indicators and drawing.
                                    KDataList.Add(data);
                                    SetViewIndex();
                                    GetViewMaxMin();
                                    SendListCount();
                                    SetTechData(true);
                                    QuoteDataDrawTechs(true, true);

                                }
                                else if ((KDataList.Count > 0 && data.Time == KDataList[KDataList.Count - 1].Time && m_type == 4) ||
                                    (KDataList.Count > 0 && data.Date == KDataList[KDataList.Count - 1].Date && m_type != 4))
                                {
                                    // A same-period update replaces the last bar in place, and no
                                    // redraw is queued from here.
                                    KDataList[KDataList.Count - 1] = data;
                                }
                                else
                                {
                                    if (m_type == 4)
                                    {
                                        SystemLogger(LogStatus.Info, this, "Time Error OriData Time is : " + data.Time + ", Last KData Time is : " + KDataList[KDataList.Count - 1].Time);
                                    }
                                    else
                                    {
                                        SystemLogger(LogStatus.Info, this, "Time Error OriData Date is : " + data.Date.ToString() + ", Last KData Date is : " + KDataList[KDataList.Count - 1].Date.ToString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (XDataList.Count < 1) return;
                            KData data = XDataList.Last().Clone();
                            if (isAddData && KDataList.Count == 0 ||
                                (isAddData && data.Time != KDataList[KDataList.Count - 1].Time && m_type == 4) ||
                                (isAddData && data.Date != KDataList[KDataList.Count - 1].Date && m_type != 4)
                                )
                            {
                                KDataList.Add(data);
                                SetViewIndex();
                                GetViewMaxMin();
                                SendListCount();
                                SetTechData(true);
                                QuoteDataDrawTechs(true, true);

                            }
                            else if ((KDataList.Count > 0 && data.Time == KDataList[KDataList.Count - 1].Time && m_type == 4) ||
                                (KDataList.Count > 0 && data.Date == KDataList[KDataList.Count - 1].Date && m_type != 4))
                            {
                                KDataList[KDataList.Count - 1] = data;
                            }
                            else
                            {
                                if (m_type == 4)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Info, this, "Time Error OriData Time is : " + data.Time + ", Last KData Time is : " + KDataList[KDataList.Count - 1].Time);
                                }
                                else
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Info, this, "Time Error OriData Date is : " + data.Date.ToString() + ", Last KData Date is : " + KDataList[KDataList.Count - 1].Date.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.Debug, this, ex.StackTrace);
                    }
                }));
            }
            else
            {
                // With two symbols, a merged bar is built only when both last bars share a Date,
                // and it is used only if its summed volume is positive.
                if (XDataList.Count > 0 && XDataList2.Count > 0 && XDataList.Last().Date == XDataList2.Last().Date)
                {
                    KData data = setMuiltiData(XDataList.Last(), XDataList2.Last());
                    if (data.Volume > 0)
                    {
                        // Wait() blocks the caller until the dispatcher has run the update.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
                                {
                                    lock (KDataList)
                                    {
                                        if (KDataList.Count < 1 || KDataList.Last().Date < data.Date)
                                        {
                                            KDataList.Add(data);
                                        }
                                        else if (KDataList.Last().Date == data.Date)
                                        {
                                            // Zero-padded "HH:mm" strings sort in time order, e.g.
                                            // "09:05" before "10:00". A later time is appended; an
                                            // equal or earlier time replaces the last bar.
                                            if (String.Compare(KDataList.Last().Time, data.Time) < 0)
                                            {
                                                KDataList.Add(data);
                                            }
                                            else
                                            {
                                                KDataList[KDataList.Count - 1] = data;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (KDataList.Count < 1 || KDataList.Last().Date < data.Date)
                                    {
                                        KDataList.Add(data);
                                    }
                                    else if (KDataList.Last().Date == data.Date)
                                    {
                                        if (String.Compare(KDataList.Last().Time, data.Time) < 0)
                                        {
                                            KDataList.Add(data);
                                        }
                                        else
                                        {
                                            KDataList[KDataList.Count - 1] = data;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.Debug, this, ex.StackTrace);
                            }
                        })).Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one synthetic bar from two aligned bars. Date and time come from data1 and the
        /// volumes are summed. Each price is computed by formulaTool from the two scaled prices and
        /// then rounded.
        /// </summary>
        private KData setMuiltiData(KData data1, KData data2)
        {
            KData data = new KData();
            data.utcDate = data1.utcDate;
            data.utcTime = data1.utcTime;
            data.Date = data1.Date;
            data.Time = data1.Time;
            data.Volume = data1.Volume + data2.Volume;
            data.todayVolume = data1.todayVolume + data2.todayVolume;
            data.UnchVolume = data1.UnchVolume + data2.UnchVolume;
            // With blank decimal text, Open, High, Low and Close are left as the new KData holds
            // them, and only the consistency checks below apply.
            if (!string.IsNullOrWhiteSpace(sRealDecimal))
            {
                var formula = Formula;

                // This counts the digits after the dot. "0.01" gives 2. "10.25" also gives 2, but
                // since 2 is less than 5 - 2, it becomes 1. Text without a dot yields its full
                // length, e.g. "1" gives 1.
                var decimal_num = sRealDecimal.Length - sRealDecimal.IndexOf(".") - 1;
                if (decimal_num < sRealDecimal.Length - 2)
                {
                    decimal_num = 1;
                }
                
                
                // Each price is multiplied by its factor (m_NumVal1 or m_NumVal2) and unscaled
                // from 1E10, with * 1.0E+0 forcing floating-point division. The two values go to
                // the formula, and the result is rounded away from zero to decimal_num places and
                // rescaled by 1E10. For example, an Open of 1.5 (15000000000) with a factor of 2
                // passes 3.0.
                data.Open = (long)(Math.Round((formulaTool.Calculate("IceTech.AlgoStars.ByZifei.FormulaTool", formula, (m_NumVal1 * data1.Open) * 1.0E+0 / 1.0E+10, (m_NumVal2 * data2.Open) * 1.0E+0 / 1.0E+10)), decimal_num, MidpointRounding.AwayFromZero) * 1E+10);

                data.High = (long)(Math.Round((formulaTool.Calculate("IceTech.AlgoStars.ByZifei.FormulaTool", formula, (m_NumVal1 * data1.High) * 1.0E+0 / 1.0E+10, (m_NumVal2 * data2.High) * 1.0E+0 / 1.0E+10)), decimal_num, MidpointRounding.AwayFromZero) * 1E+10);

                data.Low = (long)(Math.Round((formulaTool.Calculate("IceTech.AlgoStars.ByZifei.FormulaTool", formula, (m_NumVal1 * data1.Low) * 1.0E+0 / 1.0E+10, (m_NumVal2 * data2.Low) * 1.0E+0 / 1.0E+10)), decimal_num, MidpointRounding.AwayFromZero) * 1E+10);

                data.Close = (long)(Math.Round((formulaTool.Calculate("IceTech.AlgoStars.ByZifei.FormulaTool", formula, (m_NumVal1 * data1.Close) * 1.0E+0 / 1.0E+10, (m_NumVal2 * data2.Close) * 1.0E+0 / 1.0E+10)), decimal_num, MidpointRounding.AwayFromZero) * 1E+10);
            }

            // A formula can reorder prices, for example in a spread, so High is raised to the
            // largest of Open, Close and Low, and Low is then lowered to the smallest of Open,
            // Close and High.
            if (data.High < data.Open) { data.High = data.Open; }
            if (data.High < data.Close) { data.High = data.Close; }
            if (data.High < data.Low) { data.High = data.Low; }

            if (data.Low > data.Open) { data.Low = data.Open; }
            if (data.Low > data.Close) { data.Low = data.Close; }
            if (data.Low > data.High) { data.Low = data.High; }

            return data;
        }
    }
}
