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
using static I4Framework.Define;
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
        /// Queues a subscribe-and-backfill job for the given range; only one control drives the
        /// shared job queue at a time, others wait on the recovery timer.
        /// </summary>
        private void RegistOrder(string symbol, string stime, string etime, int type)
        {
            //長時間斷線reconnect搶先訂閱,以免連線時同時訂閱與取消訂閱造成錯誤
            //在OnSymbolLookupUpdate訂閱即時資訊
            if (isQuoteApiConnected == true && isOnSymbolLookupUpdate == true && isCloseing == false)
            {
                // Runs on the UI thread at Send priority so the subscription is issued ahead of
                // queued work; errors are logged, not rethrown.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
                {
                    try
                    {
                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 訂閱即時資料:" + symbol + ", sTime:" + stime + ", eTime:" + etime);

                        DataParameters dataParameters = new DataParameters();
                        // Symbols containing ".O." get security type 3, all others type 9.
                        if (symbol.IndexOf(".O.") != -1)
                            dataParameters.SecurityType = 3; //證券選擇權類型
                        else
                            dataParameters.SecurityType = 9; //一般證券類型
                        dataParameters.Symbol = symbol;

                        // The live quote subscription is made before the range is parsed, so a bad
                        // start or end string still leaves the symbol subscribed.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)QuoteSubType.SYMBOL, symbol);

                        SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 訂閱即時資料 End");
                        // stime and etime are yyMMddHH strings from OrderData; int.Parse throws on
                        // anything else and the catch below swallows it.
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
                            // The key prefix "MK" or "DK" keeps minute and daily subscriptions for
                            // the same symbol and range distinct.
                            this.subQuoteKey = String.Concat("MK", symbol, dataParameters.StartTime, dataParameters.EndTime);

                            SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 分K 訂閱回補資料:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                            m_qQuoteAPIJob.Enqueue(quoteAPIJob);
                            lock (m_listRecoveringHashCode)
                            {
                                // A zero owner means no control is recovering; the same control
                                // may re-enter and run the queue again.
                                if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == this.GetHashCode())
                                {
                                    SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder MinK Start DoQuoteAPIJob:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                                    m_nRecoveringHashCode = this.GetHashCode();
                                    //兩個線程都會把此Timer啟用, 導致剛開始數個小時就完成Timer的工作
                                    if (m_timerRecoverData.IsEnabled == true)
                                        m_timerRecoverData.Stop();
                                    // Only the owning control drains the queue directly.
                                    DoQuoteAPIJob();
                                }
                                else
                                {
                                    // Each waiting control is listed once even if RegistOrder is
                                    // called repeatedly.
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
                            this.subQuoteKey = String.Concat("DK", symbol, dataParameters.StartTime, dataParameters.EndTime);

                            SystemLogger(LogStatus.WARNING, this, m_Name + ":RegistOrder 日K 訂閱回補資料:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime);
                            m_qQuoteAPIJob.Enqueue(quoteAPIJob);
                            lock (m_listRecoveringHashCode)
                            {
                                // Same ownership rule as the minute branch: claim the queue when
                                // free or already owned.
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
                        // Restarts the stopwatch that measures time since the last subscription
                        // request.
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
        /// Works out the date range for the requested bar type and either redraws from cached data
        /// or queues a new symbol order; the whole body holds the KDataList lock.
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
                    DateTime dtServerNow1 = DateTime.Now;
                    // Shifts local time by the server offset so the range follows server dates.
                    dtServerNow1 = dtServerNow1.Add(m_spanServerTimeDiff);
                    DateTime dt_temp1 = dtServerNow1;

                    bool bChangeMinsOrDays = false;     //紀錄最後是否要改變頻率或天數

                    //現在的設定跟最後一次的設定不同時,做記號為true
                    if (m_day_count_minK != iDefaultDays) bChangeMinsOrDays = true;

                    // Types 0 to 3 are day, week, month and year; type 4 is intraday; any other
                    // type is rejected.
                    if (type == 0 || type == 1 || type == 2 || type == 3)
                    {//日 周 月 年
                        dtServerNow1 = dt_temp1.AddDays(-1 * iDefaultDays);
                        startTime_temp = string.Format("{0:yyMMdd00}", dtServerNow1);
                        // The end is one day past today because the range end is exclusive of the
                        // current day otherwise; e.g. on 24-05-10 the range ends at 24051100.
                        endTime_temp = string.Format("{0:yyMMdd00}", dt_temp1.AddDays(1));          //另外+1天, 要不然會少到今天
                        // Moving between intraday and daily bars always forces a reload.
                        if (m_type == 4) bChangeMinsOrDays = true;                //不同種type要做記號為ture
                    }
                    else if (type == 4)
                    {//分時日K
                        // Intraday uses local time, not the server-shifted time, and counts today
                        // as one of the days: 5 days back from the 10th starts on the 6th.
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
                                // symbolList is emptied so the symbols can be reloaded one by one
                                // and restored afterwards.
                                symbolList = new List<string>();//清除symbolList，用來存放cboChangesymbolList的內容

                                //在symbolList中找要change的symbol清除
                                MelneTec.ValleTix.Components.Base.BaseControl valletix = null;
                                allDataList.Clear();
                                // Only the last item of techList is kept for the clear call below.
                                foreach (BaseControl item in techList)
                                {
                                    valletix = item;
                                }
                                // Invoke blocks until the UI thread has cleared the info items,
                                // while the KDataList lock is still held.
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    TC_GetTechContainer(0).ClearAllInfoItem(valletix, IscboMins);
                                }));
                            }
                        }
                        else
                        {
                            // Re-buckets the already loaded data for the new interval without
                            // asking the server.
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
                                // A docked chart that is hidden skips the redraw but still
                                // returns.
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

                    // Reset before a new request so stale recovery flags do not suppress the next
                    // load.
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

                    // Without a connected quote API, subscription level and symbol lookup, only
                    // the symbol is stored so a later connect can request it.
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

                        // Any change of symbol, range, type or days, or a forced call, triggers a
                        // new request.
                        if ((bForce || m_symbol != symbol || m_endTime != endTime_temp) || bChangeMinsOrDays || m_startTime != startTime_temp)
                        {


                            SystemLogger(LogStatus.WARNING, this, m_Name + ":OrderData:Days:" + iDefaultDays + ":" + symbol + ":4");
                            //避免因回補線程未完成而造成起始值    if== 0
                            if (allDrawDataList.Count == 0)
                                allDrawDataList = allDataList;

                            // Quote caches are replaced on the UI thread so the old symbol's last
                            // quote is not drawn with the new one.
                            if (m_symbol != symbol)
                            {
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

                            // A symbol already in symbolList is not ordered again.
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

                            // An empty symbol stops here, after the name was set but before any
                            // request.
                            if (symbol == "")
                                return;

                            //切換商品時先將名稱設定成期指名稱, 以免此商品未得到期指名稱時得到錯誤的名稱(如sgp的名稱設成上證指數)
                            string Name = "";
                            if (!string.IsNullOrEmpty(Formula))
                                Name = Name + Formula + " ";
                            Name += TC_GetSymbolName(m_symbol);
                            TC_SymbolName = Name;


                            m_dtLastFirst = DateTime.UtcNow;


                            // Marks data as not ready until the new backfill arrives, which blocks
                            // redraws from the slider.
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
        /// Entry point for loading a symbol; while a backfill is running the request is parked in
        /// fields and replayed by the change-symbol timer.
        /// </summary>
        public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool IscboMins = false)
        {
            SystemLogger(LogStatus.WARNING, this, m_Name + "-TC_GetKData A:" + symbol);
            if (symbol == "")
                return;

            //線程未回補爆
            if (m_bQuoteAPIRecovering == true || m_bQuoteAPIJobRunning == true)
            {
                // Only the latest request survives; earlier parked requests are overwritten.
                m_symbol_temp = symbol;
                m_start_date_k = start_date_k;
                m_viewDays = views;
                m_type = type;
                m_shift = shift;
                m_minute_interval = minute_interval;
                m_day_count_minK = day_count_minK;

                // The timer is started once; IscboMins is captured only on the first parked call.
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
                    // Always called with bForce true, so a direct call reloads even the same
                    // symbol.
                    OrderData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, true, IscboMins);
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// Moves the visible window; shift is bars back from the latest, views is the bar count.
        /// </summary>
        private void setSlider(int shift, int views)
        {          
            //不變動row且shift沒改變時不回補資料
            bool bChangeRow = true;
            if(this.m_shift != shift)
            {
                // A shift change alone does not resend the list count.
                bChangeRow = false;
            }
            if (m_shift == shift && m_viewDays == views)
                return;

            //不變動row且shift改變時不回補資料
            m_shift = shift;
            if (m_viewDays != views)
            {
                m_viewDays = views;
                SetBarWidth();
            }

            SetViewIndex();
            GetViewMaxMin();
            CalViewMaxMinRateClose();
            if (bChangeRow) SendListCount();
            // Real-time drawing is on only when the window ends at the latest bar.
            if (m_shift == 0)
                drawRealTime = true;
            else
                drawRealTime = false;
        }
        /// <summary>
        /// Redraws only when some data exists, and not while a docked chart is hidden.
        /// </summary>
        public void TC_SetSlider(int shift, int views)
        {
            setSlider(shift, views);

            if (IsKDataReady == true || KDataList.Count > 0)
            {
                bool go = true;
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
            if (timeLine != null)
                timeLine.TC_ShowInfo(idx);
        }
        /// <summary>
        /// Queues the hovered index for the info thread; negative indexes or an empty view are
        /// ignored.
        /// </summary>
        public void TC_ShowInfo(int idx)
        {
            if (TC_ViewBarCount <= 0 || idx < 0)
                return;

            m_mouseIndex = idx;
            mouseMoveCollection.Add(idx);
        }
        /// <summary>
        /// Runs forever on a worker thread; it drains the collection and acts only on the latest
        /// index so fast mouse moves are coalesced.
        /// </summary>
        private void getTechInfo()
        {
            while (true)
            {
                int idx = 0;
                do
                {
                    // Take blocks until an index arrives.
                    idx = mouseMoveCollection.Take();
                } while (mouseMoveCollection.Count > 0);
                // e.g. index 120 with the view starting at 100 gives a shift of 21.
                m_mouseShift = idx - TC_ViewBarIndex + 1;

                if (TC_MOUSEIN)
                {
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
                // Limits info updates to about 50 per second.
                Thread.Sleep(20);
            }
        }
        /// <summary>
        /// The view count never exceeds the total number of bars.
        /// </summary>
        public int TC_GetViewCount()
        {
            if (m_count >= TC_DataList_All.Count)
                return TC_DataList_All.Count;
            return m_count;
        }
        /// <summary>
        /// Accepts only 8-character yyyyMMdd; type 0 gives "24/5/3", type 1 gives "2024/5/3", other
        /// types and parse errors give an empty string.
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
        /// With no symbol the raw value is scaled down by 10^10; otherwise the API formats it for
        /// the symbol.
        /// </summary>
        public string TC_ValueFormat(double dval, string symbol)
        {
            string retVal = "";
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
        public string TC_ValueFormat(long lval)
        {
            // Integer division truncates: 25000000000 gives "2".
            return (lval / 10000000000).ToString();
        }
        /// <summary>
        /// sprice must be an integer string; long.Parse throws otherwise, and the result is
        /// truncated by 10^10; the symbol argument is not used.
        /// </summary>
        public long TC_TradeFormat(string sprice, string symbol = "")
        {
            long trade_value = 0;

            trade_value = long.Parse(sprice) / 10000000000;
            return trade_value;
        }
        /// <summary>
        /// Loads contract size, tick, trading hours and special sessions for the symbol and
        /// rebuilds the time lists and decimal count.
        /// </summary>
        public void TC_GetSymbolInfo(string symbol)
        {
            TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            Numerator = Convert.ToInt32(instrumentInfo.Numerator);

            double.TryParse(instrumentInfo.PointValue, out m_contract);
            double.TryParse(instrumentInfo.TickSize, out m_tick);
            // Tick size is scaled by the numerator.
            m_tick *= Numerator;

            m_openclose = instrumentInfo.TradableTime;
            m_NewFormatOCT = instrumentInfo.NewFormatOCT;
            m_SpecificOCT = instrumentInfo.SpecificOCT;

            mapSpecificOCT.Clear();
            SystemLogger(LogStatus.WARNING, this, symbol + "-SpecificOCT:" + m_SpecificOCT);
            if (!string.IsNullOrWhiteSpace(m_SpecificOCT))
            {
                
                // Special sessions are "date:open-close,open-close" entries separated by '|';
                // times are HHmm.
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
                                // Pairs are read only when the count is even; an odd count leaves
                                // the entry non-overnight.
                                for (int j = 0; j < subSpecificSplitArrayWithoutT.Length && (subSpecificSplitArrayWithoutT.Length % 2 == 0); j += 2)
                                {
                                    if (!string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[j]) && !string.IsNullOrWhiteSpace(subSpecificSplitArrayWithoutT[j + 1]))
                                    {
                                        //Specific opneTime
                                        int ot = int.Parse(subSpecificSplitArrayWithoutT[j].Substring(0, 2)) * 10000 + int.Parse(subSpecificSplitArrayWithoutT[j].Substring(2)) * 100;
                                        //Specific closeTime
                                        int ct = int.Parse(subSpecificSplitArrayWithoutT[j + 1].Substring(0, 2)) * 10000 + int.Parse(subSpecificSplitArrayWithoutT[j + 1].Substring(2)) * 100;
                                        //Specific openTime > Specific closeTime && Specific closeTime > Maximun CloseTime
                                        if(ot > ct && ct > 160000)
                                        {
                                            isOverNightSpecific = true;
                                        }

                                    }
                                }
                                // An overnight session is split: the open date gets open to 24:00,
                                // the next date gets 00:00 to the close.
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
                                                // Close times at or past 24:00 are wrapped before
                                                // conversion and the day is added back; e.g. 250000
                                                // becomes 10000 on the next day.
                                                if (closeTimeInsert >= 240000)
                                                {
                                                    closeTimeInsert -= 240000;
                                                }
                                                DateTime openDateTime = UtcToLocal(int.Parse(key), closeTimeInsert);
                                                if (ct >= 240000)
                                                {
                                                    openDateTime = openDateTime.AddDays(1);
                                                }
                                                otherKey = string.Format("{0:yyyyMMdd}", openDateTime);
                                                // Only the first overnight pair is split; later
                                                // pairs on the same entry are dropped.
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
                                            // Later entries with the same key replace earlier ones
                                            // in the overnight case.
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
                                    if (mapSpecificOCT.ContainsKey(key))
                                    {
                                        // Non-overnight entries for a repeated date are appended,
                                        // not replaced.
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
                m_sGmtDate = "";
                m_bNewFormatOCT = false;
                m_iNewFormatOCT = 0;
                this.todayDataList.Clear();

                //symbolForiOpeniCloseTimeList 對應到 m_iOpenTimeList與m_iCloseTimeList 
                //只要symbolForiOpeniCloseTimeList數量大於等於m_iOpenTimeList,就移除相同symbol的項目

                if (symbolForiOpeniCloseTimeList.Count >= m_iOpenTimeList.Count())
                {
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

                m_iOpenTimeList.Add(new List<int>());
                m_iCloseTimeList.Add(new List<int>());
                m_iOpenTimeSpeList.Add(new List<int>());
                m_iCloseTimeSpeList.Add(new List<int>());

                if (String.IsNullOrWhiteSpace(m_NewFormatOCT))
                {
                    // Plain format is "HH:mm~HH:mm" joined by ';'; entries without exactly one '~'
                    // are skipped.
                    string[] time = m_openclose.Split(';');
                    foreach (string item in time)
                    {
                        string[] itemSplit = item.Split('~');
                        if (itemSplit.Length == 2)
                        {
                            // Minutes are read from index 3, past the colon: "08:45" gives 84500.
                            int openTime = int.Parse(itemSplit[0].Substring(0, 2)) * 10000 + int.Parse(itemSplit[0].Substring(3)) * 100;
                            m_iOpenTimeList.Last().Add(openTime);

                            int closeTime = int.Parse(itemSplit[1].Substring(0, 2)) * 10000 + int.Parse(itemSplit[1].Substring(3)) * 100;
                            m_iCloseTimeList.Last().Add(closeTime);
                        }
                    }
                }
                else
                {
                    // New format is "normal|special:day"; with any other part count the lists stay
                    // empty.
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

                            // A special session starting at or after 16:00 belongs to the next
                            // weekday, so the day index moves on by one modulo 7.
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
            // Ticks below 0.0001 use fixed six decimals so ToString does not switch to exponent
            // notation.
            if (m_tick < 0.0001)
            {
                _tick = Math.Round(m_tick, 6).ToString("F6");
            }
            else
            {
                _tick = Math.Round(m_tick, 6).ToString();
            }
            TC_setDecimalCnt(_tick);
        }
    }
}
