/*
 * This part of MultiMainControl queues quote subscriptions and back-fill jobs, reacts to slider
 * and mouse movement, and turns instrument metadata into session-time tables and a tick format.
 * RegistOrder posts to the dispatcher and enqueues a job. It then either runs DoQuoteAPIJob at
 * once or registers this control to wait, coordinated through m_nRecoveringHashCode and
 * m_listRecoveringHashCode under one lock. TC_SetSlider stores the shift and width through
 * setSlider, then recomputes and redraws the tech data. TC_ShowInfo feeds mouse indexes into
 * mouseMoveCollection, which the endless getTechInfo loop drains and forwards to each tech view's
 * dispatcher. TC_GetSymbolInfo rebuilds mapSpecificOCT, the open/close time lists and the tick
 * string for a symbol.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using I4Framework;
using I4Framework.Define;
using GarviRex;
using MelneTec.ValleTix.Components;
using MelneTec.ValleTix.Components.Base;
using MelneTec.ValleTix.Helper;
using MelneTec.ValleTix.Interface;
using MelneTec.ValleTix.Model;
using MelneTec.ValleTix.Object;

namespace MelneTec.ValleTix.Controller
{
    public partial class MultiMainControl : System.Windows.Controls.UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Subscribes the symbol's live quotes and queues a back-fill job for the stime~etime
        /// range; type 4 selects minute K (KDataM), any other value daily K (KDataD). Does nothing
        /// unless the quote API is connected, symbol lookup has updated and the control is not
        /// closing. All of the work runs later on the UI dispatcher.
        /// </summary>
        private void RegistOrder(string symbol, string stime, string etime, int type)
        {
            //長時間斷線reconnect搶先訂閱,以免連線時同時訂閱與取消訂閱造成錯誤
            //在OnSymbolLookupUpdate訂閱即時資訊
            if (isQuoteApiConnected == true && isOnSymbolLookupUpdate == true && isCloseing == false)
            {
                // Send is the highest dispatcher priority, so this runs ahead of queued rendering
                // and input work. Exceptions inside are logged by the catch below and do not
                // escape the dispatcher.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
                {
                    try
                    {
                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 訂閱即時資料:" + symbol + ", sTime:" + stime + ", eTime:" + etime);

                        DataParameters dataParameters = new DataParameters();
                        if (symbol.IndexOf(".O.") != -1)
                            dataParameters.SecurityType = 3; //證券選擇權類型
                        else
                            dataParameters.SecurityType = 9; //一般證券類型
                        dataParameters.Symbol = symbol;

                        // The live subscription is issued before stime and etime are parsed, so a
                        // non-numeric range still subscribes but then jumps to the catch without
                        // queuing any job.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)QuoteSubType.SYMBOL, symbol);

                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 訂閱即時資料 End");
                        dataParameters.StartTime = int.Parse(stime);
                        dataParameters.EndTime = int.Parse(etime);
                        //依據日K, 分K類別進行訂閱與回補
                        //此section用來定義此次動作所要做的事情, JobType一定是:SubQuote, 接著依據DataType來訂閱, 並把Job加到queue裡

                        if (type == 4)
                        {//分時日K

                            QuoteAPIJob quoteAPIJob = new QuoteAPIJob();
                            quoteAPIJob.JobType = QuoteAPIJobType.SubQuote;
                            quoteAPIJob.DataType = DataType.KDataM;
                            quoteAPIJob.DataParameters = dataParameters;
                            // The key joins prefix, symbol and both integers with no separator:
                            // symbol "A" with start 100 and end 200 gives "MKA100200".
                            this.subQuoteKey = String.Concat("MK", symbol, dataParameters.StartTime, dataParameters.EndTime);

                            SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 分K 訂閱回補資料:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                            // The job is queued whichever branch follows; the lock only decides
                            // whether this control processes the queue now or waits for the timer.
                            m_qQuoteAPIJob.Enqueue(quoteAPIJob);
                            lock (m_listRecoveringHashCode)
                            {
                                // Zero means no control owns the back-fill, and a control that
                                // already owns it may run again. Ownership is tracked by this
                                // control's hash code.
                                if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == this.GetHashCode())
                                {
                                    SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder MinK Start DoQuoteAPIJob:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                                    m_nRecoveringHashCode = this.GetHashCode();
                                    //兩個線程都會把此Timer啟用, 導致剛開始數個小時就完成Timer的工作
                                    if (m_timerRecoverData.IsEnabled == true)
                                        m_timerRecoverData.Stop();
                                    // Runs the queue directly while still holding the lock on
                                    // m_listRecoveringHashCode.
                                    DoQuoteAPIJob();
                                }
                                else
                                {
                                    // The Contains check keeps each waiting control in the list
                                    // only once, so repeated requests while another control owns
                                    // the back-fill add no duplicates; the timer is started only
                                    // if it is idle.
                                    if (!m_listRecoveringHashCode.Contains(this.GetHashCode()))
                                    {
                                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder MinK Wait DoQuoteAPIJob:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                                        m_listRecoveringHashCode.Add(this.GetHashCode());
                                        SystemLogger(LogStatus.WARNING, this, "m_listRecoveringHashCode Add, " + m_listRecoveringHashCode.Count + " Code inside");
                                        if (m_timerRecoverData.IsEnabled == false)
                                            m_timerRecoverData.Start();
                                    }
                                }
                            }
                        }
                        else
                        {//日K
                            QuoteAPIJob quoteAPIJob = new QuoteAPIJob();
                            quoteAPIJob.JobType = QuoteAPIJobType.SubQuote;
                            quoteAPIJob.DataType = DataType.KDataD;
                            quoteAPIJob.DataParameters = dataParameters;
                            // Same key layout as the minute branch but with a "DK" prefix, e.g.
                            // "DKA100200".
                            this.subQuoteKey = String.Concat("DK", symbol, dataParameters.StartTime, dataParameters.EndTime);

                            SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 日K 訂閱回補資料:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                            // Same ownership rule as the minute branch: run now if nobody owns the
                            // back-fill or this control does, otherwise wait once in the list.
                            m_qQuoteAPIJob.Enqueue(quoteAPIJob);
                            lock (m_listRecoveringHashCode)
                            {
                                if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == this.GetHashCode())
                                {
                                    SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder DayK Start DoQuoteAPIJob:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                                    m_nRecoveringHashCode = this.GetHashCode();
                                    //兩個線程都會把此Timer啟用, 導致剛開始數個小時就完成Timer的工作
                                    if (m_timerRecoverData.IsEnabled == true)
                                        m_timerRecoverData.Stop();
                                    DoQuoteAPIJob();
                                }
                                else
                                {
                                    if (!m_listRecoveringHashCode.Contains(this.GetHashCode()))
                                    {
                                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder DayK Wait DoQuoteAPIJob:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                                        m_listRecoveringHashCode.Add(this.GetHashCode());
                                        SystemLogger(LogStatus.WARNING, this, "m_listRecoveringHashCode Add, " + m_listRecoveringHashCode.Count + " Code inside");
                                        if (m_timerRecoverData.IsEnabled == false)
                                            m_timerRecoverData.Start();
                                    }
                                }
                            }
                        }
                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder End 回補區間:" + stime + "~" + etime);
                        // Reached only when everything above in the block ran without an
                        // exception.
                        m_stopQuoteData.Restart();
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.ERROR, this, ex.Message + " " + ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// Applies a new shift and view width. bChangeRow ends up true only when the shift is
        /// unchanged, which after the early return means only the width changed; only that case
        /// calls SendListCount. Example: shift 0→0 with views 60→120 resizes the bars and sends the
        /// list count, while shift 0→5 with views unchanged does neither.
        /// </summary>
        private void setSlider(int shift, int views)
        {          
            //不變動row且shift沒改變時不回補資料
            bool bChangeRow = true;
            if(this.m_shift != shift)
            {
                bChangeRow = false;
            }
            // Nothing to update when both values match the stored ones.
            if (m_shift == shift && m_viewDays == views)
                return;

            //不變動row且shift改變時不回補資料
            m_shift = shift;
            if (m_viewDays != views)
            {
                m_viewDays = views;
                // Bar width is recalculated only when the number of visible bars changes.
                SetBarWidth();
            }

            // The view index and the max/min range are recomputed on every accepted change,
            // whether of shift or of width.
            SetViewIndex();
            GetViewMaxMin();
            if (bChangeRow) SendListCount();
            // Real-time drawing is on only at shift 0; any other shift turns it off.
            if (m_shift == 0)
                drawRealTime = true;
            else
                drawRealTime = false;
        }
        /// <summary>
        /// Public entry for slider changes. The redraw below runs even when setSlider returned
        /// early on unchanged values, as long as K data is ready or present and the control is not
        /// a hidden docked view.
        /// </summary>
        public void TC_SetSlider(int shift, int views)
        {
            setSlider(shift, views);

            if (IsKDataReady == true || KDataList.Count > 0)
            {
                bool go = true;
                // A docked control that is not visible skips recalculation and drawing.
                if (m_bDockMode && !m_bDockModeVisible)
                    go = false;

                if (go == true)
                {
                    SetTechData(false);
                    DrawTechs(false, false, null);
                }
            }
        }
        public void TC_ShowTimeInfo(int idx)
        {
            // Silently ignored when no time line is attached.
            if (timeLine != null)
                timeLine.TC_ShowInfo(idx);
        }
        /// <summary>
        /// Sets m_mouseIndex at once and queues the index for getTechInfo, which updates the tech
        /// views later. Ignored when no bars are in view or the index is negative.
        /// </summary>
        public void TC_ShowInfo(int idx)
        {
            if (TC_ViewBarCount <= 0 || idx < 0)
                return;

            m_mouseIndex = idx;
            mouseMoveCollection.Add(idx);
        }
        /// <summary>
        /// Endless loop that turns queued mouse indexes into info updates on the tech views. Each
        /// pass drains mouseMoveCollection and keeps only the newest index, so indexes 5, 6 and 7
        /// queued together produce a single update for 7.
        /// </summary>
        private void getTechInfo()
        {
            while (true)
            {
                int idx = 0;
                do
                {
                    idx = mouseMoveCollection.Take();
                } while (mouseMoveCollection.Count > 0);
                // Offset of the hovered bar from the first visible bar, counted from 1: idx 105
                // with TC_ViewBarIndex 100 gives 6.
                m_mouseShift = idx - TC_ViewBarIndex + 1;

                // Tech views are updated only while TC_MOUSEIN is set; otherwise the index is
                // consumed and dropped.
                if (TC_MOUSEIN)
                {
                    // Parallel.ForEach only posts the work. Each TC_ShowInfo call runs on that
                    // tech view's own dispatcher, where its exceptions are logged without stopping
                    // this loop.
                    Parallel.ForEach(techList, tech =>
                    {
                        tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                        {
                            try
                            {
                                tech.TC_ShowInfo(idx);
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                            }
                        }));
                    });
                }
                // The 20 ms pause limits how often updates are sent and lets further indexes pile
                // up to be merged on the next pass.
                Thread.Sleep(20);
            }
        }
        /// <summary>
        /// Returns the smaller of m_count and the full data list size: m_count 200 with 150 items
        /// returns 150.
        /// </summary>
        public int TC_GetViewCount()
        {
            if (m_count >= TC_DataList_All.Count)
                return TC_DataList_All.Count;
            return m_count;
        }
        /// <summary>
        /// Converts an eight-character yyyyMMdd string to a display date. Type 0 gives a two-digit
        /// year and type 1 a four-digit year, with month and day without leading zeros. Any other
        /// length, any other type or a parse failure returns an empty string, and failures are
        /// logged. Formatting uses the current culture, whose date separator replaces each '/'.
        /// </summary>
        public static string TC_GetTimeFormat(string yyyyMMdd, int type = 0)
        {
            if (yyyyMMdd.Length != 8)
                return "";

            string timeFormat = "";
            try
            {
                DateTime parsedDT = DateTime.ParseExact(yyyyMMdd, "yyyyMMdd", null);
                if (type == 0)
                    timeFormat = string.Format("{0:yy/M/d}", parsedDT);
                else if (type == 1)
                    timeFormat = string.Format("{0:yyyy/M/d}", parsedDT);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, "MainCtrl", err.StackTrace);
            }
            return timeFormat;
        }
        /// <summary>
        /// Integer division by 10,000,000,000 truncates toward zero: 25,000,000,000 gives "2", and
        /// any value whose magnitude is below the divisor gives "0".
        /// </summary>
        public string TC_ValueFormat(long lval)
        {
            return (lval / 10000000000).ToString();
        }
        /// <summary>
        /// Parses sprice as a long and scales it down by the same 10,000,000,000 divisor with
        /// truncation. long.Parse throws on empty, non-numeric or out-of-range text, and nothing
        /// here catches it.
        /// </summary>
        public long TC_TradeFormat(string sprice, string symbol = "")
        {
            long trade_value = 0;

            trade_value = long.Parse(sprice) / 10000000000;
            return trade_value;
        }
        public void TC_GetSymbolInfo(string symbol)
        {
            TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            Numerator = Convert.ToInt32(instrumentInfo.Numerator);

            // TryParse leaves 0 when the text does not parse, so m_contract and m_tick become 0
            // rather than throwing.
            double.TryParse(instrumentInfo.PointValue, out m_contract);
            double.TryParse(instrumentInfo.TickSize, out m_tick);
            // Tick size is scaled by Numerator: a tick of 0.25 with Numerator 4 becomes 1.
            m_tick *= Numerator;

            m_openclose = instrumentInfo.TradableTime;
            m_NewFormatOCT = instrumentInfo.NewFormatOCT;
            m_SpecificOCT = instrumentInfo.SpecificOCT;

            // mapSpecificOCT is rebuilt from scratch on each call, so the merging below only
            // combines entries from this symbol's string.
            mapSpecificOCT.Clear();
            SystemLogger(LogStatus.WARNING, this, symbol + "-SpecificOCT:" + m_SpecificOCT);
            if (!string.IsNullOrWhiteSpace(m_SpecificOCT))
            {
                
                // Entries are separated by '|', and each must read key:times. The times are split
                // on '-' and ',' into HHmm values taken as open/close pairs. Only the text between
                // the first and second ':' is used.
                string[] specificSplitArray = m_SpecificOCT.Split('|');
                for (int i = 0; i < specificSplitArray.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(specificSplitArray[i]))
                    {
                        string[] subSpecificSplitArray = specificSplitArray[i].Split(':');
                        if (subSpecificSplitArray.Length > 1 && (!string.IsNullOrWhiteSpace(subSpecificSplitArray[0]) && !string.IsNullOrWhiteSpace(subSpecificSplitArray[1])))
                        {
                            char[] trimChar = { '-', ','};
                            string[] subSpecificSplitArrayWithoutT = subSpecificSplitArray[1].Split(trimChar);
                            if (subSpecificSplitArrayWithoutT.Length > 1 && (!string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[0]) && !string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[1])))
                            {
                                string key = subSpecificSplitArray[0];
                                bool isOverNightSpecific = false;
                                // The pair scan runs only for an even number of time values. With
                                // an odd count the loop body never executes, and the entry falls
                                // through to the plain merge below.
                                for (int j = 0; j < subSpecificSplitArrayWithoutT.Length && (subSpecificSplitArrayWithoutT.Length % 2 == 0); j += 2)
                                {
                                    // Each time converts HHmm to an HHmmss integer: "1730" gives
                                    // 17*10000 + 30*100 = 173000. int.Parse failures here are not
                                    // caught and leave TC_GetSymbolInfo.
                                    if (!string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[j]) && !string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[j + 1]))
                                    {
                                        //Specific opneTime
                                        int ot = int.Parse(subSpecificSplitArrayWithoutT[j].Substring(0, 2)) * 10000 + int.Parse(subSpecificSplitArrayWithoutT[j].Substring(2)) * 100;
                                        //Specific closeTime
                                        int ct = int.Parse(subSpecificSplitArrayWithoutT[j + 1].Substring(0, 2)) * 10000 + int.Parse(subSpecificSplitArrayWithoutT[j + 1].Substring(2)) * 100;
                                        //Specific openTime > Specific closeTime && Specific closeTime > Maximun CloseTime
                                        if(ot > ct && ct > 160000)
                                        {
                                            // A pair counts as overnight when its open exceeds its
                                            // close and the close is above 160000: open 1800 and
                                            // close 1700 give 180000 > 170000 > 160000.
                                            isOverNightSpecific = true;
                                        }

                                    }
                                }
                                // An overnight pair splits the entry in two. The pairs before it,
                                // plus its open to "2400", stay under key, while "0000" to its
                                // close goes under a second key computed with UtcToLocal from key
                                // and the close time. The scan stops at the first overnight pair,
                                // so later pairs in that entry are not stored.
                                if (isOverNightSpecific)
                                {
                                    List<string> oneDataOpenCloseSpecificArrayList = new List<string>();
                                    List<string> otherDataOpenCloseSpecificArrayList = new List<string>();
                                    string otherKey = "";
                                    for (int j = 0; j < subSpecificSplitArrayWithoutT.Length; j += 2)
                                    {
                                        if (!string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[j]) && !string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[j + 1]))
                                        {
                                            //Specific opneTime
                                            int ot = int.Parse(subSpecificSplitArrayWithoutT[j].Substring(0, 2)) * 10000 + int.Parse(subSpecificSplitArrayWithoutT[j].Substring(2)) * 100;
                                            //Specific closeTime
                                            int ct = int.Parse(subSpecificSplitArrayWithoutT[j + 1].Substring(0, 2)) * 10000 + int.Parse(subSpecificSplitArrayWithoutT[j + 1].Substring(2)) * 100;
                                            //Specific openTime > Specific closeTime && Specific closeTime > Maximun CloseTime
                                            if (ot > ct && ct > 160000)
                                            {

                                                oneDataOpenCloseSpecificArrayList.Add(subSpecificSplitArrayWithoutT[j]);
                                                //end Time 24
                                                oneDataOpenCloseSpecificArrayList.Add("2400");

                                                otherDataOpenCloseSpecificArrayList.Add("0000");
                                                otherDataOpenCloseSpecificArrayList.Add(subSpecificSplitArrayWithoutT[j + 1]);
                                                int closeTimeInsert = ct;
                                                // A close of 240000 or more is brought back within
                                                // one day before conversion, and the day is added
                                                // back afterwards: ct 253000 converts with 13000 and
                                                // then moves one day forward.
                                                if (closeTimeInsert >= 240000)
                                                {
                                                    closeTimeInsert -= 240000;
                                                }
                                                DateTime openDateTime = UtcToLocal(int.Parse(key), closeTimeInsert);
                                                if (ct >= 240000)
                                                {
                                                    openDateTime = openDateTime.AddDays(1);
                                                }
                                                // otherKey is the converted date in yyyyMMdd form.
                                                otherKey = string.Format("{0:yyyyMMdd}", openDateTime);
                                                break;
                                            }
                                            oneDataOpenCloseSpecificArrayList.Add(subSpecificSplitArrayWithoutT[j]);
                                            oneDataOpenCloseSpecificArrayList.Add(subSpecificSplitArrayWithoutT[j + 1]);
                                        }
                                    }
                                    try
                                    {

                                        if (!string.IsNullOrWhiteSpace(key) && oneDataOpenCloseSpecificArrayList.Count > 0)
                                        {
                                            // Both results are assigned by index, so they replace
                                            // anything already stored under those keys.
                                            string[] itemResult = (string[])oneDataOpenCloseSpecificArrayList.ToArray().Clone();
                                            mapSpecificOCT[key] = itemResult;
                                        }

                                        if (!string.IsNullOrWhiteSpace(otherKey) && otherDataOpenCloseSpecificArrayList.Count > 0)
                                        {
                                            string[] itemResult = (string[])otherDataOpenCloseSpecificArrayList.ToArray().Clone();
                                            mapSpecificOCT[otherKey] = itemResult;
                                        }
                                    }catch(Exception ex) {
                                        SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                                    }
                                    
                                }
                                else
                                {
                                    // Without an overnight pair, the raw time strings are appended
                                    // to any times already stored for the same key, so a key
                                    // repeated in the string keeps the pairs of every occurrence.
                                    if (mapSpecificOCT.ContainsKey(key))
                                    {
                                        mapSpecificOCT[key] = mapSpecificOCT[key].Concat(subSpecificSplitArrayWithoutT).ToArray();
                                    }
                                    else
                                    {
                                        mapSpecificOCT.Add(key, subSpecificSplitArrayWithoutT);
                                    }
                                }
                                
                            }
                        }
                        
                    }
                }
            }

            SystemLogger(LogStatus.WARNING, this, symbol + "-OpenCloseTime:" + m_openclose);

            //時間的呈現方式
            lock (m_iOpenTimeList)
            {
                // Session state is reset under the lock on m_iOpenTimeList before the time lists
                // for this symbol are rebuilt.
                m_sGmtDate = "";
                m_bNewFormatOCT = false;
                m_iNewFormatOCT = 0;
                this.todayDataList.Clear();

                //symbolForiOpeniCloseTimeList 對應到 m_iOpenTimeList與m_iCloseTimeList 
                //只要symbolForiOpeniCloseTimeList數量大於等於m_iOpenTimeList,就移除相同symbol的項目

                if (symbolForiOpeniCloseTimeList.Count >= m_iOpenTimeList.Count())
                {
                    // Removes the first position whose entry in symbolForiOpeniCloseTimeList
                    // equals symbol, from both the open and the close list.
                    for (int i = 0; i < m_iOpenTimeList.Count(); i++)
                    {
                        if (symbol == symbolForiOpeniCloseTimeList[i])
                        {
                            m_iOpenTimeList.RemoveAt(i);
                            m_iCloseTimeList.RemoveAt(i);
                            break;
                        }
                    }
                }

                // A new empty list is appended to each of the four lists, and everything parsed
                // below goes into these Last() entries.
                m_iOpenTimeList.Add(new List<int>());
                m_iCloseTimeList.Add(new List<int>());
                m_iOpenTimeSpeList.Add(new List<int>());
                m_iCloseTimeSpeList.Add(new List<int>());

                if (String.IsNullOrWhiteSpace(m_NewFormatOCT))
                {
                    // Legacy format: ';'-separated HH:mm~HH:mm ranges. Characters 0-1 are the
                    // hours and everything from index 3 is the minutes, so "08:45~13:45" gives
                    // open 84500 and close 134500. Items without exactly one '~' are skipped.
                    string[] time = m_openclose.Split(';');
                    foreach (string item in time)
                    {
                        string[] itemSplit = item.Split('~');
                        if (itemSplit.Length == 2)
                        {
                            int openTime = int.Parse(itemSplit[0].Substring(0, 2)) * 10000 + int.Parse(itemSplit[0].Substring(3)) * 100;
                            m_iOpenTimeList.Last().Add(openTime);

                            int closeTime = int.Parse(itemSplit[1].Substring(0, 2)) * 10000 + int.Parse(itemSplit[1].Substring(3)) * 100;
                            m_iCloseTimeList.Last().Add(closeTime);
                        }
                    }
                }
                else
                {
                    // New format is normal|special:day. Anything other than exactly two '|' parts
                    // leaves this symbol's new lists empty.
                    string[] OCT_Split = m_NewFormatOCT.Split('|');
                    if (OCT_Split.Length == 2)
                    {
                        string[] timeNormal = OCT_Split[0].Split(';');
                        foreach (string item in timeNormal)
                        {
                            string[] itemSplit = item.Split('~');
                            if (itemSplit.Length == 2)
                            {
                                int openTime = int.Parse(itemSplit[0].Substring(0, 2)) * 10000 + int.Parse(itemSplit[0].Substring(3)) * 100;
                                m_iOpenTimeList.Last().Add(openTime);

                                int closeTime = int.Parse(itemSplit[1].Substring(0, 2)) * 10000 + int.Parse(itemSplit[1].Substring(3)) * 100;
                                m_iCloseTimeList.Last().Add(closeTime);
                            }
                        }

                        string[] isSpeSplit = OCT_Split[1].Split(':');
                        // The special part is used only when it has exactly one ':' and a
                        // non-blank day value, which int.Parse then reads.
                        if (isSpeSplit.Length == 2 && !string.IsNullOrWhiteSpace(isSpeSplit[1]))
                        {
                            m_bNewFormatOCT = true;
                            m_iNewFormatOCT = int.Parse(isSpeSplit[1]);

                            string[] timeSpe = isSpeSplit[0].Split(';');
                            foreach (string item in timeSpe)
                            {
                                string[] itemSplit = item.Split('~');
                                if (itemSplit.Length == 2)
                                {
                                    int openTime = int.Parse(itemSplit[0].Substring(0, 2)) * 10000 + int.Parse(itemSplit[0].Substring(3)) * 100;
                                    m_iOpenTimeSpeList.Last().Add(openTime);

                                    int closeTime = int.Parse(itemSplit[1].Substring(0, 2)) * 10000 + int.Parse(itemSplit[1].Substring(3)) * 100;
                                    m_iCloseTimeSpeList.Last().Add(closeTime);
                                }
                            }

                            // If the first special session opens at 160000 or later, the day
                            // number moves forward by one; both paths keep it within 0–6. Day 6
                            // with open 170000 becomes 0, and day 6 with open 84500 stays 6.
                            if (m_iOpenTimeSpeList.Last().Count > 0 && m_iOpenTimeSpeList.Last().First() >= 160000)
                            {
                                m_iNewFormatOCT = (m_iNewFormatOCT + 1) % 7;
                            }
                            else
                            {
                                m_iNewFormatOCT = m_iNewFormatOCT % 7;
                            }
                        }
                    }
                }
            }

            string _tick = "";
            // Ticks below 0.0001, including 0 from a failed parse, use fixed six-decimal text,
            // since double.ToString can switch to exponent form for small values such as 1E-05.
            // For example, 0.00001 becomes "0.000010".
            if (m_tick < 0.0001)
            {
                _tick = Math.Round(m_tick, 6).ToString("F6");
            }
            else
            {
                // Larger ticks use default formatting after rounding to six places: 0.25 gives
                // "0.25".
                _tick = Math.Round(m_tick, 6).ToString();
            }
            TC_setDecimalCnt(_tick);
        }
    }
}
