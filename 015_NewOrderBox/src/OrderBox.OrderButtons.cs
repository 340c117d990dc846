/*
 * Handles the order box's buttons. Buy and sell set m_side (1 buy, 2 sell), and the limit variants
 * first refresh the visible position-effect choices through ChangeCoverSetting. All of them then
 * submit through btn_ok_Click. That method checks that an account is chosen and, for stock and
 * option symbols, that entered prices are positive and inside the limit band, then calls NewOrder,
 * which turns the form into order arguments and dispatches to NewOrderStock or
 * NewOrderFutureOption by symbol prefix. The fields m_side, m_orderType and
 * auto_close_order_window carry state between these calls. Helpers check lot multiples, build
 * warning prompts and classify index symbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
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
        /// Rebuilds which position-effect entries are visible for symbol. It first hides entries 0
        /// to 4, then shows them again from the instrument's semicolon-separated PositionEffect
        /// list and settings, and shows entries 5 and 6 by exchange and account. For example,
        /// PositionEffect "O;C" shows entries 1 and 2, and an empty string shows those same two.
        /// Any exception is logged and swallowed, leaving visibility as far as it had been set.
        /// </summary>
        private void ChangeCoverSetting(string symbol, int side)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, $"[ChangeCoverSetting] m_type={m_type} m_covered={m_covered}");
                //重新讀取商品的配置，避免傳入的商品參數與訂單窗口不符
                string positioneffect = Util.GetInstrumentInfo(symbol).PositionEffect;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, $"symbol={symbol} info.PositionEffect={positioneffect}");
                // Splitting an empty string yields one empty token, so the token checks below all
                // fail for it; the explicit comparisons with "" cover that case.
                string[] arr = positioneffect.Split(';');

                ComboBoxItem comboBoxItem = null;

                // Every one of the first five entries is collapsed first, so choices from a
                // previously shown symbol do not stay visible; the checks below turn entries back
                // on where they apply.
                comboBoxItem = combobox_PositionEffect.Items[0] as ComboBoxItem;
                comboBoxItem.Visibility = Visibility.Collapsed;
                comboBoxItem = combobox_PositionEffect.Items[1] as ComboBoxItem;
                comboBoxItem.Visibility = Visibility.Collapsed;
                comboBoxItem = combobox_PositionEffect.Items[2] as ComboBoxItem;
                comboBoxItem.Visibility = Visibility.Collapsed;
                comboBoxItem = combobox_PositionEffect.Items[3] as ComboBoxItem;
                comboBoxItem.Visibility = Visibility.Collapsed;
                comboBoxItem = combobox_PositionEffect.Items[4] as ComboBoxItem;
                comboBoxItem.Visibility = Visibility.Collapsed;

                // Matching is by whole token, so "AC" in a list like "O;AC" shows entry 0, but a
                // token such as "ACX" does not.
                if (arr.Contains("A") || arr.Contains("AC"))
                {
                    comboBoxItem = combobox_PositionEffect.Items[0] as ComboBoxItem;
                    comboBoxItem.Visibility = Visibility.Visible;
                }

                // An instrument with an empty PositionEffect still offers both entry 1 and entry
                // 2.
                if (arr.Contains("O") || positioneffect == "")
                {
                    comboBoxItem = combobox_PositionEffect.Items[1] as ComboBoxItem;
                    comboBoxItem.Visibility = Visibility.Visible;
                }
                if (arr.Contains("C") || positioneffect == "")
                {
                    comboBoxItem = combobox_PositionEffect.Items[2] as ComboBoxItem;
                    comboBoxItem.Visibility = Visibility.Visible;
                }

                // The selected account item's Tag is the id used in the map lookups below. With no
                // selection, the id stays empty and the lookups search for the empty string; a
                // selected item with a null Tag throws and lands in the catch.
                ComboBoxItem selectItem = combobox_account.SelectedItem as ComboBoxItem;
                String accountgroupid = "";
                if (selectItem != null)
                {
                    accountgroupid = selectItem.Tag.ToString();
                }

                String hideCoverage = Func.GetAppGlobalPermanentData("NewOrderBoxHideCoverOpen", "0", false);
                String hideCloseOrder = Func.GetAppGlobalPermanentData("NewOrderBoxHideCoverClose", "0", false);

                // Entries 3 and 4 can only reappear for symbols starting with TC.O.SSE. or
                // TC.O.SZSE. that contain .C.; the EnableCoverage setting, default "1", then
                // decides. For every other symbol they stay collapsed from the reset above.
                if (symbol.StartsWith("TC.O.SSE.") || symbol.StartsWith("TC.O.SZSE."))
                {
                    if (symbol.Contains(".C."))
                    {
                        if (Func.GetAppGlobalPermanentData("EnableCoverage", "1", false) == "1")
                        {
                            (combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility = Visibility.Visible;
                            (combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility = Visibility.Visible;
                        }
                        else
                        {
                            (combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility = Visibility.Collapsed;
                            (combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // Entries 5 and 6 apply only to symbols containing .SHFE. or .INE. They show when
                // the account's SubjoinType is empty, which includes an id found in neither map.
                // accountMap is checked before accountGroupMap, so an id present in both takes its
                // value from accountMap.
                if (symbol.Contains(".SHFE.") || symbol.Contains(".INE."))
                {
                    String subjoinType = "";
                    if (MutilControl.accountMap.ContainsKey(accountgroupid))
                    {
                        subjoinType = MutilControl.accountMap[accountgroupid].GetStringItem("SubjoinType");
                    }
                    else if (MutilControl.accountGroupMap.ContainsKey(accountgroupid))
                    {
                        subjoinType = MutilControl.accountGroupMap[accountgroupid].GetStringItem("SubjoinType");
                    }

                    if (subjoinType == "")
                    {
                        ComboBoxItem item1 = combobox_PositionEffect.Items[5] as ComboBoxItem;
                        ComboBoxItem item2 = combobox_PositionEffect.Items[6] as ComboBoxItem;
                        item1.Visibility = Visibility.Visible;
                        item2.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ComboBoxItem item1 = combobox_PositionEffect.Items[5] as ComboBoxItem;
                        ComboBoxItem item2 = combobox_PositionEffect.Items[6] as ComboBoxItem;
                        item1.Visibility = Visibility.Collapsed;
                        item2.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ComboBoxItem item1 = combobox_PositionEffect.Items[5] as ComboBoxItem;
                    ComboBoxItem item2 = combobox_PositionEffect.Items[6] as ComboBoxItem;
                    item1.Visibility = Visibility.Collapsed;
                    item2.Visibility = Visibility.Collapsed;
                }

                // If the current choice was just hidden, the selection is cleared and moved to the
                // first visible entry in item order; when none is visible, SelectedIndex stays -1.
                // A visible current choice is left untouched.
                comboBoxItem = combobox_PositionEffect.SelectedItem as ComboBoxItem;
                if (comboBoxItem != null && comboBoxItem.Visibility == Visibility.Collapsed)
                {
                    combobox_PositionEffect.SelectedIndex = -1;
                    foreach (ComboBoxItem item in combobox_PositionEffect.Items)
                    {
                        if (item.Visibility == Visibility.Visible)
                        {
                            combobox_PositionEffect.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// m_orderType is forced to market only for this one submit and reset afterwards. If
        /// btn_ok_Click throws, the reset still runs. ChangeCoverSetting is not called on the
        /// market path, unlike the limit buttons.
        /// </summary>
        private void btn_sellMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The side stays in m_side after the call, so later code reading m_side sees the
                // last pressed side.
                m_side = 2;
                m_orderType = 1;
                try
                {
                    // Passing null sender and args is harmless because btn_ok_Click reads neither.
                    btn_ok_Click(null, null);
                }
                finally
                {
                    m_orderType = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
        }

        /// <summary>
        /// Limit sell: sets side 2, refreshes the position-effect choices for the current symbol,
        /// then runs the same submit path as the OK button. Errors from either step are logged, not
        /// shown.
        /// </summary>
        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = 2;
                // Runs before submitting because ChangeCoverSetting may move the combo selection
                // off a now-hidden entry, and NewOrder parses the position effect from that
                // selection.
                ChangeCoverSetting(orderData.Symbol, m_side);
                btn_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
        }

        /// <summary>
        /// Market buy mirrors btn_sellMarket_Click with side 1. The inner finally returns
        /// m_orderType to 0 even if submitting throws, and the outer catch then logs that
        /// exception.
        /// </summary>
        private void btn_buyMarket_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = 1;
                m_orderType = 1;
                try
                {
                    btn_ok_Click(null, null);
                }
                finally
                {
                    m_orderType = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
        }

        /// <summary>
        /// Limit buy: same sequence as btn_sell_Click with side 1.
        /// </summary>
        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_side = 1;
                ChangeCoverSetting(orderData.Symbol, m_side);
                btn_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
        }

        /// <summary>
        /// Closes only when the control's direct parent is an OrderBoxWindow; otherwise the click
        /// does nothing. Product and all other subscriptions are released before the window closes.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            OrderBoxWindow window = (this.Parent as OrderBoxWindow);
            if (window != null)
            {
                UnSubProduct();
                UnSubAll();
                window.WindowClose();

                if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                {
                    // Workaround to localize focus, without this line the focus
                    // will be back to main window.
                    Thread.Sleep(10);
                    // The main window is reactivated only when it is visible, after the short
                    // blocking pause on the UI thread.
                    Application.Current.MainWindow.Activate();
                }
            }
        }

        /// <summary>
        /// Returns false only for TC.S. symbols that Util.GetBondsType reports as a bond. Buys must
        /// be a multiple of m_long_qty, and sells pass when qty is a multiple of m_short_qty or
        /// matches the odd remainder of the available position. Non-bond and non-TC.S. symbols
        /// always pass. With m_long_qty 10, a buy of 30 passes and 25 fails. An empty quantity
        /// spinner throws on .Value, and a lot size of 0 throws on the modulo; neither is caught
        /// here.
        /// </summary>
        private bool checkBondCanOrder()
        {
            int qty = intUpDown_qty.Value.Value;
            if (m_symbol.StartsWith("TC.S."))
            {
                if (Util.GetBondsType(m_symbol) != "")
                {
                    if (m_side == (int)Define.SIDE.SIDE_BUY)
                    {
                        if (qty % m_long_qty == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (m_side == (int)Define.SIDE.SIDE_SELL)
                    {
                        bool check = false;
                        int current = 0;
                        // A BrokerID-Account key found in accountGroupDetail names a group. The
                        // available quantity for this symbol is summed over each member account's
                        // first matching position, using ToList copies of the position lists.
                        if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            foreach (var account in MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account])
                            {
                                if (MutilControl.dict_position.ContainsKey(account))
                                {
                                    var list = MutilControl.dict_position[account].ToList();
                                    foreach (var position in list)
                                    {
                                        if (position.Symbol == orderData.Symbol)
                                        {
                                            current = current + position.Available;
                                            break;
                                        }
                                    }
                                }
                            }//foreach
                        }
                        else
                        {
                            // A single account takes the Available of its first matching position
                            // instead of a sum; with no position, current stays 0.
                            if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                            {
                                var list = MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList();
                                foreach (var position in list)
                                {
                                    if (position.Symbol == orderData.Symbol)
                                    {
                                        current = position.Available;
                                        break;
                                    }
                                }
                            }
                        }

                        // Example with lot 10 and 47 available: qty 40 passes as a multiple, qty 7
                        // passes as equal to 47 % 10, qty 17 passes because 17 % 10 equals 47 %
                        // 10, and qty 5 fails.
                        if (current % m_short_qty == qty || qty % m_short_qty == 0 || current % m_short_qty == qty % m_short_qty)
                        {
                            check = true;
                        }
                        if (check)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    // Reached for a bond whose side is neither buy nor sell.
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Counterpart of checkBondCanOrder for TC.S. stocks with a fixed lot of 100. Bonds return
        /// true here, buys must be whole hundreds, and sells follow the same remainder rule against
        /// the available position, summed over a group's accounts. Non-TC.S. symbols pass; a TC.S.
        /// stock whose side is neither buy nor sell fails.
        /// </summary>
        private bool checkStockCanOrder()
        {
            int qty = intUpDown_qty.Value.Value;
            if (m_symbol.StartsWith("TC.S."))
            {
                if (Util.GetBondsType(m_symbol) != "")
                {
                    return true;
                }

                if (m_side == (int)Define.SIDE.SIDE_BUY)
                {
                    if (qty % 100 == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (m_side == (int)Define.SIDE.SIDE_SELL)
                {
                    bool check = false;
                    int current = 0;
                    if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                    {
                        foreach (var account in MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account])
                        {
                            if (MutilControl.dict_position.ContainsKey(account))
                            {
                                var list = MutilControl.dict_position[account].ToList();
                                foreach (var position in list)
                                {
                                    if (position.Symbol == orderData.Symbol)
                                    {
                                        current = current + position.Available;
                                        break;
                                    }
                                }
                            }
                        }//foreach
                    }
                    else
                    {
                        if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                        {
                            var list = MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList();
                            foreach (var position in list)
                            {
                                if (position.Symbol == orderData.Symbol)
                                {
                                    current = position.Available;
                                    break;
                                }
                            }
                        }
                    }
                    // Example with 250 available: sells of 200, 50 and 150 pass (150 % 100 equals
                    // 250 % 100), while 30 fails because its remainder is 30, not 50.
                    if (current % 100 == qty || qty % 100 == 0 || current % 100 == qty % 100)
                    {
                        check = true;
                    }
                    if (check)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Folds three warning conditions into one code. E is near expiry (m_left_day between 0 and
        /// min_left_day, symbol not containing TC.F2.). A is a non-empty SetPRIADJ. D is
        /// stackPanel_msg2 being visible. The codes are 1 = E+A, 2 = E, 3 = A, 4 = D, 5 = A+D, 6 =
        /// E+D, 7 = all three and 0 = none, matching the type codes EndDataNSetPRIADJString
        /// decodes. Close-type position effects always give 0.
        /// </summary>
        private int checkEndDataNSetPRIADJ(string symbol, int PositionEffect) {
            int result = 0;

            //要下回補單時不判斷
            if (PositionEffect == (int)Define.PositionEffect.PE_Close || PositionEffect == (int)Define.PositionEffect.PE_CloseBackHair ||
                PositionEffect == (int)Define.PositionEffect.PE_CloseBackOption || PositionEffect == (int)Define.PositionEffect.PE_CloseToday) {
                result = 0; 
            } else if (stackPanel_msg2.Visibility == Visibility.Visible && Util.GetInstrumentInfo(symbol).SetPRIADJ != "" && m_left_day <= min_left_day && m_left_day >= 0
              && !symbol.Contains("TC.F2.")) {
                result = 7; //同時成立
            } else if (stackPanel_msg2.Visibility == Visibility.Visible && Util.GetInstrumentInfo(symbol).SetPRIADJ != "") {
                result = 5; //同時成立
            } else if (Util.GetInstrumentInfo(symbol).SetPRIADJ != "" && m_left_day <= min_left_day && m_left_day >= 0 && !symbol.Contains("TC.F2.")) {
                result = 1; //同時成立
            } else if (stackPanel_msg2.Visibility == Visibility.Visible && m_left_day <= min_left_day && m_left_day >= 0
              && !symbol.Contains("TC.F2.")) {
                result = 6; //同時成立
            } else if (m_left_day <= min_left_day && m_left_day >= 0 && !symbol.Contains("TC.F2.")) {
                result = 2;
            } else if (Util.GetInstrumentInfo(symbol).SetPRIADJ != "") {
                result = 3;
            } else if (stackPanel_msg2.Visibility == Visibility.Visible) {
                result = 4;
            } else {
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Builds a multiline confirmation prompt. Each warning block is a warning sign, a
        /// localized title, the symbol name and a message with its placeholder filled, followed by
        /// a blank line, and the prompt always ends with the continue question. Returns empty when
        /// symbol is empty or QuoteAPI is null. Replace substitutes every lowercase n in the
        /// resource text, so a localized message may use n only as the placeholder.
        /// </summary>
        private string EndDataNSetPRIADJString(string symbol, int type, bool bBreakRefPrice, bool bOrderPriceShift) {
            if (symbol == "" || QuoteAPI == null) {
                return "";
            }
            String string1 = "";
            // With type 7, the expiry, adjustment and Delta blocks all appear in that order,
            // followed by any price warnings.
            if (type == 1 || type == 2 || type == 6 || type == 7) {
                String string1a = ((string)Func.GetResource("NewOrderBox.k81", "合约到期提醒")).ToString();
                String string1b = QuoteAPI.GetSymbolName(symbol);
                String string1c = ((string)Func.GetResource("NewOrderBox.k82", "合约将在n天后到期")).ToString();
                string1c = string1c.Replace("n", m_left_day.ToString());
                string1 = "⚠️" + string1a + "\n" + string1b + " " + string1c;
                string1 += "\n\n";
            }

            if (type == 1 || type == 3 || type == 5 || type == 7) {
                String string2a = ((string)Func.GetResource("NewOrderBox.k83", "合约调整提醒")).ToString();
                String string2b = QuoteAPI.GetSymbolName(symbol);
                String string2c = ((string)Func.GetResource("NewOrderBox.k84", "合约经过调整，合约单位为n")).ToString();
                string2c = string2c.Replace("n", Util.GetInstrumentInfo(symbol).PointValue);
                string1 = string1 + "⚠️" + string2a + "\n" + string2b + " " + string2c;
                string1 += "\n\n";
            }

            if (type == 4 || type == 5 || type == 6 || type == 7) {
                String string3a = ((string)Func.GetResource("NewOrderBox.k87", "严重价外提醒")).ToString();
                String string3b = QuoteAPI.GetSymbolName(symbol);
                String string3c = ((string)Func.GetResource("NewOrderBox.k88", "合约Delta=n,严重价外")).ToString();
                string3c = string3c.Replace("n", m_delta);
                string1 = string1 + "⚠️" + string3a + "\n" + string3b + " " + string3c;
                string1 += "\n\n";
            }
            // The two price flags work independently of type, so type 0 with both flags set yields
            // just those two blocks and the question.
            if (bBreakRefPrice) {
                string ss1 = ((string)Func.GetResource("NewOrderBox.CheckBreakRefPrice", "下单价格可能会触发熔断")).ToString();
                string1 = string1 + "⚠️" + ss1;
                string1 += "\n\n";
            }
            if (bOrderPriceShift) {
                string ss1 = ((string)Func.GetResource("NewOrderBox.OrderPriceShift", "委托价格可能偏移较大")).ToString();
                string1 = string1 + "⚠️" + ss1;
                string1 += "\n\n";
            }
            string1 += ((string)Func.GetResource("NewOrderBox.k85", "是否继续下单?")).ToString();
            return string1;
        }

        /// <summary>
        /// The limit-up/limit-down check applies only to stock and option symbols, or TAS, on
        /// non-market orders, and is skipped when the system name contains JALRELOR. An
        /// out-of-range price is rejected only when both limits are positive, so missing limits (0)
        /// disable the check.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            decimal dPrice = 0;
            decimal.TryParse(textBox_price.Text, out dPrice);
            // These reads and conversions sit before the try, so an empty quantity spinner or a
            // conversion error escapes this method; the buy and sell handlers catch and log it.
            int qty = intUpDown_qty.Value.Value;
            // The band check below compares these converted trade-unit values, not dPrice.
            decimal dNowPrice = (decimal)Util.ConvertToTrade(m_symbol, textBox_price.Text);
            decimal dupperlimitprice = (decimal)Util.ConvertToTrade(m_symbol, orderData.UpperLimitPrice);
            decimal dlowerlimitprice = (decimal)Util.ConvertToTrade(m_symbol, orderData.LowerLimitPrice);
            Func.SystemLogger(Define.LogStatus.DEBUG, this, $"[btn_ok_Click] qty={qty} dPrice={dNowPrice} upperlimitprice={dupperlimitprice} lowerlimitprice={dlowerlimitprice}");
            try
            {
                // With no account, or with no selected account and no typed name, a notice is
                // shown modally and the order box closes when hosted in an OrderBoxWindow. No
                // order is sent.
                if (orderData.Account == "" || (combobox_account.SelectedItem == null && textBox_accountname.Text == ""))
                {
                    DialogWindow dlg = new DialogWindow(false);
                    dlg.Owner = (this.Parent as OrderBoxWindow) != null ? (OrderBoxWindow)this.Parent : Application.Current.MainWindow;
                    dlg.SizeToContent = SizeToContent.Manual;
                    dlg.Height = 150;
                    dlg.Width = 300;
                    dlg.checkBox.Visibility = Visibility.Collapsed;
                    dlg.btn_no.Visibility = Visibility.Collapsed;
                    dlg.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    dlg.ShowDialog();
                    OrderBoxWindow window = this.Parent as OrderBoxWindow;
                    if (window != null)
                    {
                        UnSubAll();
                        window.WindowClose();
                    }
                    return;
                }

                // Price checks run only for non-market orders, and only while the market-price box
                // is collapsed.
                if (m_orderType != (int)Define.ORDER_TYPE.OT_Market && textBox_price_market.Visibility == Visibility.Collapsed)
                {
                    if (!Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToUpper().Contains("JALRELOR"))
                    {
                        if (orderData.Symbol.StartsWith("TC.S") || orderData.Symbol.StartsWith("TC.O"))
                        {
                            //股票、期貨報價只需要用到lowerLimitPrice和upperLimitPrice兩個欄位就可以判斷
                            //是否為漲跌停，這樣以後擴充其他產品也只需要填這兩個欄位就可以用了
                            //dPrice小於0時 讓人家改訂單價格
                            if (IsTAS == false)
                            {
                                bool bShowError = false;
                                // A price row counts only when its grid row has nonzero height.
                                // Unparsable text parses to 0 and is rejected just like 0 or a
                                // negative value.
                                if (grid_price.Height != new GridLength(0)) {
                                    decimal dprice = 0;
                                    decimal.TryParse(textBox_price.Text, out dprice);
                                    if (dprice <= 0m) {
                                        bShowError = true;
                                    }
                                }
                                if (grid_limitPrice.Height != new GridLength(0)) {
                                    decimal dprice = 0;
                                    decimal.TryParse(textBox_limitPrice.Text, out dprice);
                                    if (dprice <= 0m) {
                                        bShowError = true;
                                    }
                                }
                                if (grid_stopPrice.Height != new GridLength(0)) {
                                    decimal dprice = 0;
                                    decimal.TryParse(textBox_stopPrice.Text, out dprice);
                                    if (dprice <= 0m) {
                                        bShowError = true;
                                    }
                                }
                                if (bShowError) {
                                    DialogWindow dlg = new DialogWindow(false);
                                    // The owner falls back to the main window when the parent is
                                    // not a Window, so the modal notice always has an owner.
                                    dlg.Owner = (this.Parent as Window) != null ? (Window)this.Parent : Application.Current.MainWindow;
                                    dlg.SizeToContent = SizeToContent.Manual;
                                    dlg.Height = 170;
                                    dlg.Width = 300;
                                    dlg.checkBox.Visibility = Visibility.Collapsed;
                                    dlg.btn_no.Visibility = Visibility.Collapsed;
                                    dlg.txtBlock1.Text = $"价格不能为 0 或负数，请重新输入";
                                    dlg.ShowDialog();

                                    // Clearing auto_close_order_window keeps the window open after
                                    // a rejection; NewOrder sets it back to true on the next pass
                                    // that reaches it.
                                    auto_close_order_window = false;
                                    return;
                                }
                            }

                        }

                        if (orderData.Symbol.StartsWith("TC.S") || orderData.Symbol.StartsWith("TC.O") || IsTAS)
                        {
                            // Example: with limits 9.00 and 11.00, a price of 11.50 shows the
                            // out-of-range notice and returns; if either limit is 0, the same
                            // price passes to NewOrder.
                            if (dNowPrice < dlowerlimitprice || dNowPrice > dupperlimitprice)
                            {
                                if (dlowerlimitprice > 0 && dupperlimitprice > 0)
                                {
                                    DialogWindow dlg = new DialogWindow(false);
                                    dlg.Owner = (this.Parent as Window) != null ? (Window)this.Parent : Application.Current.MainWindow;
                                    dlg.SizeToContent = SizeToContent.Manual;
                                    dlg.Height = 170;
                                    dlg.Width = 300;
                                    dlg.checkBox.Visibility = Visibility.Collapsed;
                                    dlg.btn_no.Visibility = Visibility.Collapsed;
                                    dlg.txtBlock1.Text = Func.GetResource("NewOrderBox.k76", "超出涨跌停价格，请重新输入。").ToString();
                                    dlg.ShowDialog();

                                    auto_close_order_window = false;
                                    return;
                                }
                            }
                        }
                    }
                }

                // NewOrder catches and logs its own errors, so control always reaches the
                // auto-hide logic. When AutoHide is off, the window stays open whatever
                // auto_close_order_window holds.
                NewOrder();

                //自動關閉的話要closeOrderWindow 並且重新activate MainWindow
                if (!AutoHide)
                {
                    return;
                }
                if (auto_close_order_window)
                {
                    // Closing repeats the unsubscribe, close and reactivate steps of
                    // btn_cancel_Click, except that UnSubProduct is not called here.
                    OrderBoxWindow window = this.Parent as OrderBoxWindow;
                    if (window != null)
                    {
                        UnSubAll();
                        window.WindowClose();
                        if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                        {
                            // Workaround to localize focus, without this line the focus
                            // will be back to main window.
                            Thread.Sleep(10);
                            Application.Current.MainWindow.Activate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Turns the form into order arguments and dispatches by symbol prefix. TC.S goes to
        /// NewOrderStock, and TC.F or TC.O to NewOrderFutureOption with the position effect. Other
        /// prefixes, or a quantity of 0 or less, send nothing. The position effect defaults to 4
        /// when nothing is selected. Any exception, such as a null selection or an unparsable Tag,
        /// is logged and aborts the order.
        /// </summary>
        private void NewOrder()
        {
            try
            {
                auto_close_order_window = true;
                //送出整筆訂單數 
                int qty = intUpDown_qty.Value.Value;
                ComboBoxItem selectItem = this.combobox_PositionEffect.SelectedItem as ComboBoxItem;
                int PositionEffect = 4;
                if (selectItem != null)
                {
                    PositionEffect = int.Parse(selectItem.Tag.ToString());
                }
                int ordertype = m_orderType;
                int allocation_type = 0;
                int allocation_qty = 0;
                int timeinforce = 0;
                string tag = "";
                int slice_time = intUpDown_tick.Value.Value;                // 分單間隔時間 (秒)
                int slice_variance = intUpDown_Variance.Value.Value;      // 分單價格波動 (%)

                // This Tag serves two roles: a time-in-force code for normal orders, and the value
                // Iceberg, which selects allocation type 1 below. A null selection throws here and
                // aborts through the catch.
                tag = (this.combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();

                if (ordertype == (int)Define.ORDER_TYPE.OT_Normal)
                {
                    // For normal orders the actual order type comes from combobox_OrderType. Tags
                    // outside the listed set, Iceberg included, leave timeinforce at 0.
                    ordertype = int.Parse((combobox_OrderType.SelectedItem as ComboBoxItem).Tag.ToString());
                    switch (tag)
                    {
                        case "ROD": timeinforce = (int)Define.TIME_IN_FORCE.TIR_Rod;
                            break;
                        case "IOC": timeinforce = (int)Define.TIME_IN_FORCE.TIR_IOC;
                            break;
                        case "FOK": timeinforce = (int)Define.TIME_IN_FORCE.TIR_FOK;
                            break;
                        case "GTC": timeinforce = (int)Define.TIME_IN_FORCE.TIR_GTC;
                            break;
                        case "GTD": timeinforce = (int)Define.TIME_IN_FORCE.TIR_GTD;
                            break;
                        case "OPG": timeinforce = (int)Define.TIME_IN_FORCE.TIR_OPG;
                            break;
                        case "GIS": timeinforce = (int)Define.TIME_IN_FORCE.TIR_GIS;
                            break;
                        case "TFXQ": timeinforce = (int)Define.TIME_IN_FORCE.TIR_TF;
                            break;
                        case "RETRY_IOC": timeinforce = (int)Define.TIME_IN_FORCE.TIR_RETRY_IOC;
                            break;
                        case "RETRY_FOK": timeinforce = (int)Define.TIME_IN_FORCE.TIR_RETRY_FOK;
                            break;
                    }
                }
                else if (ordertype == (int)Define.ORDER_TYPE.OT_Market)
                {
                    // Each non-empty semicolon part of the broker's matrix is split at ':' into a
                    // type name and a comma list, stored in dict_orderTypeMatrix by name. Existing
                    // keys are overwritten but not cleared between calls. A part without ':'
                    // throws on temp[1].
                    string strCanOrderTypeMatrix = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 0).ToUpper();
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, $"[GetOrderTypeMatrix] brokerid={orderData.BrokerID} account={orderData.Account} symbol={orderData.Symbol} result={strCanOrderTypeMatrix}");
                    string[] strArrayByType = strCanOrderTypeMatrix.Split(';');
                    foreach (string str in strArrayByType) {
                        if (str != "") {
                            string[] temp = str.Split(':');
                            List<string> tmpList = temp[1].Split(',').ToList();
                            dict_orderTypeMatrix[temp[0]] = tmpList;
                        }
                    }

                    // Among the MARKET values, ROD is preferred, then IOC, then FOK;
                    // "MARKET:IOC,FOK" gives IOC. A MARKET entry holding none of these leaves
                    // timeinforce at 0, and no MARKET entry at all gives IOC.
                    if (dict_orderTypeMatrix.ContainsKey("MARKET")) {
                        List<String> myList = dict_orderTypeMatrix["MARKET"];
                        if (myList.Contains("ROD")) {
                            timeinforce = (int)Define.TIME_IN_FORCE.TIR_Rod;
                        } else if (myList.Contains("IOC")) {
                            timeinforce = (int)Define.TIME_IN_FORCE.TIR_IOC;
                        } else if (myList.Contains("FOK")) {
                            timeinforce = (int)Define.TIME_IN_FORCE.TIR_FOK;
                        }

                    } else {
                        timeinforce = (int)Define.TIME_IN_FORCE.TIR_IOC;
                    }
                }

                // The Iceberg tag gives allocation type 1 and forces ROD, but only when ordertype
                // is not 1 and comboBox_iceberg is visible. The checkbox path gives allocation
                // type 4 and keeps the chosen time in force. Both take the disclosed quantity from
                // intUpDown_disclose.
                if (tag == "Iceberg")
                {
                    if (ordertype != 1 && comboBox_iceberg.Visibility == Visibility.Visible)
                    {
                        allocation_type = 1;
                        allocation_qty = intUpDown_disclose.Value.Value;
                        timeinforce = (int)Define.TIME_IN_FORCE.TIR_Rod;
                    }

                }
                else
                {
                    if (checkBox_iceberg.IsChecked == true && stackPanel_iceberg.Visibility == Visibility.Visible)
                    {
                        allocation_type = 4;
                        allocation_qty = intUpDown_disclose.Value.Value;
                    };
                }


                if (qty > 0)
                {
                    if (orderData.Symbol.StartsWith("TC.S"))
                    {
                        if (allocation_type == 4)
                        {
                            // Slice index 1 passes the disclosed quantity negated, so 50 becomes
                            // -50, while index 0 passes it unchanged. Any other index sends no
                            // order. Only allocation type 1 passes slice_variance; the other paths
                            // pass 0.
                            if (this.ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderStock(qty, m_side, ordertype, timeinforce, slice_time, allocation_type, allocation_qty, 0);
                            }
                            else if (this.ComboBox_slice.SelectedIndex == 1)
                            {
                                int allocationQty = -allocation_qty;
                                NewOrderStock(qty, m_side, ordertype, timeinforce, slice_time, allocation_type, allocationQty, 0);
                            }
                        }
                        else if (allocation_type == 1)
                        {
                            if (this.ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderStock(qty, m_side, ordertype, timeinforce, slice_time, allocation_type, allocation_qty, slice_variance);
                            }
                            else if (this.ComboBox_slice.SelectedIndex == 1)
                            {
                                int allocationQty = -allocation_qty;
                                NewOrderStock(qty, m_side, ordertype, timeinforce, slice_time, allocation_type, allocationQty, slice_variance);
                            }
                        }
                        else
                        {
                            NewOrderStock(qty, m_side, ordertype, timeinforce, slice_time, allocation_type, allocation_qty, 0);
                        }

                    }
                    else if (orderData.Symbol.StartsWith("TC.F") || orderData.Symbol.StartsWith("TC.O"))
                    {
                        // Same slice and variance rules as the stock branch, with the position
                        // effect passed as well.
                        if (allocation_type == 4)
                        {
                            if (this.ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderFutureOption(qty, m_side, PositionEffect, ordertype, timeinforce, slice_time, allocation_type, allocation_qty, 0);
                            }
                            else if (this.ComboBox_slice.SelectedIndex == 1)
                            {
                                int allocationQty = -allocation_qty;
                                NewOrderFutureOption(qty, m_side, PositionEffect, ordertype, timeinforce, slice_time, allocation_type, allocationQty, 0);
                            }
                        }
                        else if (allocation_type == 1)
                        {
                            if (this.ComboBox_slice.SelectedIndex == 0)
                            {
                                NewOrderFutureOption(qty, m_side, PositionEffect, ordertype, timeinforce, slice_time, allocation_type, allocation_qty, slice_variance);
                            }
                            else if (this.ComboBox_slice.SelectedIndex == 1)
                            {
                                int allocationQty = -allocation_qty;
                                NewOrderFutureOption(qty, m_side, PositionEffect, ordertype, timeinforce, slice_time, allocation_type, allocationQty, slice_variance);
                            }
                        }
                        else
                        {
                            NewOrderFutureOption(qty, m_side, PositionEffect, ordertype, timeinforce, slice_time, allocation_type, allocation_qty, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, $"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
        }

        /// <summary>
        /// Returns a new GUID as 32 hex digits without hyphens, which is format "N".
        /// </summary>
        private string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Every TC.F symbol with at most four dot-separated parts counts as an index; longer TC.F
        /// symbols count only when the fifth part is 000000 or 008888, so TC.F.X.Y.000000 is true
        /// and TC.F.X.Y.123456 is false. TC.S symbols count when they contain SSE.000 or SZSE.399.
        /// Anything else returns false, and so does a null Symbol, whose exception is caught.
        /// </summary>
        private bool IsIndexProduct(string Symbol)
        {
            bool ret = false;
            try
            {
                if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.S"))
                {
                    if (Symbol.StartsWith("TC.F"))
                    {
                        String[] symbolArray = Symbol.Split('.');
                        if (symbolArray.Length > 4)
                        {
                            //只有上証指数和深圳指数進入
                            if (symbolArray[4] == "000000" || symbolArray[4] == "008888")
                            {
                                ret = true;
                            }
                        }
                        else
                        {
                            ret = true;
                        }
                    }
                    else if (Symbol.StartsWith("TC.S"))
                    {
                        if (Symbol.Contains("SSE.000") || Symbol.Contains("SZSE.399"))
                        {
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }
    }
}
