/*
 * Turns incoming stock and futures quote updates into display strings and color codes on the
 * per-symbol rows held in Dic_symbol, and controls which grid rows carry live data.
 * stockDataUpdate and futureDataUpdate each drop bad quotes, treat the trade date and time as UTC
 * and convert them to local time, and derive the change, the percent change and the bid share of
 * the ten-level book. They then write formatted fields and getColorType codes into the row.
 * futureDataUpdate also pushes status from the shared Dict_SpotStatus table to rows, may queue
 * rows for a timed grid refresh, and ends by calling UpdateQuoteData. DoSubAndUnSub blanks rows
 * leaving the visible range, restores rows entering it and records the newly visible symbols.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;

namespace TWWatchList
{
    public partial class FQuote : UserControl
    {
        #region 顏色轉換

        /// <summary>
        /// 取得顏色的列舉值
        /// </summary>
        /// <param name="type">類型,0:漲跌 1:價格 2:口數</param>
        /// <param name="value">數值</param>
        /// <param name="reference">參考價</param>
        /// <param name="upper">漲停價</param>
        /// <param name="lower">跌停價</param>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            // Result codes are 0 for missing or equal values, 1 above the reference, 2 below it, 3
            // at or over the upper limit and 4 at or under the lower limit. Type 2 instead maps
            // its lower argument.
            int nType = type;
            // long.MinValue is treated as a missing field throughout this file, so a missing value
            // yields 0 before the type is examined.
            if (value == long.MinValue)
            {
                return 0;
            }

            // If either limit is missing, every type falls back to change coloring. For example,
            // type 1 with a missing upper limit, value 105 and reference 100 returns 1 without
            // testing the limits, and type 2 also turns into type 0.
            if (upper == long.MinValue || lower == long.MinValue)
            {
                nType = 0;
            }

            if (nType == 0)
            {
                // 漲跌
                if (value == long.MinValue || reference == long.MinValue)
                {
                    return 0;
                }

                // Example for the change branch: reference 100 with value 101 gives 1, value 99
                // gives 2 and value 100 gives 0.
                if (value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else if (nType == 1)
            {
                // 價格
                if (value == long.MinValue || reference == long.MinValue)
                {
                    return 0;
                }

                // The limit tests come before the reference comparison, so a price at a limit gets
                // 3 or 4 although it also lies above or below the reference. With upper 110, lower
                // 90 and reference 100: 110 gives 3, 90 gives 4, 105 gives 1.
                if (value >= upper)
                {
                    return 3;
                }
                else if (value <= lower)
                {
                    return 4;
                }

                if (value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else if (nType == 2)
            {
                // 口數
                if (lower == 2)
                {
                    // For type 2 only the lower argument counts: 2 maps to 1, 1 maps to 2 and
                    // anything else maps to 0. The callers below pass the quote's FlagOfBuySell in
                    // this slot.
                    return 1;
                }
                else if (lower == 1)
                {
                    return 2;
                }

                return 0;
            }

            // Any type other than 0, 1 or 2 gives 0.
            return 0;
        }
        #endregion 顏色轉換
        
        /// <summary>
        /// Handles a click on a row's image. It reads the row's QuoteData from the image's
        /// DataContext and asks the host to open a new component. The message argument is
        /// strTVChart, a fixed address prefix and the row's Symbol joined into one string.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var image = sender as Image;
                // A click from any other sender, or on a row without QuoteData, does nothing.
                if (image != null)
                {
                    var CurrentItem = image.DataContext as QuoteData;
                    if (CurrentItem != null)
                    {
                        Func.SendMessage(this, MessageType.LoadViewFromToolBar, strTVChart + ",https://charts-dev.example/ss2.tvc/ " + CurrentItem.Symbol, "DockTrader_NewComponent");
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure is logged with its stack trace instead of escaping from the mouse
                // event handler.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the control's current SelectedSymbol, not the clicked row's symbol, to the quote
        /// monitor browser component. Unlike the image handler above, it has no try/catch.
        /// </summary>
        private void WebImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Func.SendMessage(this, MessageType.LoadViewFromComponent, SelectedSymbol, "WebBrowser_QuoteMonitor");
        }

        #region 訂閱/解除訂閱商品

        /// <summary>
        /// 訂閱商品
        /// </summary>
        /// <param name="symbol">商品代號</param>
        private void DoSubSymbol(string symbol)
        {
            // An empty symbol is ignored entirely, including the symbol change notice at the end.
            if (symbol == "")
            {
                return;
            }

            // Without a quote API the subscription and its log line are skipped, but the
            // statistics widget is still told about the symbol.
            if (QuoteAPI != null)
            {
                Quote.SubSymbol(QuoteAPI, 1, symbol);
                Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "][DoSubSymbol] SubSymbol+" + symbol);
            }

            // This message goes out whether or not a subscription was actually made.
            Func.SendMessage(this, MessageType.SymbolChange, symbol, "DockTrader_WidgetStatistics");
        }

        /// <summary>
        /// 解除訂閱商品
        /// </summary>
        /// <param name="symbol">商品代號</param>
        private void DoUnSubSymbol(string symbol)
        {
            // Same empty-symbol guard as DoSubSymbol.
            if (symbol == "")
            {
                return;
            }

            if (QuoteAPI != null)
            {
                // Mirrors DoSubSymbol but sends no symbol change message.
                Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "][DoUnSubSymbol] UnSubSymbol+" + symbol);
            }
        }
        #endregion 訂閱/解除訂閱商品
        
        #region 訂閱解/訂

        /// <summary>
        /// 訂閱與解訂
        /// </summary>
        private void DoSubAndUnSub(int old_start, int old_end, int new_start, int new_end)
        {

            // Rows in the old range are replaced by skeleton QuoteData that keeps only C0, C1,
            // C10, the alert visibility, the image and EnableOrderBox, with every quote field
            // empty. Each loop stops at the range end or at the end of m_allSymbolList, so
            // quoteDatas and background_data must be at least that long.
            for (int i = old_start; i <= old_end && i < m_allSymbolList.Count(); i++)
            {
                QuoteData quoteData = new QuoteData(background_data[i].C0, background_data[i].C1, "", "", "", "", "", "", "", "", background_data[i].C10, "", "", "", EnableOrderBox, background_data[i].AlertVisibility,
                                                    background_data[i].Image);
                quoteDatas[i] = quoteData;
            }

            for (int i = new_start; i <= new_end && i < m_allSymbolList.Count(); i++)
            {
                // The restore loop runs after the blanking loop, so where the old and new ranges
                // overlap the rows end up with full data. Example with 30 symbols, old range 0–19
                // and new range 20–39: rows 0–19 are blanked and rows 20–29 are restored.
                quoteDatas[i] = background_data[i];
            }

            // Reassigning ItemsSource and forcing a layout pass makes the grid show the replaced
            // rows before the subscription list is extended.
            myDataGrid.ItemsSource = quoteDatas;
            myDataGrid.UpdateLayout();

            // Only the newly visible symbols are appended, without a duplicate check. The old
            // range's symbols are not removed here.
            for (int i = new_start; i <= new_end && i < m_allSymbolList.Count(); i++)
            {
                m_subSymbolList.Add(m_allSymbolList[i]);
            }
        }

        #endregion
        
        #region 報價異動 - 股票

        /// <summary>
        /// 股票報價更新
        /// </summary>
        private void stockDataUpdate(GarviRex.QuoteDataStock quote)
        {
            // symbol1 is declared outside the try so that the catch can name the failing symbol in
            // its log line.
            string symbol1 = "";
            try
            {
                if (quote == null)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, "[stockDataUpdate] quote is null");
                    return;
                }

                if (!this.dict_PositonSymbol.ContainsKey(quote.Symbol))
                {
                    Func.SystemLogger(LogStatus.INFO, this, "[stockDataUpdate] first update " + quote.Symbol);
                }

                // 異常資料列
                if (quote.Exchange == "" || quote.Security == "")
                {
                    // Quotes with an empty exchange or security are logged and dropped before any
                    // field is written.
                    Func.SystemLogger(LogStatus.INFO, this, "[stockDataUpdate] data error Symbol=" + quote.Symbol + "," + quote.Exchange + "," + quote.Security);
                    return;
                }
                string security = quote.Security;
                string date = quote.TradeDate.ToString();
                string time = "";

                {
                    try
                    {
                        if (date.Length >= 8)
                        {
                            // An eight-digit yyyyMMdd value becomes yyyy/MM/dd. Shorter strings
                            // pass through unchanged.
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        }

                        // FilledTime is read as hhmmss. For example, 93005 gives 09:30:05.
                        time = string.Format("{0:00}:{1:00}:{2:00}", (quote.FilledTime / 10000) % 100, (quote.FilledTime / 100) % 100, (quote.FilledTime) % 100);

                        DateTime dt = DateTime.MinValue;
                        // The combined text is marked as UTC and converted to the machine's local
                        // zone, so the shown date and time are local.
                        DateTime.TryParse(date + " " + time, out dt);
                        DateTime utc = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                        DateTime local = utc.ToLocalTime();
                        date = local.ToShortDateString();
                        time = local.TimeOfDay.ToString();
                    }
                    catch (Exception)
                    {
                        // An exception here only empties the time column. The rest of the update
                        // still runs.
                        time = "";
                    }
                }

                string exchange = quote.Exchange;
                string symbol = quote.Symbol;
                symbol1 = symbol;
                // A symbol without a row formats with zero decimal digits. Its quote is discarded
                // later, at the ContainsKey check.
                int DigitSize = Dic_symbol.ContainsKey(symbol) ? Dic_symbol[symbol].DigitSize : 0;
                long reference = quote.ReferencePrice;
                // When the reference price is missing, yesterday's close serves as the reference
                // for change, percent and colors.
                if (reference == long.MinValue)
                {
                    reference = quote.YClosedPrice;
                }

                long price = quote.TradingPrice;
                string strChange = "";
                long lChange = quote.Change;
                // The change is recomputed as price minus reference when both exist, and otherwise
                // stays as the feed's Change. For example, price 10250 and reference 10000 give
                // 250.
                if (price != long.MinValue && reference != long.MinValue)
                {
                    lChange = price - reference;               // 漲跌
                }

                if (lChange != long.MinValue)
                {
                    if (lChange > 0)
                    {
                        // A positive change gets ▲ and a negative one gets ▼ with the absolute
                        // value. Replace removes a "0 " directly after the arrow. A zero change
                        // shows "-", and a missing change leaves an empty string.
                        strChange = string.Format("▲{0}", Util.ConvertToDisplay2(symbol, lChange, true, DigitSize)).Replace("▲0 ", "▲");
                    }
                    else if (lChange < 0)
                    {
                        strChange = string.Format("▼{0}", Util.ConvertToDisplay2(symbol, Math.Abs(lChange), true, DigitSize)).Replace("▼0 ", "▼");
                    }
                    else
                    {
                        strChange = "-";
                    }
                }

                string strRaisePercent = "-";
                if (lChange != long.MinValue && reference != long.MinValue && reference != 0)
                {
                    // The percent is based on the reference, with two decimals: a change of 250 on
                    // 10000 gives "2.50%". A zero reference is excluded, so no division by zero
                    // occurs.
                    strRaisePercent = string.Format("{0:0.00}%", ((double)lChange / (double)reference) * 100.0);
                }

                // B R
                double total_b = quote.BidVolume + quote.BidVolume1 + quote.BidVolume2 + quote.BidVolume3 + quote.BidVolume4 + quote.BidVolume5 + quote.BidVolume6 + quote.BidVolume7 + quote.BidVolume8 + quote.BidVolume9;
                double total_a = quote.AskVolume + quote.AskVolume1 + quote.AskVolume2 + quote.AskVolume3 + quote.AskVolume4 + quote.AskVolume5 + quote.AskVolume6 + quote.AskVolume7 + quote.AskVolume8 + quote.AskVolume9;
                // The bid share of the ten-level book is total_b / (total_b + total_a). For
                // example, 300 bid and 100 ask give 0.75. An empty book gives -1.
                double ChartData = (total_b + total_a).Equals(0) ? -1 : total_b / (total_b + total_a);
                // Securities "1000" and "4000" always get -1 here, whatever their book holds.
                if (security.Equals("1000") || security.Equals("4000"))
                {
                    ChartData = -1;
                }

                lock (Dic_symbol)    // 避免在執行此function時，Dic_symbol又被清空了
                {
                    // Quotes for symbols without a row are dropped after all the computation
                    // above.
                    if (Dic_symbol.ContainsKey(symbol))
                    {
                        long lBid = quote.Bid;
                        long lAsk = quote.Ask;
                        long upperLimit = quote.UpperLimitPrice;
                        long lowerLimit = quote.LowerLimitPrice;
                        long iOpenPrice = quote.OpeningPrice;
                        long iHighPrice = quote.HighPrice;
                        long iLowPrice = quote.LowPrice;
                        // The reference shown is the raw ReferencePrice, not the yesterday-close
                        // fallback used in the calculations.
                        Dic_symbol[symbol].ReferencePrice = Util.ConvertToDisplay2(symbol, quote.ReferencePrice, true, DigitSize);
                        Dic_symbol[symbol].UpperLimitPrice = Util.ConvertToDisplay2(symbol, upperLimit, true, DigitSize);
                        Dic_symbol[symbol].LowerLimitPrice = Util.ConvertToDisplay2(symbol, lowerLimit, true, DigitSize);
                        // Bid and ask show "-" when their top-level volume is not positive,
                        // whatever the price.
                        Dic_symbol[symbol].C2 = quote.BidVolume > 0 ? Util.ConvertToDisplay2(symbol, lBid, true, DigitSize) : "-";
                        Dic_symbol[symbol].C3 = quote.AskVolume > 0 ? Util.ConvertToDisplay2(symbol, lAsk, true, DigitSize) : "-";
                        Dic_symbol[symbol].C4 = price == 0 || price == long.MinValue ? "-" : Util.ConvertToDisplay2(symbol, price, true, DigitSize);
                        Dic_symbol[symbol].C5 = strChange;
                        // C6 shows "-" for a zero change even though a "0.00%" string may have
                        // been formed.
                        Dic_symbol[symbol].C6 = lChange == 0 ? "-" : strRaisePercent;
                        Dic_symbol[symbol].C7 = quote.TradeQuantity <= 0 || quote.TradeQuantity == int.MinValue ? "-" : quote.TradeQuantity.ToString();
                        Dic_symbol[symbol].C8 = quote.TradeVolume <= 0 || quote.TradeVolume == long.MinValue ? "-" : quote.TradeVolume.ToString();
                        Dic_symbol[symbol].C9 = time;
                        Dic_symbol[symbol].C10 = ChartData;
                        Dic_symbol[symbol].SymbolCode = GetCopyString(quote.Symbol);
                        // K holds the raw open, high, low and price joined by commas. It is
                        // rewritten only when all four are present and nonzero, so otherwise the
                        // previous value stays.
                        if (iOpenPrice != 0 && iHighPrice != 0 && iLowPrice != 0 && price != 0 && iOpenPrice != long.MinValue && iHighPrice != long.MinValue && iLowPrice != long.MinValue && price != long.MinValue)
                        {
                            Dic_symbol[symbol].K = iOpenPrice + "," + iHighPrice + "," + iLowPrice + "," + price;
                        }

                        // Because upperLimit fills the upper slot, a missing upper limit turns
                        // this type 2 call into change coloring.
                        Dic_symbol[symbol].Color_TradeQuantity = getColorType(2, price, reference, upperLimit, quote.FlagOfBuySell);    // 最可能成交量
                        Dic_symbol[symbol].Color_Change = getColorType(0, price, reference, upperLimit, lowerLimit);    // 漲跌
                        Dic_symbol[symbol].Security_Type = quote.SecurityType;
                        Dic_symbol[symbol].Security = quote.Security;
                        // Month, settlement price and both open interest columns are always "-"
                        // for stock quotes.
                        Dic_symbol[symbol].Month = "-";
                        Dic_symbol[symbol].Exchange = quote.Exchange;
                        Dic_symbol[symbol].Symbol = quote.Symbol;
                        Dic_symbol[symbol].BidVolume = quote.BidVolume.ToString();
                        Dic_symbol[symbol].AskVolume = quote.AskVolume.ToString();
                        // Open, high and low appear only once TradeVolume is positive.
                        Dic_symbol[symbol].OpeningPrice = quote.TradeVolume > 0 ? Util.ConvertToDisplay2(symbol, iOpenPrice, true, DigitSize) : "-";
                        Dic_symbol[symbol].HighPrice = quote.TradeVolume > 0 ? Util.ConvertToDisplay2(symbol, iHighPrice, true, DigitSize) : "-";
                        Dic_symbol[symbol].LowPrice = quote.TradeVolume > 0 ? Util.ConvertToDisplay2(symbol, iLowPrice, true, DigitSize) : "-";
                        Dic_symbol[symbol].SettlementPrice = "-";
                        // Yesterday's close and volume appear only when yesterday's volume is
                        // positive.
                        Dic_symbol[symbol].YClosedPrice = quote.YTradeVolume > 0 ? Util.ConvertToDisplay2(symbol, quote.YClosedPrice, true, DigitSize) : "-";
                        Dic_symbol[symbol].YTradeVolume = quote.YTradeVolume > 0 ? quote.YTradeVolume.ToString() : "-";
                        Dic_symbol[symbol].OpenInterest = "-";
                        Dic_symbol[symbol].YOpenInterest = "-";
                        Dic_symbol[symbol].Color_OpeningPrice = getColorType(1, iOpenPrice, reference, upperLimit, lowerLimit);   // 開盤價
                        Dic_symbol[symbol].Color_HighPrice = getColorType(1, iHighPrice, reference, upperLimit, lowerLimit);     // 最高價
                        Dic_symbol[symbol].Color_LowPrice = getColorType(1, iLowPrice, reference, upperLimit, lowerLimit);       // 最低價
                        // The limit prices are colored against themselves, so when a reference
                        // exists the upper limit gives 3 and the lower limit gives 4.
                        Dic_symbol[symbol].Color_UpperLimitPrice = getColorType(1, upperLimit, reference, upperLimit, lowerLimit);   // 漲停價
                        Dic_symbol[symbol].Color_LowerLimitPrice = getColorType(1, lowerLimit, reference, upperLimit, lowerLimit);   // 跌停價
                        Dic_symbol[symbol].Color_SettlementPrice = 0;   // 結算價
                        Dic_symbol[symbol].Color_YClosedPrice = 0;   // 昨收價
                    }
                }
            }
            catch (Exception ex)
            {
                // The log names the symbol only if the failure came after symbol1 was set.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + "[stockDataUpdate]" + symbol1);
            }
        }
        #endregion 報價異動 - 股票

        #region 報價異動 - 期貨
        /// <summary>
        /// Applies a futures or options quote to its row. It follows the stock path but adds status
        /// propagation, simulated-match (試搓) fields, merged quote levels and execution checks.
        /// Unlike the stock update it takes no lock on Dic_symbol, and it ends by calling
        /// UpdateQuoteData.
        /// </summary>
        private void futureDataUpdate(GarviRex.QuoteDataFuture quote)
        {
            string symbol1 = "";
            try
            {
                if (quote == null)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, "[futureDataUpdate] quote is null");
                    return;
                }

                // Recording the symbol in dictFirstTimeUpdateQuote means "first update" is logged
                // only on a symbol's first quote.
                if (!dictFirstTimeUpdateQuote.ContainsKey(quote.Symbol))
                {
                    Func.SystemLogger(LogStatus.INFO, this, "[futureDataUpdate] first update " + quote.Symbol);
                    dictFirstTimeUpdateQuote[quote.Symbol] = quote.Symbol;
                }
                // 異常資料列
                if (quote.Exchange == "" || quote.Security == "")
                {
                    Func.SystemLogger(LogStatus.INFO, this, "[futureDataUpdate] data error Symbol=" + quote.Symbol + "," + quote.Exchange + "," + quote.Security);
                    return;
                }
                // When this quote's symbol is a key in Dict_SpotStatus, its group status string
                // and status value are stored on that entry and pushed to every row listed under
                // it.
                lock (Dict_SpotStatus)
                {
                    if (Dict_SpotStatus.ContainsKey(quote.Symbol))
                    {
                        string strGroupStatus = quote.GetStringFromIndex(13);
                        int nSymbolStatus = (int)quote.GetValueFromIndex(121);
                        SymbolStatus spotStatus = Dict_SpotStatus[quote.Symbol];
                        spotStatus.strGroupStatus = strGroupStatus;
                        spotStatus.nStatus = nSymbolStatus;
                        for (int iSymbol = 0; iSymbol < spotStatus.ListSymbol.Count; iSymbol++)
                        {
                            if (Dic_symbol.ContainsKey(spotStatus.ListSymbol[iSymbol]))
                            {
                                int GroupIndex = Dic_symbol[spotStatus.ListSymbol[iSymbol]].GroupStaus;
                                // GroupStaus is a 1-based position in the group status string. For
                                // example, position 3 in "1245" reads '4'. A non-digit character
                                // parses as 0, and a position of 0 or past the end skips the row.
                                if (GroupIndex > 0 && strGroupStatus.Length >= GroupIndex)
                                {
                                    int nStatus = 0;
                                    int.TryParse(strGroupStatus.Substring(GroupIndex - 1, 1), out nStatus);
                                    // A group digit of 4 is kept as it is. Any other digit is
                                    // replaced by the row's own status if that is positive,
                                    // otherwise by the spot status if that is positive.
                                    if (nStatus != 4)
                                    {
                                        if (Dic_symbol[spotStatus.ListSymbol[iSymbol]].SymbolStaus > 0)
                                        {
                                            nStatus = Dic_symbol[spotStatus.ListSymbol[iSymbol]].SymbolStaus;
                                        }
                                        else if (spotStatus.nStatus > 0)
                                        {
                                            nStatus = spotStatus.nStatus;
                                        }
                                    }

                                    string strStatus = DisplayStatus(nStatus);
                                    // Only rows whose displayed status changes are queued, each at
                                    // most once, under the list_UpdateSymbol lock. A one-shot
                                    // timer is created only if none exists.
                                    if (Dic_symbol[spotStatus.ListSymbol[iSymbol]].Status != strStatus)
                                    {
                                        lock (list_UpdateSymbol)
                                        {
                                            if (!list_UpdateSymbol.Contains(spotStatus.ListSymbol[iSymbol]))
                                            {
                                                list_UpdateSymbol.Add(spotStatus.ListSymbol[iSymbol]);
                                            }
                                            // The queue is shown on the grid once, nInterval ms later.
                                            if (tm_UpdateGrid == null) tm_UpdateGrid = new System.Threading.Timer(UpdateGrid, null, nInterval, System.Threading.Timeout.Infinite);
                                        }
                                    }
                                    // The status is written even when it is unchanged.
                                    Dic_symbol[spotStatus.ListSymbol[iSymbol]].Status = strStatus;
                                }
                            }
                        }
                    }
                }

                string date = quote.TradeDate.ToString();
                string time = "";
                {
                    try
                    {
                        if (date.Length >= 8)
                        {
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        }

                        long lMilli = 0;
                        bool bDetail = false;
                        // Symbols containing any of the three listed prefixes take their time from
                        // PreciseTime with millisecond detail. All other symbols use FilledTime as
                        // hhmmss.
                        if (quote.Symbol.Contains("TC.F.TWF") || quote.Symbol.Contains("TC.F2.TWF") || quote.Symbol.Contains("TC.O.TWF"))
                        {
                            bDetail = true;
                            long lPreciseTime = quote.PreciseTime;
                            // PreciseTime is divided by 1000. The last three digits of the result
                            // become the milliseconds, and a further division by 1000 leaves
                            // hhmmss. For example, 93005123456 gives 93005123, then milliseconds
                            // 123 and time 09:30:05.
                            lPreciseTime = lPreciseTime / 1000;
                            lMilli = lPreciseTime % 1000;
                            lPreciseTime = lPreciseTime / 1000;
                            time = string.Format("{0:00}:{1:00}:{2:00}",
                                lPreciseTime / 10000 % 100,			// 時
                                lPreciseTime / 100 % 100,			// 分
                                lPreciseTime % 100);			// 秒
                        }
                        else
                        {
                            time = string.Format("{0:00}:{1:00}:{2:00}", (quote.FilledTime / 10000) % 100, (quote.FilledTime / 100) % 100, (quote.FilledTime) % 100);
                        }

                        // On success the time is converted from UTC to local time and, for
                        // detailed symbols, milliseconds are appended, as in ".123". On failure
                        // the whole update ends before any row field is written.
                        if (DateTime.TryParse(date + " " + time, out DateTime result_date))
                        {
                            DateTime utc = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                            DateTime local = utc.ToLocalTime();
                            date = local.ToShortDateString();
                            time = local.TimeOfDay.ToString();
                            if (bDetail)
                            {
                                time = time + "." + lMilli.ToString("000");
                            }
                        }
                        else
                        {
                            string s = string.Format("symbol=[{0}] ,date=[{1}], time=[{2}]", quote.Symbol, date, time);
                            Func.SystemLogger(LogStatus.INFO, this, "[futureDataUpdate][error]" + s);
                            return;//日期為0再return
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception here empties the time and is logged, but the update
                        // continues.
                        time = "";
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                string exchange = quote.Exchange;
                string symbol = quote.Symbol;
                symbol1 = symbol;
                // DigitSize uses the indexer directly, so a symbol without a row throws here. The
                // catch below then logs it, and nothing after this point runs for that quote.
                int DigitSize = Dic_symbol[symbol].DigitSize;
                long reference = quote.ReferencePrice;
                if (reference == long.MinValue)
                {
                    reference = quote.YClosedPrice;
                }

                long price = quote.TradingPrice;
                bool bExecuteDate = false;

                int iMonth = 0;
                // An unparsable month leaves iMonth at 0. bExecuteDate is true only for values
                // strictly between 202008 and 212008.
                int.TryParse(quote.Month, out iMonth);
                if (iMonth > 202008 && iMonth < 212008)
                {
                    bExecuteDate = true;
                }

                bool bExecution = false;
                // bExecution is false only when bExecuteDate holds and TradeVolume is not
                // positive. In that case the change stays as the feed value, and the percent,
                // open, high, low and their colors fall back to "-" or 0.
                if ((bExecuteDate && quote.TradeVolume > 0) || !bExecuteDate)
                {
                    bExecution = true;
                }

                string strChange = "";
                long lChange = quote.Change;
                if (bExecution && price != long.MinValue && reference != long.MinValue)
                {
                    lChange = price - reference;               // 漲跌
                }

                if (lChange != long.MinValue)
                {
                    if (lChange > 0)
                    {
                        strChange = string.Format("▲{0}", Util.ConvertToDisplay2(symbol, lChange, true, DigitSize)).Replace("▲0 ", "▲");
                    }
                    else if (lChange < 0)
                    {
                        strChange = string.Format("▼{0}", Util.ConvertToDisplay2(symbol, Math.Abs(lChange), true, DigitSize)).Replace("▼0 ", "▼");
                    }
                    else
                    {
                        strChange = "-";
                    }
                }

                string strRaisePercent = "-";
                if (bExecution && lChange != long.MinValue && reference != long.MinValue && reference != 0)
                {
                    strRaisePercent = string.Format("{0:0.00}%", (Convert.ToDouble(lChange) / reference) * 100.0);
                }

                // B R
                double total_b = quote.BidVolume + quote.BidVolume1 + quote.BidVolume2 + quote.BidVolume3 + quote.BidVolume4 + quote.BidVolume5 + quote.BidVolume6 + quote.BidVolume7 + quote.BidVolume8 + quote.BidVolume9;
                double total_a = quote.AskVolume + quote.AskVolume1 + quote.AskVolume2 + quote.AskVolume3 + quote.AskVolume4 + quote.AskVolume5 + quote.AskVolume6 + quote.AskVolume7 + quote.AskVolume8 + quote.AskVolume9;
                // Same bid share as for stocks, but with no per-security exclusion.
                double ChartData = (total_b + total_a).Equals(0) ? -1 : total_b / (total_b + total_a);

                // 試搓

                if (Dic_symbol.ContainsKey(symbol))
                {
                    long lBid = quote.Bid;
                    long lAsk = quote.Ask;
                    long lBidVol = quote.BidVolume;
                    long lAskVol = quote.AskVolume;
                    // The quote's own symbol status and group position are stored first, so the
                    // recomputation below uses them.
                    Dic_symbol[symbol].SymbolStaus = (int)quote.GetValueFromIndex(121);
                    Dic_symbol[symbol].GroupStaus = (int)quote.GetValueFromIndex(125);
                    // Applies the same precedence as the spot loop to this row through its spot
                    // id. A change found here updates Status directly without queuing a timed grid
                    // refresh.
                    if (Dict_SymboltoSpotid.ContainsKey(symbol))
                    {
                        string spotId = Dict_SymboltoSpotid[symbol];
                        SymbolStatus spotStatus = Dict_SpotStatus[spotId];
                        int GroupIndex = Dic_symbol[symbol].GroupStaus;
                        if (GroupIndex > 0 && spotStatus.strGroupStatus.Length >= GroupIndex)
                        {
                            int nStatus = 0;
                            int.TryParse(spotStatus.strGroupStatus.Substring(GroupIndex - 1, 1), out nStatus);
                            if (nStatus != 4)
                            {
                                if (Dic_symbol[symbol].SymbolStaus > 0)
                                {
                                    nStatus = Dic_symbol[symbol].SymbolStaus;
                                }
                                else if (spotStatus.nStatus > 0)
                                {
                                    nStatus = spotStatus.nStatus;
                                }
                            }

                            string strStatus = DisplayStatus(nStatus);
                            if (Dic_symbol[symbol].Status != strStatus)
                            {
                                Dic_symbol[symbol].Status = strStatus;
                            }
                        }
                    }

                    bool bSim = false;
                    bool bAskLimit = false;
                    bool bBidLimit = false;
                    // Only symbols containing ".TWF." get simulated-match handling and merged
                    // quote levels. bSim holds when the row status equals strSimStatus1 or
                    // strSimStatus2.
                    if (quote.Symbol.Contains(".TWF."))
                    {
                        if (Dic_symbol[symbol].Status == strSimStatus1 || Dic_symbol[symbol].Status == strSimStatus2)
                        {
                            bSim = true;
                        }

                        // During simulated matching, these specific Bid and Ask values make C2 and
                        // C3 show the localized 市價 text instead of a price.
                        if (bSim && quote.Bid == 999999999000L)
                        {
                            bBidLimit = true;
                        }

                        if (bSim && quote.Ask == -999999999000L)
                        {
                            bAskLimit = true;
                        }

                        // A bid from index 70 that is higher than Bid replaces both price and
                        // volume, the volume coming from index 71. At an equal price the volumes
                        // add: Bid 100 with volume 5 and index 70 at 100 with volume 3 gives 8.
                        // The ask side mirrors this with indexes 72 and 73, preferring the lower
                        // price.
                        if (quote.GetValueFromIndex(70) != long.MinValue && quote.GetValueFromIndex(70) > lBid)
                        {
                            lBid = quote.GetValueFromIndex(70);
                            lBidVol = quote.GetValueFromIndex(71);
                        }
                        else if (quote.GetValueFromIndex(70) == lBid && lBid != long.MinValue)
                        {
                            lBidVol = quote.BidVolume + quote.GetValueFromIndex(71);
                        }

                        if (quote.GetValueFromIndex(72) != long.MinValue && quote.GetValueFromIndex(72) < lAsk)
                        {
                            lAsk = quote.GetValueFromIndex(72);
                            lAskVol = quote.GetValueFromIndex(73);
                        }
                        else if (quote.GetValueFromIndex(72) == lAsk && lAsk != long.MinValue)
                        {
                            lAskVol = quote.AskVolume + quote.GetValueFromIndex(73);
                        }
                    }
                    long upperLimit = quote.UpperLimitPrice;
                    long lowerLimit = quote.LowerLimitPrice;
                    long iOpenPrice = quote.OpeningPrice;
                    long iHighPrice = quote.HighPrice;
                    long iLowPrice = quote.LowPrice;
                    // As in the stock path, the raw ReferencePrice is displayed, not the fallback.
                    Dic_symbol[symbol].ReferencePrice = Util.ConvertToDisplay2(symbol, quote.ReferencePrice, true, DigitSize);
                    Dic_symbol[symbol].UpperLimitPrice = Util.ConvertToDisplay2(symbol, upperLimit, true, DigitSize);
                    Dic_symbol[symbol].LowerLimitPrice = Util.ConvertToDisplay2(symbol, lowerLimit, true, DigitSize);
                    if (bBidLimit)
                    {
                        Dic_symbol[symbol].C2 = Func.GetResource("TWWatchList.k70", "市價").ToString();
                    }
                    else
                    {
                        // Bid and ask use the merged prices and volumes and show "-" when the
                        // merged volume is not positive.
                        Dic_symbol[symbol].C2 = lBidVol > 0 ? Util.ConvertToDisplay2(symbol, lBid, true, DigitSize) : "-";
                    }

                    if (bAskLimit)
                    {
                        Dic_symbol[symbol].C3 = Func.GetResource("TWWatchList.k70", "市價").ToString();
                    }
                    else
                    {
                        Dic_symbol[symbol].C3 = lAskVol > 0 ? Util.ConvertToDisplay2(symbol, lAsk, true, DigitSize) : "-";
                    }

                    long lSimPrice = quote.GetValueFromIndex(122);                                        // 試搓價
                    long lSimQty = quote.GetValueFromIndex(123);                                       // 試搓量
                    long lSimDiff = quote.GetValueFromIndex(124);                                      // 試搓漲跌

                    string strSimChange = "";
                    if (lSimDiff != long.MinValue)
                    {
                        if (lSimDiff > 0)
                        {
                            strSimChange = string.Format("▲{0}", Util.ConvertToDisplay2(symbol, lSimDiff, true, DigitSize)).Replace("▲0 ", "▲");
                        }
                        else if (lSimDiff < 0)
                        {
                            strSimChange = string.Format("▼{0}", Util.ConvertToDisplay2(symbol, Math.Abs(lSimDiff), true, DigitSize)).Replace("▼0 ", "▼");
                        }
                        else
                        {
                            strSimChange = "-";
                        }
                    }


                    // The simulated fields are always filled. SimChange shows only when the
                    // simulated quantity is positive.
                    Dic_symbol[symbol].SimPrice = lSimPrice == 0 || lSimPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(symbol, lSimPrice, true, DigitSize);
                    Dic_symbol[symbol].SimVolume = (lSimQty <= 0 || lSimQty == long.MinValue) ? "-" : lSimQty.ToString();
                    Dic_symbol[symbol].SimChange = (lSimQty > 0) ? strSimChange : "-"; ;
                    // While simulated matching is active, the price, change and volume columns
                    // show simulated values. C6 still comes from the actual change.
                    if (bSim)
                    {
                        Dic_symbol[symbol].C4 = lSimPrice == 0 || lSimPrice == long.MinValue ? "-" : Util.ConvertToDisplay2(symbol, lSimPrice, true, DigitSize);
                        Dic_symbol[symbol].C5 = strSimChange;
                        Dic_symbol[symbol].C8 = (lSimQty <= 0 || lSimQty == long.MinValue) ? "-" : lSimQty.ToString();
                    }
                    else
                    {
                        // Unlike the stock path, a zero price here is formatted rather than shown
                        // as "-".
                        Dic_symbol[symbol].C4 = price == long.MinValue ? "-" : Util.ConvertToDisplay2(symbol, price, true, DigitSize);
                        Dic_symbol[symbol].C5 = strChange;
                        Dic_symbol[symbol].C8 = quote.TradeVolume <= 0 || quote.TradeVolume == long.MinValue ? "-" : quote.TradeVolume.ToString();
                    }
                    Dic_symbol[symbol].C6 = lChange == 0 ? "-" : strRaisePercent;
                    Dic_symbol[symbol].C7 = quote.TradeQuantity <= 0 || quote.TradeQuantity == int.MinValue ? "-" : quote.TradeQuantity.ToString();
                    Dic_symbol[symbol].C9 = time;
                    Dic_symbol[symbol].C10 = ChartData;

                    Dic_symbol[symbol].SymbolCode = GetCopyString(quote.Symbol);
                    // A BeginDate or EndDate of 0 is shown as "-".
                    Dic_symbol[symbol].BeginDate = quote.BeginDate == 0 ? "-" : quote.BeginDate.ToString();
                    Dic_symbol[symbol].EndDate = quote.EndDate == 0 ? "-" : quote.EndDate.ToString();
                    if (iOpenPrice != 0 && iHighPrice != 0 && iLowPrice != 0 && price != 0 && iOpenPrice != long.MinValue && iHighPrice != long.MinValue && iLowPrice != long.MinValue && price != long.MinValue)
                    {
                        Dic_symbol[symbol].K = iOpenPrice + "," + iHighPrice + "," + iLowPrice + "," + price;
                    }

               
                    Dic_symbol[symbol].Color_TradeQuantity = getColorType(2, price, reference, upperLimit, quote.FlagOfBuySell);    // 最可能成交量
                    Dic_symbol[symbol].Color_Change = getColorType(0, price, reference, upperLimit, lowerLimit);  // 漲跌
                    // Both simulated colors compare the simulated price with the reference using
                    // change coloring.
                    Dic_symbol[symbol].Color_SimTrade = getColorType(0, lSimPrice, reference, upperLimit, lowerLimit);
                    Dic_symbol[symbol].Color_SimChange = getColorType(0, lSimPrice, reference, upperLimit, lowerLimit);   // 試搓漲跌
                    Dic_symbol[symbol].Security_Type = quote.SecurityType;
                    Dic_symbol[symbol].Security = quote.Security;
                    Dic_symbol[symbol].Month = quote.Month;
                    Dic_symbol[symbol].Exchange = quote.Exchange;
                    Dic_symbol[symbol].Symbol = quote.Symbol;
                    // BidVolume and AskVolume hold the merged volumes, not the raw top-level
                    // volumes.
                    Dic_symbol[symbol].BidVolume = lBidVol.ToString();
                    Dic_symbol[symbol].AskVolume = lAskVol.ToString();
                    Dic_symbol[symbol].WrkBuys = quote.TotalBidVolume.ToString();
                    Dic_symbol[symbol].WrkSells = quote.TotalAskVolume.ToString();
                    Dic_symbol[symbol].BuyCount = quote.TotalBidCount.ToString();
                    Dic_symbol[symbol].SellCount = quote.TotalAskCount.ToString();
                    Dic_symbol[symbol].OpeningPrice = bExecution ? Util.ConvertToDisplay2(symbol, iOpenPrice, true, DigitSize) : "-";
                    Dic_symbol[symbol].HighPrice = bExecution ? Util.ConvertToDisplay2(symbol, iHighPrice, true, DigitSize) : "-";
                    Dic_symbol[symbol].LowPrice = bExecution ? Util.ConvertToDisplay2(symbol, iLowPrice, true, DigitSize) : "-";
                    // The settlement price is formatted without a missing-value check.
                    Dic_symbol[symbol].SettlementPrice = Util.ConvertToDisplay2(symbol, quote.SettlementPrice, true, DigitSize);
                    // An empty or non-numeric month reads as 0. A month of 0 or less always
                    // shows yesterday's close.
                    Dic_symbol[symbol].YClosedPrice = quote.YTradeVolume > 0 || iMonth <= 0 ? Util.ConvertToDisplay2(symbol, quote.YClosedPrice, true, DigitSize) : "-";
                    Dic_symbol[symbol].YTradeVolume = quote.YTradeVolume > 0 ? quote.YTradeVolume.ToString() : "-";
                    Dic_symbol[symbol].OpenInterest = quote.OpenInterest > 0 ? quote.OpenInterest.ToString() : "-";
                    Dic_symbol[symbol].YOpenInterest = quote.YOpenInterest > 0 ? quote.YOpenInterest.ToString() : "-";
                    // Without execution, the open, high and low colors are forced to 0.
                    Dic_symbol[symbol].Color_OpeningPrice = bExecution ? getColorType(1, iOpenPrice, reference, upperLimit, lowerLimit) : 0;   // 開盤價
                    Dic_symbol[symbol].Color_HighPrice = bExecution ? getColorType(1, iHighPrice, reference, upperLimit, lowerLimit) : 0;     // 最高價
                    Dic_symbol[symbol].Color_LowPrice = bExecution ? getColorType(1, iLowPrice, reference, upperLimit, lowerLimit) : 0;       // 最低價
                    Dic_symbol[symbol].Color_UpperLimitPrice = getColorType(1, upperLimit, reference, upperLimit, lowerLimit);   // 漲停價
                    Dic_symbol[symbol].Color_LowerLimitPrice = getColorType(1, lowerLimit, reference, upperLimit, lowerLimit);   // 跌停價
                    Dic_symbol[symbol].Color_SettlementPrice = getColorType(1, quote.SettlementPrice, reference, upperLimit, lowerLimit);   // 結算價
                    Dic_symbol[symbol].Color_YClosedPrice = 0;   // 昨收價
                }

                // Reached only by quotes that had a row and whose time parsed, after all row
                // fields are written.
                UpdateQuoteData(symbol);
            }
            catch (Exception ex)
            {
                // The log names the symbol only if the failure came after symbol1 was set.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + "[futureDataUpdate]" + symbol1);
            }
        }
        #endregion 報價異動 - 期貨
    }
}
