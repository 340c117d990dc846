/*
 * Turns chart requests into data subscriptions and keeps the view, hover readouts and number
 * formatting in step with them. The TC_GetKData overloads queue a SymbolOrder and start
 * m_timerOrderData. DoOrderData stops that timer, keeps only the newest order and runs OrderData
 * and then OrderData2 on the UI dispatcher. OrderData works out the time window and either
 * rebuilds already loaded bars or queues a SymbolOrder for a fresh load, and OrderData2 reuses the
 * window OrderData stored, so their order matters. ExtendRecoverData subscribes older history on a
 * worker thread. TC_GetSymbolInfo loads the tick size, multiplier and session hours that the
 * formatting helpers and session lists read.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using ValleTix.Components.Base;
using GarviRex;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region 與 TC QuoteAPI 連線

        /// <summary>
        /// Runs under a lock on KDataList. It takes one of three paths: it stores only the symbol
        /// while the quote connection is not ready, rebuilds bars from the original lists when the
        /// same symbol is already loaded, or clears the view and queues a new SymbolOrder. Types 0
        /// to 3 and type 4 are accepted. Any other type returns before any state is stored.
        /// </summary>
        private void OrderData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool bForce = false)
        {
            lock (KDataList)
            {
                try
                {
                    //讓使用者改變日數
                    int nDays = getDefaultDays(type, minute_interval);
                    // A user-chosen day count from the parent overrides the default only when both
                    // type and minute interval match. Setting the three fields back to -1 makes
                    // that override apply to a single request.
                    if (m_parent != null)
                    {
                        RecoverInterface recoverInterface = m_parent as RecoverInterface;
                        if (type == recoverInterface.m_user_type && minute_interval == recoverInterface.m_user_mins)
                        {
                            nDays = recoverInterface.m_user_days;
                            recoverInterface.m_user_type = -1;
                            recoverInterface.m_user_mins = -1;
                            recoverInterface.m_user_days = -1;
                        }
                    }

                    Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:Days:" + nDays.ToString() + ":" + symbol);

                    string t1 = "";
                    string t2 = "";
                    DateTime t_now = DateTime.Now;
                    //主機時間
                    t_now = t_now.Add(m_spanServerTimeDiff);
                    DateTime time2 = t_now;

                    bool ChgDay = false;
                    // ChgDay forces a full reload further down, even for the same symbol, once the
                    // requested day count no longer matches the one the loaded bars were fetched
                    // with.
                    if (m_day_count_minK != nDays)
                    {
                        ChgDay = true;
                    }

                    // For types 0 to 3 the window runs from nDays before server now to the end of
                    // the current day. The formats put a literal 00 or 24 in the hour field, so t1
                    // reads yyMMdd00 and t2 reads yyMMdd24. Coming from type 4 always forces a
                    // reload.
                    if (type == 0 || type == 1 || type == 2 || type == 3)
                    {
                        time2 = time2.AddDays(-1 * nDays);
                        t1 = string.Format("{0:yyMMdd00}", time2);
                        t2 = string.Format("{0:yyMMdd24}", t_now);
                        if (m_type == 4)
                            ChgDay = true;
                    }
                    else if (type == 4)
                    {
                        // Type 4 does not use a dated window. Both boundaries carry the fixed
                        // marker "2", and a switch into type 4 from another type forces a reload.
                        t1 = "2";
                        t2 = t1;

                        if (m_type != type)
                            ChgDay = true;
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:Days:" + nDays.ToString() + ":" + symbol + ":1");
                        // Early exits clear isChangeSymbol so that DoOrderData can accept the next
                        // queued order.
                        isChangeSymbol = false;
                        return;
                    }

                    IsExtendDataRecovering = false;
                    IsRecoverNoData = false;

                    // These fields are stored before the connection check, so a request made while
                    // disconnected still keeps its view settings for later use.
                    m_start_date_k = start_date_k;
                    m_type = type;
                    m_day_count_minK = nDays;

                    m_viewDays = views;
                    m_oldViewDays = views;
                    m_shift = shift;
                    m_minute_interval = minute_interval;

                    // The minute interval only applies to type 4 and is raised to at least 1
                    // there. Every other type stores 0.
                    if (m_type == 4)
                    {
                        if (m_minute_interval < 1)
                            m_minute_interval = 1;
                    }
                    else
                    {
                        m_minute_interval = 0;
                    }

                    //連線有問題時先只處理 symbol 名稱
                    if (!isQuoteApiConnected || !isSetSubscriptionLevel || !isOnSymbolLookupUpdate)
                    {
                        Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:Days:" + nDays.ToString() + ":" + symbol + ":2");
                        m_symbol = symbol;
                        // Symbols containing "TC.S.SSE" show volume divided by 100. All others
                        // show it as received. The same rule is repeated on the reload path below.
                        if (symbol.IndexOf("TC.S.SSE") >= 0)
                            m_nShowVolumeDivUnit = 100;
                        else
                            m_nShowVolumeDivUnit = 1;

                        isChangeSymbol = false;
                        return;
                    }

                    //資料齊全的狀況時間相同與重畫
                    if (!bForce)
                    {
                        // Fast path for a non-forced request on the current symbol with bars
                        // already loaded and an unchanged day count. Bars are rebuilt from
                        // OriDataList and OriDataList2 without a server request, then merged by
                        // CombineData.
                        if (m_symbol == symbol)
                        {
                            if (IsKDataReady && !ChgDay)
                            {
                                if (m_type != type || m_minute_interval != minute_interval)
                                {
                                    Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:Days:" + nDays.ToString() + ":" + symbol + ":3");

                                    // Type 4 rebuilds minute bars for slot 1 and, when a
                                    // comparison symbol is set, for slot 2. Other types rebuild
                                    // day bars. The comparison lists are left alone when m_symbol2
                                    // is empty.
                                    if (m_type == 4)
                                    {
                                        setMinsData(OriDataList, XDataList, 1);
                                        if (m_symbol2 != "")
                                        {
                                            setMinsData(OriDataList2, XDataList2, 2);
                                        }
                                    }
                                    else
                                    {
                                        setDaysData(OriDataList, XDataList);
                                        if (m_symbol2 != "")
                                        {
                                            setDaysData(OriDataList2, XDataList2);
                                        }
                                    }

                                    CombineData();

                                    bool bDraw = true;
                                    // Day-based views append the last received live quote, but
                                    // only when one has arrived, that is when its Date is above
                                    // zero. This is done so the rebuilt bars include the current
                                    // day.
                                    if (m_type != 4)
                                    {
                                        bool has_add = false;
                                        bool day_Change = false;
                                        if (symbol == m_symbol && m_LastQuote1.Date > 0)
                                        {
                                            setNowData(m_symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref has_add, ref day_Change);
                                        }
                                        else if (symbol == m_symbol2 && m_LastQuote2.Date > 0)
                                        {
                                            setNowData(m_symbol, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref has_add, ref day_Change);
                                        }
                                    }

                                    bDraw = true;
                                    // A docked chart that is not visible keeps its rebuilt data
                                    // but skips the layout and drawing calls.
                                    if (m_bDockMode)
                                    {
                                        if (!m_bDockModeVisible)
                                            bDraw = false;
                                    }

                                    if (bDraw)
                                    {
                                        SetViewIndex();
                                        GetViewMaxMin();

                                        SendListCount();
                                        SetTechData(true);
                                        DrawTechs(true, true);
                                    }

                                    return;
                                }
                            }
                        }
                    }

                    // A full reload happens when the request is forced, when the symbol differs,
                    // when either window boundary moved, or when ChgDay is set. DoOrderData always
                    // passes bForce as the queued value, and every TC_GetKData overload shown
                    // queues it as true.
                    if (bForce || m_symbol != symbol || m_endTime != t2 || m_startTime != t1 || ChgDay)
                    {
                        Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:Days:" + nDays.ToString() + ":" + symbol + ":4");

                        //更換商品的時候也重置 quote data
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                        {
                            try
                            {
                                Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:Days:" + nDays.ToString() + ":" + symbol + ":4 Clear Market QuoteData");
                                // Columns 1 to 8 of the single quote row are zeroed on the UI
                                // thread, so the readout does not show the previous symbol's
                                // prices. The SYMBOL column is written separately below.
                                for (int i = 1; i < 9; ++i)
                                    todayData_db.Rows[0][i] = 0;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                            }
                        }));

                        // When the request names the symbol already loaded as the comparison
                        // symbol, no new primary load is queued.
                        if (m_symbol2 == "" || m_symbol2 != symbol)
                        {
                            m_symbol = symbol;
                            if (symbol.IndexOf("TC.S.SSE") >= 0)
                                m_nShowVolumeDivUnit = 100;
                            else
                                m_nShowVolumeDivUnit = 1;

                            m_volume = 0;

                            TC_SymbolName = TC_GetSymbolName(symbol);
                            if (string.IsNullOrEmpty(TC_SymbolName))
                            {
                                TC_SymbolName = TC_getShowSymbol(symbol);
                            }

                            //清除上個版本資料
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                            {
                                ClearView(symbol, 0);
                            }));

                            if (symbol == "")
                            {
                                isChangeSymbol = false;
                                return;
                            }
                            // 期貨+指數
                            string strForShow = "";
                            // The title is made of the optional Formula, the primary name and, if
                            // present, " - " followed by the comparison name. This replaces the
                            // name looked up just above.
                            if (!string.IsNullOrEmpty(this.Formula))
                            {
                                strForShow += this.Formula;
                                strForShow += " ";
                            }
                            strForShow += TC_GetSymbolName(m_symbol);
                            if (!string.IsNullOrEmpty(m_symbol2))
                            {
                                strForShow += " - " + TC_GetSymbolName(m_symbol2);
                            }
                            TC_SymbolName = strForShow;
                            todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;
                            m_startTime = t1;
                            m_endTime = t2;
                            // Empty extension boundaries and m_dtLastFirst reset to now mean the
                            // next ExtendRecoverData call starts from scratch. m_bNeedFirstExt
                            // asks for a first extension once the new data arrives.
                            m_startTimeExt = "";
                            m_endTimeExt = "";
                            m_dtLastFirst = DateTime.UtcNow;

                            IsKDataReady = false;
                            m_bNeedFirstExt = true;

                            // Loads tick size, multiplier and session times before the order is
                            // queued, so the bars that arrive later are handled with this symbol's
                            // settings.
                            TC_GetSymbolInfo(symbol);

                            Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:start_time:" + t1 + ":end_time:" + t2);

                            SymbolOrder so = new SymbolOrder();
                            so.symbol = symbol;
                            so.start_time = t1;
                            so.end_time = t2;
                            so.type = type;
                            // The load itself goes through m_chgSymbolList and TimerOrderData.
                            // This method only queues the order and does not fetch data.
                            m_chgSymbolList.Enqueue(so);

                            TimerOrderData();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sets up the comparison symbol in view slot 1. The order it queues copies m_startTime,
        /// m_endTime and m_type from the primary load, so OrderData must have stored the window
        /// first. An empty symbol clears the slot and removes the comparison.
        /// </summary>
        private void OrderData2(string symbol2)
        {
            if (m_symbol2 != symbol2)
            {
                // The cached live quote is dropped only when the comparison symbol actually
                // changes. Re-requesting the same symbol keeps it.
                m_LastQuote2 = new KData();
            }

            ClearView(symbol2, 1);

            if (symbol2 == "")
            {
                m_symbol2 = "";
                return;
            }

            m_symbol2 = symbol2;
            m_volume2 = 0;
            // Resets the decimal count from s_decimal before loading the second symbol.
            TC_setDecimalCnt(s_decimal);

            if (!string.IsNullOrEmpty(symbol2))
            {
                Func.SystemLogger(LogStatus.Info, this, m_Name + ":OrderData:start_time:" + m_startTime + ":end_time:" + m_endTime);

                SymbolOrder so = new SymbolOrder();
                so.symbol = symbol2;
                so.start_time = m_startTime;
                so.end_time = m_endTime;
                so.type = m_type;
                m_chgSymbolList2.Enqueue(so);

                TimerOrderData2();
            }
        }

        /// <summary>
        /// 擴展回補歷史區間
        /// </summary>
        public void ExtendRecoverData(DateTime dtFirst, int datelen)
        {
            Func.SystemLogger(LogStatus.Info, this, "ExtendRecoverData " + m_symbol + " lastdate:" + dtFirst.ToString() + " datelen:" + datelen.ToString());

            if (string.IsNullOrEmpty(m_symbol))
            {
                return;
            }

            // The subscription work runs on a new thread each call. The boundaries are written to
            // shared fields, so overlapping calls overwrite each other's m_startTimeExt and
            // m_endTimeExt.
            Thread tt = new Thread(() =>
            {
                try
                {
                    // Both boundaries use yyMMddHH, an eight-digit value that int.Parse can hold:
                    // the largest form, 99123123, is well under int.MaxValue.
                    m_endTimeExt = string.Format("{0:yyMMddHH}", dtFirst);
                    DateTime time2 = dtFirst.AddDays(-datelen);
                    m_startTimeExt = string.Format("{0:yyMMddHH}", time2);
                    // Moving m_dtLastFirst back to the new start lets the next extension continue
                    // from where this one stopped. Example: dtFirst at day D and datelen 30
                    // request D-30 to D, and m_dtLastFirst becomes D-30.
                    m_dtLastFirst = time2;

                    DataParameters dataParameters_minute = new DataParameters();
                    DataParameters dataParameters_day = new DataParameters();

                    //SecType: 9股票 3期貨 2指數
                    if (m_symbol.IndexOf(".O.") < 0)
                    {
                        dataParameters_minute.SecurityType = 9;
                        if ((QuoteAPI.isUnderlying(m_symbol)) == 1)
                        {
                            dataParameters_minute.GreeksType = TC_GreeksType;
                        }
                    }
                    else//期貨
                    {
                        dataParameters_minute.SecurityType = 3;
                        dataParameters_minute.GreeksType = TC_GreeksType;
                    }

                    if (!(string.IsNullOrEmpty(m_symbol2)))
                    {
                        if (m_symbol2.IndexOf(".O.") < 0)
                        {
                            dataParameters_day.SecurityType = 9;
                            if ((QuoteAPI.isUnderlying(m_symbol2)) == 1)
                            {
                                dataParameters_day.GreeksType = TC_GreeksType;
                            }
                        }
                        else//期貨
                        {
                            dataParameters_day.SecurityType = 3;
                            dataParameters_day.GreeksType = TC_GreeksType;
                        }
                    }

                    dataParameters_minute.StartTime = int.Parse(m_startTimeExt);
                    dataParameters_minute.EndTime = int.Parse(m_endTimeExt);

                    dataParameters_day.StartTime = int.Parse(m_startTimeExt);//最早分鐘
                    dataParameters_day.EndTime = int.Parse(m_endTimeExt);

                    // The recovering flag is raised before the closing check. A call made while
                    // the control is closing therefore leaves the flag set without subscribing
                    // anything.
                    IsExtendDataRecovering = true;

                    if (isCloseing)
                    { return; }

                    // Type 4 requests one-minute bars (DATA_TYPE_1MK) and every other type
                    // requests daily bars (DATA_TYPE_1DK). ProcessingDataParam keeps only the
                    // primary symbol's parameters, even when a comparison symbol is also
                    // subscribed.
                    if (m_type == 4)
                    {
                        Func.SystemLogger(LogStatus.Info, this, "ExtendRecoverData 1 " + m_symbol + " 分段回補區間:DATA_TYPE_1MK:" + dataParameters_minute.StartTime.ToString() + "~" + dataParameters_minute.EndTime.ToString());

                        dataParameters_minute.Symbol = m_symbol;
                        string rc1 = QuoteAPI.SubQuote((int)LormeLinDataType.DATA_TYPE_1MK, dataParameters_minute);
                        Func.SystemLogger(LogStatus.Info, this, m_Name + ":訂閱結果:" + rc1);

                        ProcessingDataParam = dataParameters_minute;

                        if (!string.IsNullOrEmpty(m_symbol2))
                        {
                            Func.SystemLogger(LogStatus.Info, this, "ExtendRecoverData 2 " + m_symbol2 + " 分段回補區間:DATA_TYPE_1MK:" + dataParameters_day.StartTime.ToString() + "~" + dataParameters_day.EndTime.ToString());

                            dataParameters_day.Symbol = m_symbol2;
                            rc1 = QuoteAPI.SubQuote((int)LormeLinDataType.DATA_TYPE_1MK, dataParameters_day);
                            Func.SystemLogger(LogStatus.Info, this, m_Name + ":訂閱結果:" + rc1);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Info, this, "ExtendRecoverData 3 " + m_symbol + " 分段回補區間:DATA_TYPE_1DK:" + m_startTimeExt + "~" + m_endTimeExt);

                        dataParameters_minute.Symbol = m_symbol;
                        string rc1 = QuoteAPI.SubQuote((int)LormeLinDataType.DATA_TYPE_1DK, dataParameters_minute);
                        Func.SystemLogger(LogStatus.Info, this, m_Name + ":訂閱結果:" + rc1);

                        ProcessingDataParam = dataParameters_minute;

                        if (!string.IsNullOrEmpty(m_symbol2))
                        {
                            dataParameters_day.Symbol = m_symbol2;
                            rc1 = QuoteAPI.SubQuote((int)LormeLinDataType.DATA_TYPE_1DK, dataParameters_day);
                            Func.SystemLogger(LogStatus.Info, this, m_Name + ":訂閱結果:" + rc1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            });
            tt.Start();
        }
        #endregion

        #region Echo to Receive Symbol, Interval, Start/End Date etc FOR SERVICE
        /// <summary>
        /// Single-symbol entry point. An empty symbol is ignored. In multi-symbol mode it calls
        /// another overload with false and returns without queuing. Otherwise it queues a forced
        /// order and starts m_timerOrderData, which leads to DoOrderData.
        /// </summary>
        public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK)
        {
            Func.SystemLogger(LogStatus.Info, this, m_Name + "-TC_GetKData A:" + symbol);
            if (symbol == "")
            {
                return;
            }
            if (m_bMultiSymbol)
            {
                TC_GetKData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, false);
                return;
            }

            SymbolOrder odp = new SymbolOrder();
            odp.symbol = symbol;
            odp.start_date_k = start_date_k;
            odp.views = views;
            odp.type = type;
            odp.shift = shift;
            odp.minute_interval = minute_interval;
            odp.day_count_minK = day_count_minK;
            odp.bForce = true;
            m_OrderDataQueue.Enqueue(odp);

            m_timerOrderData.Start();
        }

        /// <summary>
        /// Does nothing while a change is still in progress, so the timer keeps firing until
        /// isChangeSymbol is cleared. It then stops the timer, drains the queue and keeps only the
        /// last dequeued order, so a burst of requests results in the newest one only.
        /// </summary>
        public void DoOrderData(object sender, EventArgs e)
        {
            if (!isChangeSymbol)
            {
                m_timerOrderData.Stop();

                SymbolOrder order = new SymbolOrder();
                while (m_OrderDataQueue.Count > 0)
                {
                    m_OrderDataQueue.TryDequeue(out order);
                }

                isChangeSymbol = true;

                // OrderData runs before OrderData2 within the same dispatcher call, so the
                // comparison order sees the window the primary order just stored.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                {
                    try
                    {
                        needSetScaleWidth = true;
                        OrderData(order.symbol, order.start_date_k, order.views, order.type, order.shift, order.minute_interval, order.day_count_minK, order.bForce);
                        if (!string.IsNullOrEmpty(order.symbol2))
                        {
                            OrderData2(order.symbol2);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Same as the single-symbol overload, but it also carries the comparison symbol.
        /// DoOrderData passes that symbol to OrderData2 when it is not empty. This overload does
        /// not check multi-symbol mode.
        /// </summary>
        public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, string symbol2)
        {
            Func.SystemLogger(LogStatus.Info, this, m_Name + "-TC_GetKData B:" + symbol);

            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            SymbolOrder odp = new SymbolOrder();
            odp.symbol = symbol;
            odp.start_date_k = start_date_k;
            odp.views = views;
            odp.type = type;
            odp.shift = shift;
            odp.minute_interval = minute_interval;
            odp.day_count_minK = day_count_minK;
            odp.bForce = true;
            odp.symbol2 = symbol2;
            m_OrderDataQueue.Enqueue(odp);

            m_timerOrderData.Start();
        }

        /// <summary>
        /// Changes only the comparison symbol on the UI thread and keeps the current primary
        /// window. The name parameter is not read here.
        /// </summary>
        public void TC_GetKData2(string symbol2, string symbolName2)
        {
            Func.SystemLogger(LogStatus.Info, this, m_Name + "-TC_GetKData2:" + symbol2);

            if (symbol2 == "")
            {
                return;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    OrderData2(symbol2);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// set slider
        /// </summary>
        private void setSlider(int shift, int views)
        {
            // Changing the shift suppresses SendListCount. Changing only the view count still
            // sends it.
            bool drawTech = true;
            if (m_shift != shift)
            {
                drawTech = false;
            }

            // When both values are unchanged, this returns at once without recalculating anything.
            if (m_shift == shift && m_viewDays == views)
                return;

            m_shift = shift;
            // Bar width is recalculated only when the number of visible bars changes. Scrolling
            // alone keeps the width.
            if (m_viewDays != views)
            {
                m_viewDays = views;
                //设置每个K线柱子的宽度
                SetBarWidth();
            }

            SetViewIndex();
            GetViewMaxMin();
            CalViewMaxMinRateClose();

            if (drawTech)
                SendListCount();

            // Real-time drawing stays on only at shift 0. Any scroll away from that turns it off.
            if (m_shift == 0)
                drawRealTime = true;
            else
                drawRealTime = false;
        }

        /// <summary>
        /// set slider
        /// </summary>
        public void TC_SetSlider(int shift, int views)
        {
            setSlider(shift, views);

            // Technical panels are redrawn only when data is ready or at least one bar exists, and
            // never for a docked chart that is hidden.
            if (IsKDataReady || KDataList.Count > 0)
            {
                bool bDraw = true;
                if (m_bDockMode)
                {
                    if (!m_bDockModeVisible)
                        bDraw = false;
                }
                if (bDraw)
                {
                    SetTechData(false);
                    DrawTechs(false, false);
                }
            }
        }

        /// <summary>
        /// 偵測點座標顯示時間幕
        /// </summary>
        public void TC_ShowTimeInfo(int idx)
        {
            if (timeLine != null)
            {
                timeLine.TC_ShowInfo(idx);
            }
        }

        /// <summary>
        /// 偵測點座標顯示資訊
        /// </summary>
        public void TC_ShowInfo(int idx)
        {
            // An index outside the bars falls back to the last visible bar, capped at the last
            // bar. Example: ViewBarIndex 100, ViewBarCount 50 and 120 bars give 149, which is
            // capped to 119. The result is queued for getTechInfo and not shown here directly.
            if (TC_TotalBarCount < 1)
            {
                return;
            }

            if (idx < 0 || idx >= TC_TotalBarCount)
            {
                idx = TC_ViewBarIndex + TC_ViewBarCount - 1;
                if (idx >= TC_TotalBarCount)
                {
                    idx = TC_TotalBarCount - 1;
                }
            }

            mouseMoveCollection.Add(idx);
        }

        /// <summary>
        /// Loops forever. Each pass blocks on Take, drains any newer indexes so that only the
        /// latest hover position is kept, and sleeps 20 ms between passes to limit how often the
        /// panels are updated.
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

                // The offset is counted from the first visible bar and starts at 1. Example: idx
                // 105 with ViewBarIndex 100 gives 6.
                m_mouseShift = idx - TC_ViewBarIndex + 1;

                // Panels are updated only if no newer position arrived while the offset was being
                // computed. Each panel clamps the index against its own bar counts on its own
                // dispatcher.
                if (mouseMoveCollection.Count < 1)
                {
                    Parallel.ForEach(techList, (tech) =>
                    {
                        tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                if (idx < 0 || idx >= tech.TotalBarCount)
                                {
                                    idx = tech.ViewBarIndex + tech.ViewBarCount - 1;
                                    if (idx >= tech.TotalBarCount)
                                    {
                                        idx = tech.TotalBarCount - 1;
                                    }
                                }
                                tech.TC_ShowInfo(idx);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                            }
                        }));
                    });
                }

                Thread.Sleep(20);
            }
        }

        public int TC_GetViewCount()
        {
            // Returns m_count, but never more than the number of bars in TC_DataList_All.
            if (m_count >= TC_DataList_All.Count)
                return TC_DataList_All.Count;
            return m_count;
        }

        public static string TC_GetTimeFormat(string yyyyMMdd, int type = 0)
        {
            // Accepts only eight-character yyyyMMdd text. Type 0 gives yy/M/d and type 1 gives
            // yyyy/M/d, both without leading zeros on month and day. Any other type, or text that
            // fails to parse, returns an empty string, and parse errors are logged.
            if (yyyyMMdd.Length != 8)
            {
                return "";
            }
            string sRet = "";
            try
            {
                DateTime dt = DateTime.ParseExact(yyyyMMdd, "yyyyMMdd", null);
                if (type == 0)
                {
                    sRet = string.Format("{0:yy/M/d}", dt);
                }
                else if (type == 1)
                {
                    sRet = string.Format("{0:yyyy/M/d}", dt);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, "MainCtrl", ex.StackTrace);
            }
            return sRet;
        }

        public string TC_ValueFormat(double dval, int type = 2, int decimalCnt = 4)
        {
            string sRet = "";

            double dvalnew = dval;
            // Type 0 uses the symbol's display conversion when there is no comparison symbol. When
            // one is set, the value is instead scaled down by 10^10.
            if (type == 0)
            {
                if (m_symbol2 == "")
                {
                    sRet = Util.ConvertToDisplay(m_symbol, (long)dval);
                    // A fractional display such as "12 3.14159/32" has its middle part rounded to
                    // three places, giving "12 3.142/32". Text like that does not parse as a
                    // double, so dvalnew becomes 0 and the zero branch below keeps the text as it
                    // is.
                    if (sRet.Contains('/') && sRet.Contains('.'))
                    {
                        string[] ss = sRet.Split(' ', '/');
                        ss[1] = Math.Round(double.Parse(ss[1]), 3).ToString();
                        sRet = ss[0] + " " + ss[1] + "/" + ss[2];
                    }
                    double.TryParse(sRet, out dvalnew);
                }
                else
                {
                    dvalnew = dval / 10000000000;
                }
            }

            // A zero value keeps any text already produced and only replaces an empty result or
            // "-" with "0".
            if (dvalnew == 0)
            {
                if (sRet == "-" || sRet == "")
                    sRet = "0";
            }
            else if (type == 0 && m_DecimalCnt == decimalCnt)
            {
                NumberFormatInfo info = new NumberFormatInfo();
                info.NumberDecimalDigits = decimalCnt;
                sRet = dvalnew.ToString("F", info);
            }
            else if (dvalnew > 1 || dvalnew < -1)
            {

                // When decimalCnt is above 10, the number of decimals depends on the size of the
                // integer part, so that about six digits are shown. Example: 1234.5678 has four
                // integer digits, which leaves 2 decimals and gives 1234.57.
                if (decimalCnt > 10)    //分母
                {
                    int total = (int)Math.Abs(dvalnew) % 1000000;
                    int iCnt = 6 - total.ToString().Length;
                    if (iCnt < 0)
                        iCnt = 0;
                    sRet = Math.Round(dvalnew, iCnt).ToString();
                }
                else
                    sRet = Math.Round(dvalnew, decimalCnt).ToString();
            }
            else if (dvalnew < 0.0001 && dvalnew > 0 || dvalnew > -0.0001 && dvalnew < 0)
            {
                sRet = Math.Round(dvalnew, 6).ToString("F6");
            }
            else
            {
                sRet = Math.Round(dvalnew, 6).ToString();
            }

            return sRet;
        }

        public string TC_ValueFormat(long lval)
        {
            return Util.ConvertToDisplay(m_symbol, lval);
        }

        /// <summary>
        /// Converts displayed price text to the trade integer, using the given symbol or m_symbol
        /// when none is given.
        /// </summary>
        public long TC_TradeFormat(string sprice, string symbol = "")
        {
            if (string.IsNullOrEmpty(symbol))
                return Util.ConvertToTrade(m_symbol, sprice);
            return Util.ConvertToTrade(symbol, sprice);
        }

        public string TC_TickValue(string sprice)
        {
            // Returns "0" for empty text or "-". With no tick size known, the text is returned
            // unchanged.
            if (sprice.Length == 0) return "0";

            if (m_tick == 0)
                return sprice;

            if (sprice == "-")
                return "0";

            decimal dprice = 0;
            decimal.TryParse(sprice, out dprice);
            // For a positive price, or whenever a comparison symbol is set, the tick is looked up
            // again for that price and the value is cut down to a whole number of ticks. Example:
            // 101.37 with tick 0.25 gives 405 ticks, which is 101.25. Other cases return "0".
            if (dprice > 0 || m_symbol2 != "")
            {
                m_tick = (double)Util.GetPriceTickSize(m_symbol, dprice) * Numerator;
                return (int)(double.Parse(sprice) / m_tick) * m_tick + "";
            }
            else
            {
                return "0";
            }
        }
        #endregion

        #region function
        /// <summary>
        /// Returns the value of the first line in AppSetting.ini that starts with QuoteMultiplier.
        /// If the file cannot be read or the key is missing, the built-in default is returned, and
        /// any read error is logged.
        /// </summary>
        private string GetSystemName()
        {
            string rlt = "ShowMulti.GQ2";
            StreamReader sr;

            string SystemPath = Prop.AppManagerPath + "AppSetting.ini";

            try
            {
                using (sr = new StreamReader(SystemPath))
                {
                    string sLine = "";
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        if (sLine.StartsWith("QuoteMultiplier"))
                        {
                            rlt = sLine.Replace("QuoteMultiplier", "");
                            rlt = rlt.Trim(' ').Trim('=');
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }

            return rlt;
        }

        public void TC_GetSymbolInfo(string symbol)
        {
            // 取得商品價格乘數
            Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(symbol);
            // m_tick is stored already multiplied by Numerator. TC_TickValue keeps the same
            // scaling when it recalculates the tick.
            Numerator = Convert.ToInt32(instrumentInfo.Numerator);

            double.TryParse(instrumentInfo.PointValue, out m_contract);
            double.TryParse(instrumentInfo.TickSize, out m_tick);
            m_tick *= Numerator;
            m_openclose = instrumentInfo.TradableTime;
            m_NewFormatOCT = instrumentInfo.NewFormatOCT;
            m_SpecificOCT = instrumentInfo.SpecificOCT;
            mapSpecificOCT.Clear();
            Func.SystemLogger(LogStatus.Info, this, symbol + "-SpecificOCT:" + m_SpecificOCT);
            // SpecificOCT is a list of entries separated by '|', each a yyyyMMdd key, then ':',
            // then HHmm times split on '-' or ','. Entries without a key or without at least two
            // times are skipped.
            if (!string.IsNullOrWhiteSpace(m_SpecificOCT))
            {
                char[] Hyphen_Comma = new char[] { '-', ',' };
                string[] ss1 = m_SpecificOCT.Split('|');
                for (int s1 = 0; s1 < ss1.Length; ++s1)
                {
                    if (string.IsNullOrWhiteSpace(ss1[s1])) continue;

                    string[] ss2 = ss1[s1].Split(':');
                    if (ss2.Length <= 1 || string.IsNullOrWhiteSpace(ss2[0]) || string.IsNullOrWhiteSpace(ss2[1]))
                    {
                        continue;
                    }

                    string[] ss3 = ss2[1].Split(Hyphen_Comma);

                    if (ss3.Length <= 1 || string.IsNullOrWhiteSpace(ss3[0]) || string.IsNullOrWhiteSpace(ss3[1]))
                    {
                        continue;
                    }

                    //yyyyMMdd
                    string dateKey = ss2[0];

                    bool split = false;
                    //check night > dayEnd
                    for (int i = 0; i < ss3.Length && (ss3.Length % 2) == 0; i += 2)
                    {
                        if (string.IsNullOrWhiteSpace(ss3[i]) || string.IsNullOrWhiteSpace(ss3[i + 1]))
                            continue;

                        int open = int.Parse(ss3[i].Substring(0, 2)) * 10000 + int.Parse(ss3[i].Substring(2)) * 100;
                        int close = int.Parse(ss3[i + 1].Substring(0, 2)) * 10000 + int.Parse(ss3[i + 1].Substring(2)) * 100;
                        if (open > close && close > 160000)
                        {
                            split = true;
                        }
                    }

                    if (split)
                    {
                        List<string> NewSS3 = new List<string>();
                        List<string> NewSS4 = new List<string>();
                        string nextDateKey = "";
                        // A crossing pair is cut in two. The part up to 2400 stays on the entry's
                        // own key, and the part from 0000 to the close goes under the next key.
                        // The loop stops at the first crossing pair.
                        for (int i = 0; i < ss3.Length; i += 2)
                        {
                            if (string.IsNullOrWhiteSpace(ss3[i]) || string.IsNullOrWhiteSpace(ss3[i + 1]))
                                continue;

                            int open = int.Parse(ss3[i].Substring(0, 2)) * 10000 + int.Parse(ss3[i].Substring(2)) * 100;
                            int close = int.Parse(ss3[i + 1].Substring(0, 2)) * 10000 + int.Parse(ss3[i + 1].Substring(2)) * 100;
                            if (open > close && close > 160000)
                            {
                                //split
                                NewSS3.Add(ss3[i]);
                                NewSS3.Add("2400");

                                NewSS4.Add("0000");
                                NewSS4.Add(ss3[i + 1]);

                                int cl = close;
                                // A close written past 24:00 is wrapped back before conversion,
                                // and one day is added afterwards. The next key is the yyyyMMdd of
                                // the time that UtcToLocal returns.
                                if (cl >= 240000) cl -= 240000;
                                DateTime nextTime = UtcToLocal(int.Parse(dateKey), cl);
                                if (close >= 240000) nextTime = nextTime.AddDays(1);
                                nextDateKey = string.Format("{0:yyyyMMdd}", nextTime);
                                break;
                            }
                            else
                            {
                                NewSS3.Add(ss3[i]);
                                NewSS3.Add(ss3[i + 1]);
                            }
                        }

                        try
                        {
                            if (!string.IsNullOrWhiteSpace(dateKey) && NewSS3.Count > 0)
                            {
                                string[] nTime = (string[])NewSS3.ToArray().Clone();
                                mapSpecificOCT[dateKey] = nTime;
                            }

                            if (!string.IsNullOrWhiteSpace(nextDateKey) && NewSS4.Count > 0)
                            {
                                string[] nTime = (string[])NewSS4.ToArray().Clone();
                                mapSpecificOCT[nextDateKey] = nTime;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                        }
                    }
                    else
                    {
                        // Entries without a crossing pair are added to any times already stored
                        // under the same key, so repeated keys add up.
                        if (mapSpecificOCT.ContainsKey(dateKey))
                        {
                            mapSpecificOCT[dateKey] = mapSpecificOCT[dateKey].Concat(ss3).ToArray();
                        }
                        else
                            mapSpecificOCT.Add(dateKey, ss3);
                    }
                }
            }

            {
                Func.SystemLogger(LogStatus.Info, this, symbol + "-OpenCloseTime:" + m_openclose);
                // The session lists and both today lists are reset together under the m_iOpenTime
                // lock, so other code that takes that lock never sees hours from two different
                // symbols mixed.
                lock (m_iOpenTime)
                {
                    m_sGmtDate = "";
                    m_iOpenTime.Clear();
                    m_iCloseTime.Clear();
                    m_bNewFormatOCT = false;
                    m_iNewFormatOCT = 0;
                    m_iOpenTimeSpe.Clear();
                    m_iCloseTimeSpe.Clear();

                    todayDataList.Clear();
                    todayDataList2.Clear();

                    if (string.IsNullOrWhiteSpace(m_NewFormatOCT))
                    {
                        // The plain format is "HH:mm~HH:mm" pairs separated by ';'. Minutes are
                        // read from character 3 onward, so "08:45" becomes 84500.
                        string[] ss1 = m_openclose.Split(';');
                        foreach (string s1 in ss1)
                        {
                            string[] ss2 = s1.Split('~');
                            if (ss2.Length == 2)
                            {
                                int nOpen = (int.Parse(ss2[0].Substring(0, 2)) * 10000 + int.Parse(ss2[0].Substring(3)) * 100);
                                m_iOpenTime.Add(nOpen);
                                int nClose = (int.Parse(ss2[1].Substring(0, 2)) * 10000 + int.Parse(ss2[1].Substring(3)) * 100);
                                m_iCloseTime.Add(nClose);
                            }
                        }
                    }
                    else
                    {
                        // The new format has exactly two parts split by '|': the regular sessions,
                        // then the special sessions and a weekday code separated by ':'. Any other
                        // shape leaves every list empty.
                        string[] ss1 = m_NewFormatOCT.Split('|');
                        if (ss1.Length == 2)
                        {
                            foreach (string s1 in ss1[0].Split(';'))
                            {
                                string[] ss2 = s1.Split('~');
                                if (ss2.Length == 2)
                                {
                                    int nOpen = (int.Parse(ss2[0].Substring(0, 2)) * 10000 + int.Parse(ss2[0].Substring(3)) * 100);
                                    m_iOpenTime.Add(nOpen);
                                    int nClose = (int.Parse(ss2[1].Substring(0, 2)) * 10000 + int.Parse(ss2[1].Substring(3)) * 100);
                                    m_iCloseTime.Add(nClose);
                                }
                            }

                            string[] ss3 = ss1[1].Split(':');
                            if (ss3.Length == 2 && !string.IsNullOrWhiteSpace(ss3[1]))
                            {
                                //固定NewFormatOCT:0=No New, 1=Mon, 2=Tue, 3=Wed, 4=Thu, 5=Fri, 6=Sun
                                m_bNewFormatOCT = true;
                                m_iNewFormatOCT = int.Parse(ss3[1]);

                                foreach (string s1 in ss3[0].Split(';'))
                                {
                                    string[] ss2 = s1.Split('~');
                                    if (ss2.Length == 2)
                                    {
                                        int nOpen = (int.Parse(ss2[0].Substring(0, 2)) * 10000 + int.Parse(ss2[0].Substring(3)) * 100);
                                        m_iOpenTimeSpe.Add(nOpen);
                                        int nClose = (int.Parse(ss2[1].Substring(0, 2)) * 10000 + int.Parse(ss2[1].Substring(3)) * 100);
                                        m_iCloseTimeSpe.Add(nClose);
                                    }
                                }

                                //如果第一時間等於 16:00:00 代表從下個 DayofWeek 開始，先把 0~6 + 1，再取餘數
                                if (m_iOpenTimeSpe.Count > 0 && m_iOpenTimeSpe.First() >= 160000)
                                {
                                    int newValue = (m_iNewFormatOCT + 1) % 7;
                                    m_iNewFormatOCT = newValue;
                                }
                                else
                                {
                                    m_iNewFormatOCT = m_iNewFormatOCT % 7;
                                }
                            }
                        }
                    }
                }
                // A comparison chart keeps each symbol's sessions, in the order its symbols load.
                if (m_bMultiSymbol)
                {
                    // Removing an existing entry first keeps the five parallel lists aligned by
                    // index. A symbol that is loaded again moves to the end.
                    int i = m_symbolsOCT.IndexOf(symbol);
                    if (i >= 0)
                    {
                        m_symbolsOCT.RemoveAt(i);
                        m_iOpenTimesOCT.RemoveAt(i);
                        m_iCloseTimesOCT.RemoveAt(i);
                        m_iOpenTimesSpeOCT.RemoveAt(i);
                        m_iCloseTimesSpeOCT.RemoveAt(i);
                    }
                    m_symbolsOCT.Add(symbol);
                    m_iOpenTimesOCT.Add(m_iOpenTime.ToList());
                    m_iCloseTimesOCT.Add(m_iCloseTime.ToList());
                    m_iOpenTimesSpeOCT.Add(m_iOpenTimeSpe.ToList());
                    m_iCloseTimesSpeOCT.Add(m_iCloseTimeSpe.ToList());
                }
            }

            string dFormat;
            // Ticks below 0.0001 are turned into F6 text to avoid exponent notation, so 0.00005
            // becomes "0.000050". TC_setDecimalCnt then works out the decimal count from that
            // text.
            if (m_tick < 0.0001)
            {
                dFormat = Math.Round(m_tick, 6).ToString("F6");
            }
            else
            {
                dFormat = Math.Round(m_tick, 6).ToString();
            }
            TC_setDecimalCnt(dFormat);
        }
        #endregion

    }
}
