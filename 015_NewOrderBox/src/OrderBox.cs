/*
 * A partial of the OrderBox control covering four jobs: pre-submit price checks, confirming or
 * abandoning a held order, sending protective follow-up orders, and mouse and lookup handlers that
 * fill the order form. CheckOrderPriceShift and CheckBreakRefPrice are pure checks that return
 * true when a price falls outside a configured band, and they log and return false on any
 * exception. A pending order waits under a string id in MutilControl.dict_futopt, with a timer
 * under the same id in MutilControl.dict_timer. CheckTradeCostTimeout asks the user on the UI
 * thread and, on confirmation, calls ContinueSendOrder with that id. ContinueSendOrder sends the
 * order and, if it is accepted, reuses the same order object for optional stop-loss and
 * take-profit orders.
 */
namespace NewOrderBox
{
    using I4Framework;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using TCoreAPI;
    using TCTradeWrapperAPILib;
    using LogStatus = I4Framework.Define.LogStatus;
    using OrderBoxWindow = BraroVan.OrderBoxWindow;

    public partial class OrderBox : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Returns true when the order price lies too far from a reference price for the account's
        /// risk group and product kind. Settings come from RiskSetting.ini, where each section is
        /// an account group and each key holds a JSON object of string settings. The result is
        /// false if the file is missing, has no sections, or any step throws, for example when the
        /// value read is empty or is not valid JSON, since JObject.Parse then fails and the catch
        /// logs it.
        /// </summary>
        private bool CheckOrderPriceShift(string broker_acc, string symbol, int side, decimal price, decimal tradingPrice, decimal bid, decimal ask, decimal mid, decimal breakPrice)
        {
            Logger.Debug(this, "[CheckOrderPriceShift] broker_acc=" + broker_acc + " symbol=" + symbol + " side=" + side + " price=" + price + " tradingPrice=" + tradingPrice + " bid=" + bid + " ask=" + ask);
            bool shifted = false;
            try
            {
                string path = Prop.AppGlobalRootPath + "RiskSetting.ini";
                if (File.Exists(path))
                {
                    // A null section list skips every check, so the method returns false.
                    string[] allGroup = Util.ReadSections(path);
                    if (allGroup != null)
                    {
                        // Only the prefixes TC.F, TC.O and TC.S pick a key. Any other symbol
                        // leaves the key empty, and the lookup then depends on what the file holds
                        // under an empty key.
                        string productKind = "";
                        if (symbol.StartsWith("TC.F"))
                        {
                            productKind = "FUTURE";
                        }
                        else if (symbol.StartsWith("TC.O"))
                        {
                            productKind = "OPTION";
                        }
                        else if (symbol.StartsWith("TC.S"))
                        {
                            productKind = "STOCK";
                        }
                        // The account is first mapped to its group through dict_brokerGroup. If
                        // neither the raw account nor the mapped group is a section in the file,
                        // the shared "ALL" section is used.
                        string acc = broker_acc;
                        if (MutilControl.dict_brokerGroup.ContainsKey(broker_acc))
                        {
                            acc = MutilControl.dict_brokerGroup[broker_acc];
                            Logger.Debug(this, "[CheckOrderPriceShift] 1 change acc=" + acc);
                        }
                        if (!allGroup.Contains<string>(acc))
                        {
                            acc = "ALL";
                            Logger.Debug(this, "[CheckOrderPriceShift] 2 change acc=" + acc);
                        }
                        string riskObj = Util.ReadString(acc, productKind, "", path, "utf-8", 0x400);
                        Dictionary<string, string> dictionary = JObject.Parse(riskObj).ToObject<Dictionary<string, string>>();
                        // Both ratios default to 50 percent and are replaced only when the key
                        // exists and parses as a decimal. A value that does not parse keeps the
                        // default without any error.
                        decimal buyRatio = new decimal(50);
                        decimal sellRatio = new decimal(50);
                        decimal parsedBuyRatio;
                        if (dictionary.ContainsKey("OrderPriceShift_Ratio_Buy") && decimal.TryParse(dictionary["OrderPriceShift_Ratio_Buy"], out parsedBuyRatio))
                        {
                            buyRatio = parsedBuyRatio;
                        }
                        decimal parsedSellRatio;
                        if (dictionary.ContainsKey("OrderPriceShift_Ratio_Sell") && decimal.TryParse(dictionary["OrderPriceShift_Ratio_Sell"], out parsedSellRatio))
                        {
                            sellRatio = parsedSellRatio;
                        }
                        Logger.Debug(this, string.Concat(new object[] { "[CheckOrderPriceShift] OrderPriceShift_Ratio_Buy=", buyRatio, " OrderPriceShift_Ratio_Sell=", sellRatio }));
                        // The reference price falls back in this order: trading price, mid, bid,
                        // ask, then breakPrice. Each later value is used only when every earlier
                        // one is zero or negative.
                        decimal refPrice = 0M;
                        refPrice = tradingPrice;
                        if (refPrice <= 0M)
                        {
                            refPrice = mid;
                        }
                        if (refPrice <= 0M)
                        {
                            refPrice = bid;
                        }
                        if (refPrice <= 0M)
                        {
                            refPrice = ask;
                        }
                        if (refPrice <= 0M)
                        {
                            refPrice = breakPrice;
                        }
                        Logger.Debug(this, string.Concat(new object[] { "[CheckOrderPriceShift] p=", refPrice, " tradingPrice=", tradingPrice, " mid=", mid, " bid=", bid, " ask=", ask, " breakPrice=", breakPrice }));
                        // Each side counts as enabled unless its key is present with a value other
                        // than exactly "1". Values such as "true" or " 1" therefore disable that
                        // side.
                        string enableBuy = "1";
                        string enableSell = "1";
                        if (dictionary.ContainsKey("OrderPriceShift_Enable1_Buy"))
                        {
                            enableBuy = dictionary["OrderPriceShift_Enable1_Buy"];
                        }
                        if (dictionary.ContainsKey("OrderPriceShift_Enable1_Sell"))
                        {
                            enableSell = dictionary["OrderPriceShift_Enable1_Sell"];
                        }
                        Logger.Debug(this, "[CheckOrderPriceShift] OrderPriceShift_Enable1_Buy=" + enableBuy + " OrderPriceShift_Enable1_Sell=" + enableSell);
                        if ((enableBuy == "1") || (enableSell == "1"))
                        {
                            // Without a usable reference price, the branches below flag every
                            // order on an enabled side, whatever its price.
                            if (refPrice > 0M)
                            {
                                // Side 1 is checked against the buy settings with an upper bound.
                                // For example, with refPrice 100 and buyRatio 50 the limit is 100
                                // + 100*50/100 = 150, so a price of 150 or more is flagged. A
                                // ratio of zero or less turns the side-1 check off.
                                if (((side == 1) && (enableBuy == "1")) && (buyRatio > 0M))
                                {
                                    decimal upperLimit = refPrice + ((refPrice * buyRatio) / 100M);
                                    if (price >= upperLimit)
                                    {
                                        Logger.Debug(this, string.Concat(new object[] { "[CheckOrderPriceShift] 1-1... p1=", upperLimit, " price=", price }));
                                        shifted = true;
                                    }
                                }
                                else if (((side == 2) && (enableSell == "1")) && (sellRatio > 0M))
                                {
                                    // Side 2 is checked against the sell settings with a lower
                                    // bound. For example, with refPrice 100 and sellRatio 50 the
                                    // limit is 50, so a price of 50 or less is flagged. A side
                                    // other than 1 or 2 is never flagged.
                                    decimal lowerLimit = refPrice - ((refPrice * sellRatio) / 100M);
                                    if (price <= lowerLimit)
                                    {
                                        Logger.Debug(this, string.Concat(new object[] { "[CheckOrderPriceShift] 1-2... p2=", lowerLimit, " price=", price }));
                                        shifted = true;
                                    }
                                }
                            }
                            else if ((side == 1) && (enableBuy == "1"))
                            {
                                Logger.Debug(this, "[CheckOrderPriceShift] 1-1... p <= 0");
                                shifted = true;
                            }
                            else if ((side == 2) && (enableSell == "1"))
                            {
                                Logger.Debug(this, "[CheckOrderPriceShift] 1-2... p <= 0");
                                shifted = true;
                            }
                        }
                        else
                        {
                            Logger.Debug(this, "[CheckOrderPriceShift] OrderPriceShift_Enable1_Buy=0 & OrderPriceShift_Enable1_Sell=0");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Exception(this, exception);
            }
            return shifted;
        }

        /// <summary>
        /// Returns true when the price breaks a band around referencePrice. The band is the wider
        /// of a percentage band and a band of a set number of ticks, both looked up by exchange. It
        /// returns false when either price is zero or negative, when the tick size is missing or
        /// zero, when the exchange has no entry in both BreakRefMultiple and BreakRefPercent, or
        /// when the percent is 1 or more.
        /// </summary>
        private bool CheckBreakRefPrice(string symbol, decimal price, decimal referencePrice, int side)
        {
            Logger.Debug(this, string.Concat(new object[] { "[CheckBreakRefPrice] symbol=", symbol, " price=", price, " referencePrice=", referencePrice }));
            bool isBreak = false;
            try
            {
                if ((price > 0M) && (referencePrice > 0M))
                {
                    // The instrument info string is parsed as the tick size. A value that does not
                    // parse leaves tickSize at 0, which skips the check.
                    string singleInstrumentInfo = Util.GetSingleInstrumentInfo("2", symbol);
                    decimal tickSize = 0M;
                    decimal.TryParse(singleInstrumentInfo, out tickSize);
                    Logger.Debug(this, "[CheckBreakRefPrice] TickSize=" + singleInstrumentInfo + " tick_size=" + tickSize);
                    if (tickSize > 0M)
                    {
                        // The exchange is the third dot-separated segment of the symbol. A symbol
                        // with fewer segments throws here, and the catch turns that into a false
                        // result.
                        string exchange = symbol.Split(new char[] { '.' })[2];
                        int multiple;
                        decimal percent;
                        if (BreakRefMultiple.TryGetValue(exchange, out multiple) && BreakRefPercent.TryGetValue(exchange, out percent))
                        {
                            Logger.Debug(this, string.Concat(new object[] { "[CheckBreakRefPrice] exchange=", exchange, " multiple=", multiple, " percent=", percent }));
                            if (percent >= 1M)
                            {
                                return isBreak;
                            }
                            // Worked example: referencePrice 100, percent 0.05, tickSize 0.5 and
                            // multiple 4 give up1 105 and down1 95, then up2 102 and down2 98. Max
                            // and Min keep the wider bounds, so up is 105 and down is 95.
                            decimal up1 = referencePrice * (1M + percent);
                            decimal down1 = referencePrice * (1M - percent);
                            Logger.Debug(this, string.Concat(new object[] { "[CheckBreakRefPrice] up1=", up1, " down1=", down1 }));
                            decimal up2 = referencePrice + (tickSize * multiple);
                            decimal down2 = referencePrice - (tickSize * multiple);
                            Logger.Debug(this, string.Concat(new object[] { "[CheckBreakRefPrice] up2=", up2, " down2=", down2 }));
                            decimal up = Math.Max(up1, up2);
                            decimal down = Math.Min(down1, down2);
                            Logger.Debug(this, string.Concat(new object[] { "[CheckBreakRefPrice] up=", up, " down=", down }));
                            // Clamping at zero means a side-2 price can only break the band when
                            // the price is at or below zero. The first guard already rejects such
                            // prices, so the method returns false.
                            if (down < 0M)
                            {
                                down = 0M;
                            }
                            // A price exactly on a bound counts as a break. Sides other than 1 and
                            // 2 never break.
                            if (side == 1)
                            {
                                if (price >= up)
                                {
                                    isBreak = true;
                                }
                            }
                            else if ((side == 2) && (price <= down))
                            {
                                isBreak = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Exception(this, exception);
            }
            return isBreak;
        }

        /// <summary>
        /// The signature fits a System.Threading.Timer callback, and state.ToString() supplies the
        /// id of the held order. The id serves as the key for ContinueSendOrder. The work runs
        /// through the Dispatcher, and Wait blocks this calling thread until the dialog flow on the
        /// UI thread has finished.
        /// </summary>
        private void CheckTradeCostTimeout(object state)
        {
            try
            {
                this.orderData.LoadingVisibility = Visibility.Collapsed;
                string id = state.ToString();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    this.IsEnabled = true;
                    DialogWindow window = new DialogWindow(false) {
                        txtBlock1 = { Text = Func.GetResource("ClosePositionWindow.CheckTradeCostTimeout", "检查交易成本逾时，是否继续下单？").ToString() }
                    };
                    OrderBoxWindow parent = this.Parent as OrderBoxWindow;
                    window.Owner = parent;
                    window.ShowDialog();
                    // Only an explicit confirmation sends the held order. Closing or declining the
                    // dialog leaves it unsent.
                    if (window.DialogResult == true)
                    {
                        this.ContinueSendOrder(id);
                    }
                    // The window is closed whether or not the user confirmed, as long as AutoHide
                    // is set and the parent really is an OrderBoxWindow. UnSubAll runs first,
                    // before WindowClose.
                    if (this.AutoHide && (parent != null))
                    {
                        this.UnSubAll();
                        parent.WindowClose();
                        if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                        {
                            Thread.Sleep(10);
                            Application.Current.MainWindow.Activate();
                        }
                    }
                })).Wait();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sends the order held under id, then, if the send is accepted, sends optional stop-loss
        /// and take-profit orders built from the same NOPFutOpt instance. Disposing and removing
        /// the timer first keeps its timeout callback from running again for this id. If no order
        /// is stored under id, only the loading indicator and enabled state are reset.
        /// </summary>
        private void ContinueSendOrder(string id)
        {
            Timer timer;
            if (MutilControl.dict_timer.TryGetValue(id, out timer))
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
                MutilControl.dict_timer.Remove(id);
            }
            this.orderData.LoadingVisibility = Visibility.Collapsed;
            base.IsEnabled = true;
            NOPFutOpt myOrder = null;
            // The order is removed from dict_futopt before it is sent, so a second call with the
            // same id finds nothing and sends nothing.
            if (MutilControl.dict_futopt.TryGetValue(id, out myOrder))
            {
                MutilControl.dict_futopt.Remove(id);
                int ret = MutilControl.TradeAPI.NewOrder2(9, myOrder);
                Func.SystemLogger(LogStatus.Info, this, new string[] { "[New Order] ret=" + ret + " ●[Symbol]" + myOrder.Symbol.ToString() + " ●[BrokerID]" + myOrder.BrokerID.ToString() + " ●[Account]" + myOrder.Account.ToString() + " ●[OrderQty]" + myOrder.OrderQty + " ●[UserKey1]" + myOrder.UserKey1.ToString() + " ●[UserKey2]" + myOrder.UserKey2.ToString() + " ●[UserKey3]" + myOrder.UserKey3.ToString() + " ●[Side]" + myOrder.Side + " ●[OrderType]" + myOrder.OrderType + " ●[PositionEffect]" + myOrder.PositionEffect + " ●[TimeInForce]" + myOrder.TimeInForce + " ●[Price]" + myOrder.Price.ToString() + " ●[StopPrice]" + myOrder.StopPrice.ToString() + " ●[TouchPrice]" + myOrder.TouchPrice.ToString() + " ●[TouchField]" + myOrder.TouchField + " ●[TouchCondition]" + myOrder.TouchCondition + " ●[GroupType]" + myOrder.GroupType + " ●[GroupID]" + myOrder.GroupID.ToString() + " ●[ExtCommands]" + myOrder.ExtCommands.ToString() + " ●[Synthetic]" + myOrder.Synthetic + " ●[SlicedType]" + myOrder.SlicedType + " ●[DiscloseQty]" + myOrder.DiscloseQty + " ●[DayTrade]" + myOrder.DayTrade + " ●[Consecutive]" + myOrder.Consecutive + " ●[NumberOfRetries]" + myOrder.NumberOfRetries + " ●[RetryInterval]" + myOrder.RetryInterval });
                // DayTrade is cleared once the main order has been sent, so the stop-loss and
                // take-profit orders below carry 0.
                myOrder.DayTrade = 0;
                // A negative return code means the main order failed. The user sees the mapped
                // message, no follow-up orders are sent, and auto_close_order_window is cleared.
                if (ret < 0)
                {
                    string newOrderErrorMsg = Util.GetNewOrderErrorMsg(ret);
                    Func.SystemLogger(LogStatus.Info, this, new string[] { "[New Order] error message = " + newOrderErrorMsg });
                    DialogWindow window = new DialogWindow(false) {
                        Owner = (Window) this.Parent,
                        txtBlock1 = { Text = newOrderErrorMsg },
                        checkBox = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed }
                    };
                    window.ShowDialog();
                    this.auto_close_order_window = false;
                }
                else
                {
                    // The side is saved before any change, because both follow-up orders take the
                    // opposite side and the stop-loss step overwrites myOrder.Side.
                    int originalSide = myOrder.Side;
                    int stopLossTicks = 0;
                    int stopProfitTicks = 0;
                    // A tick count is used only when its checkbox is ticked and its value is above
                    // zero. Otherwise it stays 0 and that follow-up order is skipped.
                    if ((this.checkBox_stopLoss.IsChecked == true) && (this.intUpDown_stopLoss.Value > 0))
                    {
                        stopLossTicks = this.intUpDown_stopLoss.Value.Value;
                    }
                    if ((this.checkBox_stopProfit.IsChecked == true) && (this.intUpDown_stopProfit.Value > 0))
                    {
                        stopProfitTicks = this.intUpDown_stopProfit.Value.Value;
                    }
                    if (stopLossTicks != 0)
                    {
                        myOrder.Synthetic = 1;
                        myOrder.OrderType = 3;
                        myOrder.TimeInForce = 2;
                        // The default time-in-force is replaced by the first entry the synthetic
                        // STOP matrix allows, checking ROD, then IOC, then FOK, which the code
                        // maps to 1, 2 and 3. If the matrix has no STOP entry, or none of the
                        // three, the default 2 stays.
                        if (this.dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                        {
                            List<string> list = this.dict_orderTypeMatrix_synthetic["STOP"];
                            if (list.Contains("ROD"))
                            {
                                myOrder.TimeInForce = 1;
                            }
                            else if (list.Contains("IOC"))
                            {
                                myOrder.TimeInForce = 2;
                            }
                            else if (list.Contains("FOK"))
                            {
                                myOrder.TimeInForce = 3;
                            }
                        }
                        string stopPrice = "";
                        // The stop is placed the given number of ticks against the fill. For
                        // example, 5 ticks on an original side-1 order gives side 2 and
                        // "FILLED-5T", and on any other side gives side 1 and "FILLED+5T".
                        if (originalSide == 1)
                        {
                            myOrder.Side = 2;
                            stopPrice = "FILLED-" + stopLossTicks + "T";
                        }
                        else
                        {
                            myOrder.Side = 1;
                            stopPrice = "FILLED+" + stopLossTicks + "T";
                        }
                        myOrder.Price = "";
                        myOrder.StopPrice = stopPrice;
                        myOrder.TouchPrice = "";
                        myOrder.PositionEffect = 4;
                        // The return code of each follow-up order is only logged; nothing here
                        // reacts to a failure.
                        ret = MutilControl.TradeAPI.NewOrder2(9, myOrder);
                        Func.SystemLogger(LogStatus.Info, this, new string[] { "[New Order - StopLoss] ret=" + ret + " ●[Symbol]" + myOrder.Symbol.ToString() + " ●[BrokerID]" + myOrder.BrokerID.ToString() + " ●[Account]" + myOrder.Account.ToString() + " ●[OrderQty]" + myOrder.OrderQty + " ●[UserKey1]" + myOrder.UserKey1.ToString() + " ●[UserKey2]" + myOrder.UserKey2.ToString() + " ●[UserKey3]" + myOrder.UserKey3.ToString() + " ●[Side]" + myOrder.Side + " ●[OrderType]" + myOrder.OrderType + " ●[PositionEffect]" + myOrder.PositionEffect + " ●[TimeInForce]" + myOrder.TimeInForce + " ●[Price]" + myOrder.Price.ToString() + " ●[StopPrice]" + myOrder.StopPrice.ToString() + " ●[TouchPrice]" + myOrder.TouchPrice.ToString() + " ●[TouchField]" + myOrder.TouchField + " ●[TouchCondition]" + myOrder.TouchCondition + " ●[GroupType]" + myOrder.GroupType + " ●[GroupID]" + myOrder.GroupID.ToString() + " ●[ExtCommands]" + myOrder.ExtCommands.ToString() + " ●[Synthetic]" + myOrder.Synthetic + " ●[Consecutive]" + myOrder.Consecutive + " ●[NumberOfRetries]" + myOrder.NumberOfRetries + " ●[RetryInterval]" + myOrder.RetryInterval });
                    }
                    // This step works on the same object the stop-loss step may have changed, so
                    // it sets again every field it relies on. TouchField and TouchCondition are
                    // set only here.
                    if (stopProfitTicks != 0)
                    {
                        myOrder.Synthetic = 1;
                        myOrder.OrderType = 8;
                        // The default time-in-force here is 1, replaced from the LIT entry in the
                        // same ROD, IOC, FOK order used for STOP.
                        myOrder.TimeInForce = 1;
                        if (this.dict_orderTypeMatrix_synthetic.ContainsKey("LIT"))
                        {
                            List<string> list2 = this.dict_orderTypeMatrix_synthetic["LIT"];
                            if (list2.Contains("ROD"))
                            {
                                myOrder.TimeInForce = 1;
                            }
                            else if (list2.Contains("IOC"))
                            {
                                myOrder.TimeInForce = 2;
                            }
                            else if (list2.Contains("FOK"))
                            {
                                myOrder.TimeInForce = 3;
                            }
                        }
                        // The profit target lies on the favourable side of the fill. For example,
                        // 8 ticks on an original side-1 order gives "FILLED+8T" as both Price and
                        // TouchPrice.
                        string profitPrice = "";
                        if (originalSide == 1)
                        {
                            myOrder.Side = 2;
                            profitPrice = "FILLED+" + stopProfitTicks + "T";
                        }
                        else
                        {
                            myOrder.Side = 1;
                            profitPrice = "FILLED-" + stopProfitTicks + "T";
                        }
                        myOrder.Price = profitPrice;
                        myOrder.StopPrice = "";
                        myOrder.TouchPrice = profitPrice;
                        myOrder.TouchField = 1;
                        // The touch condition follows the new side, 2 for side 2 and 4 otherwise,
                        // so it always pairs with the reversed direction.
                        if (myOrder.Side == 2)
                        {
                            myOrder.TouchCondition = 2;
                        }
                        else
                        {
                            myOrder.TouchCondition = 4;
                        }
                        myOrder.PositionEffect = 4;
                        ret = MutilControl.TradeAPI.NewOrder2(9, myOrder);
                        Func.SystemLogger(LogStatus.Info, this, new string[] { "[New Order - StopProfit] ret=" + ret + " ●[Symbol]" + myOrder.Symbol.ToString() + " ●[BrokerID]" + myOrder.BrokerID.ToString() + " ●[Account]" + myOrder.Account.ToString() + " ●[OrderQty]" + myOrder.OrderQty + " ●[UserKey1]" + myOrder.UserKey1.ToString() + " ●[UserKey2]" + myOrder.UserKey2.ToString() + " ●[UserKey3]" + myOrder.UserKey3.ToString() + " ●[Side]" + myOrder.Side + " ●[OrderType]" + myOrder.OrderType + " ●[PositionEffect]" + myOrder.PositionEffect + " ●[TimeInForce]" + myOrder.TimeInForce + " ●[Price]" + myOrder.Price.ToString() + " ●[StopPrice]" + myOrder.StopPrice.ToString() + " ●[TouchPrice]" + myOrder.TouchPrice.ToString() + " ●[TouchField]" + myOrder.TouchField + " ●[TouchCondition]" + myOrder.TouchCondition + " ●[GroupType]" + myOrder.GroupType + " ●[GroupID]" + myOrder.GroupID.ToString() + " ●[ExtCommands]" + myOrder.ExtCommands.ToString() + " ●[Synthetic]" + myOrder.Synthetic + " ●[Consecutive]" + myOrder.Consecutive + " ●[NumberOfRetries]" + myOrder.NumberOfRetries + " ●[RetryInterval]" + myOrder.RetryInterval });
                    }
                }
            }
        }

        /// <summary>
        /// Copies one of five quoted prices into whichever field price_list_flag names, then closes
        /// floatingTip. Flags 1 to 4 target the price, stop, limit and protect boxes. A flag of 0
        /// writes nothing. A Tag other than "1" to "5" leaves content empty, which clears the
        /// target box.
        /// </summary>
        private void border_price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                string content = "";
                switch (border.Tag.ToString())
                {
                    case "1":
                        content = this.text_price1.Text;
                        break;

                    case "2":
                        content = this.text_price2.Text;
                        break;

                    case "3":
                        content = this.text_price3.Text;
                        break;

                    case "4":
                        content = this.text_price4.Text;
                        break;

                    case "5":
                        content = this.text_price5.Text;
                        break;
                }
                if (this.price_list_flag == 1)
                {
                    this.textBox_price.Text = content;
                }
                else if (this.price_list_flag == 2)
                {
                    this.textBox_stopPrice.Text = content;
                }
                else if (this.price_list_flag == 3)
                {
                    this.textBox_limitPrice.Text = content;
                }
                else if (this.price_list_flag == 4)
                {
                    this.textBox_protectPrice.Text = content;
                }
                // The flag is reset after every click, so a later click writes nowhere until the
                // flag is set again.
                this.price_list_flag = 0;
                this.floatingTip.IsOpen = false;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Prepares the order type drop-down before opening it: items tagged "+" are hidden and
        /// those tagged "300" and "400" are shown. Items without a Tag throw, and the catch logs
        /// the exception.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (object entry in this.combobox_OrderType.Items)
                {
                    ComboBoxItem item = entry as ComboBoxItem;
                    if (item != null)
                    {
                        string tag = item.Tag.ToString();
                        if (tag == "+")
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        else if ((tag == "300") || (tag == "400"))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                }
                this.combobox_OrderType.IsDropDownOpen = true;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Hides the clicked order type item, then makes "300" and "400" visible again. If the
        /// clicked item is one of those two, it therefore stays visible.
        /// </summary>
        private void ComboBoxItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (sender as ComboBoxItem).Visibility = Visibility.Collapsed;
                // The loop casts every item to ComboBoxItem. Any other item type throws, and the
                // catch logs it.
                foreach (ComboBoxItem current in this.combobox_OrderType.Items)
                {
                    if (current.Tag != null)
                    {
                        string tag = current.Tag.ToString();
                        if ((tag == "300") || (tag == "400"))
                        {
                            current.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Marking the preview event handled stops the bubbling mouse-up from reaching
                // ordinary handlers.
                e.Handled = true;
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Swallowing the wheel keeps scrolling over the order type box from changing its
        /// selection.
        /// </summary>
        private void combobox_OrderType_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Swallowing the wheel keeps scrolling over the time-in-force box from changing its
        /// selection.
        /// </summary>
        private void combobox_TimeInForce_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The clicked border's Tag holds a price, and the selected order type decides which box
        /// receives it. With no selected item, the cast yields null, the Tag read throws, and the
        /// catch logs it.
        /// </summary>
        private void border_price_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string priceText = (sender as Border).Tag.ToString();
                string orderTypeTag = (this.combobox_OrderType.SelectedItem as ComboBoxItem).Tag.ToString();
                // Order type tags 22, 23, 10 and 11 fill the protect price only for symbols
                // starting with TC.S.SSE. For other symbols those tags fall through to the plain
                // price box.
                if (((orderTypeTag == "22") || (orderTypeTag == "23") || (orderTypeTag == "10") || (orderTypeTag == "11")) && this.m_symbol.StartsWith("TC.S.SSE"))
                {
                    this.textBox_protectPrice.Text = priceText;
                }
                else if (((orderTypeTag == "3") || (orderTypeTag == "4")) || ((((orderTypeTag == "300") || (orderTypeTag == "400")) || (orderTypeTag == "7")) || (orderTypeTag == "8")))
                {
                    this.textBox_stopPrice.Text = priceText;
                }
                else
                {
                    this.textBox_price.Text = priceText;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Sets the quantity from the clicked border's Tag. A Tag that is not an integer is
        /// ignored, and the quantity is left unchanged.
        /// </summary>
        private void border_volume_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string volumeText = (sender as Border).Tag.ToString();
                int result = 0;
                if (int.TryParse(volumeText, out result))
                {
                    this.intUpDown_qty.Value = result;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// When the contract drop-down closes on a selection, the form is reloaded for the chosen
        /// symbol's ID. The current account and broker are kept, and the remaining arguments are
        /// fixed. A selection that is not a SymbolLookupData makes data null, and the exception is
        /// caught and logged.
        /// </summary>
        private void textBox_contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                if (this.textBox_contract.SelectedItem != null)
                {
                    SymbolLookupData data = this.textBox_contract.SelectedItem as SymbolLookupData;
                    int result = 0;
                    // A non-numeric OrderType parses to 0, which is then passed to SetData.
                    int.TryParse(this.OrderType, out result);
                    this.SetData(1, this.m_account, this.m_brokerid, data.ID, 1, result, "", null, 0, "0", false);
                    Func.SystemLogger(LogStatus.Exception, this, new string[] { "[textBox_contract_DropDownClosing]" });
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Starts a symbol lookup for the typed text only while isDoSymbolLookup is false.
        /// PageSelectedValue is set to "1" before each new lookup.
        /// </summary>
        private void textBox_contract_Populating(object sender, PopulatingEventArgs e)
        {
            try
            {
                if (!this.isDoSymbolLookup)
                {
                    this.PageSelectedValue = "1";
                    this.DoSymbolLookup(this.textBox_contract.Text);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }
    }
}
