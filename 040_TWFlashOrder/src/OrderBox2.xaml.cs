/*
 * Runs the lifecycle and user actions of the flash-order box. On its first Loaded event it reads
 * the layout setting string ('|'-separated key:value pairs) to restore the account lock, the
 * symbol and the quote-panel state. It then calls SetData and Connect and broadcasts requests for
 * the layout name, the selected account and the last symbol; later Loaded events only restart the
 * symbol and quote timers. Symbol changes are pushed onto m_stackChangeSymbol and applied later by
 * timerChangeSymbol_tick, and WriteUserSetting writes the same key:value format back. Quantity
 * controls clamp and step textBox_qty, order buttons go through NewOrder, and m_timerCheckOrder
 * ages pending order checks to warn about replies still processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using TWTradeController;
using I4Framework;
using System.ComponentModel.Design;
using System.Windows.Threading;
using static I4Framework.Define;
using TWFlashOrder;
using BraroVan;
using TWFlashOrderStop;
using DialogWindow = TCoreAPI.DialogWindow;

namespace TWFlashOrder
{
    /// <summary>
    /// OrderControl.xaml 的互動邏輯
    /// </summary>

    public partial class OrderBox : UserControl, IDisposable
    {
        #region System_Event

        /// <summary>
        /// Loaded can fire again whenever the control is re-attached to the tree. isloaded decides
        /// between the full first-time initialization below and a short re-attach path that only
        /// restores timers and the subscription.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Re-attach path: the setting string is not parsed again and Connect is not called
                // here; only the queued symbol change and the timers are restarted.
                if (isloaded)
                {
                    Func.SystemLogger(LogStatus.INFO, this, $"[{this.GetHashCode()}][UserControl1_Loaded]");

                    isLoaded2 = true;


                    // Unloaded passes strSymbol to DoUnSubSymbol1 under the same non-popup,
                    // not-layout-changing condition, so here the current symbol is queued again
                    // for timerChangeSymbol_tick to re-apply. m_nDockLayoutChanging == 1 means the
                    // unload came from a dock-layout change, which did not unsubscribe, so nothing
                    // is queued.
                    if (!IsPopup && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1)
                    {
                        if (strSymbol != "")
                        {
                            m_stackChangeSymbol.Push(strSymbol);
                            if (!m_timerChangeSymbol.IsEnabled)
                            { m_timerChangeSymbol.Start(); }
                            if (!m_timerQuoteData.IsEnabled)
                            {
                                m_timerQuoteData.Start();
                            }
                        }
                    }

                    // Both dock-layout flags are cleared so that the next Unloaded/Loaded pair is
                    // treated as an ordinary detach and re-attach.
                    m_nDockLayoutChanging = 0;
                    IsDockLayoutChanging = false;


                    // Layout保存後，關閉再重開。LayoutName遺失。
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName) &&
                        this.Parent is Grid tabLayoutRoot && tabLayoutRoot.Parent is Control controlTab && controlTab.Tag is Grid controlTabRoot && controlTabRoot.Tag is string layoutName)
                    {
                        // The layout name is read from the string Tag of the Grid held in the Tag
                        // of the Control that hosts this control's parent Grid, two levels up the
                        // logical tree.
                        m_sMyLayoutName = layoutName;
                    }

                    // isLoaded2 was set to true just above, so in practice this branch depends
                    // only on whether the layout name is in dictVisibleLayout.
                    if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        // iQuoteUpdateCount is incremented only while it is below 1, so a value of
                        // 0 becomes 1 and a value of 1 or more is left as it is.
                        if (iQuoteUpdateCount < 1)
                        {
                            iQuoteUpdateCount++;
                        }
                        if (!btimerUpdate && m_timerQuoteData != null)
                        {
                            m_timerQuoteData.Start();
                        }
                    }

                    // m_bIsLoadedOver is cleared again at the top of UserControl_Unloaded.
                    m_bIsLoadedOver = true;
                    return;
                }

                // First-load path: the saved settings are restored before SetData and Connect run.
                Func.SystemLogger(LogStatus.INFO, this, $"[{this.GetHashCode()}][UserControl1_Loaded]");
 
                isLoaded2 = true;

                if (this.Parent != null && this.Parent is Grid)
                {

                    try
                    {
                        // The parent Grid's DataContext carries the saved setting string. If it is
                        // not a string, setting is null and the Split below throws; the inner
                        // catch logs it and initialization continues at SetData.
                        string setting = (this.Parent as Grid).DataContext as string;
                        // layout save設定檔的UserSetting是按照key:value|key:value|key:value方式寫入設定檔，所以依據|來切割後再用:切割讀回來。
                        Func.SystemLogger(LogStatus.INFO, this, $"[Loaded] setting={setting}");
                        if (setting != "")
                        {
                            // For example,
                            // "TWFlashOrderAccount:F1-123|TWFlashOrderSymbol:XYZ|ShowQuote:▲"
                            // yields three entries. The text before the first ':' picks the
                            // branch, and only the text between the first and second ':' is used
                            // as the value.
                            string[] tempArray = setting.Split('|');
                            for (int iLoop = 0; iLoop < tempArray.Length; iLoop++)
                            {
                                string tempSetting;
                                // The account value has the form "BrokerID-Account", matching
                                // WriteUserSetting. An empty value means the account was not
                                // locked when the setting was saved, and "-" is what gets written
                                // when it was locked with both IDs empty.
                                if (tempArray[iLoop].Split(':')[0] == "TWFlashOrderAccount")
                                {
                                    tempSetting = (tempArray[iLoop].Split(':')[1]);
                                    if (tempSetting != "" && tempSetting != "-")
                                    {
                                        // DoLockAcc flips isLockedAcc and disables TestAccCom when
                                        // the result is locked. WriteUserSetting writes an account
                                        // only while it is locked, so calling it here restores
                                        // that locked state.
                                        DoLockAcc();
                                        this.TempAccount = tempSetting;
                                        string account = tempSetting;
                                        string ID = "";
                                        string brokerID = "";
                                        // Looks up the accountMap entry whose "BrokerID-Account"
                                        // equals the saved key. If no entry matches, ID and
                                        // brokerID stay empty and ChangeAccount returns without
                                        // changing anything.
                                        foreach (var item in accountMap)
                                        {
                                            if (item.Value.BrokerID + "-" + item.Value.Account == account)
                                            {

                                                ID = item.Value.Account;
                                                brokerID = item.Value.BrokerID;
                                                break;
                                            }
                                        }
                                        if (bFirst_ComboboxSelectedChanged)
                                        {
                                            // When ChangeAccount returns early because no account
                                            // matched, this line is what keeps the saved key in
                                            // m_account_brokerid. When a match is found,
                                            // ChangeAccount writes the same value again.
                                            m_account_brokerid = account; // 第一次先用存在設定檔的 
                                        }


                                        ChangeAccount(ID, brokerID);
                                    }
                                }
                                else if (tempArray[iLoop].Split(':')[0] == "TWFlashOrderSymbol")
                                {
                                    tempSetting = tempArray[iLoop].Split(':')[1];
                                    if (tempSetting != "")
                                    {
                                        // WriteUserSetting writes a symbol only while isLocked is
                                        // set, so a saved symbol comes with a call to DoLock
                                        // before it is queued.
                                        DoLock();
                                        // The symbol is not applied here; timerChangeSymbol_tick
                                        // pops it on its next tick and applies it through SetData
                                        // and Connect.
                                        m_stackChangeSymbol.Push(tempSetting);
                                        if (!m_timerChangeSymbol.IsEnabled)
                                        { m_timerChangeSymbol.Start(); }
                                    }
                                }
                                else if (tempArray[iLoop].Split(':')[0] == "ShowQuote")
                                {
                                    tempSetting = (tempArray[iLoop].Split(':')[1]);
                                    if (tempSetting != "")
                                    {
                                        btnShowQuote.Content = tempSetting;
                                        // Only "▲" shows the quote area. Any other non-empty value
                                        // collapses it and resets the button text to "▼", so the
                                        // next save writes one of these two values.
                                        if (tempSetting == "▲")
                                        {
                                            borderQuoteArea.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            borderQuoteArea.Visibility = Visibility.Collapsed;
                                            btnShowQuote.Content = "▼";
                                        }
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                #region 初始化設定
                // m_account and m_brokerid may already have been set by ChangeAccount above. A
                // saved symbol only reaches strSymbol later, when the change-symbol timer fires.
                SetData(m_account, m_brokerid, strSymbol);

                Connect();

                // A new GUID is generated on each first load only; re-attach loads keep the
                // existing one.
                strGuid = System.Guid.NewGuid().ToString();

                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    if (this.Parent is Grid tabLayoutRoot && tabLayoutRoot.Parent is Control controlTab && controlTab.Tag is Grid controlTabRoot && controlTabRoot.Tag is string layoutName)
                    {
                        m_sMyLayoutName = layoutName;
                    }

                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        // 因為順序是先 GenerateTabAndOrderControl() 再建立 Layout Group Name 所以沒辦法直接在Grid的建構子裡拿到
                        Func.SendMessage(this, MessageType.BroadCast, null, "DockTrader_GetLayoutName");
                    }
                }
                #endregion

                // Both requests are broadcasts sent only on first load; re-attach loads keep the
                // account and symbol they already have.
                Func.SendMessage(this, MessageType.BroadCast, null, "DockTrader_RequestSelectedAccount");
                Func.SendMessage(this, MessageType.BroadCast, null, "DockTrader_RequestLastSymbol");

                if (!m_timerQuoteData.IsEnabled)
                { m_timerQuoteData.Start(); }

                m_bIsLoadedOver = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Set outside the try block, so even a first load that threw sends every later Loaded
            // event down the short re-attach path.
            isloaded = true;
        }

        /// <summary>
        /// 更到帳戶、商品至設定檔
        /// </summary>
        private void WriteUserSetting()
        {
            try
            {
                // For example, with the account locked as broker F1, account 123, the symbol
                // unlocked and the quotes shown, the result is
                // "TWFlashOrderAccount:F1-123|TWFlashOrderSymbol:|ShowQuote:▲". Unlocked fields
                // stay empty, and UserControl_Loaded skips empty values.
                string UserSetting = "TWFlashOrderAccount:";
                if (isLockedAcc)
                {
                    UserSetting += m_brokerid + "-" + m_account;
                }

                UserSetting += "|TWFlashOrderSymbol:";
                if (isLocked)
                {
                    UserSetting += strSymbol;
                }

                UserSetting += "|ShowQuote:" + btnShowQuote.Content.ToString();

                // 將UserSetting儲存並寫入設定檔裡
                Func.SendMessage(this, MessageType.BroadCast, UserSetting, "DockTrader_WriteUserSetting");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Button,Control_Event

        /// <summary>
        /// A quick-quantity button replaces the quantity instead of adding to it: the parsed
        /// text-box value is overwritten by the button's number. Non-numeric button content gives
        /// 0, which textBox_qty_TextChanged then raises to 1.
        /// </summary>
        private void btnQty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                int temp = 0;
                int.TryParse(textBox_qty.Text, out temp);
                int qty = 0;
                int.TryParse(button.Content.ToString(), out qty);

                temp = qty;
                if (temp >= 99999999)
                {
                    temp = 99999999;
                }
                textBox_qty.Text = temp.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // textbox 取得 keyboardfocus時全選
        private void textBox_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_qty.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Normalizes every edit: text that is empty, non-numeric or below 1 becomes 1, and
        /// anything at or above 99999999 becomes 99999999. Digits beyond the int range fail
        /// int.TryParse and therefore become 1 rather than the cap.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int iUserQty = 0;
                int.TryParse(textBox_qty.Text, out iUserQty);
                if (iUserQty < 1)
                    iUserQty = 1;
                if (iUserQty >= 99999999)
                {
                    iUserQty = 99999999;
                }
                Func.SystemLogger(LogStatus.INFO, this, $"OrderControl Change qty={iUserQty}");
                textBox_qty.Text = iUserQty.ToString();

                // After the text is replaced the caret can land at position 0, so it is moved to
                // the end to let typing continue after the digits.
                if (textBox_qty.CaretIndex == 0)
                {
                    textBox_qty.CaretIndex = textBox_qty.Text.Length;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The first click only focuses the box and selects its text; a click while it already has
        /// focus adds Qty. Handling the event stops the TextBox's own mouse handling from clearing
        /// the selection.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_qty.IsFocused)
                {
                    SetQty(0);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same as the left-click handler, but a right click on the focused box subtracts Qty
        /// instead of adding it.
        /// </summary>
        private void textBox_qty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_qty.IsFocused)
                {
                    SetQty(1);
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
                else
                {
                    textBox_qty.Focus();
                    textBox_qty.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Direction 0 adds Qty and any other value subtracts it. The new text is clamped by
        /// textBox_qty_TextChanged; for example, text 1 with Qty 5 subtracted gives -4, which is
        /// shown as 1.
        /// </summary>
        private void SetQty(int direction)
        {
            try
            {
                int exist_qty = 0;
                int.TryParse(textBox_qty.Text, out exist_qty);
                if (direction == 0)
                {
                    exist_qty = exist_qty + Qty;
                }
                else
                {
                    exist_qty = exist_qty - Qty;
                }
                Func.SystemLogger(LogStatus.INFO, this, $"OrderControl Change Qty={Qty}");
                textBox_qty.Text = exist_qty.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void spinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // The spinner's Increase direction adds Qty; any other direction subtracts it.
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)//up
                {
                    SetQty(0);
                }
                else
                {
                    SetQty(1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 更換帳號
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="brokerid"></param>
        public void ChangeAccount(string acc, string brokerid)
        {
            try
            {
                // When both IDs are empty the call does nothing, which is how UserControl_Loaded's
                // unmatched saved account leaves the current account in place.
                if (acc == "" && brokerid == "")
                {
                    return;
                }
                // Pending order checks belong to the previous account, so the check timer is
                // stopped and the list cleared before the account fields change.
                if (m_timerCheckOrder.IsEnabled)
                {
                    m_timerCheckOrder.Stop();
                }
                listCheckOrderData.Clear();
                m_account = acc;
                m_brokerid = brokerid;
                m_account_brokerid = brokerid + "-" + acc;

                // The selection is cleared first, so if no item's Tag equals "BrokerID-Account"
                // the combo box is left with no selection instead of the old account.
                TestAccCom.SelectedIndex = -1;
                for (int i = 0; i < TestAccCom.Items.Count; i++)
                {
                    ComboBoxItem item = TestAccCom.Items[i] as ComboBoxItem;
                    if (item != null)
                    {
                        if (m_account_brokerid == item.Tag.ToString())
                        {
                            TestAccCom.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void btn_Bomb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region 案快速平倉前要先提示
                // A modal confirmation comes first; closing the dialog with a false result cancels
                // everything, including the cancellations below.
                DialogWindow MyMessageWindow1 = new DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow };
                string str1 = (Func.GetResource("TWFlashOrder.k035", "確定將所有回報全部刪單，並將此商品所有未平倉部位平倉嗎?")).ToString();
                string str2 = (Func.GetResource("TWFlashOrder.k036", "提醒")).ToString();
                MyMessageWindow1.txtBlock1.Text = str1 + "\n" + str2;
                MyMessageWindow1.checkBox.Visibility = Visibility.Collapsed;
                MyMessageWindow1.ShowDialog();
                if (MyMessageWindow1.DialogResult == false)
                    return;
                #endregion

                int shortqty = 0;
                int longqty = 0;
                PositionShow pos = new PositionShow();
                // Positions are keyed by "BrokerID-Account" and then by symbol. If either key is
                // missing, both quantities stay 0 and only CancelOrder(0) has any effect.
                if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account) && positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                {
                    PositionShow data = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol];
                    int.TryParse(data.ShortQty.ToString(), out shortqty);
                    int.TryParse(data.LongQty.ToString(), out longqty);
                }

                CancelOrder(0);
                string symbolAtConfirm = strSymbol;
                // Closing orders go out on a worker thread so the 300 ms wait does not block the
                // UI. The wait gives the CancelOrder(0) requests a head start before the closing
                // orders are sent. If the symbol changed during the wait, no closing order is sent.
                ThreadStart job = delegate
                {
                    System.Threading.Thread.Sleep(300);
                    if (strSymbol != symbolAtConfirm)
                    {
                        Func.SystemLogger(LogStatus.INFO, this, $"[btn_Bomb_Click] symbol changed from {symbolAtConfirm} to {strSymbol}, closing orders not sent");
                        return;
                    }
                    // The short quantity's sign is flipped before sending, so a stored -2 is sent
                    // as 2 and a stored 2 as -2. The variable is captured by the delegate, so the
                    // flip happens on the worker thread.
                    shortqty = shortqty * (-1);
                    // Symbols containing ".TWF." use order type 25, all others use 1. In both
                    // cases side 1 (buy, as in btn_Buylimit_Click) closes the short position and
                    // side 2 (sell) closes the long one, at price "0".
                    if (symbolAtConfirm.Contains(".TWF."))
                    {
                        if (shortqty != 0)
                        {
                            NewOrder(25, 1, "0", shortqty, 1);
                        }
                        if (longqty != 0)
                        {
                            NewOrder(25, 2, "0", longqty, 1);
                        }
                    }
                    else
                    {
                        if (shortqty != 0)
                        {
                            NewOrder(1, 1, "0", shortqty, 1);
                        }
                        if (longqty != 0)
                        {
                            NewOrder(1, 2, "0", longqty, 1);
                        }
                    }
                };
                System.Threading.Thread oThreadSend = new System.Threading.Thread(job);
                oThreadSend.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 快速委託 Sell Limit
        /// </summary>
        private void btn_Selllimit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal strTempStr = decimal.MinValue;
                // An order is sent only when the limit price parses as a decimal. The original
                // text, not the parsed value, is what NewOrder receives.
                if (string.IsNullOrWhiteSpace(tbk_limitprice.Text) || !decimal.TryParse(tbk_limitprice.Text, out strTempStr))
                {
                    return;
                }
                Func.SystemLogger(LogStatus.INFO, this, "[btn_Selllimit_Click] 1 strPrice = " + tbk_limitprice.Text);

                // 委賣
                NewOrder(2, 2, tbk_limitprice.Text, -1, -1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 快速委託 Buy Limit
        /// </summary>
        private void btn_Buylimit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal strTempStr = decimal.MinValue;
                if (string.IsNullOrWhiteSpace(tbk_limitprice.Text) || !decimal.TryParse(tbk_limitprice.Text, out strTempStr))
                {
                    return;
                }
                Func.SystemLogger(LogStatus.INFO, this, "[btn_Buylimit_Click] 1 strPrice = " + tbk_limitprice.Text);

                // 委買
                NewOrder(2, 1, tbk_limitprice.Text, -1, -1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region (1210) Change Resolution
        private void btn_QtySetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is pre-filled with the five quick-quantity button captions; nothing
                // is read back from it in this method after ShowDialog returns.
                QtySettingWindow settingWindow = new QtySettingWindow();
                settingWindow.qty1.Text = btn_1.Content.ToString();
                settingWindow.qty2.Text = btn_5.Content.ToString();
                settingWindow.qty3.Text = btn_10.Content.ToString();
                settingWindow.qty4.Text = btn_15.Content.ToString();
                settingWindow.qty5.Text = btn_20.Content.ToString();
                settingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region (1231) Bug fix
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Column weights sum to 7. For example, an ActualWidth of 717 with a 17-pixel
                // scrollbar gives totalW 700, so the columns are 100, 150, 200, 150 and 117. The
                // last column gets the scrollbar width back so the columns fill the grid.
                double[] ddd = { 1, 1.5, 2, 1.5, 1 };
                if (myDataGrid is null)
                {
                    return;
                }
                var totalW = myDataGrid.ActualWidth - SystemParameters.VerticalScrollBarWidth;
                // At least five columns must exist; fewer make the index throw, and the catch logs
                // it.
                myDataGrid.Columns[0].Width = new DataGridLength(totalW * ddd[0] / ddd.Sum());
                myDataGrid.Columns[1].Width = new DataGridLength(totalW * ddd[1] / ddd.Sum());
                myDataGrid.Columns[2].Width = new DataGridLength(totalW * ddd[2] / ddd.Sum());
                myDataGrid.Columns[3].Width = new DataGridLength(totalW * ddd[3] / ddd.Sum());
                myDataGrid.Columns[4].Width = new DataGridLength((totalW * ddd[4] / ddd.Sum()) + SystemParameters.VerticalScrollBarWidth);
                // The layout is updated so the new column widths are in effect before ChangeSize
                // runs.
                myDataGrid.UpdateLayout();
                ChangeSize();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 當輸入行情文字為空時，顯示提示文字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Contract_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The textEmpty hint is visible only while the contract text is exactly empty;
                // whitespace counts as text and hides it.
                if (Text_Contract.Text == string.Empty)
                {
                    textEmpty.Visibility = Visibility.Visible;
                }
                else
                {
                    textEmpty.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 在行情文字框雙擊後會全選文字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Contract_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is AutoCompleteBox a)
                {
                    // The editable part of the AutoCompleteBox is the TextBox named "Text" inside
                    // its template, found by searching the visual tree.
                    var t = FindVisualChildNamed<TextBox>(a, "Text");
                    if (t != null)
                    {
                        t.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName) where childItem : DependencyObject
        {
            try
            {
                // Depth-first search: each child is tested first, then its subtree, before the
                // next sibling, so the first match in that order is returned.
                for (int ix = 0; ix <= VisualTreeHelper.GetChildrenCount(obj) - 1; ix++)
                {
                    DependencyObject Child = VisualTreeHelper.GetChild(obj, ix);

                    // The name is read through a TextBox cast, which matches the only caller's
                    // search for a TextBox. For any other childItem type the cast throws and the
                    // catch makes that level return default.
                    if (Child != null && Child is childItem && ((System.Windows.Controls.TextBox)Child).Name == theName)
                    {
                        return (childItem)Child;
                    }

                    childItem ChildOfChild = FindVisualChildNamed<childItem>(Child, theName);

                    if (ChildOfChild != null)
                    {
                        return ChildOfChild;
                    }
                }

                return default(childItem);
            }
            catch (Exception)
            {
                return default(childItem);
            }
        }

        #endregion

        #region (1210) add daytrade
        private void reload_Click(object sender, RoutedEventArgs e)
        {

        }

        private void tglbtn_daytrade_Click(object sender, RoutedEventArgs e)
        {
            // The day-trade toggle only logs its state here; nothing else in this file reads
            // tglbtn_daytrade.
            Func.SystemLogger(LogStatus.INFO, this, $"[DayTrade] = {tglbtn_daytrade.IsChecked}");
        }

        private void btnLockAcc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The lock is toggled before the save, so the written setting reflects the new
                // lock state.
                DoLockAcc();
                WriteUserSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void DoLockAcc()
        {
            try
            {
                // The style is chosen from the state before the flip: a box that was locked gets
                // the unlock image. While locked, TestAccCom is disabled so the account cannot be
                // changed from the combo box.
                if (isLockedAcc)
                {
                    btnLockAcc.Style = Func.GetResource("UnLockImageStyle", "") as Style;
                }
                else
                {
                    btnLockAcc.Style = Func.GetResource("LockImageStyle", "") as Style;
                }
                isLockedAcc = !isLockedAcc;

                if (isLockedAcc)
                {
                    TestAccCom.IsEnabled = false;
                }
                else
                {
                    TestAccCom.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 查詢庫存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void reload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens unless an account is selected with a non-empty broker and
                // account ID.
                if (SelectedAccount == null || SelectedAccount.Account == "" || SelectedAccount.BrokerID == "")
                { return; }

                // Positions for every account are cleared, not only the selected one, before they
                // are queried again.
                positionbyAccount.Clear();

                AccountChangeNSetData();
                // One query of type 6 is sent for each accountMap key that starts with the
                // selected "BrokerID-Account", always with the selected account's IDs. A null
                // TradeAPI stops the loop and also skips the timeout timer.
                foreach (string key in accountMap.Keys.ToList())
                {
                    if (key.StartsWith(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                    {
                        int nQryType = 6;
                        if (TradeAPI is null)
                        {
                            return;
                        }
                        TradeAPI.QueryAccountData(nQryType, SelectedAccount.BrokerID, SelectedAccount.Account);
                    }
                }
                if (reloadTimer is null)
                {
                    // One-shot timer: it fires once after 10000 ms because the period is 0. It is
                    // created only when none exists. disposed is reset so that Dispose can release
                    // this new timer later.
                    reloadTimer = new System.Threading.Timer(ReloadTimeOut, null, 1000 * 10, 0);
                    disposed = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispose()呼叫這個方法
        /// </summary>
        /// <param name="disposing">TRUE:釋放 managed 資源 FALSE:忽略 managed 資源</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing until reload_MouseLeftButtonDown
            // creates a new timer and resets it.
            if (!disposed)
            {
                if (disposing)                  // 釋放 managed 資源
                {
                    if (reloadTimer != null)
                    {
                        // Setting reloadTimer to null is what allows the next reload click to
                        // create a new timeout timer.
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                }
                // 指定已被處置
                disposed = true;
            }
        }

        // 執行與釋放或重設 Unmanaged 資源相關聯之應用程式定義的工作。
        public void Dispose()
        {
            // 必須為 true
            Dispose(true);

            // 關閉 Finalize
            // 已呼叫 Dispose，因此解構式 (Finalizer) 是多餘的。
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs on a thread-pool thread 10 seconds after a reload. It releases the timer through
        /// Dispose and logs the query timeout.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    Dispose();
                }
                Func.SystemLogger(LogStatus.INFO, this, "重新查詢持倉超過 10000 ms -> 顯示查詢逾時");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void reload_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void tgl_Lock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // e.Source must be an Image, otherwise the style access throws. The current style is
            // compared with the "LockImageStyle" resource to decide which way to toggle istglLock.
            m_imgLockBtn = e.Source as Image;
            if (m_imgLockBtn.Style == (Func.GetResource("LockImageStyle", "") as Style))
            {
                m_imgLockBtn.Style = Func.GetResource("UnLockImageStyle", "") as Style;
                istglLock = false;
            }
            else
            {
                m_imgLockBtn.Style = Func.GetResource("LockImageStyle", "") as Style;
                istglLock = true;
            }
        }
        #endregion

        #region (10117) 下單後多久隱藏「處理中」

        /// <summary>
        /// 時間到處理回報
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerCheckOrder_tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped at the start because the modal dialog below runs a nested
                // message loop in which the timer could fire again. It is restarted at the end
                // only if checks remain.
                m_timerCheckOrder.Stop();
                List<CheckOrderData> templist = new List<CheckOrderData>();
                for (int i = 0; i < listCheckOrderData.Count; i++)
                {
                    CheckOrderData checkOrderData = listCheckOrderData[i];
                    // Each tick ages every check by one. A check added with nTimes 0 reaches 5
                    // after five ticks and is removed on the sixth.
                    if (checkOrderData.nTimes >= 5)
                    {
                        templist.Add(checkOrderData);
                    }
                    else
                    {
                        checkOrderData.nTimes++;
                        // Stored back into the list so the incremented count persists even if
                        // CheckOrderData is a value type.
                        listCheckOrderData[i] = checkOrderData;
                    }
                }

                foreach (var item in templist)
                {
                    listCheckOrderData.Remove(item);
                    if (reportMapbySymbol.ContainsKey(item.strAccSymbol))
                    {
                        _ = reportMapbySymbol[item.strAccSymbol];
                        //檢查Timer內ReplyID的報單
                        TCTradeWrapperAPILib.RPTExecutionReport report = null;
                        // For each expired check, a warning is shown only if its report is still
                        // in reportMap and its ExecType is one of execType_processing.
                        if (reportMap.TryGetValue(item.strReportId, out report))
                        {
                            if (execType_processing.Contains(report.ExecType))
                            {
                                DialogWindow MyMessageWindow1 = new DialogWindow(true) { Owner = System.Windows.Application.Current.MainWindow };
                                MyMessageWindow1.txtBlock1.Text = ((Func.GetResource("TWFlashOrder.k038", "委託超過三秒未回,請檢查委託回報")).ToString());
                                MyMessageWindow1.btn_ok.HorizontalAlignment = HorizontalAlignment.Center;
                                MyMessageWindow1.ShowDialog();
                            }
                        }

                    }
                }
                templist.Clear();
                if (listCheckOrderData.Count > 0)
                {
                    m_timerCheckOrder.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void timerChangeSymbol_tick(object sender, EventArgs e)
        {
            try
            {
                // One-shot tick: the timer is stopped and only the most recently pushed symbol is
                // applied. For example, pushing A, B and C before a tick applies C and discards A
                // and B.
                m_timerChangeSymbol.Stop();
                if (m_stackChangeSymbol.Count <= 0)
                { return; }
                string symbol = m_stackChangeSymbol.Pop();
                m_stackChangeSymbol.Clear();
                // The old strSymbol is unsubscribed before SetData switches to the new one.
                DoUnSubSymbol2(strSymbol);

                // Pending order checks refer to the previous symbol, so they are dropped before
                // SetData and Connect run.
                if (m_timerCheckOrder.IsEnabled)
                {
                    m_timerCheckOrder.Stop();
                }
                listCheckOrderData.Clear();
                SetData(SelectedAccount.Account, SelectedAccount.BrokerID, symbol);
                Connect();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region (1130) 定調按鈕

        /// <summary>
        /// 切回Middle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetMidbtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button only calls ToLastPrice.
                ToLastPrice();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// 快速下單設定視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The settings window is shown modally, and nothing is read back from it here.
                SettingWindow settingWindow = new SettingWindow();
                settingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Marks the control as no longer fully loaded; UserControl_Loaded sets this flag
            // again.
            m_bIsLoadedOver = false;
            Func.SystemLogger(LogStatus.INFO, this, $"[{this.GetHashCode()}][UserControl1_Unloaded]");

            if (this.Parent == null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                }));
            }
            else
            {
                // A normal detach of a non-popup box stops quote updates and unsubscribes the
                // symbol. UserControl_Loaded queues the symbol again when the control is
                // re-attached.
                if (!IsPopup && !IsDockLayoutChanging)
                {
                    isLoaded2 = false;
                    if (m_timerQuoteData.IsEnabled)
                    { m_timerQuoteData.Stop(); }
                    DoUnSubSymbol1(strSymbol);
                }
            }

            // Records that this unload came from a dock-layout change, so the next Loaded does not
            // queue the symbol again; Loaded resets the value to 0.
            if(IsDockLayoutChanging)
            {
                m_nDockLayoutChanging = 1;
            }
        }
        private void PositionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int longqty = 0;
                PositionShow pos = new PositionShow();
                // Only the long quantity of the selected account's current symbol is read; a short
                // position never opens the order box.
                if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account) && positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                {
                    PositionShow data = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol];
                    int.TryParse(data.LongQty.ToString(), out longqty);
                }
                else
                {
                    Func.SystemLogger(LogStatus.INFO, this, $"沒有持倉");
                }

                // With a positive long quantity, an order box is opened for that quantity on side
                // 2 (sell) at price "0" for the selected "BrokerID-Account".
                if (longqty > 0)
                {
                    Func.SystemLogger(LogStatus.INFO, this, "longqty");
                    MainOrderBoxControl.ShowOrderBox(99, this.strSymbol, TCoreAPI.Util.GetSymbolName(this.strSymbol), longqty, 2, "0", SelectedAccount.BrokerID + "-" + SelectedAccount.Account);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

}
