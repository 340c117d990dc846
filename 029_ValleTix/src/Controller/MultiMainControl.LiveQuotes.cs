/*
 * Receives quote callbacks for a chart that shows one symbol or a pair of symbols, and turns them
 * into bar lists, a real-time summary and option Greeks on the chart. QuoteAPI_OnQuoteData sorts
 * callbacks by data type. Daily and minute bar replies are checked against the symbols shown, the
 * chart period and the pending request in ProcessingDataParam. They are then merged into
 * OriDataList/XDataList, or into the second-symbol lists, under locks. After that the request is
 * cancelled, CombineData runs and the next request is released through TimerOrderData or
 * TimerOrderData2. Once the main symbol's bars first arrive, IsKDataReady is set and a full redraw
 * is queued on the dispatcher; later callbacks queue UpdateMuiltiData and UpdateRealTimeInfo.
 * Greeks replies are copied into realData and into the last bar of KDataList and XDataList.
 * CalScaleWidth sizes the price scale from the length of a price string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using GarviRex;
using System.IO.IsolatedStorage;
using ValleTix.Container;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Markup;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Entry point for quote data: DataType picks both how QuoteData is cast and what happens
        /// next. Types 1, 6 and 3, and any unknown type, return at once. Types 5, 4 and 2 break out
        /// of the switch and reach the shared tail, which queues redraws.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // isAddData and bRedraw are passed by ref to setNowData in the daily branch and are
            // later read by the dispatcher delegates in the tail.
            bool isAddData = false;
            bool bRedraw = false;
            // nSymbol stays empty unless a bar branch passes every check, so only a completed
            // main-symbol bar reply can set IsKDataReady below.
            string nSymbol = "";

            switch (DataType)
            {
                // Types 1 and 6 are handed to QuoteAPI_OnQuoteDataSyn with an empty last argument
                // and return, so none of the redraw tail runs for them here.
                case 1:  // 1DK
                case 6:  // Day K
                    QuoteAPI_OnQuoteDataSyn(SecurityType, DataType, QuoteData, "");
                    return;
                case 5:  // 1DK
                    // Locks on the payload object itself, so the whole branch holds that lock
                    // while it reads the TechanicalAnalysis.
                    lock (QuoteData) // protect Tech data
                    {
                        TechanicalAnalysis oTA = (TechanicalAnalysis)QuoteData;

                        SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK Begin " + oTA.Symbol + " " 
                            + oTA.StartTime + " " + oTA.EndTime);

                        // A reply for a symbol that is no longer shown is cancelled. The
                        // in-progress flags for both series are cleared before each timer method
                        // is called, so neither series is left waiting on this reply.
                        if (oTA.Symbol != m_symbol && oTA.Symbol != m_symbol2)
                        {
                            SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK Different Symbol Ignore " + oTA.Symbol);
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();
                            return;
                        }

                        // Daily bars are dropped the same way while the chart is set to the minute
                        // period.
                        if (m_type == (int)TC_TradePeriod.Min)
                        {
                            SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK Different Period Ignore " + oTA.Symbol);
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();
                            return;
                        }

                        // The reply must match the pending request in ProcessingDataParam on
                        // start, end and symbol. A mismatch is cancelled and FinishRecoverData is
                        // sent to the container, but the order flags are left as they are.
                        if (oTA.StartTime != ProcessingDataParam.StartTime || oTA.EndTime != ProcessingDataParam.EndTime || oTA.Symbol != ProcessingDataParam.Symbol)
                        {
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            Func.SendMessage(this, Define.MessageType.NotifyFromContainer, "FinishRecoverData", TC_StatusChange);
                            SystemLogger(Define.LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] RecoverData date different FinishRecoverData " + ProcessingDataParam.Symbol
                                + " " + ProcessingDataParam.StartTime + " " + ProcessingDataParam.EndTime);
                            return;
                        }

                        // When start and end both equal TC_RecoverType.FirstOne, the history is
                        // reloaded from scratch, so OriDataList is emptied before the symbol
                        // branch runs.
                        if (oTA.StartTime == (int)TC_RecoverType.FirstOne && oTA.EndTime == (int)TC_RecoverType.FirstOne)
                        {
                            OriDataList.Clear();
                        }

                        nSymbol = oTA.Symbol;
                        if (oTA.Symbol == m_symbol)
                        {
                            // The locks are taken in the order XDataList then OriDataList, here
                            // and in the minute branch; the second symbol uses XDataList2 then
                            // OriDataList2. Code that needs both locks should keep the same order.
                            lock (XDataList)
                            {
                                lock (OriDataList)
                                {
                                    // An empty OriDataList means a full reload, so the derived
                                    // XDataList and KDataList are cleared as well and rebuilt from
                                    // this reply.
                                    if (OriDataList.Count < 1)
                                    {
                                        XDataList.Clear();
                                        KDataList.Clear();
                                    }

                                    // Send data to indicatorinfo
                                    GarviRex.TechanicalAnalysisItem dataGetter = new GarviRex.TechanicalAnalysisItem();
                                    
                                    // 處理每日資料
                                    setDKDataExtend(oTA, dataGetter, OriDataList, XDataList);
                                    // The first close in OriDataList, converted to display text,
                                    // sets the price-scale width. CalScaleWidth clears
                                    // needSetScaleWidth, so this runs once each time the flag is
                                    // raised.
                                    if (needSetScaleWidth && OriDataList.Count > 0)
                                    {
                                        string referPrice = TCoreAPI.Util.ConvertToDisplay(oTA.Symbol, OriDataList.First().Close);
                                        CalScaleWidth(referPrice);
                                    }

                                    if (OriDataList.Count > 0)
                                        SystemLogger(Define.LogStatus.Debug, this, "OriDataList FirstDate = " + OriDataList.First().Date.ToString() + ", LastDate = " + OriDataList.Last().Date.ToString());
                                    SystemLogger(Define.LogStatus.Debug, this, "LastQuote1 ---> Date:" + m_LastQuote1.Date.ToString());
                                    string DebugInfo = "LastQuote1:" + nSymbol + "," + m_LastQuote1.utcDate + "," + m_LastQuote1.utcTime + "," + m_LastQuote1.Open + "," + m_LastQuote1.High + "," + m_LastQuote1.Low + "," + m_LastQuote1.Close + "," + m_LastQuote1.Volume + "," + m_LastQuote1.todayVolume;
                                    SystemLogger(Define.LogStatus.Debug, this, DebugInfo);

                                    // 如果有最新报价就以最新报价取代日K
                                    if (m_LastQuote1.Date > 0)
                                    {
                                        // A positive m_LastQuote1.Date means a live quote is held.
                                        // setNowData lays it over the newest daily bar and may set
                                        // isAddData and bRedraw through the ref arguments.
                                        setNowData(oTA.Symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref isAddData, ref bRedraw);
                                    }
                                }
                            }

                            // Cancellation and CombineData run after the locks are released. Then
                            // IsOrderDataIng and isChangeSymbol are cleared before TimerOrderData,
                            // so the next main-series request is released only once this data is
                            // merged.
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            CombineData();
                            
                            // 開啟唯一下單更新主頁籤
                            IsOrderDataIng = false;
                            isChangeSymbol = false;
                            TimerOrderData();
                        }
                        else if (oTA.Symbol == m_symbol2)
                        {
                            // The second symbol clears only XDataList2 on reload. It leaves
                            // KDataList and the scale width alone and does not touch
                            // isChangeSymbol.
                            lock (XDataList2)
                            {
                                lock (OriDataList2)
                                {
                                    if (OriDataList2.Count < 1)
                                    {
                                        XDataList2.Clear();
                                    }

                                    // 處理每日資料
                                    // Send data to indicatorinfo
                                    GarviRex.TechanicalAnalysisItem dataGetter = new GarviRex.TechanicalAnalysisItem();

                                    setDKDataExtend(oTA, dataGetter, OriDataList2, XDataList2);

                                    if (m_LastQuote2.Date > 0)
                                    {
                                        setNowData(oTA.Symbol, m_LastQuote2, OriDataList2, XDataList2, todayDataList2, ref isAddData, ref bRedraw);
                                    }
                                }
                            }
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            CombineData();

                            // 開啟唯一下單更新主頁籤
                            IsOrderData2Ing = false;
                            TimerOrderData2();
                        }

                        SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK End " + oTA.Symbol);
                    }
                    break;
                // Minute-bar replies follow the same checks as daily ones, but add today's bars
                // back in and may start a history extension.
                case 4:  // 1MK
                    lock (QuoteData) // protect TechanicalAnalysisItem
                    {
                        GarviRex.TechanicalAnalysis oTA = (GarviRex.TechanicalAnalysis)QuoteData;

                        SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Begin " + oTA.Symbol + " "
                            + oTA.StartTime + " " + oTA.EndTime);

                        if (oTA.Symbol != m_symbol && oTA.Symbol != m_symbol2)
                        {
                            SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Different Symbol Ignore " + oTA.Symbol);
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();
                            return;
                        }

                        // Minute data is kept only when the chart period is minutes and
                        // m_minute_interval is positive.
                        if (m_type != (int)TC_TradePeriod.Min || m_minute_interval <= 0)
                        {
                            SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Different Period Ignore " + oTA.Symbol);
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            IsOrderDataIng = false;
                            TimerOrderData();
                            IsOrderData2Ing = false;
                            TimerOrderData2();
                            return;
                        }

                        // The same ProcessingDataParam match as in the daily branch.
                        if (oTA.StartTime != ProcessingDataParam.StartTime || oTA.EndTime != ProcessingDataParam.EndTime || oTA.Symbol != ProcessingDataParam.Symbol)
                        {
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            Func.SendMessage(this, Define.MessageType.NotifyFromContainer, "FinishRecoverData", TC_StatusChange);
                            SystemLogger(Define.LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] RecoverData date different FinishRecoverData " + ProcessingDataParam.Symbol
                                + " " + ProcessingDataParam.StartTime + " " + ProcessingDataParam.EndTime);
                            return;
                        }

                        // 週期內資料多次Recover Start
                        if (oTA.StartTime == (int)TC_RecoverType.FirstOne && oTA.EndTime == (int)TC_RecoverType.FirstOne)
                        {
                            OriDataList.Clear();
                        }

                        nSymbol = oTA.Symbol;
                        if (oTA.Symbol == m_symbol)
                        {
                            lock (XDataList)
                            {
                                lock (OriDataList)
                                {
                                    // needAdd marks a reload from empty; today's bars in
                                    // todayDataList are then replayed onto XDataList after the
                                    // history. While OriDataList already holds bars, a FirstOne
                                    // reply is not merged, as the existing comment explains.
                                    bool needAdd = false;
                                    if (OriDataList.Count < 1)
                                    {
                                        XDataList.Clear();
                                        KDataList.Clear();
                                        needAdd = true;
                                    }

                                    // TC_RecoverType.FirstOne是第一次回覆資料，這代表是從上次資料段到這次中間有斷層
                                    // 所以第一次回覆的歷史資料為過去資料，不能處理，
                                    // 過去資料會另外回覆
                                    if (OriDataList.Count < 1 || oTA.StartTime != (int)TC_RecoverType.FirstOne)
                                    {
                                        // Send data to indicatorinfo
                                        GarviRex.TechanicalAnalysisItem dataGetter = new GarviRex.TechanicalAnalysisItem();
                                        // 處理每分鐘資料
                                        setMKDataExtend(oTA, dataGetter, OriDataList, XDataList);
                                        // Same one-time scale-width sizing as in the daily branch,
                                        // taken from the first minute close.
                                        if (needSetScaleWidth && OriDataList.Count > 0)
                                        {
                                            string referPrice = TCoreAPI.Util.ConvertToDisplay(oTA.Symbol, OriDataList.First().Close);
                                            CalScaleWidth(referPrice);
                                        }
                                    }

                                    if (needAdd)
                                    {
                                        // Each bar is cloned before setNowDataToMK, so XDataList
                                        // never shares objects with todayDataList. A bar that
                                        // throws is logged by stack trace and the loop goes on
                                        // with the rest.
                                        foreach (KData data in todayDataList)
                                        {
                                            try
                                            {
                                                setNowDataToMK(data.Clone(), XDataList, false);
                                            }
                                            catch (Exception ex)
                                            {
                                                SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                            }

                            // A realData with no date yet is seeded from a clone of the last
                            // KDataList bar; this read happens outside the list locks.
                            if (realData.utcDate <= 0 && KDataList.Count > 0)
                            {
                                realData = KDataList.Last().Clone();
                            }

                            // 第一次報價且無報價剛好收到勾稽為空rawdata 補一個close為零值
                            if (m_LastQuote1.utcDate == 0 && XDataList.Count > 0)
                            {
                                SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK LastQuote1.Clone " + oTA.Symbol + " utcDate=0 && XDataList.Count=" + XDataList.Count);
                                m_LastQuote1 = XDataList.Last().Clone();
                            }

                            // 單商品報價不會更新realData需補上
                            if (string.IsNullOrWhiteSpace(m_symbol2))
                            {
                                // A one-symbol chart gets no realData updates from the pair logic,
                                // so close and volumes are copied from m_LastQuote1.
                                realData.Close = m_LastQuote1.Close;
                                realData.Volume = m_LastQuote1.Volume;
                                realData.todayVolume = m_LastQuote1.todayVolume;
                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                            }

                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            // isExtendRecover records whether the extension path took over
                            // CombineData and the flag reset. In that case TimerOrderData is not
                            // called here and isChangeSymbol is left as it is.
                            bool isExtendRecover = false;
                            if (m_startTime == "2") // 每次收到1MK開始時間為2表示為更多歷史週期內取第一次資料
                            {
                                if (TC_ContainerType != 2 || TC_isNormalType) // 非沒有延展型態，或為延展一般K線
                                {
                                    // m_bNeedFirstExt is cleared at once, so the extension request
                                    // is issued only once until something sets the flag again.
                                    if (m_bNeedFirstExt)
                                    {
                                        m_bNeedFirstExt = false;
                                        isExtendRecover = true;
                                        // showtime defaults to the current UTC time. It is
                                        // replaced by the first bar's time only when utcDate lies
                                        // strictly between 19110101 and 21001231 and utcTime is 0
                                        // to 235959, which rejects unset or garbage values.
                                        DateTime showtime = DateTime.UtcNow;
                                        if (OriDataList.Count > 0)
                                        {
                                            KData dFirstData = OriDataList.First().Clone();
                                            if (dFirstData.utcDate > 19110101 && dFirstData.utcDate < 21001231 && dFirstData.utcTime >= 0 && dFirstData.utcTime < 240000)
                                            {
                                                // UtcToLocal yields a local DateTime, and
                                                // ToUniversalTime turns it back into UTC for
                                                // ExtendRecoverData.
                                                showtime = UtcToLocal(dFirstData.utcDate, dFirstData.utcTime);
                                                showtime = showtime.ToUniversalTime();
                                            }
                                        }

                                        CombineData(); // 下次延展所需開始日期 為第一個intervalBar後第一根

                                        // 開啟唯一下單更新主頁籤
                                        IsOrderDataIng = false;

                                        // For TC_TimeType 4 the extension span is reduced by 2
                                        // when it is above 2. For example, an m_day_count_minK of
                                        // 5 gives 3, while 2 stays 2.
                                        if (TC_TimeType == 4)
                                        {
                                            int extDay = m_day_count_minK; // 比較Query資料來源時間
                                            if (extDay > 2) // 延展資料已跨假日
                                                extDay -= 2; // 往前回推之單位，資料已有顯示不包含資料更新過渡期間

                                            ExtendRecoverData(showtime, extDay);
                                        }
                                        else
                                            ExtendRecoverData(showtime, m_day_count_minK);
                                    }
                                }
                            }

                            // This is the normal completion when no extension was started, and
                            // matches the daily branch.
                            if (!isExtendRecover)
                            {
                                CombineData();

                                // 開啟唯一下單更新主頁籤
                                IsOrderDataIng = false;
                                isChangeSymbol = false;
                                TimerOrderData();
                            }
                        }
                        else if (oTA.Symbol == m_symbol2)
                        {
                            // The second-symbol minute path mirrors the first, but without scale
                            // sizing, realData seeding or any extension.
                            lock (XDataList2)
                            {
                                lock (OriDataList2)
                                {
                                    bool needAdd = false;
                                    if (OriDataList2.Count < 1)
                                    {
                                        XDataList2.Clear();
                                        needAdd = true;
                                    }

                                    if (OriDataList2.Count < 1 || oTA.StartTime != (int)TC_RecoverType.FirstOne)
                                    {
                                        // Send data to indicatorinfo
                                        GarviRex.TechanicalAnalysisItem dataGetter = new GarviRex.TechanicalAnalysisItem();

                                        // 處理每分鐘資料
                                        setMKDataExtend(oTA, dataGetter, OriDataList2, XDataList2);
                                    }

                                    if (needAdd)
                                    {
                                        foreach (KData data in todayDataList2)
                                        {
                                            try
                                            {
                                                setNowDataToMK(data.Clone(), XDataList2, false);
                                            }
                                            catch (Exception ex)
                                            {
                                                SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                            }

                            // Here CombineData runs before m_LastQuote2 is seeded, the reverse of
                            // the main-symbol order.
                            CancelOrder(oTA.Symbol, oTA.StartTime.ToString(), oTA.EndTime.ToString(), oTA.DataType);
                            CombineData();

                            // 第一次報價且無報價剛好收到勾稽為空rawdata 補一個close為零值
                            if (m_LastQuote2.utcDate == 0 && XDataList2.Count > 0)
                            {
                                SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK LastQuote2.Clone " + oTA.Symbol + " utcDate=0 && XDataList2.Count=" + XDataList2.Count);
                                m_LastQuote2 = XDataList2.Last().Clone();
                            }
                            // 開啟唯一下單更新主頁籤
                            IsOrderData2Ing = false;
                            isChangeSymbol = false;
                            TimerOrderData2();
                        }
                        else
                        {
                            SystemLogger(Define.LogStatus.Debug, this, oTA.Symbol + "!=" + m_symbol);
                        }

                        SystemLogger(Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK End " + oTA.Symbol);
                    }
                    break;
                case 2:
                    // Time-and-sales data for the main symbol only: the first item's trading price
                    // is kept in lFirstTradePrice.
                    TimeAndSales tmpSales = (TimeAndSales)QuoteData;
                    if (tmpSales.Symbol != m_symbol) { return; }
                    if (tmpSales.ItemCount > 0)
                    {
                        TimeAndSalesItem tmpSalesItem = new TimeAndSalesItem();
                        tmpSales.GetItem(0, tmpSalesItem);
                        lFirstTradePrice = tmpSalesItem.TradingPrice;
                    }
                    // UpdateReferPrice runs on a new thread, so this callback goes on without
                    // waiting. The code then breaks into the shared tail.
                    Thread th = new Thread(new ThreadStart(delegate ()
                    {
                        UpdateReferPrice(tmpSales.Symbol);
                    }));
                    th.Start();
                    break;

                case 3:
                    return;

                default:
                    return;
            }
            // While the control is closing, nothing is queued on the dispatcher once the data is
            // stored.
            if (isCloseing)
                return;

            // 選擇是否要撈尚未產生的即時K線
            if (m_shift == 0)
                drawRealTime = true;
            else
                drawRealTime = false;

            try
            {
                // This is the first completed main-symbol bar reply. The container is told the
                // query ended, IsKDataReady is set, and a full redraw is queued. Both flags are
                // set true inside the delegate, so AddData4UpdateTechs, DrawTechs and
                // RedrawXLineCursor all run.
                if (!IsKDataReady && nSymbol == m_symbol)
                {
                    Func.SendMessage(this, MessageType.NotifyFromContainer, M_EndQueryKData, M_GroupName);
                    IsKDataReady = true;
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        // 模擬K繪製遺漏的畫線,這邊也強制一次重畫
                        RealCloseLine = true;
                        isAddData = true;
                        bRedraw = true;
                        DrawReviseMoveTest();
                        if (isAddData || bRedraw)
                        {
                            if (isAddData)
                                AddData4UpdateTechs();
                            if (bRedraw)
                                DrawTechs(m_nDrawLastBar);
                            RedrawXLineCursor();
                        }
                    }));
                }
                if (IsKDataReady)
                {
                    // The delegate captures bRedraw as a variable, not its value. When both
                    // delegates are queued in one call, the earlier one at the same priority runs
                    // first and sets it true before this one reads it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        UpdateMuiltiData(bRedraw);
                    }));

                    // 即時資訊
                    UpdateRealTimeInfo();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from queuing or from UpdateRealTimeInfo are only logged by stack
                // trace; the stored data stays as merged.
                SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Derives a scale width from the display length of a price: length × 6 + 15 without a
        /// slash, + 11 with one, and 3 less if there is a decimal point. For example, "1234.5"
        /// gives 6 × 6 + 15 − 3 = 48.
        /// </summary>
        public void CalScaleWidth(string referPrice)
        {
            // Resetting to zero while needSetScaleWidth is set lets the width shrink for a new
            // symbol. Otherwise the width can only grow.
            if (needSetScaleWidth)
                m_scalseWidth = 0;
            double need = 0;
            if (!referPrice.Contains("/"))
            {
                need = Convert.ToSingle(referPrice.Length * 6 + 15);
                if (referPrice.Contains("."))
                    need = need - 3;
            }
            else
            {
                need = Convert.ToSingle(referPrice.Length * 6 + 11);
                if (referPrice.Contains("."))
                    need = need - 3; // 有小數點字型較小
            }

            // The width is pushed to the containers only when it grows, which avoids a layout pass
            // for every price.
            if (m_scalseWidth < need)
            {
                m_scalseWidth = need;
                TC_SetContainerScaleWidth(m_scalseWidth);
            }

            if (needSetScaleWidth) needSetScaleWidth = false;
        }

        /// <summary>
        /// Applies one width to every container in mapTechContainers and to the time line, so all
        /// panes keep their price scales lined up.
        /// </summary>
        public void TC_SetContainerScaleWidth(double width)
        {
            foreach (KeyValuePair<int, ValleTixContainer> item in mapTechContainers)
            {
                item.Value.ScaleWidth = width;
            }
            timeLine.m_vScaleWidth = width;
        }

        private void UpdateRealTimeInfo()
        {
            // The summary is only built for a one-symbol chart, when bars exist and Numerator is
            // non-zero; otherwise nothing happens.
            if (string.IsNullOrWhiteSpace(m_symbol2))
            {
                if (KDataList != null && KDataList.Count > 0)
                {
                    if (Numerator != 0)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                        {
                            try
                            {
                                // The bar is cloned when the delegate runs on the UI thread, not
                                // when it is queued, so it shows the newest bar at that time.
                                KData kdata = KDataList.Last().Clone();

                                // long.MinValue marks a missing value: prices show as blank text,
                                // volumes as 0, and UPDOWN as 0.
                                todayData_db.Rows[0]["OPEN"] = TC_TradeFormat(kdata.Open == long.MinValue ? "" : Util.ConvertToDisplay2(m_symbol, kdata.Open, true, m_DecimalCnt), "");
                                todayData_db.Rows[0]["HIGH"] = TC_TradeFormat(kdata.High == long.MinValue ? "" : Util.ConvertToDisplay2(m_symbol, kdata.High, true, m_DecimalCnt), "");
                                todayData_db.Rows[0]["LOW"] = TC_TradeFormat(kdata.Low == long.MinValue ? "" : Util.ConvertToDisplay2(m_symbol, kdata.Low, true, m_DecimalCnt), "");
                                todayData_db.Rows[0]["CLOSE"] = TC_TradeFormat(kdata.Close == long.MinValue ? "" : Util.ConvertToDisplay2(m_symbol, kdata.Close, true, m_DecimalCnt), "");

                                todayData_db.Rows[0]["VOLUME"] = kdata.todayVolume == long.MinValue ? 0 : kdata.todayVolume;
                                todayData_db.Rows[0]["QTY"] = kdata.Volume == long.MinValue ? 0 : kdata.Volume;
                                DateTime dtTemp = UtcToLocal(kdata.utcDate, kdata.utcTime);

                                // 採用API 'TATRADINGDATE'改寫交易日邏輯
                                if (isTWFSymbol() && kdata.TATRADINGDATE > 0)
                                {
                                    dtTemp = UtcToLocal((int)kdata.TATRADINGDATE, kdata.utcTime);
                                }
                                todayData_db.Rows[0]["DATE"] = string.Format("{0:yyyy/MM/dd}", dtTemp);
                                todayData_db.Rows[0]["TIME"] = string.Format("{0:HH:mm:ss}", dtTemp);
                                if (kdata.Open == long.MinValue || kdata.Close == long.MinValue)
                                {
                                    todayData_db.Rows[0]["UPDOWN"] = 0;
                                }
                                else
                                {
                                    // UPDOWN is Close minus Open of the same bar in raw units
                                    // before display conversion. For example, a close of 10250 and
                                    // an open of 10200 give 50.
                                    long updown = kdata.Close - kdata.Open;
                                    todayData_db.Rows[0]["UPDOWN"] = TC_TradeFormat(TCoreAPI.Util.ConvertToDisplay2(m_symbol, updown, true, m_DecimalCnt), "");
                                }

                                // The reference price is the previous bar's close when there are
                                // at least two bars; otherwise it is this bar's open.
                                if (KDataList.Count > 1)
                                {
                                    TC_RefPrice = KDataList[KDataList.Count - 2].Close;
                                }
                                else
                                {
                                    TC_RefPrice = kdata.Open;
                                }

                                // Every RTList subscriber gets the same cloned bar, in list order.
                                foreach (RealTimeInterface item in RTList)
                                {
                                    item.TC_RealTimeData(kdata);
                                }
                            }
                            catch (Exception ex)
                            {
                                SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                            }
                        }));
                    }
                }
            }
        }

        // 解析Options Greeks回來的資料
        private bool ParseOptGreeksData(qdOptionGreeks qData)
        {
            // Returns false only for a symbol other than the main one; otherwise it returns true.
            // Each path through the checks below calls UpdateRealDataGreeks exactly once.
            if (qData.Symbol != m_symbol)
                return false;
            // 先更新realData，有Kdata的情況先更新kdata
            bool isUpdated = false;
            if (IsKDataReady)
            {
                if (XDataList.Count > 0)
                {
                    UpdateRealDataGreeks(qData);
                    isUpdated = true;
                }
                else if (OriDataList.Count > 0)
                {
                    UpdateRealDataGreeks(qData);
                    isUpdated = true;
                }
            }
            else if (todayDataList.Count > 0)
            {
                UpdateRealDataGreeks(qData);
                isUpdated = true;
            }
            if (!isUpdated)
            {
                UpdateRealDataGreeks(qData);
            }

            // 更新Multi
            if (IsKDataReady)
            {
                // Before IsKDataReady there is nothing to refresh, so the Greeks are only stored.
                UpdateMuiltiData(false);

                // When Greeks need drawing and the last bar is in view (TC_ViewBarIndex <
                // TC_TotalBarCount ≤ TC_ViewBarIndex + TC_ViewBarCount), the draw timer is
                // shortened to 100 ms and at least one last bar is marked for redraw. For example,
                // index 100, count 50 and total 130 qualify.
                if (IsNeedGreeksUpdate && (TC_TotalBarCount >TC_ViewBarIndex && TC_TotalBarCount <= (TC_ViewBarIndex + TC_ViewBarCount)))
                {
                    m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                    if (m_nDrawLastBar < 1)
                        m_nDrawLastBar = 1;
                }
            }
            return true;
        }

        // Greeks相關
        private void UpdateRealDataGreeks(qdOptionGreeks qData)
        {
            try
            {
                // Copies the quote's trading day, hours and Greeks into realData. It then replaces
                // the last bar of KDataList and of XDataList with an updated clone. Only XDataList
                // is locked while that happens.
                if (qData.Symbol == m_symbol)
                {
                    // Data
                    realData.utcDate = qData.TradingDay;
                    realData.utcTime = qData.TradingHours;
                    // 單商品報價不會更新realData需補上
                    if (string.IsNullOrWhiteSpace(m_symbol2))
                    {
                        realData.Close = m_LastQuote1.Close;
                        realData.Volume = m_LastQuote1.Volume;
                        realData.todayVolume = m_LastQuote1.todayVolume;
                        realData.UnchVolume = m_LastQuote1.UnchVolume;
                    }

                    // Data - Greeks
                    realData.ImpVol = qData.ImpVol;
                    realData.VIX = qData.VIX;
                    realData.Delta = qData.Delta;
                    realData.Gamma = qData.Gamma;
                    realData.Vega = qData.Vega;
                    realData.Theta = qData.Theta;
                    realData.Rho = qData.Rho;

                    // Data - Greeks Day Gamma
                    realData.CallOI = qData.GetGreeksValue("CallOI");
                    realData.CallVol = qData.GetGreeksValue("CallVol");
                    realData.PutOI = qData.GetGreeksValue("PutOI");
                    realData.PutVol = qData.GetGreeksValue("PutVol");
                    realData.VIX1 = qData.GetGreeksValue("VIX1");
                    realData.VIX2 = qData.GetGreeksValue("VIX2");

                    // KData
                    if (KDataList != null)
                    {
                        if (KDataList.Count > 0)
                        {
                            KData lastData = KDataList.Last().Clone();
                            // A zero or negative ImpVol leaves the bar's Greeks as they were, but
                            // the clone is still written back.
                            if (realData.ImpVol > 0) // 零值省略不處理
                            {
                                lastData.ImpVol = realData.ImpVol;
                                lastData.VIX = realData.VIX;
                                lastData.Delta = realData.Delta;
                                lastData.Gamma = realData.Gamma;
                                lastData.Vega = realData.Vega;
                                lastData.Theta = realData.Theta;
                                lastData.Rho = realData.Rho;

                                // todayOI 用來處理VIX1與VIX2的轉換，由於需依據ImpVol來處理，只好在realData處理
                                lastData.CallOI = realData.CallOI;
                                lastData.CallVol = realData.CallVol;
                                lastData.PutOI = realData.PutOI;
                                lastData.PutVol = realData.PutVol;
                                lastData.VIX1 = realData.VIX1;
                                lastData.VIX2 = realData.VIX2;
                            }
                            KDataList[KDataList.Count - 1] = lastData;    // 在尚未收到rawdata只收到ImpVol後,會導致KDataList最後一個的Greeks資訊無法更新!
                        }
                    }

                    // OriDataList & XDataList
                    lock (XDataList)
                    {
                        // The null check comes after the lock on XDataList, so it protects only
                        // the Count and Last calls and not the lock itself.
                        if (XDataList != null)
                        {
                            if (XDataList.Count > 0)
                            {
                                KData lastData = XDataList.Last().Clone();
                                if (realData.ImpVol > 0) // 零值省略不處理
                                {
                                    lastData.ImpVol = realData.ImpVol;
                                    lastData.VIX = realData.VIX;
                                    lastData.Delta = realData.Delta;
                                    lastData.Gamma = realData.Gamma;
                                    lastData.Vega = realData.Vega;
                                    lastData.Theta = realData.Theta;
                                    lastData.Rho = realData.Rho;

                                    // todayOI 用來處理VIX1與VIX2的轉換，由於需依據ImpVol來處理，只好在realData處理
                                    lastData.CallOI = realData.CallOI;
                                    lastData.CallVol = realData.CallVol;
                                    lastData.PutOI = realData.PutOI;
                                    lastData.PutVol = realData.PutVol;
                                    lastData.VIX1 = realData.VIX1;
                                    lastData.VIX2 = realData.VIX2;
                                }
                                XDataList[XDataList.Count - 1] = lastData;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks symbols up through the quote API only while connected, while lookup updates are
        /// enabled and while not closing; otherwise it returns null, which callers must handle.
        /// </summary>
        public List<string> TC_SymbolLookup(string symbol)
        {
            if (isQuoteApiConnected && isOnSymbolLookupUpdate && !isCloseing)
            {
                return Quote.SymbolLookup(QuoteAPI, 0, symbol);
            }
            return null;
        }
    }
}
