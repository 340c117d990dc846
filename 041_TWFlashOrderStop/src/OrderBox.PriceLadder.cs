/*
 * Builds and keeps up the price ladder in the order box grid, where each QuoteData row in Listdata
 * holds a display price string and a scaled long price. UpdateListPriceUnit picks a futures or
 * stock/option path from m_nSymbolType, puts the given price in a row near the middle, and walks
 * outward one tick per row through GetUpPrice and GetDownPrice, formatting each price with the
 * decimal count from TakeTickSize. The mouse-wheel handler extends the ladder at the top or bottom
 * through AddDatagrid, which then refreshes quantities, volumes and colours. UpdateBidAskList
 * writes each row's ask and bid volume, last-trade quantity, snapshot and colour codes, then posts
 * the total volumes to the UI thread. These methods share Listdata, m_nCenterIndex,
 * m_nMinCenterIndex and the trading-price fields.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TWTradeController;
using LogStatus = I4Framework.Define.LogStatus;

namespace TWFlashOrderStop
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Returns the number of decimal places in the tick size of the price band that holds
        /// lPrice, plus lOffset, for use as the display precision. Band prices are multiplied by
        /// 10^10 before the comparison, so lPrice is expected in that scaled unit. Example: a tick
        /// of 0.05 gives "0.05", with the dot at index 1 and length 4, so 4 - 1 - 1 = 2 decimals; a
        /// tick of 1 gives "1", with no dot, so 0.
        /// </summary>
        int TakeTickSize(string strsymbol, long lPrice, long lOffset = 0)
        {            
            TCoreAPI.Util.InstrumentInfo InstrumentInfo;
            InstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(strsymbol);
            
            decimal Tick, LIMIT;
            // If TickSizeList is empty the loop never runs, Tick stays 0, and the result is 0
            // decimals plus lOffset.
            Tick = 0;
                
                for (int k = 0; k < InstrumentInfo.TickSizeList.Count(); ++k)
                {
                    // The last band has no upper bound, so it is taken once reached. A price below
                    // the first band's start also falls through to this last entry, because no
                    // earlier band matches.
                    if (k + 1 == InstrumentInfo.TickSizeList.Count())
                    {
                        Tick = InstrumentInfo.TickSizeList[k].value;
                    }
                    else if (InstrumentInfo.TickSizeList[k].price * 10000000000 <= lPrice && InstrumentInfo.TickSizeList[k + 1].price * 10000000000 > lPrice)
                    {
                        Tick = InstrumentInfo.TickSizeList[k].value;
                        break;
                    }
                }
                
                LIMIT = -1;
                // A decimal's string keeps its scale, so trailing zeros in the stored tick value
                // count as decimals here.
                string SS = Tick.ToString();            
            if (SS.IndexOf('.') > 0)
            {
                LIMIT = SS.Length - SS.IndexOf('.') - 1;
            }
            else
                LIMIT = 0;
            return (Int32)LIMIT + (int)lOffset;
        }
        //UpdateListPriceUnit
        private void UpdateListPriceUnit(long centerPrice,string symbol)
        {
            // m_nSymbolType 2 selects the futures path. Any other value uses the stock/option
            // path, which also trims the list to nGridDataCount and blanks rows whose price
            // reaches zero.
            if (m_nSymbolType==2)
            {
                UpdateListPriceUnitFut(centerPrice, symbol);
            }
            else
            {
                UpdateListPriceUnitStkOpt(centerPrice, symbol);
            }
        }
        
        private void UpdateListPriceUnitStkOpt(long centerPrice, string symbol)
        {
            try
            {
                // long.MinValue is the "no price yet" value. The loop body returns at once, so
                // this acts as a plain guard.
                while (centerPrice == long.MinValue)
                    return;

                isFirstSetPrice = false;

                long tempstarts = centerPrice;

                // Rows beyond nGridDataCount are removed from index 0, which is the top of the
                // ladder where the highest prices sit.
                int nRemoveCnt = Listdata.Count() - nGridDataCount;

                if (nRemoveCnt > 0)
                {
                    // The removal runs on the dispatcher and Wait blocks until it is done, so the
                    // Count used next for the center index reflects the trimmed list.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        for (int i = 0; i < nRemoveCnt; i++)
                        {
                            Listdata.RemoveAt(0);
                        }
                    })).Wait();
                }


                //中心索引
                //數量為偶數如20/2=10,(20-1)/2=9;
                //數量為奇數如21/2=10,(21+1)/2=11;
                m_nCenterIndex = (Listdata.Count() % 2 == 0
                    ? Listdata.Count() / 2
                    : (Listdata.Count() + 1) / 2);

                // Shifts the center up two rows. For example, 20 rows give 10 - 2 = 8 and 21 rows
                // give 11 - 2 = 9. A list of 4 or fewer rows gives 0 or less, so it is left
                // unfilled.
                m_nCenterIndex -= 2;
                if (m_nCenterIndex > 0)
                {
                    // This scroll is posted without waiting. The first time, it records the center
                    // as m_nMinCenterIndex and scrolls to the top. Later it scrolls down by the
                    // rows the center has moved, for example min 8 and center 11 give 3 *
                    // m_rowHeight, so the center row stays at the same place on screen.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        var border = VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                        if (border != null)
                        {
                            if (border.Child is ScrollViewer scroll)
                            {
                                if (m_nMinCenterIndex == 0)
                                {
                                    m_nMinCenterIndex = m_nCenterIndex;
                                    scroll.ScrollToTop();
                                }
                                else
                                {
                                    if (m_nMinCenterIndex == m_nCenterIndex)
                                        scroll.ScrollToTop();
                                    else
                                        scroll.ScrollToVerticalOffset((m_nCenterIndex - m_nMinCenterIndex) * m_rowHeight);
                                }
                            }
                        }
                    }));
                    // The center row gets centerPrice itself, formatted with the decimal count of
                    // its own tick band.
                    this.Listdata[m_nCenterIndex].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, tempstarts, true, TakeTickSize(symbol, tempstarts));

                    this.Listdata[m_nCenterIndex].PriceLong = tempstarts;
                    long nPriceCnter = tempstarts;


                    //往上加的Tick數
                    int nLoopCount = 0;
                    // Rows above the center get rising prices, one tick per row, each formatted
                    // with its own band's decimals. The 1000 count caps the number of rows
                    // written.
                    for (int i = m_nCenterIndex - 1; i >= 0; i--)
                    {
                        nLoopCount++;
                        if (nLoopCount > 1000)
                            break;

                        nPriceCnter = GetUpPrice(symbol, nPriceCnter);
                        this.Listdata[i].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, nPriceCnter, true, TakeTickSize(symbol, nPriceCnter));
                        this.Listdata[i].PriceLong = nPriceCnter;
                    }

                    // Resets to the center price so the downward walk starts from the same point
                    // as the upward one.
                    nPriceCnter = tempstarts;
                    nLoopCount = 0;
                    //往下加的Tick數
                    for (int i = m_nCenterIndex + 1; i <= this.Listdata.Count() - 1; i++)
                    {
                        nLoopCount++;
                        if (nLoopCount > 1000)
                            break;

                        // Once a price reaches zero or below, this row and every row after it get
                        // an empty Price and PriceLong 0. AddDatagridStkOpt uses the empty Price
                        // to tell that the ladder has ended.
                        if (nPriceCnter > 0)
                        {
                            nPriceCnter = GetDownPrice(symbol, nPriceCnter);

                            if (nPriceCnter > 0)
                            {
                                this.Listdata[i].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, nPriceCnter, true, TakeTickSize(symbol, nPriceCnter));
                                this.Listdata[i].PriceLong = nPriceCnter;
                            }
                            else
                            {
                                this.Listdata[i].Price = "";
                                this.Listdata[i].PriceLong = 0;
                            }
                        }
                        else
                        {
                            this.Listdata[i].Price = "";
                            this.Listdata[i].PriceLong = 0;
                        }
                    }
                }

            }
            catch (Exception exc)
            {

                // Any exception is logged with its stack trace. Rows written before the failure
                // keep their new values.
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
    

        /// <summary>
        /// Same layout as the stock/option path, but no rows are trimmed first and there is no zero
        /// check, so every row below the center takes the next GetDownPrice result.
        /// </summary>
        private void UpdateListPriceUnitFut(long centerPrice, string symbol)
        {
            try
            {
                while (centerPrice == long.MinValue)
                    return;

                isFirstSetPrice = false;

                long tempstarts = centerPrice;

                //中心索引
                //數量為偶數如20/2=10,(20-1)/2=9;
                //數量為奇數如21/2=10,(21+1)/2=11;
                m_nCenterIndex = (this.Listdata.Count() % 2 == 0
                    ? this.Listdata.Count() / 2
                    : (this.Listdata.Count() + 1) / 2);

                // Same two-row upward shift as the stock/option path. With 4 or fewer rows the
                // ladder is not filled.
                m_nCenterIndex -= 2;
                if (m_nCenterIndex > 0)
                {
                    // Posted without waiting. It records m_nMinCenterIndex on first use and
                    // otherwise scrolls by (m_nCenterIndex - m_nMinCenterIndex) rows.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        var border = VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                        if (border != null)
                        {
                            if (border.Child is ScrollViewer scroll)
                            {
                                if (m_nMinCenterIndex == 0)
                                {
                                    m_nMinCenterIndex = m_nCenterIndex;
                                    scroll.ScrollToTop();
                                }
                                else
                                {
                                    if (m_nMinCenterIndex == m_nCenterIndex)
                                        scroll.ScrollToTop();
                                    else
                                        scroll.ScrollToVerticalOffset((m_nCenterIndex - m_nMinCenterIndex) * m_rowHeight);
                                }
                            }
                        }
                    }));
                    this.Listdata[m_nCenterIndex].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, tempstarts, true, TakeTickSize(symbol, tempstarts));
                    this.Listdata[m_nCenterIndex].PriceLong = tempstarts;
                    long nPriceCnter = tempstarts;

                    //往上加的Tick數
                    int nLoopCount = 0;
                    for (int i = m_nCenterIndex - 1; i >= 0; i--)
                    {
                        nLoopCount++;
                        if (nLoopCount > 1000)
                            break;

                        nPriceCnter = GetUpPrice(symbol, nPriceCnter);
                        this.Listdata[i].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, nPriceCnter, true, TakeTickSize(symbol, nPriceCnter));
                        this.Listdata[i].PriceLong = nPriceCnter;
                    }
                    nPriceCnter = tempstarts;
                    nLoopCount = 0;
                    //往下加的Tick數
                    for (int i = m_nCenterIndex + 1; i <= this.Listdata.Count() - 1; i++)
                    {
                        nLoopCount++;
                        if (nLoopCount > 1000)
                            break;

                        // Each row below the center steps one tick down from the row above it. No
                        // blanking is applied here.
                        nPriceCnter = GetDownPrice(symbol, nPriceCnter);
                        this.Listdata[i].Price = TCoreAPI.Util.ConvertToDisplay2(symbol, nPriceCnter, true, TakeTickSize(symbol, nPriceCnter));
                        this.Listdata[i].PriceLong = nPriceCnter;
                    }
                }

            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        //事件：滑鼠滾輪
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Until a symbol, the quote API and a center price are set, the wheel is left to
                // the grid's normal scrolling.
                if (strSymbol == "" || QuoteAPI == null || this.nCenterPrice == long.MinValue)
                {
                    return;
                }

                var border = VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                if (border != null)
                {
                    if (border.Child is ScrollViewer scroll)
                    {
                        // When the view is within one row of the top and the wheel turns up (Delta
                        // > 0), three rows are added above. When it is within one row of the
                        // bottom and the wheel turns down, three rows are added below.
                        // Short-circuiting means AddDatagrid runs only when position and direction
                        // both match. Handled is set only when it returns true.
                        if ((scroll.VerticalOffset < m_rowHeight && e.Delta > 0 && AddDatagrid(e.Delta, 3)) ||
                            (scroll.VerticalOffset + m_rowHeight > scroll.ScrollableHeight && e.Delta < 0 && AddDatagrid(e.Delta, 3)))
                            e.Handled = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// The sign of nCount gives the direction (below zero adds at the bottom, above zero at the
        /// top), and nScrollCount is the number of rows to add. Dispatch follows the same
        /// m_nSymbolType rule as UpdateListPriceUnit.
        /// </summary>
        private bool AddDatagrid(int nCount = 0, int nScrollCount = 0)
        {
            if (m_nSymbolType == 2)
            {
                return AddDatagridFut(nCount, nScrollCount);
            }
            else
            {
                return AddDatagridStkOpt(nCount, nScrollCount);
            }
        }
        /// <summary>
        /// Returns false only when the ladder is not ready. Otherwise it returns true and refreshes
        /// the grid, even when no row was added, for example when nCount is 0 or the bottom row is
        /// already blank.
        /// </summary>
        private bool AddDatagridStkOpt(int nCount = 0, int nScrollCount = 0)
        {

            if (strSymbol == "" || QuoteAPI == null || this.nCenterPrice == long.MinValue)
            {
                return false;
            }

            // A lower limit of zero or below is replaced by one tick above it, so the downward
            // extension still has a positive floor.
            long nLowerLimitPrice = this.LowerLimitPrice;
            if (nLowerLimitPrice <= 0)
                nLowerLimitPrice = GetUpPrice(strSymbol, nLowerLimitPrice);


            //向下加Tick
            if (nCount < 0)
            {
                // Extends downward only while the bottom row has a price. A blank bottom row means
                // the ladder has already reached its end.
                if (!string.IsNullOrWhiteSpace(Listdata[Listdata.Count - 1].Price))
                {
                    long nPrice = Listdata[Listdata.Count - 1].PriceLong;
                    QuoteData newItem = null;
                    for (int i = 0; i < nScrollCount; i++)
                    {
                        // A price of zero or below stops the extension.
                        if (nPrice <= 0)
                        {
                            break;
                        }
                        else
                        {
                            nPrice = GetDownPrice(strSymbol, nPrice);
                            // When the next price falls below the limit, one blank row is appended
                            // and the loop stops. Later wheel-downs then fail the check above and
                            // add nothing.
                            if (nPrice < nLowerLimitPrice)
                            {
                                newItem = new QuoteData();
                                newItem.Cursor_TypeR = Cursors.Hand;
                                newItem.Cursor_TypeG = Cursors.Hand;
                                newItem.Color_Bid = 3;
                                newItem.Color_Ask = 1;
                                newItem.Color_TBid = 19;
                                newItem.Color_TAsk = 18;
                                newItem.Symbol = strSymbol;
                                newItem.Font_Size = m_fontSize;
                                newItem.ini();
                                newItem.Price = "";
                                newItem.PriceLong = 0;
                                this.Listdata.Add(newItem);
                                break;
                            }

                            // A normal row uses the same default cursor and colour codes as every
                            // other new row, with the formatted price and its scaled value.
                            newItem = new QuoteData();
                            newItem.Cursor_TypeR = Cursors.Hand;
                            newItem.Cursor_TypeG = Cursors.Hand;
                            newItem.Color_Bid = 3;
                            newItem.Color_Ask = 1;
                            newItem.Color_TBid = 19;
                            newItem.Color_TAsk = 18;
                            newItem.Symbol = strSymbol;
                            newItem.Font_Size = m_fontSize;
                            newItem.ini();
                            newItem.Price = TCoreAPI.Util.ConvertToDisplay2(strSymbol, nPrice, true, TakeTickSize(strSymbol, nPrice));
                            newItem.PriceLong = nPrice;
                           
                            this.Listdata.Add(newItem);
                        }
                    }
                }
            }
            //向上加Tick
            else if (nCount > 0)
            {
                // Rows are prepended, each one tick above the current top row.
                long nPriceCnter = Listdata[0].PriceLong;
                QuoteData newItem = null;
                for (int i = 0; i < nScrollCount; i++)
                {
                    nPriceCnter = GetUpPrice(strSymbol, nPriceCnter);

                    newItem = new QuoteData();
                    newItem.Cursor_TypeR = Cursors.Hand;
                    newItem.Cursor_TypeG = Cursors.Hand;
                    newItem.Color_Bid = 3;
                    newItem.Color_Ask = 1;
                    newItem.Color_TBid = 19;
                    newItem.Color_TAsk = 18;
                    newItem.Symbol = strSymbol;
                    newItem.Font_Size = m_fontSize;
                    newItem.ini();
                    newItem.Price = TCoreAPI.Util.ConvertToDisplay2(strSymbol, nPriceCnter, true, TakeTickSize(strSymbol, nPriceCnter));
                    newItem.PriceLong = nPriceCnter;
                   
                    Listdata.Insert(0, newItem);
                    // Each insert at index 0 moves every existing row down one place, so the
                    // center index is incremented to keep pointing at the same price row.
                    m_nCenterIndex++;
                }
            }
            // The new rows start empty, so quantities, bid/ask volumes and colours are refreshed
            // for the whole list after they are added.
            UpdateListQty();
            UpdateBidAskList(this.strSymbol, AskPriceVolume, BidPriceVolume);
            UpdateListColor(false);
            
            return true;
        }

        /// <summary>
        /// Same as the stock/option version, except the downward extension has no lower-limit or
        /// zero stop and each new bottom row gets a price-colour code.
        /// </summary>
        private bool AddDatagridFut(int nCount = 0, int nScrollCount = 0)
        {

            if (strSymbol == "" || QuoteAPI == null || this.nCenterPrice == long.MinValue)
            {
                return false;
            }


            //向下加Tick
            if (nCount < 0)
            {
                if (!string.IsNullOrWhiteSpace(Listdata[Listdata.Count - 1].Price))
                {
                    long nPrice = Listdata[Listdata.Count - 1].PriceLong;
                    QuoteData newItem = null;
                    for (int i = 0; i < nScrollCount; i++)
                    {
                        // Each new bottom row is one tick below the previous bottom price.
                        nPrice = GetDownPrice(strSymbol, nPrice);

                        newItem = new QuoteData();
                        newItem.Cursor_TypeR = Cursors.Hand;
                        newItem.Cursor_TypeG = Cursors.Hand;
                        newItem.Color_Bid = 3;
                        newItem.Color_Ask = 1;
                        newItem.Color_TBid = 19;
                        newItem.Color_TAsk = 18;
                        newItem.Symbol = strSymbol;
                        newItem.Font_Size = m_fontSize;
                        newItem.ini();
                        newItem.Price = TCoreAPI.Util.ConvertToDisplay2(strSymbol, nPrice, true, TakeTickSize(strSymbol, nPrice));
                        newItem.PriceLong = nPrice;
                        this.Listdata.Add(newItem);
                        //六個價的顏色
                        if (Listdata[Listdata.Count-1].PriceLong > this.ReferencePrice)
                        {
                            Listdata[Listdata.Count - 1].Color_TPrice = 80;
                        }
                        else if (Listdata[Listdata.Count - 1].PriceLong < this.ReferencePrice)
                        {
                            Listdata[Listdata.Count - 1].Color_TPrice = 81;
                        }
                        else
                        {
                            Listdata[Listdata.Count - 1].Color_TPrice = 82;
                        }
                    }
                }
            }
            //向上加Tick
            else if (nCount > 0)
            {
                long nPriceCnter = Listdata[0].PriceLong;
                QuoteData newItem = null;
                for (int i = 0; i < nScrollCount; i++)
                {
                    nPriceCnter = GetUpPrice(strSymbol, nPriceCnter);

                    newItem = new QuoteData();
                    newItem.Cursor_TypeR = Cursors.Hand;
                    newItem.Cursor_TypeG = Cursors.Hand;
                    newItem.Color_Bid = 3;
                    newItem.Color_Ask = 1;
                    newItem.Color_TBid = 19;
                    newItem.Color_TAsk = 18;
                    newItem.Symbol = strSymbol;
                    newItem.Font_Size = m_fontSize;
                    newItem.ini();
                    newItem.Price = TCoreAPI.Util.ConvertToDisplay2(strSymbol, nPriceCnter, true, TakeTickSize(strSymbol, nPriceCnter));
                    newItem.PriceLong = nPriceCnter;
                    // Same as the stock/option path: the row is prepended and the center index is
                    // incremented to stay on the same price.
                    Listdata.Insert(0, newItem);
                    m_nCenterIndex++;
                }
            }
            UpdateListQty();
            UpdateBidAskList(this.strSymbol, AskPriceVolume, BidPriceVolume);
            UpdateListColor(false);

            return true;
        }

        /// <summary>
        /// Volume dictionaries are keyed by the scaled long price. Each row is looked up by its
        /// PriceLong, so rows with a blank price (PriceLong 0) only match a key of 0.
        /// </summary>
        private void UpdateBidAskList(string symbol, ConcurrentDictionary<long, int> askPriceVolume, ConcurrentDictionary<long, int> bidPriceVolume)
        {
            int nSumBid, nSumAsk;
            try
            {
                long nPriceT = long.MinValue;
                // Returns without changing anything when either dictionary argument is null or the
                // symbol is empty.
                if (askPriceVolume == null || bidPriceVolume == null || symbol == "")
                {
                    return;
                }

                // Every row, including the last one, is refreshed by this loop.
                for (int i = 0; i < Listdata.Count(); i++)
                {
                    nPriceT = Listdata[i].PriceLong;
                    bool bZeroAsk = true, bZeroBid = true;

                    //如果價格為最後成份，則歸零atLe是上一筆的最後成交量
                    if (Listdata[i].PriceLong == tradingPrice && Listdata[i].PriceLong != 0)
                    {
                        Listdata[i].TradeQuantityString = tradingQuantity.ToString();
                    }
                    else
                    {
                        Listdata[i].TradeQuantityString = "";
                    }
                    //********************Ask
                    try
                    {
                        // A volume is shown only when it is positive. A missing or zero level
                        // leaves bZeroAsk set, so the cell is cleared further down.
                        if (AskPriceVolume.ContainsKey(nPriceT))
                        {
                            int nBidValue = AskPriceVolume[nPriceT];
                            if (nBidValue > 0)
                            {
                                Listdata[i].Ask = nBidValue.ToString();
                                bZeroAsk = false;
                            }
                        }

                        //如果ShareMargin 高於成交價棄市
                        if (Global.RODType == (int)ProdcutOrder.RODSM && TCoreAPI.Util.ConvertToTrade(symbol, Listdata[i].Price) < tradingPrice)
                        {
                            Listdata[i].Ask = "SM";
                            bZeroAsk = false;
                        }
                        //如果ShareLimit 高於成交價棄市
                        else if (Global.RODType == (int)ProdcutOrder.RODSL && TCoreAPI.Util.ConvertToTrade(symbol, Listdata[i].Price) < tradingPrice)
                        {
                            Listdata[i].Ask = "SL";
                            bZeroAsk = false;
                        }

                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
                    }
                    //*********************Bid
                    try
                    {
                        // Mirrors the ask side. A volume is shown only when positive.
                        if (BidPriceVolume.ContainsKey(nPriceT))
                        {
                            int nBidValue = BidPriceVolume[nPriceT];
                            if (nBidValue > 0)
                            {
                                Listdata[i].Bid = nBidValue.ToString();
                                bZeroBid = false;
                            }
                        }

                        //如果ShareMargin 高於成交價棄市
                        if (Global.RODType == (int)ProdcutOrder.RODSM && TCoreAPI.Util.ConvertToTrade(symbol, Listdata[i].Price) > tradingPrice)
                        {
                            Listdata[i].Bid = "SM";
                            bZeroBid = false;
                        }
                        //如果ShareLimit 高於成交價棄市
                        else if (Global.RODType == (int)ProdcutOrder.RODSL && TCoreAPI.Util.ConvertToTrade(symbol, Listdata[i].Price) > tradingPrice)
                        {
                            Listdata[i].Bid = "SL";
                            bZeroBid = false;
                        }

                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
                    }

                    #region Snapshot
                    long nPriceTemp = this.Listdata[i].PriceLong;
                    //清空早上留在SnapShot的狀態
                    bool containsAsk = AskPrice != null ? AskPrice.Contains(nPriceTemp) : true;
                    bool containsBid = BidPrice != null ? BidPrice.Contains(nPriceTemp) : true;
                    if (containsAsk == false)
                    {
                        Listdata[i].AskSnapShot = "";
                    }
                    if (containsBid == false)
                    {
                        Listdata[i].BidSnapShot = "";
                    }
                    #endregion
                    // An empty ask or bid cell also loses its count and goes back to its default
                    // colour code.
                    if (bZeroAsk)
                    {
                        Listdata[i].Ask = "";
                        Listdata[i].AskCount = "";
                        Listdata[i].Color_Ask = 1;

                    }
                    if (bZeroBid)
                    {
                        Listdata[i].Bid = "";
                        Listdata[i].BidCount = "";
                        Listdata[i].Color_Bid = 3;
                    }


                    long nPriceCnter = Listdata[i].PriceLong;
                    #region Back
                    // Row background codes depend on whether the row is at the last trade price.
                    // They are set only for cells with no BuyL or SellL text, so rows showing that
                    // text keep their current colours.
                    try
                    {
                        if (nPriceCnter == tradingPrice)
                        {
                            if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].SellL))
                            {
                                Listdata[i].Color_OrderBack = 43;
                            }
                            if (string.IsNullOrEmpty(Listdata[i].SellL))
                            {
                                Listdata[i].Color_OrderBackAsk = 43;
                            }
                            if (string.IsNullOrEmpty(Listdata[i].BuyL))
                            {
                                Listdata[i].Color_OrderBackBid = 43;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(Listdata[i].BuyL) && string.IsNullOrEmpty(Listdata[i].SellL))
                            {
                                Listdata[i].Color_OrderBack = 42;
                            }
                            if (string.IsNullOrEmpty(Listdata[i].SellL))
                            {
                                Listdata[i].Color_OrderBackAsk = 42;
                            }
                            if (string.IsNullOrEmpty(Listdata[i].BuyL))
                            {
                                Listdata[i].Color_OrderBackBid = 42;
                            }
                        }
                    }
                    catch (Exception exc)
                    {

                        Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
                    }

                    // Best bid and ask are highlighted only when MarketHighlightType is "0". These
                    // branches overwrite the bid and ask colours set above on every row.
                    if (MarketHighlightType == "0")
                    {
                        if (this.bestBid == nPriceCnter && nPriceCnter != long.MinValue)
                        {
                            Listdata[i].Color_Bid = 12;
                        }
                        else
                        {
                            Listdata[i].Color_Bid = 3;
                        }
                        if (this.bestAsk == nPriceCnter && nPriceCnter != long.MinValue)
                        {
                            Listdata[i].Color_Ask = 11;
                        }
                        else
                        {
                            Listdata[i].Color_Ask = 1;
                        }
                    }
                    Listdata[i].Color_TAsk = 18;
                    Listdata[i].Color_TBid = 19;
                    #endregion
                }
                #region Other
                // Totals sum every level in the dictionaries, not only the rows shown. Values are
                // copied to a list first.
                nSumAsk = 0;
                if (AskPriceVolume.Count > 0)
                {
                    List<int> listAskVolume = AskPriceVolume.Values.ToList();
                    foreach (int item in listAskVolume)
                    {
                        nSumAsk += item;
                    }
                }

                nSumBid = 0;
                if (BidPriceVolume.Count > 0)
                {
                    List<int> listBidVolume = BidPriceVolume.Values.ToList();
                    foreach (int item in listBidVolume)
                    {
                        nSumBid += item;
                    }
                }


                // Posted to the UI thread without waiting. The star widths split the bar in
                // proportion to the totals, so 300 bid and 100 ask give 3:1. The labels show a
                // resource text with the total in brackets.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        tbBidVol.Text = (Func.GetResource("TWFlashOrderStop.k016") as string) + "(" + nSumBid.ToString() + ")";
                        tbAskVol.Text = (Func.GetResource("TWFlashOrderStop.k017") as string) + "(" + nSumAsk.ToString() + ")";
                        this.BidVSAsk.ColumnDefinitions[0].Width = new GridLength(nSumBid, GridUnitType.Star);
                        this.BidVSAsk.ColumnDefinitions[1].Width = new GridLength(nSumAsk, GridUnitType.Star);
                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);

                    }
                }));
                #endregion
            }
            catch (Exception exc)
            {
                // Any failure outside the inner try blocks is logged. Rows already processed keep
                // their new values.
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
        /// <summary>
        /// Public entry point that refreshes only the quantity columns through UpdateListQty.
        /// Failures are logged rather than passed to the caller.
        /// </summary>
        public void ReportUpdateQuotelist()
        {
            try
            {
                UpdateListQty();
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }
    }
}
