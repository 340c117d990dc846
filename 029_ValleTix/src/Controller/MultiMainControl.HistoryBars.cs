/*
 * Turns bar records from a GarviRex.TechanicalAnalysis source into KData bars for minute and daily
 * charts. setMKData parses the source's delimited text in chunks and keeps only bars that fall
 * inside a trading session. setMKDataExtend and setDKDataExtend read extra history through
 * getItemData and put it before or after the bars already loaded. After loading, the raw list
 * (oriList) is rebuilt into the display list (xList) by setMinsData or setDaysData, and the
 * all-data price and volume extremes are recomputed. In multi-symbol mode, the extend methods also
 * register the symbol, add its info panel on the UI thread and request the next queued symbol.
 */
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Windows.Threading;
using ValleTix.Controller;
using ValleTix.Components.Base;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Loads minute bars by reading Techanical text in chunks, appending session-filtered bars
        /// to oriList, optionally trimming to the last two trading days, then rebuilding xList via
        /// setMinsData and recomputing the TC_ price and volume extremes from xList; item and
        /// nowList are not read here.
        /// </summary>
        private void setMKData(GarviRex.TechanicalAnalysis Techanical, GarviRex.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList, int nTodayType)
        {
            SystemLogger(LogStatus.Log_INFO, this, "setMKData DATA_TYPE_1MK-count:" + Techanical.ItemCount.ToString());
            m_stopQuoteData.Stop();
            int lastDataCount = oriList.Count;
            // With no new items and no previous bars there is nothing to rebuild, so the display
            // list and extremes are left untouched.
            if (Techanical.ItemCount == 0 && lastDataCount == 0)
            {
                return;
            }
            // When there are no new items but oriList already has bars, parsing is skipped and
            // only the rebuild from setMinsData onward runs.
            if (Techanical.ItemCount > 0)
            {
                var lastDate = 0;

                DateTime Ctime = DateTime.UtcNow;
                // Today's UTC date packed as yyyymmdd, used by the two-day trim below.
                int TDateI = Ctime.Year * 10000 + Ctime.Month * 100 + Ctime.Day;

                m_minute = 0;
                if (lastDataCount > 0)
                {
                    // Converts the last bar's "HH:MM" into minutes since midnight, e.g. "13:45"
                    // gives 13*60+45 = 825.
                    m_minute = Int32.Parse(oriList.Last().Time.Substring(0, 2)) * 60 + Int32.Parse(oriList.Last().Time.Substring(3));//last minute of previous data
                }

                int tti = 0;
                int tts = 0;
                // Items are requested at most 1000 at a time; with 2500 items the ranges are
                // 0-999, 1000-1999 and 2000-2499.
                int limit = 1000;
                string[] DelimiterChars = { "\r\n" };
                try
                {
                    string sRecoverDate = "";
                    List<int> oconsTimes = new List<int>();
                    List<int> oclosTimes = new List<int>();
                    // Hard cap of 86400 bars in oriList, checked before each chunk and before each
                    // line, so parsing stops once the list grows past it.
                    long totalSymbolData = 3600 * 24;
                    while (tti < Techanical.ItemCount)
                    {
                        if (oriList.Count > totalSymbolData)
                            break;

                        tts = tti + limit - 1;
                        if (tts >= Techanical.ItemCount)
                        {
                            tts = Techanical.ItemCount - 1;
                        }

                        // GetItemData takes an inclusive start and end index and returns one
                        // record per "\r\n"-separated line.
                        string srcStr = Techanical.GetItemData(tti, tts);
                        if (!String.IsNullOrEmpty(srcStr))
                        {
                            long total_un_chg_vol = 0;
                            string[] outputs = srcStr.Split(DelimiterChars, StringSplitOptions.None);
                            DateTime dtLocalTime = DateTime.UtcNow;
                            for (int i = 0; i < outputs.Length; i++)
                            {
                                if (oriList.Count > totalSymbolData)
                                    break;
                                // Only lines with a '|' after the first character are parsed;
                                // blank lines and trailing empty fragments from the split are
                                // skipped.
                                if (outputs[i].IndexOf("|") > 0)
                                {
                                    string[] items = outputs[i].Split('|');
                                    KData aKData;

                                    aKData = new KData();
                                    string seqValue = items[0];
                                    // A non-numeric date field leaves utcDate at 0, but the time
                                    // field and the later numeric fields use Parse and throw,
                                    // which ends the whole load in the catch below.
                                    int.TryParse(seqValue, out aKData.utcDate);
                                    aKData.utcTime = Int32.Parse(items[1]);

                                    int iOpenTime = 0;
                                    int iCloseTime = 240000;
                                    bool foundDate = false;
                                    // The dated session table is looked up only when the date
                                    // string changes, and the cached lists are kept for every
                                    // following line with the same date.
                                    if (seqValue != sRecoverDate)
                                    {
                                        // Clear the lists when seqValue on recover us not equal to last Sequence Date
                                        oconsTimes.Clear();
                                        oclosTimes.Clear();
                                        sRecoverDate = seqValue;

                                        // Look up the dated open/close times
                                        if (mapSpecificOCT.ContainsKey(seqValue))
                                        {
                                            string[] retOTime = mapSpecificOCT[seqValue];
                                            if (retOTime != null && retOTime.Length > 1)
                                            {
                                                for (int n = 0; n < retOTime.Length; n += 2)
                                                {
                                                    // Each entry is "HHMM" and is packed as HHMMSS, e.g.
                                                    // "0845" gives 8*10000 + 45*100 = 84500; entries are
                                                    // read as open/close pairs.
                                                    iOpenTime = ((int.Parse(retOTime[n].Substring(0, 2)) * 10000) + (int.Parse(retOTime[n].Substring(2)) * 100));
                                                    oconsTimes.Add(iOpenTime);
                                                    iCloseTime = ((int.Parse(retOTime[n + 1].Substring(0, 2)) * 10000) + (int.Parse(retOTime[n + 1].Substring(2)) * 100));
                                                    oclosTimes.Add(iCloseTime);
                                                }
                                            }
                                        }
                                    }

                                    // Session lists are chosen in this order: dated entries for
                                    // this date first, then the special weekday list, then the
                                    // regular list.
                                    if (oconsTimes.Count > 0 && oclosTimes.Count > 0)
                                    {
                                        // Use dated-O/C Time
                                        for (int n = 0; n < oconsTimes.Count && n < oclosTimes.Count; n++)
                                        {
                                            iOpenTime = oconsTimes[n];
                                            iCloseTime = oclosTimes[n];
                                            // A pair with open equal to close accepts any time;
                                            // open below close accepts an inclusive range; open
                                            // above close wraps midnight, e.g. 210000/050000
                                            // accepts 223000 and 013000 but rejects 120000.
                                            if ((iOpenTime == iCloseTime) || (iOpenTime < iCloseTime && aKData.utcTime >= iOpenTime && aKData.utcTime <= iCloseTime)
                                                || ((iOpenTime > iCloseTime && aKData.utcTime >= iOpenTime && aKData.utcTime < 240000)
                                                || (iOpenTime > iCloseTime && aKData.utcTime >= 0 && aKData.utcTime <= iCloseTime)))
                                            {
                                                foundDate = true;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The weekday is taken from the bar's local time, not its
                                        // UTC date.
                                        DateTime cvtTime = UtcToLocal(aKData.utcDate, aKData.utcTime);
                                        int weekDay = (int)cvtTime.DayOfWeek;
                                        if (m_bNewFormatOCT && weekDay == m_iNewFormatOCT)
                                        {
                                            // Use the special O/C Time list for that weekday
                                            for (int n = 0; n < m_iOpenTimeSpe.Count && n < m_iCloseTimeSpe.Count; n++)
                                            {
                                                iOpenTime = m_iOpenTimeSpe[n];
                                                iCloseTime = m_iCloseTimeSpe[n];
                                                if ((iOpenTime == iCloseTime) || (iOpenTime < iCloseTime && aKData.utcTime >= iOpenTime && aKData.utcTime <= iCloseTime)
                                                    || ((iOpenTime > iCloseTime && aKData.utcTime >= iOpenTime && aKData.utcTime < 240000)
                                                    || (iOpenTime > iCloseTime && aKData.utcTime >= 0 && aKData.utcTime <= iCloseTime)))
                                                {
                                                    foundDate = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Use the open/close time list
                                            for (int n = 0; n < m_iOpenTime.Count && n < m_iCloseTime.Count; n++)
                                            {
                                                iOpenTime = m_iOpenTime[n];
                                                iCloseTime = m_iCloseTime[n];
                                                if ((iOpenTime == iCloseTime) || (iOpenTime < iCloseTime && aKData.utcTime >= iOpenTime && aKData.utcTime <= iCloseTime)
                                                    || ((iOpenTime > iCloseTime && aKData.utcTime >= iOpenTime && aKData.utcTime < 240000)
                                                    || (iOpenTime > iCloseTime && aKData.utcTime >= 0 && aKData.utcTime <= iCloseTime)))
                                                {
                                                    foundDate = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Bars outside every session are dropped; a kept bar stores
                                    // the matching open/close pair, and later code uses it for
                                    // interval alignment.
                                    if (foundDate)
                                    {
                                        aKData.iOpenTime = iOpenTime;
                                        aKData.iCloseTime = iCloseTime;

                                        dtLocalTime = UtcToLocal(aKData.utcDate, aKData.utcTime);

                                        // Date and Time are local-clock values derived from the
                                        // UTC stamp, while utcDate and utcTime keep the source's
                                        // UTC values.
                                        aKData.Date = (dtLocalTime.Year * 10000) + (dtLocalTime.Month * 100) + (dtLocalTime.Day);
                                        aKData.Time = String.Format("{0:00}:{1:00}", dtLocalTime.Hour, dtLocalTime.Minute);
                                        // Field order in a record: 2 volume, 3-6 OHLC, 7 unchanged
                                        // volume, 8 ImpVol, 9-15 BIV/SIV/greeks, 17 VIX, 18-21
                                        // call/put OI and volume, 27-28 VIX1/VIX2; a record needs
                                        // at least 29 fields.
                                        aKData.Open = Int64.Parse(items[3]);
                                        aKData.High = Int64.Parse(items[4]);
                                        aKData.Low = Int64.Parse(items[5]);
                                        aKData.Close = Int64.Parse(items[6]);
                                        aKData.Volume = Int64.Parse(items[2]);
                                        // todayVolume is a running sum across bars with the same
                                        // UTC date, continuing from the last bar already in
                                        // oriList, e.g. volumes 5, 3, 2 on one date give 5, 8, 10.
                                        if (oriList.Count > 0 && aKData.utcDate == oriList.Last().utcDate)
                                        {
                                            total_un_chg_vol = oriList.Last().todayVolume + aKData.Volume;
                                        }
                                        else
                                        {
                                            total_un_chg_vol = aKData.Volume;
                                        }

                                        aKData.todayVolume = total_un_chg_vol;

                                        aKData.UnchVolume = int.Parse(items[7]);
                                        aKData.ImpVol = Int64.Parse(items[8]);
                                        aKData.VIX = Int64.Parse(items[17]);
                                        aKData.BIV = Int64.Parse(items[9]);
                                        aKData.SIV = Int64.Parse(items[10]);
                                        aKData.Delta = Int64.Parse(items[11]);
                                        aKData.Gamma = Int64.Parse(items[12]);
                                        aKData.Vega = Int64.Parse(items[13]);
                                        aKData.Theta = Int64.Parse(items[14]);
                                        aKData.Rho = Int64.Parse(items[15]);
                                        aKData.CallOI = Int64.Parse(items[18]);
                                        aKData.CallVol = Int64.Parse(items[19]);
                                        aKData.PutOI = Int64.Parse(items[20]);
                                        aKData.PutVol = Int64.Parse(items[21]);
                                        aKData.VIX1 = Int64.Parse(items[27]);
                                        aKData.VIX2 = Int64.Parse(items[28]);
                                        oriList.Add(aKData);
                                    }

                                }


                            }

                            // After a chunk that kept a bar with positive running volume, a last
                            // bar with zero volume is removed from oriList.
                            if (total_un_chg_vol > 0)
                            {
                                if (oriList.Count > 0 && oriList.Last().Volume < 1)
                                {
                                    oriList.RemoveAt(oriList.Count - 1);
                                }
                            }
                        }


                        // Advances to the first index after the chunk just read.
                        tti = tts + 1;
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception stops parsing of all remaining chunks; bars added before it
                    // stay in oriList.
                    SystemLogger(LogStatus.Log_INFO, this, ex.StackTrace);
                }
                SystemLogger(LogStatus.Log_INFO, this, "setMKdata: GetData Finish");

                // For this container mode only the most recent day before today and any bars from
                // today or later are kept.
                if (TC_ContainerType == 2 && !TC_isNormalType)
                {

                    int position = 0;
                    for (int i = oriList.Count - 1; i >= 0; i--)
                    {

                        // Scanning backwards, the first bar older than today fixes lastDate; the
                        // first bar older than lastDate marks where older days end. With days D-2,
                        // D-1, D, the last D-2 bar is found and it and everything before it are
                        // removed.
                        if (oriList[i].utcDate < TDateI && lastDate == 0)
                        {
                            lastDate = oriList[i].utcDate;
                        }
                        else if (lastDate > 0 && oriList[i].utcDate < lastDate)
                        {
                            position = i;
                            break;
                        }
                    }
                    if (position > 0)
                    {
                        oriList.RemoveRange(0, position + 1);
                    }
                }

            }


            // Rebuilds xList from oriList; this also runs when there were no new items and only
            // old bars exist.
            setMinsData(oriList, xList, nTodayType);
            // Extremes are seeded from the first display bar; if xList is empty, the previous TC_
            // values are left unchanged.
            if (xList.Count > 0)
            {
                TC_PriceMax_All = xList.First().High;
                TC_PriceMin_All = xList.First().Low;
                TC_VolumeMax_All = xList.First().Volume;
                TC_VolumeMin_All = xList.First().Volume;
            }

            for (int i = 1; i < xList.Count; i++)
            {
                if (xList[i].High > TC_PriceMax_All)
                {
                    TC_PriceMax_All = xList[i].High;
                }
                if (xList[i].Low < TC_PriceMin_All)
                {
                    TC_PriceMin_All = xList[i].Low;
                }

                if (xList[i].Volume > TC_VolumeMax_All)
                {
                    TC_VolumeMax_All = xList[i].Volume;
                }
                if (xList[i].Volume < TC_VolumeMin_All)
                {
                    TC_VolumeMin_All = xList[i].Volume;
                }

            }


            SystemLogger(LogStatus.Log_INFO, this, "setMKdata " + Techanical.Symbol + " DATA_TYPE_1MK-End");
        }

        /// <summary>
        /// Adds a further block of minute history: raw bars go into oriList, and bars aligned to
        /// the chart's minute interval go into xList. In multi-symbol mode it then registers the
        /// symbol and moves on to the next queued one.
        /// </summary>
        private void setMKDataExtend(GarviRex.TechanicalAnalysis Techanical, GarviRex.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {

            // Both exits below set IsRecoverNoData, so callers see that nothing was added.
            IsExtendDataRecovering = false;
            SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend DATA_TYPE_1MK-count:" + Techanical.ItemCount.ToString());
            if (m_minute_interval < 1)
            {
                IsRecoverNoData = true;
                SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend Error minute_interval:"+ m_minute_interval.ToString() + " " + Techanical.Symbol);
                return;
            }
            if (Techanical.ItemCount == 0)
            {

                SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend RecoverNoData " + Techanical.Symbol);
                IsRecoverNoData = true;
                return;
            }

            List<KData> tmpList = new List<KData>();
            // getItemData fills tmpList while Techanical is locked.
            lock (Techanical)
            {
                getItemData(Techanical, tmpList);
            }

            List<KData> interpolationList_1m = new List<KData>();

            // Aligned bars are built only when the regular session lists are non-empty; otherwise
            // oriList still receives tmpList but xList gets nothing.
            if (tmpList.Count > 0 && m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0)
            {
                int minInterval = m_minute_interval;
                if (minInterval < 1)
                {
                    return;
                }
            
                KData orgkdata = tmpList.First();

                // Works on a clone, so the raw bar kept in tmpList for oriList is not changed.
                KData tmpkdata = orgkdata.Clone();
                DateTime localtime = UtcToLocal(tmpkdata.utcDate, tmpkdata.utcTime);
                DateTime utcTime = DateTime.UtcNow;


                // Session open in minutes since midnight, e.g. iOpenTime 84500 gives 8*60+45 =
                // 525.
                int iopen = tmpkdata.iOpenTime / 10000 * 60 + tmpkdata.iOpenTime / 100 % 100;
                int icurr = tmpkdata.utcTime / 10000 * 60 + tmpkdata.utcTime / 100 % 100 - iopen;

                // A negative offset means the bar is after midnight in a session that started the
                // previous day, so a full day (1440 minutes) is added.
                if (icurr < 0) icurr += 1440;

                // Moves the bar forward to the next interval boundary counted from session open:
                // utcTime 90200 gives 542-525 = 17; with a 5-minute interval 17%5 = 2, so 3
                // minutes are added and the bar lands at 09:05 in the session's clock.
                int ineed = icurr % minInterval;

                if (ineed != 0)
                {
                    localtime = localtime.AddMinutes(minInterval - ineed);
                }
                utcTime = localtime.ToUniversalTime();
                tmpkdata.utcDate = utcTime.Year * 10000 + utcTime.Month * 100 + utcTime.Day;
                tmpkdata.utcTime = utcTime.Hour * 10000 + utcTime.Minute * 100 + utcTime.Second;
                tmpkdata.Date = localtime.Year * 10000 + localtime.Month * 100 + localtime.Day;
                tmpkdata.Time = String.Format("{0:00}:{1:00}", localtime.Hour, localtime.Minute);
                interpolationList_1m.Add(tmpkdata);

                SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend FirstDate:" + tmpkdata.Date.ToString());

                lock (interpolationList_1m)
                {
                    // The first bar is only aligned; each later bar is also limited to the session
                    // close and may be merged into the previous aligned bar.
                    for (int i = 1; i < tmpList.Count; i++)
                    {
                        orgkdata = tmpList[i];

                        tmpkdata = orgkdata.Clone();
                        localtime = UtcToLocal(tmpkdata.utcDate, tmpkdata.utcTime);
                        utcTime = DateTime.UtcNow;


                        iopen = tmpkdata.iOpenTime / 10000 * 60 + tmpkdata.iOpenTime / 100 % 100;
                        icurr = tmpkdata.utcTime / 10000 * 60 + tmpkdata.utcTime / 100 % 100 - iopen;

                        if (icurr < 0)
                            icurr += 1440;

                        ineed = icurr % minInterval;

                        if (ineed != 0)
                        {
                            localtime = localtime.AddMinutes(minInterval - ineed);
                        }
                        utcTime = localtime.ToUniversalTime();
                        tmpkdata.utcDate = utcTime.Year * 10000 + utcTime.Month * 100 + utcTime.Day;
                        tmpkdata.utcTime = utcTime.Hour * 10000 + utcTime.Minute * 100 + utcTime.Second;

                        // Session start and end are taken on the aligned bar's UTC date. A close
                        // of 240000 or more is reduced by one day, and an end not after the start
                        // is moved to the next day.
                        DateTime starttime = UtcToLocal(tmpkdata.utcDate, tmpkdata.iOpenTime);
                        int etime = tmpkdata.iCloseTime;
                        if (etime >= 240000) etime -= 240000;
                        DateTime endtime = UtcToLocal(tmpkdata.utcDate, etime);
                        if (starttime >= endtime) endtime = endtime.AddDays(1);
                        //check Date
                        if (tmpkdata.iOpenTime < tmpkdata.iCloseTime && localtime > endtime)
                        {
                            localtime = endtime;
                            utcTime = localtime.ToUniversalTime();
                            tmpkdata.utcDate = utcTime.Year * 10000 + utcTime.Month * 100 + utcTime.Day;
                            tmpkdata.utcTime = utcTime.Hour * 10000 + utcTime.Minute * 100 + utcTime.Second;
                        }

                        tmpkdata.Date = localtime.Year * 10000 + localtime.Month * 100 + localtime.Day;
                        tmpkdata.Time = String.Format("{0:00}:{1:00}", localtime.Hour, localtime.Minute);


                        // Bars that align to the same local date and minute form one interval bar.
                        if (tmpkdata.Date == interpolationList_1m.Last().Date
                            && tmpkdata.Time == interpolationList_1m.Last().Time)
                        {

                            // The merged bar keeps the earlier Open, takes the higher High and
                            // lower Low, sums Volume, and takes Close and all indicator fields
                            // from the newer bar.
                            orgkdata = interpolationList_1m.Last();
                            KData newkdata = orgkdata.Clone();
                            newkdata.utcDate = tmpkdata.utcDate;
                            newkdata.utcTime = tmpkdata.utcTime;

                            if (tmpkdata.High > newkdata.High) newkdata.High = tmpkdata.High;
                            if (tmpkdata.Low < newkdata.Low) newkdata.Low = tmpkdata.Low;
                            newkdata.Close = tmpkdata.Close;
                            newkdata.Volume += tmpkdata.Volume;
                            newkdata.UnchVolume = tmpkdata.UnchVolume;
                            newkdata.ImpVol = tmpkdata.ImpVol;
                            newkdata.VIX = tmpkdata.VIX;
                            newkdata.Delta = tmpkdata.Delta;
                            newkdata.Gamma = tmpkdata.Gamma;
                            newkdata.Vega = tmpkdata.Vega;
                            newkdata.Theta = tmpkdata.Theta;
                            newkdata.Rho = tmpkdata.Rho;
                            newkdata.CallOI = tmpkdata.CallOI;
                            newkdata.CallVol = tmpkdata.CallVol;
                            newkdata.PutOI = tmpkdata.PutOI;
                            newkdata.PutVol = tmpkdata.PutVol;
                            newkdata.VIX1 = tmpkdata.VIX1;
                            newkdata.VIX2 = tmpkdata.VIX2;

                            // The last entry is replaced with a merged clone, not changed in
                            // place.
                            interpolationList_1m[interpolationList_1m.Count - 1] = newkdata;
                        }
                        else
                        {
                            interpolationList_1m.Add(tmpkdata);
                        }
                    }
                    SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend DATA_TYPE_1MK last new " + Techanical.Symbol + ": utcDate=" + tmpkdata.utcDate + ", utcTime=" + tmpkdata.utcTime + ", iOpenTime=" + tmpkdata.iOpenTime + ", iCloseTime=" + tmpkdata.iCloseTime + ", Close=" + tmpkdata.Close + ", Volume=" + tmpkdata.Volume + ", ImpVol=" + tmpkdata.ImpVol + ", mins=" + minInterval);

                    // Logs the last raw bar next to the last aligned bar logged above.
                    orgkdata = tmpList.Last();
                    tmpkdata = orgkdata.Clone();

                    SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend DATA_TYPE_1MK last org " + Techanical.Symbol + ": utcDate=" + tmpkdata.utcDate + ", utcTime=" + tmpkdata.utcTime + ", iOpenTime=" + tmpkdata.iOpenTime + ", iCloseTime=" + tmpkdata.iCloseTime + ", Close=" + tmpkdata.Close + ", Volume=" + tmpkdata.Volume + ", ImpVol=" + tmpkdata.ImpVol + ", mins=" + minInterval);

                }


            }

            // xList is locked before oriList, and both lists change together so their order stays
            // matched.
            lock (xList)
            {
                lock (oriList)
                {
                    // History that starts after the first loaded bar is appended; otherwise it is
                    // put in front. An empty tmpList takes the insert path and adds nothing.
                    if (tmpList.Count > 0 && oriList.Count > 0 && tmpList.First().Date > oriList.First().Date)
                    {
                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count.ToString());
                        oriList.AddRange(tmpList);
                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count.ToString());

                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count.ToString());
                        xList.AddRange(interpolationList_1m);
                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count.ToString());
                    }
                    else
                    {
                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count.ToString());
                        oriList.InsertRange(0, tmpList);
                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count.ToString());

                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count.ToString());
                        xList.InsertRange(0, interpolationList_1m);
                        SystemLogger(LogStatus.Log_INFO, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count.ToString());
                    }

                }

            }

                // A symbol not yet in symbolList is added once: its aligned bars are stored,
                // CombineData runs, and it is removed from the pending queue.
                if (m_bMultiSymbol && !symbolList.Contains(Techanical.Symbol) && techList != null)
                {
                    IsAddSymbol = true;
                    // ToList puts a separate list into each collection, so later changes to one
                    // list do not change the other.
                    allDataList.Add(interpolationList_1m.ToList());
                    oriAllDataList.Add(interpolationList_1m.ToList());
                    symbolList.Add(Techanical.Symbol);
                    CombineData("");
                    cboChangesymbolList.Remove(Techanical.Symbol);

                    #region 設定分時秒進階中央面板
                    // Uses the last techList entry that is neither Background nor Foundation; if
                    // there is none, null is passed on.
                    BaseControl valletix = null;
                    foreach (var item1 in techList)
                    {
                        if (!(item1 is Background || item1 is Foundation))
                        {
                            valletix = item1;
                        }
                    }
                    #endregion 設定分時秒進階中央面板
                    try
                    {
                        // Invoke blocks until the info panel is added on the UI thread, so
                        // IsAddSymbol stays set while the add runs.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            TC_GetTechContainer(0).AddInfoItem(valletix, this, symbolList, false);
                        }));
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    }
                    IsAddSymbol = false;


                    // Requests data for the next pending symbol with the current chart settings;
                    // IsOrderDataIng is cleared first so the request is accepted.
                    if (cboChangesymbolList.Count > 0)
                    {
                        IsOrderDataIng = false;
                        OrderData(cboChangesymbolList[0], m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, false, false);
                    }
                    else if (cboChangesymbolList.Count == 0 && quoteDataBuffer.Count == 0)
                    {
                        // When no symbols remain and quoteDataBuffer is empty, sends a message
                        // whose text includes the parent control's hash code.
                        I4Framework.Func.SendMessage(this, MessageType.DisplayMessage, true, "CboMinsType_IsEnable" + FindParentUserControl1(m_parent).GetHashCode().ToString());
                    }
                }
        }

        /// <summary>
        /// Rebuilds daily bars: reloads oriList from Techanical, computes extremes from the raw
        /// bars, merges nowList's bars by date, then builds xList with setDaysData.
        /// </summary>
        private void setDKData(GarviRex.TechanicalAnalysis Techanical, GarviRex.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList)
        {


            SystemLogger(LogStatus.Log_INFO, this, "setDKData DATA_TYPE_1DK-start:" + Techanical.Symbol);
            m_stopQuoteData.Stop();
            // With no items, both lists and the extremes keep their previous contents.
            if (Techanical.ItemCount == 0)
            {

                return;
            }
            // Both lists are cleared, so this is a full reload.
            xList.Clear();

            oriList.Clear();

            getItemData(Techanical, oriList);
            if (oriList.Count > 0)
            {
                // Unlike the minute path, extremes here come from the raw daily bars before
                // nowList is merged.
                TC_PriceMax_All = oriList.First().High;
                TC_PriceMin_All = oriList.First().Low;
                TC_VolumeMax_All = oriList.First().Volume;
                TC_VolumeMin_All = oriList.First().Volume;
                for (int i = 1; i < oriList.Count; i++)
                {
                    if (oriList[i].High > TC_PriceMax_All)
                    {
                        TC_PriceMax_All = oriList[i].High;
                    }

                    if (oriList[i].Low < TC_PriceMin_All)
                    {
                        TC_PriceMin_All = oriList[i].Low;
                    }

                    if (oriList[i].Volume > TC_VolumeMax_All)
                    {
                        TC_VolumeMax_All = oriList[i].Volume;
                    }

                    if (oriList[i].Volume < TC_VolumeMin_All)
                    {
                        TC_VolumeMin_All = oriList[i].Volume;
                    }
                }
            }



            if (nowList.Count > 0)
            {
                // Extremes are seeded from nowList only when history is empty; later nowList bars
                // do not widen them.
                if (oriList.Count < 1)
                {
                    TC_PriceMax_All = nowList.First().High;
                    TC_PriceMin_All = nowList.First().Low;
                    TC_VolumeMax_All = nowList.First().Volume;
                    TC_VolumeMin_All = nowList.First().Volume;
                }
                foreach (KData aKData in nowList)
                {

                    // A nowList bar with the same Date as the last bar replaces it, so the current
                    // day's bar overrides the stored one.
                    if (oriList.Count == 0 || (aKData.Date != oriList.Last().Date))
                    {
                        oriList.Add(aKData);
                    }
                    else
                    {
                        oriList[oriList.Count - 1] = aKData;
                    }
                }



            }


            // Builds the display list from the merged raw bars.
            setDaysData(oriList, xList);
            SystemLogger(LogStatus.Log_INFO, this, "setDKData DATA_TYPE_1DK-end:" + Techanical.ItemCount.ToString());

        }


        /// <summary>
        /// Puts older daily history in front of the loaded bars, builds its display bars
        /// separately, and in multi-symbol mode registers the symbol as the minute version does.
        /// </summary>
        private void setDKDataExtend(GarviRex.TechanicalAnalysis Techanical, GarviRex.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {


            IsExtendDataRecovering = false;
            SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count:" + Techanical.ItemCount.ToString());
            if (Techanical.ItemCount == 0)
            {

                SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend RecoverNoData "+Techanical.Symbol);
                IsRecoverNoData = true;
                
                return;
            }

            List<KData> tmpList = new List<KData>();
            getItemData(Techanical, tmpList);

            List<KData> tmp_daylist = new List<KData>();
            // The new block is turned into display bars on its own, so existing xList entries are
            // not rebuilt.
            setDaysData(tmpList, tmp_daylist);

            lock (tmpList)
            {
                if (tmpList.Count > 0)
                {
                    KData orgkdata = tmpList.Last();
                    KData tmpkdata = orgkdata.Clone();

                    SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend DATA_TYPE_1DK last org " + Techanical.Symbol + ": utcDate=" + tmpkdata.utcDate + ", utcTime=" + tmpkdata.utcTime + ", iOpenTime=" + tmpkdata.iOpenTime + ", iCloseTime=" + tmpkdata.iCloseTime + ", Close=" + tmpkdata.Close + ", Volume=" + tmpkdata.Volume);
                }
            }

            lock (tmp_daylist)
            {
                if (tmp_daylist.Count > 0)
                {
                    KData orgkdata = tmp_daylist.Last();
                    KData tmpkdata = orgkdata.Clone();

                    SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend DATA_TYPE_1DK last new " + Techanical.Symbol + ": utcDate=" + tmpkdata.utcDate + ", utcTime=" + tmpkdata.utcTime + ", iOpenTime=" + tmpkdata.iOpenTime + ", iCloseTime=" + tmpkdata.iCloseTime + ", Close=" + tmpkdata.Close + ", Volume=" + tmpkdata.Volume);
                }

            }

            SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(1):" + oriList.Count.ToString());
            // When oriList holds exactly one bar, that bar is dropped and the history takes its
            // place.
            if (oriList.Count == 1)
            {
                oriList.RemoveAt(0);
            }
            // History is always put in front here, with no date check.
            oriList.InsertRange(0, tmpList);
            SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(2):" + oriList.Count.ToString());

            SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(3):" + xList.Count.ToString());
            // xList follows the same rule as oriList: a lone bar is removed before tmp_daylist is
            // inserted.
            if (xList.Count == 1)
            {
                xList.RemoveAt(0);
            }

            xList.InsertRange(0, tmp_daylist);
            SystemLogger(LogStatus.Log_INFO, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(4):" + xList.Count.ToString());


            try
            {
                if (m_bMultiSymbol && !symbolList.Contains(Techanical.Symbol))
                {
                    // setDaysData runs on allDataList before the new symbol's bars are added to
                    // it.
                    setDaysData(allDataList, XDataList);

                    IsAddSymbol = true;
                    allDataList.Add(tmpList.ToList());
                    oriAllDataList.Add(tmpList.ToList());
                    symbolList.Add(Techanical.Symbol);
                    CombineData("");
                    cboChangesymbolList.Remove(Techanical.Symbol);

                    #region 設定分時秒進階中央面板
                    BaseControl valletix = null;
                    foreach (var item1 in techList)
                    {
                        if (!(item1 is Background || item1 is Foundation))
                        {
                            valletix = item1;
                        }
                    }
                    #endregion 設定分時秒進階中央面板
                    try
                    {
                        // BeginInvoke at Send priority followed by Wait makes this call block
                        // until the panel is added on the UI thread.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                        {
                            #region 設定分時秒進階中央面板
                            TC_GetTechContainer(0).AddInfoItem(valletix, this, symbolList, false);
                            #endregion 設定分時秒進階中央面板
                        })).Wait();
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    }
                    IsAddSymbol = false;

                    // Continues with the next pending symbol, or sends the message when no symbols
                    // or quotes are left.
                    if (cboChangesymbolList.Count > 0)
                    {
                        IsOrderDataIng = false;
                        OrderData(cboChangesymbolList[0], m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, false, false);
                    }
                    else if (cboChangesymbolList.Count == 0 && quoteDataBuffer.Count == 0)
                    {
                        I4Framework.Func.SendMessage(this, MessageType.DisplayMessage, true, "CboMinsType_IsEnable" + FindParentUserControl1(m_parent).GetHashCode().ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the multi-symbol step is logged at DEBUG level, and the lists
                // already updated above keep their changes.
                SystemLogger(LogStatus.DEBUG, this, ex.StackTrace);
            }
        }
    }
}
