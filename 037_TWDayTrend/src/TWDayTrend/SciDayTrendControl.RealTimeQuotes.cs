/*
 * Turns incoming quote callbacks into the state and header display of a day-trend chart control.
 * QuoteAPI_OnQuoteData routes real-time ticks to three handlers and minute-K records to three
 * others. Each handler filters by its own symbol. UpdateRealTimeData copies stock, future or
 * option fields into shared fields such as prices, limits, volumes and dates. It resets the chart
 * when a new trading day is detected, then calls UpdateQuote, which queues the text-block refresh
 * on the dispatcher. AddSpreadRealTimeData rounds fill times up to whole minutes and either
 * extends SpreadTrendData, filling any gap minutes, or updates its last point. Throughout,
 * long.MinValue marks a value the quote did not carry.
 */
using I4Framework;
using static I4Framework.Define;
using SciChart.Charting;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TCoreAPI;
using TWDayTrend.EnumDefinitions;
using Timer = System.Timers.Timer;

namespace TWDayTrend
{
    /// <summary>
    /// SciDayTrendControl.xaml 的互動邏輯
    /// </summary>
    public partial class SciDayTrendControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region 報價

        /// <summary>
        /// 產生報價畫面
        /// </summary>
        private void UpdateQuote()
        {
            // Without a quote API nothing is shown. Otherwise the whole refresh is queued with
            // BeginInvoke, so it reads the shared fields as they are when the queued work runs,
            // not when UpdateQuote was called.
            if (QuoteAPI == null) return;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    DateTime UpdateTime;
                    // Falls back to the local clock when no trade date is set (TradeDate below 1)
                    // or iFilledTime is negative or above 320000. Otherwise the date/time pair is
                    // converted through UtcToLocal.
                    if (TradeDate < 1 || (iFilledTime < 0 || iFilledTime > 320000))
                        UpdateTime = DateTime.Now;
                    else
                        UpdateTime = UtcToLocal(TradeDate, iFilledTime);

                    //當收到最新成交price=0且成交量大於0時，則依據前一筆分時走勢Tick更正為最後成交時間
                    if (lTradeVolume != 0 &&
                    LastPrice == long.MinValue &&
                    TrendDataList.Count > 0)
                        UpdateTime = UtcToLocal(TradeDate, TrendDataList.Last().Time);

                    // 收盤時時間閒置，則此時時間為當日收盤時間
                    if (lTradeVolume == 0 && LastPrice == long.MinValue)
                        tbDateTime.Text = string.Format("{0:yyyy/MM/dd}", UpdateTime);
                    // 盤中刷新的分秒時間
                    else
                        tbDateTime.Text = string.Format("{0:HH:mm:ss}", UpdateTime);

                    // 單量
                    tbSingle.Text = iTradeQuantity.ToString();

                    // 量
                    long totalVolume = 0;
                    // Volume starts at 0 and takes lTradeVolume only when it isn't the
                    // long.MinValue marker, so a missing volume shows as 0.
                    if (lTradeVolume != long.MinValue)
                        totalVolume = lTradeVolume;

                    // lTradeVolumePrev is added according to the trend-time combo. With index 0
                    // selected or the combo collapsed, it is added only when lTradeDate equals
                    // lTradeDatePrev; for any other selection, only when they differ. Example:
                    // lTradeVolume 1200, lTradeVolumePrev 800, equal dates: index 0 shows 2000 and
                    // index 1 shows 1200.
                    if (lTradeVolumePrev != long.MinValue)
                    {
                        if (ComboBoxTrendTime.SelectedIndex == 0
                        || ComboBoxTrendTime.Visibility == Visibility.Collapsed)
                        {
                            if (lTradeDate == lTradeDatePrev)
                                totalVolume += lTradeVolumePrev;
                        }
                        else
                        {
                            if (lTradeDate != lTradeDatePrev)
                                totalVolume += lTradeVolumePrev;
                        }
                    }
                    // The displayed total is written on every refresh, even when both volumes are
                    // missing, in which case it shows 0.
                    tbVolume.Text = totalVolume.ToString();

                    // 最後成交價
                    if (LastPrice != long.MinValue)
                    {
                        // ConvertToDisplay formats the raw price for m_symbol; a null result
                        // empties the box through the ?? guard.
                        tbPrice.Text = Util.ConvertToDisplay(m_symbol, LastPrice) ?? "";

                        // Colouring needs a reference price. Without one, the price text is set
                        // but its colours are left as they were, and tbUpDn is reset to "-"
                        // further down.
                        if (ReferencePrice != long.MinValue)
                        {
                            // UPDN is the raw change in the same units as the prices, and each
                            // percentage divides by the absolute reference. Example: LastPrice
                            // 10500 and ReferencePrice 10000 give UPDN 500, shown as ▲ with 5.00%.
                            long UPDN = LastPrice - ReferencePrice;
                            // The limit checks run before the sign test. A price at the upper
                            // limit gets limit colours on the price box, while tbUpDn uses the
                            // ordinary up colour.
                            if (LastPrice == UpperLimitPrice)
                            {
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_UpperLimit") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_UpperLimit") as SolidColorBrush;

                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                // The upper-limit branch always prints ▲, on the assumption that
                                // UPDN is positive there; its percentage uses UPDN without
                                // Math.Abs.
                                tbUpDn.Text = string.Format("▲{0}({1:0.00}%)", Util.ConvertToDisplay(m_symbol, UPDN), (double)UPDN / (double)Math.Abs(ReferencePrice) * 100);
                            }
                            else if (LastPrice == LowerLimitPrice)
                            {
                                // At the lower limit, the price box takes the lower-limit colours
                                // and the change text takes the ordinary down colour.
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_LowerLimit") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_LowerLimit") as SolidColorBrush;

                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                // Down branches pass Math.Abs(UPDN) to the percentage, so the
                                // figure after ▼ is positive. Example: UPDN -300 on a reference of
                                // 10000 prints 3.00%.
                                tbUpDn.Text = string.Format("▼{0}({1:0.00}%)", Util.ConvertToDisplay(m_symbol, UPDN), (double)Math.Abs(UPDN) / (double)Math.Abs(ReferencePrice) * 100);
                            }
                            else
                            {
                                // Between the limits, only the sign of UPDN picks the colours, and
                                // the background goes back to the normal title background,
                                // replacing any limit background from an earlier tick.
                                if (UPDN > 0)
                                {
                                    tbPrice.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                    tbPrice.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;

                                    tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                    tbUpDn.Text = string.Format("▲{0}({1:0.00}%)", Util.ConvertToDisplay(m_symbol, UPDN), (double)UPDN / (double)Math.Abs(ReferencePrice) * 100);
                                }
                                else if (UPDN < 0)
                                {
                                    tbPrice.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                    tbPrice.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;

                                    tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                    tbUpDn.Text = string.Format("▼{0}({1:0.00}%)", Util.ConvertToDisplay(m_symbol, UPDN), (double)Math.Abs(UPDN) / (double)Math.Abs(ReferencePrice) * 100);
                                }
                                else
                                {
                                    // An unchanged price gets par colours and the fixed change
                                    // text "- (0.00%)".
                                    tbPrice.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                                    tbPrice.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;

                                    tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                                    tbUpDn.Text = string.Format("- (0.00%)", Util.ConvertToDisplay(m_symbol, UPDN), (double)Math.Abs(UPDN) / (double)Math.Abs(ReferencePrice) * 100);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no last price, the box shows "-" in the par colour.
                        tbPrice.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                        tbPrice.Text = "-";
                    }

                    // 漲跌幅
                    if (LastPrice == long.MinValue || ReferencePrice == long.MinValue)
                    {
                        // Runs after the price block, so whenever either value is missing it
                        // overrides any change text and colour left from an earlier tick.
                        tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                        tbUpDn.Text = "-";
                    }

                    // 最近期間高
                    if (RecentHighPrice != long.MinValue)
                    {
                        // The recent high is coloured on the same scheme as the last price: limit
                        // colours first, then the sign of its difference from the reference. It
                        // has no change text of its own.
                        tbRecentMax.Text = Util.ConvertToDisplay(m_symbol, RecentHighPrice) ?? "";

                        if (ReferencePrice != long.MinValue)
                        {
                            long MaxUPDN = RecentHighPrice - ReferencePrice;
                            // The high is compared with both limits, so a high that equals the
                            // lower limit takes the lower-limit colours.
                            if (RecentHighPrice == UpperLimitPrice)
                            {
                                tbRecentMax.Foreground = Func.GetResource("DockQuote_FG_UpperLimit") as SolidColorBrush;
                                tbRecentMax.Background = Func.GetResource("DockQuote_BG_UpperLimit") as SolidColorBrush;
                            }
                            else if (RecentHighPrice == LowerLimitPrice)
                            {
                                tbRecentMax.Foreground = Func.GetResource("DockQuote_FG_LowerLimit") as SolidColorBrush;
                                tbRecentMax.Background = Func.GetResource("DockQuote_BG_LowerLimit") as SolidColorBrush;
                            }
                            else
                            {
                                if (MaxUPDN > 0)
                                {
                                    tbRecentMax.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                    tbRecentMax.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;
                                }
                                else if (MaxUPDN < 0)
                                {
                                    tbRecentMax.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                    tbRecentMax.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;
                                }
                                else
                                {
                                    tbRecentMax.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                                    tbRecentMax.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;
                                }
                            }
                        }
                    }
                    else
                        tbRecentMax.Text = "-";

                    // 最近期間低
                    if (RecentLowPrice != long.MinValue)
                    {
                        // The recent low uses the same scheme. With no reference price, only its
                        // text is updated and its colours stay as before.
                        tbRecentMin.Text = Util.ConvertToDisplay(m_symbol, RecentLowPrice) ?? "";

                        if (ReferencePrice != long.MinValue)
                        {
                            long MinUPDN = RecentLowPrice - ReferencePrice;
                            // Checking the low against the upper limit as well keeps all three
                            // price boxes on identical rules.
                            if (RecentLowPrice == UpperLimitPrice)
                            {
                                tbRecentMin.Foreground = Func.GetResource("DockQuote_FG_UpperLimit") as SolidColorBrush;
                                tbRecentMin.Background = Func.GetResource("DockQuote_BG_UpperLimit") as SolidColorBrush;
                            }
                            else if (RecentLowPrice == LowerLimitPrice)
                            {
                                tbRecentMin.Foreground = Func.GetResource("DockQuote_FG_LowerLimit") as SolidColorBrush;
                                tbRecentMin.Background = Func.GetResource("DockQuote_BG_LowerLimit") as SolidColorBrush;
                            }
                            else
                            {
                                if (MinUPDN > 0)
                                {
                                    tbRecentMin.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                    tbRecentMin.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;
                                }
                                else if (MinUPDN < 0)
                                {
                                    tbRecentMin.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                    tbRecentMin.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;
                                }
                                else
                                {
                                    tbRecentMin.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                                    tbRecentMin.Background = Func.GetResource("TWDayTrend_TitleValueBG") as SolidColorBrush;
                                }
                            }
                        }
                    }
                    else
                        tbRecentMin.Text = "-";
                }
                catch (Exception ex)
                {
                    // Any exception inside the queued UI work is logged with its stack trace and
                    // not passed on to the dispatcher.
                    WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error, "UpdateQuote");
                }
            }));
        }

        /// <summary>
        /// Splits a yyyyMMdd integer with division and modulo, steps back one calendar day through
        /// DateTime.AddDays so month and year boundaries roll over, and formats the result in the
        /// same pattern. Values that don't form a valid date make the DateTime constructor throw.
        /// </summary>
        string getYesterday(int strDate)
        {
            DateTime td = new DateTime(strDate / 10000, (strDate % 10000) / 100, strDate % 100);
            DateTime yd = td.AddDays(-1);
            yd = yd.Date;
            return yd.ToString("yyyyMMdd");
        }

        /// <summary>
        /// RealTime hands the same object to three handlers, and each one checks for its own
        /// symbol, so one tick can update the main quote, the underlying's reference and the spread
        /// series. Data types other than RealTime and MinK are ignored.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            switch (DataType)
            {
                case (int)QuoteDataType.RealTime:
                    // Each handler has its own try/catch, so a failure in one still lets the
                    // following handlers run.
                    UpdateRealTimeData(SecurityType, DataType, QuoteData);
                    UpdateSpotRealTimeData(SecurityType, DataType, QuoteData);
                    AddSpreadRealTimeData(SecurityType, DataType, QuoteData);
                    break;

                case (int)QuoteDataType.MinK:
                    // This cast is not inside a try, so a MinK payload of another type throws
                    // InvalidCastException back to the caller of the callback.
                    GarviRex.TechanicalAnalysis TAData = (GarviRex.TechanicalAnalysis)QuoteData;

                    AddMinKData(TAData);
                    AddSpotMinKData(TAData);
                    AddSpreadMinKData(TAData);
                    break;
            }
        }

        /// <summary>
        /// Updates shared quote state only for quotes whose Symbol equals m_pureSymbol. The three
        /// branches repeat the same sequence; the future branch adds a month rule and the option
        /// branch uses a fixed colour type.
        /// </summary>
        private void UpdateRealTimeData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                switch (SecurityType)
                {
                    case (int)SecurityTypes.Stock:
                        GarviRex.QuoteDataStock dataStock = (GarviRex.QuoteDataStock)QuoteData;

                        if (dataStock.Symbol == m_pureSymbol)
                        {
                            // A quote with TradeDate 0 returns from the whole method, so the
                            // bUpdateLimit check after the switch is skipped on that call too.
                            if (dataStock.TradeDate == 0)
                            {
                                return;
                            }
                            // When both limits are present and either differs from the stored one,
                            // a Send-priority dispatcher call raises bUpdateLimit, unless
                            // price-scale index 0 is selected. The comparison must run before the
                            // stored limits are overwritten below.
                            if (dataStock.UpperLimitPrice != long.MinValue && dataStock.LowerLimitPrice != long.MinValue)
                            {
                                if (dataStock.UpperLimitPrice != UpperLimitPrice || dataStock.LowerLimitPrice != LowerLimitPrice)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                    {
                                        if (ComboBoxPriceScale.SelectedIndex != 0)
                                        {
                                            bUpdateLimit = true;
                                        }
                                    }));

                                }
                            }
                            // ReferencePrice falls back to lYClosedPrice when the quote carries
                            // none. upDownConverter is set again so it always holds whichever
                            // value won.
                            lYClosedPrice = dataStock.YClosedPrice;
                            ReferencePrice = dataStock.ReferencePrice;
                            upDownConverter.ReferencePrice = ReferencePrice;

                            if (ReferencePrice == long.MinValue)
                            {
                                ReferencePrice = lYClosedPrice;
                                upDownConverter.ReferencePrice = ReferencePrice;
                            }
                            // Limits and last price are copied even when they are long.MinValue.
                            // High and low are overwritten only when present, so a missing one
                            // keeps the previous value.
                            UpperLimitPrice = dataStock.UpperLimitPrice;
                            LowerLimitPrice = dataStock.LowerLimitPrice;
                            LastPrice = dataStock.TradingPrice;

                            if (dataStock.HighPrice != long.MinValue)
                                RecentHighPrice = dataStock.HighPrice;
                            if (dataStock.LowPrice != long.MinValue)
                                RecentLowPrice = dataStock.LowPrice;

                            // TradeDate only moves forward. A new value below 20180830 is replaced
                            // by today's local date built as year*10000 + month*100 + day.
                            if (TradeDate < dataStock.TradeDate)
                            {
                                TradeDate = dataStock.TradeDate;
                                if (TradeDate < 20180830)
                                    TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                            }

                            // New-day check: once m_closeTime has passed and the date of
                            // m_openTime, in the same integer form, is earlier than TradeDate,
                            // session times are recomputed. Only if UpdateOpenCloseTime moves
                            // m_openTime later are info, trend lists and volume series cleared.
                            // The time axis and visible range are rebuilt after the clearing.
                            if (DateTime.Now > m_closeTime && m_openTime.Year * 10000 + m_openTime.Month * 100 + m_openTime.Day < TradeDate)
                            {
                                WriteLog($"try update new day open close time. o:{m_openTime}, d:{TradeDate}", LogStatus.Debug, "UpdateRealTimeData");
                                var pastOpen = m_openTime;
                                UpdateOpenCloseTime();
                                if (m_openTime > pastOpen)
                                {
                                    WriteLog($"updated new day open close time.", LogStatus.Debug, "UpdateRealTimeData");
                                    ResetInfo();
                                    TrendDataList.Clear();
                                    TrendData.Clear();
                                    VolumeData.Clear();
                                    UpdateOverviewTradingTime();
                                    UpdateVisibleRange();
                                }

                            }
                            // These raw fields feed UpdateQuote. The values from indexes 136, 101
                            // and 137 decide whether lTradeVolumePrev is added to the shown
                            // volume.
                            iFilledTime = dataStock.FilledTime;
                            iTradeQuantity = dataStock.TradeQuantity;
                            lTradeVolume = dataStock.TradeVolume;
                            lTradeVolumePrev = dataStock.GetValueFromIndex(136);

                            lTradeDate = dataStock.GetValueFromIndex(101);
                            lTradeDatePrev = dataStock.GetValueFromIndex(137);

                            // _lTradeDate and _lTradeDatePrev hold the last logged values, so the
                            // debug log is written only when either one changes.
                            if (lTradeDate != _lTradeDate || lTradeDatePrev != _lTradeDatePrev)
                            {
                                WriteLog("lTradeDate(101): " + dataStock.Symbol + " " + _lTradeDate.ToString() + " --> " + lTradeDate.ToString(), LogStatus.Debug, "UpdateRealTimeData");
                                _lTradeDate = lTradeDate;
                                WriteLog("lTradeDatePrev(137): " + dataStock.Symbol + " " + _lTradeDatePrev.ToString() + " --> " + lTradeDatePrev.ToString(), LogStatus.Debug, "UpdateRealTimeData");
                                _lTradeDatePrev = lTradeDatePrev;
                            }

                            // Colour type is computed from LastPrice, the quote's own
                            // ReferencePrice (not the lYClosedPrice fallback), the upper limit and
                            // FlagOfBuySell, and is stored in iSingleColorType.
                            iSingleColorType = getColorType((int)SecurityTypes.Future,
                                                        LastPrice,
                                                        dataStock.ReferencePrice,
                                                        UpperLimitPrice,
                                                        dataStock.FlagOfBuySell);

                            // The annotation timer is started only if it exists, through the
                            // null-conditional call. Then the header refresh is queued.
                            this.m_timerUpdateAnnotation?.Start();
                            UpdateQuote();
                        }
                        break;

                    case (int)SecurityTypes.Future:
                        // Futures follow the stock sequence, with one more rule that can blank the
                        // last price.
                        GarviRex.QuoteDataFuture dataFuture = (GarviRex.QuoteDataFuture)QuoteData;

                        if (dataFuture.Symbol == m_pureSymbol)
                        {
                            if (dataFuture.TradeDate == 0)
                            {
                                return;
                            }
                            if (dataFuture.UpperLimitPrice != long.MinValue && dataFuture.LowerLimitPrice != long.MinValue)
                            {
                                if (dataFuture.UpperLimitPrice != UpperLimitPrice || dataFuture.LowerLimitPrice != LowerLimitPrice)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                    {
                                        if (ComboBoxPriceScale.SelectedIndex != 0)
                                        {
                                            bUpdateLimit = true;
                                        }
                                    }));
                                }
                            }
                            lYClosedPrice = dataFuture.YClosedPrice;
                            ReferencePrice = dataFuture.ReferencePrice;
                            upDownConverter.ReferencePrice = ReferencePrice;

                            if (ReferencePrice == long.MinValue)
                            {
                                ReferencePrice = lYClosedPrice;
                                upDownConverter.ReferencePrice = ReferencePrice;
                            }

                            UpperLimitPrice = dataFuture.UpperLimitPrice;
                            LowerLimitPrice = dataFuture.LowerLimitPrice;
                            LastPrice = dataFuture.TradingPrice;

                            if (dataFuture.HighPrice != long.MinValue)
                                RecentHighPrice = dataFuture.HighPrice;
                            if (dataFuture.LowPrice != long.MinValue)
                                RecentLowPrice = dataFuture.LowPrice;

                            // Month is parsed as an integer; on a parse failure TryParse leaves 0,
                            // so isFuture stays false. When Month lies strictly between 202008 and
                            // 212008 and TradeVolume is not positive, LastPrice becomes
                            // Int64.MinValue, and UpdateQuote then shows "-".
                            bool isFuture = false;
                            int iMonth = 0;
                            int.TryParse(dataFuture.Month, out iMonth);
                            if (iMonth > 202008 && iMonth < 212008) isFuture = true;
                            bool isFutureChange = false;
                            if ((isFuture && dataFuture.TradeVolume > 0) || !isFuture) isFutureChange = true;
                            // This runs after high and low are stored but before getColorType, so
                            // the colour type sees the blanked price.
                            if (!isFutureChange) { LastPrice = Int64.MinValue; }
                            if (TradeDate < dataFuture.TradeDate)
                            {
                                TradeDate = dataFuture.TradeDate;
                                if (TradeDate < 20180830)
                                    TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                            }

                            // The same new-day reset as in the stock branch, with identical
                            // conditions and clearing order.
                            if (DateTime.Now > m_closeTime && m_openTime.Year * 10000 + m_openTime.Month * 100 + m_openTime.Day < TradeDate)
                            {
                                WriteLog($"try update new day open close time. o:{m_openTime}, d:{TradeDate}", LogStatus.Debug, "UpdateRealTimeData");
                                var pastOpen = m_openTime;
                                UpdateOpenCloseTime();
                                if (m_openTime > pastOpen)
                                {
                                    WriteLog($"updated new day open close time.", LogStatus.Debug, "UpdateRealTimeData");
                                    ResetInfo();
                                    TrendDataList.Clear();
                                    TrendData.Clear();
                                    VolumeData.Clear();
                                    UpdateOverviewTradingTime();
                                    UpdateVisibleRange();
                                }
                            }
                            iFilledTime = dataFuture.FilledTime;
                            iTradeQuantity = dataFuture.TradeQuantity;
                            lTradeVolume = dataFuture.TradeVolume;
                            lTradeVolumePrev = dataFuture.GetValueFromIndex(136);

                            lTradeDate = dataFuture.GetValueFromIndex(101);
                            lTradeDatePrev = dataFuture.GetValueFromIndex(137);

                            if (lTradeDate != _lTradeDate || lTradeDatePrev != _lTradeDatePrev)
                            {
                                WriteLog("lTradeDate(101): " + dataFuture.Symbol + " " + _lTradeDate.ToString() + " --> " + lTradeDate.ToString(), LogStatus.Debug, "UpdateRealTimeData");
                                _lTradeDate = lTradeDate;
                                WriteLog("lTradeDatePrev(137): " + dataFuture.Symbol + " " + _lTradeDatePrev.ToString() + " --> " + lTradeDatePrev.ToString(), LogStatus.Debug, "UpdateRealTimeData");
                                _lTradeDatePrev = lTradeDatePrev;
                            }

                            // The future branch passes the same inputs to getColorType as the
                            // stock branch, after the month rule has had its chance to blank
                            // LastPrice.
                            iSingleColorType = getColorType((int)SecurityTypes.Future,
                                                        LastPrice,
                                                        dataFuture.ReferencePrice,
                                                        UpperLimitPrice,
                                                        dataFuture.FlagOfBuySell);

                            this.m_timerUpdateAnnotation?.Start();
                            UpdateQuote();
                        }
                        break;

                    case (int)SecurityTypes.Option:
                        // Options follow the stock sequence without the month rule.
                        GarviRex.QuoteDataOption dataOption = (GarviRex.QuoteDataOption)QuoteData;

                        if (dataOption.Symbol == m_pureSymbol)
                        {
                            if (dataOption.TradeDate == 0)
                            {
                                return;
                            }
                            if (dataOption.UpperLimitPrice != long.MinValue && dataOption.LowerLimitPrice != long.MinValue)
                            {
                                if (dataOption.UpperLimitPrice != UpperLimitPrice || dataOption.LowerLimitPrice != LowerLimitPrice)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                    {
                                        if (ComboBoxPriceScale.SelectedIndex != 0)
                                        {
                                            bUpdateLimit = true;
                                        }
                                    }));
                                }
                            }
                            lYClosedPrice = dataOption.YClosedPrice;
                            ReferencePrice = dataOption.ReferencePrice;
                            upDownConverter.ReferencePrice = ReferencePrice;

                            if (ReferencePrice == long.MinValue)
                            {
                                ReferencePrice = lYClosedPrice;
                                upDownConverter.ReferencePrice = ReferencePrice;
                            }
                            UpperLimitPrice = dataOption.UpperLimitPrice;
                            LowerLimitPrice = dataOption.LowerLimitPrice;
                            LastPrice = dataOption.TradingPrice;

                            if (dataOption.HighPrice != long.MinValue)
                                RecentHighPrice = dataOption.HighPrice;
                            if (dataOption.LowPrice != long.MinValue)
                                RecentLowPrice = dataOption.LowPrice;

                            if (TradeDate < dataOption.TradeDate)
                            {
                                TradeDate = dataOption.TradeDate;
                                if (TradeDate < 20180830)
                                    TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                            }

                            // The same new-day reset as in the stock and future branches.
                            if (DateTime.Now > m_closeTime && m_openTime.Year * 10000 + m_openTime.Month * 100 + m_openTime.Day < TradeDate)
                            {
                                WriteLog($"try update new day open close time. o:{m_openTime}, d:{TradeDate}", LogStatus.Debug, "UpdateRealTimeData");
                                var pastOpen = m_openTime;
                                UpdateOpenCloseTime();
                                if (m_openTime > pastOpen)
                                {
                                    WriteLog($"updated new day open close time.", LogStatus.Debug, "UpdateRealTimeData");
                                    ResetInfo();
                                    TrendDataList.Clear();
                                    TrendData.Clear();
                                    VolumeData.Clear();
                                    UpdateOverviewTradingTime();
                                    UpdateVisibleRange();
                                }
                            }
                            iFilledTime = dataOption.FilledTime;
                            iTradeQuantity = dataOption.TradeQuantity;
                            lTradeVolume = dataOption.TradeVolume;
                            lTradeVolumePrev = dataOption.GetValueFromIndex(136);

                            lTradeDate = dataOption.GetValueFromIndex(101);
                            lTradeDatePrev = dataOption.GetValueFromIndex(137);

                            if (lTradeDate != _lTradeDate || lTradeDatePrev != _lTradeDatePrev)
                            {
                                WriteLog("lTradeDate(101): " + dataOption.Symbol + " " + _lTradeDate.ToString() + " --> " + lTradeDate.ToString(), LogStatus.Debug, "UpdateRealTimeData");
                                _lTradeDate = lTradeDate;
                                WriteLog("lTradeDatePrev(137): " + dataOption.Symbol + " " + _lTradeDatePrev.ToString() + " --> " + lTradeDatePrev.ToString(), LogStatus.Debug, "UpdateRealTimeData");
                                _lTradeDatePrev = lTradeDatePrev;
                            }

                            // Options skip getColorType and always use the Normal colour type.
                            iSingleColorType = (int)SingleTextColorType.Normal;

                            this.m_timerUpdateAnnotation?.Start();
                            UpdateQuote();
                        }
                        break;
                }
                // Runs after the switch for every quote, including quotes for other symbols. Since
                // bUpdateLimit is raised by queued dispatcher calls, it is picked up by whichever
                // call finds it set; the flag is cleared once the range has been updated.
                if (bUpdateLimit)
                {
                    UpdateTrendPriceVisibleRange();
                    bUpdateLimit = false;
                }
            }
            catch (Exception ex)
            {
                // Errors in any branch are logged and swallowed, so the quote callback keeps
                // running for later ticks.
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error, "UpdateRealTimeData");
            }
        }

        /// <summary>
        /// Records only the underlying's reference price, matched on m_pureUnderlying. The value is
        /// stored even when it is long.MinValue.
        /// </summary>
        private void UpdateSpotRealTimeData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                switch (SecurityType)
                {
                    case (int)SecurityTypes.Stock:
                        GarviRex.QuoteDataStock dataStock = (GarviRex.QuoteDataStock)QuoteData;

                        if (dataStock.Symbol == m_pureUnderlying)
                            SpotReferencePrice = dataStock.ReferencePrice;
                        break;

                    case (int)SecurityTypes.Future:
                        GarviRex.QuoteDataFuture dataFuture = (GarviRex.QuoteDataFuture)QuoteData;

                        if (dataFuture.Symbol == m_pureUnderlying)
                            SpotReferencePrice = dataFuture.ReferencePrice;
                        break;

                    case (int)SecurityTypes.Option:
                        GarviRex.QuoteDataOption dataOption = (GarviRex.QuoteDataOption)QuoteData;

                        if (dataOption.Symbol == m_pureUnderlying)
                            SpotReferencePrice = dataOption.ReferencePrice;
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error, "UpdateSpotRealTimeData");
            }
        }

        /// <summary>
        /// Extends the spread series only in spreadMode, and only for quotes whose Symbol equals
        /// SpreadParam.Symbol. Ticks with TradeDate 0 or FilledTime 0 are dropped.
        /// </summary>
        private void AddSpreadRealTimeData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (!spreadMode)
                    return;

                // If the security type matches no case, filledTime keeps its default value and
                // spreadTrendData stays null, so the check further down adds nothing.
                DateTime filledTime = new DateTime();
                long filledPrice = long.MinValue;
                TrendData spreadTrendData = null;

                switch (SecurityType)
                {
                    case (int)SecurityTypes.Stock:
                        GarviRex.QuoteDataStock dataStock = (GarviRex.QuoteDataStock)QuoteData;

                        if (SpreadParam == null || dataStock.Symbol != SpreadParam.Symbol) return;
                        if (dataStock.TradeDate == 0 || dataStock.FilledTime == 0)
                            return;
                        filledPrice = dataStock.TradingPrice;
                        filledTime = UtcToLocal(dataStock.TradeDate, dataStock.FilledTime);

                        // The stored record carries only date, time and the traded price as close;
                        // all other values are 0.
                        spreadTrendData = new TrendData(dataStock.TradeDate, dataStock.FilledTime,
                                                        0, 0, 0, filledPrice, 0);
                        break;

                    case (int)SecurityTypes.Future:
                        GarviRex.QuoteDataFuture dataFuture = (GarviRex.QuoteDataFuture)QuoteData;

                        if (SpreadParam == null || dataFuture.Symbol != SpreadParam.Symbol) return;
                        if (dataFuture.TradeDate == 0 || dataFuture.FilledTime == 0)
                            return;
                        filledPrice = dataFuture.TradingPrice;
                        filledTime = UtcToLocal(dataFuture.TradeDate, dataFuture.FilledTime);

                        spreadTrendData = new TrendData(dataFuture.TradeDate, dataFuture.FilledTime,
                                                        0, 0, 0, filledPrice, 0);
                        break;

                    case (int)SecurityTypes.Option:

                        GarviRex.QuoteDataOption dataOption = (GarviRex.QuoteDataOption)QuoteData;
                        if (SpreadParam == null || dataOption.Symbol != SpreadParam.Symbol) return;
                        if (dataOption.TradeDate == 0 || dataOption.FilledTime == 0)
                            return;
                        filledPrice = dataOption.TradingPrice;
                        filledTime = UtcToLocal(dataOption.TradeDate, dataOption.FilledTime);

                        spreadTrendData = new TrendData(dataOption.TradeDate, dataOption.FilledTime,
                                                        0, 0, 0, filledPrice, 0);
                        break;
                }

                // Rounds a time with nonzero seconds up to the next whole minute; 21:01:01 becomes
                // 21:02:00, and 21:02:00 stays as it is.
                if (filledTime.Second != 0)
                {
                    filledTime = filledTime.AddMinutes(1).AddSeconds(-filledTime.Second);
                }

                DateTime dataDateTime = filledTime;

                // Nothing is added while SpreadTrendDataList is empty. Ticks whose rounded minute
                // is earlier than the last stored point match neither branch below and are
                // ignored.
                if (dataDateTime != new DateTime() && SpreadTrendDataList.Count > 0)
                {
                    // Times that CanDraw rejects are dropped before any list or series is touched.
                    if (!CanDraw(filledTime))
                    {
                        return;
                    }

                    // The last stored point is rounded the same way, so both times compare at
                    // whole-minute resolution.
                    DateTime pastDateTime = UtcToLocal(SpreadTrendDataList.Last().Date, SpreadTrendDataList.Last().Time);
                    if (pastDateTime.Second != 0)
                    {
                        pastDateTime = pastDateTime.AddMinutes(1).AddSeconds(-pastDateTime.Second);
                    }

                    //21:01:01-->21:02:00, △T>60s
                    //21:02:01-->21:03:00, filledTime = 21:03:00, pastDateTime = 21:02:00
                    if (filledTime > pastDateTime)
                    {
                        // datas holds X times and sizes holds Y prices; they are kept in step so
                        // both can be appended in one call.
                        List<DateTime> datas = new List<DateTime>();
                        List<Int64> sizes = new List<Int64>();

                        long lPreviousPrice = SpreadTrendDataList.Last().Close;
                        // Gap fill gives every minute strictly between the last point and the new
                        // one the previous close, skipping minutes CanDraw rejects. Example: last
                        // point at 21:02 and new tick at 21:05 add 21:03 and 21:04 at the previous
                        // close, then 21:05 at filledPrice.
                        DateTime iTime = pastDateTime.AddMinutes(1);
                        if (lPreviousPrice != long.MinValue) // 價格可記錄的才需要補分K
                            for (; iTime < filledTime; iTime = iTime.AddMinutes(1))
                            {
                                if (!CanDraw(iTime))
                                {
                                    continue;
                                }

                                // 補不成交分K
                                datas.Add(iTime);
                                // The filler minutes repeat the previous close, so the line stays
                                // flat across minutes with no trades.
                                sizes.Add(lPreviousPrice);
                            }

                        // With a missing price, the new minute is not plotted, but its record is
                        // still appended to the list below.
                        if (filledPrice != long.MinValue)
                        {
                            datas.Add(filledTime);
                            sizes.Add(filledPrice);
                        }

                        // The list keeps the raw date and time from the quote, not the rounded
                        // minute; the next tick rounds them again at the pastDateTime step.
                        if (spreadTrendData != null) SpreadTrendDataList.Add(spreadTrendData);
                        // When the price is missing and there are no filler minutes, both lists
                        // are empty for this call.
                        SpreadTrendData.Append(datas, sizes);
                    }
                    else if (filledTime == pastDateTime)
                    {
                        //FilledTime 與 SpreadTrendData.filledTime 相同時, 取代最新的 filled.
                        SpreadTrendDataList[SpreadTrendDataList.Count - 1].Close = filledPrice;

                        // Within the same minute, the last record's Close is overwritten even with
                        // long.MinValue, but the chart point at that minute is updated only when a
                        // price is present.
                        if (filledPrice != long.MinValue)
                        {
                            SpreadTrendData.Update(filledTime, filledPrice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and not rethrown, so later spread ticks
                // are still processed.
                WriteLog(ex.Message + "\n" + ex.StackTrace, LogStatus.Error, "AddSpreadRealTimeData");
            }
        }
        #endregion
    }
}
