/*
 * Handles mouse interaction on a price ladder and sends quick orders for the selected account.
 * Hovering a price cell records its price and side, hovering a grid row enlarges every row with
 * the same price, and a right click on either side calls ToLastPrice. The buy and sell buttons
 * call NewOrder, which queues work on the dispatcher. That work reads quantity and position effect
 * from the UI, asks TradeAPI's order-type matrix for a time-in-force and possibly a substitute
 * market type, then sends the order to the stock or futures/options builder by symbol prefix. Both
 * builders read SelectedAccount, strSymbol and TradeAPI at call time, and most handlers catch and
 * log exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCTradeWrapperAPILib;
using TCoreAPI;
using I4Framework;
using I4Framework.Utilities;
using TWFlashOrderStop;
using DialogWindow = TCoreAPI.DialogWindow;

namespace TWFlashOrder
{
    public partial class OrderBox : UserControl, IDisposable
    {
        /// <summary>
        /// Query selector passed to GetOrderTypeMatrix when the reply is parsed as
        /// semicolon-separated "TYPE:TIF,TIF" entries, as NewOrder does.
        /// </summary>
        private const int MatrixQueryOrderTypes = 0;
        /// <summary>
        /// Query selector whose reply both order builders upper-case and compare with "FALSE"
        /// before sending a market order.
        /// </summary>
        private const int MatrixQueryCanMarket = 6;
        /// <summary>
        /// Order type value that makes both order builders set param.Synthetic to 1, even when the
        /// Synthetic argument is 0.
        /// </summary>
        private const int SyntheticBestLimitOrderType = 10;
        /// <summary>
        /// Order type value that makes both order builders set param.Synthetic to 1, the same as
        /// SyntheticBestLimitOrderType.
        /// </summary>
        private const int SyntheticFiveLevelsOrderType = 11;

        #region Bid Ask
        /// <summary>
        /// Records the hovered sell-side cell. The Grid's Tag holds the price text, which is stored
        /// in strRpWinPrice. The inner TextBlock's foreground picks nRpSide: 1 for one color, 2 for
        /// the other, 0 for any other brush. A Tag of null leaves both fields as they were. A
        /// sender that is not a Grid throws, and the catch logs it.
        /// </summary>
        private void grid_report_sell_L_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // The cast gives null for a non-Grid sender, so the Tag access throws and the
                // catch below logs it.
                Grid grid = sender as Grid;
                if (grid.Tag == null)
                    return;
                strRpWinPrice = grid.Tag.ToString();

                // Expects the Grid's first child to be a Viewbox wrapping a TextBlock. If the
                // Viewbox holds something else, textblock is null and nRpSide keeps its previous
                // value.
                TextBlock textblock = ((grid.Children[0] as Viewbox).Child as TextBlock);
                if (textblock != null && textblock.Foreground != null)
                {
                    // The side is read from the brush's string form, so the XAML brushes must
                    // match these exact ARGB strings.
                    if (textblock.Foreground.ToString() == "#FFD0492D")
                        nRpSide = 1;
                    else if (textblock.Foreground.ToString() == "#FF68AC4E")
                        nRpSide = 2;
                    else
                        nRpSide = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A right button press on the bid side only calls ToLastPrice and does not mark the event
        /// handled.
        /// </summary>
        private void Grid_PreviewMouseRightButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            ToLastPrice();
        }
        private void Grid_PreviewMouseRightButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            ToLastPrice();
        }

        /// <summary>
        /// Marking the leave event handled stops it from reaching ancestor elements, such as the
        /// DataGrid's own MouseLeave handler.
        /// </summary>
        private void grid_report_buy_L_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void grid_report_sell_L_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Marks the left button release handled so it does not bubble to parent elements. The
        /// try/catch only guards the assignment.
        /// </summary>
        private void grid_report_buy_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_report_sell_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of grid_report_sell_L_MouseMove for the buy side. It uses the same Tag-to-price
        /// and foreground-to-side mapping, so both sides write the same two fields.
        /// </summary>
        private void grid_report_buy_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid.Tag == null)
                    return;
                strRpWinPrice = grid.Tag.ToString();

                TextBlock textblock = ((grid.Children[0] as Viewbox).Child as TextBlock);
                if (textblock != null && textblock.Foreground != null)
                {
                    if (textblock.Foreground.ToString() == "#FFD0492D")
                        nRpSide = 1;
                    else if (textblock.Foreground.ToString() == "#FF68AC4E")
                        nRpSide = 2;
                    else
                        nRpSide = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Inside Function

        /// <summary>
        /// Undoes the hover state when the pointer leaves the grid. istglLock is cleared only while
        /// the lock image has the UnLockImageStyle resource. That compares Style references, so a
        /// style copy that is equal but distinct does not match. Rows in the loop go back to normal
        /// weight and m_fontSize.
        /// </summary>
        private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_imgLockBtn != null)
                {
                    if (m_imgLockBtn.Style == Func.GetResource("UnLockImageStyle", "") as Style)
                        istglLock = false;
                }
                if (Listdata != null)
                {
                    for (int i = 0; (Listdata.Count() - 1) > i; i++)
                    {
                        Listdata[i].Font_Weight = System.Windows.FontWeights.Normal;
                        Listdata[i].Font_Size = m_fontSize;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on every pointer move over the grid. It sets istglLock while the lock image is
        /// unlocked, finds the DataGridRow under the pointer, and enlarges every row whose Price
        /// equals the hovered row's Price. For example, with m_fontSize 12 the matching rows become
        /// 15 and the others return to 12.
        /// </summary>
        private void myDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_imgLockBtn != null)
                {
                    if (m_imgLockBtn.Style == Func.GetResource("UnLockImageStyle", "") as Style)
                        istglLock = true;
                }

                System.Windows.Controls.DataGridRow dataGridRow = TreeHelper.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(myDataGrid));
                // No row lies under the pointer, for example over the header, so the font sizes
                // stay as set by the previous move.
                if (dataGridRow == null) return;
                QuoteData data = dataGridRow.DataContext as QuoteData;
                if (data.Price == null) return;
                for (int i = 0; (Listdata.Count() - 1) > i; i++)
                {
                    // Rows with an empty price are skipped and keep whatever size they already
                    // have.
                    if (Listdata[i].Price == "")
                        continue;
                    if (Listdata[i].Price == data.Price)
                    {
                        Listdata[i].Font_Weight = System.Windows.FontWeights.Normal;
                        Listdata[i].Font_Size = m_fontSize + 3;
                    }
                    else
                    {
                        Listdata[i].Font_Weight = System.Windows.FontWeights.Normal;
                        Listdata[i].Font_Size = m_fontSize;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region New Order
        /// <summary>
        /// Quick buy: side 1 with type MARKET. NewOrder may replace MARKET with a five-level or
        /// best-limit type, depending on the symbol's order-type matrix.
        /// </summary>
        private void btn_BuyOne_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INF, this, "[btn_BuyOne_Click] 1 ");
                NewOrder((int)TCTradeWrapperAPILib.ORDER_TYPE.MARKET, 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Quick sell: side 2 with type MARKET. It follows the same matrix-based type substitution
        /// as btn_BuyOne_Click.
        /// </summary>
        private void btn_SellOne_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INF, this, "[btn_SellOne_Click] 1 ");
                NewOrder((int)TCTradeWrapperAPILib.ORDER_TYPE.MARKET, 2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds and routes a new order asynchronously. The body is queued with
        /// Dispatcher.BeginInvoke, so it runs later on the UI thread and the caller gets nothing
        /// back. Qty and positionEffect of -1 mean "take them from textBox_qty and
        /// PositionEffectCom". price is only used as text and is converted later by the builders.
        /// </summary>
        private void NewOrder(int OrderType, int side, string price = "0", int Qty = -1, int positionEffect = -1)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                try
                {
                    if (SelectedAccount == null)
                        return;
                    // An account with an empty display text, or whose account and broker ID are
                    // both empty, sends nothing.
                    if (SelectedAccount.AccountDisplay == "" || SelectedAccount.Account + SelectedAccount.BrokerID == "")
                        return;

                    int qty = 1;
                    int TimeInForce = 1;
                    string strtimeinforce = "";

                    int PositionEffect = (int)POSITIONEFFECT.AUTO; // 期/選
                    // If the quantity box does not parse and no Qty was given, the order is
                    // dropped. A Qty argument overrides the box. For example, text "abc" with Qty
                    // 5 gives qty 5, and text "abc" with Qty -1 returns.
                    if (!(int.TryParse(textBox_qty.Text, out qty)) && Qty == -1)
                        return;
                    if (Qty != -1)
                        qty = Qty;

                    if (positionEffect != -1)
                        PositionEffect = positionEffect;
                    else
                    {
                        // PositionEffectCom items carry the numeric position-effect code in Tag.
                        // With no selection, the AUTO default stays.
                        ComboBoxItem cbi_pe = PositionEffectCom.SelectedItem as ComboBoxItem;
                        if (cbi_pe != null)
                            PositionEffect = Convert.ToInt32(cbi_pe.Tag.ToString());
                    }

                    // A LIMIT order takes the first of ROD, IOC, FOK the order-type matrix allows
                    // for it.
                    if (OrderType == (int)TCTradeWrapperAPILib.ORDER_TYPE.LIMIT)
                    {
                        // Example: the reply "MARKET:ROD;LIMIT:IOC,ROD" yields allowed =
                        // "LIMIT:IOC,ROD". If there is no LIMIT entry or TradeAPI is null, allowed
                        // is "". IndexOf then returns -1, Substring(0) is "", and no time-in-force
                        // matches.
                        string allowed = (TradeAPI == null ? "" : TradeAPI.GetOrderTypeMatrix(SelectedAccount.BrokerID, SelectedAccount.Account, strSymbol, MatrixQueryOrderTypes).ToUpper().Split(';').FirstOrDefault(t => t.StartsWith("LIMIT:"))) ?? "";
                        // The candidate order decides, not the matrix order. "IOC,ROD" still picks
                        // ROD. When nothing matches, strtimeinforce stays "" and TimeInForce keeps
                        // its initial 1.
                        strtimeinforce = new[] { "ROD", "IOC", "FOK" }.FirstOrDefault(t => allowed.Substring(allowed.IndexOf(':') + 1).Split(',').Contains(t)) ?? "";
                        switch (strtimeinforce)
                        {
                            case "ROD":
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_ROD;
                                break;
                            case "IOC":
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_IOC;
                                break;
                            case "FOK":
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_FOK;
                                break;
                        }
                    }
                    else if (OrderType == (int)TCTradeWrapperAPILib.ORDER_TYPE.MARKET)
                    {
                        // Market orders need the matrix to pick a type, so without TradeAPI
                        // nothing is sent.
                        if (TradeAPI == null) return;
                        dict_orderTypeMatrix.Clear();
                        // The reply is upper-cased so the key lookups below ("MARKET", "5LVLMKT",
                        // "BST") and the ROD/IOC/FOK checks match whatever the case of the reply.
                        string gettor_ordertypes = TradeAPI.GetOrderTypeMatrix(SelectedAccount.BrokerID, SelectedAccount.Account,
                                                    strSymbol, MatrixQueryOrderTypes).ToUpper();
                        string[] strs_OT_TIF = gettor_ordertypes.Split(';');
                        foreach (string ot_tif in strs_OT_TIF)
                        {
                            if (ot_tif != "")
                            {
                                // An entry without ':' makes ott_tif[1] throw. The outer catch
                                // logs it and no order is sent.
                                string[] ott_tif = ot_tif.Split(':');
                                List<string> temp_tif = ott_tif[1].Split(',').ToList<string>();
                                // Entries are written into the shared dictionary by type name. It
                                // is cleared before the query, so only the current symbol's types
                                // are present.
                                dict_orderTypeMatrix[ott_tif[0]] = temp_tif;
                            }
                        }
                        // Type preference is MARKET first, then 5LVLMKT, then BST. Only the first
                        // present key is used. Example: "5LVLMKT:IOC;BST:ROD" gives
                        // FIVE_LEVELS_MARKET with IOC. With none present, OrderType stays MARKET
                        // and TimeInForce stays 1.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> TIF = dict_orderTypeMatrix["MARKET"];
                            if (TIF.Contains("ROD"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_ROD;
                            else if (TIF.Contains("IOC"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_IOC;
                            else if (TIF.Contains("FOK"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_FOK;
                        }
                        else if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                        {
                            OrderType = (int)TCTradeWrapperAPILib.ORDER_TYPE.FIVE_LEVELS_MARKET;
                            List<string> TIF = dict_orderTypeMatrix["5LVLMKT"];
                            if (TIF.Contains("ROD"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_ROD;
                            else if (TIF.Contains("IOC"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_IOC;
                            else if (TIF.Contains("FOK"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_FOK;
                        }
                        else if (dict_orderTypeMatrix.ContainsKey("BST"))
                        {
                            OrderType = (int)TCTradeWrapperAPILib.ORDER_TYPE.BEST_LIMIT;
                            List<string> TIF = dict_orderTypeMatrix["BST"];
                            if (TIF.Contains("ROD"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_ROD;
                            else if (TIF.Contains("IOC"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_IOC;
                            else if (TIF.Contains("FOK"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_FOK;
                        }
                    }
                    else if (OrderType == (int)TCTradeWrapperAPILib.ORDER_TYPE.MWP)
                    {
                        // The MWP branch queries and parses the matrix the same way but never
                        // changes OrderType; it only picks ROD, IOC or FOK from the MWP entry.
                        if (TradeAPI == null) return;
                        dict_orderTypeMatrix.Clear();
                        string gettor_ordertypes = TradeAPI.GetOrderTypeMatrix(SelectedAccount.BrokerID, SelectedAccount.Account,
                                                    strSymbol, MatrixQueryOrderTypes).ToUpper();
                        string[] strs_OT_TIF = gettor_ordertypes.Split(';');
                        foreach (string ot_tif in strs_OT_TIF)
                        {
                            if (ot_tif != "")
                            {
                                string[] ott_tif = ot_tif.Split(':');
                                List<string> temp_tif = ott_tif[1].Split(',').ToList<string>();
                                dict_orderTypeMatrix[ott_tif[0]] = temp_tif;
                            }
                        }
                        if (dict_orderTypeMatrix.ContainsKey("MWP"))
                        {
                            List<string> TIF = dict_orderTypeMatrix["MWP"];
                            if (TIF.Contains("ROD"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_ROD;
                            else if (TIF.Contains("IOC"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_IOC;
                            else if (TIF.Contains("FOK"))
                                TimeInForce = (int)TIME_IN_FORCE.TIMEINFORCE_FOK;
                        }
                    }

                    // strtimeinforce is only set in the LIMIT branch, so market and MWP orders log
                    // an empty timeinforce even when TimeInForce was chosen.
                    Func.SystemLogger(Define.LogStatus.INF, this, "NewOrder Symbol" + strSymbol + " OrderType=" + OrderType.ToString() + " side=" + side.ToString() + " price=" + price + " timeinforce=" + strtimeinforce.ToString());

                    // Routing is by symbol prefix. Symbols starting with neither "TC.S." nor
                    // "TC.F."/"TC.O." are logged above but never sent.
                    if (qty > 0)
                    {
                        if (strSymbol.StartsWith("TC.S."))
                        {
                            NewOrderStock(qty, side, OrderType, TimeInForce, price);
                        }
                        else if (strSymbol.StartsWith("TC.F.") || strSymbol.StartsWith("TC.O."))
                        {
                            NewOrderFutureOption(qty, side, PositionEffect, OrderType, TimeInForce, price);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }), null);
        }

        /// <summary>
        /// Public entry that sends a stock order for SelectedAccount and strSymbol. It needs a
        /// non-null SelectedAccount; a null account throws and is logged by the outer catch. It
        /// returns silently on an empty symbol, a non-positive qty, an empty account or broker ID,
        /// or a null TradeAPI. A negative result from NewOrder2 opens a modal error dialog.
        /// </summary>
        public void NewOrderStock(int qty, int side, int OrderType, int TimeInForce, string price = "0", int Synthetic = 0)
        {
            try
            {
                string _BrokerID = SelectedAccount.BrokerID;
                string _Account = SelectedAccount.Account;

                string _Symbol = strSymbol;
                string _BrokerIDMerge = SelectedAccount.BrokerID;

                string _BrokerName = SelectedAccount.BrokerName;
                string _Exchange = SelectedAccount.OrderExchange;


                if (_Symbol == string.Empty || qty <= 0) return;

                if (_Account == "" || _BrokerID == "")
                {
                    return;
                }

                if (TradeAPI != null)
                {

                    string[] symbolListArray = _Symbol.Split('.');
                    try
                    {
                        NOPStock param = new NOPStock();

                        param.Symbol = _Symbol;
                        param.BrokerID = _BrokerIDMerge;
                        param.Account = _Account;

                        param.OrderQty = qty;
                        param.UserKey1 = TCoreAPI.Member.MemberID;
                        // UserKey2 carries this control's strGuid, so orders sent by different
                        // OrderBox instances carry different keys.
                        param.UserKey2 = "TWFlashOrder" + strGuid;
                        param.UserKey3 = "OrderTicket";

                        param.Side = Convert.ToInt32(side);
                        param.OrderType = Convert.ToInt32(OrderType);
                        param.TimeInForce = TimeInForce;
                        // Synthetic is forced to 1 for the two synthetic order type values, or
                        // when the caller asks for it. Otherwise the NOPStock default is kept.
                        if (param.OrderType == SyntheticBestLimitOrderType || param.OrderType == SyntheticFiveLevelsOrderType || Synthetic == 1)
                            param.Synthetic = 1;

                        // The switch tests the OrderType argument, which equals param.OrderType.
                        // Types other than MARKET and LIMIT keep the Price that NOPStock starts
                        // with.
                        switch (OrderType)
                        {
                            case (int)ORDER_TYPE.MARKET:
                                param.Price = "0";
                                string canMarketorder = TradeAPI.GetOrderTypeMatrix(param.BrokerID, param.Account, param.Symbol, MatrixQueryCanMarket).ToUpper();
                                Func.SystemLogger(Define.LogStatus.INF, this, "CanMarket=" + canMarketorder);
                                // When the matrix reports that market orders are not enabled, a
                                // dialog is shown. The order is abandoned only when DialogResult
                                // is exactly false; true or null continues to submission.
                                if (canMarketorder.ToUpper() == "FALSE")
                                {
                                    string symbol_name = TCoreAPI.Util.GetSymbolName(param.Symbol);
                                    System.Windows.Window message = TCoreAPI.Util.ShowDialogMessage((int)TCoreAPI.DIALOG_STATUS.MARKETORDER_NOT_ENABLE, symbol_name, Window.GetWindow(this));
                                    if (message.DialogResult == false)
                                        return;
                                }
                                break;
                            case (int)ORDER_TYPE.LIMIT:
                                // The price text is converted to the trade format for strSymbol.
                                // The form of the converted value comes from ConvertToTrade.
                                param.Price = TCoreAPI.Util.ConvertToTrade(strSymbol, price).ToString();
                                break;
                            default:
                                break;
                        }

                        int res = TradeAPI.NewOrder2((int)TRADE_API_ID.TC_NEW_STOCK_ORDER, param);
                        Func.SystemLogger(Define.LogStatus.INF, this, "[New Order] ret=" + res +
                            " ●[Symbol]" + param.Symbol.ToString() + " ●[BrokerID]" + param.BrokerID.ToString() +
                            " ●[Account]" + param.Account.ToString() + " ●[OrderQty]" + param.OrderQty.ToString() +
                            " ●[UserKey1]" + param.UserKey1.ToString() + " ●[UserKey2]" + param.UserKey2.ToString() +
                            " ●[UserKey3]" + param.UserKey3.ToString() + " ●[Side]" + param.Side.ToString() +
                            " ●[OrderType]" + param.OrderType.ToString() + " ●[TimeInForce]" + param.TimeInForce.ToString() +
                            " ●[Price]" + param.Price.ToString() + " ●[StopPrice]" + param.StopPrice.ToString() +
                            " ●[ExtCommands]" + param.ExtCommands.ToString() + " ●[Synthetic]" + param.Synthetic.ToString());

                        // Failure is signalled by a negative result. The message comes from the
                        // result code, and the dialog is owned by the application main window, not
                        // by this control's window.
                        if (res < 0)
                        {
                            string strMsg = TCoreAPI.Util.GetNewOrderErrorMsg(res);
                            Func.SystemLogger(Define.LogStatus.INF, "forderbox", "[New Order] ret=" + res + " error message=" + strMsg);

                            DialogWindow NewClient = new DialogWindow(false);

                            NewClient.Owner = System.Windows.Application.Current.MainWindow;
                            NewClient.txtBlock1.Text = strMsg;
                            NewClient.checkBox.Visibility = Visibility.Collapsed;
                            NewClient.btn_no.Visibility = Visibility.Collapsed;
                            // Only the OK button stays visible. It is pulled up and centered to
                            // fill the space left by the hidden checkbox and No button.
                            NewClient.btn_ok.Margin = new Thickness(0, -15, 0, 0);
                            NewClient.btn_ok.HorizontalAlignment = HorizontalAlignment.Center;
                            NewClient.ShowDialog();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Public entry that sends a futures or options order. It has the same guards and
        /// MARKET/LIMIT price handling as NewOrderStock and also sets position effect and
        /// day-trade. Unless the user setting turns it off, it shows a modal confirmation listing
        /// the order fields before sending through the trade controller with the account's server
        /// key. Cancelling the confirmation sends nothing, and failures are logged only.
        /// </summary>
        public void NewOrderFutureOption(int qty, int side, int PositionEffect, int OrderType, int TimeInForce, string price = "0", int Synthetic = 0)
        {
            try
            {
                string _BrokerID = SelectedAccount.BrokerID;
                string _Account = SelectedAccount.Account;

                string _Symbol = strSymbol;
                string _BrokerIDMerge = SelectedAccount.BrokerID;

                string _BrokerName = SelectedAccount.BrokerName;
                string _Exchange = SelectedAccount.OrderExchange;

                if (_Symbol == string.Empty || qty <= 0) return;

                if (_Account == "" || _BrokerID == "")
                {
                    return;
                }

                if (TradeAPI != null)
                {

                    string[] symbolListArray = _Symbol.Split('.');
                    try
                    {
                        NOPFutOpt param = new NOPFutOpt();

                        param.Symbol = _Symbol;
                        param.BrokerID = _BrokerIDMerge;
                        param.Account = _Account;

                        param.OrderQty = qty;
                        param.UserKey1 = TCoreAPI.Member.MemberID;
                        param.UserKey2 = "TWFlashOrder" + strGuid;
                        param.UserKey3 = "OrderTicket";


                        param.Side = Convert.ToInt32(side);
                        param.PositionEffect = Convert.ToInt32(PositionEffect);
                        param.OrderType = Convert.ToInt32(OrderType);

                        if (param.OrderType == SyntheticBestLimitOrderType || param.OrderType == SyntheticFiveLevelsOrderType || Synthetic == 1)
                            param.Synthetic = 1;
                        param.TimeInForce = TimeInForce;
                        // Day-trade is requested only when the toggle is both checked and visible;
                        // a checked but hidden toggle sends 0.
                        if (tglbtn_daytrade.IsChecked == true && tglbtn_daytrade.Visibility == Visibility.Visible)
                        {
                            param.DayTrade = 1;
                        }
                        else
                        {
                            param.DayTrade = 0;
                        }
                        switch (OrderType)
                        {
                            case (int)ORDER_TYPE.MARKET:
                                param.Price = "0";
                                string canMarketorder = TradeAPI.GetOrderTypeMatrix(param.BrokerID, param.Account, param.Symbol, MatrixQueryCanMarket).ToUpper();
                                Func.SystemLogger(Define.LogStatus.INF, this, "CanMarket=" + canMarketorder);
                                if (canMarketorder.ToUpper() == "FALSE")
                                {
                                    string symbol_name = TCoreAPI.Util.GetSymbolName(param.Symbol);
                                    System.Windows.Window message = TCoreAPI.Util.ShowDialogMessage((int)TCoreAPI.DIALOG_STATUS.MARKETORDER_NOT_ENABLE, symbol_name, Window.GetWindow(this));
                                    if (message.DialogResult == false)
                                        return;
                                }
                                break;
                            case (int)ORDER_TYPE.LIMIT:
                                param.Price = TCoreAPI.Util.ConvertToTrade(strSymbol, price).ToString();
                                break;
                            default:
                                break;
                        }
                        // These locals only feed the confirmation dialog. QtyValue is shown in the
                        // Price row and starts as the raw price text. strSide and strSign start at
                        // neutral values that a side of 1 or 2 replaces.
                        string strSide = "Data", strSign = "N", SideValue = "", QtyValue = price, TypeValue = "", TIFValue = "none", PositionValue = "";
                        if (param.Side == 1)
                        {
                            strSide = "Buy";
                            strSign = "B";
                            SideValue = ((object)Func.GetResource("TWFlashOrder.s081", "Buy")).ToString();
                        }
                        else if (param.Side == 2)
                        {
                            strSide = "Sell";
                            strSign = "S";
                            SideValue = ((object)Func.GetResource("TWFlashOrder.s082", "Sell")).ToString();
                        }
                        // Only position-effect codes 0, 1 and 4 get a label; any other code leaves
                        // the row blank.
                        if (param.PositionEffect == 0)
                            PositionValue = ((object)Func.GetResource("TWFlashOrder.k028", "Open Position")).ToString();
                        else if (param.PositionEffect == 1)
                            PositionValue = ((object)Func.GetResource("TWFlashOrder.k029", "Close Position")).ToString();
                        else if (param.PositionEffect == 4)
                            PositionValue = ((object)Func.GetResource("TWFlashOrder.k030", "Auto")).ToString();
                        // The three market-style types share one label and show the market text in
                        // the Price row instead of a number. LIMIT keeps the raw price text.
                        if (param.OrderType == (int)ORDER_TYPE.MARKET || param.OrderType == (int)ORDER_TYPE.BEST_LIMIT || param.OrderType == (int)ORDER_TYPE.FIVE_LEVELS_MARKET)
                        {
                            TypeValue = ((object)Func.GetResource("TWFlashOrder.s17", "Market Order")).ToString();
                            QtyValue = ((object)Func.GetResource("TWFlashOrder.s17", "Market")).ToString();
                        }
                        else if (param.OrderType == (int)ORDER_TYPE.LIMIT)
                        {
                            TypeValue = ((object)Func.GetResource("TWFlashOrder.s18", "Limit Order")).ToString();
                        }
                        else if (param.OrderType == (int)ORDER_TYPE.MWP)
                        {
                            TypeValue = ((object)Func.GetResource("TWFlashOrder.s19", "MWP")).ToString();
                            QtyValue = ((object)Func.GetResource("TWFlashOrder.s19", "MWP")).ToString();
                        }
                        if (param.TimeInForce == (int)TIME_IN_FORCE.TIMEINFORCE_ROD)
                        {
                            TIFValue = ((object)Func.GetResource("TWFlashOrder.s20", "ROD")).ToString();
                        }
                        else if (param.TimeInForce == (int)TIME_IN_FORCE.TIMEINFORCE_IOC)
                        {
                            TIFValue = ((object)Func.GetResource("TWFlashOrder.s21", "IOC")).ToString();
                        }
                        else if (param.TimeInForce == (int)TIME_IN_FORCE.TIMEINFORCE_FOK)
                        {
                            TIFValue = ((object)Func.GetResource("TWFlashOrder.s22", "FOK")).ToString();
                        }
                        StringBuilder resulttext = new StringBuilder(16);
                        // Reads the ShowChangeDeleteOrderMessage flag from the [Common] section of
                        // the user settings INI file into a 16-character buffer. A missing key
                        // gives "" and is treated as "1", so confirmation is on by default. Any
                        // value other than "1" skips the dialog.
                        GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", resulttext, 16, userSettingFilePath);
                        if (resulttext.Length == 0)
                            resulttext.Append("1");

                        if (resulttext.ToString() == "1")
                        {
                            OrderConfirmWindow NewClient = new OrderConfirmWindow();
                            NewClient.SubTitle = ((object)Func.GetResource("TWFlashOrder.s01", "Confirm Order")).ToString();

                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s04", "Contracts")).ToString(), symbolName, "Header", "Header", "Data", "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s05", "Account")).ToString(), SelectedAccount.Account, "Header", "Header", "Data", "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s06", "Broker")).ToString(), SelectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s07", "Exchange")).ToString(), exchange, "Header", "Header", "Data", "Data");
                            // The side-dependent rows pass strSide ("Buy", "Sell" or "Data") where
                            // the other rows pass "Data", so their styling follows the side.
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s08", "BuySell")).ToString(), SideValue, "Header", "Header", strSide, "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s09", "OpenClose")).ToString(), PositionValue, "Header", "Header", strSide, "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s10", "Type")).ToString(), TypeValue + "/" + TIFValue, "Header", "Header", strSide, "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s11", "Price")).ToString(), QtyValue, "Header", "Header", "Data", "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s13", "Qty")).ToString(), param.OrderQty.ToString(), "Header", "Header", "Data", "Data");
                            NewClient.AddData(((object)Func.GetResource("TWFlashOrder.s14", "DayTrade")).ToString(), param.DayTrade == 1 ? ((object)Func.GetResource("TWFlashOrder.s23", "Yes")).ToString() : ((object)Func.GetResource("TWFlashOrder.s24", "No")).ToString(), "Header", "Header", "Data", "Data");
                            NewClient.strBtnBS = strSign;

                            double fontsize = 0.0;
                            // A font size setting that does not parse leaves fontsize at 0.0,
                            // which is what the dialog receives.
                            double.TryParse(((object)Func.GetAppCommonProperty("ButtonFontSize", "24")).ToString(), out fontsize);
                            NewClient.dbBtnFontsize = fontsize;
                            // The session row is added only for TWF futures and options symbols,
                            // and only when both the quote-status and trade-time maps hold the
                            // symbol. Otherwise the gap is logged and the dialog opens without
                            // that row.
                            if (param.Symbol.Contains("TC.F.TWF") || param.Symbol.Contains("TC.O.TWF"))
                            {
                                if (SymboltoQuoteStatus.ContainsKey(param.Symbol) && SymboltoTradeTime.ContainsKey(param.Symbol))
                                {
                                    string strTimes = SymboltoTradeTime[param.Symbol];
                                    string[] times_arry = strTimes.Split(';');
                                    string QuoteStatus = SymboltoQuoteStatus[param.Symbol];
                                    string[] QuoteStates_arry = QuoteStatus.Split(';');
                                    Func.SystemLogger(Define.LogStatus.INF, this, "strTimes = " + strTimes + ", QuoteStatus = " + QuoteStatus);
                                    string status;
                                    string hr = "";
                                    // The quote status is "first;code", and the trade times are
                                    // "range;range" with each range "start~end". Example: times
                                    // "A~B;C~D" with code "10" or "11" give hr = first + " D". Any
                                    // other non-"0" code gives first + " B". Code "0" gives an
                                    // empty status and the first field alone.
                                    hr = QuoteStates_arry[0];
                                    if (QuoteStates_arry[1] == "0")
                                        status = "";
                                    else if (QuoteStates_arry[1] == "10" || QuoteStates_arry[1] == "11")
                                    {
                                        status = ((object)Func.GetResource("BraroVan.OrderBox.s26", "盤後")).ToString();
                                        string[] splithr = times_arry[1].Split('~');
                                        hr = hr + " " + splithr[1];
                                    }
                                    else
                                    {
                                        status = ((object)Func.GetResource("BraroVan.OrderBox.s25", "一般")).ToString();
                                        string[] splithr = times_arry[0].Split('~');
                                        hr = hr + " " + splithr[1];
                                    }

                                    string HourValue = status + "(" + hr + ")";
                                    NewClient.AddData(((object)Func.GetResource("BraroVan.OrderBox.s23", "盤別")).ToString(), HourValue, "Header", "Header", "Data", "Data");
                                }
                                else
                                    Func.SystemLogger(Define.LogStatus.INF, this, "SymboltoQuoteStatus Or SymboltoTradeTime not contain symbol : " + param.Symbol);
                            }
                            // RecalculateLayout runs after all rows are added. A result of false
                            // or null from ShowDialog cancels the order.
                            NewClient.RecalculateLayout();
                            if (!NewClient.ShowDialog().GetValueOrDefault())
                            {
                                return;
                            }
                        }
                        // The return value of the controller's NewOrder2 is not checked here, so a
                        // rejected order gives no dialog, unlike NewOrderStock.
                        TWTradeController.TWTradeController.NewOrder2(TradeAPI, (int)TRADE_API_ID.TC_NEW_FUTOPT_ORDER, param, SelectedAccount.ServerKeyForIceCream);

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, "", ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "MainControl", ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Del Function
        /// <summary>
        /// Any change of account selection reloads account-dependent data through
        /// AccountChangeNSetData. Exceptions are logged and do not reach WPF.
        /// </summary>
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                AccountChangeNSetData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

    }
}
