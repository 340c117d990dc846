/*
 * Builds and maintains the bar lists that a multi-symbol chart draws from. getItemData pulls one
 * symbol's history from the analysis object as blocks of text. It parses each pipe-separated row
 * into a KData bar, stamps the bar with its trading session and running day volume, and appends a
 * copy to the caller's list. setNowDataToMK folds a live tick into the matching symbol's
 * minute-bar list: it updates the last bar, starts a new bar, or, when a new session begins, pads
 * the gap with flat bars before appending. Both methods read the shared session-time tables
 * (date-specific, weekday-specific and per-symbol), and setNowDataToMK also widens the all-data
 * price and volume extremes and records axis tick positions in timeScaleMonthList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using static I4Framework.Define;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using GarviRex;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Appends one parsed bar per history row to oriList, which may already hold bars. In
        /// minute mode (m_type 4) each bar carries the open/close of the session its time falls in.
        /// In other modes each bar's displayed time is the session open of its date. Any parse
        /// failure, or a row with fewer than 29 fields, throws into the catch below: loading stops
        /// there, and the bars added so far stay in oriList.
        /// </summary>
        private void getItemData(TechanicalAnalysis Techanical, List<KData> oriList)
        {
            // i is the end of the current block and j is its start. Each block spans about
            // split_rang items.
            int i = 0;
            int split_rang = 1000;
            // Trace with ItemCount 1500: the first pass requests (0, 1000), then j becomes 1001.
            // The second pass clamps i to 1499 and requests (1001, 1499). j then passes 1500 and
            // the loop ends.
            int j = 0;

            // Rows inside a block are separated by CRLF.
            String[] arrSeparator = { "\r\n" };

            try
            {
                // Running volume of the current date, summed over consecutive rows that share a
                // utcDate.
                long TodayVolume = 0;
                // Holds the date string of the previous row, so the date-specific session table is
                // looked up only when the date changes.
                String lastStockCodeDate = "";
                // Date-specific session bounds for the current date, in HHMMSS form. Opens and
                // closes share the same position in the two lists.
                List<int> spe_openTimeList = new List<int>();
                List<int> spe_closeTimeList = new List<int>();

                int index = 0;
                // Finds this symbol's row in the per-symbol session tables. If the symbol is
                // absent, index ends equal to the list's Count, and every later Count() > index
                // check then skips the per-symbol and weekday tables.
                for (index = 0; index < symbolForiOpeniCloseTimeList.Count; index++)
                {
                    if (symbolForiOpeniCloseTimeList[index] == Techanical.Symbol)
                        break;
                }

                // The body also advances j by split_rang, so together with the loop's j++ each
                // pass starts one past the previous block's end.
                for (j = 0; j < Techanical.ItemCount; j++)
                {
                    i += split_rang;
                    if (i >= Techanical.ItemCount)
                        i = Techanical.ItemCount - 1;

                    // Returns the rows of items j through i as one string.
                    String result = Techanical.GetItemData(j, i);

                    j += split_rang;
                    // An empty block contributes nothing, but the block index has already moved
                    // on, so the next block is still requested.
                    if (String.IsNullOrEmpty(result)) continue;
                    // Starts the running volume from zero when the target list has no bars yet.
                    if (oriList.Count == 0)
                        TodayVolume = 0;
                    String[] lines = result.Split(arrSeparator, StringSplitOptions.None);
                    // Placeholder only; both branches below overwrite t before it is used.
                    DateTime t = DateTime.UtcNow;
                    for (int x = 0; x < lines.Length; x++)
                    {
                        // Parses only lines that contain a pipe after their first character. Blank
                        // lines and lines that begin with a pipe are skipped.
                        if (lines[x].IndexOf("|") > 0)
                        {
                            String[] oneKTime_datas = lines[x].Split('|');
                            KData data = new KData();

                            // Field 0 is the date. It is used both as the numeric utcDate and as
                            // the key of mapSpecificOCT.
                            String stockCodeDate = oneKTime_datas[0];
                            // int.TryParse sets the out value to 0 on failure, so an unparsable
                            // date yields utcDate 0 instead of an exception.
                            data.utcDate = int.TryParse(stockCodeDate, out data.utcDate) ? data.utcDate : data.utcDate;
                            // The date-specific session lists are rebuilt only on a date change.
                            // Consecutive rows of one date reuse them.
                            if (stockCodeDate != lastStockCodeDate)
                            {
                                spe_openTimeList.Clear();
                                spe_closeTimeList.Clear();
                                lastStockCodeDate = stockCodeDate;
                                if (mapSpecificOCT.ContainsKey(stockCodeDate))
                                {
                                    // The entry is read as alternating open/close strings in HHMM
                                    // form, consumed two at a time.
                                    String[] times = mapSpecificOCT[stockCodeDate];
                                    if (times != null && times.Length > 1)
                                    {
                                        for (int i1 = 0; i1 < times.Length; i1 += 2)
                                        {
                                            // Converts HHMM to HHMMSS. For example, "0845" gives
                                            // 8*10000 + 45*100 = 84500, and "1345" gives 134500.
                                            int spe_openTime = int.Parse(times[i1].Substring(0, 2)) * 10000 +
                                                int.Parse(times[i1].Substring(2)) * 100;
                                            spe_openTimeList.Add(spe_openTime);

                                            int spe_closeTime = int.Parse(times[i1 + 1].Substring(0, 2)) * 10000 +
                                                int.Parse(times[i1 + 1].Substring(2)) * 100;
                                            spe_closeTimeList.Add(spe_closeTime);
                                        }
                                    }
                                }
                            }

                            // In non-minute modes the row's own time field is not read. The bar is
                            // time-stamped with the first session open of its date.
                            if (m_type != 4)
                            {
                                int time = data.utcTime;
                                // k2 is used only for its day of week, which selects the
                                // weekday-specific table.
                                DateTime k2 = UtcToLocal(data.utcDate, data.utcTime);
                                int dow = (int)k2.DayOfWeek;
                                // Priority order: the date-specific opens, then the
                                // weekday-specific opens when the new-format flag is set and the
                                // weekday matches m_iNewFormatOCT, then the symbol's regular
                                // opens. If none apply, time stays at data.utcTime.
                                if (spe_openTimeList.Count > 0)
                                    time = spe_openTimeList.First();
                                else if (m_bNewFormatOCT && dow == m_iNewFormatOCT && m_iOpenTimeSpeList.Count() > index && m_iOpenTimeSpeList[index].Count > 0)
                                    time = m_iOpenTimeSpeList[index].First();
                                else if (m_iOpenTimeList.Count() > index && m_iOpenTimeList[index].Count > 0)
                                    time = m_iOpenTimeList[index].First();
                                // t supplies the HH:mm text and dateTime assigned after this
                                // branch.
                                t = UtcToLocal(data.utcDate, time);
                            }
                            else
                            {
                                // Field 1 is the bar's time in HHMMSS. In minute mode it decides
                                // which session the bar belongs to.
                                data.utcTime = int.Parse(oneKTime_datas[1]);
                                DateTime k = UtcToLocal(data.utcDate, data.utcTime);
                                // Defaults that cover a whole day (0 to 240000) when no session
                                // table applies.
                                int iOpenTime = 0;
                                int iCloseTime = 240000;

                                int dow = (int)k.DayOfWeek;
                                // The session search uses the same priority as the non-minute
                                // branch: date-specific, then weekday-specific, then regular.
                                if (spe_openTimeList.Count > 0 && spe_closeTimeList.Count > 0)
                                {
                                    for (int index1 = 0; index1 < spe_openTimeList.Count && index1 < spe_closeTimeList.Count; index1++)
                                    {
                                        iOpenTime = spe_openTimeList[index1];
                                        iCloseTime = spe_closeTimeList[index1];
                                        // A pair matches if open equals close (treated as all
                                        // day), if the time lies in [open, close], or, when open >
                                        // close, if the session wraps past midnight and the time
                                        // is at or after open or at or before close. If no pair
                                        // matches, the loop ends holding the last pair.
                                        if (iOpenTime == iCloseTime ||
                                            (iOpenTime < iCloseTime && data.utcTime >= iOpenTime && data.utcTime <= iCloseTime) ||
                                            (iOpenTime > iCloseTime && data.utcTime >= iOpenTime && data.utcTime < 240000) ||
                                            (iOpenTime > iCloseTime && data.utcTime >= 0 && data.utcTime <= iCloseTime))
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (m_bNewFormatOCT && dow == m_iNewFormatOCT && m_iOpenTimeSpeList.Count() > index && m_iCloseTimeSpeList.Count() > index)
                                {
                                    // Runs only when the new-format flag is set, the weekday
                                    // matches, and the symbol has weekday-specific tables.
                                    for (int index1 = 0; index1 < m_iOpenTimeSpeList[index].Count && index1 < m_iCloseTimeSpeList[index].Count; index1++)
                                    {
                                        iOpenTime = m_iOpenTimeSpeList[index][index1];
                                        iCloseTime = m_iCloseTimeSpeList[index][index1];
                                        if (iOpenTime == iCloseTime ||
                                            (iOpenTime < iCloseTime && data.utcTime >= iOpenTime && data.utcTime <= iCloseTime) ||
                                            (iOpenTime > iCloseTime && data.utcTime >= iOpenTime && data.utcTime < 240000) ||
                                            (iOpenTime > iCloseTime && data.utcTime >= 0 && data.utcTime <= iCloseTime))
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (m_iOpenTimeList.Count() > index && m_iCloseTimeList.Count() > index)
                                {
                                    // Regular per-symbol sessions, used when no date-specific or
                                    // weekday-specific table applies.
                                    for (int index1 = 0; index1 < m_iOpenTimeList[index].Count && index1 < m_iCloseTimeList[index].Count; index1++)
                                    {
                                        iOpenTime = m_iOpenTimeList[index][index1];
                                        iCloseTime = m_iCloseTimeList[index][index1];
                                        if (iOpenTime == iCloseTime ||
                                            (iOpenTime < iCloseTime && data.utcTime >= iOpenTime && data.utcTime <= iCloseTime) ||
                                            (iOpenTime > iCloseTime && data.utcTime >= iOpenTime && data.utcTime < 240000) ||
                                            (iOpenTime > iCloseTime && data.utcTime >= 0 && data.utcTime <= iCloseTime))
                                        {
                                            break;
                                        }
                                    }
                                }
                                // In minute mode the displayed time is the row's own time
                                // converted to local.
                                t = UtcToLocal(data.utcDate, data.utcTime);
                                // In TWF minute mode for a TWF symbol whose regular table lists
                                // more than one session, only rows inside the first session are
                                // kept.
                                if (m_iOpenTimeList.Count() > index && m_iCloseTimeList.Count() > index && isTWF_MinK_Mode && isTWFSymbol() &&
                                    m_iOpenTimeList[index].Count > 1 && m_iCloseTimeList[index].Count > 1)
                                {
                                    iOpenTime = m_iOpenTimeList[index].First();
                                    iCloseTime = m_iCloseTimeList[index].First();
                                    // On the special weekday the first weekday-specific session
                                    // replaces the first regular one.
                                    if (m_bNewFormatOCT && dow == m_iNewFormatOCT)
                                    {
                                        iOpenTime = m_iOpenTimeSpeList[index].First();
                                        iCloseTime = m_iCloseTimeSpeList[index].First();
                                    }
                                    // This is the negation of the match rule above. For example,
                                    // with a first session of 84500 to 134500, a row at 150000
                                    // fails every clause and is skipped.
                                    if (iOpenTime != iCloseTime &&
                                        !(iOpenTime < iCloseTime && data.utcTime >= iOpenTime && data.utcTime <= iCloseTime) &&
                                        !(iOpenTime > iCloseTime && data.utcTime >= iOpenTime && data.utcTime < 240000) &&
                                        !(iOpenTime > iCloseTime && data.utcTime >= 0 && data.utcTime <= iCloseTime))
                                    {
                                        continue;
                                    }
                                }
                                // Stores the session bounds on the bar. setNowDataToMK later reads
                                // them to clamp ticks and pad gaps.
                                data.iOpenTime = iOpenTime;
                                data.iCloseTime = iCloseTime;
                            }
                            data.Date = data.utcDate;
                            // Zero-padded local hour and minute, for example "09:05".
                            data.Time = String.Format("{0:00}:{1:00}", t.Hour, t.Minute);
                            data.Open = Int64.Parse(oneKTime_datas[3]);
                            data.High = Int64.Parse(oneKTime_datas[4]);
                            data.Low = Int64.Parse(oneKTime_datas[5]);
                            data.Close = Int64.Parse(oneKTime_datas[6]);
                            // dateTime is rebuilt from the formatted date plus the HH:mm text, so
                            // seconds are always zero.
                            data.dateTime = DateTime.Parse(TC_GetTimeFormat(data.Date.ToString(), 1) + " " + data.Time);
                            data.Volume = Int64.Parse(oneKTime_datas[2]);
                            // The running volume accumulates while this row's utcDate equals the
                            // last stored bar's utcDate, and restarts at this row's volume
                            // otherwise. For example, volumes 10 then 5 on one date give
                            // todayVolume 10 then 15.
                            TodayVolume = oriList.Count > 0 && data.utcDate == oriList.Last().utcDate ? TodayVolume + data.Volume : data.Volume;
                            data.todayVolume = TodayVolume;
                            // The field positions are fixed by the row format, and fields 16 and
                            // 22 to 26 are not read. Any non-numeric value throws out of the
                            // method's loop.
                            data.UnchVolume = int.Parse(oneKTime_datas[7]);
                            data.ImpVol = Int64.Parse(oneKTime_datas[8]);
                            data.VIX = Int64.Parse(oneKTime_datas[17]);
                            data.BIV = Int64.Parse(oneKTime_datas[9]);
                            data.SIV = Int64.Parse(oneKTime_datas[10]);
                            data.Delta = Int64.Parse(oneKTime_datas[11]);
                            data.Gamma = Int64.Parse(oneKTime_datas[12]);
                            data.Vega = Int64.Parse(oneKTime_datas[13]);
                            data.Theta = Int64.Parse(oneKTime_datas[14]);
                            data.Rho = Int64.Parse(oneKTime_datas[15]);
                            data.CallOI = Int64.Parse(oneKTime_datas[18]);
                            data.CallVol = Int64.Parse(oneKTime_datas[19]);
                            data.PutOI = Int64.Parse(oneKTime_datas[20]);
                            data.PutVol = Int64.Parse(oneKTime_datas[21]);
                            data.VIX1 = Int64.Parse(oneKTime_datas[27]);
                            data.VIX2 = Int64.Parse(oneKTime_datas[28]);
                            data.symbol = Techanical.Symbol;
                            // Stores a clone so later changes to data cannot alter the stored bar.
                            oriList.Add(data.Clone());
                        }
                    }
                }
                // Reports the list size after the TWF session filter, plus the final running
                // volume.
                SystemLogger(LogStatus.DEBUG, this, "getItemData after filter Count=" + oriList.Count + " , TodayVolume=" + TodayVolume);
            }
            catch (Exception ec)
            {
                // Exceptions are only logged, at debug level, so a partial load is returned
                // silently to the caller.
                SystemLogger(LogStatus.DEBUG, this, ec.StackTrace);
            }
        }


        /// <summary>
        /// Merges one live tick into the minute-bar list of its symbol and returns true when the
        /// caller should redraw. It does nothing and returns false outside minute mode (m_type 4),
        /// when the interval is not positive, or while IsAddSymbol is set. Bars are labelled by
        /// their end time. A tick whose bar already exists updates that bar; otherwise a new bar is
        /// appended, after the gap is padded with flat bars when the session changed.
        /// </summary>
        private bool setNowDataToMK(KData pData, List<List<KData>> allDataList, bool bUpdateMulti = false)
        {
            if (m_type != 4 || m_minute_interval <= 0 || IsAddSymbol)
                return false;
            bool bUpdate = false;

            // With no lists there is no target to update.
            if (allDataList.Count < 1)
                return bUpdate;
            int index = 0;
            // The target list is the first non-empty list whose first bar has the tick's symbol.
            // Empty lists are never chosen by this search.
            for (index = 0; index < allDataList.Count(); index++)
            {
                if (allDataList[index].Count > 0 && allDataList[index][0].symbol == pData.symbol)
                    break;
            }
            // All list and extreme updates happen under a lock on allDataList, so concurrent ticks
            // cannot interleave their edits.
            lock (allDataList)
            {
                // The all-data extremes only widen here.
                if (pData.Close > TC_PriceMax_All)
                    TC_PriceMax_All = pData.Close;

                if (pData.Close < TC_PriceMin_All)
                    TC_PriceMin_All = pData.Close;

                // The new bar starts flat at the tick's close. The tick's session bounds, volumes
                // and option fields come along through Clone.
                KData nowKData = pData.Clone();
                nowKData.Open = nowKData.Close;
                nowKData.High = nowKData.Close;
                nowKData.Low = nowKData.Close;

                DateTime tempTime = UtcToLocal(nowKData.utcDate, nowKData.utcTime);
                DateTime tempUtcTime = DateTime.UtcNow;
                // Drops the seconds. For example, 93127 becomes 93100.
                nowKData.utcTime = nowKData.utcTime - (nowKData.utcTime % 100);

                tempTime = UtcToLocal(nowKData.utcDate, nowKData.utcTime);
                // The bar is labelled by its end: minute plus interval in local time, converted
                // back to UTC fields. For example, 09:31:27 with a 5-minute interval becomes
                // 09:36.
                tempTime = tempTime.AddMinutes(m_minute_interval);
                tempUtcTime = tempTime.ToUniversalTime();
                nowKData.utcDate = tempUtcTime.Year * 10000 + tempUtcTime.Month * 100 + tempUtcTime.Day;
                nowKData.utcTime = tempUtcTime.Hour * 10000 + tempUtcTime.Minute * 100 + tempUtcTime.Second;


                // Builds the session window on the bar's UTC date. A close of 240000 or more is
                // folded back into the day, and a close at or before the open is moved to the next
                // day.
                DateTime tempOpenTime = UtcToLocal(nowKData.utcDate, nowKData.iOpenTime);
                int iCloseTime = nowKData.iCloseTime;
                if (iCloseTime >= 240000)
                    iCloseTime -= 240000;
                DateTime tempCloseTime = UtcToLocal(nowKData.utcDate, iCloseTime);
                if (tempOpenTime >= tempCloseTime)
                    tempCloseTime = tempCloseTime.AddDays(1);
                // A bar end past the session close is pinned to the close. For example, with close
                // 13:45 and interval 5, a tick at 13:43 is labelled 13:45 instead of 13:48.
                if (tempTime > tempCloseTime)
                {
                    tempTime = tempCloseTime;
                    tempUtcTime = tempTime.ToUniversalTime();
                    nowKData.utcDate = tempUtcTime.Year * 10000 + tempUtcTime.Month * 100 + tempUtcTime.Day;
                    nowKData.utcTime = tempUtcTime.Hour * 10000 + tempUtcTime.Minute * 100 + tempUtcTime.Second;
                }

                // Minutes since session open: HHMMSS becomes hours*60 + minutes, and a negative
                // result wraps by one day (1440). For example, open 84500 is 525 minutes and a bar
                // at 94500 is 585, which gives 60. The tick-mark blocks below use the same
                // formula.
                int utcOpenHM = nowKData.iOpenTime / 10000 * 60 + ((nowKData.iOpenTime / 100) % 100);
                int utcCloseHM = nowKData.utcTime / 10000 * 60 + ((nowKData.utcTime / 100) % 100) - utcOpenHM;
                if (utcCloseHM < 0)
                    utcCloseHM += 1440;

                // Date, Time and dateTime are the local forms used for display and for comparison
                // with stored bars.
                nowKData.Date = tempTime.Year * 10000 + tempTime.Month * 100 + tempTime.Day;
                nowKData.Time = String.Format("{0:00}:{1:00}", tempTime.Hour, tempTime.Minute);
                nowKData.dateTime = DateTime.Parse(TC_GetTimeFormat(nowKData.Date.ToString(), 1) + " " + nowKData.Time);

                // An empty target list goes to the final else, which appends the tick as the first
                // bar.
                if (allDataList[index].Count > 0)
                {
                    KData lastKData = allDataList[index].Last().Clone();
                    DateTime tempLastTime = UtcToLocal(lastKData.utcDate, lastKData.utcTime);

                    // The tick counts as the same session as the last bar if the session open
                    // matches and the local date is equal, or if the local date differs but the
                    // UTC date is equal (a session crossing local midnight).
                    if ((tempLastTime.Date == tempTime.Date && lastKData.iOpenTime == nowKData.iOpenTime) ||
                        (tempLastTime.Date != tempTime.Date && lastKData.utcDate == nowKData.utcDate && lastKData.iOpenTime == nowKData.iOpenTime))
                    {
                        // Same end label as the last bar: the tick is merged into that bar in
                        // place.
                        if (lastKData.Date == nowKData.Date && lastKData.Time == nowKData.Time)
                        {
                            // A last bar without a positive close is left untouched, and the
                            // method reports no update.
                            if (lastKData.Close <= 0)
                            {
                                return bUpdate;
                            }
                            lastKData.utcDate = nowKData.utcDate;
                            lastKData.utcTime = nowKData.utcTime;
                            lastKData.Date = nowKData.Date;
                            lastKData.Time = nowKData.Time;

                            if (nowKData.Close > lastKData.High)
                                lastKData.High = nowKData.Close;

                            if (nowKData.Close < lastKData.Low)
                                lastKData.Low = nowKData.Close;

                            lastKData.Close = nowKData.Close;

                            // Volume grows by the tick's volume only when the day volume advanced
                            // past what the bar already recorded. A repeated tick with the same
                            // todayVolume adds nothing.
                            lastKData.Volume = nowKData.todayVolume > lastKData.todayVolume ? lastKData.Volume + nowKData.Volume : lastKData.Volume;
                            if (nowKData.todayVolume > lastKData.todayVolume)
                                lastKData.todayVolume = nowKData.todayVolume;
                            if (lastKData.Volume > TC_VolumeMax_All)
                                TC_VolumeMax_All = lastKData.Volume;

                            lastKData.UnchVolume = nowKData.UnchVolume;
                            // The option and volatility fields are copied only when the tick
                            // carries a positive ImpVol. Otherwise the bar keeps its earlier
                            // values.
                            if (nowKData.ImpVol > 0)
                            {
                                lastKData.ImpVol = nowKData.ImpVol;
                                lastKData.VIX = nowKData.VIX;
                                lastKData.Delta = nowKData.Delta;
                                lastKData.Gamma = nowKData.Gamma;
                                lastKData.Vega = nowKData.Vega;
                                lastKData.Theta = nowKData.Theta;
                                lastKData.Rho = nowKData.Rho;
                                lastKData.CallOI = nowKData.CallOI;
                                lastKData.CallVol = nowKData.CallVol;
                                lastKData.PutOI = nowKData.PutOI;
                                lastKData.PutVol = nowKData.PutVol;
                                lastKData.VIX1 = nowKData.VIX1;
                                lastKData.VIX2 = nowKData.VIX2;
                            }

                            // Writes the merged clone back as the last element.
                            allDataList[index][allDataList[index].Count - 1] = lastKData;
                            // An in-place update reports true only when the close leaves the
                            // TC_PriceMin..TC_PriceMax range.
                            if (nowKData.Close > TC_PriceMax || nowKData.Close < TC_PriceMin)
                            {
                                bUpdate = true;
                            }
                            return bUpdate;
                        }
                        else if (nowKData.utcDate <= allDataList[index].Last().utcDate && (nowKData.utcDate != allDataList[index].Last().utcDate ||
                            nowKData.dateTime <= allDataList[index].Last().dateTime.AddMinutes(m_minute_interval - 1)))
                        {
                            // Ticks that belong to an earlier UTC date, or that end within
                            // interval minus one minutes of the last bar's dateTime on the same
                            // date, are dropped. For example, with a last bar at 09:35 and a
                            // 5-minute interval, a tick labelled 09:36 through 09:39 is ignored.
                            return bUpdate;
                        }
                        // timeScaleMonthList gets the position the new bar will occupy. A mark is
                        // added when the bar starts a new local date, or, for intervals of 10
                        // minutes or less, when the bar lies a whole number of hours after session
                        // open.
                        if (nowKData.Date != allDataList[index].Last().Date)
                        {
                            timeScaleMonthList.Add(allDataList[index].Count);
                        }
                        else if (m_minute_interval <= 10)
                        {
                            utcOpenHM = nowKData.iOpenTime / 10000 * 60 + ((nowKData.iOpenTime / 100) % 100);
                            utcCloseHM = (nowKData.utcTime / 10000 * 60 + ((nowKData.utcTime / 100) % 100)) - utcOpenHM;
                            if (utcCloseHM < 0)
                                utcCloseHM += 1440;

                            if (utcCloseHM % 60 == 0)
                            {
                                timeScaleMonthList.Add(allDataList[index].Count);
                            }
                        }

                        // A tick with no CallOI inherits the option fields of the previous bar, so
                        // the series is not broken by zeros.
                        if (allDataList[index].Count > 0 && nowKData.CallOI <= 0)
                        {
                            KData CopyKData = allDataList[index].Last().Clone();
                            nowKData.VIX = CopyKData.VIX;
                            nowKData.ImpVol = CopyKData.ImpVol;
                            nowKData.Delta = CopyKData.Delta;
                            nowKData.Gamma = CopyKData.Gamma;
                            nowKData.Vega = CopyKData.Vega;
                            nowKData.Theta = CopyKData.Theta;
                            nowKData.Rho = CopyKData.Rho;
                            nowKData.CallOI = CopyKData.CallOI;
                            nowKData.CallVol = CopyKData.CallVol;
                            nowKData.PutOI = CopyKData.PutOI;
                            nowKData.PutVol = CopyKData.PutVol;
                        }

                        String strMsg = String.Format("Continue {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", m_symbol, m_minute_interval,
                            pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
                        SystemLogger(LogStatus.DEBUG, this, strMsg);

                        // Appends the new bar and raises addSnyData.
                        allDataList[index].Add(nowKData);
                        addSnyData = true;
                        bUpdate = true;
                    }
                    else
                    {
                        // The session changed. Flat bars at the last close first finish the old
                        // session, then fill the new one up to the tick's bar.
                        SystemLogger(LogStatus.DEBUG, this, "Change Time Period ---> Last Date:" + allDataList[index].Last().Date + ", Now Date : " + nowKData.Date);
                        String strMsg = String.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7}", m_symbol,
                            nowKData.utcDate, nowKData.utcTime, nowKData.Open, nowKData.High, nowKData.Low, nowKData.Close, nowKData.Volume,
                            allDataList[index].Last().todayVolume);
                        SystemLogger(LogStatus.DEBUG, this, strMsg);

                        // Padding bars repeat the last close with zero volume.
                        lastKData.Open = lastKData.Close;
                        lastKData.High = lastKData.Close;
                        lastKData.Low = lastKData.Close;
                        lastKData.Volume = 0;
                        // Padding happens only when the last bar ended before the old session's
                        // close.
                        if (lastKData.utcTime < lastKData.iCloseTime)
                        {
                            tempLastTime = UtcToLocal(lastKData.utcDate, lastKData.utcTime);
                            tempLastTime = tempLastTime.AddMinutes(m_minute_interval);
                            tempUtcTime = tempLastTime.ToUniversalTime();
                            lastKData.utcDate = tempUtcTime.Year * 10000 + tempUtcTime.Month * 100 + tempUtcTime.Day;
                            lastKData.utcTime = tempUtcTime.Hour * 10000 + tempUtcTime.Minute * 100 + tempUtcTime.Second;
                            lastKData.Date = tempLastTime.Year * 10000 + tempLastTime.Month * 100 + tempLastTime.Day;
                            lastKData.Time = String.Format("{0:00}:{1:00}", tempLastTime.Hour, tempLastTime.Minute); ;

                            tempOpenTime = UtcToLocal(lastKData.utcDate, lastKData.iOpenTime);
                            tempCloseTime = UtcToLocal(lastKData.utcDate, lastKData.iCloseTime);
                            if (tempOpenTime >= tempCloseTime)
                                tempCloseTime = tempCloseTime.AddDays(1);

                            // Appends flat bars from the last bar's time plus the interval up to
                            // and including the old close. For example, with a last bar at 13:40,
                            // interval 5 and close 13:45, one bar labelled 13:45 is added. Each
                            // bar is a clone, so the list never shares instances.
                            while (tempLastTime <= tempCloseTime)
                            {
                                if (lastKData.Date != allDataList[index].Last().Date)
                                {
                                    timeScaleMonthList.Add(allDataList[index].Count);
                                }
                                else if (m_minute_interval <= 10)
                                {
                                    utcOpenHM = lastKData.iOpenTime / 10000 * 60 + ((lastKData.iOpenTime / 100) % 100);
                                    utcCloseHM = (lastKData.utcTime / 10000 * 60 + ((lastKData.utcTime / 100) % 100)) - utcOpenHM;
                                    if (utcCloseHM < 0)
                                        utcCloseHM += 1440;

                                    if (utcCloseHM % 60 == 0)
                                    {
                                        timeScaleMonthList.Add(allDataList[index].Count);
                                    }
                                }
                                allDataList[index].Add(lastKData.Clone());

                                tempLastTime = tempLastTime.AddMinutes(m_minute_interval);
                                tempUtcTime = tempLastTime.ToUniversalTime();
                                lastKData.utcDate = tempUtcTime.Year * 10000 + tempUtcTime.Month * 100 + tempUtcTime.Day;
                                lastKData.utcTime = tempUtcTime.Hour * 10000 + tempUtcTime.Minute * 100 + tempUtcTime.Second;
                                lastKData.Date = tempLastTime.Year * 10000 + tempLastTime.Month * 100 + tempLastTime.Day;
                                lastKData.Time = String.Format("{0:00}:{1:00}", tempLastTime.Hour, tempLastTime.Minute); ;
                            }
                        }

                        // If the tick's bar is not at the session open, the new session is padded
                        // from its open.
                        if (nowKData.utcTime != nowKData.iOpenTime)
                        {
                            lastKData.iOpenTime = nowKData.iOpenTime;
                            lastKData.iCloseTime = nowKData.iCloseTime;
                            tempOpenTime = UtcToLocal(nowKData.utcDate, nowKData.iOpenTime);
                            // For a session that wraps past midnight, a tick earlier in the day
                            // than the open belongs to the session that opened the previous day.
                            if (lastKData.iOpenTime >= lastKData.iCloseTime && tempTime < tempOpenTime)
                                tempOpenTime = tempOpenTime.AddDays(-1);
                            tempLastTime = tempOpenTime.AddMinutes(m_minute_interval);
                            tempUtcTime = tempLastTime.ToUniversalTime();
                            lastKData.utcDate = tempUtcTime.Year * 10000 + tempUtcTime.Month * 100 + tempUtcTime.Day;
                            lastKData.utcTime = tempUtcTime.Hour * 10000 + tempUtcTime.Minute * 100 + tempUtcTime.Second;
                            lastKData.Date = tempLastTime.Year * 10000 + tempLastTime.Month * 100 + tempLastTime.Day;
                            lastKData.Time = String.Format("{0:00}:{1:00}", tempLastTime.Hour, tempLastTime.Minute);
                            // Appends flat bars from the open plus the interval up to, but not
                            // including, the tick's bar. For example, with open 08:45, interval 5
                            // and a tick bar at 09:00, bars 08:50 and 08:55 are added.
                            while (tempLastTime < tempTime)
                            {
                                if (lastKData.Date != allDataList[index].Last().Date)
                                {
                                    timeScaleMonthList.Add(allDataList[index].Count);
                                }
                                else if (m_minute_interval <= 10)
                                {
                                    utcOpenHM = lastKData.iOpenTime / 10000 * 60 + ((lastKData.iOpenTime / 100) % 100);
                                    utcCloseHM = (lastKData.utcTime / 10000 * 60 + ((lastKData.utcTime / 100) % 100)) - utcOpenHM;
                                    if (utcCloseHM < 0)
                                        utcCloseHM += 1440;

                                    if (utcCloseHM % 60 == 0)
                                    {
                                        timeScaleMonthList.Add(allDataList[index].Count);
                                    }
                                }
                                allDataList[index].Add(lastKData.Clone());

                                tempLastTime = tempLastTime.AddMinutes(m_minute_interval);
                                tempUtcTime = tempLastTime.ToUniversalTime();
                                lastKData.utcDate = tempUtcTime.Year * 10000 + tempUtcTime.Month * 100 + tempUtcTime.Day;
                                lastKData.utcTime = tempUtcTime.Hour * 10000 + tempUtcTime.Minute * 100 + tempUtcTime.Second;
                                lastKData.Date = tempLastTime.Year * 10000 + tempLastTime.Month * 100 + tempLastTime.Day;
                                lastKData.Time = String.Format("{0:00}:{1:00}", tempLastTime.Hour, tempLastTime.Minute); ;
                            }
                        }

                        // A tick mark for the tick's own bar, by the same rule as in the
                        // same-session branch.
                        if (nowKData.Date != allDataList[index].Last().Date)
                        {
                            timeScaleMonthList.Add(allDataList[index].Count);
                        }
                        else if (m_minute_interval <= 10)
                        {
                            utcOpenHM = nowKData.iOpenTime / 10000 * 60 + ((nowKData.iOpenTime / 100) % 100);
                            utcCloseHM = (nowKData.utcTime / 10000 * 60 + ((nowKData.utcTime / 100) % 100)) - utcOpenHM;
                            if (utcCloseHM < 0)
                                utcCloseHM += 1440;

                            if (utcCloseHM % 60 == 0)
                            {
                                timeScaleMonthList.Add(allDataList[index].Count);
                            }
                        }

                        // The same option-field carry-forward, taken from the last bar, which may
                        // now be a padding bar.
                        if (allDataList[index].Count > 0 && nowKData.CallOI <= 0)
                        {
                            KData CopyKData = allDataList[index].Last().Clone();
                            nowKData.VIX = CopyKData.VIX;
                            nowKData.ImpVol = CopyKData.ImpVol;
                            nowKData.Delta = CopyKData.Delta;
                            nowKData.Gamma = CopyKData.Gamma;
                            nowKData.Vega = CopyKData.Vega;
                            nowKData.Theta = CopyKData.Theta;
                            nowKData.Rho = CopyKData.Rho;
                            nowKData.CallOI = CopyKData.CallOI;
                            nowKData.CallVol = CopyKData.CallVol;
                            nowKData.PutOI = CopyKData.PutOI;
                            nowKData.PutVol = CopyKData.PutVol;
                        }

                        strMsg = String.Format("Diff Time Period {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", m_symbol, m_minute_interval,
                           pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
                        SystemLogger(LogStatus.DEBUG, this, strMsg);

                        // Appends the tick's bar after any padding. The method reports an update.
                        allDataList[index].Add(nowKData);
                        bUpdate = true;
                    }
                }
                else
                {
                    // A list with no bars can only get an hourly mark here, since there is no
                    // previous date to compare against.
                    if (m_minute_interval <= 10)
                    {
                        utcOpenHM = nowKData.iOpenTime / 10000 * 60 + ((nowKData.iOpenTime / 100) % 100);
                        utcCloseHM = (nowKData.utcTime / 10000 * 60 + ((nowKData.utcTime / 100) % 100)) - utcOpenHM;
                        if (utcCloseHM < 0)
                            utcCloseHM += 1440;

                        if (utcCloseHM % 60 == 0)
                        {
                            timeScaleMonthList.Add(allDataList[index].Count);
                        }
                    }

                    String strMsg = String.Format("No History {0} RealTime-Tick {1}K NewBar:{2},{3},{4},{5}", m_symbol, m_minute_interval,
                        pData.utcDate, pData.utcTime, pData.Close, pData.todayVolume);
                    SystemLogger(LogStatus.DEBUG, this, strMsg);

                    // The tick becomes the list's first bar.
                    allDataList[index].Add(nowKData);
                    bUpdate = true;
                }
            }
            // Reached after a new bar is appended in any branch, and reports true.
            return bUpdate;
        }
    }
}
