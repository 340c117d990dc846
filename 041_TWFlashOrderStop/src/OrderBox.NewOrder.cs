/*
 * Handles the order ticket's hover feedback and one-click order placement. Mouse handlers on the
 * report grid and on myDataGrid record the hovered price and side, and enlarge the rows that share
 * the hovered price. The buy and sell buttons both call NewOrder. NewOrder takes quantity and
 * position effect from the UI or its arguments, picks the order type and time in force from the
 * broker's order-type matrix, storing the parsed matrix in dict_orderTypeMatrix, and routes the
 * order by symbol prefix. NewOrderStock builds a stock order pack, turns stops already reached by
 * tradingPrice into limits, sends it through TradeAPI and shows rejections in a dialog.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TCTradeWrapperAPILib;
using TCoreAPI;

namespace TWFlashOrderStop
{
    public partial class OrderBox : UserControl
    {

        /// <summary>
        /// Records what the pointer hovers over in the report grid: the grid's Tag goes into
        /// strRpWinPrice as text, and nRpSide is set from the text color of the TextBlock inside
        /// the grid's first child Viewbox. A sender that is not a Grid, or a first child that is
        /// not a Viewbox, throws and is only logged. strRpWinPrice is written before the color
        /// check, so a missing TextBlock or Foreground updates the price but leaves nRpSide at its
        /// previous value.
        /// </summary>
        private void grid_report_buy_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                // An untagged grid changes neither field.
                if (grid.Tag == null)
                {
                    return;
                }

                this.strRpWinPrice = grid.Tag.ToString();


                // 紅色字體 1 
                // 灰色字體 0
                // 綠色字體 2
                TextBlock tb = (grid.Children[0] as Viewbox).Child as TextBlock;

                if (tb != null && tb.Foreground != null)
                {
                    // The comparison uses the brush's ARGB string, so any color other than the two
                    // listed, including near shades, maps to 0.
                    if (tb.Foreground.ToString() == "#FFD0492D")
                    {
                        this.nRpSide = 1;
                    }
                    else if (tb.Foreground.ToString() == "#FF68AC4E")
                    {
                        this.nRpSide = 2;
                    }
                    else
                    {
                        this.nRpSide = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Undoes the hover effect of myDataGrid_MouseMove when the pointer leaves the grid.
        /// istglLock is cleared only while the lock image shows the unlock style, mirroring the set
        /// in MouseMove, so a locked state is left alone.
        /// </summary>
        private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {



                if (this.m_imgLockBtn != null && this.m_imgLockBtn.Style == Func.GetResource("UnLockImageStyle", "") as Style)
                {
                    istglLock = false;
                }

                if (Listdata == null)
                {
                    return;
                }

                // The bound is Count() - 1, so indexes 0 through Count-2 are reset and the final
                // entry keeps whatever weight and size it had.
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {

                    Listdata[i].Font_Weight = FontWeights.Normal;
                    Listdata[i].Font_Size = m_fontSize;

                }
            }
            catch (Exception s)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { s.Message + Environment.NewLine + s.StackTrace });
            }
        }

        /// <summary>
        /// Enlarges every row whose price equals the price of the row under the pointer to 3 points
        /// above m_fontSize, and sets all other priced rows back to m_fontSize. For example, with
        /// m_fontSize 12, hovering a row at price "101" gives size 15 to each entry with Price
        /// "101" and 12 to the rest.
        /// </summary>
        private void myDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {

                // While the lock image shows the unlock style, hovering sets istglLock, and
                // MouseLeave clears it again.
                if (this.m_imgLockBtn != null && this.m_imgLockBtn.Style == Func.GetResource("UnLockImageStyle", "") as Style)
                {
                    istglLock = true;
                }


                // The hit test uses the pointer position relative to myDataGrid. If it lands
                // outside any row, for example on a header or an empty area, nothing changes.
                var row = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(this.myDataGrid));
                if (row == null)
                {
                    return;
                }


                // A row whose DataContext is not a QuoteData makes s null, and the next line then
                // throws; the exception is only logged.
                QuoteData s = row.DataContext as QuoteData;

                if (s.Price == null)
                {
                    return;
                }

                // Same bound as in MouseLeave, so the last entry is not visited. Entries with an
                // empty price are skipped and keep their current size.
                for (int i = 0; i < Listdata.Count() - 1; i++)
                {
                    if (Listdata[i].Price == "")
                    {
                        continue;
                    }

                    if (Listdata[i].Price == s.Price)
                    {
                        Listdata[i].Font_Weight = FontWeights.Normal;
                        Listdata[i].Font_Size = m_fontSize + 3;

                    }
                    else
                    {
                        Listdata[i].Font_Weight = FontWeights.Normal;
                        Listdata[i].Font_Size = m_fontSize;
                    }

                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// One-click buy: order type 1 (market) and side 1. Quantity, position effect and price are
        /// left to NewOrder's defaults, so the quantity comes from textBox_qty.
        /// </summary>
        private void btn_BuyOne_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[" + GetHashCode() + "] [btn_BuyOne_Click] 1 " });

                NewOrder(1, 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// One-click sell: same as the buy button but with side 2.
        /// </summary>
        private void btn_SellOne_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[" + GetHashCode() + "] [btn_SellOne_Click] 1 " });

                NewOrder(1, 2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Resolves everything an order needs and routes it. Qty -1 means read textBox_qty, and
        /// positionEffect -1 means read the PositionEffectCom selection. Order type and time in
        /// force are settled from the broker's order-type matrix, then the order goes to
        /// NewOrderStock or NewOrderFutureOption by symbol prefix. With bBomb, btn_Bomb stays
        /// disabled while the order is sent and, after a success, for 10 seconds more.
        /// </summary>
        private void NewOrder(int OrderType, int side, string price = "0", int Qty = -1, int positionEffect = -1, bool bBomb = false)
        {
            try
            {
                // Without a selected account, or with a blank display name or an empty
                // account-plus-broker text, no order is attempted.
                if (SelectedAccount == null)
                {
                    return;
                }

                if (SelectedAccount.AccountDisplay == "" || SelectedAccount.Account + SelectedAccount.BrokerID == "")
                {
                    return;
                }

                // Defaults are quantity 1, time in force 1 (ROD) and position effect 4; each may
                // be replaced below.
                int qty = 1;
                int TimeInForce = 1;//ROD
                string strTimeInForce = "";
                int PositionEffect = 4;


                // If the text does not parse, TryParse leaves qty at 0, and the method quits
                // unless an explicit Qty was passed, which replaces it on the next step. Text that
                // parses to 0 or a negative number is not rejected here, but the qty > 0 check
                // further down stops the send.
                if (!int.TryParse(textBox_qty.Text, out qty))
                {

                    if (Qty == -1)
                    {
                        return;
                    }

                }

                if (Qty != -1)
                {
                    qty = Qty;
                }
                // An explicit positionEffect wins over the combo box. Otherwise the selected
                // ComboBoxItem's Tag must hold an integer; a null Tag or non-numeric text throws
                // and abandons the whole order through the outer catch. With nothing selected, the
                // default 4 stays.
                if (positionEffect != -1)
                {
                    PositionEffect = positionEffect;
                }
                else
                {
                    var item = PositionEffectCom.SelectedItem as ComboBoxItem;
                    if (item != null)
                    {
                        PositionEffect = Convert.ToInt32(item.Tag.ToString());
                    }
                }

                if (OrderType == 2 || OrderType == 3 || OrderType == 4)// 限價
                {
                    // The time in force is the first of ROD, IOC, FOK that the order-type matrix
                    // allows for this kind (LIMIT, STOP, STPLMT).
                    string kind = OrderType == 2 ? "LIMIT:" : OrderType == 3 ? "STOP:" : "STPLMT:";
                    // The matrix text is upper-cased and split on ';', and the first segment
                    // starting with kind is taken. A null TradeAPI or no matching segment yields
                    // an empty string rather than null.
                    string allowed = (TradeAPI == null ? "" : TradeAPI.GetOrderTypeMatrix(SelectedAccount.BrokerID, SelectedAccount.Account, strSymbol, 0).ToUpper().Split(';').FirstOrDefault(t => t.StartsWith(kind))) ?? "";
                    // Example: with matrix "MARKET:IOC;LIMIT:IOC,ROD" and OrderType 2, allowed is
                    // "LIMIT:IOC,ROD", the part after the colon splits into IOC and ROD, and ROD
                    // wins because it comes first in the fixed list. With an empty allowed,
                    // IndexOf gives -1, Substring(0) is empty, nothing matches and the result is
                    // "".
                    strTimeInForce = new[] { "ROD", "IOC", "FOK" }.FirstOrDefault(t => allowed.Substring(allowed.IndexOf(':') + 1).Split(',').Contains(t)) ?? "";
                    // A matched name maps to 1, 2 or 3. An empty strTimeInForce hits no case and
                    // leaves the ROD default.
                    switch (strTimeInForce)
                    {
                        case "ROD":
                            TimeInForce = 1;
                            break;
                        case "IOC":
                            TimeInForce = 2;
                            break;
                        case "FOK":
                            TimeInForce = 3;
                            break;
                    }
                }
                else if (OrderType == 1)// 市價
                {


                    // Unlike the limit branch, a market order is dropped entirely when TradeAPI is
                    // null.
                    if (TradeAPI == null)
                    {
                        return;
                    }

                    // Matrix query 0 returns "TYPE:TIF,TIF;..." segments. Each type is stored with
                    // its allowed time-in-force list. The dictionary is cleared first, so only
                    // the current symbol's keys are present.
                    string mac = TradeAPI.GetOrderTypeMatrix(SelectedAccount.BrokerID, SelectedAccount.Account, strSymbol, 0).ToUpper();
                    this.dict_orderTypeMatrix.Clear();

                    foreach (var rtn in mac.Split(';'))
                    {
                        if (rtn == "")
                        {
                            continue;
                        }

                        // Each segment must contain a colon; a segment without one makes rtn2[1]
                        // throw, and the outer catch abandons the order. A repeated type name
                        // overwrites the earlier list.
                        string[] rtn2 = rtn.Split(':');

                        List<string> timeList = rtn2[1].Split(',').ToList();
                        this.dict_orderTypeMatrix[rtn2[0]] = timeList;
                    }


                    // Plain MARKET is preferred. Only when it is absent does the order switch to
                    // 5LVLMKT (type 22), then to BST (type 20). For example, "5LVLMKT:IOC;BST:ROD"
                    // sends type 22 with TimeInForce 2. If none of the three is listed, OrderType
                    // stays 1 with TimeInForce 1.
                    if (this.dict_orderTypeMatrix.ContainsKey("MARKET"))
                    {
                        List<string> list = this.dict_orderTypeMatrix["MARKET"];

                        if (list.Contains("ROD"))
                        {
                            TimeInForce = 1;
                        }
                        else if (list.Contains("IOC"))
                        {
                            TimeInForce = 2;
                        }
                            else if (list.Contains("FOK"))
                        {
                            TimeInForce = 3;
                        }

                    }
                    else if (this.dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                    {
                        OrderType = 22;

                        List<string> list = this.dict_orderTypeMatrix["5LVLMKT"];
                        if (list.Contains("ROD"))
                        {
                            TimeInForce = 1;
                        }
                        else if (list.Contains("IOC"))
                        {
                            TimeInForce = 2;
                        }
                        else if (list.Contains("FOK"))
                        {
                            TimeInForce = 3;
                        }
                    }
                    else if (this.dict_orderTypeMatrix.ContainsKey("BST"))
                    {
                        OrderType = 20;
                        List<string> list = this.dict_orderTypeMatrix["BST"];

                        if (list.Contains("ROD"))
                        {
                            TimeInForce = 1;
                        }
                        else if (list.Contains("IOC"))
                        {
                            TimeInForce = 2;
                        }
                        else if (list.Contains("FOK"))
                        {
                            TimeInForce = 3;
                        }
                    }
                }
                else if (OrderType == 25)
                {
                    // Order type 25 reuses the market branch's matrix parsing but keeps its type
                    // number. Only the MWP entry's list picks the time in force; without an MWP
                    // entry, TimeInForce stays 1.
                    if (TradeAPI == null)
                    {
                        return;
                    }

                    string mac = TradeAPI.GetOrderTypeMatrix(SelectedAccount.BrokerID, SelectedAccount.Account, strSymbol, 0).ToUpper();
                    this.dict_orderTypeMatrix.Clear();

                    foreach (var rtn in mac.Split(';'))
                    {
                        if (rtn == "")
                        {
                            continue;
                        }

                        string[] rtn2 = rtn.Split(':');

                        List<string> timeList = rtn2[1].Split(',').ToList();
                        this.dict_orderTypeMatrix[rtn2[0]] = timeList;
                    }


                    if (this.dict_orderTypeMatrix.ContainsKey("MWP"))
                    {
                        List<string> list = this.dict_orderTypeMatrix["MWP"];

                        if (list.Contains("ROD"))
                        {
                            TimeInForce = 1;
                        }
                        else if (list.Contains("IOC"))
                        {
                            TimeInForce = 2;
                        }
                        else if (list.Contains("FOK"))
                        {
                            TimeInForce = 3;
                        }

                    }

                   
                }

                // strTimeInForce is filled only on the type 2, 3 and 4 path. For market and type
                // 25 orders the logged value is empty, even though TimeInForce was set.
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[" + GetHashCode() + "] NewOrder Symbol" + strSymbol + " OrderType=" + OrderType + " side=" + side + " price=" + price + " timeinforce=" + strTimeInForce.ToString() });

                // A non-positive quantity ends the call silently here, after all the matrix
                // lookups.
                if (qty > 0)
                {
                    // btn_Bomb is disabled before the send, so it raises no further clicks while
                    // the order is placed.
                    if (bBomb)
                    {
                        btn_Bomb.IsEnabled = false;
                    }

                    bool ret = false;
                    // Stock symbols go to NewOrderStock, and futures and options go to
                    // NewOrderFutureOption together with PositionEffect. Any other prefix sends
                    // nothing and ret stays false, which re-enables btn_Bomb at once.
                    if (strSymbol.StartsWith("TC.S."))
                    {
                        ret = NewOrderStock(qty, side, OrderType, TimeInForce, price, 0);
                    }
                    else if (strSymbol.StartsWith("TC.F.") || strSymbol.StartsWith("TC.O."))
                    {
                        ret = NewOrderFutureOption(qty, side, PositionEffect, OrderType, TimeInForce, price, 0);
                    }

                    if (bBomb)
                    {
                        if (ret)
                        {
                            // The 10-second wait runs on a separate thread so the UI thread is not
                            // blocked. The re-enable is posted back through Dispatcher because WPF
                            // controls may only be changed on the thread that owns them.
                            new Thread(() =>
                            {
                                try
                                {
                                    Thread.Sleep(10000);
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            btn_Bomb.IsEnabled = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }

                            }).Start();

                        }
                        else
                        {
                            btn_Bomb.IsEnabled = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }


        /// <summary>
        /// Builds a NOPStock order for strSymbol and the selected account and sends it with
        /// TradeAPI.NewOrder2, returning true only for a non-negative result. Entered prices pass
        /// through Util.ConvertToTrade before going into the pack. Validation failures, a declined
        /// market dialog, exceptions and negative results all give false; a negative result also
        /// shows a modal error dialog.
        /// </summary>
        public bool NewOrderStock(int qty, int side, int OrderType, int TimeInForce, string price = "0", int Synthetic = 0)
        {
            try
            {
                // Captured before the order is built, so the trace line records when the order was
                // started.
                DateTime dtPGOrderTime = DateTime.Now;

                string BrokerID = SelectedAccount.BrokerID as string;
                string account = SelectedAccount.Account as string;

                string brokerno = SelectedAccount.BrokerID as string;
                string brokenrname = SelectedAccount.BrokerName as string;
                string exchangecode = SelectedAccount.OrderExchange as string;


                // An empty symbol, a non-positive quantity, or an empty account or broker ID
                // returns false without contacting TradeAPI.
                if (strSymbol == string.Empty || qty <= 0)
                {
                    return false;
                }

                if (account == "" || BrokerID == "")
                {
                    return false;
                }

                if (TradeAPI != null)
                {
                    strSymbol.Split('.');

                    try
                    {
                        NOPStock newOrdStockPack = new NOPStock();

                        newOrdStockPack.Symbol = strSymbol;
                        newOrdStockPack.BrokerID = brokerno;
                        newOrdStockPack.Account = account;
                        newOrdStockPack.OrderQty = qty;
                        // The three user keys carry the member ID, this instance's strGuid behind
                        // a fixed prefix, and a fixed tag.
                        newOrdStockPack.UserKey1 = Member.MemberID;
                        newOrdStockPack.UserKey2 = "TWFlashOrderStop" + this.strGuid;
                        newOrdStockPack.UserKey3 = "OrderTicket";
                        newOrdStockPack.Side = Convert.ToInt32(side);
                        newOrdStockPack.OrderType = Convert.ToInt32(OrderType);
                        newOrdStockPack.TimeInForce = (TimeInForce);

                        // Order types 10 and 11 are always flagged synthetic; any other type is
                        // flagged only when the caller passes Synthetic 1.
                        if (newOrdStockPack.OrderType == 10 || newOrdStockPack.OrderType == 11 || Synthetic == 1)
                        {
                            newOrdStockPack.Synthetic = (1);
                        }

                        // A buy stop whose converted price is at or below tradingPrice, or a sell
                        // stop at or above it, is sent as a limit at that price instead. For
                        // example, a buy stop at 100 with tradingPrice 101 becomes a limit buy at
                        // 100. Assigning the local OrderType makes the switch below take the limit
                        // case. On the buy side, a MinValue tradingPrice already makes the
                        // comparison false for any higher price.
                        if (OrderType == 3 || OrderType == 4)
                        {
                            if (side == 1)
                            {
                                if (Util.ConvertToTrade(strSymbol, price) <= this.tradingPrice)
                                {
                                    newOrdStockPack.OrderType = (OrderType = 2);
                                }
                            }
                            else
                            {
                                if (this.tradingPrice != Int64.MinValue && Util.ConvertToTrade(strSymbol, price) >= this.tradingPrice)
                                {
                                    newOrdStockPack.OrderType = (OrderType = 2);

                                }
                            }
                        }

                        // Types with no case here, such as 20, 22 and 25 passed from NewOrder, are
                        // sent without any price set by this method.
                        switch (OrderType)
                        {
                            case 1:

                                newOrdStockPack.Price = ("0");

                                // The matrix is queried again with mode 6 and the answer compared
                                // with "FALSE". Only in that case does the dialog from
                                // Util.ShowDialogMessage appear.
                                string canMkt = TradeAPI.GetOrderTypeMatrix(newOrdStockPack.BrokerID, newOrdStockPack.Account, newOrdStockPack.Symbol, 6).ToUpper();
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[" + GetHashCode() + "] CanMarket=" + canMkt });

                                if (canMkt.ToUpper() == "FALSE")
                                {
                                    string symboname = Util.GetSymbolName(newOrdStockPack.Symbol);

                                        Window w = Util.ShowDialogMessage(1, symboname, Window.GetWindow(this));
                                        // Only an explicit false DialogResult cancels the order;
                                        // true or null lets it go on at market.
                                        if (w.DialogResult == false)
                                        {
                                            return false;
                                        }
                                }

                                break;
                            case 2:
                                // Limit: the entered price, converted, is sent as text.
                                newOrdStockPack.Price = (Util.ConvertToTrade(strSymbol, price).ToString());
                                break;
                            case 3:
                                // Stop market: there is no limit price, and the entered price
                                // becomes the stop price.
                                newOrdStockPack.Price = ("0");
                                newOrdStockPack.StopPrice = (Util.ConvertToTrade(strSymbol, price).ToString());
                                break;
                            case 4:

                                // Stop limit: the entered price is the stop price, and the limit
                                // price is moved away from it by the tick count in textBox_Tick,
                                // via GetUpPrice for buys and GetDownPrice for sells. A
                                // non-numeric tick box makes int.Parse throw, so the inner catch
                                // logs it and false is returned. A side other than 1 or 2 leaves
                                // both prices unset.
                                long iStopPrice = long.Parse(Util.ConvertToTrade(strSymbol, price).ToString());
                                if (side == 1)
                                {
                                    iStopPrice = GetUpPrice(strSymbol, iStopPrice, int.Parse(textBox_Tick.Text));
                                    newOrdStockPack.StopPrice = (Util.ConvertToTrade(strSymbol, price).ToString());
                                    newOrdStockPack.Price = (iStopPrice.ToString());
                                }
                                else if (side == 2)
                                {
                                    iStopPrice = GetDownPrice(strSymbol, iStopPrice, int.Parse(textBox_Tick.Text));
                                    newOrdStockPack.StopPrice = (Util.ConvertToTrade(strSymbol, price).ToString());
                                    newOrdStockPack.Price = (iStopPrice.ToString());
                                }
                                break;
                        }

                        int nRet = TradeAPI.NewOrder2(8, newOrdStockPack);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[" + GetHashCode() + "] [New Order] ret=" + nRet.ToString() + " ●[Symbol]" + newOrdStockPack.Symbol + " ●[BrokerID]" + newOrdStockPack.BrokerID + " ●[Account]" + newOrdStockPack.Account + " ●[OrderQty]" + newOrdStockPack.OrderQty + " ●[UserKey1]" + newOrdStockPack.UserKey1 + " ●[UserKey2]" + newOrdStockPack.UserKey2 + " ●[UserKey3]" + newOrdStockPack.UserKey3 + " ●[Side]" + newOrdStockPack.Side + " ●[OrderType]" + newOrdStockPack.OrderType + " ●[TimeInForce]" + newOrdStockPack.TimeInForce + " ●[Price]" + newOrdStockPack.Price + " ●[StopPrice]" + newOrdStockPack.StopPrice + " ●[ExtCommands]" + newOrdStockPack.ExtCommands + " ●[Synthetic]" + newOrdStockPack.Synthetic + " ●[OrderTime]" + dtPGOrderTime.ToString() + " ●[TradingPrice]" + this.tradingPrice.ToString()  });


                        // A negative result is turned into text by Util.GetNewOrderErrorMsg,
                        // logged, and shown in a modal DialogWindow with a single centred OK
                        // button before returning false. Zero or above counts as success.
                        if (nRet < 0)
                        {
                            string strError = Util.GetNewOrderErrorMsg(nRet);
                            Func.SystemLogger(Define.LogStatus.TRACE, "forderbox", new string[] { "[" + GetHashCode() + "] [New Order] ret=" + nRet.ToString() + " error message=" + strError });

                            DialogWindow dw = new DialogWindow(false);
                            dw.Owner = Window.GetWindow(this);
                            dw.txtBlock1.Text = strError;
                            dw.checkBox.Visibility = Visibility.Collapsed;
                            dw.btn_no.Visibility = Visibility.Collapsed;
                            dw.btn_ok.Margin = new Thickness(0, -15, 0, 0);
                            dw.btn_ok.HorizontalAlignment = HorizontalAlignment.Center;
                            dw.ShowInTaskbar = true;
                            dw.ShowDialog();
                            return false;
                        }

                        return true;


                    }
                    catch (Exception ex)
                    {
                        // Exceptions while building or sending the pack are logged here and fall
                        // through to the final false.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }





                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }


            // Reached when TradeAPI is null or after any caught exception.
            return false;
        }
    }
}
