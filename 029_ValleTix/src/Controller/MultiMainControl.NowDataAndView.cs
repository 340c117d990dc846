/*
 * Keeps a chart control's bars, visible window and per-row price scales in step with live quotes.
 * setNowData folds each incoming tick into the bar lists and reports through its ref flags whether
 * a bar was appended and whether a redraw is needed. For a single symbol these are the original
 * and display lists; for a comparison chart they are that symbol's row of allDataList.
 * SetViewIndex and the TC_ scale methods turn the bars into a window and a scale per row, stored
 * in mapScaleMaxList and mapScaleMinList. The scale setters mostly only widen, so a row is cleared
 * before it is rebuilt. SetTechData, SetRealTimeData, ClearView and ReDrawView push this state to
 * every indicator control on the UI dispatcher, each under that control's m_quoteData mutex, while
 * RegistOrder and CancelOrder subscribe to and unsubscribe from the quote feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using GarviRex;
using I4Framework;
using static I4Framework.Define;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Container;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface,DrawControlInterface
    {
        /// <summary>
        /// Merges one live tick into the bars. isAddData becomes true when a new bar is appended.
        /// bRedraw becomes true when a bar is appended or the tick moves outside the visible price
        /// or volume range; neither flag is ever reset to false here. The comparison path returns
        /// before UpdateMuiltiData. The single-symbol path calls UpdateMuiltiData at the end for
        /// every type except 4, unless it returned early on a tick older than the last bar.
        /// </summary>
        public virtual void setNowData(string symbol, KData nowData, List<KData> oriList, List<KData> xList, List<KData> nowList, ref bool isAddData, ref bool bRedraw)
        {
            // A comparison chart: the tick goes into its own symbol's bars in allDataList, and the
            // symbols are combined again. Lock order is nowList first and then allDataList. Any other
            // path that takes both must use the same order, or the two can deadlock.
            if (m_bMultiSymbol)
            {
                lock (nowList)
                {
                    try
                    {
                        // symbolIndex becomes the symbol's position in symbolList. If the symbol is absent it
                        // ends equal to Count, and the m_iOpenTimeList / m_iOpenTimeSpeList lookups
                        // below will then throw, which the outer catch logs.
                        int symbolIndex = 0;
                        while (symbolIndex < this.symbolList.Count)
                        {
                            if (this.symbolList[symbolIndex] == symbol)
                            {
                                break;
                            }
                            symbolIndex++;
                        }
                        // The tick is cloned so the caller's object is never changed. VIX values
                        // always come from realData, the latest full quote.
                        KData kData = nowData.Clone();
                        kData.symbol = symbol;
                        kData.VIX = this.realData.VIX;
                        kData.VIX1 = this.realData.VIX1;
                        kData.VIX2 = this.realData.VIX2;
                        // Greeks and option open interest are copied only once realData carries a
                        // positive implied volatility. Until then the bar keeps whatever Greek
                        // fields the tick itself had.
                        bool hasGreeks = this.realData.ImpVol > 0L;
                        if (hasGreeks)
                        {
                            kData.ImpVol = this.realData.ImpVol;
                            kData.Delta = this.realData.Delta;
                            kData.Gamma = this.realData.Gamma;
                            kData.Vega = this.realData.Vega;
                            kData.Theta = this.realData.Theta;
                            kData.Rho = this.realData.Rho;
                            kData.CallOI = this.realData.CallOI;
                            kData.CallVol = this.realData.CallVol;
                            kData.PutOI = this.realData.PutOI;
                            kData.PutVol = this.realData.PutVol;
                        }
                        // Until historical bars are ready, ticks are buffered in nowList. The cap
                        // is 1000: adding the 1001st tick drops the oldest, so the buffer holds
                        // the most recent 1000.
                        if (!this.IsKDataReady)
                        {
                            nowList.Add(kData.Clone());
                            if (nowList.Count > 1000)
                            {
                                nowList.RemoveAt(0);
                            }
                        }
                        lock (this.allDataList)
                        {
                            // On a TWF symbol's own trading date the session fields take over.
                            // TAOPEN replaces the open, while TAHIGH and TALOW only widen the
                            // range; 0 and long.MinValue count as missing. For example, with High
                            // 105, a TAHIGH of 107 gives 107, while a TAHIGH of 103 leaves 105.
                            bool isTradingDay = this.isTWFSymbol(symbol) && kData.utcDate == kData.TATRADINGDATE;
                            if (isTradingDay)
                            {
                                bool hasOpen = kData.TAOPEN != 0L && kData.TAOPEN != long.MinValue;
                                if (hasOpen)
                                {
                                    kData.Open = kData.TAOPEN;
                                }
                                bool hasHigh = kData.TAHIGH != 0L && kData.TAHIGH != long.MinValue && kData.TAHIGH > kData.High;
                                if (hasHigh)
                                {
                                    kData.High = kData.TAHIGH;
                                }
                                bool hasLow = kData.TALOW != 0L && kData.TALOW != long.MinValue && kData.TALOW < kData.Low;
                                if (hasLow)
                                {
                                    kData.Low = kData.TALOW;
                                }
                            }
                            // These are the running extremes over all data. When oriList is empty
                            // this tick starts them afresh; otherwise it can only push them
                            // outward.
                            if (oriList.Count > 0)
                            {
                                if (kData.High > this.TC_PriceMax_All)
                                {
                                    this.TC_PriceMax_All = kData.High;
                                }
                                if (kData.Low < this.TC_PriceMin_All)
                                {
                                    this.TC_PriceMin_All = kData.Low;
                                }
                                if (kData.Volume > this.TC_VolumeMax_All)
                                {
                                    this.TC_VolumeMax_All = kData.Volume;
                                }
                                if (kData.Volume < this.TC_VolumeMin_All)
                                {
                                    this.TC_VolumeMin_All = kData.Volume;
                                }
                            }
                            else
                            {
                                this.TC_PriceMax_All = kData.High;
                                this.TC_PriceMin_All = kData.Low;
                                this.TC_VolumeMax_All = kData.Volume;
                                this.TC_VolumeMin_All = kData.Volume;
                            }
                            // The bar's time label is the session opening time, not the tick's
                            // time. The first entry of m_iOpenTimeSpe2 wins. Next, on the day of
                            // week m_iNewFormatOCT, the symbol's special open list is used.
                            // Otherwise the symbol's regular open list is used, and the tick's own
                            // utcTime is the fallback when that list is empty.
                            int openTime = kData.utcTime;
                            DateTime dateTime = UtcToLocal(kData.utcDate, kData.utcTime);
                            int dayOfWeek = (int)dateTime.DayOfWeek;
                            if (this.m_iOpenTimeSpe2.Count > 0)
                            {
                                openTime = this.m_iOpenTimeSpe2.First<int>();
                            }
                            else
                            {
                                if (this.m_bNewFormatOCT && dayOfWeek == this.m_iNewFormatOCT)
                                {
                                    openTime = this.m_iOpenTimeSpeList[symbolIndex].First<int>();
                                }
                                else
                                {
                                    if (this.m_iOpenTimeList[symbolIndex].Count > 0)
                                    {
                                        openTime = this.m_iOpenTimeList[symbolIndex].First<int>();
                                    }
                                }
                            }
                            kData.Time = string.Format("{0:HH:mm}", UtcToLocal(kData.utcDate, openTime));
                            int type = this.m_type;
                            if (type != 0)
                            {
                                switch (type)
                                {
                                case 1:
                                case 2:
                                case 3:
                                {
                                    // symbolRow is the row of allDataList whose first bar carries this
                                    // symbol. Empty rows are skipped.
                                    int symbolRow = 0;
                                    while (symbolRow < this.allDataList.Count)
                                    {
                                        if (this.allDataList[symbolRow].Count > 0 && this.allDataList[symbolRow][0].symbol == kData.symbol)
                                        {
                                            break;
                                        }
                                        symbolRow++;
                                    }
                                    // rateBase is the first non-zero close in the symbol's row, or
                                    // 100 if there is none. RateClose rebases the tick against it.
                                    // For example, a first close of 2000 and a tick close of 2100
                                    // give 105.00. With an empty row the base is 100, so a close
                                    // of 2100 gives 2100.00.
                                    long rateBase = 100L;
                                    for (int i = 0; i < this.allDataList[symbolRow].Count; i++)
                                    {
                                        if (this.allDataList[symbolRow][i].Close != 0L)
                                        {
                                            rateBase = this.allDataList[symbolRow][i].Close;
                                            break;
                                        }
                                    }
                                    kData.RateClose = Math.Round((double)kData.Close / (double)rateBase * 100.0, 2);
                                    if (this.allDataList[symbolRow].Count > 0)
                                    {
                                        KData kData2 = this.allDataList[symbolRow].Last<KData>();
                                        DateTimeFormatInfo currentInfo = DateTimeFormatInfo.CurrentInfo;
                                        System.Globalization.Calendar calendar = currentInfo.Calendar;
                                        // lastPeriod and tickPeriod are period keys for the last bar and the new
                                        // tick, built from yyyyMMdd dates. For type 1 the key is the
                                        // week of year, using current-culture rules. For type 2,
                                        // 20240315 / 100 gives 202403. For type 3, 20240315 / 10000
                                        // gives 2024.
                                        int lastPeriod;
                                        int tickPeriod;
                                        // If m_type is anything other than 1, 2 or 3, both keys
                                        // are 0, so every tick counts as the same period and
                                        // merges into the last bar.
                                        if (this.m_type == 1)
                                        {
                                            DateTime value = new DateTime(kData2.Date / 10000, kData2.Date / 100 % 100, kData2.Date % 100);
                                            lastPeriod = calendar.GetWeekOfYear(value, currentInfo.CalendarWeekRule, currentInfo.FirstDayOfWeek);
                                            value = new DateTime(kData.Date / 10000, kData.Date / 100 % 100, kData.Date % 100);
                                            tickPeriod = calendar.GetWeekOfYear(value, currentInfo.CalendarWeekRule, currentInfo.FirstDayOfWeek);
                                        }
                                        else
                                        {
                                            if (this.m_type == 2)
                                            {
                                                lastPeriod = kData2.Date / 100;
                                                tickPeriod = kData.Date / 100;
                                            }
                                            else
                                            {
                                                if (this.m_type == 3)
                                                {
                                                    lastPeriod = kData2.Date / 10000;
                                                    tickPeriod = kData.Date / 10000;
                                                }
                                                else
                                                {
                                                    lastPeriod = 0;
                                                    tickPeriod = 0;
                                                }
                                            }
                                        }
                                        // The last bar takes the tick's time label before the
                                        // period test, so it is relabelled whether the tick merges
                                        // into it or a new bar follows it.
                                        kData2.Time = kData.Time;
                                        // Same period: only the tick's close moves the bar's high,
                                        // low and close. The bar's volume swaps out the previous
                                        // TAVOL for this tick's volume. For example, a bar with
                                        // Volume 5000 and TAVOL 300, given a tick with Volume 450
                                        // and TAVOL 450, ends at 5000 - 300 + 450 = 5150 with
                                        // TAVOL 450.
                                        if (lastPeriod == tickPeriod)
                                        {
                                            kData.Time = string.Format("{0:HH:mm}", UtcToLocal(kData.utcDate, openTime));
                                            if (kData.Close > kData2.High)
                                            {
                                                kData2.High = kData.Close;
                                            }
                                            if (kData.Close < kData2.Low)
                                            {
                                                kData2.Low = kData.Close;
                                            }
                                            kData2.Close = kData.Close;
                                            kData2.Volume -= kData2.TAVOL;
                                            kData2.Volume += kData.Volume;
                                            kData2.TAVOL = kData.TAVOL;
                                            if (this.realData.ImpVol > 0L)
                                            {
                                                kData2.ImpVol = this.realData.ImpVol;
                                                kData2.VIX = this.realData.VIX;
                                                kData2.Delta = this.realData.Delta;
                                                kData2.Gamma = this.realData.Gamma;
                                                kData2.Vega = this.realData.Vega;
                                                kData2.Theta = this.realData.Theta;
                                                kData2.Rho = this.realData.Rho;
                                                kData2.CallOI = this.realData.CallOI;
                                                kData2.CallVol = this.realData.CallVol;
                                                kData2.PutOI = this.realData.PutOI;
                                                kData2.PutVol = this.realData.PutVol;
                                            }
                                            this.allDataList[symbolRow][this.allDataList[symbolRow].Count - 1] = kData2;
                                            // Merging alone asks for a redraw only when the tick's
                                            // high or low lies outside the visible price range
                                            // TC_PriceMax / TC_PriceMin.
                                            if (kData.High > this.TC_PriceMax || kData.Low < this.TC_PriceMin)
                                            {
                                                bRedraw = true;
                                            }
                                        }
                                        else
                                        {
                                            // A new period is appended only if the tick's date is
                                            // later than the last bar's date. A tick that falls in
                                            // another period with an equal or earlier date is
                                            // dropped without a redraw.
                                            if (kData.Date > this.allDataList[symbolRow].Last<KData>().Date)
                                            {
                                                this.SystemLogger(LogStatus.Detail, this, new string[]
                                                {
                                                    string.Concat(new object[]
                                                    {
                                                        "WeekMonth K Change Date ---> Last Date:",
                                                        kData2.Date,
                                                        " Last Week:",
                                                        lastPeriod,
                                                        ", Now Date : ",
                                                        kData.Date,
                                                        " Now Week:",
                                                        tickPeriod
                                                    })
                                                });
                                                string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
                                                {
                                                    symbol,
                                                    kData.utcDate,
                                                    kData.utcTime,
                                                    kData.Open,
                                                    kData.High,
                                                    kData.Low,
                                                    kData.Close,
                                                    kData.Volume,
                                                    this.allDataList[symbolIndex].Last<KData>().todayVolume
                                                });
                                                // A clone is appended so that later edits to kData
                                                // cannot reach the stored bar.
                                                this.allDataList[symbolRow].Add(kData.Clone());
                                                bRedraw = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this.allDataList[symbolRow].Add(kData.Clone());
                                        bRedraw = true;
                                    }
                                    break;
                                }
                                case 4:
                                    // Type 4 bars are built by setNowDataToMK over the whole
                                    // allDataList, and its return value alone decides whether a
                                    // redraw is requested.
                                    if (this.setNowDataToMK(kData, this.allDataList, true))
                                    {
                                        bRedraw = true;
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                // Type 0 in a comparison chart: it finds the symbol's row and
                                // rebases the close exactly as in the period branch above.
                                int symbolRow = 0;
                                while (symbolRow < this.allDataList.Count)
                                {
                                    if (this.allDataList[symbolRow].Count > 0 && this.allDataList[symbolRow][0].symbol == kData.symbol)
                                    {
                                        break;
                                    }
                                    symbolRow++;
                                }
                                long rateBase = 100L;
                                for (int j = 0; j < this.allDataList[symbolRow].Count; j++)
                                {
                                    if (this.allDataList[symbolRow][j].Close != 0L)
                                    {
                                        rateBase = this.allDataList[symbolRow][j].Close;
                                        break;
                                    }
                                }
                                kData.RateClose = Math.Round((double)kData.Close / (double)rateBase * 100.0, 2);
                                if (this.allDataList[symbolRow].Count > 0)
                                {
                                    KData kData3 = this.allDataList[symbolRow].Last<KData>().Clone();
                                    DateTime localTime = UtcToLocal(kData3.utcDate, kData3.iOpenTime);
                                    int closeTime = kData3.iCloseTime;
                                    if (closeTime >= 240000)
                                    {
                                        closeTime -= 240000;
                                    }
                                    DateTime dateTime2 = UtcToLocal(kData3.utcDate, closeTime);
                                    if (localTime >= dateTime2)
                                    {
                                        dateTime2 = dateTime2.AddDays(1.0);
                                    }
                                    // Ticks dated before the last bar are ignored. A tick on the
                                    // same date replaces the last bar, after taking in that bar's
                                    // high and low. For example, a bar at 110/95 and a tick at
                                    // 108/97 become a bar at 110/95 with the tick's open, close
                                    // and volume.
                                    if (kData3.Date <= kData.Date)
                                    {
                                        bool flag19 = kData3.Date == kData.Date;
                                        if (flag19)
                                        {
                                            kData.Date = kData3.Date;
                                            if (kData3.High > kData.High)
                                            {
                                                kData.High = kData3.High;
                                            }
                                            if (kData3.Low < kData.Low)
                                            {
                                                kData.Low = kData3.Low;
                                            }
                                            // The clone is stored in place of the last bar. Only a
                                            // high or low outside the visible range asks for a
                                            // redraw.
                                            this.allDataList[symbolRow][this.allDataList[symbolRow].Count - 1] = kData.Clone();
                                            if (kData.High > this.TC_PriceMax || kData.Low < this.TC_PriceMin)
                                            {
                                                bRedraw = true;
                                            }
                                        }
                                        else
                                        {
                                            // A later date starts a new bar. It is logged, then
                                            // the loop below may insert filler bars before the
                                            // tick is appended.
                                            if (kData.Date > this.allDataList[symbolRow].Last<KData>().Date)
                                            {
                                                this.SystemLogger(LogStatus.Detail, this, new string[]
                                                {
                                                    "Day K Change Date ---> Last Date:" + kData3.Date + ", Now Date : " + kData.Date
                                                });
                                                string linelogdata = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
                                                {
                                                    symbol,
                                                    kData.utcDate,
                                                    kData.utcTime,
                                                    kData.Open,
                                                    kData.High,
                                                    kData.Low,
                                                    kData.Close,
                                                    kData.Volume,
                                                    this.allDataList[symbolIndex].Last<KData>().todayVolume
                                                });
                                                this.SystemLogger(LogStatus.Detail, this, new string[]
                                                {
                                                    linelogdata
                                                });
                                                DateTime dateTime3 = kData3.dateTime;
                                                // Each pass clones the latest bar and moves it one
                                                // day past dateTime3. Its date and time come from
                                                // that day, its utc fields from default(DateTime),
                                                // which parse to 10101 and 0. Its dateTime is
                                                // rebuilt from the new date, and it becomes kData3
                                                // for the next test.
                                                while (int.Parse(kData3.dateTime.AddDays(1.0).ToString("yyyyMMdd")) > int.Parse(kData.dateTime.ToString("yyyyMMdd")))
                                                {
                                                    KData kData4 = kData3.Clone();
                                                    dateTime3 = dateTime3.AddDays(1.0);
                                                    kData4.Date = int.Parse(dateTime3.ToString("yyyyMMdd"));
                                                    kData4.Time = dateTime3.ToString("HH:mm");
                                                    DateTime emptyTime = default(DateTime);
                                                    kData4.utcDate = int.Parse(emptyTime.ToString("yyyyMMdd"));
                                                    kData4.utcTime = int.Parse(emptyTime.ToString("HHmmss"));
                                                    kData4.dateTime = DateTime.Parse(TC_GetTimeFormat(kData4.Date.ToString(), 1) + " " + kData4.Time);
                                                    this.allDataList[symbolRow].Add(kData4.Clone());
                                                    kData3 = kData4.Clone();
                                                }
                                                this.allDataList[symbolRow].Add(kData.Clone());
                                                bRedraw = true;
                                            }
                                            else
                                            {
                                                this.allDataList[symbolRow][this.allDataList[symbolRow].Count - 1] = kData.Clone();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The symbol's row is empty, so the tick becomes the row's
                                    // first bar.
                                    this.SystemLogger(LogStatus.Detail, this, new string[]
                                    {
                                        "First Day K Now Date : " + kData.Date
                                    });
                                    string linelogdata = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
                                    {
                                        symbol,
                                        kData.utcDate,
                                        kData.utcTime,
                                        kData.Open,
                                        kData.High,
                                        kData.Low,
                                        kData.Close,
                                        kData.Volume,
                                        this.allDataList[symbolIndex].Last<KData>().todayVolume
                                    });
                                    this.SystemLogger(LogStatus.Detail, this, new string[]
                                    {
                                        linelogdata
                                    });
                                    this.allDataList[symbolRow].Add(kData.Clone());
                                    bRedraw = true;
                                }
                            }
                            // The merged rows are recombined after every tick.
                            this.CombineData("");
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure, such as an unknown symbol index, is logged with its stack
                        // trace and the tick is dropped. The lock statements still release both
                        // locks.
                        this.SystemLogger(LogStatus.Error, this, new string[]
                        {
                            e.StackTrace
                        });
                    }
                }
                return;
            }
            lock (nowList)
            {
                // Single-symbol path. It uses only nowList as its lock and applies the same
                // cloning, Greek copy and buffering rules as the comparison path.
                KData nowdata = nowData.Clone();
                nowdata.VIX = realData.VIX;
                nowdata.VIX1 = realData.VIX1;
                nowdata.VIX2 = realData.VIX2;
                if (realData.ImpVol > 0)
                {
                    nowdata.ImpVol = realData.ImpVol;
                    nowdata.Delta = realData.Delta;
                    nowdata.Gamma = realData.Gamma;
                    nowdata.Vega = realData.Vega;
                    nowdata.Theta = realData.Theta;
                    nowdata.Rho = realData.Rho;
                    nowdata.CallOI = realData.CallOI;
                    nowdata.CallVol = realData.CallVol;
                    nowdata.PutOI = realData.PutOI;
                    nowdata.PutVol = realData.PutVol;
                }
                if (!IsKDataReady)
                {
                    nowList.Add(nowdata);
                    if (nowList.Count > 1000)
                    {
                        nowList.RemoveAt(0);
                    }
                }
                // Besides the open, high and low rules used above, the session volume TAVOL is
                // added to todayVolume unless it is long.MinValue. A zero TAVOL is accepted and
                // adds nothing. For example, todayVolume 1200 plus TAVOL 300 gives 1500.
                if (isTWFSymbol(symbol) && nowdata.utcDate == nowdata.TATRADINGDATE)
                {
                    if (nowdata.TAOPEN != 0 && nowdata.TAOPEN != long.MinValue)
                        nowdata.Open = nowdata.TAOPEN;
                    if (nowdata.TAHIGH != 0 && nowdata.TAHIGH != long.MinValue && nowdata.TAHIGH > nowdata.High)
                        nowdata.High = nowdata.TAHIGH;
                    if (nowdata.TALOW != 0 && nowdata.TALOW != long.MinValue && nowdata.TALOW < nowdata.Low)
                        nowdata.Low = nowdata.TALOW;
                    if (nowdata.TAVOL != long.MinValue)
                        nowdata.todayVolume += nowdata.TAVOL;
                }

                // These are the same all-data extremes as in the comparison path, reset to this
                // tick when oriList is empty.
                if (oriList.Count > 0)
                {
                    if (nowdata.High > TC_PriceMax_All)
                        TC_PriceMax_All = nowdata.High;

                    if (nowdata.Low < TC_PriceMin_All)
                        TC_PriceMin_All = nowdata.Low;

                    if (nowdata.Volume > TC_VolumeMax_All)
                        TC_VolumeMax_All = nowdata.Volume;

                    if (nowdata.Volume < TC_VolumeMin_All)
                        TC_VolumeMin_All = nowdata.Volume;
                }
                else
                {
                    TC_PriceMax_All = nowdata.High;
                    TC_PriceMin_All = nowdata.Low;
                    TC_VolumeMax_All = nowdata.Volume;
                    TC_VolumeMin_All = nowdata.Volume;
                }

                // The opening-time label follows the same priority as above, but uses the
                // single-symbol lists m_iOpenTimeSpe2, m_iOpenTimeSpe and m_iOpenTime.
                int itime = nowdata.utcTime;
                DateTime utctimezone = UtcToLocal(nowdata.utcDate, itime);
                int iOpenTimeDayOfWeek = ((int)(utctimezone).DayOfWeek);
                if (m_iOpenTimeSpe2.Count > 0)
                {
                    itime = m_iOpenTimeSpe2.First();
                }
                else
                {
                    if (m_bNewFormatOCT && iOpenTimeDayOfWeek == m_iNewFormatOCT)
                    {
                        itime = m_iOpenTimeSpe.First();
                    }
                    else
                    {
                        if (m_iOpenTime.Count > 0)
                        {
                            itime = m_iOpenTime.First();
                        }
                    }
                }

                nowdata.Time = String.Format("{0:HH:mm}", UtcToLocal(nowdata.utcDate, itime));
                // Types 1 to 3 group bars by period key, type 4 is delegated, and type 0 keeps one
                // bar per utcDate.
                switch (m_type)
                {
                    case 0: 
                        {
                            // In type 0 a bar's volume is the day's cumulative todayVolume, not
                            // the tick's own volume.
                            nowdata.Volume = nowdata.todayVolume;
                            if (xList.Count > 0)
                            {
                                KData lastdata = xList.Last().Clone();
                                DateTime lastOpenTime = UtcToLocal(lastdata.utcDate, lastdata.iOpenTime);
                                int lastCloseTimeValue = lastdata.iCloseTime;
                                if (lastCloseTimeValue >= 240000)
                                {
                                    lastCloseTimeValue = (lastCloseTimeValue - 240000);
                                }
                                DateTime lastCloseTime = UtcToLocal(lastdata.utcDate, lastCloseTimeValue);
                                if (lastOpenTime >= lastCloseTime)
                                {
                                    lastCloseTime = lastCloseTime.AddDays(1.0);
                                }

                                // Same utcDate: the last bar's Date is kept and its high and low
                                // are folded into the tick. When bEnableFirstTradePrice is set,
                                // the open is forced to lFirstTradePrice. The result then replaces
                                // the last entry of both oriList and xList; an empty oriList gets
                                // it appended instead.
                                if (lastdata.utcDate == nowdata.utcDate)
                                {
                                    nowdata.Date = lastdata.Date;
                                    if (lastdata.High > nowdata.High)
                                        nowdata.High = lastdata.High;
                                    if (lastdata.Low < nowdata.Low)
                                        nowdata.Low = lastdata.Low;

                                    if (bEnableFirstTradePrice)
                                    {
                                        nowdata.Open = lFirstTradePrice;
                                    }

                                    if (oriList.Count > 0)
                                    {
                                        oriList[oriList.Count - 1] = nowdata.Clone();
                                    }
                                    else
                                    {
                                        oriList.Add(nowdata.Clone());
                                    }
                                    xList[xList.Count - 1] = nowdata.Clone();
                                    // Type 0 also asks for a redraw when the cumulative volume
                                    // exceeds the visible volume maximum TC_VolumeMax, not only
                                    // when the price range is exceeded.
                                    if (nowdata.High > TC_PriceMax || nowdata.Low < TC_PriceMin ||
                                        nowdata.Volume > TC_VolumeMax)
                                        bRedraw = true;
                                }
                                else if (nowdata.utcDate >= lastdata.utcDate)
                                {
                                    SystemLogger(LogStatus.Detail, this, "Day K Change Date ---> Last Date:" + lastdata.Date.ToString() + ", Now Date : " + nowdata.Date.ToString());
                                    String log = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                        symbol,
                                        nowdata.utcDate,
                                        nowdata.utcTime,
                                        nowdata.Open,
                                        nowdata.High,
                                        nowdata.Low,
                                        nowdata.Close,
                                        nowdata.Volume,
                                        m_volume);
                                    SystemLogger(LogStatus.Detail, this, log);
                                    // A new day with no traded volume yet starts as a flat bar at
                                    // the close. For example, a close of 101 gives an open, high
                                    // and low of 101.
                                    if (nowdata.todayVolume == 0)
                                    {
                                        nowdata.Open = nowdata.Close;
                                        nowdata.High = nowdata.Close;
                                        nowdata.Low = nowdata.Close;
                                    }
                                    // A separate clone goes into each list, so oriList and xList
                                    // never share one bar object.
                                    oriList.Add(nowdata.Clone());
                                    xList.Add(nowdata.Clone());
                                    isAddData = true;
                                    bRedraw = true;
                                }
                                else
                                {
                                    // A tick older than the last bar is logged and the method
                                    // returns at once, skipping UpdateMuiltiData.
                                    SystemLogger(LogStatus.Detail, this, "Day K RealTime Tick early than last Quote, Last utcDate : " + lastdata.Date.ToString() + ", Now utcDate : " + nowdata.Date.ToString());
                                    return;
                                }
                            }
                            else
                            {
                                // With no bars yet, the first bar is appended only once historical
                                // data is ready. Before that the tick survives only in nowList.
                                SystemLogger(LogStatus.Detail, this, "First Day K Now Date : " + nowdata.Date.ToString());
                                String log = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                    symbol,
                                    nowdata.utcDate,
                                    nowdata.utcTime,
                                    nowdata.Open,
                                    nowdata.High,
                                    nowdata.Low,
                                    nowdata.Close,
                                    nowdata.Volume,
                                    m_volume);
                                SystemLogger(LogStatus.Detail, this, log);
                                if (IsKDataReady)
                                {
                                    oriList.Add(nowdata.Clone());
                                    xList.Add(nowdata.Clone());
                                    isAddData = true;
                                    bRedraw = true;
                                }
                                else
                                {
                                    SystemLogger(LogStatus.Detail, this, "RealTime-Tick KData Not Ready");
                                }

                            }

                            break;
                        }
                    case 1:
                    case 2:
                    case 3:
                        {
                            if (xList.Count > 0)
                            {
                                // Types 1 to 3 edit the last bar taken from xList and write it
                                // back below. The period keys follow the same rules as in the
                                // comparison path.
                                KData lastdata = xList.Last();
                                DateTimeFormatInfo usDtfi = DateTimeFormatInfo.CurrentInfo;
                                System.Globalization.Calendar UsCal = usDtfi.Calendar;
                                int lastWeek = 0;
                                int nowWeek = 0;

                                if (m_type == 1)
                                {
                                    ////周為主的週期用取Local週數較準
                                    DateTime ldate = new DateTime((int)lastdata.Date / 10000,(int)lastdata.Date / 100 % 100,(int)lastdata.Date % 100);
                                    lastWeek = UsCal.GetWeekOfYear(ldate, usDtfi.CalendarWeekRule, usDtfi.FirstDayOfWeek);
                                    DateTime ndate = new DateTime((int)nowdata.Date / 10000, (int)nowdata.Date / 100 % 100, (int)nowdata.Date % 100);
                                    nowWeek = UsCal.GetWeekOfYear(ndate, usDtfi.CalendarWeekRule, usDtfi.FirstDayOfWeek);
                                }
                                else if (m_type == 2)
                                {
                                    lastWeek = (int)lastdata.Date / 100;
                                    nowWeek = (int)nowdata.Date / 100;
                                }
                                else if (m_type == 3)
                                {
                                    lastWeek = (int)lastdata.Date / 10000;
                                    nowWeek = (int)nowdata.Date / 10000;
                                }


                                // When the last bar opened on the tick's date, its open is reset
                                // to the first trade price or, if that is disabled, to the tick's
                                // open. This happens before the period test, so it applies even
                                // when a new bar follows.
                                if (bEnableFirstTradePrice)
                                {
                                    if (lastdata.openDate == nowdata.Date)
                                    {
                                        lastdata.Open = lFirstTradePrice;
                                    }
                                }
                                else
                                {
                                    if (lastdata.openDate == nowdata.Date)
                                    {
                                        lastdata.Open = nowdata.Open;
                                    }
                                }
                                lastdata.Time = nowdata.Time;

                                // Same period: high, low and close move only with the tick's
                                // close, just as in the comparison path.
                                if (lastWeek == nowWeek)
                                {
                                    nowdata.Time = String.Format("{0:HH:mm}", UtcToLocal(nowdata.utcDate, itime));
                                    if (nowdata.Close > lastdata.High)
                                        lastdata.High = nowdata.Close;
                                    if (nowdata.Close < lastdata.Low)
                                        lastdata.Low = nowdata.Close;
                                    lastdata.Close = nowdata.Close;

                                    //由于Day模式的Volume计算与Week/Month模式的Volume计算不同，故加此判断
                                    if (lastdata.utcDate != nowdata.utcDate)
                                    {
                                        lastdata.TAVOL = 0;
                                        lastdata.utcDate = nowdata.utcDate;
                                    }
                                    lastdata.Volume = lastdata.Volume - lastdata.TAVOL + nowdata.todayVolume;
                                    lastdata.TAVOL = nowdata.todayVolume;

                                    if (realData.ImpVol > 0)
                                    {
                                        lastdata.ImpVol = realData.ImpVol;
                                        lastdata.VIX = realData.VIX;
                                        lastdata.Delta = realData.Delta;
                                        lastdata.Gamma = realData.Gamma;
                                        lastdata.Vega = realData.Vega;
                                        lastdata.Theta = realData.Theta;
                                        lastdata.Rho = realData.Rho;
                                        lastdata.CallOI = realData.CallOI;
                                        lastdata.CallVol = realData.CallVol;
                                        lastdata.PutOI = realData.PutOI;
                                        lastdata.PutVol = realData.PutVol;
                                    }

                                    xList[xList.Count - 1] = lastdata;
                                    // Here the redraw test uses the period bar's accumulated
                                    // volume, not the tick's volume.
                                    if (nowdata.High > TC_PriceMax || nowdata.Low < TC_PriceMin || lastdata.Volume > TC_VolumeMax)
                                        bRedraw = true;
                                }
                                else if (nowdata.utcDate >= lastdata.utcDate)
                                {
                                    SystemLogger(LogStatus.Detail, this, "WeekMonth K Change Date ---> Last Date:" + lastdata.Date.ToString() + " Last Week:" + lastWeek.ToString() + ", Now Date : " + nowdata.Date.ToString() + " Now Week:" + nowWeek.ToString());
                                    String log = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                        symbol,
                                        nowdata.utcDate,
                                        nowdata.utcTime,
                                        nowdata.Open,
                                        nowdata.High,
                                        nowdata.Low,
                                        nowdata.Close,
                                        nowdata.Volume,
                                        m_volume);

                                    oriList.Add(nowdata.Clone());
                                    xList.Add(nowdata.Clone());
                                    isAddData = true;
                                    bRedraw = true;
                                }
                                else
                                {
                                    // A tick older than the last bar returns at once, again
                                    // skipping UpdateMuiltiData.
                                    SystemLogger(LogStatus.Detail, this, "WeekMonth K RealTime Tick early than last Quote, Last utcDate : " + lastdata.Date.ToString() + ", Now utcDate : " + nowdata.Date.ToString());
                                    return;
                                }
                            }
                            else
                            {
                                // The first period bar follows the same readiness rule as in type
                                // 0.
                                if (IsKDataReady)
                                {
                                    oriList.Add(nowdata.Clone());
                                    xList.Add(nowdata.Clone());
                                    isAddData = true;
                                    bRedraw = true;
                                }
                                else
                                {
                                    SystemLogger(LogStatus.Detail, this, "RealTime-Tick KData Not Ready");
                                }
                            }
                            break;
                        }
                    case 4:
                        {

                            // Type 4 is delegated to setNowDataToMK with xList, and bRedraw
                            // follows its result.
                            if (setNowDataToMK(nowdata, xList, true))
                                bRedraw = true;
                            break;
                        }
                }

            }
            // Type 4 never reaches UpdateMuiltiData; every other type passes along whether this
            // tick appended a bar.
            if (m_type != 4)
                UpdateMuiltiData(isAddData);
        }

        /// <summary>
        /// Places the visible window at the right end of the data. The right edge is pulled back
        /// only by the part of m_shift beyond TC_KbarOffset. A negative m_viewDays means the whole
        /// series is shown.
        /// </summary>
        private void SetViewIndex()
        {
            // A comparison chart counts one symbol's bars; nothing changes when no symbols are loaded.
            if (m_bMultiSymbol)
            {
                if (!(this.symbolList.Count == 0))
                {
                    if (this.m_viewDays >= 0)
                    {
                        this.m_oldIndex = this.m_index;
                        // For example, with 500 bars, m_viewDays 120, m_shift 5 and TC_KbarOffset
                        // 2, the index is 500 - 120 - 3 = 377. If m_shift does not exceed the
                        // offset, nothing is subtracted.
                        this.m_index = this.oneSymbolDataCount - this.m_viewDays - ((this.m_shift > this.TC_KbarOffset) ? (this.m_shift - this.TC_KbarOffset) : 0);
                        if (this.m_index < 0)
                        {
                            this.m_index = 0;
                        }
                        this.m_count = this.m_viewDays;
                    }
                    else
                    {
                        this.m_index = 0;
                        // The bar width is recomputed only when the bar count actually changes, so
                        // repeated calls with the same data do not resize the bars.
                        if (this.m_count != this.oneSymbolDataCount)
                        {
                            this.m_count = this.oneSymbolDataCount;
                            this.SetBarWidth();
                        }
                    }
                }
                return;
            }
            if (m_viewDays >= 0)
            {
                m_oldIndex = m_index;
                // Same window rule as above, applied to KDataList. m_oldIndex keeps the previous
                // start position.
                m_index = KDataList.Count - m_viewDays - (m_shift > TC_KbarOffset ? m_shift - TC_KbarOffset : 0);
                if (m_index < 0)
                {
                    m_index = 0;
                }
                m_count = m_viewDays;
            }
            else
            {
                m_index = 0;
                if (m_count != KDataList.Count)
                {
                    m_count = KDataList.Count;
                    SetBarWidth();
                }
            }
            SystemLogger(LogStatus.Detail, this, "setViewIndexd:" + m_index.ToString() + ", count:" + KDataList.Count.ToString());

        }
        /// <summary>
        /// Rebuilds view limits from every indicator other than Background and Foundation. When
        /// isReal is false, the scale maps are emptied first. The setters only widen, so a scale
        /// could never shrink without this. When isReal is true, the changed-row list is emptied so
        /// it ends up holding only the rows this pass marks.
        /// </summary>
        private void SetViewDataList(bool isReal)
        {
            if (!isReal)
            {
                mapScaleMaxList.Clear();
                mapScaleMinList.Clear();
            }
            else
            {
                m_chgLimitList.Clear();
            }
            foreach (BaseControl control in techList)
            {
                if (!(control is Background) && !(control is Foundation))
                {
                    TC_SetViewLimit(control, isReal);
                }
            }
        }

        /// <summary>
        /// Recomputes one row's scale. The old extremes are read first, the row's entries are
        /// removed, the comparison rates are refreshed, and every indicator on that row widens the
        /// empty entries again. Removing first is what lets the scale shrink.
        /// </summary>
        public void TC_SetRowViewLimit(int irow, bool isAdd)
        {
            try
            {
                lock (mapScaleMaxList)
                {
                    double oldScaleMax = 0;
                    double oldScaleMin = 0;
                    if (!isAdd)
                    {
                        if (mapScaleMaxList.ContainsKey(irow))
                        {
                            oldScaleMax = TC_GetScaleMax(irow);
                        }
                        if (mapScaleMinList.ContainsKey(irow))
                        {
                            oldScaleMin = TC_GetScaleMin(irow);
                        }
                    }
                    mapScaleMaxList.Remove(irow);
                    mapScaleMinList.Remove(irow);
                    // Clearing the whole changed-row list means that after this call it names only
                    // this row, and only if it was marked.
                    m_chgLimitList.Clear();
                    CalViewMaxMinRateClose();
                    foreach (BaseControl control in techList)
                    {
                        if (irow == control.TC_row)
                        {
                            TC_SetViewLimit(control, isAdd);
                        }
                    }
                    // When isAdd is false, the row counts as changed only if its rebuilt scale
                    // differs from the old one. A row that had no entry before compares against
                    // the initial 0 values.
                    if (!isAdd)
                    {
                        if(oldScaleMax != TC_GetScaleMax(irow) || oldScaleMin != TC_GetScaleMin(irow))
                        {
                            m_chgLimitList.Add(irow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Widens one indicator's row scale to fit its visible values. An indicator whose view
        /// range is 0..0, and an empty KDataList, leave the scale untouched. When isAdd is set, the
        /// row is also queued in m_chgLimitList for redrawing.
        /// </summary>
        public void TC_SetViewLimit(BaseControl tech, bool isAdd)
        {
            if (tech.TC_viewMax == 0 && tech.TC_viewMin == 0)
            {
                return;
            }
            if (KDataList.Count < 1)
            {
                return;
            }
            if (isAdd && !m_chgLimitList.Contains(tech.TC_row))
            {
                m_chgLimitList.Add(tech.TC_row);
            }
            // A comparison chart's scale is the visible rate range (closes rebased to 100),
            // padded by 0.5 on each side so the extreme bars do not touch the chart edge.
            if (m_bMultiSymbol)
            {
                TC_SetScaleMax(tech.TC_row, this.maxVisibleRateClose + 0.5);
                TC_SetScaleMin(tech.TC_row, this.minVisibleRateClose - 0.5);
                return;
            }
            // The HV indicator of a TC.O. option in the lDayTrend binding keeps its row's existing
            // scale.
            if ((this.m_symbol.IndexOf("TC.O.") >= 0) && (this.m_GlogbalBindingName == "lDayTrend") && (tech.GetType().Name == "HV"))
            {
                return;
            }
            // Only the top gets padding, one twentieth of the visible range. For example, viewMax
            // 110 and viewMin 90 give a pad of 1, so the scale becomes 111 to 90.
            double a = (tech.TC_viewMax - tech.TC_viewMin) / 20;
            var Max = tech.TC_viewMax + a;
            var Min = tech.TC_viewMin;

            int irow = tech.TC_row;
            // Row 1 of the lDayTrend binding keeps the first limits it receives. An entry is
            // written only if it is missing or still holds the empty sentinel, so later indicators
            // on that row cannot widen it.
            if ((m_GlogbalBindingName == "lDayTrend") && (irow == 1))
            {
                double oldScaleMax = TC_GetScaleMax(irow);
                double oldScaleMin = TC_GetScaleMin(irow);
                if (!mapScaleMaxList.ContainsKey(irow) || oldScaleMax == double.MinValue)
                    mapScaleMaxList[irow] = Max;
                if (!mapScaleMinList.ContainsKey(irow) || oldScaleMin == double.MaxValue)
                    mapScaleMinList[irow] = Min;
            }
            else
            {
                TC_SetScaleMax(irow, Max);
                TC_SetScaleMin(irow, Min);
            }
        }

        /// <summary>
        /// Recomputes the row's scale and redraws the changed rows when TC_changeViews is positive.
        /// TC_SetRowViewLimit catches its own errors, so false mostly means the redraw step threw.
        /// </summary>
        public bool TC_IsReDrawChart(int irow)
        {
            try
            {
                TC_SetRowViewLimit(irow, false);
                if (TC_changeViews > 0)
                {
                    TC_DrawChangeViews();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Acts only if the row is not already queued. TC_SetRowViewLimit then clears the list and
        /// re-adds the row only if its scale really changed.
        /// </summary>
        public void ReDrawChart(int irow)
        {
            if (!m_chgLimitList.Contains(irow))
            {
                m_chgLimitList.Add(irow);
                TC_IsReDrawChart(irow);
            }
        }

        /// <summary>
        /// Redraws the scales and indicators of queued rows on the UI dispatcher. The
        /// isDrawChangeView flag stops a second call from posting again while the flag is set. Each
        /// indicator's draw is posted to that indicator's own dispatcher and awaited, so the
        /// indicators redraw one after another.
        /// </summary>
        public void TC_DrawChangeViews()
        {
            // A comparison chart redraws every row, each with its own scale.
            if (m_bMultiSymbol)
            {
                if (!(this.isDrawChangeView || this.symbolList.Count == 0))
                {
                    this.isDrawChangeView = true;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            foreach (BaseControl baseControl in this.techList)
                            {
                                // xRow is copied into a local before the inner delegate captures
                                // it.
                                int xRow = baseControl.TC_row;
                                baseControl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        double tmax = this.TC_GetScaleMax(xRow);
                                        double tmin = this.TC_GetScaleMin(xRow);
                                        baseControl.TC_ScaleInterface.TC_DrawScale(tmax, tmin, 6);
                                        baseControl.TC_DrawTech();
                                    }
                                    catch (Exception e)
                                    {
                                        this.SystemLogger(LogStatus.Error, this, new string[]
                                        {
                                            e.StackTrace
                                        });
                                    }
                                })).Wait();
                            }
                            // The comparison path redraws every indicator, then empties the queued
                            // rows.
                            this.m_chgLimitList.Clear();
                        }
                        catch (Exception)
                        {
                            this.isDrawChangeView = false;
                        }
                    }));
                    this.isDrawChangeView = false;
                }
                return;
            }
            if (isDrawChangeView) return;
            isDrawChangeView = true;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // First pass: each changed row's background container scale is drawn, so
                        // the grid matches before the indicators on that row are redrawn.
                        foreach (int row in m_chgLimitList)
                        {
                            ValleTixContainer tcconter = TC_GetTechContainer(row);
                            try
                            {
                                double max = TC_GetScaleMax(row);
                                double min = TC_GetScaleMin(row);
                                tcconter.background.TC_ScaleInterface.TC_DrawScale(max, min, 6);
                                tcconter.background.TC_DrawTech();
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.Error, this, ex.StackTrace);
                            }
                        }
                        // Second pass: each non-background indicator on a changed row is drawn
                        // under its m_quoteData mutex. ReleaseMutex runs after the catch, so a
                        // drawing error still releases the mutex.
                        foreach (var tech in techList)
                        {
                            int irow = tech.TC_row;
                            if (m_chgLimitList.Contains(irow) && !(tech is Background))
                            {
                                tech.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    tech.m_quoteData.WaitOne();
                                    try
                                    {
                                        double max = TC_GetScaleMax(irow);
                                        double min = TC_GetScaleMin(irow);
                                        tech.TC_ScaleInterface.TC_DrawScale(max, min, 6);

                                        tech.TC_DrawTech();
                                    }
                                    catch (Exception ex)
                                    {
                                        SystemLogger(LogStatus.Error, this, ex.StackTrace);
                                    }
                                    tech.m_quoteData.ReleaseMutex();
                                })).Wait();
                            }
                        }
                        // The queue is emptied only after both passes finish. Rows added while
                        // drawing are dropped along with it.
                        m_chgLimitList.Clear();
                    }
                    catch (Exception)
                    {
                        isDrawChangeView = false;
                    }
                }));
            isDrawChangeView = false;
        }
        /// <summary>
        /// A row with no maximum returns double.MinValue. The scale setters treat this as empty,
        /// and any real value replaces it.
        /// </summary>
        public double TC_GetScaleMax(int irow)
        {
            if (mapScaleMaxList.ContainsKey(irow))
            {
                return mapScaleMaxList[irow];
            }
            else
            {
                return double.MinValue;
            }
        }
        /// <summary>
        /// A row with no minimum returns double.MaxValue, the matching empty value for the minimum
        /// side.
        /// </summary>
        public double TC_GetScaleMin(int irow)
        {
            if (mapScaleMinList.ContainsKey(irow))
            {
                return mapScaleMinList[irow];
            }
            else
            {
                return double.MaxValue;
            }
        }
        /// <summary>
        /// Widens a row's maximum: a value is stored only if the row has none or the value is
        /// larger. Called without a value in the single-symbol path, it stores double.MinValue on a
        /// row that has no entry.
        /// </summary>
        public void TC_SetScaleMax(int irow, double value = double.MinValue)
        {
            // A comparison chart with no symbols starts the row at 0; infinite values are ignored.
            if (m_bMultiSymbol)
            {
                if (this.symbolList.Count == 0)
                {
                    this.mapScaleMaxList[irow] = 0.0;
                }
                if (!double.IsInfinity(value))
                {
                    // With no symbols, the 0 written just above is replaced by any larger value,
                    // so the row's maximum ends at least at 0.
                    if (!this.mapScaleMaxList.ContainsKey(irow) || value > this.mapScaleMaxList[irow])
                    {
                        this.mapScaleMaxList[irow] = value;
                    }
                }
                return;
            }
            // Single-symbol rows accept any larger value, including infinities.
            if (!mapScaleMaxList.ContainsKey(irow) || value > mapScaleMaxList[irow])
            {
                mapScaleMaxList[irow] = value;
            }
        }
        /// <summary>
        /// Narrows a row's minimum: a value is stored only if the row has none or the value is
        /// smaller. The default double.MaxValue leaves an existing row unchanged.
        /// </summary>
        public void TC_SetScaleMin(int irow, double value = double.MaxValue)
        {
            // A comparison chart with no symbols starts the row at 0; a zero minimum is ignored.
            if (m_bMultiSymbol)
            {
                if (this.symbolList.Count == 0)
                {
                    this.mapScaleMinList[irow] = 0.0;
                }
                if (!(value == 0.0))
                {
                    if (!this.mapScaleMinList.ContainsKey(irow) || value < this.mapScaleMinList[irow])
                    {
                        this.mapScaleMinList[irow] = value;
                    }
                }
                return;
            }
            if (!mapScaleMinList.ContainsKey(irow) || value < mapScaleMinList[irow])
            {
                mapScaleMinList[irow] = value;
            }
        }

        /// <summary>
        /// Tells the slider how many bars exist and how many are visible, in the form
        /// DataCount:count:viewDays. For example, 500 bars with a 120-bar view send
        /// DataCount:500:120.
        /// </summary>
        private void SendListCount()
        {
            // A comparison chart sends one symbol's bar count (its symbols share one time axis).
            if (m_bMultiSymbol)
            {
                int dataCount;
                if (this.symbolList.Count == 0)
                {
                    // A comparison chart with no symbols reports the plain KDataList count.
                    dataCount = this.KDataList.Count;
                }
                else
                {
                    dataCount = this.oneSymbolDataCount;
                }
                int viewDays = this.m_viewDays;
                string param = string.Format("DataCount:{0}:{1}", dataCount, viewDays);
                Func.SendMessage(this, MessageType.MessageBox, param, this.M_ChangeSlider);
                return;
            }
            int nCadleCount = this.KDataList.Count;
            int nViewBarCount = this.m_viewDays;
            String strMsg = string.Format("DataCount:{0}:{1}", nCadleCount, nViewBarCount);
            Func.SendMessage(this, MessageType.MessageBox, strMsg, M_ChangeSlider);
        }

        /// <summary>
        /// Runs an indicator's own data refresh while holding its m_quoteData mutex. Errors are
        /// logged, and the mutex is released after the catch either way.
        /// </summary>
        public void TC_SetTechData(BaseControl tech, bool refreshData = false)
        {
            tech.m_quoteData.WaitOne();
            try
            {
                tech.TC_SetTechData(refreshData);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
            tech.m_quoteData.ReleaseMutex();
        }
        /// <summary>
        /// Refreshes the data of every indicator except Background and Foundation on the UI
        /// dispatcher at Send priority, and waits for that to finish. The control's own m_quoteData
        /// is held around the loop, so the lock order is control first, then each indicator.
        /// </summary>
        public void SetTechData(bool refreshData)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                m_quoteData.WaitOne();
                if (techList != null)
                {
                    try
                    {
                        foreach (BaseControl tech in techList)
                        {
                            if (!(tech is Background) && !(tech is Foundation))
                            {
                                TC_SetTechData(tech, refreshData);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }
                m_quoteData.ReleaseMutex();
            })).Wait();
            // Limits are rebuilt only after all indicators have their new data. Otherwise the
            // scale maps would be sized from old values.
            SetViewDataList(false);
            if (refreshData)
            {
                // M_TechDataReady is sent only when a full refresh was requested.
                Func.SendMessage(this, MessageType.MessageBox, null, M_TechDataReady);
            }
        }

        /// <summary>
        /// Requests a redraw on the next timer tick 100 ms later instead of drawing now. The
        /// refresh and redraw flags are only ever raised here, so a later call with false does not
        /// cancel a pending request.
        /// </summary>
        public void QuoteDataDrawTechs(bool refreshData = false, bool redrawline = false)
        {
            m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
            if (m_nDrawTechsCount < 1)
            {
                m_nDrawTechsCount = 1;
            }
            if (refreshData)
            {
                m_bDrawTechsRefreshData = refreshData;
            }
            if (redrawline)
            {
                m_bDrawTechsReDrawLines = redrawline;
            }
        }
        /// <summary>
        /// Raises the same request flags as QuoteDataDrawTechs, but runs TimerDrawTechs directly so
        /// the drawing happens in this call.
        /// </summary>
        public void DrawTechs(bool refreshData, bool redrawline = false)
        {
            if (m_nDrawTechsCount < 1)
            {
                m_nDrawTechsCount = 1;
            }
            if (refreshData)
            {
                m_bDrawTechsRefreshData = refreshData;
            }
            if (redrawline)
            {
                m_bDrawTechsReDrawLines = redrawline;
            }
            TimerDrawTechs(null, null);
        }
        /// <summary>
        /// Pushes the latest tick into every indicator on the UI dispatcher without waiting. Each
        /// indicator is updated under its m_quoteData mutex, and the mutex is released after the
        /// catch even when the update throws.
        /// </summary>
        private void SetRealTimeData(bool isAdd)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                {
                    if (techList == null)
                    {
                        return;
                    }
                    foreach (var tech in techList)
                    {
                        tech.m_quoteData.WaitOne();
                        try
                        {
                            tech.TC_SetRealTimeData(isAdd);

                            bool isU = false;
                            // If the new values exceed the indicator's current scale, the row
                            // scale is widened. The background and the indicator then redraw their
                            // full scales. Otherwise only the last bar is redrawn, which is
                            // cheaper.
                            if (tech.TC_viewMax != double.MaxValue && tech.TC_viewMax > tech.TC_scaleMax)
                            {
                                TC_SetScaleMax(tech.TC_row, tech.TC_viewMax);
                                isU = true;
                            }
                            if (tech.TC_viewMin != double.MinValue && tech.TC_viewMin < tech.TC_scaleMin)
                            {
                                TC_SetScaleMin(tech.TC_row, tech.TC_viewMin);
                                isU = true;
                            }
                            if (isU)
                            {
                                ValleTixContainer temp = TC_GetTechContainer(tech.TC_row);
                                temp.background.TC_ScaleInterface.TC_DrawScale(tech.TC_scaleMax, tech.TC_scaleMin, 6);
                                temp.background.TC_DrawTech();

                                tech.TC_ScaleInterface.TC_DrawScale(tech.TC_scaleMax, tech.TC_scaleMin, 6);
                                tech.TC_DrawTech();
                            }
                            else if (m_bMultiSymbol)
                            {
                                // A comparison chart redraws the last point of each of its symbols.
                                foreach (string symbol in symbolList.ToList())
                                {
                                    // symbolList is copied with ToList before the loop, so a
                                    // change to the list during the redraw cannot break the
                                    // enumeration.
                                    tech.TC_RedrawLastBar(symbol);
                                }
                            }
                            else
                            {
                                tech.TC_RedrawLastBar();
                            }
                            // The info panel follows the newest bar only when the mouse is outside
                            // the chart and the window reaches the end. For example, ViewBarIndex
                            // 380 plus ViewBarCount 120 reaches a TotalBarCount of 500, so bar 499
                            // is shown. With the mouse inside, a pointer past the end is clamped
                            // to the last bar.
                            if (!TC_MOUSEIN && TC_ViewBarIndex + TC_ViewBarCount >= TC_TotalBarCount)
                            {
                                tech.TC_ShowInfo(TC_TotalBarCount - 1);
                            }
                            else
                            {
                                if (TC_MOUSEIN && TC_ViewBarIndex + TC_MouseIndex > TC_TotalBarCount - 1)
                                {
                                    ShowIdx = TC_TotalBarCount - 1;
                                    tech.TC_ShowInfo(ShowIdx);
                                }
                            }


                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.Error, this, ex.StackTrace);
                        }
                        tech.m_quoteData.ReleaseMutex();
                    }


                }));
        }
        /// <summary>
        /// Drops the loaded data. type 0 clears the main lists and resets realData and the first
        /// last-quote record. type 1 clears only the secondary lists. Any other type clears just
        /// KDataList. The scale maps are always cleared, and the whole list reset happens under the
        /// KDataList lock.
        /// </summary>
        private void ClearView(string symbol, int type = 0)
        {
            SystemLogger(LogStatus.Detail, this, "ClearView 清除資料:" + symbol);
            lock (KDataList)
            {
                KDataList.Clear();
                if (type == 0)
                {
                    OriDataList.Clear();
                    XDataList.Clear();
                    KDataList.Clear();
                    todayDataList.Clear();
                    realData = new KData();
                    // realData starts again with utcTime -1 rather than the default value of a new
                    // KData.
                    realData.utcTime = -1;
                    m_LastQuote1 = new KData();
                }
                else if (type == 1)
                {
                    OriDataList2.Clear();
                    XDataList2.Clear();
                    todayDataList2.Clear();
                    m_LastQuote2 = new KData();
                }
                mapScaleMaxList.Clear();
                mapScaleMinList.Clear();
            }
            m_symbolMonth = "";
            max_volume = long.MinValue;
            min_volume = 0;
            // Each indicator's clear is posted to its own dispatcher and not awaited. This method
            // can therefore return before the indicators are empty, and code that reloads data
            // right after it runs ahead of those clears.
            Parallel.ForEach(techList, tech =>
            {
                tech.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                tech.m_quoteData.WaitOne();
                                try
                                {
                                    tech.TC_ClearView();
                                }
                                catch (Exception ex)
                                {
                                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                                }
                                tech.m_quoteData.ReleaseMutex();
                            }));
            });
            if (timeLine != null)
            {
                timeLine.TC_ClearView();
            }
            SystemLogger(LogStatus.Detail, this, "ClearView 清除資料-End");
        }
        /// <summary>
        /// Unsubscribes a symbol on the UI dispatcher at Send priority without waiting for the
        /// result. type 0 also clears today's lists and drops the real-time and Greeks
        /// subscriptions. The historical-data unsubscription runs for every type.
        /// </summary>
        private void CancelOrder(string symbol, string stime, string etime, int type = 0)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                try
                {
                    SystemLogger(LogStatus.Detail, this, m_Name + ":CancelOrder Begin : " + symbol + "-" + stime + "~" + etime + "type=" + type);
                    string rc = "";
                    DataParameters oGreek = new DataParameters();
                    // Symbols containing ".O." get SecurityType 3 and drop their Greeks directly.
                    // Other symbols drop Greeks only when the feed reports them as an underlying.
                    if (symbol.IndexOf(".O.") >= 0)
                    {
                        oGreek.SecurityType = 3;
                    }
                    else
                    {
                        oGreek.SecurityType = 9;
                    }
                    oGreek.Symbol = symbol;
                    if (type == 0)
                    {
                        todayDataList.Clear();
                        todayDataList2.Clear();
                        SystemLogger(LogStatus.Detail, this, "UnSub:" + symbol);
                        rc = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                        if (rc != null)
                        {
                            SystemLogger(LogStatus.Detail, this, m_Name + ":CancelOrder 取消即時訂閱:" + symbol + ", " + rc);
                            if (oGreek.SecurityType == 3)
                            {
                                oGreek.GreeksType = TC_GreeksType;
                                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, TC_GreeksType);
                            }
                            else
                            {
                                if (oGreek.SecurityType != 1)
                                {
                                    if (QuoteAPI.isUnderlying(symbol) == 1)
                                    {
                                        oGreek.GreeksType = TC_GreeksType;
                                        TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, TC_GreeksType);
                                    }
                                }
                            }
                        }
                    }

                    // An empty time string becomes 0. A non-numeric one makes int.Parse throw,
                    // which the catch logs before clearing IsOrderDataIng.
                    if (stime == "")
                    {
                        oGreek.StartTime = 0;
                    }
                    else
                    {
                        oGreek.StartTime = int.Parse(stime);
                    }
                    if (etime == "")
                    {
                        oGreek.EndTime = 0;
                    }
                    else
                    {
                        oGreek.EndTime = int.Parse(etime);
                    }
                    SystemLogger(LogStatus.Detail, this, m_Name + ":CancelOrder 取消回補訂閱:" + symbol + "-" + stime + "~" + etime);
                    // With no end time and a non-zero m_type, the subscription is dropped by type
                    // through UnsubQuoteEx. Otherwise UnsubQuote is called with 4 for m_type 4 and
                    // with 5 for every other type.
                    if (oGreek.EndTime == 0 && m_type != 0)
                    {
                        rc = QuoteAPI.UnsubQuoteEx(symbol, m_type);
                    }
                    else
                    {
                        if (m_type == 4)
                        {
                            rc = QuoteAPI.UnsubQuote(4, oGreek);
                        }
                        else
                        {
                            rc = QuoteAPI.UnsubQuote(5, oGreek);
                        }
                    }
                    SystemLogger(LogStatus.Detail, this, m_Name + ":CancelOrder End : " + symbol + "-" + stime + "~" + etime + "type=" + type);
                }
                catch (Exception ex)
                {
                    IsOrderDataIng = false;
                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
                // FinishRecoverData is sent after the try, so listeners get it even when
                // unsubscribing failed.
                Func.SendMessage(this, MessageType.MessageBox, "FinishRecoverData", TC_StatusChange);
            }));
        }

        /// <summary>
        /// Subscribes a symbol only while the quote API is connected, symbol lookup has updated and
        /// the control is not closing; otherwise it does nothing. The work runs on a new thread so
        /// the caller is not blocked, and any error there is only logged.
        /// </summary>
        private void RegistOrder(string symbol, string stime, string etime, int type)
        {
            if (this.isQuoteApiConnected && this.isOnSymbolLookupUpdate && !isCloseing)
            {
                Thread aa = new Thread(new ThreadStart(() =>
                {
                  try
                  {
                    SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder Begin :" + symbol + "-" + stime + "~" + etime + ", type:" + type);
                    string rc = "";
                    DataParameters oGreek = new DataParameters();
                    if (symbol.IndexOf(".O.") >= 0)
                    {
                        oGreek.SecurityType = 3;
                    }
                    else
                    {
                        oGreek.SecurityType = 9;
                    }
                    oGreek.Symbol = symbol;
                    oGreek.IntervalValue = 1;

                    string[] symbols;
                    // Underlying symbols are split on "##" and the last part is dropped. "A##B##C"
                    // becomes Symbol "A##B" with IsUnderlying 1. "A##B" becomes Symbol "A", and
                    // IsUnderlying is not set here.
                    if (QuoteAPI.isUnderlying(symbol) == 1)
                    {
                        symbols = Regex.Split(symbol, "##");
                        oGreek.Symbol = symbols[0];

                        if (symbols.Length > 2)
                        {
                            for (int i = 1; i < symbols.Length - 1; i++)
                                oGreek.Symbol = oGreek.Symbol + "##" + symbols[i];
                            oGreek.IsUnderlying = 1;
                        }
                    }
                    else
                    {
                        oGreek.IsUnderlying = 0;
                    }
                    if (stime == "")
                    {
                        oGreek.StartTime = 0;
                    }
                    else
                    {
                        oGreek.StartTime = int.Parse(stime);
                    }
                    if (etime == "")
                    {
                        oGreek.EndTime = 0;
                    }
                    else
                    {
                        oGreek.EndTime = int.Parse(etime);
                    }
                    // Symbols that isTSymbol reports as 1 skip every subscription and only log the
                    // start and end.
                    if (this.QuoteAPI.isTSymbol(symbol) != 1)
                    {
                        // type 0 subscribes to real-time quotes first. Greeks are subscribed only
                        // for symbols that are not split underlyings. When the option contract
                        // lookup succeeds, the Greeks are seeded once from the current calculated
                        // value before the subscription.
                        if (type == 0)
                        {
                            rc = this.QuoteAPI.SubQuote(1, oGreek);
                            SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder 訂閱:" + symbol + ", " + rc); 
                            if (QuoteAPI.isUnderlying(symbol) == 1)
                            {

                                if (oGreek.IsUnderlying == 1)
                                {
                                }
                                else
                                {
                                     
                                    oGreek.GreeksType = this.TC_GreeksType;

                                    if (this.QuoteAPI.GetOpionContract(symbol, rc, this.TC_GreeksType) == 0)
                                    {
                                        string symbolsub1 = rc;
                                        QuoteAPI.isTSymbol(symbol);
                                        string body = this.QuoteAPI.GetOpionCalcValue(symbol, oGreek.GreeksType);
                                        SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder GetOpionCalcValue:" + symbol + "\t" + symbolsub1);
                                        SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder GetOpionCalcValue:" + symbol + "\t" + body);
                                        if (body != null)
                                        {
                                            GreeksValueCalc(symbol, "2021-01-01", symbolsub1, this.TC_GreeksType, body);

                                        }
                                    }

                                    SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder 訂閱:" + symbol + ", " + rc + "-End");  
                                    rc = this.QuoteAPI.SubGreeks(oGreek);
                                    SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder 訂閱Greeks:" + symbol + ", " + rc);

                                }
                            }
                            else
                            {
                                // Non-underlying symbols subscribe to Greeks only when
                                // GetSymbolType does not return 1.
                                if (this.QuoteAPI.isUnderlying(symbol) == 0 && QuoteAPI.GetSymbolType(symbol) != 1)
                                {
                                    oGreek.GreeksType = this.TC_GreeksType;
                                    rc = this.QuoteAPI.SubGreeks(oGreek);
                                    SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrderGreeks: " + symbol + rc);
                                }
                            }
                        }

                        // Historical data is always requested last, with 4 for type 4 and with 5
                        // for every other type.
                        if (type == 4)
                        {
                            rc = this.QuoteAPI.SubQuote(4, oGreek);
                        }
                        else
                        {
                            rc = this.QuoteAPI.SubQuote(5, oGreek);
                        }
                        SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder 訂閱: " + symbol + rc);
                    }
                    SystemLogger(LogStatus.Detail, this, m_Name + ":RegistOrder End :" + symbol + "-" + stime + "~" + etime + ", type:" + type);
                  }
                  catch (Exception ex)
                  {
                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                  }
                }));
                aa.Start();
            }
        }

        /// <summary>
        /// Rebuilds and redraws the whole view at Background priority, after pending
        /// higher-priority work. SetViewIndex runs first so every later step sees the new m_index
        /// and m_count. SetTechData rebuilds the scales before DrawTechs draws with them.
        /// </summary>
        public void ReDrawView()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                DrawTechs(true, true);
            }));
        }
    }
}
