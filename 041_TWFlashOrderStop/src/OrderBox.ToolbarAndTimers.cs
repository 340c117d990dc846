/*
 * Handles the order box's toolbar, input events and background timers. Every quantity control
 * (quick buttons, spinner, clicks on the box) ends by writing textBox_qty.Text, so they all pass
 * through the one clamp in its TextChanged handler. The order buttons read the selected account,
 * symbol and the positionbyAccount map, then hand off to CancelOrder, NewOrder or the shared order
 * box. A one-shot reload timer and the check-order DispatcherTimer track replies that may not
 * arrive. doChange drains the symbol-change queue and rebinds the box on the UI thread, and
 * Unloaded either tears everything down or only releases the current symbol.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using TCoreAPI.Define;
using TCTradeWrapperAPILib;
using I4Framework;
using static I4Framework.Define;
using System.Threading;
using BraroVan;
using System.Xml.Linq;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Interop;
using TWTradeController;
using System.Windows.Controls.Primitives;

namespace TWFlashOrderStop
{
    public partial class OrderBox : UserControl
    {
            /// <summary>
            /// Quick quantity button. The button's own number replaces the typed quantity rather
            /// than adding to it, and is capped at 99999999. Writing the text then runs
            /// textBox_qty_TextChanged, which narrows the value again to 1..9999. A caption that is
            /// not a number yields 0, which TextChanged turns into 1.
            /// </summary>
            private void btnQty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    Button bm = sender as Button;
                    int fixQty = 0;
                    int.TryParse(textBox_qty.Text, out fixQty);
                    int n = 0;
                    int.TryParse(bm.Content.ToString(), out n);
                    var total = n ;
                    const int maxAmount = 99999999;

                    if (total >= maxAmount)
                    {
                        total = maxAmount;
                    }

                    textBox_qty.Text = total.ToString();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Selecting all on focus lets the next keystroke replace the whole quantity. Marking
            /// the event handled stops it from bubbling on to parent elements.
            /// </summary>
            private void textBox_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
                textBox_qty.SelectAll();
                e.Handled = true;
            }


            /// <summary>
            /// Holds the quantity rule for every path that writes the text: an unparseable, zero or
            /// negative value becomes "1", and anything at or above 9999 becomes "9999". Example:
            /// typing "abc" parses to 0 and is replaced by "1", while pasting "12000" becomes
            /// "9999".
            /// </summary>
            private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
            {
                try
                {
                    int fixQty = 0;
                    int.TryParse(textBox_qty.Text, out fixQty);
                    if (fixQty < 1)
                    {
                        fixQty = 1;
                        textBox_qty.Text = "1";
                    }
                    if (fixQty >= 9999)
                    {
                        fixQty = 9999;
                        textBox_qty.Text = "9999";
                    }
                    Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] OrderControl Change qty=" + fixQty.ToString());
                    textBox_qty.Text = fixQty.ToString();
                    // If the caret sits at the start after the text is rewritten, it moves to the
                    // end so that further typed digits append.
                    if (textBox_qty.CaretIndex == 0)
                        textBox_qty.CaretIndex = textBox_qty.Text.Length;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// A left click on an already focused quantity box steps the quantity up by Qty; the
            /// first click only focuses and selects. Handling the event keeps the TextBox from
            /// placing the caret at the click point, which would undo the select-all.
            /// </summary>
            private void textBox_qty_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {

                try
                {
                    if (textBox_qty.IsFocused)
                    {
                        SetQty(0, "qty");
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
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
                e.Handled = true;

            }

            /// <summary>
            /// Right-click counterpart of the left-click handler. On a focused box it steps the
            /// quantity down by Qty; otherwise it only focuses and selects.
            /// </summary>
            private void textBox_qty_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                try
                {
                    if (textBox_qty.IsFocused)
                    {
                        SetQty(1, "qty");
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
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
                e.Handled = true;
            }

            /// <summary>
            /// Steps either the quantity box ("qty") or the tick box ("ROD") by the Qty field.
            /// Direction 0 adds; any other value subtracts, but only while the current value is
            /// above 0. Any other Type leaves n at 0 and writes nothing. Example: text "3", Qty 5,
            /// direction 1 gives "-2"; for the quantity box TextChanged turns that into "1", but
            /// this method does not clamp the tick box.
            /// </summary>
            private void SetQty(int direction, string Type)
            {
                try
                {
                    int n = 0;
                    if (Type == "qty")
                    {
                        int.TryParse(textBox_qty.Text, out n);
                    }
                    else if (Type == "ROD")
                    {
                        int.TryParse(textBox_Tick.Text, out n);
                    }
                    switch (direction)
                    {
                        case 0:            // 往上轉
                            n += Qty;
                            break;
                        default:           // 往下轉
                            if (n > 0)
                                n -= Qty;
                            break;
                    }
                    if (Type == "qty")
                    {
                        textBox_qty.Text = n.ToString();
                        Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] OrderControl Change Qty=" + Qty.ToString());
                    }
                    else if (Type == "ROD")
                    {
                        textBox_Tick.Text = n.ToString();
                        Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] RODSLControl Change Qty=" + Qty.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            // 數量輸入欄位 - 加減清單值
            private void spinner_qty_Spin(object sender, SpinEventArgs e)
            {
                try
                {
                    // Spinner up maps to direction 0 (add Qty) and down to direction 1 (subtract),
                    // sharing SetQty with the mouse-click handlers.
                    if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        SetQty(0, "qty");
                    else
                        SetQty(1, "qty");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Switches the box to another account. The call is ignored only when both values are
            /// empty; if just one is empty it still proceeds.
            /// </summary>
            public void ChangeAccount(string acc, string brokerid)
            {
                try
                {
                    if (acc == "" && brokerid == "")
                        return;
                    // Pending order checks belong to the previous account, so the timer is stopped
                    // and the list dropped before the key changes. Otherwise timerCheckOrder_tick
                    // could warn about the old account's orders.
                    if (m_timerCheckOrder.IsEnabled)
                        m_timerCheckOrder.Stop();
                    listCheckOrderData.Clear();
                    this.m_account = acc;
                    this.m_brokerid = brokerid;
                    // The key is broker, hyphen, account: broker "B01" with account "1234" gives
                    // "B01-1234". It is compared against each combo item's Tag, and the same form
                    // keys positionbyAccount.
                    this.m_account_brokerid = brokerid + "-" + acc;

                    // The selection is cleared first, so if no item's Tag matches, the combo shows
                    // nothing instead of the old account. Items that are not ComboBoxItem are
                    // skipped.
                    TestAccCom.SelectedIndex = -1;
                    for (int i = 0; i < TestAccCom.Items.Count; i++)
                    {
                        ComboBoxItem cbi = TestAccCom.Items[i] as ComboBoxItem;
                        if (cbi == null) continue;
                        if (m_account_brokerid == cbi.Tag.ToString())
                        {
                            TestAccCom.SelectedIndex = i;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Flattens the current symbol. After the user confirms, it cancels orders via
            /// CancelOrder(0) and then sends closing orders for the long and short quantities held
            /// in positionbyAccount.
            /// </summary>
            private void btn_Bomb_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    DialogWindow WarningMeg = new DialogWindow(false);
                    WarningMeg.Owner = Window.GetWindow(this);
                    string question = Func.GetResource("TWFlashOrderStop.k035", "確定將所有回報全部刪單，並將此商品所有未平倉部位平倉嗎?").ToString();
                    string remind = Func.GetResource("TWFlashOrderStop.k036", "提醒").ToString();
                    WarningMeg.txtBlock1.Text = question + "\n" + remind;
                    WarningMeg.checkBox.Visibility = Visibility.Hidden;
                    WarningMeg.ShowInTaskbar = true;
                    WarningMeg.ShowDialog();
                    // Only an explicit false result stops here; any other DialogResult continues
                    // to the close-out.
                    if (WarningMeg.DialogResult == false) return;

                    int shortqty = 0;
                    int longqty = 0;
                    PositionShow positionshow = new PositionShow();
                    // With no position entry for this account and symbol, both quantities stay 0
                    // and only the cancel is sent. Quantities are parsed from their text form, so
                    // a value whose text is not a plain integer also counts as 0 and that side is
                    // skipped.
                    if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account) &&
                        positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                    {
                        positionshow = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol];
                        int n = 0;
                        int.TryParse(positionshow.ShortQty.ToString(), out n);
                        shortqty = n;
                        int.TryParse(positionshow.LongQty.ToString(), out n);
                        longqty = n;
                    }

                    CancelOrder(0);

                    // A worker thread waits 300 ms so the cancel goes out ahead of the closing
                    // orders. It then returns to the UI thread through BeginInvoke to place them,
                    // using the quantities captured above.
                    Thread thr__1 = new Thread(() =>
                    {
                        Thread.Sleep(300);
                        // The short quantity is negated before use. Example: a short of 3 is sent
                        // as -3 with side 1, while a long of 2 goes out as 2 with side 2.
                        shortqty = shortqty * -1;

                        Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            // Symbols containing ".TWF." pass 25 as the first NewOrder argument
                            // and all others pass 1; the remaining arguments are the same in both
                            // branches.
                            if (strSymbol.Contains(".TWF."))
                            {
                                if (shortqty != 0)
                                    NewOrder(25, 1, "0", shortqty, 1, true);
                                if (longqty != 0)
                                    NewOrder(25, 2, "0", longqty, 1, true);
                            }
                            else
                            {
                                if (shortqty != 0)
                                    NewOrder(1, 1, "0", shortqty, 1, true);
                                if (longqty != 0)
                                    NewOrder(1, 2, "0", longqty, 1, true);
                            }
                        }));
                    });
                    thr__1.Start();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Sell at limit. Nothing happens unless tbk_limitprice parses as a decimal. The parsed
            /// value serves only as that check: NewOrder receives the raw text, with side 2 and -1
            /// for both quantity arguments.
            /// </summary>
            private void btn_Selllimit_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    decimal num = decimal.MinValue;
                    if (string.IsNullOrWhiteSpace(this.tbk_limitprice.Text) || !decimal.TryParse(this.tbk_limitprice.Text, out num))
                    {
                        return;
                    }

                    Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] [btn_Selllimit_Click] 1 strPrice = " + this.tbk_limitprice.Text);
                    NewOrder(2, 2, this.tbk_limitprice.Text, -1, -1, false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Buy counterpart of btn_Selllimit_Click; it is identical except that it uses side 1.
            /// </summary>
            private void btn_Buylimit_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    decimal num = decimal.MinValue;
                    if (string.IsNullOrWhiteSpace(this.tbk_limitprice.Text) || !decimal.TryParse(this.tbk_limitprice.Text, out num))
                    {
                        return;
                    }

                    Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] [btn_Buylimit_Click] 1 strPrice = " + this.tbk_limitprice.Text);
                    NewOrder(2, 1, this.tbk_limitprice.Text, -1, -1, false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Opens the quick-quantity dialog modally, prefilled from the captions of btn_1,
            /// btn_5, btn_10, btn_15 and btn_20. The nested initializers set Text on the dialog's
            /// existing qty1..qty5 controls rather than assigning new ones. This handler reads
            /// nothing back after the dialog closes.
            /// </summary>
            private void btn_QtySetting_Click(object sender, RoutedEventArgs e)
            {
            try
            {
                new QtySettingWindow
                {
                    Owner = Window.GetWindow(this),
                    qty1 =
            {
                Text = btn_1.Content.ToString()
            },
                    qty2 =
            {
                Text = btn_5.Content.ToString()
             },
                   qty3 =
            {
                Text = btn_10.Content.ToString()
             },
                   qty4 =
            {
                Text = btn_15.Content.ToString()
             },
                   qty5 =
            {
                Text = btn_20.Content.ToString()
             }
            }
                .ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

            /// <summary>
            /// Splits the grid width over five columns in the ratio 1 : 1.5 : 2 : 1.5 : 1, which
            /// totals 7. The scrollbar width is held back from the share and added to the last
            /// column, so the columns fill the grid. Example: ActualWidth 717 with a 17 wide
            /// scrollbar leaves 700 to share, giving 100, 150, 200, 150 and 117.
            /// </summary>
            private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                try
                {
                    double a1 = 1d;
                    double a2 = 1.5d;
                    double a3 = 2d;
                    double a4 = a2;
                    double a5 = a1;
                    double total = 7;
                    // The handler can fire before the grid exists; it then returns without
                    // resizing. A grid with fewer than five columns throws here and only the log
                    // records it.
                    if (myDataGrid == null) return;
                    Double sum = myDataGrid.ActualWidth - SystemParameters.VerticalScrollBarWidth;
                    myDataGrid.Columns[0].Width = new DataGridLength((sum * a1 / total));
                    myDataGrid.Columns[1].Width = new DataGridLength((sum * a2 / total));
                    myDataGrid.Columns[2].Width = new DataGridLength((sum * a3 / total));
                    myDataGrid.Columns[3].Width = new DataGridLength((sum * a4 / total));
                    myDataGrid.Columns[4].Width = new DataGridLength((sum * a5 / total) + SystemParameters.VerticalScrollBarWidth);
                    // UpdateLayout applies the new widths synchronously before ChangeSize is
                    // called.
                    myDataGrid.UpdateLayout();
                    ChangeSize();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }
           
            /// <summary>
            /// Shows the textEmpty placeholder only while the contract box holds no text.
            /// </summary>
            private void Text_Contract_TextChanged(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (Text_Contract.Text == string.Empty)
                    {
                        this.textEmpty.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.textEmpty.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// On double-click, selects the whole symbol text by locating the TextBox named "Text"
            /// inside the AutoCompleteBox template.
            /// </summary>
            private void Text_Contract_MouseDoubleClick(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    AutoCompleteBox acb = sender as AutoCompleteBox;
                    if (acb != null)
                    {
                        TextBox tb = this.FindVisualChildNamed<TextBox>(acb, "Text");
                        if (tb != null)
                        {
                            tb.SelectAll();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }
            
            /// <summary>
            /// Depth-first search of the visual tree under obj for the first childItem whose Name
            /// equals theName. Each child is tested before the search descends into it. The Name
            /// check casts to TextBox, so the search fits TextBox types. Any exception ends the
            /// search with null, the same result as finding nothing.
            /// </summary>
            private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName) where childItem : DependencyObject
            {  
                try
                {
                    for (int i = 0; i <= (VisualTreeHelper.GetChildrenCount(obj) - 1); i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                        if (child != null && child is childItem && ((TextBox)child).Name == theName)
                        {
                            return (childItem)child;
                        }
                        else
                        {
                            childItem childOfChildren = FindVisualChildNamed<childItem>(child, theName);
                            if (childOfChildren != null)
                            {
                                return childOfChildren;
                            }
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
             
            private void reload_Click(object sender, RoutedEventArgs e)
            {
            }
            private void tglbtn_daytrade_Click(object sender, RoutedEventArgs e)
            {
                // Only logs the toggle's new checked state.
                Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] [DayTrade] = " + tglbtn_daytrade.IsChecked.ToString());
            }

            /// <summary>
            /// Toggles the account lock, then persists the new state through WriteUserSetting.
            /// </summary>
            private void btnLockAcc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    DoLockAcc();
                    WriteUserSetting();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Flips isLockedAcc. The style is chosen from the state before the flip, so locking
            /// shows LockImageStyle and disables the account combo, and unlocking shows
            /// UnLockImageStyle and re-enables it.
            /// </summary>
            public void DoLockAcc()
            {
                try
                {
                    if (isLockedAcc)
                        this.btnLockAcc.Style = Func.GetResource("UnLockImageStyle", "") as Style;
                    else
                        this.btnLockAcc.Style = Func.GetResource("LockImageStyle", "") as Style;

                    isLockedAcc = !isLockedAcc;
                    if (isLockedAcc) TestAccCom.IsEnabled = false;
                    else TestAccCom.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }
            
            /// <summary>
            /// Re-queries positions for the selected account. Cached positions are dropped and
            /// AccountChangeNSetData runs before any query goes out.
            /// </summary>
            private void reload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    if (SelectedAccount == null || SelectedAccount.Account == "" || SelectedAccount.BrokerID == "")
                        return;

                    positionbyAccount.Clear();
                    AccountChangeNSetData();
                    // The keys are copied into a list first, so accountMap can change during the
                    // loop without breaking the enumeration. Each key beginning with the
                    // broker-account prefix sends one QueryAccountData call with 6 for the
                    // selected account.
                    foreach (string acc in new List<string>(accountMap.Keys))
                    {
                        if (acc.StartsWith(SelectedAccount.BrokerID + "-" + SelectedAccount.Account))
                        {
                            int n = 6;
                            // With no TradeAPI the method returns before the timeout timer is
                            // armed.
                            if (TradeAPI == null)
                            {
                                return;
                            }
                            TradeAPI.QueryAccountData(n, SelectedAccount.BrokerID, SelectedAccount.Account);
                        }
                    }

                    // A one-shot System.Threading.Timer, due in 10000 ms with period 0, so it
                    // fires once. It is created only when none is pending, so repeated clicks
                    // inside the window share one timeout. disposed is reset so that Dispose will
                    // release this new timer.
                    if (reloadTimer == null)
                    {
                        reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
                        disposed = false;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

        /// <summary>
        /// The disposed flag makes later calls do nothing until reload_MouseLeftButtonDown clears
        /// it again. The only resource released is reloadTimer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Release managed resources
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        // Clearing the field lets the next reload click create a fresh timer.
                        reloadTimer = null;
                    }
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs on a thread-pool thread when the 10-second reload window expires. It disposes the
        /// timer through Dispose, which also sets reloadTimer to null, and then logs the timeout.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    Dispose();
                }
                // This line is logged even when reloadTimer was already null.
                Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] 重新查詢持倉超過 10000 ms -> 顯示查詢逾時");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void reload_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
            }
            private void tgl_Lock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                // Keeps the clicked Image in m_imgLockBtn. It toggles the image by comparing its
                // Style with the LockImageStyle resource by reference, and istglLock follows the
                // new style.
                m_imgLockBtn = e.Source as Image;
                if (m_imgLockBtn.Style == Func.GetResource("LockImageStyle", "") as Style)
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

            /// <summary>
            /// Watches orders that are waiting for a reply. Each tick ages every entry in
            /// listCheckOrderData by one. An entry already at 5 is removed instead, and if its
            /// report is still in a processing ExecType the user gets a modal warning. Example: an
            /// entry added with nTimes 0 is counted up on five ticks and removed on the sixth.
            /// </summary>
            private void timerCheckOrder_tick(object sender, EventArgs e)
            {
                try
                {
                    //停止Timer
                    this.m_timerCheckOrder.Stop();
                    // The timer was stopped above, so no further ticks run while the modal warning
                    // below is open.
                    List<CheckOrderData> listRemoveCheckOrderData = new List<CheckOrderData>();
                    for (int i = 0; i < listCheckOrderData.Count; i++)
                    {
                        CheckOrderData cod = listCheckOrderData[i];
                        if (cod.nTimes >= 5)
                        {
                            listRemoveCheckOrderData.Add(cod);
                        }
                        else
                        {
                            cod.nTimes++;
                            // The updated copy is written back into the list. Removals wait for
                            // the second loop so the indexes here stay valid.
                            listCheckOrderData[i] = cod;
                        }
                    }
                    foreach (CheckOrderData cod in listRemoveCheckOrderData)
                    {
                        this.listCheckOrderData.Remove(cod);
                        // A warning appears only when the account-symbol key is in
                        // reportMapbySymbol and the report is found in reportMap with an ExecType
                        // in execType_processing. Other expired entries are dropped silently.
                        if (reportMapbySymbol.ContainsKey(cod.strAccSymbol))
                        {
                            RPTExecutionReport rpt = null;
                            var listReportIds = reportMapbySymbol[cod.strAccSymbol];
                            if (this.reportMap.TryGetValue(cod.strReportId, out rpt))
                            {
                                if (execType_processing.Contains(rpt.ExecType))
                                    new DialogWindow(true) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k043", "委託超過三秒未回,請檢查委託回報").ToString() }, btn_ok = { HorizontalAlignment = HorizontalAlignment.Center } }.ShowDialog();
                            }
                        }
                    }
                    listRemoveCheckOrderData.Clear();
                    // The timer restarts only while entries remain, so it idles once every pending
                    // order has expired.
                    if (listCheckOrderData.Count > 0)
                    {
                        //繼續Timer
                        this.m_timerCheckOrder.Start();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

        /// <summary>
        /// Applies the latest requested symbol. All queued entries are drained and only the last
        /// one is kept, so a burst of requests causes a single switch. An empty queue or an empty
        /// last entry does nothing.
        /// </summary>
        public void doChange(object state)
        {
           try
            {
            string item = null;
            string result;
            while (WidgetChangeSymbolQueue.TryDequeue(out result))
            {
                item = result;
            }
          
            if (string.IsNullOrEmpty(item))
            {
                return;
            }
           // Dispatcher.Invoke runs the rebinding on the UI thread and blocks the caller until it
           // finishes.
           Application.Current.Dispatcher.Invoke(new Action(delegate ()
            {
                Util.InstrumentInfo result2 = Util.GetInstrumentInfo(item);
                // A ".HOT" code is replaced by the instrument's hot month before it is compared
                // with the loaded symbol.
                if (item.Contains(".HOT"))
                {
                    item = result2.HotMonth;
                }

                // Nothing changes when the symbol and both account fields match what is already
                // loaded.
                if ((strSymbol == item && item != "") && SelectedAccount.Account == m_account && SelectedAccount.BrokerID == m_brokerid)
                {
                    return;
                }

                // Populating is detached while the text is set in code, so no symbol lookup
                // starts; it is reattached afterwards.
                Text_Contract.Populating -= Text_Contract_Populating;
                symbolName = Util.GetSymbolName(item);

                // Falls back to the code itself as the display name when no name is found.
                if (symbolName == "")
                {
                    symbolName = item;
                }

                SymbolLookupData symbolLookupData = new SymbolLookupData(item, symbolName);

                Text_Contract.SelectedItem = symbolLookupData;
                Text_Contract.Text = symbolName;
                Text_Contract_IsFocused = false;
                Text_Contract.IsDropDownOpen = false;
                Text_Contract.Populating += Text_Contract_Populating;

                    // The old symbol is unsubscribed and pending order checks are cleared before
                    // SetData and Connect load the new symbol for the selected account.
                    DoUnSubSymbol2(strSymbol);

                if (m_timerCheckOrder.IsEnabled)
                    m_timerCheckOrder.Stop();
                listCheckOrderData.Clear();

                SetData(SelectedAccount.Account, SelectedAccount.BrokerID, item);
                Connect();

                RODButtonVisibleBySymbol();
            }));
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

            private void ResetMidbtn_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Calls ToLastPrice.
                    ToLastPrice();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// After the modal settings dialog closes, re-evaluates ROD button visibility and the
            /// StopGrid. The grid shows only when both BoolStopGridVisibility and
            /// Global.BoolStopGridVisibilityBySymbol are true.
            /// </summary>
            private void Setting_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    SettingWindow setting = new SettingWindow(this);
                    setting.Owner = Window.GetWindow(this);
                    setting.ShowDialog();
                    RODButtonVisibleBySymbol();

                    //for Show/Hide the Stop翻轉Grid
                    bool boolresethight = false;
                    if (!BoolStopGridVisibility || !Global.BoolStopGridVisibilityBySymbol)
                    {
                        if (StopGrid.Visibility == Visibility.Visible)
                            boolresethight = true;
                        StopGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (StopGrid.Visibility == Visibility.Collapsed)
                            boolresethight = true;
                        StopGrid.Visibility = Visibility.Visible;
                    }
                    // ChangeSize runs only when the grid's visibility actually changed, so an
                    // unchanged layout is not resized.
                    if (boolresethight)
                        ChangeSize();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }
            private void Text_Contract_LostFocus(object sender, RoutedEventArgs e)
            {
                // Keeps Text_Contract_IsFocused in step with focus; doChange also clears it when
                // it sets the text in code.
                Text_Contract_IsFocused = false;
            }

            /// <summary>
            /// Handles three cases. With no Parent, the control is torn down completely. With a
            /// Parent, outside a popup and outside a dock layout change, only its symbol is
            /// released. During a layout change, m_nDockLayoutChanging is set.
            /// </summary>
            private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                m_bIsLoadedOver = false;
                Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "][UserControl1_Unloaded]");
                if (this.Parent == null)
                {
                    // end is set and every message registration is dropped before the API
                    // disconnect and the cache clearing below.
                    end = true;
                        Func.UnRegisterMessage(this, "TWFlashOrderStop.QtySettingWindow.Changed");
                        Func.UnRegisterMessage(this, "TWFlashOrderStop.HotKey.Changed");
                        Func.UnRegisterMessage(this, "DockTrader_LastSymbol"); //防無法強制反初始化
                        Func.UnRegisterMessage(this, "DockTrader_SelectedAccount"); //防無法強制反初始化
                        Func.UnRegisterMessage(this, "DockTrader_ChangeAccount"); //防無法強制反初始化
                        Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                        Func.UnRegisterMessage(this, "ChangeSymbol_Flash");

                        Func.UnRegisterMessage(this, "DockTrader_SetLayoutName"); //重讀檔
                        Func.UnRegisterMessage(this, "DockTrader_Visible");
                        Func.UnRegisterMessage(this, "DockTrader_Invisible");
                        Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                        Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                        Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                        Func.UnRegisterMessage(this, "DockTrader_OpenFindSymbolResult");

                        Func.SystemLogger(LogStatus.INFO, this, "UnRegisterMessage");
                        if (m_timerCheckOrder.IsEnabled)
                            m_timerCheckOrder.Stop();

                        // DisconnectAPIs runs on its own thread, so Unloaded does not wait for it.
                        // The maps are cleared later, at ContextIdle priority, after the
                        // dispatcher has finished its pending higher-priority work.
                        Thread thr = new Thread(DisconnectAPIs);
                        thr.Start();
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                //清除歷史資料
                                listCheckOrderData.Clear();
                                ClearDataGrid();
                                reportMapbySymbol.Clear();
                                dict_orderTypeMatrix.Clear();
                                positionbyAccount.Clear();
                                dic_quoteupdate.Clear();
                                AskPriceVolume.Clear();
                                BidPriceVolume.Clear();
                                mapSellMatchQty.Clear();
                                mapBuyMatchQty.Clear();
                                accountMap.Clear();
                                mapSellQty.Clear();
                                mapBuyQty.Clear();
                                mapSellQty_L.Clear();
                                mapBuyQty_L.Clear();
                                mapProcessingSellQty_L.Clear();
                                mapProcessingBuyQty_L.Clear();
                                mapSellQty_RODSM.Clear();
                                mapBuyQty_RODSM.Clear();
                                mapSellQty_RODSL.Clear();
                                mapBuyQty_RODSL.Clear();
                                reportMapbyPrice.Clear();
                                reportMap.Clear();
                                HotKeyMap.Clear();

                                Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] ClearEnd");
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else if (!IsPopup && !IsDockLayoutChanging)
                    {
                        // Not a final removal: the symbol is unsubscribed and kept in
                        // m_UnloadedSymbol, and strSymbol is left empty. Messages, maps and the
                        // API connection stay in place.
                        isLoaded2 = false;
                        if (!string.IsNullOrEmpty(strSymbol))
                        {
                            DoUnSubSymbol1(this.strSymbol);
                            this.m_UnloadedSymbol = strSymbol;
                            this.strSymbol = "";
                        }
                    }

                    // Checked separately from the branches above, so the flag is set whenever a
                    // dock layout change is under way.
                    if (IsDockLayoutChanging)
                    {
                        m_nDockLayoutChanging = 1;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            /// <summary>
            /// Hands the long position to a separate order box. Only LongQty is read. With no
            /// position, or a long quantity of 0, nothing is sent apart from the log line.
            /// </summary>
            private void PositionButton_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    int longqty = 0;
                    PositionShow positionshow = new PositionShow();
                    if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account) &&
                        positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                    {
                        positionshow = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol];
                        decimal nTemp = positionshow.LongQty;
                        int.TryParse(nTemp.ToString(), out longqty);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "[" + GetHashCode().ToString() + "] 沒有持倉");
                    }
                    TCoreAPI.DataObject transData = new TCoreAPI.DataObject();

                    transData.BrokerID = SelectedAccount.BrokerID;
                    transData.Account = SelectedAccount.Account;
                    transData.Symbol = strSymbol;
                    transData.SecurityName = Util.GetSymbolName(strSymbol);
                    transData.SecurityType = "99";
                    transData.StrParam = m_sMyLayoutName;

                    // For a long position, the message carries side "2" and the quantity and is
                    // published as I4_ChangeSymbol. ShowOrderBox then opens with 99, that
                    // quantity, side 2 and price "0", tagged with the broker-account key and this
                    // layout name.
                    if (longqty > 0)
                    {
                        transData.Side = "2";
                        transData.Qty = longqty.ToString();
                        Func.SendMessage(this, MessageType.SYMBOL, transData, "I4_ChangeSymbol");
                        Func.SystemLogger(LogStatus.INFO, this, "longqty");
                        BraroVan.MainOrderBoxControl.ShowOrderBox(99, strSymbol, Util.GetSymbolName(strSymbol), longqty, 2, "0", SelectedAccount.BrokerID + "-" + SelectedAccount.Account, this, m_sMyLayoutName);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

    }
}
