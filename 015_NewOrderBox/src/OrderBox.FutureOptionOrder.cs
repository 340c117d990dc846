/*
 * Turns the order panel's inputs into one futures or options order object and submits it, after a
 * chain of checks that each may end the method with a dialog. The checks run in a fixed order:
 * index symbol, account resolution, merged end-data and price warnings, covered-open lock
 * quantity, stop and limit relations against the live bid and ask, then market-order restrictions.
 * The object's price fields are then filled by order type, and stop-loss and take-profit ticks are
 * packed into UserKey2 and a group id. The order then takes one of three paths: it waits in
 * MutilControl.dict_futopt for a trade-cost reply, goes to TradeAPI.NewOrder2 followed by its
 * follow-up orders, or is handed to the host by message. The auto_close_order_window field is the
 * signal back to the caller on whether the panel may close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using TCTradeWrapperAPILib;
using TCoreAPI;
using System.Diagnostics;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using I4Framework;
using static I4Framework.Define;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    /// 

    public partial class OrderBox : UserControl
    {
        #region Framework

        /// <summary>
        /// Builds one futures/options order from the panel and sends it. Any rejection or cancelled
        /// confirmation returns early with auto_close_order_window cleared, so the panel stays
        /// open. Any exception is logged and shown, and clears the flag too.
        /// </summary>
        private void NewOrderFutureOption(int qty, int side, int PositionEffect, int OrderType, int TimeInForce, int tick, int slicedType, int discloseQty, int Variance = 0)
        {
            // The try block covers every step, including dialogs and API calls, so any exception
            // ends in the catch at the end, which logs it, shows its message and clears the
            // auto-close flag.
            try
            {
                //如果是指數商品提示不能下單
                if (IsIndexProduct(m_symbol))
                {
                    // Only the yes button stays visible on this notice, so the user can only
                    // acknowledge it, and the method returns whatever is clicked.
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.Owner = this.Parent as Window;
                    // Literal backslash-n pairs in the resource text are replaced by CR LF, so a
                    // stored message can span several lines. The same replacement is done for each
                    // notice below.
                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.CanNotOrderIndex", "该合约为指数合约，无法下单！").ToString().Replace("\\n", "\r\n");
                    dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                    dialog.ShowDialog();

                    // Clearing this flag keeps the order window open after the return. Every early
                    // exit below does the same.
                    this.auto_close_order_window = false;
                    return;
                }

                // Broker and account start from orderData. They are replaced only when the account
                // combo box has a selected item whose Tag is found in one of the two maps below.
                string sBrokerID = orderData.BrokerID;
                string sAccount = orderData.Account;
                               
                // When a tag is in both maps, accountMap is checked second and its broker and
                // account win.
                if (this.combobox_account.Items.Count > 0 && this.combobox_account.SelectedItem != null)
                {
                    // The selected item is read as a ComboBoxItem with a Tag. If the item is
                    // another type or its Tag is null, this line throws, and the catch at the end
                    // shows the error.
                    string sItemTag = (this.combobox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                    if (MutilControl.accountGroupMap.ContainsKey(sItemTag))
                    {
                        sBrokerID = MutilControl.accountGroupMap[sItemTag].BrokerID;
                        sAccount = MutilControl.accountGroupMap[sItemTag].Account;
                    }
                    if (MutilControl.accountMap.ContainsKey(sItemTag))
                    {
                        sBrokerID = MutilControl.accountMap[sItemTag].BrokerID;
                        sAccount = MutilControl.accountMap[sItemTag].Account;
                    }
                }
                else if (this.textBox_accountname.Text == "")
                {
                    // With no selection and an empty account name box the method stops silently.
                    // No dialog is shown and auto_close_order_window keeps its current value.
                    return;
                }

                // An empty broker or account, whether it came from orderData or from a map entry,
                // also ends the method silently, before any check runs and without touching the
                // auto-close flag.
                if (sAccount == "" || sBrokerID == "")
                    return;

                // The result is used only after the price checks below, so all warnings can be
                // merged into one confirmation dialog.
                int iErr = this.checkEndDataNSetPRIADJ(this.m_symbol, PositionEffect);
                //=============2020-11-9 Negative Price Monitoring=============
                bool iBerakRefPrice = false;
                // This runs only for limit orders with a positive, parseable price. Market and
                // stop types never reach the reference price check.
                if (OrderType == (int)OrderBox.DerivOrderType.limit && Decimal.TryParse(this.textBox_price.Text, out var inputPrice) && inputPrice > 0)
                {
                    // long.MinValue marks that no reference price is known, so the check is
                    // skipped.
                    if (this.BreakRefPrice != long.MinValue)
                    {
                        // Quote fields hold prices scaled by 10^10. For example, 12345000000000 /
                        // 10^10 = 1234.5.
                        decimal breakRefPriceValue = ((decimal)this.BreakRefPrice) / 10000000000m;
                        // CheckBreakRefPrice receives the unscaled typed price and reference
                        // price. A true result does not stop the order here; it only adds its
                        // warning to the merged dialog below.
                        iBerakRefPrice = this.CheckBreakRefPrice(this.orderData.Symbol, inputPrice, breakRefPriceValue, side);
                    }
                }
                //==================================================================
                //=============2020-12-04 Price Shift===========
                bool shift_ok = false;
                // The MCTrader version type skips the price shift check entirely.
                if ((string)Func.GetAppGlobalPermanentData("VersionType", "", false) != "MCTrader")
                {
                    // The price box is parsed again under the same positive-limit-order condition
                    // as the reference check, so market, stop and tick-offset orders leave
                    // shift_ok false.
                    if (OrderType == (int)OrderBox.DerivOrderType.limit && Decimal.TryParse(this.textBox_price.Text, out var price) && price > 0)
                    {
                        // Last trade, bid, ask, mid and reference are unscaled by the same 10^10
                        // factor, so CheckOrderPriceShift compares them in the units of the typed
                        // price. For example, m_bid 12340000000000 becomes 1234.
                        var last = (decimal)this.m_tradingPrice / 10000000000m;
                        var bid = (decimal)this.m_bid / 10000000000m;
                        var ask = (decimal)this.m_ask / 10000000000m;
                        var mid = (decimal)this.m_mid / 10000000000m;
                        var refPrice = (decimal)this.m_referenctPrice / 10000000000m;
                        // The account key has the form "BrokerID-Account", the same form used for
                        // the cover and market checks below.
                        shift_ok = this.CheckOrderPriceShift($"{sBrokerID}-{sAccount}", this.orderData.Symbol, side, price, last, bid, ask, mid, refPrice);
                    }
                }
                //===================================================
                if (iErr != 0 || iBerakRefPrice || shift_ok)
                {
                    // One dialog carries every warning found so far. EndDataNSetPRIADJString
                    // builds its text from all three results together, so adding a new check means
                    // passing its result there too.
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Height;
                    dialog.Height = 300;
                    dialog.Width = 300;
                    // Only the checkbox is hidden here. Unlike the one-button notices, the No
                    // button stays, so the user can decline the order.
                    dialog.checkBox.Visibility = Visibility.Hidden;
                    Window dialog_owner = this.Parent as Window;
                    if (dialog_owner != null)
                    {
                        dialog.Owner = dialog_owner;
                    }
                    else
                    {
                        // When the panel's parent is not a Window, the application's main window
                        // becomes the owner instead.
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    dialog.txtBlock1.Margin = new Thickness(20, 20, 20, 20);
                    dialog.txtBlock1.Text = this.EndDataNSetPRIADJString(this.m_symbol, iErr, iBerakRefPrice, shift_ok);
                    if (iErr != 0)
                    {
                        // The dialog is widened only when the end-data check returned an error,
                        // which leaves room for its longer text.
                        dialog.Width = 380;
                    }
                    // ShowDialog blocks until the dialog closes, so nothing about the order is
                    // built before the user has answered.
                    dialog.ShowDialog();
                    // Only an explicit No (DialogResult false) cancels. Yes and a null result both
                    // let the order go on.
                    if (dialog.DialogResult != null && (bool)dialog.DialogResult == false)
                    {
                        this.auto_close_order_window = false;
                        return;
                    }
                }

                // A new order object is filled field by field. The same instance is later changed
                // in place and sent again as the stop-loss and take-profit orders, so fields set
                // here carry over unless overwritten there.
                NOPFutOpt t_futopt = new NOPFutOpt();
                t_futopt.Symbol = this.orderData.Symbol;

                t_futopt.BrokerID = sBrokerID;
                t_futopt.Account = sAccount;

                t_futopt.OrderQty = qty;
                // UserKey1 carries the member id and UserKey3 the source tag. UserKey2 is filled
                // near the end with the JSON message.
                t_futopt.UserKey1 = Member.MemberID;
                t_futopt.UserKey3 = "OrderTicket";

                // The chosen time in force is copied first and then replaced for the two combined
                // choices below, so those combined values are never sent as such.
                t_futopt.TimeInForce = TimeInForce;

                // This combined choice is sent as IOC with consecutive retries. The retry count
                // and interval come from orderData.
                if (TimeInForce == (int)OrderBox.TimeInForce.FOK_IOC_FAK)
                {
                    t_futopt.TimeInForce = (int)OrderBox.TimeInForce.IOC;
                    t_futopt.Consecutive = 1;
                    t_futopt.NumberOfRetries = this.orderData.RetryTimes;
                    t_futopt.RetryInterval = this.orderData.RetryTimeInterval;
                }
                else if (TimeInForce == (int)OrderBox.TimeInForce.RetryUntilTimeOut)
                {
                    // Retry-until-timeout is sent as FOK, with the same consecutive-retry fields
                    // as the IOC case.
                    t_futopt.TimeInForce = (int)OrderBox.TimeInForce.FOK;
                    t_futopt.Consecutive = 1;
                    t_futopt.NumberOfRetries = this.orderData.RetryTimes;
                    t_futopt.RetryInterval = this.orderData.RetryTimeInterval;
                }
                t_futopt.PositionEffect = PositionEffect;
                t_futopt.OrderType = OrderType;
                t_futopt.SlicedType = slicedType;
                t_futopt.DiscloseQty = discloseQty;

                // The checks further down test t_futopt.Side, while the pricing branches test the
                // side parameter; both hold the same value at this point.
                t_futopt.Side = side;

                t_futopt.Variance = Variance;

                // Any slicing marks the order as a block order and adds the frequency command.
                // This overrides "OrderTicket" in UserKey3.
                if (t_futopt.SlicedType != 0)
                {
                    t_futopt.UserKey3 = "Blocktrader";
                    t_futopt.ExtCommands = "FitOrderFreq=1";
                }

                //=========2020-8-4檢查是否有備兌上鎖問題
                if (t_futopt.PositionEffect == (int)OrderBox.PositionEffect.Open && t_futopt.Symbol.Contains(".SSE."))
                {
                    // The lockable quantity is looked up by the "BrokerID-Account" key and the
                    // underlying symbol, and it is logged before it is compared.
                    int maxCanLocked = this.GetEnableCoverQty(sBrokerID + "-" + sAccount, this.symbol_underlying);
                    Func.SystemLogger(LogStatus.EVENT, this, $"[NewOrderFutureOption] 备兑开仓 PositionEffect=10 {this.symbol_underlying} 最大可解锁={maxCanLocked}");

                    // A negative result skips the check, so the order goes ahead without a
                    // warning.
                    if (maxCanLocked >= 0)
                    {
                        // Point values of the option and of its underlying come from instrument
                        // info as strings. A failed parse below leaves the decimal at 0, which
                        // turns the check off.
                        string lockPointValue = TCoreAPI.Util.GetInstrumentInfo(t_futopt.Symbol).PointValue;
                        string uPointValue = TCoreAPI.Util.GetInstrumentInfo(this.symbol_underlying).PointValue;

                        decimal decLockPointValue = 0, decUPointValue = 0;

                        Decimal.TryParse(lockPointValue, out decLockPointValue);
                        Decimal.TryParse(uPointValue, out decUPointValue);

                        int contractRatio = -1;
                        // If either point value is missing or zero, the ratio stays -1 and no
                        // warning is shown.
                        if (decLockPointValue > 0 && decUPointValue > 0)
                        {
                            // Integer division truncates the ratio. For example, point values
                            // 10000 and 1 give 10000 per contract, and qty 3 gives 30000, which is
                            // compared with maxCanLocked.
                            contractRatio = (int)(decLockPointValue / decUPointValue);
                        }
                        //合約倍數乘以下單張數
                        if (contractRatio > 0)
                        {
                            contractRatio = contractRatio * qty;
                        }

                        Func.SystemLogger(LogStatus.EVENT, this, $"[NewOrderFutureOption] {t_futopt.Symbol} PointValue={lockPointValue} {this.symbol_underlying} PointValue={uPointValue}");
                        // The warning appears only when the needed units exceed the lockable
                        // quantity; equal values pass. For example, with maxCanLocked 20000 and a
                        // need of 30000, the user is asked to confirm.
                        if (contractRatio > 0 && contractRatio > maxCanLocked)
                        {
                            DialogWindow dialog = new DialogWindow(false);
                            // Manual sizing keeps this dialog at a fixed 350 by 200. The merged
                            // warning dialog above is sized to its content's height instead.
                            dialog.SizeToContent = SizeToContent.Manual;
                            dialog.Height = 200;
                            dialog.Width = 350;
                            dialog.checkBox.Visibility = Visibility.Hidden;
                            Window dialog_owner = this.Parent as Window;
                            if (dialog_owner != null)
                            {
                                dialog.Owner = dialog_owner;
                            }
                            else
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }
                            dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k94", "").ToString();
                            dialog.ShowDialog();
                            // As above, only an explicit No cancels; a null result proceeds.
                            if (dialog.DialogResult != null && (bool)dialog.DialogResult == false)
                            {
                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                }
                //=========
                //=========2019-11-1如果是跨所價差，就需要檢查是否使用日內優惠
                if (t_futopt.Symbol.Contains("^"))
                {
                    // A symbol containing "^" is a spread. A numeric SpreadType from instrument
                    // info is set directly. Otherwise FillSpreadOrderSymbolSide returns an order
                    // object that is assigned back, so every later step works on the returned one.
                    string spreadType = Util.GetInstrumentInfo(this.orderData.Symbol).SpreadType;
                    int iSpreadType = 0;
                    if (!(int.TryParse(spreadType, out iSpreadType)))
                    {
                        t_futopt = Util.FillSpreadOrderSymbolSide(t_futopt);
                    }
                    else
                    {
                        t_futopt.SpreadType = iSpreadType;
                    }
                }
                //=========
                switch (OrderType)
                {
                    // Mid and the tick-offset types are sent to the API as limit orders, and their
                    // price text is set further down. The OrderType parameter keeps its first
                    // value, so the later branches still tell these types apart.
                    case (int)OrderBox.DerivOrderType.mid:
                    case (int)OrderBox.DerivOrderType.ticksByASK:
                    case (int)OrderBox.DerivOrderType.ticksByBID:
                    case (int)OrderBox.DerivOrderType.ticksByLAST:
                        {
                            t_futopt.OrderType = (int)OrderBox.DerivOrderType.limit;
                        }
                        break;
                }
                //=========
                if (m_ask > 0 && m_bid > 0)
                {
                    // The stop checks in this block run only when both ask and bid are positive.
                    // With no quote on either side, every stop, trailing and limit-relation check
                    // is skipped.
                    if (new int[] { (int)DerivOrderType.stopMarket, (int)DerivOrderType.stopLimit, (int)DerivOrderType.firmStopMarket, (int)DerivOrderType.firmStopLimit, (int)DerivOrderType.trailingSmartStopMarket, (int)DerivOrderType.trailingSmartStopLimit, (int)DerivOrderType.smartStopMarket, (int)DerivOrderType.smartStopLimit }.Contains(OrderType))
                    {
                        // The stop box is converted to the same 10^10-scaled integer as m_ask and
                        // m_bid, so the comparisons use matching units.
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        // For side 1, a stop below the current ask is rejected. For side 2, a stop
                        // above the bid is rejected.
                        if (t_futopt.Side == 1)
                        {
                            if (stopPrice < this.m_ask)
                            {
                                // Each rejection in this block shows a one-button notice, clears
                                // the auto-close flag and returns before anything is sent.
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = this.Parent as Window;
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k53", "").ToString().Replace("\\n", "\r\n");
                                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                dialog.ShowDialog();

                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (t_futopt.Side == 2)
                        {
                            if (stopPrice > this.m_bid)
                            {
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = this.Parent as Window;
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k54", "").ToString().Replace("\\n", "\r\n");
                                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                dialog.ShowDialog();

                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                    //==========

                    if (new int[] { (int)DerivOrderType.trailingStopMarket, (int)DerivOrderType.trailingStopLimit }.Contains(OrderType))
                    {
                        // Trailing stops use the opposite test. For side 1 a stop above the ask is
                        // rejected, and for side 2 a stop below the bid.
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        if (t_futopt.Side == 1)
                        {
                            if (stopPrice > this.m_ask)
                            {
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = this.Parent as Window;
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k55", "").ToString().Replace("\\n", "\r\n");
                                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                dialog.ShowDialog();

                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (t_futopt.Side == 2)
                        {
                            if (stopPrice < this.m_bid)
                            {
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = this.Parent as Window;
                                dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k56", "").ToString().Replace("\\n", "\r\n");
                                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                dialog.ShowDialog();

                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                    }

                    // For side 1 the limit must be at or above the stop. For side 2 it must be at
                    // or below. Plain stopLimit uses its own messages; the other types share k59
                    // and k60.
                    if (new int[] { (int)DerivOrderType.stopLimit, (int)DerivOrderType.firmStopLimit, (int)DerivOrderType.trailingStopLimit, (int)DerivOrderType.trailingSmartStopLimit }.Contains(OrderType))
                    {
                        // Both prices are scaled from their boxes. For example, with stop 100.0
                        // and limit 99.5, a side 1 order is rejected because its limit lies below
                        // the stop.
                        long stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text);
                        long limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text);
                        if (t_futopt.Side == 1)
                        {
                            if (limitPrice < stopPrice)
                            {
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = this.Parent as Window;
                                if (OrderType == (int)DerivOrderType.stopLimit)
                                {
                                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k57", "").ToString().Replace("\\n", "\r\n");
                                }
                                else
                                {
                                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k59", "").ToString().Replace("\\n", "\r\n");
                                }
                                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                dialog.ShowDialog();

                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (t_futopt.Side == 2)
                        {
                            if (limitPrice > stopPrice)
                            {
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = this.Parent as Window;
                                if (OrderType == (int)DerivOrderType.stopLimit)
                                {
                                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k58", "").ToString().Replace("\\n", "\r\n");
                                }
                                else
                                {
                                    dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k60", "").ToString().Replace("\\n", "\r\n");
                                }
                                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                                dialog.ShowDialog();

                                this.auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                    //==========    
                }

                //==========2019-06-12 for 禁止查詢走勢功能
                switch (OrderType)
                {
                    // Market and firm market orders ask GetNoMarketTrans with the
                    // "BrokerID-Account" key and the symbol. An empty answer passes without a
                    // dialog, and any other text is shown through ShowMarketDialogMessage.
                    case (int)DerivOrderType.firmMarket:
                    case (int)DerivOrderType.market:
                        {
                            String errMsg = this.MutilControl.TradeAPI.GetNoMarketTrans($"{t_futopt.BrokerID}-{t_futopt.Account}", t_futopt.Symbol);

                            Func.SystemLogger(LogStatus.EVENT, this, $"[GetNoMarketTrans] brokerid={t_futopt.BrokerID} account={t_futopt.Account} symbol={t_futopt.Symbol} result={errMsg}");

                            if (errMsg != "")
                            {
                                Window window = TCoreAPI.Util.ShowMarketDialogMessage(errMsg, Window.GetWindow(this), t_futopt.Symbol);
                                // If no dialog window comes back, or its result is not an explicit
                                // No, the order continues.
                                if (window != null)
                                {
                                    // The dialog result is logged before it is tested, so a market
                                    // order the user cancels still leaves a trace.
                                    Func.SystemLogger(LogStatus.EVENT, this, $"[dialog.DialogResult] DialogResult={window.DialogResult}");

                                    if (window.DialogResult != null && (bool)window.DialogResult == false)
                                    {
                                        this.auto_close_order_window = false;
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }

                // The limit price is stored as a scaled integer string. It is shifted by tick
                // steps that favour the fill: buys move up and sells move down.
                if (OrderType == (int)OrderBox.DerivOrderType.limit)
                {
                    Decimal price = 0;

                    price = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_price.Text); //價格 * 10000000000
                    if (tick != 0)
                    {
                        Decimal ticksize = 0;
                        // A tick size that fails to parse stays 0, so the tick shift then adds
                        // nothing to the price.
                        Decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(this.orderData.Symbol).TickSize, out ticksize);

                        // For example, a tick size of 0.2 becomes 2000000000 when scaled.
                        var ticksizeValue = (long)(ticksize * 10000000000);
                        if (side == (int)Side.Buy)
                        {
                            tick = tick;
                        }
                        else if (side == (int)Side.Sell)
                        {
                            // Only sells negate the tick. A side that is neither buy nor sell
                            // keeps it unchanged.
                            tick = tick * -1;
                        }

                        // For example, a buy with tick 3 and tick size 0.2 adds 3 × 2000000000,
                        // which is +0.6 in price.
                        price = price + tick * ticksizeValue;
                    }

                    // ConvertToTrade yields an integer, so the string is plain digits. For
                    // example, 1234.6 is written as "12346000000000".
                    t_futopt.Price = price.ToString();
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.stopMarket)
                {
                    // Synthetic is 0 for the plain stop types. The smart stop types below are sent
                    // as the same stop types with Synthetic = 1.
                    t_futopt.Synthetic = 0;

                    Decimal stopPrice = 0;
                    // Only the stop price is set for a stop market order; Price keeps the empty
                    // default of the new object.
                    stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text); //價格 * 10000000000
                    t_futopt.StopPrice = stopPrice.ToString();

                    t_futopt.TouchField = (int)TouchField.TradePrice;
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.stopLimit)
                {
                    t_futopt.Synthetic = 0;

                    Decimal stopPrice = 0, limitPrice = 0;

                    stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text); //價格 * 10000000000
                    t_futopt.StopPrice = stopPrice.ToString();

                    limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text); //價格 * 10000000000
                    // The limit box fills Price and the stop box fills StopPrice, and both are
                    // written as scaled integer strings.
                    t_futopt.Price = limitPrice.ToString();

                    t_futopt.TouchField = (int)TouchField.TradePrice;
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.smartStopMarket)
                {
                    // The smart stop market is sent as a stopMarket with Synthetic 1. Its stop
                    // price and touch field are set as for the plain stop.
                    t_futopt.OrderType = (int)OrderBox.DerivOrderType.stopMarket;
                    t_futopt.Synthetic = 1;
                    Decimal stopPrice = 0;
                    stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text); //價格 * 10000000000
                    t_futopt.StopPrice = stopPrice.ToString();

                    t_futopt.TouchField = (int)TouchField.TradePrice;
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.smartStopLimit)
                {
                    t_futopt.OrderType = (int)OrderBox.DerivOrderType.stopLimit;
                    t_futopt.Synthetic = 1;

                    Decimal stopPrice = 0, limitPrice = 0;

                    stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text); //價格 * 10000000000
                    t_futopt.StopPrice = stopPrice.ToString();

                    limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text); //價格 * 10000000000
                    t_futopt.Price = limitPrice.ToString();

                    t_futopt.TouchField = (int)TouchField.TradePrice;
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.firmStopMarket)
                {
                    // The firm stop types set only the touch field. No price is read from the
                    // panel here, so the price fields keep the values of the new object.
                    t_futopt.TouchField = (int)TouchField.TradePrice;
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.firmStopLimit)
                {
                    t_futopt.TouchField = (int)TouchField.TradePrice;
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.trailingStopMarket)
                {
                    Decimal stopPrice = 0;

                    stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text); //價格 * 10000000000
                    // Trailing stops carry their trigger in TouchPrice, not StopPrice.
                    t_futopt.TouchPrice = stopPrice.ToString();

                    t_futopt.TouchField = (int)TouchField.TradePrice;

                    // A buy triggers when the trade price rises to the touch price or above. Any
                    // other side triggers when it falls to it or below.
                    if (side == (int)Side.Buy)
                    {
                        t_futopt.TouchCondition = (int)TouchCondition.GreaterAndEqualThan;
                    }
                    else
                    {
                        t_futopt.TouchCondition = (int)TouchCondition.LessAndEqualThan;
                    }

                }
                else if (OrderType == (int)OrderBox.DerivOrderType.trailingStopLimit)
                {
                    Decimal stopPrice = 0, limitPrice = 0;

                    stopPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_stopPrice.Text); //價格 * 10000000000
                    // As in the market variant, the trigger goes in TouchPrice, and the limit from
                    // the limit box goes in Price.
                    t_futopt.TouchPrice = stopPrice.ToString();

                    limitPrice = Util.ConvertToTrade(this.orderData.Symbol, this.textBox_limitPrice.Text); //價格 * 10000000000
                    t_futopt.Price = limitPrice.ToString();

                    t_futopt.TouchField = (int)TouchField.TradePrice;

                    if (side == (int)Side.Buy)
                    {
                        t_futopt.TouchCondition = (int)TouchCondition.GreaterAndEqualThan;
                    }
                    else
                    {
                        t_futopt.TouchCondition = (int)TouchCondition.LessAndEqualThan;
                    }
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.trailingSmartStopMarket)
                {
                    //==============2019-05-09 define price touch
                    t_futopt.TouchField = (int)TouchField.TradePrice;
                    //---------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.trailingSmartStopLimit)
                {
                    //==============2019-05-09 define price touch
                    t_futopt.TouchField = (int)TouchField.TradePrice;
                    //---------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.mid)
                {
                    //==============2019-05-15 modified limit price
                    t_futopt.Price = "MID+0T";
                    //--------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.convertedMid)
                {
                    //==============2019-05-09 modified limit price
                    t_futopt.Price = "0";
                    //--------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.bestBid)
                {
                    //==============2019-05-09 modified limit price
                    t_futopt.Price = "0";
                    //--------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.firmRemianLimit)
                {
                    //==============modified limit price
                    t_futopt.Price = "0";
                    //--------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.firmRemianLimitPlusN)
                {
                    //==============modified limit price
                    t_futopt.Price = "0";
                    //--------------------------------------
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.bestAsk)
                {
                    // Best bid, best ask, converted mid and the firm remain types send the fixed
                    // text "0" as Price instead of a number from the panel. Plain mid sends
                    // "MID+0T".
                    t_futopt.Price = "0";
                }

                //Ticks
                else if (OrderType == (int)OrderBox.DerivOrderType.ticksByASK)
                {
                    // A sell negates the tick offset, so a positive input still means a more
                    // aggressive price.
                    if (tick != 0)
                    {
                        if (side == (int)Side.Buy)
                        {
                            tick = tick;
                        }
                        else if (side == (int)Side.Sell)
                        {
                            tick = tick * -1;
                        }
                    }
                    // A buy is priced from ASK and a sell from BID. Any other side leaves
                    // priceType empty, which gives text such as "+2T".
                    string priceType = "";
                    if (side == (int)Side.Buy)
                    {
                        priceType = "ASK";
                    }
                    else if (side == (int)Side.Sell)
                    {
                        priceType = "BID";
                    }
                    // A negative tick already carries its minus sign. For example, a buy with tick
                    // 2 gives "ASK+2T", and a sell with tick 2 gives "BID-2T".
                    if (tick >= 0)
                    {
                        t_futopt.Price = $"{priceType}+{tick.ToString()}T";
                    }
                    else
                    {
                        t_futopt.Price = $"{priceType}{tick.ToString()}T";
                    }
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.ticksByBID)
                {
                    if (tick != 0)
                    {
                        if (side == (int)Side.Buy)
                        {
                            tick = tick;
                        }
                        else if (side == (int)Side.Sell)
                        {
                            tick = tick * -1;
                        }
                    }
                    string priceType = "";
                    // This mirrors ticksByASK: a buy is priced from BID and a sell from ASK.
                    if (side == (int)Side.Buy)
                    {
                        priceType = "BID";
                    }
                    else if (side == (int)Side.Sell)
                    {
                        priceType = "ASK";
                    }
                    if (tick >= 0)
                    {
                        t_futopt.Price = $"{priceType}+{tick.ToString()}T";
                    }
                    else
                    {
                        t_futopt.Price = $"{priceType}{tick.ToString()}T";
                    }
                }
                else if (OrderType == (int)OrderBox.DerivOrderType.ticksByLAST)
                {
                    if (tick != 0)
                    {
                        if (side == (int)Side.Buy)
                        {
                            tick = tick;
                        }
                        else if (side == (int)Side.Sell)
                        {
                            tick = tick * -1;
                        }
                    }
                    // LAST is used for both sides. Only the sign of the offset depends on the
                    // side.
                    string priceType = "LAST";
                    if (tick >= 0)
                    {
                        t_futopt.Price = $"{priceType}+{tick.ToString()}T";
                    }
                    else
                    {
                        t_futopt.Price = $"{priceType}{tick.ToString()}T";
                    }
                }
                // Builds the readable part of UserKey2. For example, a sell of 4 gives "Sell
                // Qty=4", and an unknown side gives " Qty=4".
                String side_string = "";

                if (side == (int)Side.Buy)
                {
                    side_string = "Buy";
                }
                else if (side == (int)Side.Sell)
                {
                    side_string = "Sell";
                }
                side_string = side_string + " Qty=" + qty;
                
                // UserKey2 carries this JSON. For example, a buy of 2 with stop loss 5 gives
                // {"MSG":"Buy Qty=2","STOP_LOSS":"5","COND":"STOP_LOSS=5"}.
                JObject jsonObj = new JObject();
                jsonObj["MSG"] = side_string;
                
                // The group id starts empty and is filled only when a follow-up condition exists,
                // so the empty test below always holds on its first use.
                string guid = "";
                List<string> list_cond = new List<string>();
                // Stop loss and take profit are distances in ticks from the fill price. Zero means
                // no follow-up order.
                int stopLossPrice = 0, stopProfitPrice = 0;
                // A condition counts only when its box is ticked and its spin box holds a positive
                // value. A ticked box with 0 or no value adds nothing.
                if (this.checkBox_stopLoss.IsChecked == true && this.intUpDown_stopLoss.Value != null && this.intUpDown_stopLoss.Value > 0)
                {
                    jsonObj["STOP_LOSS"] = this.intUpDown_stopLoss.Value.ToString();
                    list_cond.Add("STOP_LOSS=" + this.intUpDown_stopLoss.Value.ToString());

                    // The null default cannot apply here, since the condition already required a
                    // value.
                    stopLossPrice = this.intUpDown_stopLoss.Value ?? 0;
                }
                if (this.checkBox_stopProfit.IsChecked == true && this.intUpDown_stopProfit.Value != null && this.intUpDown_stopProfit.Value > 0)
                {
                    jsonObj["STOP_PROFIT"] = this.intUpDown_stopProfit.Value.ToString();
                    list_cond.Add("STOP_PROFIT=" + this.intUpDown_stopProfit.Value.ToString());

                    stopProfitPrice = this.intUpDown_stopProfit.Value ?? 0;
                }
                if (list_cond.Count > 0)
                {
                    // A group id is created only when at least one follow-up condition exists.
                    if (guid == "")
                    {
                        guid = this.GetGUID();
                    }
                    // The conditions are joined in stop-loss then take-profit order, for example
                    // "STOP_LOSS=5,STOP_PROFIT=8".
                    var cond = string.Join(",", list_cond.ToArray());
                    jsonObj["COND"] = cond;
                }

                // The JSON is written compactly, and the follow-up orders send the same UserKey2
                // because they reuse this object.
                t_futopt.UserKey2 = jsonObj.ToString(Formatting.None);

                // Grouping, the day-trade flag, the trade-cost check and sending all happen only
                // when a trade API is present.
                if (MutilControl.TradeAPI != null)
                {
                    if (guid != "")
                    {
                        // One condition links the orders as OTO (GroupType 3). Two conditions link
                        // them as OTOCO (GroupType 4). The follow-up orders keep the same GroupID.
                        if (list_cond.Count == 1)//OTO
                        {
                            t_futopt.GroupID = "OTOID=" + guid;
                            t_futopt.GroupType = 3;
                        }
                        else if (list_cond.Count == 2)//OCO
                        {
                            t_futopt.GroupID = "OTOCOID=" + guid;
                            t_futopt.GroupType = 4;
                        }
                    }

                    // This test reads the m_orderType field, not the OrderType parameter.
                    if (m_orderType != (int)OrderBox.DerivOrderType.firmMarket)
                    {
                        // DayTrade is set only when the box is ticked. An unticked box leaves it
                        // at the object's default.
                        if (checkBox_dayTrade.IsChecked == true)//是否當沖優惠
                        {
                            t_futopt.DayTrade = 1;
                        }
                    }
                    string checkResult = "";
                    //==========檢查交易費用提示設定
                    if (this.orderData.CheckTradeCostVisibility == Visibility.Visible && this.orderData.CheckTradeCost == true && t_futopt.Side == 2)
                    {
                        // The cost check covers only side 2 orders, and only when the option is
                        // both shown and switched on. Price is read back from the scaled string,
                        // so text such as "BID-2T" fails to parse and is checked as 0.
                        long pri = 0;
                        Int64.TryParse(t_futopt.Price, out pri);
                        var decPrice = (decimal)pri / 10000000000m;
                        // DoCheckTradeCost returns a key string. An empty string lets the order go
                        // straight to NewOrder2.
                        checkResult = this.MutilControl.DoCheckTradeCost(t_futopt.BrokerID, t_futopt.Account, t_futopt.Symbol, t_futopt.OrderQty, decPrice.ToString(), t_futopt.OrderType, t_futopt.PositionEffect, t_futopt.TimeInForce);
                    }
                    //==========
                    if (!string.IsNullOrEmpty(checkResult))
                    {
                        // The loading indicator is shown and the whole panel is disabled while the
                        // parked order waits. This method never enables the panel again.
                        this.orderData.LoadingVisibility = Visibility.Visible;
                        this.IsEnabled = false;

                        // A non-empty result parks the order under that key and disables the
                        // panel, waiting for the cost reply. The one-shot timer fires
                        // CheckTradeCostTimeout after 5000 ms with the same key.
                        this.MutilControl.dict_futopt[checkResult] = t_futopt;
                        
                        var timer = new System.Threading.Timer(this.CheckTradeCostTimeout, checkResult, 5000, 0);
                        // The timer is stored under the same key as the order in dict_futopt. A
                        // second order with the same key would overwrite both entries.
                        this.MutilControl.dict_timer[checkResult] = timer;

                        // Clearing the flag keeps the panel open while the parked order waits for
                        // its reply.
                        this.auto_close_order_window = false;
                    }
                    else
                    {
                        //==========先下NewOrder
                        int ret = MutilControl.TradeAPI.NewOrder2((int)BackOffice.NewFutOptMessage, t_futopt);

                        //=========2019-05-10 Add LOG
                        Func.SystemLogger(LogStatus.EVENT, this, "[New Order] ret=" + ret +
                            " ●[Symbol]" + t_futopt.Symbol.ToString() +
                            " ●[BrokerID]" + t_futopt.BrokerID.ToString() +
                            " ●[Account]" + t_futopt.Account.ToString() +
                            " ●[OrderQty]" + t_futopt.OrderQty.ToString() +
                            " ●[UserKey1]" + t_futopt.UserKey1.ToString() +
                            " ●[UserKey2]" + t_futopt.UserKey2.ToString() +
                            " ●[UserKey3]" + t_futopt.UserKey3.ToString() +
                            " ●[Side]" + t_futopt.Side.ToString() +
                            " ●[OrderType]" + t_futopt.OrderType.ToString() +
                            " ●[PositionEffect]" + t_futopt.PositionEffect.ToString() +
                            " ●[TimeInForce]" + t_futopt.TimeInForce.ToString() +
                            " ●[Price]" + t_futopt.Price.ToString() +
                            " ●[StopPrice]" + t_futopt.StopPrice.ToString() +
                            " ●[TouchPrice]" + t_futopt.TouchPrice.ToString() +
                            " ●[TouchField]" + t_futopt.TouchField.ToString() +
                            " ●[TouchCondition]" + t_futopt.TouchCondition.ToString() +
                            " ●[GroupType]" + t_futopt.GroupType.ToString() +
                            " ●[GroupID]" + t_futopt.GroupID.ToString() +
                            " ●[ExtCommands]" + t_futopt.ExtCommands.ToString() +
                            " ●[Synthetic]" + t_futopt.Synthetic.ToString() +
                            " ●[SlicedType]" + t_futopt.SlicedType.ToString() +
                            " ●[DiscloseQty]" + t_futopt.DiscloseQty.ToString() +
                            " ●[DayTrade]" + t_futopt.DayTrade.ToString() +
                            " ●[Consecutive]" + t_futopt.Consecutive.ToString() +
                            " ●[NumberOfRetries]" + t_futopt.NumberOfRetries.ToString() +
                            " ●[RetryInterval]" + t_futopt.RetryInterval.ToString()
                            );

                        // DayTrade is reset before the object is reused, so the follow-up orders
                        // do not carry it.
                        t_futopt.DayTrade = 0;

                        // A negative return means rejection. Its message is shown, and no
                        // follow-up orders are sent.
                        if (ret < 0)
                        {
                            // GetNewOrderErrorMsg turns the negative return code into the text
                            // that is logged and shown.
                            string errMsg = Util.GetNewOrderErrorMsg(ret);

                            Func.SystemLogger(LogStatus.EVENT, this, "[New Order] error message = " + errMsg);

                            DialogWindow dialog = new DialogWindow(false);
                            dialog.Owner = this.Parent as Window;
                            dialog.txtBlock1.Text = errMsg;
                            dialog.checkBox.Visibility = System.Windows.Visibility.Hidden;
                            dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                            dialog.ShowDialog();

                            this.auto_close_order_window = false;
                        }
                        else
                        {
                            #region sendNewCondOrder
                            //==========判斷是否有觸價停損，並重新送一張價格單(Synthetic)
                            if (stopLossPrice != 0)
                            {
                                // The follow-up orders reuse and change the same object. They keep
                                // symbol, account, quantity, UserKey2 and GroupID from the main
                                // order.
                                t_futopt.Synthetic = 1;
                                // The stop loss is a synthetic stop market order whose trigger is
                                // the fill-relative text in StopPrice. IOC is its time in force
                                // until the matrix lookup changes it.
                                t_futopt.OrderType = (int)DerivOrderType.stopMarket;
                                t_futopt.TimeInForce = (int)OrderBox.TimeInForce.IOC;
                                //====改成當符合該可下單的有效條件 TIF就用該類型
                                #region 取得可供使用者選擇的下單有效條件
                                List<string> tifList;
                                // The first TIF allowed for "STOP" is used, in the order ROD, IOC,
                                // FOK. If "STOP" has no entry, IOC stays.
                                if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                                {
                                    // The matrix maps an order-type key to its allowed
                                    // time-in-force names. Only ROD, IOC and FOK are looked for,
                                    // in that order.
                                    tifList = dict_orderTypeMatrix_synthetic["STOP"];
                                    if (tifList.Contains("ROD"))
                                    {
                                        t_futopt.TimeInForce = (int)OrderBox.TimeInForce.ROD;
                                    }
                                    else if (tifList.Contains("IOC"))
                                    {
                                        t_futopt.TimeInForce = (int)OrderBox.TimeInForce.IOC;
                                    }
                                    else if (tifList.Contains("FOK"))
                                    {
                                        t_futopt.TimeInForce = (int)OrderBox.TimeInForce.FOK;
                                    }
                                }
                                #endregion

                                // The stop loss is on the opposite side. For example, a buy with
                                // stop loss 5 gives a sell triggered at "FILLED-5T", five ticks
                                // below the fill.
                                string stopPriceValue = "";
                                if (side == (int)Side.Buy)
                                {
                                    t_futopt.Side = (int)Side.Sell;
                                    stopPriceValue = "FILLED-" + stopLossPrice + "T";
                                }
                                else
                                {
                                    t_futopt.Side = (int)Side.Buy;
                                    stopPriceValue = "FILLED+" + stopLossPrice + "T";
                                }

                                // Price and TouchPrice are emptied so that a limit or trailing
                                // touch value from the main order does not carry over.
                                t_futopt.Price = "";//停損價-觸發價
                                t_futopt.StopPrice = stopPriceValue;//停損價-觸發<成交價> FILLED+50T
                                t_futopt.TouchPrice = "";
                                // Each follow-up order closes a position, whatever PositionEffect
                                // the main order had.
                                t_futopt.PositionEffect = (int)OrderBox.PositionEffect.Close;

                                // The follow-up's return code is only logged. A negative value
                                // shows no dialog and does not stop the take-profit order that
                                // follows.
                                ret = MutilControl.TradeAPI.NewOrder2((int)BackOffice.NewFutOptMessage, t_futopt);
                                Func.SystemLogger(LogStatus.EVENT, this, "[New Order - StopLoss] ret=" + ret +
                                    " ●[Symbol]" + t_futopt.Symbol.ToString() +
                                    " ●[BrokerID]" + t_futopt.BrokerID.ToString() +
                                    " ●[Account]" + t_futopt.Account.ToString() +
                                    " ●[OrderQty]" + t_futopt.OrderQty.ToString() +
                                    " ●[UserKey1]" + t_futopt.UserKey1.ToString() +
                                    " ●[UserKey2]" + t_futopt.UserKey2.ToString() +
                                    " ●[UserKey3]" + t_futopt.UserKey3.ToString() +
                                    " ●[Side]" + t_futopt.Side.ToString() +
                                    " ●[OrderType]" + t_futopt.OrderType.ToString() +
                                    " ●[PositionEffect]" + t_futopt.PositionEffect.ToString() +
                                    " ●[TimeInForce]" + t_futopt.TimeInForce.ToString() +
                                    " ●[Price]" + t_futopt.Price.ToString() +
                                    " ●[StopPrice]" + t_futopt.StopPrice.ToString() +
                                    " ●[TouchPrice]" + t_futopt.TouchPrice.ToString() +
                                    " ●[TouchField]" + t_futopt.TouchField.ToString() +
                                    " ●[TouchCondition]" + t_futopt.TouchCondition.ToString() +
                                    " ●[GroupType]" + t_futopt.GroupType.ToString() +
                                    " ●[GroupID]" + t_futopt.GroupID.ToString() +
                                    " ●[ExtCommands]" + t_futopt.ExtCommands.ToString() +
                                    " ●[Synthetic]" + t_futopt.Synthetic.ToString() +
                                    " ●[Consecutive]" + t_futopt.Consecutive.ToString() +
                                    " ●[NumberOfRetries]" + t_futopt.NumberOfRetries.ToString() +
                                    " ●[RetryInterval]" + t_futopt.RetryInterval.ToString()
                                    );
                            }
                            // This is built from the state left by the stop-loss order. Every
                            // price field is overwritten below so that none of the stop-loss
                            // values remain.
                            if (stopProfitPrice != 0)
                            {
                                t_futopt.Synthetic = 1;
                                // The take profit is sent as a synthetic trailingStopLimit, with
                                // ROD as its time in force unless the LIT lookup changes it.
                                t_futopt.OrderType = (int)DerivOrderType.trailingStopLimit;
                                t_futopt.TimeInForce = (int)OrderBox.TimeInForce.ROD;
                                //====改成當符合該可下單的有效條件 TIF就用該類型
                                #region 取得可供使用者選擇的下單有效條件
                                List<string> tifList;
                                // TIF is chosen from the "LIT" entry, with ROD kept if there is
                                // none.
                                if (dict_orderTypeMatrix_synthetic.ContainsKey("LIT"))
                                {
                                    tifList = dict_orderTypeMatrix_synthetic["LIT"];
                                    if (tifList.Contains("ROD"))
                                    {
                                        t_futopt.TimeInForce = (int)OrderBox.TimeInForce.ROD;
                                    }
                                    else if (tifList.Contains("IOC"))
                                    {
                                        t_futopt.TimeInForce = (int)OrderBox.TimeInForce.IOC;
                                    }
                                    else if (tifList.Contains("FOK"))
                                    {
                                        t_futopt.TimeInForce = (int)OrderBox.TimeInForce.FOK;
                                    }
                                }
                                #endregion

                                // The take profit is on the opposite side, in the profit
                                // direction. For example, a buy with 8 gives a sell with price and
                                // touch "FILLED+8T".
                                string priceValue = "";
                                if (side == (int)Side.Buy)
                                {
                                    t_futopt.Side = (int)Side.Sell;
                                    priceValue = "FILLED+" + stopProfitPrice + "T";
                                }
                                else
                                {
                                    t_futopt.Side = (int)Side.Buy;
                                    priceValue = "FILLED-" + stopProfitPrice + "T";
                                }
                                // For example, a sell main order with 8 ticks gives a buy
                                // follow-up at "FILLED-8T", and the test below sets its touch
                                // condition to GreaterAndEqualThan.
                                t_futopt.Price = priceValue;
                                t_futopt.StopPrice = "";
                                t_futopt.TouchPrice = priceValue;
                                t_futopt.TouchField = (int)TouchField.TradePrice;
                                // The touch condition follows the side of the follow-up order, not
                                // the side of the main order.
                                if (t_futopt.Side == (int)Side.Buy)
                                {
                                    t_futopt.TouchCondition = (int)TouchCondition.GreaterAndEqualThan;
                                }
                                else
                                {
                                    t_futopt.TouchCondition = (int)TouchCondition.LessAndEqualThan;
                                }
                                t_futopt.PositionEffect = (int)OrderBox.PositionEffect.Close;

                                // As with the stop loss, this return code is only logged.
                                ret = MutilControl.TradeAPI.NewOrder2((int)BackOffice.NewFutOptMessage, t_futopt);
                                Func.SystemLogger(LogStatus.EVENT, this, "[New Order - StopProfit] ret=" + ret +
                                    " ●[Symbol]" + t_futopt.Symbol.ToString() +
                                    " ●[BrokerID]" + t_futopt.BrokerID.ToString() +
                                    " ●[Account]" + t_futopt.Account.ToString() +
                                    " ●[OrderQty]" + t_futopt.OrderQty.ToString() +
                                    " ●[UserKey1]" + t_futopt.UserKey1.ToString() +
                                    " ●[UserKey2]" + t_futopt.UserKey2.ToString() +
                                    " ●[UserKey3]" + t_futopt.UserKey3.ToString() +
                                    " ●[Side]" + t_futopt.Side.ToString() +
                                    " ●[OrderType]" + t_futopt.OrderType.ToString() +
                                    " ●[PositionEffect]" + t_futopt.PositionEffect.ToString() +
                                    " ●[TimeInForce]" + t_futopt.TimeInForce.ToString() +
                                    " ●[Price]" + t_futopt.Price.ToString() +
                                    " ●[StopPrice]" + t_futopt.StopPrice.ToString() +
                                    " ●[TouchPrice]" + t_futopt.TouchPrice.ToString() +
                                    " ●[TouchField]" + t_futopt.TouchField.ToString() +
                                    " ●[TouchCondition]" + t_futopt.TouchCondition.ToString() +
                                    " ●[GroupType]" + t_futopt.GroupType.ToString() +
                                    " ●[GroupID]" + t_futopt.GroupID.ToString() +
                                    " ●[ExtCommands]" + t_futopt.ExtCommands.ToString() +
                                    " ●[Synthetic]" + t_futopt.Synthetic.ToString() +
                                    " ●[Consecutive]" + t_futopt.Consecutive.ToString() +
                                    " ●[NumberOfRetries]" + t_futopt.NumberOfRetries.ToString() +
                                    " ●[RetryInterval]" + t_futopt.RetryInterval.ToString()
                                    );
                            }
                            #endregion
                        }
                    }
                }
                else
                {
                    // With no trading API, the order is passed to the host by message. No group,
                    // day-trade or follow-up orders are set on this path.
                    Func.SendMessage(this, MessageType.FRAMEWORK_NEWFUTOPT_ORDER, t_futopt, "NewOrderBox_NewFutOptOrder");
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and shown, and keeps the panel open like a rejection.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                this.auto_close_order_window = false;
                DialogWindow dialog = new DialogWindow(false);
                dialog.Owner = this.Parent as Window;
                // The exception's own message is shown, with the checkbox and the No button
                // hidden.
                dialog.txtBlock1.Text = ex.Message;
                dialog.checkBox.Visibility = System.Windows.Visibility.Hidden;
                dialog.btn_no.Visibility = System.Windows.Visibility.Hidden;
                dialog.ShowDialog();
            }
        }

        #endregion

    }
}
