/*
 * Builds and refreshes the price ladder of the order box, a grid of QuoteData rows in Listdata
 * where each row holds one tick price as display text (Price) and as a long scaled by 10^10
 * (PriceLong). UpdateListPriceUnitFut fills the ladder outward from a centre row, and the
 * mouse-wheel handler grows it by three rows at the top or bottom through AddDatagrid. After rows
 * are added, UpdateListQty, UpdateBidAskList and UpdateListColor repaint order labels, market
 * depth and colours. Tick stepping goes through GetUpPrice and GetDownPrice, and long.MinValue
 * serves throughout as the "no price yet" value. Order entry from the grid is routed by a
 * single-click or double-click setting.
 */
using ProductSelector2;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TWFlashOrderStop;

namespace TWFlashOrder
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// 更新期貨報價單區報價
        /// </summary>
        /// <param name="centerPrice"></param>
        /// <param name="symbol"></param>
        private void UpdateListPriceUnitFut(long centerPrice, string symbol)
        {
            // Rewrites Price and PriceLong of every row in place around centerPrice; the row count
            // is not changed here, only by AddDatagrid.
            try
            {
                // long.MinValue means no price has been received, so the ladder is left as it is.
                if (centerPrice == long.MinValue)
                    return;

                // The flag is cleared as soon as a real price arrives, even if the list turns out
                // too short to fill below.
                isFirstSetPrice = false;

                long price = centerPrice;

                // The centre row is computed only while m_nCenterIndex is zero; after that it is
                // kept and only shifted by AddDatagrid when rows are inserted on top. Example: 20
                // rows gives 20/2 - 2 = 8, and 21 rows gives (21+1)/2 - 2 = 9.
                if (m_nCenterIndex == 0)
                {
                    m_nCenterIndex = ((Listdata.Count() % 2) == 0) ? Listdata.Count() / 2 : (Listdata.Count() + 1) / 2;
                    m_nCenterIndex -= 2;
                }

                // With fewer than five rows the computed index is zero or negative, so nothing is
                // filled or scrolled.
                if (m_nCenterIndex > 0)
                {
                    //Search the ScrollViewer inside the border.

                    if (VisualTreeHelper.GetChild(myDataGrid, 0) is Decorator)
                    {
                        if (((Decorator)VisualTreeHelper.GetChild(myDataGrid, 0)).Child is ScrollViewer scrollviewer)
                        {
                            // The first centre index seen is stored as the scroll origin. Later
                            // calls scroll down by one row height for each row the centre has
                            // moved since then. Example: origin 8, centre 11 after three rows were
                            // inserted on top, row height 20 gives an offset of 60.
                            if (m_nMinCenterIndex == 0)
                            {
                                m_nMinCenterIndex = m_nCenterIndex;
                                scrollviewer.ScrollToTop();
                            }
                            else
                            {
                                if (m_nMinCenterIndex == m_nCenterIndex)
                                    scrollviewer.ScrollToTop();
                                else
                                    scrollviewer.ScrollToVerticalOffset((m_nCenterIndex - m_nMinCenterIndex) * m_rowHeight);
                            }
                        }
                    }

                    // The tick size passed to the display formatter is looked up at this exact
                    // price, because it can differ by price band.
                    Listdata[m_nCenterIndex].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, price, true, TakeTickSize(symbol, price, 0L));
                    Listdata[m_nCenterIndex].PriceLong = price;

                    long tmpP = price;

                    // Rows above the centre get successively higher prices. The walk goes from
                    // centre-1 up to index 0, one tick per row.
                    int nPageCount = m_nCenterIndex - 1;

                    int nForCount = 0;
                    for (int i = nPageCount; i >= 0; i--)
                    {
                        nForCount++;
                        // Caps the walk at 1000 rows, whatever the list length.
                        if (nForCount > 1000)
                            break;

                        tmpP = GetUpPrice(symbol, tmpP, 1);

                        string strPrice = TCoreAPI.Util.ConvertToDisplay2(symbol, tmpP, true, TakeTickSize(symbol, tmpP, 0L));

                        Listdata[i].Price = strPrice;
                        Listdata[i].PriceLong = tmpP;
                    }

                    tmpP = price;
                    // Rows below the centre get successively lower prices, one tick per row, down
                    // to the last index.
                    nPageCount = m_nCenterIndex + 1;

                    nForCount = 0;
                    for (int i = nPageCount; i <= Listdata.Count - 1; i++)
                    {
                        nForCount++;
                        if (nForCount > 1000)
                            break;

                        tmpP = GetDownPrice(symbol, tmpP, 1);

                        string strPrice = TCoreAPI.Util.ConvertToDisplay2(symbol, tmpP, true, TakeTickSize(symbol, tmpP, 0L));

                        Listdata[i].Price = strPrice;
                        Listdata[i].PriceLong = tmpP;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing visual child, is logged, and the ladder may be
                // left partly rewritten.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 進出報價區(捲軸效果)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Wheel events are ignored until a symbol, a quote connection and a centre price
                // all exist.
                if (strSymbol == "" || QuoteAPI == null || nCenterPrice == long.MinValue)
                    return;

                if (VisualTreeHelper.GetChild(myDataGrid, 0) is Decorator)
                {
                    if (((Decorator)VisualTreeHelper.GetChild(myDataGrid, 0)).Child is ScrollViewer scrollviewer)
                    {
                        // Rows are added only when the grid is already within one row of its top
                        // while scrolling up (Delta > 0), or within one row of its bottom while
                        // scrolling down (Delta < 0). Because of short-circuit evaluation,
                        // AddDatagrid runs only in those cases. Marking the event handled stops
                        // the normal scroll only when rows were actually added.
                        if ((scrollviewer.VerticalOffset < m_rowHeight && e.Delta > 0 && AddDatagrid(e.Delta, 3)) ||
                        (((scrollviewer.VerticalOffset + m_rowHeight) > scrollviewer.ScrollableHeight) && e.Delta < 0 && AddDatagrid(e.Delta, 3)))
                            e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 增加報價區筆數
        /// </summary>
        /// <param name="nCount"></param>
        private bool AddDatagrid(int nCount = 0, int nScrollCount = 0)
        {
            // Symbol type 2 takes the branch without a lower price limit. All other types stop at
            // LowerLimitPrice. Only the sign of nCount is used, and nScrollCount is the number of
            // rows to add.
            if (m_nSymbolType == 2)
                return AddDatagridFut(nCount, nScrollCount);
            else
                return AddDatagridStkOpt(nCount, nScrollCount);
        }

        /// <summary>
        /// 增加報價區筆數
        /// </summary>
        /// <param name="nCount"></param>
        private bool AddDatagridStkOpt(int nCount = 0, int nScrollCount = 0)
        {
            // Returns false when there is no symbol, connection or centre price, so the wheel
            // handler leaves the event unhandled.
            if (strSymbol == "" || QuoteAPI == null || nCenterPrice == long.MinValue)
                return false;

            long LLPrice = LowerLimitPrice;
            // A lower limit of zero or below is replaced by one tick above it, so the floor is
            // never at or below zero.
            if (LLPrice <= 0)
                LLPrice = GetUpPrice(strSymbol, LLPrice, 1);

            // A negative count extends the ladder downward by appending rows at the end of the
            // list.
            if (nCount < 0)
            {
                // A blank last row marks that the floor was already reached (see below), so
                // nothing more is appended. The refresh calls still run, and true is still
                // returned.
                if (!string.IsNullOrWhiteSpace(Listdata[Listdata.Count - 1].Price))
                {
                    long DownP = Listdata[Listdata.Count - 1].PriceLong;
                    QuoteData handle4 = null;
                    for (int i = 0; i < nScrollCount; i++)
                    {
                        // Stops before stepping from a zero or negative price, so this branch
                        // never produces non-positive rows.
                        if (DownP <= 0)
                            break;

                        DownP = GetDownPrice(strSymbol, DownP, 1);

                        // When the next tick down would fall below the floor, a blank row with
                        // PriceLong 0 is appended as an end marker, and the loop ends. Example:
                        // floor 100 and last row 100, so the next tick is below 100, and only the
                        // blank row is added.
                        if (DownP < LLPrice)
                        {
                            handle4 = new QuoteData()
                            {
                                Cursor_TypeR = Cursors.Hand,
                                Cursor_TypeG = Cursors.Hand,
                                Color_Bid = 3,
                                Color_Ask = 1,
                                Color_TBid = 19,
                                Color_TAsk = 18,
                                Symbol = this.strSymbol,
                                Font_Size = m_fontSize
                            };
                            handle4.ini();
                            handle4.Price = "";
                            handle4.PriceLong = 0;
                            Listdata.Add(handle4);
                            break;
                        }

                        string strDownPrice = TCoreAPI.Util.ConvertToDisplay2(strSymbol, DownP, true, TakeTickSize(strSymbol, DownP, 0L));
                        handle4 = new QuoteData()
                        {
                            Cursor_TypeR = Cursors.Hand,
                            Cursor_TypeG = Cursors.Hand,
                            Color_Bid = 3,
                            Color_Ask = 1,
                            Color_TBid = 19,
                            Color_TAsk = 18,
                            Symbol = this.strSymbol,
                            Font_Size = m_fontSize
                        };
                        handle4.ini();
                        handle4.Price = strDownPrice;
                        handle4.PriceLong = DownP;
                        Listdata.Add(handle4);
                    }
                }
            }
            else if (nCount > 0)
            {
                // A positive count extends the ladder upward by inserting rows at index 0,
                // stepping up from the current top price with no upper limit check.
                long UpP = Listdata[0].PriceLong;
                QuoteData handle5 = null;
                for (int i = 0; i < nScrollCount; i++)
                {
                    UpP = GetUpPrice(strSymbol, UpP, 1);
                    string strUpPrice = TCoreAPI.Util.ConvertToDisplay2(strSymbol, UpP, true, TakeTickSize(strSymbol, UpP, 0L));
                    handle5 = new QuoteData()
                    {
                        Cursor_TypeR = Cursors.Hand,
                        Cursor_TypeG = Cursors.Hand,
                        Color_Bid = 3,
                        Color_Ask = 1,
                        Color_TBid = 19,
                        Color_TAsk = 18,
                        Symbol = this.strSymbol,
                        Font_Size = m_fontSize
                    };
                    handle5.ini();
                    handle5.Price = strUpPrice;
                    handle5.PriceLong = UpP;
                    Listdata.Insert(0, handle5);
                    // Each insertion at index 0 moves every row down by one, so the centre index
                    // is bumped to keep pointing at the same price row. UpdateListPriceUnitFut
                    // uses this index to compute its scroll offset.
                    m_nCenterIndex = m_nCenterIndex + 1;
                }
            }
            // New rows start empty, so order labels, depth volumes and colours are recomputed for
            // the whole list in this order.
            UpdateListQty();
            UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
            UpdateListColor(false);
            return true;
        }

        /// <summary>
        /// Same growth rules as AddDatagridStkOpt but with no floor. Downward rows keep stepping
        /// past zero, where GetDownPrice mirrors tick steps for negative prices.
        /// </summary>
        private bool AddDatagridFut(int nCount = 0, int nScrollCount = 0)
        {
            if (strSymbol == "" || QuoteAPI == null || nCenterPrice == long.MinValue)
                return false;

            if (nCount < 0)
            {
                // A blank last row stops downward growth here as well, for example after
                // DoSubSymbol has blanked every row.
                if (!string.IsNullOrWhiteSpace(Listdata[Listdata.Count - 1].Price))
                {
                    long DownP = Listdata[Listdata.Count - 1].PriceLong;
                    QuoteData handle4 = null;
                    for (int i = 0; i < nScrollCount; i++)
                    {
                        DownP = GetDownPrice(strSymbol, DownP, 1);

                        string strDownPrice = TCoreAPI.Util.ConvertToDisplay2(strSymbol, DownP, true, TakeTickSize(strSymbol, DownP, 0L));
                        handle4 = new QuoteData()
                        {
                            Cursor_TypeR = Cursors.Hand,
                            Cursor_TypeG = Cursors.Hand,
                            Color_Bid = 3,
                            Color_Ask = 1,
                            Color_TBid = 19,
                            Color_TAsk = 18,
                            Symbol = this.strSymbol,
                            Font_Size = m_fontSize
                        };
                        handle4.ini();
                        handle4.Price = strDownPrice;
                        handle4.PriceLong = DownP;
                        Listdata.Add(handle4);

                        // Each appended row is coloured against ReferencePrice: 80 above it, 81
                        // below it, 82 equal to it.
                        if (Listdata[Listdata.Count - 1].PriceLong > ReferencePrice)
                            Listdata[Listdata.Count - 1].Color_TPrice = 80;
                        else if (Listdata[Listdata.Count - 1].PriceLong < ReferencePrice)
                            Listdata[Listdata.Count - 1].Color_TPrice = 81;
                        else
                            Listdata[Listdata.Count - 1].Color_TPrice = 82;
                    }
                }
            }
            else if (nCount > 0)
            {
                // Upward growth is the same as in AddDatagridStkOpt: insert at the top and shift
                // the centre index by one per row.
                long UpP = Listdata[0].PriceLong;

                QuoteData handle5 = null;
                for (int i = 0; i < nScrollCount; i++)
                {
                    UpP = GetUpPrice(strSymbol, UpP, 1);
                    string strUpPrice = TCoreAPI.Util.ConvertToDisplay2(strSymbol, UpP, true, TakeTickSize(strSymbol, UpP, 0L));
                    handle5 = new QuoteData()
                    {
                        Cursor_TypeR = Cursors.Hand,
                        Cursor_TypeG = Cursors.Hand,
                        Color_Bid = 3,
                        Color_Ask = 1,
                        Color_TBid = 19,
                        Color_TAsk = 18,
                        Symbol = this.strSymbol,
                        Font_Size = m_fontSize
                    };
                    handle5.ini();
                    handle5.Price = strUpPrice;
                    handle5.PriceLong = UpP;
                    Listdata.Insert(0, handle5);

                    m_nCenterIndex = m_nCenterIndex + 1;
                }
            }
            // The same refresh sequence as the stock/option branch, run even when the blank last
            // row prevented any rows from being added.
            UpdateListQty();
            UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
            UpdateListColor(false);
            return true;
        }

        /// <summary>
        /// 更新及顯示報價區最2檔的委託
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="askPriceVolume"></param>
        /// <param name="bidPriceVolume"></param>
        private void UpdateBidAskList(string symbol, Dictionary<long, int> askPriceVolume, Dictionary<long, int> bidPriceVolume)
        {
            // Matches each row's PriceLong against the ask and bid volume maps and paints depth,
            // trade quantity and background colours. It then queues the total-volume bar on the
            // dispatcher.
            try
            {
                long priceL = long.MinValue;

                // Nothing is done when either depth map is null or no symbol is set.
                if (askPriceVolume == null || bidPriceVolume == null || symbol == "")
                    return;

                // The loop runs to Count-1 exclusive, so the last row (which may be the blank end
                // marker) is not visited and keeps its previous values.
                int iCount = Listdata.Count() - 1;

                for (int i = 0; i < iCount; i++)
                {
                    priceL = Listdata[i].PriceLong;

                    bool bReset_UiAsk = true;
                    bool bReset_UiBid = true;

                    // The last-trade quantity is shown only on the row whose price equals the last
                    // trade price. Rows with PriceLong 0, such as the end marker, never show it.
                    if (Listdata[i].PriceLong == tradingPrice && Listdata[i].PriceLong != 0)
                        Listdata[i].TradeQuantityString = tradingQuantity.ToString();
                    else
                        Listdata[i].TradeQuantityString = "";

                    try
                    {
                        // The lookup uses the row's scaled long price as the key. Only a positive
                        // volume is shown. A missing key, zero or a negative volume leaves the
                        // reset flag set, so the cell is cleared below.
                        if (AskPriceVolume.ContainsKey(priceL))
                        {

                            int vol = AskPriceVolume[priceL];
                            if (vol > 0)
                            {
                                Listdata[i].Ask = vol.ToString();
                                bReset_UiAsk = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A lookup failure on one side is logged without skipping the other side
                        // or the rest of the row.
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                    try
                    {
                        if (BidPriceVolume.ContainsKey(priceL))
                        {
                            int vol = BidPriceVolume[priceL];
                            if (vol > 0)
                            {
                                Listdata[i].Bid = vol.ToString();
                                bReset_UiBid = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }


                    long searchPrice = Listdata[i].PriceLong;

                    // Snapshot texts are cleared for prices no longer in the current ask or bid
                    // price sets. When a set is null, the snapshot is left as it is.
                    if (AskPrice != null && !AskPrice.Contains(searchPrice))
                        Listdata[i].AskSnapShot = "";

                    if (BidPrice != null && !BidPrice.Contains(searchPrice))
                        Listdata[i].BidSnapShot = "";

                    // Cells with no live volume get their text and count cleared, and their
                    // default colours back: 1 for ask, 3 for bid.
                    if (bReset_UiAsk)
                    {
                        Listdata[i].Ask = "";
                        Listdata[i].AskCount = "";
                        Listdata[i].Color_Ask = 1;
                    }

                    if (bReset_UiBid)
                    {
                        Listdata[i].Bid = "";
                        Listdata[i].BidCount = "";
                        Listdata[i].Color_Bid = 3;
                    }

                    // Background colour 43 marks the last-trade row, and 42 marks every other row.
                    // Each background is repainted only where no limit-order label (BuyL/SellL)
                    // owns it, so UpdateListQty's order colours survive.
                    if (searchPrice == tradingPrice)
                    {
                        if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].SellL))
                            Listdata[i].Color_OrderBack = 43;

                        if (string.IsNullOrEmpty(Listdata[i].SellL))
                            Listdata[i].Color_OrderBackAsk = 43;

                        if (string.IsNullOrEmpty(Listdata[i].BuyL))
                            Listdata[i].Color_OrderBackBid = 43;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].SellL))
                            Listdata[i].Color_OrderBack = 42;

                        if (string.IsNullOrEmpty(Listdata[i].SellL))
                            Listdata[i].Color_OrderBackAsk = 42;

                        if (string.IsNullOrEmpty(Listdata[i].BuyL))
                            Listdata[i].Color_OrderBackBid = 42;
                    }

                    // Best-bid and best-ask highlighting (12 and 11) applies only when
                    // MarketHighlightType is "0". Under any other value, the colours set by the
                    // reset step above remain.
                    if (MarketHighlightType == "0")
                    {
                        if (bestBid == searchPrice && searchPrice != long.MinValue)
                            Listdata[i].Color_Bid = 12;
                        else
                            Listdata[i].Color_Bid = 3;

                        if (bestAsk == searchPrice && searchPrice != long.MinValue)
                            Listdata[i].Color_Ask = 11;
                        else
                            Listdata[i].Color_Ask = 1;

                    }

                    Listdata[i].Color_TAsk = 18;
                    Listdata[i].Color_TBid = 19;

                }

                // The total-volume bar is updated on the UI dispatcher at Send priority. Totals
                // are summed inside the closure when it runs, so they reflect the maps at that
                // moment.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                       new ThreadStart(() =>
                       {
                           try
                           {
                               int askCount = 0;
                               // Each map is locked while its values are copied to a list and
                               // summed, so a concurrent writer holding the same lock cannot
                               // change it mid-sum.
                               lock (AskPriceVolume)
                               {
                                   if (AskPriceVolume.Count > 0)
                                   {
                                       foreach (int qty in askPriceVolume.Values.ToList())
                                       {
                                           askCount += qty;
                                       }
                                   }
                               }

                               int bidCount = 0;
                               lock (BidPriceVolume)
                               {
                                   if (BidPriceVolume.Count > 0)
                                   {
                                       foreach (int qty in BidPriceVolume.Values.ToList())
                                       {
                                           bidCount += qty;
                                       }
                                   }
                               }

                               // Labels show the resource caption followed by the total in
                               // brackets.
                               tbBidVol.Text = I4Framework.Func.GetResource("TWFlashOrder.k016", null) as string + "(" + bidCount + ")";
                               tbAskVol.Text = I4Framework.Func.GetResource("TWFlashOrder.k017", null) as string + "(" + askCount + ")";


                               // The two columns share the width in proportion to the totals.
                               // Example: bid 300 and ask 100 give star widths 300 and 100, a 3:1
                               // split.
                               BidVSAsk.ColumnDefinitions[0].Width = new GridLength(bidCount, GridUnitType.Star);
                               BidVSAsk.ColumnDefinitions[1].Width = new GridLength(askCount, GridUnitType.Star);
                           }
                           catch (Exception ex)
                           {
                               I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                           }
                       }));
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 更新UI
        /// </summary>
        public void ReportUpdateQuotelist()
        {
            try
            {
                // UpdateListQty already catches and logs its own exceptions, so this outer handler
                // only guards the call itself.
                UpdateListQty();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 更新報價區顯示
        /// </summary>
        public void UpdateListQty()
        {
            // Paints each row's working-order labels (BuyL/SellL), cursors, tooltips and order
            // colours from the per-account quantity maps.
            try
            {
                // Without a selected account, every row's order markers and colours are reset to
                // their neutral values, and nothing is looked up.
                if (SelectedAccount == null)
                {
                    if (Listdata == null) return;

                    for (int i = 0; i <= Listdata.Count() - 1; i++)
                    {
                        Listdata[i].Color_Report = 0;
                        Listdata[i].Color_Report2 = 0;
                        Listdata[i].Color_OrderBack = 42;
                        Listdata[i].Color_OrderBackAsk = 42;
                        Listdata[i].Color_OrderBackBid = 42;

                        Listdata[i].Color_OrderBackOCOBid = 0;
                        Listdata[i].Color_OrderBackOCOAsk = 0;

                        Listdata[i].BuyL = "";
                        Listdata[i].SellL = "";
                    }

                    return;
                }

                // Maps are keyed by "account,broker,symbol", and each inner map is keyed by the
                // display price string, not PriceLong. This means a row's Price text must match
                // the format the maps were filled with.
                string keyName = SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol;

                List<string> lstKey12 = new List<string>();
                lstKey12.Add(keyName);

                for (int i = 0; i <= Listdata.Count() - 1; i++)
                {
                    // Rows with a null Price are skipped entirely and keep whatever labels they
                    // had.
                    if (Listdata[i].Price == null)
                    {
                        continue;
                    }

                    string price = Listdata[i].Price;

                    // A blank price, such as the floor end marker or a row blanked by DoSubSymbol,
                    // only has its labels cleared.
                    if (price == "")
                    {
                        Listdata[i].BuyL = "";
                        Listdata[i].SellL = "";
                        continue;
                    }

                    long nPrice = Listdata[i].PriceLong;

                    int buyQty = 0, sellQty = 0;
                    int buyingQty = 0, sellingQty = 0;

                    // Only positive quantities are added. Working quantities
                    // (mapBuyQty_L/mapSellQty_L) and processing quantities (mapProcessing...) are
                    // kept apart.
                    foreach (string key in lstKey12)
                    {
                        if (mapBuyQty_L.ContainsKey(key))
                        {
                            Dictionary<string, int> map = mapBuyQty_L[key];

                            if (map.ContainsKey(price) && map[price] > 0)
                                buyQty += map[price];
                        }

                        if (mapProcessingBuyQty_L.ContainsKey(key))
                        {
                            Dictionary<string, int> map = mapProcessingBuyQty_L[key];
                            if (map.ContainsKey(price) && map[price] > 0)
                                buyingQty += map[price];
                        }

                        if (mapSellQty_L.ContainsKey(key))
                        {
                            Dictionary<string, int> map = mapSellQty_L[key];
                            if (map.ContainsKey(price) && map[price] > 0)
                                sellQty += map[price];
                        }

                        if (mapProcessingSellQty_L.ContainsKey(key))
                        {
                            Dictionary<string, int> map = mapProcessingSellQty_L[key];
                            if (map.ContainsKey(price) && map[price] > 0)
                                sellingQty += map[price];
                        }
                    }

                    // Working buy orders take priority in the label, and processing orders are
                    // only appended to the tooltip. Example: 2 working and 1 processing gives "2L"
                    // with a hand cursor and a tooltip built from resources k013 and k014.
                    if (buyQty > 0)
                    {//買
                        Listdata[i].BuyL = buyQty + "L";
                        Listdata[i].BuyCursor = System.Windows.Input.Cursors.Hand;
                        Listdata[i].Color_OrderBack = 3;
                        Listdata[i].Color_OrderBackBid = 3;
                        Listdata[i].Color_OrderFrontBid = 19;
                        Listdata[i].BuyLToolTips = buyQty + I4Framework.Func.GetResource("TWFlashOrder.ToolTip.k013", "筆限價單").ToString();
                        if (buyingQty > 0)
                            Listdata[i].BuyLToolTips = Listdata[i].BuyLToolTips + "," + buyingQty + I4Framework.Func.GetResource("TWFlashOrder.ToolTip.k014", "筆委託處理中").ToString();
                    }
                    else
                    {
                        // With only processing orders, the label shows that count with front
                        // colour 25 instead of 19, and the cursor is not set to a hand.
                        if (buyingQty > 0)
                        {
                            Listdata[i].BuyL = buyingQty + "L";
                            Listdata[i].Color_OrderBack = 3;
                            Listdata[i].Color_OrderBackBid = 3;
                            Listdata[i].Color_OrderFrontBid = 25;
                            Listdata[i].BuyLToolTips = buyingQty + I4Framework.Func.GetResource("TWFlashOrder.ToolTip.k014", "筆委託處理中").ToString();
                        }
                        else
                        {
                            Listdata[i].Color_OrderFrontBid = 19;
                            Listdata[i].BuyL = "";
                            Listdata[i].BuyLToolTips = "";
                        }
                    }

                    // The sell side mirrors the buy side with colours 1 (background), 18 (normal
                    // front) and 25 (processing front).
                    if (sellQty > 0)
                    {//賣
                        Listdata[i].SellL = sellQty + "L";
                        Listdata[i].SellCursor = System.Windows.Input.Cursors.Hand;
                        Listdata[i].Color_OrderBack = 1;
                        Listdata[i].Color_OrderBackAsk = 1;
                        Listdata[i].Color_OrderFrontAsk = 18;

                        Listdata[i].SellLToolTips = sellQty + I4Framework.Func.GetResource("TWFlashOrder.ToolTip.k013", "筆限價單").ToString();
                        if (sellingQty > 0)
                            Listdata[i].SellLToolTips = Listdata[i].SellLToolTips + "," + sellingQty + I4Framework.Func.GetResource("TWFlashOrder.ToolTip.k014", "筆委託處理中").ToString();
                    }
                    else
                    {
                        if (sellingQty > 0)
                        {
                            Listdata[i].SellL = sellingQty + "L";
                            Listdata[i].Color_OrderBack = 1;
                            Listdata[i].Color_OrderBackAsk = 1;
                            Listdata[i].Color_OrderFrontAsk = 25;
                            Listdata[i].SellLToolTips = sellingQty + I4Framework.Func.GetResource("TWFlashOrder.ToolTip.k014", "筆委託處理中").ToString();
                        }
                        else
                        {
                            Listdata[i].SellL = "";
                            Listdata[i].Color_OrderFrontAsk = 18;
                            Listdata[i].SellLToolTips = "";
                        }
                    }




                    // Cursors and backgrounds are decided by working quantities only. A row with
                    // only processing orders still has buyQty and sellQty at 0, so this block
                    // repaints its backgrounds to 43 or 42 after the 3 or 1 set above.
                    if (buyQty == 0 && sellQty == 0)
                    {
                        Listdata[i].BuyCursor = System.Windows.Input.Cursors.Arrow;
                        Listdata[i].SellCursor = System.Windows.Input.Cursors.Arrow;

                        if (nPrice == tradingPrice)
                        {
                            Listdata[i].Color_OrderBack = 43;
                            Listdata[i].Color_OrderBackBid = 43;
                            Listdata[i].Color_OrderBackAsk = 43;
                        }
                        else
                        {
                            Listdata[i].Color_OrderBack = 42;
                            Listdata[i].Color_OrderBackBid = 42;
                            Listdata[i].Color_OrderBackAsk = 42;
                        }
                    }
                    else if (buyQty == 0)
                    {
                        Listdata[i].BuyCursor = System.Windows.Input.Cursors.Arrow;

                        if (nPrice == tradingPrice)
                            Listdata[i].Color_OrderBackBid = 43;
                        else
                            Listdata[i].Color_OrderBackBid = 42;

                    }
                    else if (sellQty == 0)
                    {
                        Listdata[i].SellCursor = System.Windows.Input.Cursors.Arrow;

                        if (nPrice == tradingPrice)
                            Listdata[i].Color_OrderBackAsk = 43;
                        else
                            Listdata[i].Color_OrderBackAsk = 42;
                    }

                }
            }
            catch (System.Exception ex)
            {
                // A failure part way through is logged, and the rows after it keep their previous
                // labels.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// SubSymbol
        /// </summary>
        /// <param name="symbol"></param>
        public void DoSubSymbol(string symbol)
        {
            try
            {
                // Subscription is skipped when the quote API is missing or the connection flag is
                // not set.
                if (symbol == "" || QuoteAPI == null || !bQutoeApiConnect) return;

                // Queued at ContextIdle, so the subscribe call and the blanking of rows run later
                // on the UI thread, after this method has returned.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);

                            foreach (var qd in Listdata)
                            {
                                // Every row's Price text is blanked while its PriceLong is kept.
                                // Until the ladder is refilled, UpdateListQty clears labels on
                                // these rows and AddDatagrid will not grow the ladder downward.
                                qd.Price = "";
                            }


                        }));
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Unsubscribes the symbol on the quote API without checking the connection flag. Errors
        /// are logged.
        /// </summary>
        public void DoUnSubSymbol1(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;

            try
            {
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Makes the same unsubscribe call as DoUnSubSymbol1 under the same guards.
        /// </summary>
        public void DoUnSubSymbol2(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;

            try
            {
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 取得最小升降單位，往上調 Jump 檔報價(int)
        /// </summary>
        /// <param name="price"></param>
        /// <param name="jump"></param>
        /// <returns></returns>
        public long GetUpPrice(string symbol, long price, int jump = 1)
        {
            // Prices are longs scaled by 10^10 and are converted to decimal so the library can
            // step one tick at a time, jump times.
            try
            {
                // long.MinValue is passed through unchanged, so "no price" never turns into a real
                // price.
                if (price == long.MinValue)
                    return price;

                decimal dPrice = price / 10000000000m;

                for (int i = 1; i <= jump; i++)
                {
                    // The tick step is applied to the absolute value. For a negative price, moving
                    // up means moving the magnitude down one tick and negating again. Example: -5
                    // becomes -(one tick below 5).
                    if (dPrice >= 0)
                        dPrice = TCoreAPI.Util.GetPriceByTick(symbol, dPrice, 1);
                    else
                        dPrice = TCoreAPI.Util.GetPriceByTick(symbol, dPrice * -1, -1) * -1;
                }

                // Scaling back to long truncates any fraction beyond ten decimal places toward
                // zero.
                return (long)(dPrice * 10000000000m);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // Reached only after an exception, so on failure the caller gets the input price back
            // unchanged.
            return price;
        }


        /// <summary>
        /// 取得最小升降單位，往下調 Jump 檔報價(int)
        /// </summary>
        /// <param name="price"></param>
        /// <param name="jump"></param>
        /// <returns></returns>
        public long GetDownPrice(string symbol, long price, int jump = 1)
        {
            // Mirror of GetUpPrice: one tick down per jump, with negative prices stepped by moving
            // the magnitude up.
            try
            {
                if (price == long.MinValue)
                    return price;

                decimal dPrice = price / 10000000000m;

                for (int i = 1; i <= jump; i++)
                {
                    if (dPrice >= 0)
                        dPrice = TCoreAPI.Util.GetPriceByTick(symbol, dPrice, -1);
                    else
                        dPrice = TCoreAPI.Util.GetPriceByTick(symbol, dPrice * -1, 1) * -1;
                }

                return (long)(dPrice * 10000000000m);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // On failure the input price is returned unchanged. Loops that call this in a row
            // would then write the same price into further rows.
            return price;
        }




        /// <summary>
        /// Recolours bid and ask cells from the current price sets and best prices, whatever
        /// MarketHighlightType is set to. Like UpdateBidAskList, it stops before the last row.
        /// </summary>
        public void UpdateBidAskListColor()
        {
            try
            {
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    // Each colour is set to -1 first and then assigned its final value further
                    // down in the same pass.
                    Listdata[i].Color_Bid = -1;
                    Listdata[i].Color_Ask = -1;
                    Listdata[i].Color_TBid = -1;
                    Listdata[i].Color_TAsk = -1;

                    Listdata[i].Color_TBid = 19;
                    Listdata[i].Color_TAsk = 18;

                    long searchPrice = Listdata[i].PriceLong;

                    // A null BidPrice or AskPrice throws here, the exception is logged, and the
                    // remaining rows keep their old colours.
                    if (BidPrice.Contains(searchPrice))
                    {
                        // Only a price that is both present in the bid set and equal to bestBid
                        // gets colour 12. All other rows get 3. The ask side uses 11 and 1 in the
                        // same way.
                        if (bestBid == searchPrice)
                            Listdata[i].Color_Bid = 12;
                        else
                            Listdata[i].Color_Bid = 3;

                    }
                    else
                    {
                        Listdata[i].Color_Bid = 3;
                    }

                    if (AskPrice.Contains(searchPrice))
                    {
                        if (bestAsk == searchPrice)
                            Listdata[i].Color_Ask = 11;
                        else
                            Listdata[i].Color_Ask = 1;

                    }
                    else
                    {
                        Listdata[i].Color_Ask = 1;
                    }
                    Listdata[i].Color_TAsk = 18;
                    Listdata[i].Color_TBid = 19;

                }
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Grid_MouseLeftButtonDown_Report(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When the common property TWFlashOrder_EnableDoubleClickOrder is "1", single
                // clicks are ignored so that only DataGridCell_MouseDoubleClick places orders.
                if (I4Framework.Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "").ToString() == "1")
                    return;
                // Both click handlers pass 0 as the third argument to the shared order handler.
                MouseLeftButtonDown_Report(sender, e, 0);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // This is reached only when the click was processed or an exception was logged. The
            // early return above leaves the event unhandled.
            e.Handled = true;
        }

        private void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The inverse of the single-click check: double clicks act only when the setting
                // is "1", so exactly one of the two handlers acts for any value of the setting.
                if (I4Framework.Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "").ToString() != "1")
                    return;
                MouseLeftButtonDown_Report(sender, e, 0);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // As with the single-click handler, an early return skips this line, so the event
            // stays unhandled when double-click ordering is off.
            e.Handled = true;

        }
    }
}
