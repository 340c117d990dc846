/*
 * Builds and sends an order as a NOPFutOpt, refreshes the selected account's position summary when
 * the account combo box changes, cancels working orders by side, and starts or reconnects the
 * quote and trade APIs. NewOrderFutureOption reads SelectedAccount, strSymbol and tradingPrice,
 * may turn a stop into a limit, and fills the order. It can then show an OrderConfirmWindow before
 * handing the order to TWTradeController.NewOrder2. AccountChangeNSetData copies an accountMap
 * entry into SelectedAccount, derives summary quantities from positionbyAccount and queues
 * ReportUpdate. CancelOrder gathers report IDs from reportMapbyPrice for CancelReport, and the
 * three cancel buttons call it after a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using I4Framework;
using static I4Framework.Define;
using TCTradeWrapperAPILib;
using TCoreAPI;
using TWTradeController;
using System.Xml.Serialization;

namespace TWFlashOrderStop
{
    public partial class OrderBox : UserControl, IDisposable
    {
        /// <summary>
        /// Returns true only once the order has been passed to NewOrder2. It returns false for an
        /// empty symbol, a quantity of zero or less, an empty account or broker ID, a null
        /// TradeAPI, a declined market-order prompt or a cancelled confirmation window. It also
        /// returns false after any exception, which is logged. price is a string converted per
        /// symbol by Util.ConvertToTrade, and side, PositionEffect, OrderType and TimeInForce are
        /// compared against the TC_ enum values.
        /// </summary>
        public bool NewOrderFutureOption(int qty, int side, int PositionEffect, int OrderType, int TimeInForce,string price = "0", int Synthetic = 0)
        {
            var GlobalTime1 = DateTime.Now;
            try
            {
                var BrokerID = SelectedAccount.BrokerID;
                var Account = SelectedAccount.Account;
                var brokerId = SelectedAccount.BrokerID;
                // The broker name.
                var brokerName = SelectedAccount.BrokerName;

                // The exchange.
                var exchange = SelectedAccount.OrderExchange;

                // A blank symbol or a non-positive quantity is rejected before anything is built;
                // for example qty 0 returns false with no dialog and no log line.
                if (strSymbol == string.Empty || qty <= 0) return false;
                if (Account == "" || BrokerID == "")
                {
                    return false;
                }

                // With no TradeAPI the method skips to the final return false without logging
                // anything.
                if (TradeAPI != null)
                {
                    var splt = strSymbol.Split('.');
                    
                    try
                    {
                        // Each call builds a fresh NOPFutOpt; only the fields set below, plus
                        // Price and StopPrice in the switch, are filled by this method.
                        NOPFutOpt newOrder = new NOPFutOpt();
                        newOrder.Symbol = strSymbol;
                        newOrder.BrokerID = brokerId;
                        newOrder.Account = Account;
                        newOrder.OrderQty = qty;
                        newOrder.UserKey1 = Member.MemberID;
                        // UserKey1 to UserKey3 carry the member ID, a fixed prefix joined with
                        // strGuid, and a fixed label.
                        newOrder.UserKey2 = "TWFlashOrderStop" + strGuid;
                        newOrder.UserKey3 = "OrderTicket";
                        newOrder.Side = Convert.ToInt32(side);
                        newOrder.PositionEffect = Convert.ToInt32(PositionEffect);
                        newOrder.OrderType = Convert.ToInt32(OrderType);
                        // Synthetic is set to 1 when the order type is 10 or 11 or the caller
                        // passes Synthetic 1; otherwise this method leaves the field as the new
                        // NOPFutOpt had it.
                        if (newOrder.OrderType == 10 || newOrder.OrderType == 11 || Synthetic == 1)
                        {
                            newOrder.Synthetic = 1;
                        }
                        newOrder.TimeInForce = TimeInForce;
                        // Day trade is flagged only when the toggle is both checked and visible,
                        // so a hidden but checked toggle still sends DayTrade 0.
                        if (tglbtn_daytrade.IsChecked == true && tglbtn_daytrade.Visibility == Visibility.Visible)
                        {
                            newOrder.DayTrade = 1;
                        }
                        else
                        {
                            newOrder.DayTrade = 0;
                        }
                        // A stop order whose stop price has already been reached becomes a limit order.
                        if (OrderType == (int)TCTradeWrapperAPILib.TC_OrderType.OT_StopMarket || OrderType == (int)TCTradeWrapperAPILib.TC_OrderType.OT_StopLimit)
                        {
                            // 買,最高價~最新價
                            if (side == 1) //買
                            {
                                // A buy stop becomes a limit when its converted price is at or
                                // below the last trade price. Example: a converted price of 18000
                                // with tradingPrice 18010 gives 18000 <= 18010, so the order goes
                                // out as a limit at 18000; with tradingPrice 17990 it stays a
                                // stop. Both newOrder.OrderType and the OrderType parameter are
                                // overwritten, so the switch below takes the limit branch.
                                if (Util.ConvertToTrade(strSymbol, price) <= tradingPrice)
                                {
                                    //停損單改為限價
                                    newOrder.OrderType = OrderType = (int)TCTradeWrapperAPILib.TC_OrderType.OT_Limit;
                                }
                            }
                            // 賣,最低價~最新價
                            else
                            {
                                // A sell stop whose price is at or above the last trade price
                                // becomes a limit order. While tradingPrice is Int64.MinValue
                                // (no trade yet), the order stays a stop.
                                if (tradingPrice != Int64.MinValue && Util.ConvertToTrade(strSymbol, price) >= tradingPrice)
                                {
                                    //停損單改為限價
                                    newOrder.OrderType = OrderType = (int)TCTradeWrapperAPILib.TC_OrderType.OT_Limit;
                                }
                            }
                        }

                        // The switch uses the possibly rewritten OrderType parameter to set Price
                        // and StopPrice; a type without a case here leaves both unset.
                        switch (OrderType)
                        {
                            // Market order.
                            case (int)TCTradeWrapperAPILib.TC_OrderType.OT_Market:
                                newOrder.Price = "0";
                                // The matrix answer is upper-cased and compared with "FALSE"; only
                                // that text triggers the prompt, and any other answer sends the
                                // market order without asking.
                                string SupportMarketOrder = TradeAPI.GetOrderTypeMatrix(newOrder.BrokerID, newOrder.Account, newOrder.Symbol, 6).ToUpper();
                                Func.SystemLogger(LogStatus.DEBUG, this, "[" + GetHashCode() + "] CanMarket=" + SupportMarketOrder);
                                if (SupportMarketOrder.ToUpper() == "FALSE")
                                {
                                    string customDisplayName = Util.GetSymbolName(newOrder.Symbol);
                                    var confirm = Util.ShowDialogMessage((int)MessageType.Confirm, customDisplayName, Window.GetWindow(this));
                                    // Only an explicit false result aborts; a null DialogResult
                                    // lets the market order go ahead.
                                    if (confirm.DialogResult.HasValue && confirm.DialogResult == false)
                                    {
                                        return false;
                                    }
                                }
                                break;

                            // Limit order
                            case (int)TCTradeWrapperAPILib.TC_OrderType.OT_Limit:
                                // The limit price is the entered price after Util.ConvertToTrade,
                                // sent in its string form.
                                newOrder.Price = Util.ConvertToTrade(strSymbol, price).ToString();
                                break;
                            //StopMarket
                            case (int)TC_OrderType.OT_StopMarket:
                                // A stop-market order sends Price "0" and carries the entered
                                // price only as StopPrice.
                                newOrder.Price = "0";
                                newOrder.StopPrice = Util.ConvertToTrade(strSymbol, price).ToString();
                                break;
                            //止價委託 StopLimit
                            case (int)TC_OrderType.OT_StopLimit:
                                // The stop price stays at the entered price while the limit price
                                // is moved by the number of ticks typed in textBox_Tick. Example:
                                // a buy stop at 18000 with tick text 2 sends StopPrice 18000 and
                                // the Price that GetUpPrice returns for two ticks up. Non-numeric
                                // tick text makes int.Parse throw, and the inner catch logs it
                                // before the method returns false.
                                Int64 _cprice_temp = Int64.Parse(Util.ConvertToTrade(strSymbol, price).ToString());
                                // A side that is neither buy nor sell falls through both branches,
                                // leaving Price and StopPrice unset for a stop-limit.
                                if (side == (int)TC_BuySell.BS_Buy)
                                {
                                    _cprice_temp = GetUpPrice(strSymbol, _cprice_temp, int.Parse(textBox_Tick.Text));
                                    newOrder.StopPrice = Util.ConvertToTrade(strSymbol, price).ToString();
                                    newOrder.Price = _cprice_temp.ToString();
                                }
                                else if (side == (int)TC_BuySell.BS_Sell)
                                {
                                    _cprice_temp = GetDownPrice(strSymbol, _cprice_temp, int.Parse(textBox_Tick.Text));
                                    newOrder.StopPrice = Util.ConvertToTrade(strSymbol, price).ToString();
                                    newOrder.Price = _cprice_temp.ToString();
                                }
                                break; 
                        }

                        // These strings only feed the confirmation window and do not change the
                        // order; lblBS and strBuySell keep "Data" and "N" when Side is neither buy
                        // nor sell.
                        string lblBS = "Data";
                        string strBuySell = "N";
                        string ContentBS = "";
                        Int64 _price = Int64.MinValue;
                        // A Price that does not parse as Int64, such as an unset one, reaches
                        // ConvertToDisplay as Int64.MinValue, the sentinel this class uses for
                        // prices with no value.
                        if (!Int64.TryParse(newOrder.Price, out _price))
                            _price = Int64.MinValue;
                        string strPrice = Util.ConvertToDisplay(strSymbol, _price);
                        if (newOrder.Side == (int)TC_BuySell.BS_Buy)
                        {
                            lblBS = "Buy";
                            strBuySell = "B";
                            ContentBS = Func.GetResource("TWFlashOrderStop.s081", "Buy").ToString();
                        }
                        else if (newOrder.Side == (int)TC_BuySell.BS_Sell)
                        {
                            lblBS = "Sell";
                            strBuySell = "S";
                            ContentBS = Func.GetResource("TWFlashOrderStop.s082", "Sell").ToString();
                        }

                        // strPS stays empty for a position effect other than open, close or
                        // auto-by-broker, so that row shows a blank value.
                        string strPS = "";
                        if (newOrder.PositionEffect == (int)TC_PositionEffect.PE_Open)
                        {
                            strPS = Func.GetResource("TWFlashOrderStop.k028", "Open Position").ToString(); //新倉
                        }
                        else if (newOrder.PositionEffect == (int)TC_PositionEffect.PE_Close)
                        {
                            strPS = Func.GetResource("TWFlashOrderStop.k029", "Close Position").ToString(); //平倉
                        }
                        else if (newOrder.PositionEffect == (int)TC_PositionEffect.PE_AutoByBroker)
                        {
                            strPS = Func.GetResource("TWFlashOrderStop.k030", "Auto").ToString(); //自動
                        }

                        string strOT = "";
                        // All four market variants show a market label instead of a numeric price,
                        // overwriting strPrice.
                        if (newOrder.OrderType == (int)TC_OrderType.OT_Market || newOrder.OrderType == (int)TC_OrderType.OT_MarketSpanOpt
                            || newOrder.OrderType == (int)TC_OrderType.OT_MarketToLimit || newOrder.OrderType == (int)TC_OrderType.OT_MarketPlusLimit)
                        {
                            strOT = Func.GetResource("TWFlashOrderStop.s17", "Market Order").ToString();
                            strPrice = Func.GetResource("TWFlashOrderStop.s17", "Market").ToString();
                        }
                        else if (newOrder.OrderType == (int)TC_OrderType.OT_Limit)
                        {
                            strOT = Func.GetResource("TWFlashOrderStop.s18", "Limit Order").ToString();
                        }
                        else if (newOrder.OrderType == (int)TC_OrderType.OT_StopMarket)
                        {
                            strOT = Func.GetResource("TWFlashOrderStop.s19", "Stop Market Order").ToString();
                            // Stop-market shows a market label as its price, since Price is "0"
                            // and the trigger price gets its own stop price row.
                            strPrice = Func.GetResource("TWFlashOrderStop.s17", "Market Order").ToString();
                        }
                        else if (newOrder.OrderType == (int)TC_OrderType.OT_StopLimit)
                        {
                            strOT = Func.GetResource("TWFlashOrderStop.s20", "Stop Limit Order").ToString();
                        }

                        // strTF stays "none" for a time in force other than ROD, IOC or FOK, and
                        // that text appears after the slash in the type row.
                        string strTF = "none";
                        if (newOrder.TimeInForce == (int)TC_TimeInForce.TF_ROD)
                        {
                            strTF = Func.GetResource("TWFlashOrderStop.s21", "ROD").ToString();
                        }
                        else if (newOrder.TimeInForce == (int)TC_TimeInForce.TF_IOC)
                        {
                            strTF = Func.GetResource("TWFlashOrderStop.s22", "IOC").ToString();
                        }
                        else if (newOrder.TimeInForce == (int)TC_TimeInForce.TF_FOK)
                        {
                            strTF = Func.GetResource("TWFlashOrderStop.s23", "FOK").ToString();
                        }

                        #region //顯示檢查需不需要跳出 "委託確認" 視窗判斷

                        StringBuilder ShowOrderConfirmWindow = new StringBuilder(256);

                        // Reads the ShowChangeDeleteOrderMessage key of the Common section in
                        // userSettingFilePath into the builder, with an empty default and a buffer
                        // size of 16 characters.
                        GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", ShowOrderConfirmWindow, 16, userSettingFilePath);

                       
                        // A missing or empty setting counts as "1", so the confirmation window is
                        // shown unless the file holds some other value.
                        if (ShowOrderConfirmWindow.Length == 0)
                        {
                            ShowOrderConfirmWindow.Append("1");
                        }
                       

                        #endregion
                        // Any value other than exactly "1", such as "0", skips the window and
                        // sends the order at once.
                        if (ShowOrderConfirmWindow.ToString() == "1")
                        {
                            //Show the confirm control or window
                            OrderConfirmWindow orderWindow = new OrderConfirmWindow();
                            // The owner is the window hosting this control, so the modal dialog is
                            // tied to that window.
                            orderWindow.Owner = Window.GetWindow(this);
                            orderWindow.SubTitle = Func.GetResource("TWFlashOrderStop.s01", "Confirm Order").ToString(); //委託確認
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s04", "Contracts").ToString()/*商品*/, symbolName, "Header", "Header", "Data", "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s05", "Account").ToString()/*帳號*/, SelectedAccount.Account, "Header", "Header", "Data", "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s06", "Broker").ToString()/*期貨商*/, SelectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s07", "Exchange").ToString()/*交易所*/, exchange, "Header", "Header", "Data", "Data");
                            // lblBS is passed instead of "Data" for the buy/sell, open/close and
                            // type rows, so those three rows get "Buy", "Sell" or "Data" depending
                            // on Side.
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s08", "BuySell").ToString()/*買賣*/, ContentBS, "Header", "Header", lblBS, "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s09", "OpenClose").ToString()/*開平*/, strPS, "Header", "Header", lblBS, "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s10", "Type").ToString()/*型態*/, strOT + "/" + strTF, "Header", "Header", lblBS, "Data");
                            // The stop price row is added only when a stop price was set, which in
                            // this method happens for the stop-market and stop-limit cases.
                            if (!string.IsNullOrEmpty(newOrder.StopPrice))
                            {
                                orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s12", "StopPrice").ToString()/*停損價*/, Util.ConvertToDisplay(strSymbol, Int64.Parse(newOrder.StopPrice)), "Header", "Header", "Data", "Data");
                            }
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s11", "Price").ToString()/*價格*/, strPrice, "Header", "Header", "Data", "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s13", "Qty").ToString()/*數量*/, newOrder.OrderQty.ToString(), "Header", "Header", "Data", "Data");
                            orderWindow.AddData(Func.GetResource("TWFlashOrderStop.s14", "DayTrade").ToString()/*當沖*/, newOrder.DayTrade == 1 ? Func.GetResource("TWFlashOrderStop.s24", "Yes").ToString() : Func.GetResource("TWFlashOrderStop.s25", "No").ToString(), "Header", "Header", "Data", "Data");
                            orderWindow.strBtnBS = strBuySell;
                            Double dbBtnFontsize = 0;
                            // If ButtonFontSize does not parse, TryParse leaves dbBtnFontsize at 0
                            // and that 0 is handed to the window.
                            Double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out dbBtnFontsize);
                            orderWindow.dbBtnFontsize = dbBtnFontsize;
                            #region //判斷顯示時間

                            // The session row is added only for symbols containing "TC.F.TWF" or
                            // "TC.O.TWF". Both SymboltoTradeTime and SymboltoQuoteStatus must also
                            // hold an entry for the symbol. Otherwise a debug line is logged and
                            // the window has no session row.
                            if (newOrder.Symbol.Contains("TC.F.TWF") || newOrder.Symbol.Contains("TC.O.TWF"))
                            {
                                if (SymboltoTradeTime.ContainsKey(newOrder.Symbol) && SymboltoQuoteStatus.ContainsKey(newOrder.Symbol))
                                {

                                    string currentTradeTime = SymboltoTradeTime[newOrder.Symbol];
                                    // The trade time string is split on ';' and each part on '~';
                                    // part 0 supplies the end time for the regular label and part
                                    // 1 the end time for status 10 or 11.
                                    string[] TradeTime = currentTradeTime.Split(';');

                                    //QuoteState in Main, Night
                                    string currentQuoteStatus = SymboltoQuoteStatus[newOrder.Symbol];
                                    string[] QuoteStatus = currentQuoteStatus.Split(';');

                                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode() + "] strTimes = " + currentTradeTime + ", QuoteStatus = " + currentQuoteStatus);

                                    string lblBS1;// 盤別及盤別時間顯示

                                    var marketTime = "";
                                    marketTime = QuoteStatus[0];

                                    // QuoteStatus[1] picks the label: "0" gives no label, "10" or
                                    // "11" the after-hours label with the end time from
                                    // TradeTime[1], anything else the regular label with the end
                                    // time from TradeTime[0]. Example: with trade times
                                    // "08:45~13:45;15:00~05:00" and status "10", marketTime
                                    // becomes QuoteStatus[0] followed by " 05:00". If there are
                                    // fewer parts than these indexes need, an exception is thrown,
                                    // logged by the inner catch, and the method returns false.
                                    if (QuoteStatus[1] == "0")
                                    {
                                        lblBS1 = "";
                                    }
                                    else
                                    {
                                        if (QuoteStatus[1] == "10" || QuoteStatus[1] == "11")
                                        {
                                            lblBS1 = Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString(); //盤後;

                                            string[] splitTimes = TradeTime[1].Split('~');//09:00,13:45
                                            marketTime = marketTime + " " + splitTimes[1];
                                        }
                                        else
                                        {
                                            lblBS1 = Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString(); //"一般";
                                            string[] splitTimes = TradeTime[0].Split('~');//08:45,13:45
                                            marketTime = marketTime + " " + splitTimes[1];
                                        }

                                    }
                                    // The row reads label(marketTime); with status "0" it is just
                                    // "(" plus QuoteStatus[0] plus ")".
                                    var marketString = "" + lblBS1 + "(" + marketTime + ")";
                                    orderWindow.AddData(Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString()/*盤別*/, marketString, "Header", "Header", "Data", "Data");
                                }
                                else
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode() + "] SymboltoQuoteStatus Or SymboltoTradeTime not contain symbol : " + newOrder.Symbol);
                                }
                            }
                            #endregion

                            orderWindow.RecalculateLayout();

                            Nullable<bool> confirm = orderWindow.ShowDialog();
                            // A null result counts as not confirmed, the same as false, and
                            // nothing is sent.
                            if (!confirm.GetValueOrDefault())
                            {
                                return false;
                            }
                        }
                        // Reached after confirmation, or directly when the setting turns the
                        // window off; the order goes out with the selected account's
                        // ServerKeyForIceCream.
                        TWTradeController.TWTradeController.NewOrder2(TradeAPI, 9, newOrder, SelectedAccount.ServerKeyForIceCream);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Failures while building, confirming or sending are logged here and fall
                        // through to the final return false.
                        Func.SystemLogger(LogStatus.ERROR, "", ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "[" + this.GetHashCode() + "] MainControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Runs AccountChangeNSetData each time the account combo box selection changes; that
        /// method has its own catch, so this one is a second guard.
        /// </summary>
        private void combobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                AccountChangeNSetData();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 切換帳號時,需改結算庫存
        /// </summary>
        private void AccountChangeNSetData()
        {
            // Copies the chosen account from accountMap into SelectedAccount and refreshes its
            // position fields for strSymbol from positionbyAccount, keyed first by
            // "BrokerID-Account" and then by symbol. No selected item, or a tag that is not in
            // accountMap, clears the account data through AccountDataClear instead.
            try
            {
                // The floating profit is reset first, so it stays Int64.MinValue unless a position
                // entry for this account and symbol is found below.
                SelectedAccount.FloatProfitByTrade = Int64.MinValue;

                ComboBoxItem comboBoxItem = TestAccCom.SelectedItem as ComboBoxItem;
                if (comboBoxItem == null)
                {
                    if (SelectedAccount != null)
                    {
                        SelectedAccount.AccountDataClear();
                    }
                }
                else if (accountMap.ContainsKey(comboBoxItem.Tag.ToString()))
                {
                    // Each field is copied one by one from the accountMap entry; SelectedAccount
                    // stays the same object.
                    SelectedAccount.Account = accountMap[comboBoxItem.Tag.ToString()].Account;
                    SelectedAccount.BrokerID = accountMap[comboBoxItem.Tag.ToString()].BrokerID;
                    SelectedAccount.BrokerName = accountMap[comboBoxItem.Tag.ToString()].BrokerName;
                    SelectedAccount.AccountDisplay = accountMap[comboBoxItem.Tag.ToString()].AccountDisplay;
                    SelectedAccount.OrderExchange = accountMap[comboBoxItem.Tag.ToString()].OrderExchange;
                    SelectedAccount.ServerKeyForIceCream = accountMap[comboBoxItem.Tag.ToString()].ServerKeyForIceCream;

                    // Currency is refreshed only when TradeAPI exists and a symbol is set;
                    // otherwise the previous currency is kept.
                    if (TradeAPI != null && !string.IsNullOrEmpty(strSymbol))
                    {
                        SelectedAccount.Currency = TradeAPI.GetProductCurrency(strSymbol);
                    }
                    SelectedAccount.Symbol = strSymbol;

                    // The position key joins broker ID and account with a hyphen; for example
                    // broker "B1" and account "A1" look up "B1-A1".
                    if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                    {
                        if (positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                        {
                            SelectedAccount.LongQty = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol].LongQty;
                            SelectedAccount.ShortQty = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol].ShortQty;
                            SelectedAccount.LongAvgPrice = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol].LongAvgPrice;
                            SelectedAccount.ShortAvgPrice = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol].ShortAvgPrice;
                            SelectedAccount.FloatProfitByTrade = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol].FloatProfitByTrade;

                            // SumQty and SumAvgPrice summarise a single side: both sides zero give
                            // 0 and Int64.MinValue, only short gives the short values, and only
                            // long gives the long values. Example: LongQty 0 and ShortQty 3 at
                            // average 18000 set SumQty 3 and SumAvgPrice 18000. When both sides
                            // are non-zero no branch runs and the previous SumQty and SumAvgPrice
                            // are kept.
                            if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                            {
                                // In each branch the debug line is written only when SumQty is
                                // about to change.
                                if (SelectedAccount.SumQty != 0)
                                {
                                    Logger.Debug(this, @"[AccountChangeNSetData] (no) Symbol=" + strSymbol + " SumQty=0 SumAvgPrice=" + Int64.MinValue.ToString());
                                }

                                SelectedAccount.SumQty = 0;
                                SelectedAccount.SumAvgPrice = Int64.MinValue;
                            }
                            else if (SelectedAccount.LongQty == 0)
                            {
                                if (SelectedAccount.SumQty != SelectedAccount.ShortQty)
                                {
                                    Logger.Debug(this, @"[AccountChangeNSetData] (short) Symbol=" + strSymbol + " SumQty=" + SelectedAccount.ShortQty.ToString() + " SumAvgPrice=" + SelectedAccount.ShortAvgPrice.ToString());
                                }

                                SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                            }
                            else if (SelectedAccount.ShortQty == 0)
                            {
                                if (SelectedAccount.SumQty != SelectedAccount.LongQty)
                                {
                                    Logger.Debug(this, @"[AccountChangeNSetData] (long) Symbol=" + strSymbol + " SumQty=" + SelectedAccount.LongQty.ToString() + " SumAvgPrice=" + SelectedAccount.LongAvgPrice.ToString());
                                }

                                SelectedAccount.SumQty = SelectedAccount.LongQty;
                                SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                            }

                        }
                        else
                        {
                            // No position for this symbol under the account resets both sides to
                            // zero quantity and Int64.MinValue averages, the same as the block for
                            // an account with no entry at all.
                            SelectedAccount.LongQty = 0;
                            SelectedAccount.ShortQty = 0;
                            SelectedAccount.LongAvgPrice = Int64.MinValue;
                            SelectedAccount.ShortAvgPrice = Int64.MinValue;                               

                            if (SelectedAccount.SumQty != 0)
                            {
                                Logger.Debug(this, @"[AccountChangeNSetData] (no) Symbol=" + strSymbol + " SumQty=0 SumAvgPrice=" + Int64.MinValue.ToString());
                            }

                            SelectedAccount.SumQty = 0;
                            SelectedAccount.SumAvgPrice = Int64.MinValue;                            
                        }
                    }
                    else
                    {
                        // The account has no entry in positionbyAccount, so the same reset
                        // applies.
                        SelectedAccount.LongQty = 0;
                        SelectedAccount.ShortQty = 0;
                        SelectedAccount.LongAvgPrice = Int64.MinValue;
                        SelectedAccount.ShortAvgPrice = Int64.MinValue;                        

                        if (SelectedAccount.SumQty != 0)
                        {
                            Logger.Debug(this, @"[AccountChangeNSetData] (no) Symbol=" + strSymbol + " SumQty=0 SumAvgPrice=" + Int64.MinValue.ToString());
                        }
                        
                        SelectedAccount.SumQty = 0;
                        SelectedAccount.SumAvgPrice = Int64.MinValue;
                    }
                }
                else
                {
                    // A tag missing from accountMap clears the data the same way as having no
                    // selected item.
                    SelectedAccount.AccountDataClear();
                }

                //Write to UI
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    // ReportUpdate(null) is queued at Background priority rather than called
                    // inline, so it runs on the dispatcher thread after this method has returned.
                    ReportUpdate(null);
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks for confirmation, then calls CancelOrder(2), which keeps only reports whose Side
        /// equals 2. Only an explicit false DialogResult stops it; a null result goes on to cancel.
        /// </summary>
        private void btnCancelSell_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                DialogWindow md = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k034", "確定將所有回報全部刪單嗎?").ToString() }, checkBox = { Visibility = System.Windows.Visibility.Collapsed }, ShowInTaskbar = true };
                md.ShowDialog();
                if (md.DialogResult == false)
                {
                    return;
                }
                CancelOrder(2);                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same flow as the sell button, with CancelOrder(1) matching reports whose Side equals 1,
        /// the value the order path treats as a buy.
        /// </summary>
        private void btnCancelBuy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                DialogWindow md = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k033", "確定將所有買單委託全部刪單嗎?").ToString() }, checkBox = { Visibility = System.Windows.Visibility.Collapsed }, ShowInTaskbar = true };
                md.ShowDialog();
                if (md.DialogResult == false)
                {
                    return;
                }

                CancelOrder(1);                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same flow with CancelOrder(0), which takes every report for the account and symbol
        /// whatever its side.
        /// </summary>
        private void CancelAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                DialogWindow md = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k032", "確定將所有回報全部刪單嗎?").ToString() }, checkBox = { Visibility = System.Windows.Visibility.Collapsed }, ShowInTaskbar = true };
                md.ShowDialog();
                if (md.DialogResult == false)
                {
                    return;
                }

                CancelOrder(0);                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// side 0 selects every report, and any other value selects reports whose Side equals it.
        /// Only the current account, broker and symbol are searched, through the key
        /// "Account,BrokerID,symbol" in reportMapbyPrice.
        /// </summary>
        public void CancelOrder(int side)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode() + "] " + "[CancelOrder] side=" + side.ToString());
                List<string> keys = new List<string>();
                keys.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);
                List<string> cancelrr = new List<string>();
                foreach (string key in keys)
                {
                    // TryGetValue writes into the field reportDict, replacing what it held; on a
                    // missing key the field gets the default value and the loops are skipped.
                    if (reportMapbyPrice.TryGetValue(key, out reportDict))
                    {
                        // The ToList copies make the loops walk snapshots, so changes to the
                        // dictionaries while the loops run do not break enumeration.
                        foreach (Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> rDict in reportDict.Values.ToList())
                        {
                            foreach (TCTradeWrapperAPILib.RPTExecutionReport rr in rDict.Values.ToList())
                            {
                                // A ReportID already collected is skipped, so an ID that appears
                                // in more than one inner dictionary is queued only once.
                                if (!cancelrr.Contains(rr.ReportID))
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode() + "] " + "[CancelOrder] ReportID=" + rr.ReportID + " Group=" + rr.Group);
                                    //全部刪單
                                    if (side == 0)
                                    {
                                        // Reports with a SlicedType above 0 are inserted at the
                                        // front and cancelled before the rest; a missing or
                                        // non-numeric SlicedType parses to 0 and is appended.
                                        // Example: reports A (plain), B (sliced) and C (sliced)
                                        // seen in that order give the list C, B, A.
                                        int _type = 0;
                                        int.TryParse(rr.GetItemData("SlicedType"), out _type);
                                        if (_type > 0)
                                        {
                                            cancelrr.Insert(0, rr.ReportID);
                                        }
                                        else
                                        {
                                            cancelrr.Add(rr.ReportID);
                                        }
                                        continue;
                                    }
                                    //指定Buy/Sell刪單
                                    else if (rr.Side == side)
                                    {
                                        int _type = 0;
                                        int.TryParse(rr.GetItemData("SlicedType"), out _type);
                                        if (_type > 0)
                                        {
                                            cancelrr.Insert(0, rr.ReportID);
                                        }
                                        else
                                        {   
                                            cancelrr.Add(rr.ReportID);
                                        }
                                        continue;
                                    }
                                    // Reached only for a non-zero side that does not match; the
                                    // report is logged and not cancelled.
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode() + "] " + "[CancelOrder] side not match!! ReportID=" + rr.ReportID + " Side=" + rr.Side);
                                }
                            }
                        }
                    }
                }
                // CancelReport runs once per collected ID in list order, only after collection has
                // finished.
                foreach (String aa in cancelrr)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + this.GetHashCode() + "] " + "[CancelOrder] do CancelReport reportID=" + aa);
                    CancelReport(aa);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// bQuoteApi and bTradeApi make setup happen once. The first call sets each flag and, if
        /// the API object is still null, starts a new thread running InitialQuoteAPI or
        /// InitialTradeAPI. Later calls only resubscribe strSymbol when it is non-empty. Each flag
        /// is set before its thread starts and stays set even when the API object already existed.
        /// </summary>
        public void Connect()
        {
            try
            {
                if (!bQuoteApi)
                {
                    bQuoteApi = true;
                    if (this.QuoteAPI == null)
                    {
                        // Connect does not wait for this thread; it returns while the setup runs
                        // in the background.
                        Thread ThreadInitialQuoteAPI = new Thread(InitialQuoteAPI);
                        ThreadInitialQuoteAPI.Start();
                    }

                }
                else
                {
                    if (strSymbol != "")
                        DoSubSymbol(strSymbol);
                }

                if (!bTradeApi)
                {
                    bTradeApi = true;
                    if (this.TradeAPI == null)
                    {
                        Thread ThreadInitialTradeAPI = new Thread(InitialTradeAPI);
                        ThreadInitialTradeAPI.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
                
        /// <summary>
        /// Returns the cached quote state to its starting values: prices to the Int64.MinValue
        /// sentinel, volumes and quantity to 0, both first-time flags to true, and yesterdayDate to
        /// a fixed early date. Setting tbk_limitprice.Text touches a WPF control, so this has to
        /// run on the thread that owns it.
        /// </summary>
        private void ClearDataGrid()
        {
            try
            {
                isFirstQuote = true;
                isFirstSetPrice = true;
                ReferencePrice = Int64.MinValue;
                bestAsk = Int64.MinValue;
                bestBid = Int64.MinValue;
                lProfitPrice = Int64.MinValue;
                tradingPrice = Int64.MinValue;
                simPrice = Int64.MinValue;
                highPrice = Int64.MinValue;
                lowPrice = Int64.MinValue;
                yHighPrice = Int64.MinValue;
                yLowPrice = Int64.MinValue;
                centerLinePrice = Int64.MinValue;
                tradeVolume = 0;
                m_tradeVolume = 0;
                yesterdayDate = new DateTime(2000, 1, 1);
                nCenterPrice = Int64.MinValue;
                tbk_limitprice.Text = "";
                tradingQuantity = 0;
                m_BidPrice = Int64.MinValue;
                m_AskPrice = Int64.MinValue;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        
        /// <summary>
        /// Only MsgType 2 is handled: MsgCode 0 clears bQutoeApiConnect, and MsgCode 1 sets it and
        /// resubscribes strSymbol. Other codes and types are ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        //未連線
                        case 0:
                            bQutoeApiConnect = false;
                            break;
                        //已連線
                        case 1:
                            bQutoeApiConnect = true;

                            // The resubscribe has its own catch, so a failing DoSubSymbol is
                            // logged while bQutoeApiConnect stays true.
                            try
                            {
                                DoSubSymbol(strSymbol);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
