/*
 * Keeps the price-ladder rows in Listdata in step with working orders and quotes, and turns clicks
 * on their order cells into order cancels. UpdateListQty sums per-price quantities from buy and
 * sell maps keyed by "Account,BrokerID,symbol", then writes labels, cursors and colour codes into
 * each row. UpdateBidAskListColor colours the bid and ask cells from the quote state. Click
 * handlers take the price from the clicked element's Tag, collect report IDs from
 * reportMapbyPrice, optionally confirm each one in a dialog, and send them to CancelReport. Prices
 * are longs scaled by 10^10; GetUpPrice and GetDownPrice step them by ticks, and quote
 * subscriptions go through QuoteAPI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using System.Windows.Input;



using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Xml.Serialization;
using static I4Framework.Define;
using static I4Framework.Func;
using TCTradeWrapperAPILib;
using TCoreAPI;

namespace TWFlashOrderStop
{
    public partial class OrderBox
    {
        #region Function List
        #region DataGrid相關程式

        /// <summary>
        /// Rebuilds the order columns of every row from the quantity maps. Without a selected
        /// account, all rows are reset and the method returns. With one, each row whose Price is
        /// non-empty gets buy and sell totals looked up by that exact price string, so a row whose
        /// text differs from the map key shows nothing. Only the working L, SM and SL totals decide
        /// the hand cursor; processing totals are shown only when a side has no working order.
        /// </summary>
        public void UpdateListQty()
        {
            try
            {
                // No account: every row's labels are cleared, its back colours are set to 42 and
                // its OCO colours to 0. A null Listdata returns at once.
                if (this.SelectedAccount == null)
                {
                    if (this.Listdata == null)
                    {
                        return;
                    }
                    for (int i = 0; i <= this.Listdata.Count() - 1; i++)
                    {
                        this.Listdata[i].Color_Report = 0;
                        this.Listdata[i].Color_Report2 = 0;
                        this.Listdata[i].Color_OrderBack = 42;
                        this.Listdata[i].Color_OrderBackAsk = 42;
                        this.Listdata[i].Color_OrderBackBid = 42;
                        this.Listdata[i].Color_OrderBackOCOBid = 0;
                        this.Listdata[i].Color_OrderBackOCOAsk = 0;
                        this.Listdata[i].BuyL = "";
                        this.Listdata[i].SellL = "";
                    }

                    return;
                }
                // The sums below add over each key in this list. It holds one key, built the same
                // way as in MouseLeftButtonDown_Report, so both methods read the same map entries.
                List<string> listAccount = new List<string>();
                listAccount.Add(this.SelectedAccount.Account + "," + this.SelectedAccount.BrokerID + "," + this.strSymbol);
                for (int i = 0; i <= this.Listdata.Count() - 1; i++)
                {
                    // Rows with a null Price are skipped entirely and keep their old labels and
                    // colours; an empty Price only clears the two labels.
                    if (this.Listdata[i].Price != null)
                    {
                        if (this.Listdata[i].Price == "")
                        {
                            this.Listdata[i].BuyL = "";
                            this.Listdata[i].SellL = "";
                        }
                        else
                        {
                            string key = this.Listdata[i].Price;
                            // PriceLong is kept for the comparison with tradingPrice in the last
                            // step, which decides between the 43 and 42 backgrounds.
                            long pricelong = this.Listdata[i].PriceLong;

                            int currentbuly = 0; int currentselly = 0; int currentbulyrodsm = 0;
                            int currentbuly_processing = 0; int currentselly_processing = 0;
                            int currentbulyrodsl = 0; int currentselly_rodsm = 0; int currentselly_rodsl = 0;
                            // Each of the eight maps is checked the same way: outer key is the
                            // account, inner key is the price string, and only positive values are
                            // added, so a zero or negative count left in a map counts as none.
                            // Example: mapBuyQty_L holding 3 and mapProcessingBuyQty_L holding 2
                            // at this price give currentbuly 3 and currentbuly_processing 2.
                            foreach (string strAccount in listAccount)
                            {
                                if (this.mapBuyQty_L.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapBuyQty_L[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentbuly = currentbuly + mapPrice[key];
                                    }
                                }
                                if (this.mapProcessingBuyQty_L.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapProcessingBuyQty_L[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentbuly_processing = currentbuly_processing + mapPrice[key];
                                    }
                                }
                                if (this.mapBuyQty_RODSM.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapBuyQty_RODSM[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentbulyrodsm = currentbulyrodsm + mapPrice[key];
                                    }
                                }
                                if (this.mapBuyQty_RODSL.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapBuyQty_RODSL[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentbulyrodsl = currentbulyrodsl + mapPrice[key];
                                    }
                                }

                                //空方
                                if (this.mapSellQty_L.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapSellQty_L[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentselly = currentselly + mapPrice[key];
                                    }
                                }
                                if (this.mapProcessingSellQty_L.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapProcessingSellQty_L[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentselly_processing = currentselly_processing + mapPrice[key];
                                    }
                                }
                                if (this.mapSellQty_RODSM.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapSellQty_RODSM[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentselly_rodsm = currentselly_rodsm + mapPrice[key];
                                    }
                                }
                                if (this.mapSellQty_RODSL.ContainsKey(strAccount))
                                {
                                    Dictionary<string, int> mapPrice = this.mapSellQty_RODSL[strAccount];

                                    if (mapPrice.ContainsKey(key) && mapPrice[key] > 0)
                                    {
                                        currentselly_rodsl = currentselly_rodsl + mapPrice[key];
                                    }
                                }


                            }
                            // When exactly one of the three working buy totals is non-zero, the
                            // row shows that total with its suffix L, SM or SL. Example: L 0, SM
                            // 2, SL 0 gives "2SM" with the hand cursor and bid colours 3 and 19.
                            if (currentbuly > 0 && currentbulyrodsm == 0 && currentbulyrodsl == 0)//進場委託
                            {
                                this.Listdata[i].BuyL = currentbuly.ToString() + "L";
                                this.Listdata[i].BuyCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 3;
                                this.Listdata[i].Color_OrderBackBid = 3;
                                this.Listdata[i].Color_OrderFrontBid = 19;
                                this.Listdata[i].BuyLToolTip = currentbuly.ToString() + "L";
                            }
                            else if (currentbuly == 0 && currentbulyrodsm > 0 && currentbulyrodsl == 0)//ROD保護單SM
                            {
                                this.Listdata[i].BuyL = currentbulyrodsm.ToString() + "SM";
                                this.Listdata[i].BuyCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 3;
                                this.Listdata[i].Color_OrderBackBid = 3;
                                this.Listdata[i].Color_OrderFrontBid = 19;
                                this.Listdata[i].BuyLToolTip = currentbulyrodsm.ToString() + "SM";
                            }
                            else if (currentbuly == 0 && currentbulyrodsm == 0 && currentbulyrodsl > 0)//ROD保護單SL
                            {
                                this.Listdata[i].BuyL = currentbulyrodsl.ToString() + "SL";
                                this.Listdata[i].BuyCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 3;
                                this.Listdata[i].Color_OrderBackBid = 3;
                                this.Listdata[i].Color_OrderFrontBid = 19;
                                this.Listdata[i].BuyLToolTip = currentbulyrodsl.ToString() + "SL";
                            }
                            else if (currentbuly == 0 && currentbulyrodsm == 0 && currentbulyrodsl == 0)//都沒有
                            {
                                // No working buy orders: a processing total is shown with suffix L
                                // and front colour 25, but without the hand cursor; otherwise the
                                // label and tooltip are cleared. The back colours written here are
                                // settled by the final step.
                                if (currentbuly_processing > 0)
                                {
                                    this.Listdata[i].BuyL = currentbuly_processing.ToString() + "L";
                                    this.Listdata[i].Color_OrderBack = 3;
                                    this.Listdata[i].Color_OrderBackBid = 3;
                                    this.Listdata[i].Color_OrderFrontBid = 25;
                                    this.Listdata[i].BuyLToolTip = currentbuly_processing.ToString() + "L";
                                }
                                else
                                {
                                    this.Listdata[i].Color_OrderFrontBid = 19;

                                    this.Listdata[i].BuyL = "";
                                    this.Listdata[i].BuyLToolTip = "";
                                }
                            }
                            else
                            {
                                // Two or more working totals non-zero: the label is their sum with
                                // suffix S, and the tooltip lists the parts. Example: L 2, SM 1,
                                // SL 0 gives "3S" and "2L + 1SM + 0SL".
                                this.Listdata[i].BuyL = (currentbulyrodsm + currentbuly + currentbulyrodsl).ToString() + "S";
                                this.Listdata[i].BuyCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 3;
                                this.Listdata[i].Color_OrderBackBid = 3;
                                this.Listdata[i].Color_OrderFrontBid = 19;
                                this.Listdata[i].BuyLToolTip = currentbuly.ToString() + "L + " + currentbulyrodsm.ToString() + "SM + " + currentbulyrodsl.ToString() + "SL";
                            }
                            // The sell side repeats the buy rules with back colour 1 and front
                            // colour 18. Because Color_OrderBack is shared, a row with working
                            // orders on both sides ends with the sell value 1.
                            if (currentselly > 0 && currentselly_rodsm == 0 && currentselly_rodsl == 0)//進場委託
                            {
                                this.Listdata[i].SellL = currentselly.ToString() + "L";
                                this.Listdata[i].SellCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 1;
                                this.Listdata[i].Color_OrderBackAsk = 1;
                                this.Listdata[i].Color_OrderFrontAsk = 18;
                                this.Listdata[i].SellLToolTip = currentselly.ToString() + "L";
                            }
                            else if (currentselly == 0 && currentselly_rodsm > 0 && currentselly_rodsl == 0)//ROD保護單SM
                            {
                                this.Listdata[i].SellL = currentselly_rodsm.ToString() + "SM";
                                this.Listdata[i].SellCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 1;
                                this.Listdata[i].Color_OrderBackAsk = 1;
                                this.Listdata[i].Color_OrderFrontAsk = 18;
                                this.Listdata[i].SellLToolTip = currentselly_rodsm.ToString() + "SM";
                            }
                            else if (currentselly == 0 && currentselly_rodsm == 0 && currentselly_rodsl > 0)//ROD保護單SL
                            {
                                this.Listdata[i].SellL = currentselly_rodsl.ToString() + "SL";
                                this.Listdata[i].SellCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 1;
                                this.Listdata[i].Color_OrderBackAsk = 1;
                                this.Listdata[i].Color_OrderFrontAsk = 18;
                                this.Listdata[i].SellLToolTip = currentselly_rodsl.ToString() + "SL";
                            }
                            else if (currentselly == 0 && currentselly_rodsm == 0 && currentselly_rodsl == 0)
                            {
                                // A processing-only sell quantity mirrors the buy case and is
                                // shown as L with front colour 25.
                                if (currentselly_processing > 0)
                                {
                                    this.Listdata[i].SellL = currentselly_processing.ToString() + "L";
                                    this.Listdata[i].Color_OrderBack = 1;
                                    this.Listdata[i].Color_OrderBackAsk = 1;
                                    this.Listdata[i].Color_OrderFrontAsk = 25;
                                    this.Listdata[i].SellLToolTip = currentselly_processing.ToString() + "L";
                                }
                                else
                                {
                                    this.Listdata[i].Color_OrderFrontAsk = 18;
                                    this.Listdata[i].SellL = "";
                                    this.Listdata[i].SellLToolTip = "";
                                }
                            }
                            else
                            {
                                // Mixed sell totals are summed under suffix S, and the tooltip
                                // lists the L, SM and SL parts.
                                this.Listdata[i].SellL = (currentselly_rodsm + currentselly + currentselly_rodsl).ToString() + "S";
                                this.Listdata[i].SellCursor = Cursors.Hand;
                                this.Listdata[i].Color_OrderBack = 1;
                                this.Listdata[i].Color_OrderBackAsk = 1;
                                this.Listdata[i].SellLToolTip = currentselly.ToString() + "L + " + currentselly_rodsm.ToString() + "SM + " + currentselly_rodsl.ToString() + "SL";
                            }
                            // The final step resets backgrounds only on sides with no working
                            // order, ignoring processing totals, so the 3 or 1 written above for
                            // processing-only rows is overwritten here. A row at tradingPrice gets
                            // 43, any other row 42. When both sides are empty, Color_OrderBack is
                            // reset too; a single empty side resets only its own cell colour and
                            // cursor. The both-empty case is tested first so that it is never
                            // caught by the one-sided branches.
                            if (currentbuly == 0 && currentselly == 0 && currentbulyrodsm == 0 && currentbulyrodsl == 0 && currentselly_rodsm == 0 && currentselly_rodsl == 0)
                            {
                                this.Listdata[i].BuyCursor = Cursors.Arrow;
                                this.Listdata[i].SellCursor = Cursors.Arrow;
                                if (pricelong == this.tradingPrice)
                                {
                                    this.Listdata[i].Color_OrderBack = 43;
                                    this.Listdata[i].Color_OrderBackBid = 43;
                                    this.Listdata[i].Color_OrderBackAsk = 43;
                                }
                                else
                                {
                                    this.Listdata[i].Color_OrderBack = 42;
                                    this.Listdata[i].Color_OrderBackBid = 42;
                                    this.Listdata[i].Color_OrderBackAsk = 42;
                                }
                            }
                            else if (currentbuly == 0 && currentbulyrodsm == 0 && currentbulyrodsl == 0)
                            {
                                this.Listdata[i].BuyCursor = Cursors.Arrow;
                                if (pricelong == this.tradingPrice)
                                {
                                    this.Listdata[i].Color_OrderBackBid = 43;
                                }
                                else
                                {
                                    this.Listdata[i].Color_OrderBackBid = 42;
                                }

                            }
                            else if (currentselly == 0 && currentselly_rodsm == 0 && currentselly_rodsl == 0)
                            {
                                this.Listdata[i].SellCursor = Cursors.Arrow;
                                if (pricelong == this.tradingPrice)
                                {
                                    this.Listdata[i].Color_OrderBackAsk = 43;
                                }
                                else
                                {
                                    this.Listdata[i].Color_OrderBackAsk = 42;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged; rows updated before the failure keep their new values.
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing for an empty symbol, a null QuoteAPI or a quote connection flag that is
        /// false.
        /// </summary>
        public void DoSubSymbol(string symbol)
        {
            try
            {
                if (symbol == "" || this.QuoteAPI == null || this.bQutoeApiConnect == false)
                {
                    return;
                }
                // BeginInvoke at ContextIdle queues the work to run later on the UI thread. The
                // method therefore returns before the subscription happens, and exceptions raised
                // inside the delegate are not caught by this try.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
                    // Besides subscribing through QuoteAPI, the queued work logs with this
                    // instance's hash code and sends a subscribe-request message naming the
                    // symbol.
                    TCoreAPI.Quote.SubSymbol(this.QuoteAPI, 1, symbol);
                    TCoreAPI.Logger.Debug(this, "[" + this.GetHashCode().ToString() + "] [DoSubSymbol] symbol=" + symbol.ToString());
                    I4Framework.Func.SendMessage(this, MessageType.訂閱商品請求, symbol, "DockTrader_WidgetStatistics");
                }));
                
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribes at once on the calling thread. Unlike DoSubSymbol it does not check
        /// bQutoeApiConnect, so it proceeds even when that flag is false.
        /// </summary>
        public void DoUnSubSymbol1(string symbol)
        {
            if (symbol == "" || this.QuoteAPI == null)
            {
                return;
            }
            try
            {
                TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, symbol);
                TCoreAPI.Logger.Debug(this, "[" + this.GetHashCode().ToString() + "] [DoUnSubSymbol1] symbol=" + symbol.ToString());
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //取消訂閱報價
        public void DoUnSubSymbol2(string symbol)
        {
            // Same check and unsubscribe as DoUnSubSymbol1; only the tag in the debug log differs.
            if (symbol == "" || this.QuoteAPI == null)
            {
                return;
            }
            try
            {
                TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, symbol);
                TCoreAPI.Logger.Debug(this, "[" + this.GetHashCode().ToString() + "] [DoUnSubSymbol2] symbol=" + symbol.ToString());
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary> 給報價10^10次方倍的Long型態的價位, 計算出往上調整幾檔後, 給出10^10次方倍的Long型態的價位 </summary>
        public long GetUpPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                // long.MinValue is passed back unchanged, skipping the tick steps.
                if (price == long.MinValue)
                {
                    return price;
                }
                // The scale is 10^10, so a long of 172500000000000 becomes 17250m. Decimal holds
                // this division exactly, so scaling back after no steps gives the same long.
                decimal decPrice = ((decimal)price / 10000000000m);
                //將LongPrice除以'10的10次方'後換為Decimal
                for (int i = 1; i <= jump; i++)
                {
                    // The sign is checked again on every step, so a price that reaches or crosses
                    // zero switches branch on the next jump. For a negative price, GetPriceByTick
                    // is called with the absolute value and direction -1 and the result is
                    // negated. If that call turns 1.5 into 1.45, then -1.5 becomes -1.45, one step
                    // toward zero.
                    if (decPrice >= 0) ////如果是大於或等於0的價位,調高一次就很正常做調高檔就是了
                    {
                        decPrice = TCoreAPI.Util.GetPriceByTick(symbol, decPrice, 1);
                    }
                    else if (decPrice < 0)//如果是負的，十元價位指令調高，實際上是要我調低
                    {
                        decPrice = TCoreAPI.Util.GetPriceByTick(symbol, decPrice * -1, -1)  * -1;
                    }
                }
                // The cast back to long truncates toward zero. A result too large for long throws
                // OverflowException, which is logged, and the input price is returned. A jump of
                // zero or less skips the loop and returns the price unchanged.
                return ((long)(decPrice * 10000000000m));
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return price;
        }

        /// <summary>
        /// Mirror of GetUpPrice: non-negative prices step with direction -1, while negative ones
        /// step their absolute value with +1 and are negated, so -1.5 moves away from zero.
        /// Starting at 0, the first step uses the non-negative branch; if it yields a negative
        /// value, later steps use the mirrored branch. Failures and long.MinValue return the input
        /// price.
        /// </summary>
        public long GetDownPrice(string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return price;
                }
                decimal decPrice = ((decimal)price / 10000000000m);
                //將LongPrice除以'10的10次方'後換為Decimal
                for (int i = 1; i <= jump; i++)
                {
                    if (decPrice >= 0) ////如果是大於或等於0的價位,調低一次就很正常做調低檔就是了
                    {
                        decPrice = TCoreAPI.Util.GetPriceByTick(symbol, decPrice, -1);
                    }
                    else if (decPrice < 0)//如果是負的，十元價位指令調低，實際上是要我調高
                    {
                        decPrice = TCoreAPI.Util.GetPriceByTick(symbol, decPrice * -1, 1) * -1;
                    }
                }
                return ((long)(decPrice * 10000000000m));
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return price;
        }
        #endregion


        #region 更新第一檔的Quote的背景顏色
        /// <summary>
        /// Sets the quote cell colours of each row. A bid cell is 12 only when its price is in
        /// BidPrice and equals bestBid; every other bid cell is 3. Ask cells likewise use 11 for
        /// bestAsk and 1 otherwise. The T columns end as 19 and 18 whatever the quotes are. Rows
        /// are matched by PriceLong, so these collections must hold prices in the same 10^10 scale.
        /// </summary>
        public void UpdateBidAskListColor()
        {
            // 更新五檔底色
            try
            {
                for (var i = 0; i < this.Listdata.Count() - 1; i++)
                {
                    // init color
                    this.Listdata[i].Color_Bid = -1;
                    this.Listdata[i].Color_Ask = -1;
                    this.Listdata[i].Color_TBid = -1;
                    this.Listdata[i].Color_TAsk = -1;
                    this.Listdata[i].Color_TBid = 19;
                    this.Listdata[i].Color_TAsk = 18;
                    long p = (this.Listdata[i].PriceLong);
                    // A row whose price equals bestBid but is not in BidPrice still gets 3, since
                    // bestBid is only tested inside the Contains branch.
                    if (this.BidPrice.Contains(p))
                    {
                        if (this.bestBid == p)
                        {
                            this.Listdata[i].Color_Bid = 12;
                        }
                        else
                        {
                            this.Listdata[i].Color_Bid = 3;
                        }
                    }
                    else
                    {
                        this.Listdata[i].Color_Bid = 3;//OrderBoxHorizonalWhite5
                    }
                    if (this.AskPrice.Contains(p))
                    {

                        if (this.bestAsk == p)
                        {
                            this.Listdata[i].Color_Ask = 11;
                        }
                        else
                        {
                            this.Listdata[i].Color_Ask = 1;
                        }
                    }
                    else
                    {
                        this.Listdata[i].Color_Ask = 1;
                    }
                    this.Listdata[i].Color_TAsk = 18;
                    this.Listdata[i].Color_TBid = 19;
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 滑鼠被按下的事件
        /// <summary>
        /// Buy-column clicks cancel buy orders at the clicked price. e.Handled is set after the
        /// try, so the click is marked handled even when the cancel failed, and route handlers that
        /// skip handled events ignore it.
        /// </summary>
        private void Grid_MouseLeftButtonDown_BuyReport(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.MouseLeftButtonDown_Report(sender, e, (int)OrderSide.Buy);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same as the buy handler, for the sell column, passing OrderSide.Sell.
        /// </summary>
        private void Grid_MouseLeftButtonDown_SellReport(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.MouseLeftButtonDown_Report(sender, e, (int)OrderSide.Sell);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Double click works only when the app property TWFlashOrder_EnableDoubleClickOrder is
        /// "1". Otherwise the return exits before e.Handled is set, so the event keeps routing. The
        /// side passed is 0, so only reports whose Side equals 0 are collected below.
        /// </summary>
        private void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (I4Framework.Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "").ToString() != "1")
                {
                    return;
                }
                this.MouseLeftButtonDown_Report(sender, e, 0);
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Cancels this account's orders of one side at the clicked price. The price string comes
        /// from the Tag of the Grid or DataGridCell that raised the event and must match the keys
        /// of reportMapbyPrice; a Tag of two spaces selects every price. All IDs are gathered
        /// first, then the confirmation setting is read once, then each ID is confirmed and
        /// cancelled in turn.
        /// </summary>
        private void MouseLeftButtonDown_Report(object sender, MouseButtonEventArgs e, int side)
        {
            try
            {
                string price = "";
                Grid currentitem = sender as Grid;
                if (currentitem == null)
                {
                    DataGridCell currentitem1 = sender as DataGridCell;
                    if (currentitem1.Tag != null)
                    {
                        price = currentitem1.Tag.ToString();
                    }
                }
                else
                {
                    if (currentitem.Tag != null)
                    {
                        price = currentitem.Tag.ToString();
                    }
                }
                SystemLogger(LogStatus.所有, this, "[" + GetHashCode() + "] [MouseLeftButtonDown_Report] Price = " + price.ToString());
                // The account key has the same "Account,BrokerID,symbol" form as in UpdateListQty.
                List<string> listAccount = new List<string>();
                listAccount.Add(this.SelectedAccount.Account + "," + this.SelectedAccount.BrokerID + "," + this.strSymbol);

                Dictionary<string, RPTExecutionReport> items = null;
                Dictionary<string, Dictionary<string, RPTExecutionReport>> map_price = null;
                List<string> removereportid = new List<string>();

                foreach (string strAccount in listAccount)
                {
                    // "All prices": the reports of every price are gathered for the cancels below.
                    if (reportMapbyPrice.TryGetValue(strAccount, out map_price) && price == "  ")
                    {
                        // ToList copies each dictionary's values, so the loops run over a fixed
                        // snapshot. In this all-prices branch every report of the side is taken,
                        // including ones whose ExecType is in execType_processing.
                        foreach (Dictionary<string, RPTExecutionReport> reportitem in map_price.Values.ToList())
                        {
                            DataGrid panel1 = sender as DataGrid;
                            Point p = e.GetPosition(panel1);
                            foreach (RPTExecutionReport o in reportitem.Values.ToList())
                            {
                                // The Contains check skips IDs already collected, so an ID seen
                                // twice is queued once. Sliced reports go to the front of the list
                                // and the rest to the back: visiting A (plain), B (SlicedType 2),
                                // C (plain) gives B, A, C. A SlicedType that does not parse counts
                                // as 0.
                                if (removereportid.Contains(o.ReportID) == false)
                                {
                                    SystemLogger(LogStatus.所有, this, "[" + GetHashCode() + "] [MouseLeftButtonDown_Report] ReportID=" + o.ReportID + " Group=" + o.Group);
                                    if (o.Side == side)
                                    {
                                        //刪除委託時先刪除Sliced(後面接的單子)
                                        int tempint = 0;
                                        int.TryParse(o.GetItemData("SlicedType"), out tempint);
                                        if (tempint > 0)
                                        {
                                            removereportid.Insert(0, o.ReportID);
                                        }
                                        else
                                        {
                                            removereportid.Add(o.ReportID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (reportMapbyPrice.TryGetValue(strAccount, out map_price) && map_price.TryGetValue(price, out items))
                    {
                        // For a single price, reports of the side are taken unless their ExecType
                        // appears in execType_processing, with the same duplicate check and
                        // sliced-first ordering.
                        foreach (RPTExecutionReport o in items.Values.ToList())
                        {
                            if (removereportid.Contains(o.ReportID) == false)
                            {
                                SystemLogger(LogStatus.所有, this, "[" + GetHashCode() + "] [MouseRightButtonDown_Report] ReportID=" + o.ReportID + " Group=" + o.Group);
                                if (o.Side == side && Array.IndexOf(execType_processing, o.ExecType) == -1)
                                {
                                    //刪除委託時先刪除Sliced(後面接的單子)
                                    int tempint = 0;
                                    int.TryParse(o.GetItemData("SlicedType"), out tempint);
                                    if (tempint > 0)
                                    {
                                        removereportid.Insert(0, o.ReportID);
                                    }
                                    else
                                    {
                                        removereportid.Add(o.ReportID);
                                    }
                                }
                            }
                        }
                    }
                }
                
                // The confirmation setting is read only when there is something to cancel.
                // GetPrivateProfileString reads key ShowChangeDeleteOrderMessage in section Common
                // of userSettingFilePath into a 16-character buffer. An absent or empty value
                // becomes "1", so confirmation is on unless the file holds another value.
                string remove_report_ok = "";
                if (removereportid.Count != 0)
                {
                    StringBuilder str = new StringBuilder(16);
                    GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", str, 16, userSettingFilePath);
                    if (str.Length == 0)
                    {
                        str.Append("1");
                    }
                    remove_report_ok = str.ToString();
                }

                // With confirmation on and the ID found in reportMap, one dialog is shown per
                // order, and a declined dialog skips only that order. An ID not in reportMap, or
                // any ID when confirmation is off, goes straight to CancelReport. Five orders at
                // one price therefore mean five dialogs.
                foreach (string ReportID in removereportid)
                {
                    //Do the delete of the orders
                    if (remove_report_ok == "1")
                    {
                        if(reportMap.ContainsKey(ReportID))
                        {
                            //取得下單的內容
                            RPTExecutionReport renew = new RPTExecutionReport();
                            reportMap.TryGetValue(ReportID, out renew);
                            // These strings are passed to AddData for the side-dependent rows and,
                            // through strBtnBS, to the button. Sides other than 1 and 2 keep
                            // "Data" and "N".
                            string visibilityBuy = "Data";
                            string visibilitySell = "N";
                            string buysell = "";
                            // The display price is replaced by market text for order types 1, 20,
                            // 22 and 3, so those dialogs show no numeric price.
                            string strPrice = TCoreAPI.Util.ConvertToDisplay(strSymbol, renew.Price);
                            if (renew.Side == 1)//Order Buy
                            {
                                visibilityBuy = "Buy";
                                visibilitySell = "B";
                                buysell = I4Framework.Func.GetResource("TWFlashOrderStop.s081", "Buy").ToString();
                            }
                            else if (renew.Side == 2)//Order Sell
                            {
                                visibilityBuy = "Sell";
                                visibilitySell = "S";
                                buysell = I4Framework.Func.GetResource("TWFlashOrderStop.s082", "Sell").ToString();
                            }
                            // PositionEffect values other than 0, 1 and 4 leave the open/close row
                            // empty.
                            string strpositionEffect = "";
                            if (renew.PositionEffect == 0)//0 is Open Position
                            {
                                strpositionEffect = I4Framework.Func.GetResource("TWFlashOrderStop.k028", "Open Position").ToString();
                            }
                            else if (renew.PositionEffect == 1)//1 is Close Position
                            {
                                strpositionEffect = I4Framework.Func.GetResource("TWFlashOrderStop.k029", "Close Position").ToString();
                            }
                            else if (renew.PositionEffect == 4)//4 is Auto
                            {
                                strpositionEffect = I4Framework.Func.GetResource("TWFlashOrderStop.k030", "Auto").ToString();
                            }

                            // OrderType values outside 1, 2, 3, 4, 20 and 22 leave the type text
                            // empty, so the Type row reads, for example, " / ROD".
                            string strOrderType = "";
                            if (renew.OrderType == 1 || renew.OrderType == 20 || renew.OrderType == 22)
                            {
                                strOrderType = I4Framework.Func.GetResource("TWFlashOrderStop.s17", "Market Order").ToString();
                                strPrice = I4Framework.Func.GetResource("TWFlashOrderStop.s17", "Market").ToString();
                            }
                            else if (renew.OrderType == 2)
                            {
                                strOrderType = I4Framework.Func.GetResource("TWFlashOrderStop.s18", "Limit Order").ToString();
                            }
                            else if (renew.OrderType == 3)
                            {
                                strOrderType = I4Framework.Func.GetResource("TWFlashOrderStop.s19", "Stop Market Order").ToString();
                                strPrice = I4Framework.Func.GetResource("TWFlashOrderStop.s17", "Market Order").ToString();
                            }
                            else if (renew.OrderType == 4)
                            {
                                strOrderType = I4Framework.Func.GetResource("TWFlashOrderStop.s20", "Stop Limit Order").ToString();
                            }


                            // TimeInForce values outside 1 to 3 show the literal "none".
                            string  strTimeInForce = "none";
                            if (renew.TimeInForce == 1)  
                            {
                                strTimeInForce = I4Framework.Func.GetResource("TWFlashOrderStop.s21", "ROD").ToString();
                            }
                            else if (renew.TimeInForce == 2)  
                            {
                                strTimeInForce = I4Framework.Func.GetResource("TWFlashOrderStop.s22", "IOC").ToString();
                            }
                            else if (renew.TimeInForce == 3)  
                            {
                                strTimeInForce = I4Framework.Func.GetResource("TWFlashOrderStop.s23", "FOK").ToString();
                            }
                            // The dialog is owned by the window that hosts this control, so it
                            // stays in front of that window while modal.
                            OrderConfirmWindow dialog = new OrderConfirmWindow
                            {
                                Owner = Window.GetWindow(this),
                                SubTitle = I4Framework.Func.GetResource("TWFlashOrderStop.s26", "Cancel Order").ToString()
                            };
                            //增加檢查標題
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s04", "Contracts").ToString(), this.symbolName, "Header", "Header", "Data", "Data");
                            // Account and exchange come from the report itself, while the broker
                            // name comes from the selected account.
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s05", "Account").ToString(), renew.Account, "Header", "Header", "Data", "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s06", "Broker").ToString(), this.SelectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s07", "Exchange").ToString(), renew.Exchange, "Header", "Header", "Data", "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s08", "BuySell").ToString(), buysell, "Header", "Header", visibilityBuy, "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s09", "OpenClose").ToString(), strpositionEffect, "Header", "Header", visibilityBuy, "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s10", "Type").ToString(), strOrderType + " / " + strTimeInForce, "Header", "Header", visibilityBuy, "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s11", "Price").ToString(), strPrice, "Header", "Header", "Data", "Data");
                            dialog.AddData(I4Framework.Func.GetResource("TWFlashOrderStop.s13", "Qty").ToString(), renew.OrderQty.ToString(), "Header", "Header", "Data", "Data");
                            dialog.strBtnBS = visibilitySell;
                            double tempdouble = 0;
                            // ButtonFontSize defaults to "24"; a value that does not parse leaves
                            // the font size at 0.
                            double.TryParse(I4Framework.Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out tempdouble);
                            dialog.dbBtnFontsize = tempdouble;
                            dialog.SetButtonText(I4Framework.Func.GetResource("TWFlashOrderStop.s27", "CancelOrder").ToString(), I4Framework.Func.GetResource("TWFlashOrderStop.s28", "Cancel").ToString());
                            dialog.RecalculateLayout();
                            //設定OrderConfirmWindow的標題和內文後，再執行
                            if (!dialog.ShowDialog().GetValueOrDefault())
                            {
                                // ShowDialog returns null or false when closed without confirming;
                                // GetValueOrDefault maps both to false, so that order is left in
                                // place.
                                continue;
                            }
                        }
                    }
                    // Reached for every ID not skipped above, whether or not a dialog was shown.
                    SystemLogger(LogStatus.所有, this, "[" + GetHashCode() + "] [CancelOrder] do CancelReport reportID=" + ReportID);
                    this.CancelReport(ReportID);
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the cancel through TradeAPI and reports failures. With no TradeAPI, ret stays 0
        /// and nothing is shown. A negative return selects a resource key from its value, so -5
        /// gives "OrderError.k-5". The message dialog appears only when that resource has text;
        /// codes without one are only logged.
        /// </summary>
        public void CancelReport(string reportID)
        {
            try
            {
                Int32 ret = 0;
                if (this.TradeAPI != null)
                {
                    ret = this.TradeAPI.CancelOrder(reportID, "");// 刪單
                    SystemLogger(LogStatus.所有, this, "[" + GetHashCode() + "] [CancelReport] reportID=" + reportID + " return=" + ret.ToString());
                }
                if (ret < 0)
                {
                    string errormessage = I4Framework.Func.GetResource("OrderError.k" + ret.ToString(), "").ToString();
                    if (errormessage != "")
                    {
                        // The modal message shows a single centred OK button, with the checkbox
                        // and the No button collapsed.
                        new DialogWindow(false)
                        {
                            Owner = Window.GetWindow(this),
                            txtBlock1 = { Text = errormessage },
                            checkBox = { Visibility = Visibility.Collapsed },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0, -15, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Center },
                            ShowInTaskbar = true
                        }.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion

        #region 報價委託按鈕及右鍵的處理程式
        /// <summary>
        /// Right clicks on either order column call ToLastPrice; these handlers do not set
        /// e.Handled.
        /// </summary>
        private  void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            this.ToLastPrice();
        }
        private  void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            this.ToLastPrice();
        }
        /// <summary>
        /// Marks the button-up as handled, matching the press handlers, so route handlers that skip
        /// handled events ignore it.
        /// </summary>
        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.定型化訊息, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #endregion




    }
}
