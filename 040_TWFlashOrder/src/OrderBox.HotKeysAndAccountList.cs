/*
 * Handles keyboard, focus and text-input events for the order box's quote grid, and keeps the
 * account combo box in step with the current account list. When a key is released on the grid, the
 * selected row's price is copied into the limit-price box first. The key is then looked up in
 * HotKeyMap, and the mapped action runs: a new order, a confirmed cancel, or a quantity increment.
 * UpdateComboboxDataSource merges a fresh account list into the combo box's existing items and
 * picks a default selection. Widget_VisibleStatus runs OrderBox.doStatus on its own thread, once
 * at start and again each time it is resumed, until it is stopped.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using TCTradeWrapperAPILib;
using System.Text.RegularExpressions;
using TWFlashOrderStop;
using DialogWindow = TCoreAPI.DialogWindow;

namespace TWFlashOrder
{
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Shared by all OrderBox instances; turns a Key value into the string form used as the
        /// HotKeyMap key.
        /// </summary>
        public static KeyConverter keyConverter = new KeyConverter();
        #region HotKey
        private void myDataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                bKeyUp = true;
                // The selected row's price is copied into the limit-price box before the hotkey
                // runs, so hotkeys "0" and "1" below order at the price of the row the user has
                // selected.
                if (myDataGrid.Items.Count > 0 && myDataGrid.SelectedIndex > -1)
                {
                    QuoteData item = myDataGrid.SelectedItem as QuoteData;
                    tbk_limitprice.Text = item.Price.ToString();
                }
                string keyStr = keyConverter.ConvertToString(e.Key);
                decimal d = long.MinValue;
                // In WPF, F10 arrives with e.Key reported as System, so it is mapped by hand to
                // "F10" to let it be bound like any other key.
                if (e.SystemKey == Key.F10)
                {
                    keyStr = "F10";
                }

                // Keys with no entry in HotKeyMap are ignored; the mapped value picks one of the
                // actions below, and any other value falls to default and does nothing.
                if (HotKeyMap.ContainsKey(keyStr))
                {
                    string hotkey = HotKeyMap[keyStr];
                    DialogWindow hotwin = new DialogWindow(false);

                    hotwin.Owner = Application.Current.MainWindow;
                    bool? b;
                    switch (hotkey)
                    {
                        case "0":
                            {
                                // An empty or non-numeric limit price skips the order without any
                                // message; this break only leaves the switch.
                                if (string.IsNullOrEmpty(tbk_limitprice.Text) || !decimal.TryParse(tbk_limitprice.Text, out d))
                                {
                                    break;
                                }
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[HotKEy] 0 strPrice = " + d.ToString());
                                // The price goes to NewOrder as the parsed decimal turned back
                                // into text, not as the raw box contents.
                                NewOrder(2, 1, d.ToString());
                            }
                            break;
                        case "1":
                            {
                                if (string.IsNullOrEmpty(tbk_limitprice.Text) || !decimal.TryParse(tbk_limitprice.Text, out d))
                                {
                                    break;
                                }
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[HotKEy] 1 strPrice = " + d.ToString());
                                // Same as hotkey "0" except that NewOrder's second argument is 2
                                // instead of 1.
                                NewOrder(2, 2, d.ToString());
                            }
                            break;
                        case "2":
                            hotwin = new DialogWindow(false)
                            {
                                Owner = Application.Current.MainWindow,
                                txtBlock1 = { Text = Func.GetResource("TWFlashOrder.k032", "確定將所有回報全部刪單嗎?").ToString() },
                                checkBox = { Visibility = Visibility.Collapsed }
                            };
                            hotwin.ShowDialog();
                            bKeyUp = true;
                            b = hotwin.DialogResult;
                            // A false DialogResult, meaning the user declined, leaves every order
                            // untouched.
                            if (b == false)
                            {
                                break;
                            }
                            CancelOrder(0);
                            break;
                        case "3":
                            hotwin = new DialogWindow(false)
                            {
                                Owner = Application.Current.MainWindow,
                                txtBlock1 = { Text = Func.GetResource("TWFlashOrder.k033", "確定將所有買單委託全部刪單嗎?").ToString() },
                                checkBox = { Visibility = Visibility.Collapsed }
                            };
                            hotwin.ShowDialog();
                            bKeyUp = true;
                            b = hotwin.DialogResult;
                            if (b == false)
                            {
                                break;
                            }
                            // Same confirm-then-cancel pattern as hotkey "2", with its own prompt
                            // and CancelOrder(1).
                            CancelOrder(1);
                            break;
                        case "4":
                            hotwin = new DialogWindow(false)
                            {
                                Owner = Application.Current.MainWindow,
                                txtBlock1 = { Text = Func.GetResource("TWFlashOrder.k034", "確定將所有回報全部刪單嗎?").ToString() },
                                checkBox = { Visibility = Visibility.Collapsed }
                            };
                            hotwin.ShowDialog();
                            bKeyUp = true;
                            b = hotwin.DialogResult;
                            if (b == false)
                            {
                                break;
                            }
                            // Same pattern again, ending in CancelOrder(2).
                            CancelOrder(2);
                            break;
                        case "5":
                            int no1 = 0;
                            // TryParse leaves no1 at 0 for empty or non-numeric text, so the box
                            // becomes "5". For example, "12" becomes "17", and any sum reaching
                            // 99999999 is held at 99999999.
                            int.TryParse(textBox_qty.Text, out no1);
                            int qty15 = 5 + no1;
                            if (qty15 >= 99999999)
                            {
                                qty15 = 99999999;
                            }
                            textBox_qty.Text = qty15.ToString();
                            break;
                        case "6":
                            int no2 = 0;
                            int.TryParse(textBox_qty.Text, out no2);
                            // Same as hotkey "5" with a step of 10, so "12" becomes "22".
                            int qty20 = 10 + no2;
                            if (qty20 >= 99999999)
                            {
                                qty20 = 99999999;
                            }
                            textBox_qty.Text = qty20.ToString();
                            break;
                        case "7":
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[HotKey] 7 strPrice = " + d.ToString());
                            // Orders at the current ask price, converted to the symbol's display
                            // format, without reading the limit-price box.
                            NewOrder(2, 1, Util.ConvertToDisplay(strSymbol, m_AskPrice));
                            break;
                        case "8":
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[HotKEy] 8 strPrice = " + d.ToString());
                            // Like hotkey "7" but at the current bid price, with NewOrder's second
                            // argument 2.
                            NewOrder(2, 2, Util.ConvertToDisplay(strSymbol, m_BidPrice));
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from a hotkey action is logged and swallowed here, so it does not
                // escape the key event handler.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        private void myDataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The border colour shows whether the grid has keyboard focus; the brush comes
                // from resources, and the as-cast yields null if the resource is not a
                // SolidColorBrush.
                myDataGrid.BorderBrush = Func.GetResource("Dock_FlashOrder_DataGridLostFocusBorderBrush", null) as SolidColorBrush;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                myDataGrid.BorderBrush = Func.GetResource("Dock_FlashOrder_DataGridGotFocusBorderBrush", null) as SolidColorBrush;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Blocks typed text that is not made up only of digits, so no sign, decimal point or space
        /// can be typed into the box.
        /// </summary>
        private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]+$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Empties the account, position-by-account and report-by-symbol maps together; a failure
        /// is logged rather than thrown.
        /// </summary>
        private void ClearAllMaps()
        {
            try
            {
                accountMap.Clear();
                positionbyAccount.Clear();
                reportMapbySymbol.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Merges list into TestAccCom without rebuilding it, so items that are still present keep
        /// their place. For example, if the combo holds A and B and the list holds B and C, A is
        /// removed, B is kept and C is appended.
        /// </summary>
        private void UpdateComboboxDataSource(List<AccountData> list)
        {
            try
            {
                List<string> listTag = new List<string>();
                List<string> listContent = new List<string>();

                for (int j = 0; j < list.Count; j++)
                {
                    // Each Tag is "BrokerID-Account", the key used to match list entries against
                    // existing combo items; Content is the display text.
                    listTag.Add(list[j].BrokerID + "-" + list[j].Account);
                    listContent.Add(list[j].AccountDisplay);
                }
                List<ComboBoxItem> listno = new List<ComboBoxItem>();
                foreach (ComboBoxItem item in TestAccCom.Items)
                {
                    if (item != null)
                    {
                        // An existing item that is not in the new list is queued for removal. If
                        // it was the selected account, SelectedAccount is cleared so the
                        // empty-display check below picks a new one.
                        if (!listTag.Contains(item.Tag.ToString()))
                        {
                            if ((SelectedAccount.BrokerID + "-" + SelectedAccount.Account) == item.Tag.ToString())
                            {
                                SelectedAccount.AccountDataClear();
                            }
                            listno.Add(item);
                        }
                        else
                        {
                            // Accounts already shown are struck from the pending lists, so only
                            // new accounts are appended later.
                            listTag.Remove(item.Tag.ToString());
                            listContent.Remove(item.Content.ToString());
                        }
                    }
                }

                // Items are removed only after the scan, because the Items collection cannot
                // change while foreach is enumerating it.
                foreach (ComboBoxItem item in listno)
                {
                    TestAccCom.Items.Remove(item);
                }
                for (int i = 0; i < listTag.Count; i++)
                {
                    ComboBoxItem accItemData = new ComboBoxItem();
                    accItemData.Content = listContent[i];
                    accItemData.Tag = listTag[i];
                    TestAccCom.Items.Add(accItemData);
                }
                // Only on the first call is the account stored in m_account_brokerid reselected,
                // matched against the Tag string.
                if (bFirst_ComboboxSelectedChanged)
                {
                    for (int i = 0; i < TestAccCom.Items.Count; i++)
                    {
                        ComboBoxItem item = TestAccCom.Items[i] as ComboBoxItem;
                        if (m_account_brokerid == item.Tag.ToString())
                        {
                            TestAccCom.SelectedIndex = i;
                            break;
                        }
                    }
                }
                // When no account is selected, the first item becomes the selection, or -1 when
                // the combo is empty.
                if (SelectedAccount.AccountDisplay == "")
                {
                    try
                    {
                        if (TestAccCom.Items.Count > 0)
                        {
                            TestAccCom.SelectedIndex = 0;
                        }
                        else
                        {
                            TestAccCom.SelectedIndex = -1;
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                // The flag is cleared even when no match was found, so later refreshes never
                // reselect the stored account.
                bFirst_ComboboxSelectedChanged = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Runs OrderBox.doStatus on a dedicated thread, once at start and once after each Resume,
    /// until Stop is called.
    /// </summary>
    class Widget_VisibleStatus
    {
        private OrderBox orderBox;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so the first loop pass runs at once. Because it auto-resets, each
        /// WaitOne consumes the signal, so several Resume calls made before the thread waits again
        /// give only one extra pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Widget_VisibleStatus(OrderBox orderBox)
        {
            this.orderBox = orderBox;
        }
        public void Job()
        {
            do
            {
                // The loop can end only after a pass, since the shutdown event is polled with zero
                // timeout after each doStatus call.
                _pauseEvent.WaitOne(Timeout.Infinite);
                orderBox.doStatus(null);
            } while (!_shutdownEvent.WaitOne(0)); // finish when shutdown signal
        }

        public void Start()
        {
            //設定程式為執行緒
            _thread = new Thread(Job);
            // Start must be called before Stop, because Stop joins _thread.
            _thread.Start();
        }

        public void Resume()
        {
            // change to signaled state - resume
            _pauseEvent.Set();
        }

        public void Stop()
        {
            // stop immediately and wait until thread finishes
            _shutdownEvent.Set();
            // Shutdown is set first and the pause event second. A thread blocked in WaitOne
            // therefore wakes, runs doStatus one last time, sees shutdown and exits, and Join
            // blocks the caller until it has.
            _pauseEvent.Set();
            _thread.Join();
        }

    }
}
