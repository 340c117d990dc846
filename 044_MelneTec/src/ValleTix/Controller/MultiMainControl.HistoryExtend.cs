/*
 * Turns raw bars from a technical analysis source into evenly spaced chart bars at two resolutions
 * and merges them into lists the caller owns. Both methods clear IsExtendDataRecovering, set
 * IsRecoverNoData when nothing can be built, fill a list through getItemData, sort it by UTC date
 * then time, and drop leading bars whose close is zero. They then build a second list in which
 * gaps are filled with copies of the previous source bar, and each RateClose is the close as a
 * percent of the first kept close. setMKDataExtend steps by m_minute_interval and appends its
 * results, while setDKDataExtend steps by calendar day and inserts its results at the front. Both
 * widen the shared startDt, and only setMKDataExtend also widens endDt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Media.Converters;
using TCoreAPI;
using TCDate = TCoreAPI.TCDate;
using C2 = System.Collections.Generic;
using TW = MelneTec.ValleTix.Components.Base;
using MelneTec.ValleTix.Components.Base;
using GarviRex;
using I4Framework.Define;
using MelneTec.ValleTix.Controller.Kernal;
using I4Framework.Component.I4ChartLib;
using System.Data;
using MelneTec.ValleTix.Component;
using I4Framework.Component.Items;
using Microsoft.VisualBasic;
using RangeSelector;

namespace MelneTec.ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        //Fix(20150804):BugID:0701233 : 修正K棒夾等停或停漲停方式交易的商品可能會有星期日的假日資訊
        //Move(140922) : N191: M1.修正圖組模式下服務商品改變資料的時候，多商品會用時間對應，結果偏移
        private void setMKDataExtend(GarviRex.TechanicalAnalysis Techanical, GarviRex.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {
            // Cleared before any check, so the flag is off on every exit path, including the early
            // returns below.
            IsExtendDataRecovering = false;
            SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend DATA_TYPE_1MK-count:" + Techanical.ItemCount);
            // An interval below one means no slots can be built, and the alignment below (nowmins
            // % mins) would divide by zero, so the call is treated as having no data.
            if (m_minute_interval < 1)
            {
                IsRecoverNoData = true;
                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend Error minute_interval:" + m_minute_interval + " " + Techanical.Symbol);
                return;
            }
            if (Techanical.ItemCount == 0)
            {
                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend RecoverNoData " + Techanical.Symbol);
                IsRecoverNoData = true;
                return;
            }
            List<KData> kDataList = new List<KData>();
            // getItemData fills kDataList while Techanical is locked, so other code that locks the
            // same object cannot change it during the read.
            lock (Techanical)
            {
                getItemData(Techanical, kDataList);
            }
            List<KData> dataList = new List<KData>();

            //Fix(20140722):V1.4.0.11:修正組成K棒時需依照日期和時間排序
            kDataList = kDataList.OrderBy(p => p.utcDate).ThenBy(p => p.utcTime).ToList();

            // Looks up the index of this symbol in symbolList; the same index selects its session
            // lists in m_iOpenTimeList and m_iCloseTimeList.
            int idata = 0;
            for (; idata < symbolList.Count(); idata++)
            {
                if (symbolList[idata] == Techanical.Symbol)
                {
                    break;
                }
            }
            //Fix(20150804):修正組成K棒時必須確實排除交易時間外的資訊
            if (kDataList.Count() > 0 && m_iOpenTimeList[idata].Count > 0 && m_iCloseTimeList[idata].Count > 0)
            {
                // mins is the step used for every modulo alignment and slot length below.
                int mins = m_minute_interval;
                if (mins < 1)
                {
                    return;
                }
                DateTime recordDt = new DateTime();
                long recordClose = 0;

                KData firstBar2 = kDataList.First();
                KData firstBar = firstBar2.Clone();
                // The first kept close becomes the base of every RateClose, so zero-close bars are
                // dropped from the front; a zero base would make each ratio infinite or NaN.
                while (firstBar.Close == 0 && kDataList.Count > 0)
                {
                    kDataList.RemoveAt(0);
                    firstBar2 = kDataList.First();
                    firstBar = firstBar2.Clone();
                }
                DateTime localDt = UtcToLocal(firstBar.utcDate, firstBar.utcTime);
                DateTime utcDt = System.DateTime.UtcNow;
                int iclose_h = firstBar.iOpenTime / 10000;
                int iclose_m = (firstBar.iOpenTime / 100) % 100;

                // Minutes since UTC midnight from an HHMMSS time, e.g. utcTime 93200 gives 9*60+32
                // = 572.
                int nowmins = (firstBar.utcTime / 10000) * 60 + (firstBar.utcTime / 100) % 100;
                if (nowmins < 0)
                {
                    nowmins += 24 * 60;
                }
                // Drops leading bars until one starts exactly on an interval boundary, so the
                // series is anchored on a multiple of mins; with mins = 30, 572 % 30 = 2 removes a
                // 09:32 bar, and a 10:00 bar (600 % 30 = 0) is kept.
                while (nowmins % mins != 0)
                {
                    kDataList.RemoveAt(0);
                    firstBar2 = kDataList.First();
                    firstBar = firstBar2.Clone();
                    nowmins = (firstBar.utcTime / 10000) * 60 + (firstBar.utcTime / 100) % 100;
                }

                // The UTC stamp is converted to local time and back, so the UTC fields are
                // rewritten from the round-tripped value while Date and Time carry the local form.
                localDt = UtcToLocal(firstBar.utcDate, firstBar.utcTime);
                utcDt = localDt.ToUniversalTime();

                // Dates are packed as YYYYMMDD and times as HHMMSS integers, e.g. 2015-08-04
                // 01:30:00 becomes 20150804 and 13000.
                firstBar.utcDate = utcDt.Year * 10000 + utcDt.Month * 100 + utcDt.Day;
                firstBar.utcTime = utcDt.Hour * 10000 + utcDt.Minute * 100 + utcDt.Second;
                firstBar.Date = localDt.Year * 10000 + localDt.Month * 100 + localDt.Day;
                firstBar.Time = string.Format("{0:00}:{1:00}", localDt.Hour, localDt.Minute);
                // The first bar is the base of the ratio, so its RateClose is exactly 100.
                firstBar.RateClose = 100;
                firstBar.dateTime = localDt;

                // recordDt holds the local time of the last slot written to dataList; gap filling
                // steps forward from it.
                recordDt = localDt;
                dataList.Add(firstBar);
                // startDt is shared across calls; a default DateTime means unset, and otherwise it
                // only moves earlier.
                if (startDt == new DateTime() || startDt > firstBar.dateTime)
                {
                    startDt = firstBar.dateTime;
                }

                recordClose = firstBar.Close;

                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend FirstdateTime:" + firstBar.dateTime);
                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend FirstClose:" + recordClose);
                //Fix(20150306) : 修正 IQFeed 盤中無量連線重新載入會發生異常的問題(ID:0701167)
                lock (dataList)
                {
                    // Declared outside the try so the log after the loop can report the last bar
                    // handled, even when the loop stopped on an exception.
                    KData bar2 = firstBar2;
                    KData bar = firstBar;
                    try
                    {
                        for (int i = 1; i < kDataList.Count; i++)
                        {
                            bar2 = kDataList[i];
                            bar = bar2.Clone();

                            DateTime localDt2 = UtcToLocal(bar.utcDate, bar.utcTime);
                            DateTime utcDt2 = System.DateTime.UtcNow;

                            int iclose_h2 = bar.iOpenTime / 10000;
                            int iclose_m2 = (bar.iOpenTime / 100) % 100;
                            // Fills gaps: while the next real bar lies more than one interval past
                            // recordDt, a copy of the previous source bar is stamped with the next
                            // slot. With a 5-minute step, recordDt 10:00 and a bar at 10:17, the
                            // slots 10:05, 10:10 and 10:15 are added.
                            while (localDt2 > recordDt.AddMinutes(m_minute_interval))
                            {
                                bar2 = kDataList[i - 1];
                                KData data = bar2.Clone();
                                recordDt = recordDt.AddMinutes(m_minute_interval);

                                data.Date = int.Parse(recordDt.ToString("yyyyMMdd"));
                                data.Time = recordDt.ToString("HH:mm");

                                utcDt2 = new System.DateTime();
                                utcDt2 = recordDt.ToUniversalTime();
                                data.utcDate = int.Parse(utcDt2.ToString("yyyyMMdd"));
                                data.utcTime = int.Parse(utcDt2.ToString("HHmmss"));

                                data.dateTime = DateTime.Parse(TC_GetTimeFormat(data.Date.ToString(), 1) + " " + data.Time);
                                // Percent of the base close rounded to two places, e.g. close
                                // 10250 over base 10000 gives 102.5.
                                data.RateClose = Math.Round((double)data.Close / (double)recordClose * 100.0, 2);
                                dataList.Add(data.Clone());
                            }

                            iclose_h2 = bar.iOpenTime / 10000;
                            iclose_m2 = (bar.iOpenTime / 100) % 100;

                            nowmins = (bar.utcTime / 10000) * 60 + (bar.utcTime / 100) % 100;
                            if (nowmins < 0)
                            {
                                nowmins += 24 * 60;
                            }
                            // A bar that is off a boundary is pushed forward to the next one: 32 %
                            // 30 = 2, so 28 minutes are added and 09:32 becomes 10:00.
                            int remainder = nowmins % mins;
                            if (remainder != 0)//32 % 30 = 2
                            {
                                localDt2 = localDt2.AddMinutes(mins - remainder);
                            }

                            // The shifted local time is converted back so that utcDate and utcTime
                            // match the slot the bar now sits in.
                            utcDt2 = localDt2.ToUniversalTime();
                            bar.utcDate = utcDt2.Year * 10000 + utcDt2.Month * 100 + utcDt2.Day;
                            bar.utcTime = utcDt2.Hour * 10000 + utcDt2.Minute * 100 + utcDt2.Second;

                            DateTime closeDt2 = UtcToLocal(bar.utcDate, bar.iOpenTime);
                            int iCloseTime = bar.iCloseTime;
                            if (iCloseTime >= 240000)
                            {
                                iCloseTime -= 240000;
                            }
                            DateTime nextClosedt2 = UtcToLocal(bar.utcDate, iCloseTime);
                            if (closeDt2 >= nextClosedt2)
                            {
                                nextClosedt2 = nextClosedt2.AddDays(1);
                            }

                            bar.Date = localDt2.Year * 10000 + localDt2.Month * 100 + localDt2.Day;
                            bar.Time = string.Format("{0:00}:{1:00}", localDt2.Hour, localDt2.Minute);
                            bar.RateClose = Math.Round((double)bar.Close / (double)recordClose * 100.0, 2);
                            bar.dateTime = DateTime.Parse(TC_GetTimeFormat(bar.Date.ToString(), 1) + " " + bar.Time);
                            // When the shifted bar lands in the same slot as the last emitted bar,
                            // the two are merged instead of being added twice. High and low widen,
                            // volume adds up, the close and the assigned option fields take the
                            // newer values, and unassigned fields keep the earlier bar's values.
                            // With mins = 30, both 09:31 and 09:45 become 10:00 and form one bar.
                            if (bar.Date == dataList.Last().Date && bar.Time == dataList.Last().Time)
                            {
                                //Fix(20150806):當發生重複K棒 Prj.4 問題發生
                                KData data = dataList.Last().Clone();
                                data.utcDate = bar.utcDate;
                                data.utcTime = bar.utcTime;
                                if (bar.High > data.High) data.High = bar.High;
                                if (bar.Low < data.Low) data.Low = bar.Low;
                                data.Close = bar.Close;
                                data.Volume += bar.Volume;
                                data.UnchVolume = bar.UnchVolume;
                                data.ImpVol = bar.ImpVol;
                                data.VIX = bar.VIX;
                                data.Delta = bar.Delta;
                                data.Gamma = bar.Gamma;
                                data.Vega = bar.Vega;
                                data.Theta = bar.Theta;
                                data.Rho = bar.Rho;
                                data.CallOI = bar.CallOI;
                                data.CallVol = bar.CallVol;
                                data.PutOI = bar.PutOI;
                                data.PutVol = bar.PutVol;
                                data.VIX1 = bar.VIX1;
                                data.VIX2 = bar.VIX2;
                                data.RateClose = bar.RateClose;
                                data.dateTime = bar.dateTime;
                                // Replaces the last entry with the merged copy; recordDt is left
                                // alone because no new slot was added.
                                dataList[dataList.Count - 1] = data;
                            }
                            else
                            {
                                dataList.Add(bar.Clone());
                                // recordDt advances only when a new slot is added, so the next gap
                                // check measures from the last distinct slot.
                                recordDt = localDt2;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception ends the loop but keeps the bars already built; they are
                        // still merged into the caller's lists below.
                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    }
                    SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend DATA_TYPE_1MK last new " + Techanical.Symbol + ": utcDate=" + bar.utcDate + ", utcTime=" + bar.utcTime + ", iOpenTime=" + bar.iOpenTime + ", iCloseTime=" + bar.iCloseTime + ", Close=" + bar.Close + ", Volume=" + bar.Volume + ", ImpVol=" + bar.ImpVol + ", mins=" + mins);
                    bar2 = kDataList.Last();
                    bar = bar2.Clone();
                    SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend DATA_TYPE_1MK last org " + Techanical.Symbol + ": utcDate=" + bar.utcDate + ", utcTime=" + bar.utcTime + ", iOpenTime=" + bar.iOpenTime + ", iCloseTime=" + bar.iCloseTime + ", Close=" + bar.Close + ", Volume=" + bar.Volume + ", ImpVol=" + bar.ImpVol + ", mins=" + mins);

                    // endDt is widened from the local date and time of the last emitted bar; like
                    // startDt, it only grows once set.
                    bar2 = dataList.Last();
                    bar = bar2.Clone();
                    DateTime dt = DateTime.Parse(TC_GetTimeFormat(bar.Date.ToString(), 1) + " " + bar.Time);
                    if (endDt == new DateTime() || endDt < dt)
                    {
                        endDt = dt;
                    }
                }
            }

            // Both lists are only appended to: oriList gets the source bars left after the leading
            // removals, and xList the aligned, gap-filled bars. When the session lists for the
            // symbol are empty, dataList stays empty and only the sorted source reaches oriList.
            try
            {
                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count);
                oriList.AddRange(kDataList);
                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count);

                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count);
                xList.AddRange(dataList);
                SystemLogger(LogStatus.DEBUG, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count);

            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.DEBUG, this, ex.StackTrace);
            }

        }

        //Fix(20141031): N301: 實作商品改變的時候，如果兩次商品改變太近的話，第二次會重新取得而不是新增，修正為新增
        private void setDKDataExtend(GarviRex.TechanicalAnalysis Techanical, GarviRex.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
        {
            // Cleared first so the flag is off on every exit path, including the early return.
            IsExtendDataRecovering = false;
            SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count:" + Techanical.ItemCount);
            if (Techanical.ItemCount == 0)
            {
                SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend RecoverNoData " + Techanical.Symbol);
                IsRecoverNoData = true;
                return;
            }
            List<KData> kDataList = new List<KData>();
            // Unlike the minute variant, the source is read here without locking Techanical.
            getItemData(Techanical, kDataList);

            //Fix(20140722):V1.4.0.11:修正組成K棒時需依照日期和時間排序
            kDataList = kDataList.OrderBy(p => p.utcDate).ThenBy(p => p.utcTime).ToList();

            List<KData> dataList = new List<KData>();

            if (kDataList.Count > 0)
            {
                DateTime recordDt = new DateTime();
                DateTime recordDt2 = new DateTime();
                long recordClose = 0;

                KData firstBar2 = kDataList.First();
                KData firstBar = firstBar2.Clone();
                // Drops leading zero-close bars for the same reason as the minute variant: the
                // first kept close is the RateClose base.
                while (firstBar.Close == 0 && kDataList.Count > 0)
                {
                    kDataList.RemoveAt(0);
                    firstBar2 = kDataList.First();
                    firstBar = firstBar2.Clone();
                }
                firstBar.RateClose = 100;
                // Daily bars keep their own Date and Time with no UTC alignment; only dateTime is
                // rebuilt from them.
                firstBar.dateTime = DateTime.Parse(TC_GetTimeFormat(firstBar.Date.ToString(), 1) + " " + firstBar.Time);

                if (startDt == new DateTime() || startDt > firstBar.dateTime)
                {
                    startDt = firstBar.dateTime;
                }

                recordClose = firstBar.Close;

                // recordDt holds the day of the last emitted bar and is the starting point for gap
                // checks.
                recordDt2 = firstBar.dateTime;
                recordDt = recordDt2;

                dataList.Add(firstBar.Clone());

                SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend FirstdateTime:" + firstBar.dateTime);
                SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend FirstClose:" + recordClose);

                lock (dataList)
                {
                    try
                    {
                        for (int i = 1; i < kDataList.Count; i++)
                        {
                            KData bar2 = kDataList[i];
                            KData bar = bar2.Clone();

                            bar.dateTime = DateTime.Parse(TC_GetTimeFormat(bar.Date.ToString(), 1) + " " + bar.Time);
                            recordDt2 = bar.dateTime;

                            // Compares YYYYMMDD integers, so only calendar days count, and each
                            // missing day gets a copy of the previous source bar. With a last bar
                            // on 20150807 and the next on 20150810, the days 20150808 and 20150809
                            // are added; there is no weekday test, so every missing day is filled.
                            while (int.Parse(recordDt2.ToString("yyyyMMdd")) > int.Parse(recordDt.AddDays(1).ToString("yyyyMMdd")))
                            {
                                bar2 = kDataList[i - 1];
                                KData data = bar2.Clone();

                                recordDt = recordDt.AddDays(1);

                                data.Date = int.Parse(recordDt.ToString("yyyyMMdd"));
                                data.Time = recordDt.ToString("HH:mm");

                                DateTime utcDt2 = new System.DateTime();
                                utcDt2 = recordDt.ToUniversalTime();
                                data.utcDate = int.Parse(utcDt2.ToString("yyyyMMdd"));
                                data.utcTime = int.Parse(utcDt2.ToString("HHmmss"));

                                data.dateTime = DateTime.Parse(TC_GetTimeFormat(data.Date.ToString(), 1) + " " + data.Time);
                                data.RateClose = Math.Round((double)data.Close / (double)recordClose * 100.0, 2);
                                dataList.Add(data.Clone());
                            }

                            // Same ratio as the minute variant, e.g. close 9800 over base 10000
                            // gives 98.
                            bar.RateClose = Math.Round((double)bar.Close / (double)recordClose * 100.0, 2);

                            bar.dateTime = DateTime.Parse(TC_GetTimeFormat(bar.Date.ToString(), 1) + " " + bar.Time);
                            // When the bar repeats the last emitted dateTime, the last entry is
                            // replaced by a copy of itself and the new bar is still appended, so
                            // both entries stay in the list.
                            if (bar.dateTime == dataList.Last().dateTime)
                            {
                                bar2 = dataList.Last();
                                KData lastBar = bar2.Clone();
                                dataList[dataList.Count - 1] = lastBar;
                            }
                            dataList.Add(bar.Clone());

                            // recordDt moves to every real bar, so the next gap is measured from
                            // the latest source day.
                            recordDt = recordDt2;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception ends the loop, and the bars built so far are still merged
                        // below.
                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                    }
                }

                lock (kDataList)
                {
                    if (kDataList.Count > 0)
                    {
                        KData bar2 = kDataList.Last();
                        KData bar = bar2.Clone();
                        SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend DATA_TYPE_1DK last org " + Techanical.Symbol + ": utcDate=" + bar.utcDate + ", utcTime=" + bar.utcTime + ", iOpenTime=" + bar.iOpenTime + ", iCloseTime=" + bar.iCloseTime + ", Close=" + bar.Close + ", Volume=" + bar.Volume);
                    }
                }

                lock (dataList)
                {
                    if (dataList.Count > 0)
                    {
                        KData bar2 = dataList.Last();
                        KData bar = bar2.Clone();
                        SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend DATA_TYPE_1DK last new " + Techanical.Symbol + ": utcDate=" + bar.utcDate + ", utcTime=" + bar.utcTime + ", iOpenTime=" + bar.iOpenTime + ", iCloseTime=" + bar.iCloseTime + ", Close=" + bar.Close + ", Volume=" + bar.Volume);
                    }
                }
            }

            SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(1):" + oriList.Count);
            // A list holding exactly one bar has it removed before the history goes in front; with
            // zero or several bars, the existing entries stay after the inserted ones.
            if (oriList.Count == 1)
            {
                oriList.RemoveAt(0);
            }
            // Daily history is inserted at index 0, ahead of what the list already held, whereas
            // the minute variant appends.
            oriList.InsertRange(0, kDataList);
            SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(2):" + oriList.Count);


            SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(3):" + xList.Count);
            // Same single-entry rule as oriList, applied to the gap-filled list before the rebuilt
            // bars are inserted at the front.
            if (xList.Count == 1)
            {
                xList.RemoveAt(0);
            }

            xList.InsertRange(0, dataList);
            SystemLogger(LogStatus.DEBUG, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(4):" + xList.Count);

        }

    }
}
