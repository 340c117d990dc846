using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace MelneTec.ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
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
                                // With no symbols there is nothing to align. XDataList and
                                // allDataList stay as they are in that case.
                                if (symbolList.Count == 0)
                                {
                                    return;
                                }
                                XDataList.Clear();

                                List<List<KData>> allDataListCopy = new List<List<KData>>();
                                List<KData> xlist = new List<KData>();

                                // The pending series are moved out of allDataList, which is then
                                // cleared and refilled with one aligned list per instrument. If an
                                // early return happens after this, allDataList is left empty.
                                allDataListCopy = allDataList.ToList();
                                allDataList.Clear();
                                lock (allDataListCopy)
                                {
                                    if (m_type == 4)
                                    {
                                        if (allDataListCopy.Count == 0) return;
                                        // In minute mode the shared axis spans from the earliest
                                        // to the latest dateTime across all series. Every series
                                        // is then padded out to both ends of that span.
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

                                            DateTime mdatetimeX = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                            // 總時間軸開始日 
                                            DateTime pointDateTime = this.startDt;

                                            //檢查是否需要補足開始時間軸資料
                                            if (mdatetimeX > this.startDt)
                                            {
                                                if (this.startDt != default(DateTime))
                                                {
                                                    List<KData> emptyKDataX = new List<KData>();
                                                    // Leading padding runs from the shared start time up
                                                    // to this series' first bar, one interval per step,
                                                    // with a zero close. Because it is a do-while, it
                                                    // always adds at least one bar, even when the gap is
                                                    // shorter than one interval.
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
                                                        se2.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se2.Date.ToString(), 1) + " " + se2.Time);
                                                        se2.Close = 0;

                                                        pointDateTime = pointDateTime.AddMinutes((double)this.m_minute_interval);
                                                        emptyKDataX.Add(se2.Clone());
                                                    }
                                                    while (pointDateTime < mdatetimeX);

                                                    // The same padding is prepended to the display list,
                                                    // the working list and the source copy. This keeps
                                                    // index m aligned with allDataListCopy[i] in the
                                                    // scans below.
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
                                            se1.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);
                                            // This first nonzero close is the base for every
                                            // RateClose that follows. Any bar before it stays at
                                            // zero and is never rescaled.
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
                                                    se1.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time); //計算時間
                                                    endDateTime = se1.dateTime;
                                                    // While the next bar is more than one interval after
                                                    // the last emitted time, each missing slot is filled
                                                    // with a copy of the previous source bar restamped
                                                    // to that slot. For example, with a 5-minute
                                                    // interval, bars at 09:00 and 09:20 give fillers at
                                                    // 09:05, 09:10 and 09:15.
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
                                                        tempP.dateTime = DateTime.Parse(this.TC_GetTimeFormat(tempP.Date.ToString(), 1) + " " + tempP.Time);
                                                        // Filler bars carry the previous bar's close, so
                                                        // their rate repeats that bar's level. It is scaled
                                                        // against the first traded close; for example, a
                                                        // close of 105 against a base of 100 gives 105.00.
                                                        tempP.RateClose = Math.Round((double)tempP.Close / (double)firstClose * 100, 2);
                                                        dataList.Add(tempP.Clone());
                                                    }


                                                    //來了之後在重新塞
                                                    se1.RateClose = Math.Round((double)se1.Close / (double)firstClose * 100, 2);
                                                    se1.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                                    // When a bar shares its timestamp with the last
                                                    // emitted entry, only a clone of that entry is put
                                                    // back, and the new bar is still appended, so both
                                                    // entries remain.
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

                                            XDataList.Clear();
                                            xlist.Clear();
                                            // XDataList is cleared and refilled for each
                                            // instrument. After the loop it holds only the last
                                            // instrument's bars, together with that instrument's
                                            // tail padding.
                                            XDataList.AddRange(allDataListCopy[i].ToList());
                                            xlist.AddRange(allDataListCopy[i].ToList());

                                            var s = allDataListCopy[i].Last();
                                            se1 = s.Clone();
                                            DateTime trueEndTimeX = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

                                            //分鐘填補價格
                                            if (trueEndTimeX < this.endDt)
                                            {
                                                if (this.endDt != default(DateTime))
                                                {
                                                    do
                                                    {
                                                        trueEndTimeX = trueEndTimeX.AddMinutes((double)this.m_minute_interval);

                                                        // se3 refers to the same object as se1, not a copy.
                                                        // Every appended tail bar is therefore one shared
                                                        // instance, and after the loop it holds the last
                                                        // timestamp.
                                                        KData se3 = se1;
                                                        DateTime rO_endtime = new DateTime();

                                                        rO_endtime = trueEndTimeX.ToUniversalTime();
                                                        se3.utcDate = int.Parse(rO_endtime.ToString("yyyyMMdd"));
                                                        se3.utcTime = int.Parse(rO_endtime.ToString("HHmmss"));

                                                        se3.Date = int.Parse(trueEndTimeX.ToString("yyyyMMdd"));
                                                        se3.Time = trueEndTimeX.ToString("HH:mm");
                                                        se3.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se3.Date.ToString(), 1) + " " + se3.Time);

                                                        XDataList.Add(se3);
                                                        xlist.Add(se3);
                                                    }
                                                    while (trueEndTimeX < this.endDt);
                                                }
                                            }

                                            allDataList.Add(xlist.ToList());
                                        }
                                    }
                                    else
                                    {
                                        if (allDataListCopy.Count == 0) return;

                                        // In daily mode the shared axis is built from dates only,
                                        // at midnight. This means daily padding compares day
                                        // starts, not bar times.
                                        startDt = DateTime.Parse(this.TC_GetTimeFormat(allDataListCopy.Min((List<KData> x) =>
                                        {
                                            return x.Min((KData d) => { return d.Date; });
                                        }).ToString(), 1) + " 00:00");
                                        endDt = DateTime.Parse(this.TC_GetTimeFormat(allDataListCopy.Max((List<KData> x) =>
                                        {
                                            return x.Max((KData d) => { return d.Date; });
                                        }).ToString(), 1) + " 00:00");

                                        for (int i = 0; i < allDataListCopy.Count; i++)
                                        {
                                            xlist.Clear();
                                            KData se1 = new KData();
                                            var oo = allDataListCopy[i].First();
                                            se1 = oo.Clone(); //取第一筆資料

                                            DateTime mdatetimeX = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " 00:00");

                                            // 總時間軸開始日 
                                            DateTime pointDateTime = this.startDt;

                                            //檢查是否需要補足開始時間軸資料
                                            if (mdatetimeX > this.startDt)
                                            {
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
                                                        se2.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se2.Date.ToString(), 1) + " " + se2.Time);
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
                                            se1.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);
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
                                                    se1.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time); //計算時間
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
                                                        tempP.dateTime = DateTime.Parse(this.TC_GetTimeFormat(tempP.Date.ToString(), 1) + " " + tempP.Time);
                                                        tempP.RateClose = Math.Round((double)tempP.Close / (double)firstClose * 100, 2);
                                                        dataList.Add(tempP.Clone());

                                                    }


                                                    //來了之後在重新塞
                                                    se1.RateClose = Math.Round((double)se1.Close / (double)firstClose * 100, 2);
                                                    se1.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " " + se1.Time);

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

                                            DateTime trueEndTimeX = DateTime.Parse(this.TC_GetTimeFormat(se1.Date.ToString(), 1) + " 00:00");

                                            //日線填補價格
                                            if (trueEndTimeX < this.endDt)
                                            {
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
                                                        se3.dateTime = DateTime.Parse(this.TC_GetTimeFormat(se3.Date.ToString(), 1) + " " + se3.Time);
                                                        se3.Close = 0;

                                                        XDataList.Add(se3);
                                                        xlist.Add(se3);
                                                    }
                                                    while (trueEndTimeX < this.endDt);
                                                }
                                            }
                                            // Each daily series is sorted by symbol and then time
                                            // before it is stored. The minute branch stores its
                                            // series in insertion order, without sorting.
                                            xlist = xlist.OrderBy((KData p) => p.symbol).ThenBy((KData p) => p.dateTime).ToList();
                                            allDataList.Add(xlist.ToList());
                                        }
                                    }
                                }

                                KDataList = XDataList.OrderBy((KData p) => p.symbol).ThenBy((KData p) => p.dateTime).ToList();

                                //oneSymbolData 
                                oneSymbolDataCount = allDataList.Max((List<KData> a) => { return a.Count(); });

                                //時間軸判斷
                                this.timeScaleMonthList.Clear();
                                int firstDate = 0;
                                int firstMon = 0;
                                int firstYear = 0;

                                if (KDataList.Count > 0)
                                {
                                    firstDate = KDataList[0].Date;
                                    firstMon = KDataList[0].Date / 100;
                                    firstYear = firstMon / 100;
                                }

                                // These are the distinct (date, UTC time) pairs in time order. In
                                // daily mode a month mark is an index into this list, not into
                                // KDataList.
                                var newKDataList = KDataList.OrderBy((KData p) => p.Date).ThenBy((KData p) => p.utcTime).Select((KData p) => new Tuple<int, int>(p.Date, p.utcTime)).Distinct().ToList();

                                if (m_type == 4)
                                {
                                    //分線
                                    for (int s = 1; s < KDataList.Count; s++)
                                    {
                                        var data = KDataList[s];
                                        int nextDate = data.Date;
                                        // In minute mode a date change always adds a mark. When
                                        // the date changes, no hour check is made for that bar.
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
                                                // This converts HHmmss to minutes since midnight. A
                                                // mark is added only on whole UTC hours, and only
                                                // for intervals of 10 minutes or less; for example,
                                                // 093000 gives 570 minutes, which is not on the
                                                // hour.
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
                                        int nextDate = newKDataList[s].Item1 / 100;
                                        // A month change adds a mark. A year change adds the same
                                        // index again, so year boundaries appear twice in the
                                        // list.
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
        /// Combines two instruments' bars into one. Volumes are summed, times come from data1, and
        /// prices come from the formula applied to the values scaled by m_NumVal1 and m_NumVal2.
        /// </summary>
        private KData setMuiltiData(KData data1, KData data2)
        {
            KData New_Data = new KData();

            New_Data.utcDate = data1.utcDate;
            New_Data.utcTime = data1.utcTime;
            New_Data.Date = data1.Date;
            New_Data.Time = data1.Time;
            New_Data.Volume = data1.Volume + data2.Volume;
            New_Data.todayVolume = data1.todayVolume + data2.todayVolume;
            New_Data.UnchVolume = data1.UnchVolume + data2.UnchVolume;

            // When sRealDecimal is blank, Open, High, Low and Close stay at their defaults. Only
            // the volume and time fields are set in that case.
            if (!string.IsNullOrWhiteSpace(sRealDecimal))
            {
                string myfml = Formula;
                // This counts the digits after the decimal point; for example, "0.01" gives 2. If
                // there is no point, or the point is past the second character, the count falls
                // back to 1.
                int decDigits = this.sRealDecimal.Length - this.sRealDecimal.IndexOf(".") - 1;
                if (decDigits < this.sRealDecimal.Length - 2)
                {
                    decDigits = 1;
                }
                
                // The rounding digits apply before the cast to long, so any fractional part left
                // after rounding is truncated.
                New_Data.Open = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.Open * 1.0), (m_NumVal2 * data2.Open * 1.0)), decDigits, MidpointRounding.AwayFromZero);
                New_Data.High = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.High * 1.0), (m_NumVal2 * data2.High * 1.0)), decDigits, MidpointRounding.AwayFromZero);
                New_Data.Low = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.Low * 1.0), (m_NumVal2 * data2.Low * 1.0)), decDigits, MidpointRounding.AwayFromZero);
                New_Data.Close = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.Close * 1.0), (m_NumVal2 * data2.Close * 1.0)), decDigits, MidpointRounding.AwayFromZero);
            }

            // These checks force High to be at least Open, Close and Low, and Low to be at most
            // Open, Close and High. They run in this order because the formula can invert the
            // bar's extremes.
            if (New_Data.High < New_Data.Open)
                New_Data.High = New_Data.Open;
            if (New_Data.High < New_Data.Close)
                New_Data.High = New_Data.Close;
            if (New_Data.High < New_Data.Low)
                New_Data.High = New_Data.Low;

            if (New_Data.Low > New_Data.Open)
                New_Data.Low = New_Data.Open;
            if (New_Data.Low > New_Data.Close)
                New_Data.Low = New_Data.Close;
            if (New_Data.Low > New_Data.High)
                New_Data.Low = New_Data.High;

            return New_Data;
        }
    }
}
