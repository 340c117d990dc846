/*
 * Validates and sends a single stock order for the OrderBox panel. NewOrderStock resolves the
 * broker and account from the account combo box or orderData. It then blocks index contracts and
 * checks sellable position or available funds against the shared MutilControl maps. Next it checks
 * stop and limit prices against the cached m_ask/m_bid quote and fills a
 * TCTradeWrapperAPILib.NOPStock, translating the UI order type into the wire order type, price
 * string and trigger fields. The order goes out through MutilControl.TradeAPI.NewOrder2. The
 * method's only output is the auto_close_order_window flag, which reports whether the caller may
 * close the ticket.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using TCoreAPI;
using OrderBoxWindow = BraroVan.OrderBoxWindow;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Builds and submits one stock order from the panel's inputs. Any failed check shows a
        /// dialog, sets auto_close_order_window to false and returns without sending. Returns that
        /// come from a missing account leave the flag as set at 40. An exception is logged and shown,
        /// and clears the flag as well.
        /// </summary>
        private void NewOrderStock(int qty, int side, int OrderType, int TimeInForce, int tick, int slicedType, int discloseQty, int Variance = 0)
        {
            // Every early return after a dialog and every caught exception sets
            // auto_close_order_window to false, so the caller keeps the ticket open for the user
            // to correct the input.
            try
            {
                //加入指數合約的判斷，指數合約無法送單
                if (IsIndexProduct(m_symbol))
                {
                    // Index contracts are rejected before any account lookup. The index check and
                    // the bonds-type lookup use m_symbol, while the order itself is built from
                    // orderData.Symbol.
                    DialogWindow tmp_DialogWindow = new DialogWindow(false)
                    {
                        Owner = (Window)this.Parent,
                        txtBlock1 = { Text = (I4Framework.Func.GetResource("NewOrderBox.CanNotOrderIndex", "该合约为指数合约，无法下单！")).ToString().Replace("\\n", "\r\n") },
                        btn_no = { Visibility = Visibility.Collapsed },
                    };
                    // ShowDialog blocks until the user dismisses the message; only then is the
                    // flag cleared and the method left.
                    tmp_DialogWindow.ShowDialog();
                    auto_close_order_window = false;
                    return;
                }
                // The flag is set to true here, before the account checks. The silent returns for
                // an empty account or broker below therefore leave it true, as does the case where
                // TradeAPI is null.
                auto_close_order_window = true;

                #region 【取得並設定部分變數】

                // Defaults taken from orderData. They are used as they are when no combo-box item
                // is selected but textBox_accountname has text.
                string tmp_BrokerID = orderData.BrokerID;
                string tmp_account = orderData.Account;

                #region 比對帳戶個數不可為0，否則回傳
                if (combobox_account.Items.Count > 0 && combobox_account.SelectedItem != null)
                {
                    // The selected item's Tag is the lookup key. accountGroupMap is checked first
                    // and accountMap second, so when the tag exists in both maps the accountMap
                    // entry wins.
                    string tmp_tag = (combobox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                    if (MutilControl.accountGroupMap.ContainsKey(tmp_tag))
                    {
                        tmp_BrokerID = MutilControl.accountGroupMap[tmp_tag].BrokerID;
                        tmp_account = MutilControl.accountGroupMap[tmp_tag].Account;
                    }
                    if (MutilControl.accountMap.ContainsKey(tmp_tag))
                    {
                        tmp_BrokerID = MutilControl.accountMap[tmp_tag].BrokerID;
                        tmp_account = MutilControl.accountMap[tmp_tag].Account;
                    }
                }
                else if (textBox_accountname.Text == "")
                    return;

                // A blank broker or account aborts with no dialog; nothing is sent.
                if (tmp_account == "" || tmp_BrokerID == "")
                    return;
                #endregion
                // Only the value "1" is compared below. It swaps the sell-side position check for
                // the funds check further down.
                var strBondsType = TCoreAPI.Util.GetBondsType(m_symbol);
                //判斷可平倉部位數量qty是否足夠，不足則跳輸入數量
                //新增選項為當沖不檢查
                if (side == 2 && checkBox_dayTrade.IsChecked == false )
                {
                    // Accumulators for total held quantity and sellable quantity of
                    // orderData.Symbol across the account or its group.
                    int tmp_net_qty = 0;
                    int tmp_long_available = 0;

                    // Position keys have the form "BrokerID-Account". A group key maps to its
                    // member sub-account keys, whose positions are summed.
                    if (MutilControl.accountGroupDetail.ContainsKey(tmp_BrokerID + "-" + tmp_account))
                    {
                        // For each sub-account only the first position with a matching symbol
                        // counts. For example, sub-accounts holding Available 300 and 200 give
                        // tmp_long_available = 500.
                        foreach (var sub_broker_acc in MutilControl.accountGroupDetail[tmp_BrokerID + "-" + tmp_account])
                        {
                            if (MutilControl.dict_position.ContainsKey(sub_broker_acc))
                            {
                                // ToList enumerates a snapshot copy, so the loop does not walk the
                                // shared position list directly while it is read.
                                foreach (var pd in MutilControl.dict_position[sub_broker_acc].ToList())
                                {
                                    if (pd.Symbol == orderData.Symbol)
                                    {
                                        tmp_net_qty += pd.Qty;
                                        tmp_long_available += pd.Available;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else if (MutilControl.dict_position.ContainsKey(tmp_BrokerID + "-" + tmp_account))
                    {
                        foreach (var pd in MutilControl.dict_position[tmp_BrokerID + "-" + tmp_account].ToList())
                        {
                            if (pd.Symbol == orderData.Symbol)
                            {
                                tmp_net_qty = pd.Qty;
                                tmp_long_available = pd.Available;
                                break;
                            }
                        }
                    }

                    // Symbols starting with "TC.S.TWS" bypass the position check entirely.
                    if (!orderData.Symbol.StartsWith("TC.S.TWS"))
                    {
                        // Fails when nothing is held or the sellable amount is below the order
                        // size. For example, Available 500 with qty 600 fails, while Available 600
                        // with qty 600 passes.
                        if (tmp_net_qty <= 0 || tmp_long_available < qty)
                        {
                            // For bonds type "1" the shortfall is ignored here; that case is
                            // handled by the funds check that follows.
                            if (strBondsType != "1")
                            {
                                // Logs the totals and then, below, each contributing position, so
                                // a rejection can be traced to the sub-account figures.
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[TradeAPI_OnAccountUpdate] Accoun t=" + tmp_BrokerID + "-" + tmp_account + " LongAvailable = " + tmp_long_available + " qty = " + qty + " net_qty = " + tmp_net_qty);

                                #region 印出部位詳細資訊
                                // This repeats the same group-versus-single lookup as above purely
                                // for logging, printing one line per matched sub-account.
                                if (MutilControl.accountGroupDetail.ContainsKey(tmp_BrokerID + "-" + tmp_account))
                                {

                                    foreach (var sub_broker_acc in MutilControl.accountGroupDetail[tmp_BrokerID + "-" + tmp_account])
                                    {
                                        if (MutilControl.dict_position.ContainsKey(sub_broker_acc))
                                        {
                                            foreach (var pd in MutilControl.dict_position[sub_broker_acc].ToList())
                                            {
                                                if (pd.Symbol == orderData.Symbol)
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[TradeAPI_OnAccountUpdate] sub_broker_acc=" + sub_broker_acc + " pd.Available = " + pd.Available + " pd.Qty = " + pd.Qty + " Symbol = " + pd.Symbol);
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                }
                                else if (MutilControl.dict_position.ContainsKey(tmp_BrokerID + "-" + tmp_account))
                                {
                                    foreach (var pd in MutilControl.dict_position[tmp_BrokerID + "-" + tmp_account].ToList())
                                    {
                                        if (pd.Symbol == orderData.Symbol)
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "[TradeAPI_OnAccountUpdate] sub_broker_acc=" + tmp_BrokerID + "-" + tmp_account + " pd.Available = " + pd.Available + " pd.Qty = " + pd.Qty + " Symbol = " + pd.Symbol);
                                            break;
                                        }
                                    }

                                }
                                #endregion

                                // The dialog is sized manually to 300 by 150 and its check box and
                                // No button are hidden, leaving only an acknowledgement.
                                DialogWindow tmp_DialogWindow = new DialogWindow(false);
                                tmp_DialogWindow.SizeToContent = System.Windows.SizeToContent.Manual;
                                tmp_DialogWindow.Height = 150;
                                tmp_DialogWindow.Width = 300;

                                tmp_DialogWindow.checkBox.Visibility = Visibility.Collapsed;
                                // Ownership prefers the hosting OrderBoxWindow and otherwise falls
                                // back to the application's main window.
                                OrderBoxWindow tmp_obw = this.Parent as OrderBoxWindow;
                                if (tmp_obw != null)
                                {
                                    tmp_DialogWindow.Owner = tmp_obw;
                                }
                                else
                                {
                                    tmp_DialogWindow.Owner = System.Windows.Application.Current.MainWindow;
                                }
                                tmp_DialogWindow.btn_no.Visibility = Visibility.Collapsed;
                                tmp_DialogWindow.txtBlock1.Text = (I4Framework.Func.GetResource("NewOrderBox.k35", "Available position not enough.")).ToString();
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                }

                // Selling with bonds type "1" requires available funds to exceed the converted
                // transaction value. At least one qualifying account must pass.
                if (side == 2 && strBondsType == "1")
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[strBondsType]  = 1");
                    bool sell_check = false;
                    long transactionValue = 0;
                    // The value is qty times 100. For example, qty 5 gives 500 in the instrument's
                    // currency before conversion.
                    transactionValue = qty * 100;
                    // The instrument currency forms the left side of the exchange-rate pair, and
                    // each account's system currency forms the right side.
                    var transcurrent = TCoreAPI.Util.GetInstrumentInfo(m_symbol).Currency;

                    if (MutilControl.accountGroupDetail.ContainsKey(tmp_BrokerID + "-" + tmp_account))
                    {
                        foreach (var sub_broker_acc in MutilControl.accountGroupDetail[tmp_BrokerID + "-" + tmp_account])
                        {
                            // Only group members whose AccountType contains "S" and that have a
                            // margin record are considered. Any single passing member sets
                            // sell_check.
                            if (MutilControl.dic_BrokerIDAccount2ADIAccount.ContainsKey(sub_broker_acc)
                                && MutilControl.dic_BrokerIDAccount2ADIAccount[sub_broker_acc].AccountType.Contains("S"))
                            {
                                if (MutilControl.marginMap.ContainsKey(sub_broker_acc))
                                {
                                    decimal dTransRate = transactionValue;
                                    string dRate = TCoreAPI.Util.GetCurrencyExchangeRate(transcurrent + "/" + MutilControl.marginMap[sub_broker_acc].Currency2System);
                                    decimal CheckRate;
                                    CheckRate = 0;
                                    // If the rate string does not parse, CheckRate stays 0, which
                                    // makes the converted value 0.
                                    decimal.TryParse(dRate, out CheckRate);
                                    // Example: 500 at rate "7.2" gives 3600, so ExcessEquityQuery
                                    // must be above 3600.
                                    dTransRate = dTransRate * CheckRate;
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[dTransRate] " + dRate + "購買價格" + dTransRate + "可用資金" + MutilControl.marginMap[sub_broker_acc].ExcessEquityQuery);
                                    // long.MinValue in ExcessEquityQuery is excluded explicitly,
                                    // so such a record never passes.
                                    if (MutilControl.marginMap[sub_broker_acc].ExcessEquityQuery > dTransRate && MutilControl.marginMap[sub_broker_acc].ExcessEquityQuery != long.MinValue)
                                    {
                                        sell_check = true;
                                    }
                                }
                            }
                        }
                    }
                    else if (MutilControl.marginMap.ContainsKey(tmp_BrokerID + "-" + tmp_account))
                    {

                        // The single-account path applies the same conversion and threshold to the
                        // account's own margin record.
                        decimal dTransRate = transactionValue;

                        string dRate = TCoreAPI.Util.GetCurrencyExchangeRate(transcurrent + "/" + MutilControl.marginMap[tmp_BrokerID + "-" + tmp_account].Currency2System);
                        decimal CheckRate;
                        CheckRate = 0;
                        decimal.TryParse(dRate, out CheckRate);
                        dTransRate = dTransRate * CheckRate;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[dTransRate] " + dRate + "購買價格" + dTransRate + "可用資金" + MutilControl.marginMap[tmp_BrokerID + "-" + tmp_account].ExcessEquityQuery);
                        if (MutilControl.marginMap[tmp_BrokerID + "-" + tmp_account].ExcessEquityQuery > dTransRate && MutilControl.marginMap[tmp_BrokerID + "-" + tmp_account].ExcessEquityQuery != long.MinValue)
                        {
                            sell_check = true;
                        }
                    }

                    // If no account qualifies, or none has a margin record, the order is refused
                    // with the insufficient-funds message.
                    if (!sell_check)
                    {
                        DialogWindow tmp_DialogWindow = new DialogWindow(false);
                        tmp_DialogWindow.SizeToContent = System.Windows.SizeToContent.Manual;
                        tmp_DialogWindow.Height = 150;
                        tmp_DialogWindow.Width = 300;

                        tmp_DialogWindow.checkBox.Visibility = Visibility.Collapsed;
                        OrderBoxWindow tmp_obw = this.Parent as OrderBoxWindow;
                        if (tmp_obw != null)
                        {
                            tmp_DialogWindow.Owner = tmp_obw;
                        }
                        else
                        {
                            tmp_DialogWindow.Owner = System.Windows.Application.Current.MainWindow;
                        }
                        tmp_DialogWindow.btn_no.Visibility = Visibility.Collapsed;
                        tmp_DialogWindow.txtBlock1.Text = (I4Framework.Func.GetResource("NewOrderBox.k79", "可用资金不足")).ToString();
                        tmp_DialogWindow.ShowDialog();
                        auto_close_order_window = false;
                        return;
                    }
                }

                // From here the order object is filled. UserKey1 carries the member ID, and
                // UserKey3 marks the source, which may be overwritten below for sliced orders.
                var NewOrder = new TCTradeWrapperAPILib.NOPStock();

                NewOrder.Symbol = orderData.Symbol;
                NewOrder.BrokerID = tmp_BrokerID;
                NewOrder.Account = tmp_account;
                NewOrder.OrderQty = qty;

                NewOrder.UserKey1 = TCoreAPI.Member.MemberID;
                NewOrder.UserKey3 = "OrderTicket";

                // UI codes 200 and 300 are mapped to 2 and 3. Every other value is passed through
                // unchanged.
                NewOrder.TimeInForce = TimeInForce;
                if (TimeInForce == 200)
                {
                    NewOrder.TimeInForce = 2;
                }
                else if (TimeInForce == 300)
                {
                    NewOrder.TimeInForce = 3;
                }
                NewOrder.OrderType = OrderType;
                NewOrder.Side = side;

                //0:一般下單
                //1:運算法下單時才需要帶此欄位
                //  如果非0，需要加上 UserKey3="BlockTrader",并且SlicedTypeqty <= DiscloseQty
                NewOrder.SlicedType = slicedType;
                //顯示數量。例如掛買500顆，但只顯示5顆。 Default=0 無訊息
                NewOrder.DiscloseQty = discloseQty;
                //套件對O/F下單無作用。
                //0:下單數量遵守交易所的variance來下單。
                //1:Fit option的證券交易所variance設定，不受下單的variance影響。
                NewOrder.Variance = Variance;

                // A non-zero SlicedType replaces UserKey3 and sets ExtCommands to exactly
                // "FitOrderFreq=1". The day-trade flag appended later is then joined with ";".
                if (NewOrder.SlicedType != 0)
                {
                    NewOrder.UserKey3 = "Blocktrader";
                    NewOrder.ExtCommands = "FitOrderFreq=1";
                }


                #region 【設定下單不同類型時，價格欄位的數量】

                // MID, HIT, JOIN and LAST style orders go out as OrderType 2 with a keyword price
                // string. The later switch still branches on the original OrderType parameter, and
                // 499/599 may overwrite this again.
                switch (OrderType)
                {
                    case 15:
                    case 499:
                    case 599:
                    case 699:
                        NewOrder.OrderType = 2;
                        break;
                }

                //靜滑點與成交訊息的連動
                if (m_ask > 0 && m_bid > 0)
                {
                    // For these types a buy stop must not be below the ask and a sell stop must
                    // not be above the bid. For example, with ask 100, a buy stop at 99 is
                    // rejected.
                    if ((new int[] { 3, 4, 5, 6, 12, 13, 300, 400 }).Contains(OrderType))
                    {
                        // ConvertToTrade turns the textbox text into the integer trade-price form
                        // that m_ask and m_bid are compared against.
                        long stop_price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        if (NewOrder.Side == 1)
                        {
                            if (stop_price < m_ask)
                            {
                                DialogWindow tmp_DialogWindow = new DialogWindow(false)
                                {
                                    Owner = (Window)this.Parent,
                                    txtBlock1 = { Text = (I4Framework.Func.GetResource("NewOrderBox.k53")).ToString().Replace("\\n", "\r\n") },
                                    btn_no = { Visibility = Visibility.Collapsed },
                                };
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (NewOrder.Side == 2)
                        {
                            if (stop_price > m_bid)
                            {
                                DialogWindow tmp_DialogWindow = new DialogWindow(false)
                                {
                                    Owner = (Window)this.Parent,
                                    txtBlock1 = { Text = (I4Framework.Func.GetResource("NewOrderBox.k54")).ToString().Replace("\\n", "\r\n") },
                                    btn_no = { Visibility = Visibility.Collapsed },
                                };
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                    // Types 7 and 8 use the reverse rule: a buy trigger must not be above the ask
                    // and a sell trigger must not be below the bid.
                    if ((new int[] { 7, 8 }).Contains(OrderType))
                    {
                        long stop_price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        if (NewOrder.Side == 1)
                        {
                            if (stop_price > m_ask)
                            {
                                DialogWindow tmp_DialogWindow = new DialogWindow(false)
                                {
                                    Owner = (Window)this.Parent,
                                    txtBlock1 = { Text = (I4Framework.Func.GetResource("NewOrderBox.k55")).ToString().Replace("\\n", "\r\n") },
                                    btn_no = { Visibility = Visibility.Collapsed },
                                };
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (NewOrder.Side == 2)
                        {
                            if (stop_price < m_bid)
                            {
                                DialogWindow tmp_DialogWindow = new DialogWindow(false)
                                {
                                    Owner = (Window)this.Parent,
                                    txtBlock1 = { Text = (I4Framework.Func.GetResource("NewOrderBox.k56")).ToString().Replace("\\n", "\r\n") },
                                    btn_no = { Visibility = Visibility.Collapsed },
                                };
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }
                    // Stop-limit style types also require the limit to be on the right side of the
                    // stop. For example, a buy with stop 100 and limit 99 is rejected.
                    if ((new int[] { 4, 6, 8, 13 }).Contains(OrderType))
                    {
                        long stop_price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        long limit_price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text);
                        if (NewOrder.Side == 1)
                        {
                            if (limit_price < stop_price)
                            {
                                DialogWindow tmp_DialogWindow = new DialogWindow(false);
                                tmp_DialogWindow.Owner = (Window)this.Parent;
                                // Type 4 has its own message keys (k57/k58); the other types in
                                // this set share k59/k60.
                                if (OrderType == 4)
                                {
                                    tmp_DialogWindow.txtBlock1.Text = (I4Framework.Func.GetResource("NewOrderBox.k57")).ToString().Replace("\\n", "\r\n");
                                }
                                else
                                {
                                    tmp_DialogWindow.txtBlock1.Text = (I4Framework.Func.GetResource("NewOrderBox.k59")).ToString().Replace("\\n", "\r\n");
                                }
                                tmp_DialogWindow.btn_no.Visibility = Visibility.Collapsed;
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                        else if (NewOrder.Side == 2)
                        {
                            if (limit_price > stop_price)
                            {
                                DialogWindow tmp_DialogWindow = new DialogWindow(false);
                                tmp_DialogWindow.Owner = (Window)this.Parent;

                                if (OrderType == 4)
                                {
                                    tmp_DialogWindow.txtBlock1.Text = (I4Framework.Func.GetResource("NewOrderBox.k58")).ToString().Replace("\\n", "\r\n");
                                }
                                else
                                {
                                    tmp_DialogWindow.txtBlock1.Text = (I4Framework.Func.GetResource("NewOrderBox.k60")).ToString().Replace("\\n", "\r\n");
                                }
                                tmp_DialogWindow.btn_no.Visibility = Visibility.Collapsed;
                                tmp_DialogWindow.ShowDialog();
                                auto_close_order_window = false;
                                return;
                            }
                        }
                    }

                }

                #endregion

                // This setting defaults to "1" when unset. It decides whether market-type orders
                // on symbols starting with "TC.S.SSE" carry the protect price.
                var EnableMarketProtectPrice = I4Framework.Func.GetAppGlobalPermanentData("EnableMarketProtectPrice", "1", false);

                switch (OrderType)
                {
                    // Types 1 and 25 consult the broker's market-order restriction text. An empty
                    // result means no prompt is shown.
                    case 1:
                    case 25:
                        string no_market_trans = MutilControl.TradeAPI.GetNoMarketTrans(NewOrder.BrokerID + "-" + NewOrder.Account, NewOrder.Symbol);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[GetNoMarketTrans] brokerid=" + NewOrder.BrokerID + " account=" + NewOrder.Account + " symbol=" + NewOrder.Symbol + " result=" + no_market_trans);
                        if (no_market_trans != "")
                        {
                            var dialog = TCoreAPI.Util.ShowMarketDialogMessage(no_market_trans, Window.GetWindow(this), NewOrder.Symbol);
                            if (dialog != null)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[dialog.DialogResult] DialogResult=" + dialog.DialogResult);
                                // Only an explicit false result cancels the order. A null result
                                // or true lets it continue with the market order.
                                if (dialog.DialogResult != null && dialog.DialogResult == false)
                                {
                                    auto_close_order_window = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case 2:
                        // Type 2 uses the price box, optionally shifted by whole ticks in the
                        // direction of the side.
                        long tmp_price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_price.Text);

                        if (tick != 0)
                        {
                            decimal m_minTick = 0;
                            // If TickSize fails to parse, m_minTick stays 0 and the shift is zero.
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(orderData.Symbol).TickSize, out m_minTick);
                            // Tick size is scaled by 10,000,000,000. For example, "0.01" gives
                            // 100,000,000 per tick.
                            long newTick = (long)(m_minTick * 10000000000);

                            if (side == 1)
                            {
                                tick = (1 * tick);
                            }
                            else if (side == 2)
                            {
                                tick = (-1 * tick);
                            }
                            // Example: a buy with tick 2 and tick size 0.01 adds 200,000,000; a
                            // sell with tick 2 becomes -2 and subtracts it. A side other than 1 or
                            // 2 keeps the positive tick.
                            tmp_price = tmp_price + (tick * newTick);
                        }
                        NewOrder.Price = tmp_price.ToString();
                        break;
                    // Type 3 is a plain stop with Synthetic 0, sending only the stop price and
                    // TouchField 1.
                    case 3:
                        NewOrder.Synthetic = 0;
                        long tmp_StopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        NewOrder.StopPrice = tmp_StopPrice.ToString();
                        NewOrder.TouchField = 1;
                        break;
                    // Type 4 sends both the stop price and the limit price from their own boxes.
                    case 4:
                        NewOrder.Synthetic = 0;
                        long tmp_StopPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        NewOrder.StopPrice = tmp_StopPrice1.ToString();
                        long tmp_Price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text);
                        NewOrder.Price = tmp_Price.ToString();
                        NewOrder.TouchField = 1;
                        break;
                    // The UI codes 300 and 400 become wire types 3 and 4 with Synthetic set to 1,
                    // filling the same fields as 3 and 4.
                    case 300:
                        NewOrder.OrderType = 3;
                        NewOrder.Synthetic = 1;
                        long SSTMP_StopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        NewOrder.StopPrice = SSTMP_StopPrice.ToString();
                        NewOrder.TouchField = 1;
                        break;
                    case 400:
                        NewOrder.OrderType = 4;
                        NewOrder.Synthetic = 1;
                        long SSTMP_StopPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        NewOrder.StopPrice = SSTMP_StopPrice1.ToString();
                        long SSTMP_Price = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text);
                        NewOrder.Price = SSTMP_Price.ToString();
                        NewOrder.TouchField = 1;
                        break;
                    // Types 5, 6, 12 and 13 set only TouchField. Their prices are not filled in
                    // this switch.
                    case 5:
                        NewOrder.TouchField = 1;
                        break;
                    case 6:
                        NewOrder.TouchField = 1;
                        break;
                    // Type 7 sends the stop box as TouchPrice with TouchCondition 4; type 8 adds a
                    // limit price and uses TouchCondition 2.
                    case 7:
                        long Tmp_TouchPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);

                        NewOrder.TouchPrice = Tmp_TouchPrice.ToString();
                        NewOrder.TouchField = 1;
                        NewOrder.TouchCondition = 4;
                        break;
                    case 8:
                        long Tmp_TouchPrice2 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_stopPrice.Text);
                        NewOrder.TouchPrice = Tmp_TouchPrice2.ToString();
                        long Tmp_price2 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_limitPrice.Text);
                        NewOrder.Price = Tmp_price2.ToString();
                        NewOrder.TouchField = 1;
                        NewOrder.TouchCondition = 2;
                        break;
                    // Types 10, 11, 22 and 23 carry the protect price only when the setting is "1"
                    // and the symbol starts with "TC.S.SSE"; otherwise Price is left unset.
                    case 10:
                        if (EnableMarketProtectPrice == "1" && NewOrder.Symbol.StartsWith("TC.S.SSE"))
                        {
                            long tmp_ProtectPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_protectPrice.Text);
                            NewOrder.Price = tmp_ProtectPrice.ToString();
                        }
                        break;
                    case 11:
                        if (EnableMarketProtectPrice == "1" && NewOrder.Symbol.StartsWith("TC.S.SSE"))
                        {
                            long tmp_ProtectPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_protectPrice.Text);
                            NewOrder.Price = tmp_ProtectPrice.ToString();
                        }
                        break;
                    case 12:
                        NewOrder.TouchField = 1;
                        break;
                    case 13:
                        NewOrder.TouchField = 1;
                        break;
                    // Type 15 (already sent as OrderType 2) is priced at the mid quote with no
                    // tick offset.
                    case 15:
                        NewOrder.Price = "MID+0T";
                        break;
                    // Types 20, 21 and 24 send the literal price "0".
                    case 20:
                        NewOrder.Price = "0";
                        break;
                    case 21:
                        NewOrder.Price = "0";
                        break;
                    case 22:
                        if (EnableMarketProtectPrice == "1" && NewOrder.Symbol.StartsWith("TC.S.SSE"))
                        {
                            long tmp_ProtectPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_protectPrice.Text);
                            NewOrder.Price = tmp_ProtectPrice.ToString();
                        }
                        break;
                    case 23:
                        if (EnableMarketProtectPrice == "1" && NewOrder.Symbol.StartsWith("TC.S.SSE"))
                        {
                            long tmp_ProtectPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox_protectPrice.Text);
                            NewOrder.Price = tmp_ProtectPrice.ToString();
                        }
                        break;
                    case 24:
                        NewOrder.Price = "0";
                        break;
                    // The broker's order-type matrix is upper-cased so "HIT" matches regardless of
                    // case.
                    case 499:
                        {
                            string ordertypematrix = MutilControl.TradeAPI.GetOrderTypeMatrix(NewOrder.BrokerID, NewOrder.Account, NewOrder.Symbol, 0).ToUpper();
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[GetOrderTypeMatrix] brokerid=" + NewOrder.BrokerID + " account=" + NewOrder.Account + " symbol=" + NewOrder.Symbol + " result=" + ordertypematrix);

                            // With no tick offset and a supported HIT type, the order becomes wire
                            // type 10 unless it is a bond (non-empty bonds type) on a symbol
                            // containing "TC.S.SZSE.". The break leaves the switch with Price
                            // unset.
                            if (ordertypematrix.Contains("HIT") && tick == 0)
                            {
                                if (strBondsType == "" || !NewOrder.Symbol.Contains("TC.S.SZSE."))
                                {
                                    NewOrder.OrderType = 10;
                                    break;
                                }
                            }

                            if (tick != 0)
                            {
                                if (side == 1)
                                {
                                    tick = (1 * tick);
                                }
                                else if (side == 2)
                                {
                                    tick = (-1 * tick);
                                }
                            }

                            // A buy prices off the ask and a sell off the bid. For example, a buy
                            // with tick 2 gives "ASK+2T", a sell with tick 2 gives "BID-2T", and
                            // tick 0 gives "ASK+0T".
                            string str_price = "";
                            if (side == 1)
                            {
                                str_price = "ASK";
                            }
                            else if (side == 2)
                            {
                                str_price = "BID";
                            }
                            // A non-negative tick needs an explicit "+". A negative tick's
                            // ToString already starts with "-".
                            if (tick >= 0)
                            {
                                NewOrder.Price = str_price + "+" + tick.ToString() + "T";
                            }
                            else
                            {
                                NewOrder.Price = str_price + tick.ToString() + "T";
                            }
                        }
                        break;
                    case 599:
                        {
                            // JOIN mirrors HIT: it becomes wire type 11 under the same tick and
                            // symbol conditions, otherwise it falls through to a keyword price.
                            string ordertypematrix = MutilControl.TradeAPI.GetOrderTypeMatrix(NewOrder.BrokerID, NewOrder.Account, NewOrder.Symbol, 0).ToUpper();
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[GetOrderTypeMatrix] brokerid=" + NewOrder.BrokerID + " account=" + NewOrder.Account + " symbol=" + NewOrder.Symbol + " result=" + ordertypematrix);
                            if (ordertypematrix.Contains("JOIN") && tick == 0)
                            {
                                if (strBondsType == "" || !NewOrder.Symbol.Contains("TC.S.SZSE."))
                                {
                                    NewOrder.OrderType = 11;
                                    break;
                                }
                            }

                            if (tick != 0)
                            {
                                if (side == 1)
                                {
                                    tick = (1 * tick);
                                }
                                else if (side == 2)
                                {
                                    tick = (-1 * tick);
                                }
                            }

                            // JOIN uses the opposite reference from HIT: a buy rests on the bid
                            // and a sell on the ask. For example, a buy with tick 1 gives
                            // "BID+1T".
                            string str_price = "";
                            if (side == 1)
                            {
                                str_price = "BID";
                            }
                            else if (side == 2)
                            {
                                str_price = "ASK";
                            }
                            if (tick >= 0)
                            {
                                NewOrder.Price = str_price + "+" + tick.ToString() + "T";
                            }
                            else
                            {
                                NewOrder.Price = str_price + tick.ToString() + "T";
                            }
                        }
                        break;
                    // LAST has no matrix lookup and always prices off the last trade. For example,
                    // a sell with tick 3 gives "LAST-3T".
                    case 699:
                        {
                            if (tick != 0)
                            {
                                if (side == 1)
                                {
                                    tick = (1 * tick);
                                }
                                else if (side == 2)
                                {
                                    tick = (-1 * tick);
                                }
                            }

                            string str_price = "LAST";
                            if (tick >= 0)
                            {
                                NewOrder.Price = str_price + "+" + tick.ToString() + "T";
                            }
                            else
                            {
                                NewOrder.Price = str_price + tick.ToString() + "T";
                            }
                        }
                        break;
                }

                #region 作用修改新的下單介面才生效。
                // UserKey2 holds compact JSON such as {"MSG":"Buy Qty=100"}. A side other than 1
                // or 2 yields just " Qty=100".
                string the_order_side = "";
                switch (side)
                {
                    case 1:
                        the_order_side = "Buy";
                        break;
                    case 2:
                        the_order_side = "Sell";
                        break;
                }
                the_order_side += " Qty=" + qty;
                JObject msg_jObject = new JObject();
                msg_jObject["MSG"] = the_order_side;
                NewOrder.UserKey2 = msg_jObject.ToString(Newtonsoft.Json.Formatting.None);
                #endregion


                // This tests the m_orderType field, not the OrderType parameter. When it is not 1
                // and day trade is ticked, "DayTrade=1" is appended, producing for example
                // "FitOrderFreq=1;DayTrade=1".
                if (m_orderType != 1)
                {
                    if (checkBox_dayTrade.IsChecked == true)
                    {
                        if (NewOrder.ExtCommands.Length > 0)
                        {
                            NewOrder.ExtCommands += ";";
                        }
                        NewOrder.ExtCommands += "DayTrade=1";
                    }

                }

                #endregion

                #region 【呼叫下單WebApi】
                // If TradeAPI is null, nothing is sent and the flag stays true from earlier.
                if (MutilControl.TradeAPI != null)
                {
                    // NewOrder2 is called with 8 and the filled order. A negative return is an
                    // error code, while zero or above leaves the flag true so the ticket may
                    // close.
                    int ret = MutilControl.TradeAPI.NewOrder2(8, NewOrder);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[New Order] ret=" + ret + " ●[Symbol]" + NewOrder.Symbol.ToString() + " ●[BrokerID]" + NewOrder.BrokerID.ToString() + " ●[Account]" + NewOrder.Account.ToString() + " ●[OrderQty]" + NewOrder.OrderQty.ToString() + " ●[UserKey1]" + NewOrder.UserKey1.ToString() + " ●[UserKey2]" + NewOrder.UserKey2.ToString() + " ●[UserKey3]" + NewOrder.UserKey3.ToString() + " ●[Side]" + NewOrder.Side.ToString() + " ●[OrderType]" + NewOrder.OrderType.ToString() + " ●[TimeInForce]" + NewOrder.TimeInForce.ToString() + " ●[Price]" + NewOrder.Price.ToString() + " ●[StopPrice]" + NewOrder.StopPrice.ToString() + " ●[ExtCommands]" + NewOrder.ExtCommands.ToString() + " ●[Synthetic]" + NewOrder.Synthetic.ToString() + " ●[SliceType]" + NewOrder.SlicedType.ToString() + " ●[DiscloseQty]" + NewOrder.DiscloseQty.ToString() + " ●[Variance]" + NewOrder.Variance.ToString());
                    if (ret < 0)
                    {
                        // The error code is turned into display text, which is logged and then
                        // shown to the user.
                        string tmp_err = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[New Order] error message = " + tmp_err);

                        DialogWindow tmp_DialogWindow = new DialogWindow(false)
                        {
                            Owner = (Window)this.Parent,
                            txtBlock1 = { Text = tmp_err },
                            checkBox = { Visibility = Visibility.Collapsed },
                            btn_no = { Visibility = Visibility.Collapsed },
                        };
                        tmp_DialogWindow.ShowDialog();
                        auto_close_order_window = false;
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Any exception is logged at ERROR level with its stack trace before the flag is
                // cleared.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                auto_close_order_window = false;
                // The owner is taken with "as", so a parent that is not a Window gives a null
                // owner here instead of throwing again inside the handler.
                DialogWindow tmp_DialogWindow = new DialogWindow(false)
                {
                    Owner = this.Parent as Window,
                    txtBlock1 = { Text = ex.Message },
                    checkBox = { Visibility = Visibility.Collapsed },
                    btn_no = { Visibility = Visibility.Collapsed },
                };
                tmp_DialogWindow.ShowDialog();
            }
        }
    }
}
