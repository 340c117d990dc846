/*
 * Handles the input events of an order-entry control: it toggles the symbol lock, keeps the
 * quantity and disclosed-slice quantity at or above their minimums, and reacts to account and
 * time-in-force choices. It also enables the stop-loss and take-profit fields with a suggested
 * default value, and steps the price boxes by one tick. The handlers share the control's state
 * fields, such as orderData, m_symbol, the remembered slice values (nowqty, nowtype,
 * now_iceberg_qty, now_iceberg_type) and the lock flags, so what one handler writes shapes what
 * the next one shows. Account selection refreshes position, sliced, iceberg, lock and button state
 * through helpers called in a fixed order, and the time-in-force choice switches the layout
 * between iceberg and normal modes. Most handlers catch their own exceptions and write them to the
 * system log at TRACE level instead of letting them reach the UI.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using TCoreAPI;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Automation;
using System.Windows.Shell;

namespace NewOrderBox
{
    public partial class OrderBox : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Toggles the symbol lock on each click. The image switches to the new state's icon (red
        /// lock when locking, blue unlock when unlocking), the flag is flipped, and the contract
        /// text box is enabled only while unlocked. MutilControl.ChangeStateWin is called after the
        /// flip, so it receives the new state rather than the old one.
        /// </summary>
        private void SymbolImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (!this.symbollock)
                {
                    this.symbolockimage.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/lock_red22.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    this.symbollock = !this.symbollock;
                    this.textBox_contract.IsEnabled = !symbollock;
                    MutilControl.ChangeStateWin(this, this.symbollock);
                }
                else
                {
                    symbolockimage.Source = (System.Windows.Media.ImageSource)Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/unlock_blue22.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    this.symbollock = !this.symbollock;
                    this.textBox_contract.IsEnabled = !symbollock;
                    MutilControl.ChangeStateWin(this, this.symbollock);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Reparses the typed text on each key release, and anything that is not a positive integer
        /// resets the quantity. Example: typing "0" or "abc" (TryParse leaves 0) writes qtymin back
        /// into both orderData.Qty and the box text and marks the key as handled. Positive values
        /// are left untouched here.
        /// </summary>
        private void intUpDown_qty_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                int trytemp = 0;
                int.TryParse(intUpDown_qty.Text, out trytemp);
                // Covers both a failed parse, which yields 0, and negative numbers.
                if (trytemp <= 0)
                {
                    trytemp = qtymin;
                    orderData.Qty = trytemp;
                    intUpDown_qty.Text = trytemp.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Reconfigures the disclosed-quantity box when the slice mode changes. Index 0 makes it
        /// step from and start at sliceqtymin, index 1 makes it step from 1, and any other index
        /// leaves its settings alone. Afterwards a remembered quantity is restored when the chosen
        /// mode matches the remembered mode.
        /// </summary>
        private void combobox_sliced_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (ComboBox_slice.SelectedIndex == 0)
                {
                    combobox_slice_selectindex = 0;
                    intUpDown_disclose.Increment = sliceqtymin;
                    intUpDown_disclose.Minimum = sliceqtymin;
                    intUpDown_disclose.Value = sliceqtymin;
                }
                else if (ComboBox_slice.SelectedIndex == 1)
                {
                    combobox_slice_selectindex = 1;
                    intUpDown_disclose.Increment = 1;
                    intUpDown_disclose.Minimum = 1;
                    intUpDown_disclose.Value = 1;
                }
                // The remembered pair depends on the time-in-force: a visible Iceberg item uses
                // now_iceberg_type and now_iceberg_qty, and everything else uses nowtype and
                // nowqty. Example: with Iceberg shown, now_iceberg_type 1 and now_iceberg_qty 20,
                // picking index 1 first sets the value to 1 and then to 20, while picking index 0
                // keeps sliceqtymin.
                System.Windows.Controls.ComboBoxItem selectedItem = combobox_TimeInForce.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (selectedItem.Tag.ToString() == "Iceberg" && selectedItem.Visibility == Visibility.Visible)
                {
                    if (ComboBox_slice.SelectedIndex == now_iceberg_type)
                    {
                        intUpDown_disclose.Value = now_iceberg_qty;
                    }
                }
                else if (ComboBox_slice.SelectedIndex == nowtype)
                {
                    intUpDown_disclose.Value = nowqty;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Reacts to the account combo box. The Tag of the chosen item is the key looked up in the
        /// account-group map and the account map. No selection clears broker, account and account
        /// name in orderData and refreshes the position quantity with an empty key.
        /// </summary>
        private void combobox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                {
                    this.orderData.BrokerID = "";
                    this.orderData.Account = "";
                    this.orderData.AccountName = "";
                    UpdatePositionQty("");
                }
                else
                {
                    ComboBoxItem selectedItem = combobox_account.SelectedItem as ComboBoxItem;
                    if (selectedItem != null)
                    {
                        string text = selectedItem.Tag.ToString();
                        // The selection rewrites m_brokerid and m_account and pushes them through
                        // SetData only when isComboboxAccountDropDown or acclock is true.
                        // Otherwise orderData keeps the broker and account it already holds, and
                        // only the dependent panels are refreshed.
                        if (isComboboxAccountDropDown || acclock)
                        {
                            if (MutilControl.accountGroupMap.ContainsKey(text))
                            {
                                m_brokerid = MutilControl.accountGroupMap[text].BrokerID;
                                m_account = MutilControl.accountGroupMap[text].Account;
                                Int32 type = 0;
                                // OrderType is parsed as a number, and non-numeric text gives type
                                // 0, which is passed to SetData as is.
                                int.TryParse(OrderType, out type);
                                SetData(0, m_account, m_brokerid, m_symbol, 0, type, "");                          
                            }
                            // The two maps are checked independently, not with else-if. A key
                            // present in both ends up with the accountMap entry's broker and
                            // account, because its SetData call runs last.
                            if (MutilControl.accountMap.ContainsKey(text))
                            {
                                m_brokerid = MutilControl.accountMap[text].BrokerID;
                                m_account = MutilControl.accountMap[text].Account;
                                Int32 type = 0;
                                int.TryParse(OrderType, out type);
                                SetData(0, m_account, m_brokerid, m_symbol, 0, type, "");
                            }
                            // These calls run after SetData, so SlicedSetting and IcebergSetting
                            // read the broker and account just written into orderData.
                            UpdatePositionQty(text);
                            SlicedSetting(orderData.BrokerID, orderData.Account, m_symbol);
                            IcebergSetting(orderData.BrokerID, orderData.Account, m_symbol);
                        }
                        else
                        {
                            if (MutilControl.accountGroupMap.ContainsKey(text))
                            {
                                UpdatePositionQty(text);
                                SlicedSetting(orderData.BrokerID, orderData.Account, m_symbol);
                                IcebergSetting(orderData.BrokerID, orderData.Account, m_symbol);
                            }
                            else if (MutilControl.accountMap.ContainsKey(text))
                            {
                                UpdatePositionQty(text);
                                SlicedSetting(orderData.BrokerID, orderData.Account, m_symbol);
                                IcebergSetting(orderData.BrokerID, orderData.Account, m_symbol);
                            }
                            else
                            {
                                // A key found in neither map clears the order's account fields,
                                // the same as an empty selection.
                                UpdatePositionQty("");
                                this.orderData.Account = "";
                                this.orderData.AccountName = "";
                                this.orderData.BrokerID = "";
                            }
                        }
                    }
                    else
                    {
                        // A selected item that is not a ComboBoxItem is treated like no selection.
                        UpdatePositionQty("");
                        this.orderData.Account = "";
                        this.orderData.AccountName = "";
                        this.orderData.BrokerID = "";
                    }
                    // Runs for every non-null selection, including cleared ones, so lock
                    // visibility, the buy/sell market buttons, cover settings and the order-type
                    // matrix always follow the latest orderData and m_symbol.
                    ShowHideLock(this.orderData.BrokerID, this.orderData.Account, m_symbol);
                    SetBuySellMarketButton();
                    ChangeCoverSetting(m_symbol, m_side);
                    GetOrderTypeMatrix();
                    // IsTAS is recomputed from the symbol prefix on every account change.
                    // buttonSpinner_price_Spin uses it to decide whether to clamp prices to the
                    // limit range.
                    if (m_symbol.StartsWith("TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }

                    string accName = "";
                    if (selectedItem != null)
                    {
                        accName = selectedItem.Tag.ToString();
                    }
                    // Items 5 and 6 of combobox_PositionEffect are shown only for symbols
                    // containing ".SHFE." or ".INE." whose account has an empty SubjoinType; every
                    // other case collapses them. The account is looked up in accountMap first,
                    // then in accountGroupMap. The combo box must hold at least seven items, or
                    // the indexing throws and the catch logs it.
                    if (this.symbolData.Symbol.Contains(".SHFE.") || this.symbolData.Symbol.Contains(".INE."))
                    {
                        string subjoinType = "";
                        if (MutilControl.accountMap.ContainsKey(accName))
                        {
                            subjoinType = MutilControl.accountMap[accName].GetStringItem("SubjoinType");
                        }
                        else if (MutilControl.accountGroupMap.ContainsKey(accName))
                        {
                            subjoinType = MutilControl.accountGroupMap[accName].GetStringItem("SubjoinType");
                        }
                        // An account key found in neither map also leaves subjoinType empty, so
                        // both items are shown.
                        if (subjoinType == "")
                        {
                            ComboBoxItem ComboBoxItem_OpenClose_4 = combobox_PositionEffect.Items[5] as ComboBoxItem;
                            ComboBoxItem ComboBoxItem_OpenClose_5 = combobox_PositionEffect.Items[6] as ComboBoxItem;
                            ComboBoxItem_OpenClose_4.Visibility = System.Windows.Visibility.Visible;
                            ComboBoxItem_OpenClose_5.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ComboBoxItem ComboBoxItem_OpenClose_4 = combobox_PositionEffect.Items[5] as ComboBoxItem;
                            ComboBoxItem ComboBoxItem_OpenClose_5 = combobox_PositionEffect.Items[6] as ComboBoxItem;
                            ComboBoxItem_OpenClose_4.Visibility = System.Windows.Visibility.Collapsed;
                            ComboBoxItem_OpenClose_5.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        ComboBoxItem ComboBoxItem_OpenClose_4 = combobox_PositionEffect.Items[5] as ComboBoxItem;
                        ComboBoxItem ComboBoxItem_OpenClose_5 = combobox_PositionEffect.Items[6] as ComboBoxItem;
                        ComboBoxItem_OpenClose_4.Visibility = System.Windows.Visibility.Collapsed;
                        ComboBoxItem_OpenClose_5.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        private void combobox_TimeInForce_DropDownOpened(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Lays out the panel for the selected time-in-force. Retry settings are hidden first and
        /// shown again only for RETRY_IOC or RETRY_FOK, so switching away from a retry type always
        /// hides them. "Iceberg" enables the disclose and slice controls and restores the
        /// iceberg-specific remembered values. Any other tag restores the normal remembered values
        /// and ties the slice controls to the iceberg check box.
        /// </summary>
        private void combobox_TimeInForce_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                this.orderData.RetrySettingVisibility = System.Windows.Visibility.Collapsed;
                // When NewOrderBox_Jalrelor is "1", the layout below is skipped entirely. Only the
                // global sliced-setting switch is still applied.
                if (NewOrderBox_Jalrelor != "1")
                {
                    System.Windows.Controls.ComboBoxItem comboBoxItem = this.combobox_TimeInForce.SelectedItem as System.Windows.Controls.ComboBoxItem;
                    if (comboBoxItem.Tag.ToString() == "Iceberg")
                    {
                        this.labelqty.Text = Func.GetResource("NewOrderBox.k381", "逐笔委托数量").ToString();
                        this.checkBox_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                        this.intUpDown_disclose.IsEnabled = true;
                        this.ComboBox_slice.IsEnabled = true;
                        stackPanel_Variance.Visibility = Visibility.Visible;
                        this.stackPanel_iceberg.Visibility = System.Windows.Visibility.Visible;
                        // If the index actually changes, setting SelectedIndex raises
                        // combobox_sliced_SelectionChanged. That handler reapplies the box minimum
                        // and then restores now_iceberg_qty when the index matches
                        // now_iceberg_type.
                        this.intUpDown_disclose.Value = now_iceberg_qty;
                        this.ComboBox_slice.SelectedIndex = now_iceberg_type;

                        // Symbols starting with "TC.S." never show the stop-loss/take-profit grid
                        // in either layout.
                        if (m_symbol.StartsWith("TC.S."))
                        {
                            this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            // When SlicedCanOTOCO is "0", iceberg orders get no stop-loss or
                            // take-profit: the grid is hidden and both fields are unchecked,
                            // disabled and zeroed, so values entered earlier are cleared. With the
                            // default "1", the grid's visibility is left as it was.
                            if (Func.GetAppGlobalPermanentData("SlicedCanOTOCO", "1", false) == "0")
                            {
                                this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                                this.intUpDown_stopLoss.IsEnabled = false;
                                this.checkBox_stopLoss.IsChecked = false;
                                this.intUpDown_stopLoss.Value = 0;
                                this.intUpDown_stopProfit.IsEnabled = false;
                                this.checkBox_stopProfit.IsChecked = false;
                                this.intUpDown_stopProfit.Value = 0;
                            }
                        }
                    }
                    else
                    {
                        this.labelqty.Text = Func.GetResource("NewOrderBox.k38", "逐笔委托最大数量").ToString();
                        this.checkBox_iceberg.Visibility = System.Windows.Visibility.Visible;
                        this.intUpDown_disclose.Value = nowqty;
                        this.ComboBox_slice.SelectedIndex = nowtype;
                        this.stackPanel_Variance.Visibility = System.Windows.Visibility.Collapsed;
                        // A nowenable of 1 keeps the iceberg panel visible for normal orders, and
                        // any other value hides it.
                        if (nowenable == 1)
                        {
                            this.stackPanel_iceberg.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.stackPanel_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        // IsChecked is nullable, so comparing with true treats an indeterminate
                        // state as unchecked.
                        if (this.checkBox_iceberg.IsChecked == true)
                        {
                            this.ComboBox_slice.IsEnabled = true;
                            this.intUpDown_disclose.IsEnabled = true;
                        }
                        else
                        {
                            this.ComboBox_slice.IsEnabled = false;
                            this.intUpDown_disclose.IsEnabled = false;
                        }

                        if (comboBoxItem.Tag.ToString() == "RETRY_IOC" || comboBoxItem.Tag.ToString() == "RETRY_FOK")
                        {
                            string orderType = "";
                            // The IOC or FOK part of the tag replaces "[TYPE]" in both retry
                            // labels.
                            if (comboBoxItem.Tag.ToString().Contains("IOC"))
                            {
                                orderType = "IOC";
                            }
                            else if (comboBoxItem.Tag.ToString().Contains("FOK"))
                            {
                                orderType = "FOK";
                            }
                            text_retryTimeLimit.Text = Func.GetResource("NewOrderBox.RetryTimesLimit", "连续[TYPE]下单次数上限").ToString().Replace("[TYPE]", orderType);
                            text_retryTimeInterval.Text = Func.GetResource("NewOrderBox.RetryTimeInterval", "连续[TYPE]下单间隔时间").ToString().Replace("[TYPE]", orderType);
                            this.orderData.RetrySettingVisibility = System.Windows.Visibility.Visible;
                        }

                        if (this.m_symbol.StartsWith("TC.S."))
                        {
                            this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            // EnableStopLossProfit decides the grid for non-iceberg orders; it
                            // defaults to "1", which shows the grid.
                            if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                            {
                                this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }
                }

                // Runs after the layout above, so EnableSlicedSetting "0" overrides any iceberg or
                // variance panel made visible there. The loop hides only the first item tagged
                // Iceberg. Hiding the item does not change the current selection.
                if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "0")
                {
                    foreach (ComboBoxItem comboBoxItem in combobox_TimeInForce.Items)
                    {
                        if (comboBoxItem.Tag.ToString() == "Iceberg")
                        {
                            comboBoxItem.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                        }
                    }
                    this.stackPanel_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                    this.stackPanel_Variance.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Enables the disclose and slice controls to match the iceberg check box, then decides the
        /// stop grid the same way combobox_TimeInForce_SelectionChanged does.
        /// </summary>
        private void checkBox_iceberg_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.intUpDown_disclose.IsEnabled = (bool)this.checkBox_iceberg.IsChecked;
                this.ComboBox_slice.IsEnabled = (bool)this.checkBox_iceberg.IsChecked;

                if (m_symbol.StartsWith("TC.S."))
                {
                    this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // Checking iceberg while SlicedCanOTOCO is "0" clears and hides the stop
                    // fields. With SlicedCanOTOCO "1", checking leaves the grid as it is.
                    // Unchecking shows or hides the grid according to EnableStopLossProfit.
                    if (this.checkBox_iceberg.IsChecked == true)
                    {
                        if (Func.GetAppGlobalPermanentData("SlicedCanOTOCO", "1", false) == "0")
                        {
                            this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                            this.intUpDown_stopLoss.IsEnabled = false;
                            this.checkBox_stopLoss.IsChecked = false;
                            this.intUpDown_stopLoss.Value = 0;
                            this.intUpDown_stopProfit.IsEnabled = false;
                            this.checkBox_stopProfit.IsChecked = false;
                            this.intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else
                    {
                        if (Func.GetAppCommonProperty("EnableStopLossProfit", "1").ToString() == "1")
                        {
                            this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.grid_stopLossProfit.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        private void intUpDown_qty_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (intUpDown_qty.Increment == 1)
            {
                return;
            }
            intUpDown_qty.ValueChanged -= new RoutedPropertyChangedEventHandler<object>(intUpDown_qty_ValueChanged);
            intUpDown_qty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_qty_ValueChanged);
        }

        /// <summary>
        /// Estimates a default stop distance from a one-day expected move. The IV text, which may
        /// carry a percent sign, becomes a fraction and is scaled to one day by dividing by the
        /// square root of 365; multiplying by the underlying price gives the one-day price move.
        /// Symbols starting with "TC.F" use that move directly, those starting with "TC.O" use a
        /// delta-gamma approximation, and all others get 0. Any unparsable input counts as 0, and
        /// the int cast truncates toward zero.
        /// </summary>
        private Int32 GetDefaultTick()
        {
            Int32 tick = 0;
            try
            {
                double iv_num = 0;
                double.TryParse(this.orderData.IV.Replace("%", ""), out iv_num);
                iv_num = iv_num / 100.0;

                double iv_diff_1d = iv_num / Math.Sqrt(365);

                double price_und = 0;
                double.TryParse(price_underlying, out price_und);

                // Example: IV "20%" and underlying 5000 give 0.2 / 19.105 ≈ 0.010468, and times
                // 5000 that is ≈ 52.34, so the "TC.F" branch returns 52.
                double price_und_diff_1d = price_und * iv_diff_1d;
                if (this.orderData.Symbol.StartsWith("TC.F"))
                {
                    tick = (int)price_und_diff_1d;
                }
                else if (this.orderData.Symbol.StartsWith("TC.O"))
                {
                    double delta = 0;
                    double.TryParse(this.orderData.Delta, out delta);
                    delta = Math.Abs(delta);

                    double gamma = 0;
                    double.TryParse(this.orderData.Gamma, out gamma);

                    // The move is multiplied by |delta|, and half of gamma times the move squared
                    // is added. Example with a move of 52.34, delta "-0.5" and gamma "0.001":
                    // 26.17 + 0.5 × 2739.5 × 0.001 ≈ 27.54, truncated to 27.
                    tick = (int)(price_und_diff_1d * delta + 0.5 * Math.Pow(price_und_diff_1d, 2) * gamma);
                }
                else
                {
                    tick = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
                // Any exception yields 0, so callers always get a number.
                tick = 0;
            }

            return tick;
        }

        /// <summary>
        /// Turning take-profit on fills its box with GetDefaultTick, after a confirmation dialog
        /// unless DontShowStopLossProfitOrderAlert is "1". Confirming with the dialog's check box
        /// ticked saves "1", so later clicks skip the dialog. Cancelling undoes the check: the
        /// field is unchecked, disabled and zeroed. Turning it off zeroes the value.
        /// </summary>
        private void checkBox_stopProfit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.intUpDown_stopProfit.IsEnabled = (bool)this.checkBox_stopProfit.IsChecked;
                if (this.checkBox_stopProfit.IsChecked == true)
                {
                    if (Func.GetAppCommonProperty("DontShowStopLossProfitOrderAlert", "0").ToString() == "0")
                    {
                        TCoreAPI.DialogWindow window = new TCoreAPI.DialogWindow(false);
                        window.Width = 450;
                        window.Height = 250;
                        window.Owner = (Window)this.Parent;
                        // The resource text holds literal backslash-n sequences, which are turned
                        // into real line breaks here.
                        window.txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "").ToString().Replace("\\n", "\r\n");
                        window.checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
                        window.checkBox.Visibility = System.Windows.Visibility.Visible;
                        window.checkBox.Margin = new Thickness(22, -5, 0, 20);
                        window.ShowDialog();

                        // DialogResult is nullable; a dialog closed without a result is handled
                        // the same as a cancel.
                        if (window.DialogResult.HasValue && window.DialogResult.Value)
                        {
                            this.intUpDown_stopProfit.Value = GetDefaultTick();

                            if (window.checkBox.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("DontShowStopLossProfitOrderAlert", "1", false, null);
                            }
                        }
                        else
                        {
                            this.intUpDown_stopProfit.IsEnabled = false;
                            this.checkBox_stopProfit.IsChecked = false;
                            this.intUpDown_stopProfit.Value = 0;
                        }
                    }
                    else
                    {
                        this.intUpDown_stopProfit.Value = GetDefaultTick();
                    }


                }
                else
                {
                    this.intUpDown_stopProfit.Value = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Follows the same flow as checkBox_stopProfit_Click, applied to the stop-loss fields.
        /// Both share the DontShowStopLossProfitOrderAlert setting, so silencing the dialog from
        /// either check box silences it for both.
        /// </summary>
        private void checkBox_stopLoss_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.intUpDown_stopLoss.IsEnabled = (bool)this.checkBox_stopLoss.IsChecked;

                if (this.checkBox_stopLoss.IsChecked == true)
                {
                    if (Func.GetAppCommonProperty("DontShowStopLossProfitOrderAlert", "0").ToString() == "0")
                    {
                        TCoreAPI.DialogWindow window = new TCoreAPI.DialogWindow(false);
                        window.Width = 450;
                        window.Height = 250;
                        window.Owner = (Window)this.Parent;
                        window.txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "").ToString().Replace("\\n", "\r\n");
                        window.checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();
                        window.checkBox.Visibility = System.Windows.Visibility.Visible;
                        window.checkBox.Margin = new Thickness(22, -5, 0, 20);
                        window.ShowDialog();

                        if (window.DialogResult.HasValue && window.DialogResult.Value)
                        {
                            intUpDown_stopLoss.Value = GetDefaultTick();
                            if (window.checkBox.IsChecked == true)
                            {
                                Func.SetAppCommonProperty("DontShowStopLossProfitOrderAlert", "1", false, null);
                            }
                        }
                        else
                        {
                            this.intUpDown_stopLoss.IsEnabled = false;
                            this.checkBox_stopLoss.IsChecked = false;
                            this.intUpDown_stopLoss.Value = 0;
                        }
                    }
                    else
                    {
                        intUpDown_stopLoss.Value = GetDefaultTick();
                    }
                }
                else
                {
                    this.intUpDown_stopLoss.Value = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Steps the quantity up or down by its Increment and clamps the result at qtymin. Example:
        /// Increment 5, value 5 and qtymin 5: a decrease gives 0, which is reset to 5.
        /// </summary>
        private void buttonSpinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                Int32 multi = 0;

                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    multi = 1;
                }
                else
                {
                    multi = -1;
                }
                this.intUpDown_qty.Value = this.intUpDown_qty.Value + (this.intUpDown_qty.Increment * multi);
                if (this.intUpDown_qty.Value < this.qtymin)
                {
                    this.intUpDown_qty.Value = this.qtymin;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Moves the limit price by one tick. ConvertToTrade turns the text into an internal long,
        /// which is divided by 10^10 into a decimal price and stepped by GetPriceByTick with multi
        /// of +1 or -1. The result is scaled back by 10^10 and turned into display text. Example: a
        /// trade value of 12,345,000,000,000 becomes 1234.5 before stepping. The two scale factors
        /// must match, or the price shifts by powers of ten.
        /// </summary>
        private void buttonSpinner_limitPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                Int32 multi = 0;

                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    multi = 1;
                }
                else
                {
                    multi = -1;
                }
                decimal d1 = 0;
                long ldisplay = TCoreAPI.Util.ConvertToTrade(this.m_symbol, this.textBox_limitPrice.Text);
                decimal.TryParse((ldisplay / 10000000000.0).ToString(), out d1);
                ldisplay = (long)(TCoreAPI.Util.GetPriceByTick(this.m_symbol, d1, multi) * 10000000000);
                textBox_limitPrice.Text = TCoreAPI.Util.ConvertToDisplay(this.m_symbol, ldisplay);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Does the same one-tick step as buttonSpinner_limitPrice_Spin, applied to the stop price
        /// box.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                Int32 multi = 0;

                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    multi = 1;
                }
                else
                {
                    multi = -1;
                }
                decimal d1 = 0;
                long ldisplay = TCoreAPI.Util.ConvertToTrade(this.m_symbol, this.textBox_stopPrice.Text);
                decimal.TryParse((ldisplay / 10000000000.0).ToString(), out d1);
                ldisplay = (long)(TCoreAPI.Util.GetPriceByTick(this.m_symbol, d1, multi) * 10000000000);
                textBox_stopPrice.Text = TCoreAPI.Util.ConvertToDisplay(this.m_symbol, ldisplay);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Does the same one-tick step for textBox_price. For IsTAS symbols the result is also
        /// clamped between PriceDnLimit and PriceUpLimit, when neither limit is long.MinValue.
        /// Example: with PriceUpLimit at a scaled 1000 and a stepped value of 1001, the box shows
        /// the value for 1000.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                Int32 multi = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    multi = 1;
                }
                else
                {
                    multi = -1;
                }
                decimal d1 = 0;
                long ldisplay = TCoreAPI.Util.ConvertToTrade(this.m_symbol, this.textBox_price.Text);
                decimal.TryParse((ldisplay / 10000000000.0).ToString(), out d1);
                ldisplay = (long)(TCoreAPI.Util.GetPriceByTick(this.m_symbol, d1, multi) * 10000000000);
                if (IsTAS && PriceUpLimit != long.MinValue && PriceDnLimit != long.MinValue)
                {
                    ldisplay = Math.Min(ldisplay, PriceUpLimit);
                    ldisplay = Math.Max(ldisplay, PriceDnLimit);
                }
                textBox_price.Text = TCoreAPI.Util.ConvertToDisplay(this.m_symbol, ldisplay);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Copies the tick box into m_tick. A cleared box has no value, so m_tick keeps its
        /// previous number.
        /// </summary>
        private void intUpDown_tick_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (intUpDown_tick.Value.HasValue)
                {
                    m_tick = intUpDown_tick.Value.Value;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[1]
                {
          ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }
    }
}
