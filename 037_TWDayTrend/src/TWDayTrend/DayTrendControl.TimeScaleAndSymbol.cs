/*
 * Rebuilds the intraday chart's time axis and manages the quote subscriptions for the symbol
 * shown. UpdateTimeScale picks one set of trading sessions (special-day, weekday-specific or
 * default) and walks each session hour by hour. It builds parallel lists of HHMMSS times and
 * minute offsets, totals the trading minutes and bar width, then draws labels and grid lines on
 * myCanvas and sets the close-time label. ChangeSymbol takes the newest queued symbol, calls
 * DoUnsub, resets display and price state, rebuilds the scale and subscribes the new symbol on a
 * worker thread. SubscribeCurrentSymbol and SubscribeAfterClear issue the same price-plus-chart
 * subscription pair, and UnsubscribeSymbol issues the matching unsubscribe calls.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using I4Framework.Define.Enum;
using static I4Framework.Func;

namespace TWDayTrend
{
    /// <summary>
    /// DayTrendControl.xaml 的互動邏輯
    /// </summary>
    public partial class DayTrendControl : UserControl
    {
        // 更新刻度
        private void UpdateTimeScale()
        {
            // The whole rebuild is queued on the control's dispatcher with BeginInvoke, so it runs
            // on the UI thread, but the caller returns before the scale is rebuilt.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                // Any exception in the rebuild, such as int.Parse failing on a malformed
                // special-day entry, is caught and logged as a warning, and the axis is left
                // partly built.
                try
                {
                    // 刪除舊時間刻度
                    for (int i = 0; i < ScaleTimeList.Count; i++)
                    {
                        // Only elements recorded in ScaleTimeList and ScaleTimeLineList are
                        // removed, so price paths and other canvas children stay in place.
                        this.myCanvas.Children.Remove(ScaleTimeList[i]);
                    }
                    ScaleTimeList.Clear();

                    // 刪除舊時間網格線
                    for (int i = 0; i < ScaleTimeLineList.Count; i++)
                    {
                        this.myCanvas.Children.Remove(ScaleTimeLineList[i]);
                    }
                    ScaleTimeLineList.Clear();

                    // A trade date below this threshold, including an unset zero, is replaced with
                    // today's local date packed as yyyymmdd, e.g. year*10000 + month*100 + day.
                    if (this.m_nTradeDate < 20180830)
                    {
                        this.m_nTradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                    }

                    // listInt holds session times as HHMMSS integers and iListIntPos holds the
                    // minute offset of each time from the first open, index for index.
                    List<int> listInt = new List<int>(); // 時間
                    List<int> iListIntPos = new List<int>(); // 位置

                    // The total is rebuilt from zero on every call and later serves as the
                    // denominator for both bar width and label positions.
                    this.m_nTotalTradingMins = 0; // 交易分鐘數

                    string YMD = this.m_nTradeDate.ToString();

                    // 特殊時間(例如：國慶日、跨年)
                    if (m_sGmtDate != YMD)
                    {
                        // The special-session lists are rebuilt only when the trade date string
                        // differs from the cached m_sGmtDate, so repeated calls on the same date
                        // reuse them.
                        this.m_iOpenTimeSpe2.Clear();
                        this.m_iCloseTimeSpe2.Clear();
                        this.m_sGmtDate = YMD;

                        if (this.mapSpecificOCT.ContainsKey(this.m_sGmtDate))
                        {
                            // Entries come in open/close pairs, and each string starts with two
                            // hour digits followed by minute digits, e.g. "0845" becomes 8*10000 +
                            // 45*100 = 84500.
                            string[] spec = this.mapSpecificOCT[YMD];
                            if (spec != null && spec.Length > 1)
                            {
                                for (int i = 0; i < spec.Length; i += 2)
                                {
                                    int iSpecOpen = int.Parse(spec[i].Substring(0, 2)) * 10000 + int.Parse(spec[i].Substring(2)) * 100;
                                    this.m_iOpenTimeSpe2.Add(iSpecOpen);
                                    int iSpecClose = int.Parse(spec[i + 1].Substring(0, 2)) * 10000 + int.Parse(spec[i + 1].Substring(2)) * 100;
                                    this.m_iCloseTimeSpe2.Add(iSpecClose);
                                }
                            }
                        }
                    }

                    // Special-day sessions take precedence: when any exist, neither the
                    // weekday-specific nor the default sessions are used.
                    bool IsSpecDay = false;
                    if (m_iOpenTimeSpe2.Count > 0)
                    {
                        IsSpecDay = true;
                        for (int i = 0; i < m_iOpenTimeSpe2.Count && i < m_iCloseTimeSpe2.Count; i++)
                        {
                            //時間:int 個數:int 總分鐘:int
                            int iOpenTime2 = m_iOpenTimeSpe2[i];
                            int iCloseTime2 = m_iCloseTimeSpe2[i];

                            // Every session starts with its open time at the current running
                            // minute offset, so several sessions sit back to back on one axis.
                            iListIntPos.Add(this.m_nTotalTradingMins); // 新位置陣列
                            listInt.Add(iOpenTime2); // 時間陣列
                            // uu is the minutes-and-seconds part of HHMMSS, e.g. 84500 % 10000 =
                            // 4500, so uu / 100 gives 45 minutes.
                            int uu = iOpenTime2 % 10000; // 秒數
                            //加入OPEN後一分鐘
                            int iOpenTime3 = (iOpenTime2 - uu) + 10000;
                            // Stripping uu and adding 10000 moves to the next full hour, e.g.
                            // 84500 becomes 90000, and 230000 wraps to 0 instead of 240000.
                            if (iOpenTime3 >= 240000) iOpenTime3 -= 240000;
                            // When the session closes exactly on the next full hour, only uu / 100
                            // minutes are added and no hourly ticks follow.
                            if (iOpenTime3 == iCloseTime2)
                            {
                                this.m_nTotalTradingMins += uu / 100;
                            }
                            // 加入後一分鐘(切盤)
                            if (iOpenTime3 < iCloseTime2 || iCloseTime2 < iOpenTime2)
                            {
                                // For a session from 84500 to 134500, the first partial hour adds
                                // 60 - 45 = 15 minutes, and 90000 is placed at offset 14.
                                this.m_nTotalTradingMins += 60; // Ex 08:49:00~09:00:00
                                if (uu != 0) this.m_nTotalTradingMins -= uu / 100; // Ex 00:09:14~09:00:00
                                // Hour ticks are stored at total - 1, so each sits on the last bar
                                // of the minutes counted so far.
                                iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                listInt.Add(iOpenTime3);

                                // The loop adds at most 24 hourly ticks; for 84500 to 134500 it
                                // adds 100000, 110000, 120000 and 130000, which brings the total
                                // to 255.
                                for (int j = 0; j < 24; j++)
                                {
                                    iOpenTime3 += 10000;
                                    if (iOpenTime3 >= 240000) iOpenTime3 -= 240000;
                                    // The loop stops at the first hour past the close; for an
                                    // overnight session (close below open, e.g. 150000 to 50000)
                                    // it runs past midnight and stops only once the wrapped hour
                                    // is above the close and below the open.
                                    if (iOpenTime3 > iCloseTime2 && (iCloseTime2 >= iOpenTime2 || iOpenTime3 < iOpenTime2)) break;
                                    this.m_nTotalTradingMins += 60;
                                    iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                    listInt.Add(iOpenTime3);
                                }

                                // 加入CLOSE時間
                                if (listInt.Last() != iCloseTime2)
                                {
                                    // The minutes past the last full hour are added for the close,
                                    // e.g. 134500 adds 45, so 84500 to 134500 totals 300 minutes
                                    // with the close at offset 299.
                                    int iiCC = iCloseTime2 % 10000;
                                    this.m_nTotalTradingMins += iiCC / 100;
                                    iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                    listInt.Add(iCloseTime2);
                                }
                            }
                            // Bar width is recomputed after each session, so the value that
                            // remains uses the full total of all sessions; it is skipped while the
                            // canvas has no width or the total is still zero.
                            if (this.myCanvas.ActualWidth > 0 && this.m_nTotalTradingMins > 0)
                                m_dbBarWidth = this.myCanvas.ActualWidth / this.m_nTotalTradingMins; // 1Bar寬度
                        }
                    }
                    // isNewFormat is always false at this point, so the check below depends only
                    // on IsSpecDay and m_bNewFormatOCT.
                    bool isNewFormat = false;
                    // 新開盤時間格式[2018/4/11] For Gateway Only
                    if (!IsSpecDay && !isNewFormat && this.m_bNewFormatOCT)
                    {
                        // The trade date is converted with time 0 only to get its weekday, which
                        // is then matched against m_iNewFormatOCT.
                        DateTime gm = UtcToLocal(this.m_nTradeDate, 0);
                        int weekday = (int)gm.DayOfWeek; // 取得星期幾
                        // The weekday-specific sessions apply only when each list has at least two
                        // entries; otherwise the default sessions below are used.
                        if (this.m_bNewFormatOCT && weekday == m_iNewFormatOCT && m_iOpenTimeSpe.Count > 1 && m_iCloseTimeSpe.Count > 1)
                        {
                            isNewFormat = true;

                            // This uses the same per-session walk as the special-day branch, fed
                            // from m_iOpenTimeSpe and m_iCloseTimeSpe.
                            for (int i = 0; i < m_iOpenTimeSpe.Count && i < m_iCloseTimeSpe.Count; i++)
                            {
                                //時間:int 個數:int 總分鐘:int
                                int iNOpenTime = m_iOpenTimeSpe[i];
                                int iNCloseTime = m_iCloseTimeSpe[i];

                                iListIntPos.Add(this.m_nTotalTradingMins); // 新位置陣列
                                listInt.Add(iNOpenTime); // 時間陣列
                                int uu = iNOpenTime % 10000; // 秒數

                                //加入OPEN後一分鐘
                                int iOpenTime3 = (iNOpenTime - uu) + 10000;
                                if (iOpenTime3 >= 240000) iOpenTime3 -= 240000;
                                if (iOpenTime3 == iNCloseTime)
                                {
                                    this.m_nTotalTradingMins += uu / 100;
                                }
                                // 加入後一分鐘(切盤)
                                if (iOpenTime3 < iNCloseTime || iNCloseTime < iNOpenTime)
                                {
                                    this.m_nTotalTradingMins += 60; // Ex 08:49:00~09:00:00
                                    if (uu != 0) this.m_nTotalTradingMins -= uu / 100; // Ex 00:09:14~09:00:00
                                    iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                    listInt.Add(iOpenTime3);

                                    for (int j = 0; j < 24; j++)
                                    {
                                        iOpenTime3 += 10000;
                                        if (iOpenTime3 >= 240000) iOpenTime3 -= 240000;
                                        if (iOpenTime3 > iNCloseTime && (iNCloseTime >= iNOpenTime || iOpenTime3 < iNOpenTime)) break;
                                        this.m_nTotalTradingMins += 60;
                                        iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                        listInt.Add(iOpenTime3);
                                    }

                                    // 加入CLOSE時間
                                    if (listInt.Last() != iNCloseTime)
                                    {
                                        int iiCC = iNCloseTime % 10000;
                                        this.m_nTotalTradingMins += iiCC / 100;
                                        iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                        listInt.Add(iNCloseTime);
                                    }
                                }
                                if (this.myCanvas.ActualWidth > 0 && this.m_nTotalTradingMins > 0)
                                    m_dbBarWidth = this.myCanvas.ActualWidth / this.m_nTotalTradingMins; // 1Bar寬度
                            }
                        }
                    }


                    // Default sessions from m_iOpenTime and m_iCloseTime are used only when
                    // neither a special day nor the weekday format applied.
                    if (!IsSpecDay && !isNewFormat)
                    {
                        for (int i = 0; i < this.m_iOpenTime.Count && i < this.m_iCloseTime.Count; i++)
                        {
                            //時間:int 個數:int 總分鐘:int
                            int iOpenTime = this.m_iOpenTime[i];
                            int iCloseTime = this.m_iCloseTime[i];

                            iListIntPos.Add(this.m_nTotalTradingMins); // 新位置陣列
                            listInt.Add(iOpenTime); // 時間陣列
                            int uu = iOpenTime % 10000; // 秒數
                            //加入OPEN後一分鐘
                            int iOpenTime3 = (iOpenTime - uu) + 10000;
                            if (iOpenTime3 >= 240000) iOpenTime3 -= 240000;
                            if (iOpenTime3 == iCloseTime)
                            {
                                this.m_nTotalTradingMins += uu / 100;
                            }
                            // 加入後一分鐘(切盤)
                            if (iOpenTime3 < iCloseTime || iCloseTime < iOpenTime)
                            {
                                this.m_nTotalTradingMins += 60; // Ex 08:49:00~09:00:00
                                if (uu != 0) this.m_nTotalTradingMins -= uu / 100; // Ex 00:09:14~09:00:00
                                iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                listInt.Add(iOpenTime3);

                                for (int j = 0; j < 24; j++)
                                {
                                    iOpenTime3 += 10000;
                                    if (iOpenTime3 >= 240000) iOpenTime3 -= 240000;
                                    if (iOpenTime3 > iCloseTime && (iCloseTime >= iOpenTime || iOpenTime3 < iOpenTime)) break;
                                    this.m_nTotalTradingMins += 60;
                                    iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                    listInt.Add(iOpenTime3);
                                }

                                // 加入CLOSE時間
                                if (listInt.Last() != iCloseTime)
                                {
                                    int iiCC = iCloseTime % 10000;
                                    this.m_nTotalTradingMins += iiCC / 100;
                                    iListIntPos.Add(this.m_nTotalTradingMins - 1);
                                    listInt.Add(iCloseTime);
                                }
                            }
                            if (this.myCanvas.ActualWidth > 0 && this.m_nTotalTradingMins > 0)
                                m_dbBarWidth = this.myCanvas.ActualWidth / this.m_nTotalTradingMins; // 1Bar寬度
                        }
                    }

                    // Labels and the bottom end of every grid line sit 18 pixels above the canvas
                    // bottom.
                    double next = this.myCanvas.ActualHeight - 20 + 2; // 時間 Y位置

                    // The last entry, the final close, is left out here and shown in labCloseTime
                    // instead.
                    for (int i = 0; i < listInt.Count - 1; i++)
                    {
                        // Offsets map linearly onto the canvas width, e.g. offset 74 of 300
                        // minutes on a 600-pixel canvas gives x = 148.
                        double dd = this.myCanvas.ActualWidth * iListIntPos[i] / this.m_nTotalTradingMins;

                        // A TextBlock is created for every time, but it is added to the canvas
                        // only when the spacing check below passes.
                        TextBlock timetext = new TextBlock();
                        timetext.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                        timetext.FontSize = 10.0;
                        Canvas.SetLeft(timetext, dd);
                        Canvas.SetTop(timetext, next);

                        int s = listInt[i];

                        // A tick is drawn only when it is more than 5 minutes after the previous
                        // entry's offset; that entry is compared even when it was itself skipped.
                        if (i == 0 || iListIntPos[i] - 5 > iListIntPos[i - 1]) // 避免靠太近
                        {
                            System.DateTime gm = System.DateTime.Now;
                            // Times at or above 240000 have 240000 taken off before the
                            // conversion; list values produced by the hourly loop are already
                            // wrapped below 240000.
                            if (s >= 240000) // Ex 010000 = 0AM taipei time
                            {
                                s -= 240000;
                                gm = UtcToLocal(m_nTradeDate, s);
                                gm.AddDays(1);
                            }
                            else
                            {
                                gm = UtcToLocal(m_nTradeDate, s);
                            }

                            // Labels show "H:mm", or just the hour when the converted minute is
                            // zero, e.g. 9:45 or 10.
                            if (gm.Minute != 0)
                                timetext.Text = string.Format("{0}:{1:00}", gm.Hour, gm.Minute);
                            else
                                timetext.Text = string.Format("{0}", gm.Hour);

                            // Each label and line is recorded so that the next rebuild can remove
                            // exactly these elements.
                            ScaleTimeList.Add(timetext);
                            this.myCanvas.Children.Add(timetext);

                            // Line
                            Line line = new Line();
                            // Each grid line is vertical, at the tick's x, from the canvas top
                            // down to the label row.
                            line.X1 = dd; line.X2 = line.X1;
                            line.Y1 = 0; line.Y2 = next;
                            line.Stroke = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                            line.StrokeThickness = 1.0;
                            ScaleTimeLineList.Add(line);
                            this.myCanvas.Children.Add(line);
                        }
                    }

                    // Nothing is written to labCloseTime when no session produced any times.
                    if (listInt.Count > 0) // 收盤時間
                    {
                        int s = listInt.Last();
                        DateTime gm = System.DateTime.Now;
                        if (s >= 240000) // Ex 010000 = 0AM taipei time
                        {
                            s -= 240000;
                            gm = UtcToLocal(m_nTradeDate, s);
                            gm.AddDays(1);
                        }
                        else
                        {
                            gm = UtcToLocal(m_nTradeDate, s);
                        }
                        labCloseTime.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                        if (gm.Minute != 0)
                            labCloseTime.Content = string.Format("{0}:{1:00}", gm.Hour, gm.Minute);
                        else
                            labCloseTime.Content = string.Format("{0}", gm.Hour);
                    }
                }
                catch (Exception ex)
                {
                    // The full message and stack trace are logged at warning level; no error is
                    // raised back to the dispatcher.
                    Func.SystemLogger(LogStatus.Warn, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Subscribes the current symbol to live price updates and to the one-minute chart, but
        /// only when a symbol is set, QuoteAPI exists, the API is connected and
        /// isOnSymbolLookupUpdate is set.
        /// </summary>
        private void SubscribeCurrentSymbol()
        {
            try
            {
                // m_symbol is copied into a local so the worker thread subscribes the symbol that
                // was current when the call was made, even if m_symbol changes afterwards.
                string symbol = this.m_symbol;
                if (!string.IsNullOrWhiteSpace(symbol) && QuoteAPI != null && isQuoteApiConnected && isOnSymbolLookupUpdate)
                {
                    // Both subscription calls run on a new background thread, so this method
                    // returns at once and the results appear only in the debug log.
                    Thread thr = new Thread(() =>
                      {
                          listSub.Add(symbol);
                          string ret = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.TCIF_CODE.Price, symbol);
                          SystemLogger(LogStatus.Debug, this, new string[] { "SubSymbol 即時訂閱 " + symbol + " Result:" + ret });

                          // The chart parameters are a COM object created from its CLSID through
                          // Activator and Marshal.GetTypeFromCLSID.
                          GarviRex.DataParameters para = (GarviRex.DataParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));

                          para.Symbol = symbol;

                          // SecurityType is chosen only by whether the symbol contains ".O.": 3
                          // when it does, otherwise 9.
                          if (symbol.IndexOf(".O.") < 0)
                              para.SecurityType = 9;
                          else
                              para.SecurityType = 3;

                          // StartTime and EndTime are both set to 0 for the chart subscription.
                          para.StartTime = 0;
                          para.EndTime = 0;

                          // The chart subscription follows the price subscription, and each result
                          // string is logged at debug level.
                          ret = QuoteAPI.SubQuote((int)TCoreAPI.TCIF_CODE.Chart, para);
                          SystemLogger(LogStatus.Debug, this, new string[] { "SubQuote 1分走勢訂閱 " + symbol + " Result:" + ret });
                      });
                    thr.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warn, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        // 取消留線
        private void UnsubscribeSymbol(string symbol)
        {
            // Cancels the price and chart subscriptions for the given symbol on the caller's
            // thread; blank or null symbols are ignored.
            if (!string.IsNullOrWhiteSpace(symbol))
            {
                string ret = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.TCIF_CODE.Price, symbol);
                SystemLogger(LogStatus.Debug, this, new string[] { "UnSubSymbol 取消即時訂閱 " + symbol + " Result:" + ret });

                // A new parameter object is built with the same SecurityType rule as the subscribe
                // paths, so the unsubscribe describes the chart request the same way.
                GarviRex.DataParameters para = (GarviRex.DataParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));

                para.Symbol = symbol;

                if (symbol.IndexOf(".O.") < 0)
                    para.SecurityType = 9;
                else
                    para.SecurityType = 3;

                para.StartTime = 0;
                para.EndTime = 0;

                // The return values are logged only; a failed unsubscribe is not retried or
                // reported elsewhere.
                ret = QuoteAPI.UnsubQuote((int)TCoreAPI.TCIF_CODE.Chart, para);
                SystemLogger(LogStatus.Debug, this, new string[] { "UnsubQuote 取消1分走勢訂閱 " + symbol + " Result:" + ret });
            }
        }

        // 切換商品(相關Unsub在此方法內)
        private void ChangeSymbol()
        {
            // Unlike UnsubscribeSymbol, the whole switch is wrapped so any exception, including
            // Last() on an empty queue, is logged and the flags below are still reset.
            try
            {
                // Only the newest queued symbol is used; clearing the queue drops earlier requests
                // that piled up while a switch was pending.
                string symbol = m_listChangeSymbol.Last();
                this.m_listChangeSymbol.Clear();

                // When the newest request equals the current symbol nothing is reset or
                // resubscribed; only the flag and timer handling at the end runs.
                if (symbol != m_symbol)
                {
                    ShowLoading();
                    // DoUnsub is called before m_symbol is overwritten, so it still sees the
                    // outgoing symbol.
                    DoUnsub();

                    m_symbol = symbol;
                    // The saved setting is the symbol and the lock button state joined by a comma,
                    // e.g. "SYMBOL,True".
                    string symbol_cfg = m_symbol + "," + btn_Lock.IsChecked.Value.ToString();
                    SendMessage(this, MessageType.Command, symbol_cfg, "DockTrader_WriteUserSetting");
                    this.tbSymbolName.Text = m_symbol;
                    this.m_symbolName = "";

                    // The canvas width is reset to ShowWidth before the scale is rebuilt, because
                    // UpdateTimeScale positions ticks and bar width from the canvas's actual
                    // width.
                    this.myCanvas.Width = this.ShowWidth;  // 重要!!

                    // The second price-scale option is shown only for symbols that pass
                    // isTWFSymbol.
                    if (isTWFSymbol(symbol))
                    {
                        ((System.Windows.Controls.ComboBoxItem)ComboBoxPriceScale.Items[1]).Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ((System.Windows.Controls.ComboBoxItem)ComboBoxPriceScale.Items[1]).Visibility = Visibility.Collapsed;
                        // For other symbols, a selection left on the now hidden option is moved
                        // back to the first item.
                        if (ComboBoxPriceScale.SelectedIndex != 0)
                        {
                            ComboBoxPriceScale.SelectedIndex = 0;
                        }
                    }

                    // All quote text, price and volume labels and trend paths are blanked so
                    // nothing from the previous symbol stays visible.
                    this.tbDateTime.Text = "";
                    this.tbPrice.Text = "";
                    this.tbUpDn.Text = "";
                    this.tbSingle.Text = "";
                    this.tbVolume.Text = "";
                    this.labPrice1.Content = "";
                    this.labPrice2.Content = "";
                    this.labPrice3.Content = "";
                    this.labPrice4.Content = "";
                    this.labPrice5.Content = "";
                    this.labVol1.Content = "";
                    this.labVol2.Content = "";
                    this.labVol3.Content = "";
                    this.pathPriceTrend.Data = null;
                    this.pathPriceTrend.Stroke = null;
                    this.pathVolTrend.Data = null;

                    // Price and volume fields are reset to long.MinValue, counters to 0, the high
                    // and low indexes to -1 and the update flags to false, so no value from the
                    // previous symbol carries over.
                    this.ReferencePrice = long.MinValue; // 昨收
                    this.UpperLimitPrice = long.MinValue; // 漲停
                    this.LowerLimitPrice = long.MinValue;
                    this.iFilledTime = 0; // 時間
                    this.lYClosedPrice = long.MinValue; // 昨收
                    this.iTradeQuantity = 0; // 量
                    this.lTradeVolume = 0;
                    this.iSingleColorType = 0;
                    this.HighPrice = long.MinValue;
                    this.HighPriceIdx = -1;
                    this.LowPrice = long.MinValue;
                    this.LowPriceIdx = -1;
                    this.bUpdateHigh = false;
                    this.bUpdateLow = false;
                    this.bUpdateLimit = false;
                    this.LastPrice = long.MinValue;
                    this.MaxVol = long.MinValue;

                    ScaleMaxPrice = long.MinValue;
                    ScaleMinPrice = long.MinValue;
                    ScaleMaxVol = long.MinValue;

                    this.borderMouseIdx.Visibility = Visibility.Hidden;
                    this.borderQuotePrice.Visibility = Visibility.Hidden;
                    this.tbHigh.Visibility = Visibility.Hidden;
                    this.tbLow.Visibility = Visibility.Hidden;

                    // Starting the bar index at 0 and clearing TrendDataList starts the new
                    // symbol's data from an empty series.
                    this.m_nBeginDataIdx = 0; // 圖上最新一根Bar的Index值。

                    this.TrendDataList.Clear();

                    // for Multi Lines Test
                    for (int i = 0; i < this.m_listPolygon.Count; i++)
                    {
                        // The per-line polygons and volume lines are removed from the canvas as
                        // well as from their lists, so they do not linger in the visual tree.
                        this.myCanvas.Children.Remove(this.m_listPolygon[i]);
                    }
                    this.m_listPolygon.Clear();

                    for (int i = 0; i < this.m_listVolLine.Count; i++)
                    {
                        this.myCanvas.Children.Remove(this.m_listVolLine[i]);
                    }
                    this.m_listVolLine.Clear();

                    // UpdateTimeScale only queues its work on the dispatcher, so
                    // UpdateOpenCloseTime runs before the new scale has been built.
                    this.UpdateTimeScale();
                    UpdateOpenCloseTime();

                    // Beyond the checks in SubscribeCurrentSymbol, the new symbol is subscribed
                    // only once IsLoadedRun is set and this control's layout name is present in
                    // dictVisibleLayout.
                    if (IsLoadedRun && dictVisibleLayout.ContainsKey(this.m_sMyLayoutName) && !string.IsNullOrWhiteSpace(symbol) && QuoteAPI != null && isQuoteApiConnected && isOnSymbolLookupUpdate)
                    {
                        // Runs the same background subscription as SubscribeCurrentSymbol, using
                        // the local symbol rather than m_symbol.
                        Thread thr = new Thread(() =>
                        {
                            listSub.Add(symbol);
                            string ret = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.TCIF_CODE.Price, symbol);
                            SystemLogger(LogStatus.Debug, this, new string[] { "SubSymbol 即時訂閱 " + symbol + " Result:" + ret });

                            GarviRex.DataParameters para = (GarviRex.DataParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));

                            para.Symbol = symbol;

                            if (symbol.IndexOf(".O.") < 0)
                                para.SecurityType = 9;
                            else
                                para.SecurityType = 3;

                            para.StartTime = 0;
                            para.EndTime = 0;

                            ret = QuoteAPI.SubQuote((int)TCoreAPI.TCIF_CODE.Chart, para);
                            SystemLogger(LogStatus.Debug, this, new string[] { "SubQuote 1分走勢訂閱 " + symbol + " Result:" + ret });
                        });
                        thr.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warn, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }

            // The pending-switch flag is cleared on every path, including no change and a logged
            // exception.
            m_bChangeSymbol = false;

            // The queue was cleared above, so any entries here were added while this switch ran,
            // and the timer is restarted to process them.
            if (m_listChangeSymbol.Count > 0) m_timerChangeSymbol.Start();
        }

        // 清盤後訂閱
        private void SubscribeAfterClear()
        {
            // 重新訂閱報價+1分走勢
            try
            {
                // Resubscribes m_symbol inline on the caller's thread with no connection checks; a
                // null m_symbol makes IndexOf throw, and the exception is caught and logged.
                GarviRex.DataParameters para = (GarviRex.DataParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));

                para.Symbol = m_symbol;

                if (m_symbol.IndexOf(".O.") < 0)
                    para.SecurityType = 9;
                else
                    para.SecurityType = 3;

                // m_symbol is appended to listSub before the price subscription, as in the other
                // subscribe paths.
                listSub.Add(m_symbol);
                string ret = TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.TCIF_CODE.Price, m_symbol);
                SystemLogger(LogStatus.Debug, this, new string[] { "清盤後訂閱 SubSymbol 即時訂閱 " + m_symbol + " Result:" + ret });

                para.StartTime = 0;
                para.EndTime = 0;

                ret = QuoteAPI.SubQuote((int)TCoreAPI.TCIF_CODE.Chart, para);
                SystemLogger(LogStatus.Debug, this, new string[] { "清盤後訂閱 SubQuote 1分走勢訂閱 " + m_symbol + " Result:" + ret });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warn, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }

            // Ends with the same flag reset and timer restart as ChangeSymbol, so symbol requests
            // queued during the clear are still handled.
            m_bChangeSymbol = false;

            if (m_listChangeSymbol.Count > 0) m_timerChangeSymbol.Start();
        }
    }
}
