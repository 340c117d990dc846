/*
 * Works out position and coverable quantities for one account or an account group, filters and
 * selects the account combo box by the symbol's market prefix, resets the order and quote state,
 * and drops quote subscriptions. The shared data sits in MutilControl's dictionaries (accountMap,
 * accountGroupMap, accountGroupDetail, dict_position, dict_enable_cover_qty), which this code only
 * reads. UnSubProduct takes the current symbol and its underlying out of m_list_subSymbol,
 * unsubscribes them on a worker thread that the caller waits for, then calls ClearData, which
 * binds the view to a fresh OrderBoxData and SymbolData. When the quote connection comes up,
 * subscriptions are made again if issub is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using System.Windows;
using System.Windows.Controls.Primitives;
using TCoreAPI;
using Newtonsoft.Json;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// 取得指定帳號可平倉數量
        /// </summary>
        /// <param name="broker_acc">帳號 BrokerID-Account 或是帳號群組</param>
        /// <param name="symbol">
        /// 商品代號
        /// 股票名稱小於5碼 商品代號+"__"
        /// 股票名稱大於4碼 商品代號
        /// 期貨商品前面+"TC.F.TAIFEX."
        /// </param>
        /// <returns>可平倉數量</returns>
        private int GetEnableCoverQty(string broker_acc, string symbol)
        {
            // Stays -1 when the key is a group with no members, or when an exception is thrown
            // before the first member is read.
            int enableCoverQty = -1;
            try
            {
                List<string> list_broker_acc = new List<string>();
                // A group key expands to its member accounts; any other key is treated as a single
                // account.
                if (MutilControl.accountGroupDetail.ContainsKey(broker_acc))
                {
                    list_broker_acc = MutilControl.accountGroupDetail[broker_acc].ToList();
                }
                else
                {
                    list_broker_acc.Add(broker_acc);
                }
                foreach (var ba in list_broker_acc)
                {
                    // A member with no entry for the account or the symbol counts as 0, so one
                    // such member makes the group result 0.
                    int qty = 0;
                    if (MutilControl.dict_enable_cover_qty.ContainsKey(ba) && MutilControl.dict_enable_cover_qty[ba].ContainsKey(symbol))
                    {
                        qty = MutilControl.dict_enable_cover_qty[ba][symbol];
                    }

                    // The first member seeds the result and each later one lowers it to the
                    // minimum, e.g. members with 5, 3 and 8 give 5, then 3, then 3, because a
                    // group order can only cover what its smallest member holds.
                    if (list_broker_acc.IndexOf(ba) == 0 || enableCoverQty == -1)
                    {
                        enableCoverQty = qty;
                    }
                    else
                    {
                        enableCoverQty = Math.Min(enableCoverQty, qty);
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets whatever minimum
                // was reached before the failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return enableCoverQty;
        }

        /// <summary>
        /// Fills orderData's account fields and today's and yesterday's quantities (TQty, YQty) for
        /// orderData.Symbol. A single account uses its first matching position, a group sums over
        /// its members, and an unknown key only zeroes the quantities.
        /// </summary>
        public void UpdatePositionQty(string broker_acc)
        {
            try
            {

                if (MutilControl.accountMap.ContainsKey(broker_acc))
                {
                    orderData.Account = MutilControl.accountMap[broker_acc].Account;
                    orderData.AccountName = MutilControl.accountMap[broker_acc].AccountName;
                    orderData.BrokerID = MutilControl.accountMap[broker_acc].BrokerID;

                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    // The position key is rebuilt as BrokerID-Account from the mapped values, not
                    // taken from broker_acc itself.
                    if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                    {
                        // Walks a copy made by ToList rather than the stored list.
                        foreach (var p in MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                        {
                            if (p.Symbol == orderData.Symbol)
                            {
                                orderData.TQty = p.TQty;
                                orderData.YQty = p.YQty;
                                // Only the first position with the symbol is used; later
                                // duplicates are ignored.
                                break;
                            }
                        }
                    }
                }
                else if (MutilControl.accountGroupMap.ContainsKey(broker_acc))
                {
                    orderData.Account = MutilControl.accountGroupMap[broker_acc].Account;
                    orderData.AccountName = MutilControl.accountGroupMap[broker_acc].AccountName;
                    orderData.BrokerID = MutilControl.accountGroupMap[broker_acc].BrokerID;

                    // Sums across members, e.g. two members holding TQty 2 and 3 give TQty 5.
                    int TQty = 0, YQty = 0;
                    if (MutilControl.accountGroupDetail.ContainsKey(broker_acc))
                    {
                        // Member keys are used directly as dict_position keys.
                        foreach (var account in MutilControl.accountGroupDetail[broker_acc])
                        {
                            if (MutilControl.dict_position.ContainsKey(account))
                            {
                                foreach (var p in MutilControl.dict_position[account].ToList())
                                {
                                    if (p.Symbol == orderData.Symbol)
                                    {
                                        TQty += p.TQty;
                                        YQty += p.YQty;
                                    }
                                }
                            }
                        }
                    }
                    orderData.TQty = TQty;
                    orderData.YQty = YQty;
                }
                else
                {
                    // Account, AccountName and BrokerID keep their previous values in this branch.
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Shows items tagged "+" and hides those tagged "300" and "400"; items with any other tag
        /// keep their visibility.
        /// </summary>
        public void RestoreOrderTypeOption()
        {
            try
            {
                // 還原下單類型成快速下單
                foreach (ComboBoxItem cmbm in combobox_OrderType.Items)
                {
                    // An item with a null Tag throws here, and the remaining items are skipped
                    // after the catch logs it.
                    string OrderTypeTag = cmbm.Tag.ToString();
                    if (OrderTypeTag == "+")
                    {
                        cmbm.Visibility = Visibility.Visible;
                    }
                    else if (OrderTypeTag == "300" || OrderTypeTag == "400")
                    {
                        cmbm.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only levels 1 to 4 of the book are reset.
        /// </summary>
        public void ClearFiveData()
        {
            fiveData.Bid1 = ""; fiveData.Bid2 = ""; fiveData.Bid3 = ""; fiveData.Bid4 = "";
            fiveData.Ask1 = ""; fiveData.Ask2 = ""; fiveData.Ask3 = ""; fiveData.Ask4 = "";
            fiveData.BidVolume1 = 0; fiveData.BidVolume2 = 0; fiveData.BidVolume3 = 0; fiveData.BidVolume4 = 0;
            fiveData.AskVolume1 = 0; fiveData.AskVolume2 = 0; fiveData.AskVolume3 = 0; fiveData.AskVolume4 = 0;
        }

        /// <summary>
        /// Resets the order form and quote panel to an empty state and rebinds both to new objects.
        /// </summary>
        public void ClearData()
        {
            try
            {
                // The quantity spinner's minimum is set back to 1, matching the quantity passed to
                // the new OrderBoxData.
                intUpDown_qty.Minimum = 1;
                // orderData is replaced, not cleared, so the DataContext has to be set again on
                // the next line for bindings to see it.
                orderData = new OrderBoxData("", "", "", "", 1, 1);
                this.DataContext = this.orderData;
                // CheckTradeCost
                if (TCoreAPI.Util.ReadString("NewOrderBox", "CheckTradeCost", "0", user_setting_file) == "1")
                    orderData.CheckTradeCost = true;
                else
                    orderData.CheckTradeCost = false;

                // Order type and side indexes go back to 0.
                m_orderType = 0;
                m_side = 0;

                // 重置報價資訊
                symbolData = new SymbolData();
                // Each quote field is a single space rather than left null.
                symbolData.Open = " "; symbolData.High = " "; symbolData.Low = " "; symbolData.Volume = " "; symbolData.Change = " "; symbolData.ChangePercent = " ";
                symbolData.Bid = " "; symbolData.Ask = " "; symbolData.BidVolume = " "; symbolData.AskVolume = " "; symbolData.Mid = " ";

                // quotesymbol
                m_end_date = "";
                // -1 marks "no remaining days", and it is copied into symbolData.LeftDay below.
                m_left_day = -1;
                m_delta = "";

                // 更新剩餘日期
                symbolData.LeftDay = m_left_day;
                // 隱藏訊息區
                grid_msg.Visibility = Visibility.Collapsed;
                stackPanel_msg1.Visibility = Visibility.Collapsed;
                stackPanel_msg2.Visibility = Visibility.Collapsed;

                // 綁定
                grid_quote.DataContext = symbolData;

                // The underlying is cleared before DoCoverQty_Underlying runs, so that call sees
                // no underlying.
                symbol_underlying = "";

                DoCoverQty_Underlying();
                // Cached trading, reference, bid, ask and mid prices are zeroed after the rest of
                // the reset.
                m_tradingPrice = 0; m_referenctPrice = 0; m_bid = 0; m_ask = 0; m_mid = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Hides accounts that don't suit the current symbol's market, then selects in this order:
        /// the locked accountseleted, then m_brokerid-m_account, then the first visible known
        /// account.
        /// </summary>
        private void UpdateComboboxAccount(string type = ""/* 用來debug 記錄呼叫來源 */)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "UpdateComboboxAccount From" + type);


                // The selection is cleared up front only when neither the account lock nor the
                // symbol lock is set.
                if (!acclock && !symbollock && combobox_account != null)
                {
                    combobox_account.SelectedIndex = -1;
                }

                // With both maps empty, item visibility is left as it was.
                if (MutilControl.accountMap.Count > 0 || MutilControl.accountGroupMap.Count > 0)
                {
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        // Tags found in neither map are hidden; group tags are always shown,
                        // whatever the symbol.
                        if (!MutilControl.accountMap.ContainsKey(cbItem.Tag.ToString()) && !MutilControl.accountGroupMap.ContainsKey(cbItem.Tag.ToString()))
                        {
                            cbItem.Visibility = Visibility.Collapsed;
                        }
                        else if (MutilControl.accountGroupMap.ContainsKey(cbItem.Tag.ToString()))
                        {
                            cbItem.Visibility = Visibility.Visible;
                            continue;
                        }
                        else
                        {
                            // The item starts visible, so it stays visible if the AccountType
                            // lookup below throws or the symbol has none of the checked prefixes.
                            cbItem.Visibility = Visibility.Visible;
                            try
                            {
                                var cbItemtag = cbItem.Tag.ToString();
                                // A tag missing from dic_BrokerIDAccount2ADIAccount throws here
                                // and is logged by the inner catch, and the loop goes on with the
                                // next item.
                                var accountType = MutilControl.dic_BrokerIDAccount2ADIAccount[cbItemtag].AccountType;
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UpdateComboboxAccount] cbItemtag=" + cbItemtag + " AccountType =" + accountType);
                                // Stock symbols need an "S" account; for SSE and SZSE symbols an
                                // "O" account is shown as well, and any other account is hidden.
                                if (m_symbol.StartsWith("TC.S"))
                                {
                                    if (accountType.Contains("S"))
                                    {
                                        cbItem.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        if (m_symbol.StartsWith("TC.S.SSE") || m_symbol.StartsWith("TC.S.SZSE"))
                                        {
                                            if (accountType.Contains("O") && !accountType.Contains("S"))
                                            {
                                                cbItem.Visibility = Visibility.Visible;
                                            }
                                            else
                                                cbItem.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                            cbItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                                // Futures symbols need an account type containing "F".
                                if (m_symbol.StartsWith("TC.F"))
                                {
                                    if (accountType.Contains("F"))
                                    {
                                        cbItem.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        cbItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                                // Options symbols need an account type containing "O".
                                if (m_symbol.StartsWith("TC.O"))
                                {
                                    if (accountType.Contains("O"))
                                    {
                                        cbItem.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        cbItem.Visibility = Visibility.Collapsed;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                    }
                }

                // isSet records whether a branch below has already decided the selection, so the
                // fallback to the first account runs only when none did.
                bool isSet = false;
                // With the account lock on, only the locked account may be selected; if it is
                // hidden, the selection is cleared and isSet is still set, so no other account is
                // picked.
                if (accountseleted != "" && acclock)
                {
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (cbItem.Tag.ToString() == accountseleted && cbItem.Visibility == Visibility.Visible)
                        {
                            combobox_account.SelectedItem = cbItem;
                            isSet = true;
                            break;
                        }
                    }

                    if (!isSet)
                    {
                        combobox_account.SelectedIndex = -1;
                        isSet = true;
                    }

                }
                else if (m_account != "")
                {
                    // Matches the current account by its BrokerID-Account tag, and only while that
                    // item is visible.
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (cbItem.Tag.ToString() == (m_brokerid + "-" + m_account) && cbItem.Visibility == Visibility.Visible)
                        {
                            combobox_account.SelectedItem = cbItem;
                            isSet = true;
                            break;
                        }
                    }
                }

                // Falls back to the first visible item whose tag is in either map.
                if (!isSet)
                {
                    bool hasAccount = false;
                    // 改為自動選擇首位且顯示的下單帳號
                    foreach (ComboBoxItem cbItem in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (MutilControl.accountMap.ContainsKey(cbItem.Tag.ToString()) || MutilControl.accountGroupMap.ContainsKey(cbItem.Tag.ToString()))
                        {
                            if (cbItem.Visibility == Visibility.Visible)
                            {
                                combobox_account.SelectedItem = cbItem;
                                hasAccount = true;
                                break;
                            }
                        }
                    }

                    // No visible account leaves the combo box with nothing selected.
                    if (!hasAccount)
                    {
                        combobox_account.SelectedIndex = -1;
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
        }


        /// <summary>
        /// Runs on the .NET finalizer thread, releasing every quote subscription and the message
        /// registrations made for this control.
        /// </summary>
        ~OrderBox()
        {
            UnSubAll();

            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_OnAccountUpdate");
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty");

            // The trade cost result message is unregistered with the others.
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_CheckTradeCostResult");
        }

        /// <summary>
        /// Unsubscribes quotes and greeks for every symbol in m_list_subSymbol on a new thread;
        /// Join blocks the caller until it finishes.
        /// </summary>
        public void UnSubAll()
        {
            var thread = new Thread(() =>
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubAll");
                    foreach (var symbol in m_list_subSymbol)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubSymbol:" + symbol);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubGreeks:" + symbol);
                        Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                        Quote.UnSubGreeks(QuoteAPI, symbol);
                    }

                    // Both collections are cleared only when the whole loop succeeds; an exception
                    // part way through leaves them as they are.
                    m_list_subSymbol.Clear();
                    Dic_quotesymbol.Clear();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });

            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Drops the subscriptions for the current symbol and its underlying, then resets the form.
        /// </summary>
        public void UnSubProduct()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubProduct");
                if (orderData != null)
                {
                    if (orderData.Symbol != "" && m_list_subSymbol.Contains(orderData.Symbol))
                    {
                        // The symbol is taken off the list before unsubscribing, so it is gone
                        // from the list even if the quote call fails.
                        m_list_subSymbol.Remove(orderData.Symbol);

                        var thread = new Thread(() =>
                        {
                            // The lambda reads orderData.Symbol when it runs; Join below keeps it
                            // from running after ClearData replaces orderData.
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubSymbol:" + orderData.Symbol);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubGreeks:" + orderData.Symbol);
                            Quote.UnSubSymbol(QuoteAPI, 1, orderData.Symbol);
                            Quote.UnSubGreeks(QuoteAPI, orderData.Symbol);
                        });
                        thread.Start();
                        thread.Join();

                    }
                    // The underlying gets only a quote unsubscribe, not a greeks one.
                    if (symbol_underlying != "" && m_list_subSymbol.Contains(symbol_underlying))
                    {
                        m_list_subSymbol.Remove(symbol_underlying);

                        var thread = new Thread(() =>
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "UnSubSymbol Underlying:" + symbol_underlying);
                            Quote.UnSubSymbol(QuoteAPI, 1, symbol_underlying);
                        });
                        thread.Start();
                        thread.Join();
                    }

                    // Runs after both unsubscribes; ClearData also empties symbol_underlying and
                    // builds a new orderData.
                    ClearData();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        private void floatingTip_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The price list popup closes as soon as the pointer leaves it.
            floatingTip.IsOpen = false;
        }

        private void btn_priceList3_Click(object sender, RoutedEventArgs e)
        {
            // All three price list buttons anchor the popup on btn_priceList1 and differ only in
            // price_list_flag.
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 3;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        private void btn_priceList2_Click(object sender, RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            // Flag 2 selects the second price list; a popup that is already open stays open with
            // the new flag.
            price_list_flag = 2;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        private void btn_priceList1_Click(object sender, RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            // Flag 1 selects the first price list.
            price_list_flag = 1;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // MsgType = 0:business 2:sys
            // MsgCode = 0:disconnect 1:connect

            if (MsgType == 2)
            {
                if (MsgCode == 0)
                {
                    // Bconn tracks whether the quote connection is up.
                    Bconn = false;
                }
                else if (MsgCode == 1)
                {
                    Bconn = true;
                    // Subscribing again on connect only happens while issub is false, so a
                    // reconnect after subscribing does not call subsymbol again.
                    if (!issub)
                    {
                        subsymbol();
                    }

                }
            }
        }
    }
}
