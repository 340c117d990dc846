/*
 * Handles three jobs for a chart control: finding the highest and lowest prices in the visible
 * bars, taking in historical quote replies, and wrapping a few quote-API calls.
 * QuoteAPI_OnQuoteData handles daily (DK) and minute (MK) replies. It accepts a reply only when it
 * matches the pending subQuoteKey and passes the symbol and period checks. It then merges the data
 * into OriDataList and XDataList, closes the request with CancelOrder, and calls CombineData.
 * After that it clears IsOrderDataIng and calls TimerOrderData, then queues drawing on the UI
 * dispatcher. Both reply paths lock XDataList before OriDataList.
 */
using I4Framework.Define;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GarviRex;
using I4Framework;
using System.Globalization;

namespace MelneTec.ValleTix.Controller {
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface {

        /// <summary>
        /// Scans the visible window from TC_ViewBarIndex for TC_ViewBarCount bars, clipped to
        /// KDataList.Count. For example, an index of 10, a count of 50 and 40 bars means the first
        /// bar is 10 and the loop covers 11 to 39. The first bar sets the starting values without
        /// the positive-price check. An out-of-range start sets all four fields to zero. An
        /// exception is only logged, so the fields may be left partly updated.
        /// </summary>
        public void GetViewMaxMin() {
            try {
                int start = TC_ViewBarIndex;
                if (start >= 0 && start < KDataList.Count) {
                    max_price_index = start;
                    min_price_index = start;

                    KData data = KDataList[start];

                    max_price = data.High;
                    min_price = data.Low;
                    int end = start + TC_ViewBarCount;
                    for (int i = start + 1; i < end && i < KDataList.Count; i++) {
                        data = KDataList[i].Clone();
                        // Bars with a High, Open or Low of zero or less are skipped, so empty bars
                        // cannot pull the minimum down to zero.
                        if (data.High > 0 && data.Open > 0 && data.Low > 0) {
                            if (data.High > max_price) {
                                max_price = data.High;
                                max_price_index = i;
                            }
                            if (data.Low < min_price) {
                                min_price = data.Low;
                                min_price_index = i;
                            }
                        }
                    }
                }
                else {
                    max_price_index = 0;
                    min_price_index = 0;
                    max_price = 0;
                    min_price = 0;
                }
            }
            catch (Exception ex) {
                SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs for each quote-API data callback. DK and MK replies are filtered, merged and drawn.
        /// The history-only path uses the synchronous handler and then still reaches the redraw
        /// step. Real-time-only, CDP, ANN and any other type return at once without drawing.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData) {
            string nSymbol = "";
            bool isAddData = false;
            bool bRedraw = false;

            switch (DataType) {
                // nSymbol stays empty on this path, so no symbol is recorded and the first-ready
                // branch below is skipped unless m_symbol is also empty.
                case (int)LormeLinDataType.DATA_TYPE_HISTORY_ONLY:
                    QuoteAPI_OnQuoteDataSyn(SecurityType, DataType, QuoteData);
                    break;
                case (int)LormeLinDataType.DATA_TYPE_REALTIME_ONLY:
                    return;
                case (int)LormeLinDataType.DATA_TYPE_1DK: {
                        lock (QuoteData) {
                            GarviRex.TechanicalAnalysis DKData = (GarviRex.TechanicalAnalysis)QuoteData;
                            // The reply must equal the pending key, built as "DK" + symbol + start
                            // + end; for example, "AB", 1 and 2 give "DKAB12". Clearing the key
                            // means a repeat delivery of the same reply is dropped at this check.
                            if (subQuoteKey == ("DK" + DKData.Symbol + DKData.StartTime + DKData.EndTime))
                                subQuoteKey = "";
                            else
                                return;

                            SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK Begin " + DKData.Symbol);
                            // Only the instance whose hash code is stored in m_nRecoveringHashCode
                            // processes the reply; any other instance returns here.
                            if (m_nRecoveringHashCode != this.GetHashCode()) {
                                return;
                            }

                            //~~~附屬圖不做做對商品的偵測
                            if (DKData.Symbol != m_symbol && TC_cboChangesymbolList.Count == 0) {
                                // Ending a consumed reply always takes three steps: cancel the
                                // order, clear IsOrderDataIng, and call TimerOrderData so the next
                                // request can be sent.
                                SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK Different Symbol Ignore " + DKData.Symbol);
                                CancelOrder(DKData.Symbol, DKData.StartTime.ToString(), DKData.EndTime.ToString(), DKData.DataType);
                                IsOrderDataIng = false;
                                TimerOrderData();
                                return;
                            }
                            // A daily reply that arrives while the chart is set to the minute
                            // period is discarded, and the request is still closed.
                            if (m_type == (int)TC.PERIOD_TYPE_MIN) {
                                //~~~ 目前在日線報價也收到分線的資料(服線器端突發直報問題)
                                SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK Different Period Ignore " + DKData.Symbol);
                                CancelOrder(DKData.Symbol, DKData.StartTime.ToString(), DKData.EndTime.ToString(), DKData.DataType);
                                IsOrderDataIng = false;
                                TimerOrderData();
                                return;
                            }

                            nSymbol = DKData.Symbol;

                            // A reply for a different symbol gets this far only when
                            // TC_cboChangesymbolList has entries. That reply merges nothing and is
                            // not cancelled here, but it still logs its end and sends
                            // M_OnQuoteDataEnd.
                            if (DKData.Symbol == m_symbol) {
                                // Takes the locks in the same order as the MK path, XDataList then
                                // OriDataList.
                                lock (XDataList) {
                                    lock (OriDataList) {
                                        // An empty OriDataList marks a first load, so the old
                                        // KDataList bars are dropped before the merge.
                                        if (OriDataList.Count < 1)
                                            KDataList.Clear();
                                        setDKDataExtend(DKData, new TechanicalAnalysisItem(), OriDataList, XDataList);
                                        SystemLogger(I4Framework.Define.LogStatus.Debug, this, "LastQuote1 ---> Date:" + m_LastQuote1.Date);
                                        string msg = string.Format("LastQuote1:{0},{1},{2},{3},{4},{5},{6},{7},{8}"
                                        , nSymbol
                                        , m_LastQuote1.utcDate, m_LastQuote1.utcTime
                                        , m_LastQuote1.Open, m_LastQuote1.High, m_LastQuote1.Low, m_LastQuote1.Close
                                        , m_LastQuote1.Volume, m_LastQuote1.todayVolume);
                                        SystemLogger(I4Framework.Define.LogStatus.Debug, this, msg);
                                        // The latest live quote is applied on top of the history
                                        // only when it carries a date.
                                        if (m_LastQuote1.Date > 0) {
                                            // Once the live bar has been applied it is not applied
                                            // again; the request still finishes below.
                                            if (!isSetNowData) {
                                                setNowData(DKData.Symbol, m_LastQuote1, OriDataList, XDataList, todayDataList, ref isAddData, ref bRedraw);
                                            }
                                        }
                                    }
                                }
                                // The order is closed and CombineData runs before IsOrderDataIng
                                // is cleared, so the next request from TimerOrderData starts after
                                // the data is combined.
                                CancelOrder(DKData.Symbol, DKData.StartTime.ToString(), DKData.EndTime.ToString(), DKData.DataType);
                                CombineData();
                                IsOrderDataIng = false;
                                TimerOrderData();
                            }
                            SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK End " + DKData.Symbol);


                            I4Framework.Func.SendMessage(this, MessageType.WindowsMessage, M_OnQuoteDataEnd, M_GroupName);
                            break;
                        }
                    }
                case (int)LormeLinDataType.DATA_TYPE_1MK: {
                        lock (QuoteData) {
                            GarviRex.TechanicalAnalysis MKData = (GarviRex.TechanicalAnalysis)QuoteData;
                            if (subQuoteKey == "MK" + MKData.Symbol + MKData.StartTime + MKData.EndTime)
                                subQuoteKey = "";
                            else
                                return;

                            SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Begin " + MKData.Symbol);
                            if (m_nRecoveringHashCode != this.GetHashCode())
                                return;

                            //~~~附屬圖不做做對商品的偵測
                            if (MKData.Symbol != m_symbol && TC_cboChangesymbolList.Count == 0) {
                                SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Different Symbol Ignore " + MKData.Symbol);
                                CancelOrder(MKData.Symbol, MKData.StartTime.ToString(), MKData.EndTime.ToString(), MKData.DataType);
                                IsOrderDataIng = false;
                                TimerOrderData();
                                return;
                            }
                            // Minute replies are accepted only for minute-period charts with a
                            // positive minute interval.
                            if (m_type != (int)TC.PERIOD_TYPE_MIN || m_minute_interval <= 0) {
                                //~~~ 目前在日線報價也收到分線的資料(服線器端突發直報問題)
                                SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Different Period Ignore " + MKData.Symbol);
                                CancelOrder(MKData.Symbol, MKData.StartTime.ToString(), MKData.EndTime.ToString(), MKData.DataType);
                                IsOrderDataIng = false;
                                TimerOrderData();
                                return;
                            }

                            nSymbol = MKData.Symbol;

                            if (MKData.Symbol == m_symbol) {
                                // This is the "today" key: "4,AB,2,2" for symbol "AB".
                                string addTodayKey = "4," + MKData.Symbol + ",2,2";
                                // A reply with start and end both 0 is dropped outright; it is not
                                // cancelled and does not clear IsOrderDataIng.
                                if (MKData.StartTime == 0 && MKData.EndTime == 0) {
                                    SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Ignore StartTime:0 EndTime:0 Symbol1:" + MKData.Symbol);
                                    return;
                                }
                                // A reply with start and end both 2 is accepted only if its today
                                // key was registered in dictNeedAddToday. Removing the entry means
                                // a second such reply is ignored.
                                if (MKData.StartTime == 2 && MKData.EndTime == 2) {
                                    if (!dictNeedAddToday.ContainsKey(addTodayKey)) {
                                        SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK Ignore StartTime:2 EndTime:2 Symbol1:" + MKData.Symbol);
                                        return;
                                    }
                                    else {
                                        dictNeedAddToday.Remove(addTodayKey);
                                        SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_1MK UpdateTodayFlag StartTime:2 EndTime:2 Symbol1:" + MKData.Symbol);
                                    }
                                }

                                lock (XDataList) {
                                    lock (OriDataList) {
                                        // On a first load the MK path clears both XDataList and
                                        // KDataList, while the DK path clears only KDataList.
                                        if (OriDataList.Count < 1) {
                                            XDataList.Clear();
                                            KDataList.Clear();
                                        }
                                        setMKDataExtend(MKData, new TechanicalAnalysisItem(), OriDataList, XDataList);
                                    }
                                }
                                // Seeds realData from the last KDataList bar when it has no date,
                                // and m_LastQuote1 from the last XDataList entry when it has none.
                                // realData then takes its close and volumes from m_LastQuote1.
                                if (realData.utcDate <= 0 && KDataList.Count > 0)
                                    realData = KDataList.Last().Clone();
                                if (m_LastQuote1.utcDate == 0 && XDataList.Count > 0)
                                    m_LastQuote1 = XDataList.Last().Clone();
                                realData.Close = m_LastQuote1.Close;
                                realData.Volume = m_LastQuote1.Volume;
                                realData.todayVolume = m_LastQuote1.todayVolume;
                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                                CancelOrder(MKData.Symbol, MKData.StartTime.ToString(), MKData.EndTime.ToString(), MKData.DataType);
                                CombineData();
                                IsOrderDataIng = false;
                                TimerOrderData();

                                SystemLogger(I4Framework.Define.LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK End " + MKData.Symbol);
                                // Unlike the DK path, the end message is sent only when the symbol
                                // matches the chart's symbol.
                                I4Framework.Func.SendMessage(this, MessageType.WindowsMessage, M_OnQuoteDataEnd, M_GroupName);
                            }
                            break;
                        }
                    }
                case (int)LormeLinDataType.DATA_TYPE_CDP:
                    return;
                case (int)LormeLinDataType.DATA_TYPE_ANN:
                    return;
                default:
                    return;
            }

            // Records each symbol with data once; an empty symbol is never added.
            if (!symbolForiOpeniCloseTimeList.Contains(nSymbol) && nSymbol != "")
                symbolForiOpeniCloseTimeList.Add(nSymbol);

            // While the control is closing, the reply updates the data but nothing is drawn.
            if (isCloseing) {
                return;
            }

            // drawRealTime is true only when m_shift is zero.
            if (m_shift == 0) {
                drawRealTime = true;
            }
            else {
                drawRealTime = false;
            }

            try {
                // The first reply for the current symbol sends M_EndQueryKData, sets IsKDataReady,
                // and queues drawMiscLines. Both delegates are queued at Normal priority, so
                // drawMiscLines runs before the Paint queued just below.
                if (!IsKDataReady && nSymbol == m_symbol) {
                    I4Framework.Func.SendMessage(this, MessageType.WindowsMessage, M_EndQueryKData, M_GroupName);
                    //~~~在此關閉是符合時間的，因為儲存運價後的資料可能在此階段才進來
                    IsKDataReady = true;

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate () {
                        drawMiscLines();
                    });
                }

                if (IsKDataReady) {
                    // Paint runs later on the UI thread, outside the outer try, so it needs its
                    // own catch to log errors.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate () {
                        try {
                            Paint();
                        }
                        catch (Exception ex) {
                            SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex) {
                SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns null when the quote API is not connected or symbol-lookup updates are off, so
        /// callers must handle null.
        /// </summary>
        public List<string> TC_SymbolLookup(string symbol) {
            if (isQuoteApiConnected && isOnSymbolLookupUpdate)
                return TCoreAPI.Quote.SymbolLookup(this.QuoteAPI, 0, symbol);
            else
                return null;
        }

        /// <summary>
        /// Falls back to the given symbol when QuoteAPI is null; otherwise it returns the name from
        /// TCoreAPI.Util cast to string.
        /// </summary>
        public string TC_GetSymbolName(string symbol) {
            string Name = symbol;
            if (QuoteAPI != null)
                Name = (string)TCoreAPI.Util.GetSymbolName(symbol);
            return Name;
        }

        /// <summary>
        /// Stores the formula every time. The stick value is copied to both decimal fields only
        /// when it is not null or empty; otherwise the earlier values stay.
        /// </summary>
        public void TC_setOprate(string Formula, string stick) {
            SystemLogger(I4Framework.Define.LogStatus.Debug, this, "TC_setOprate:" + Formula);
            this.Formula = Formula;
            if (!string.IsNullOrEmpty(stick)) {
                s_decimal = stick;
                sRealDecimal = stick;
            }
            return;
        }
    }
}
