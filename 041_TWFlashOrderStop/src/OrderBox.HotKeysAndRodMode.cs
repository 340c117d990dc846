/*
 * Keyboard, mouse and text-input handlers for the OrderBox control: hotkeys on the price grid,
 * switching between the ROD, RODSM and RODSL order types, and clamping of tick and price entries.
 * On key up over the grid, the highlighted row's price is copied into tbk_limitprice, and the key
 * is looked up in HotKeyMap to choose an action code. That code places an order through NewOrder,
 * cancels through CancelOrder after a confirmation dialog, or steps the quantity box. BtnRODClick
 * is the one path that changes the shared Global.RODType; the buttons use it, and so does
 * RODButtonVisibleBySymbol, which falls back to ROD whenever the symbol's TradableOrderType no
 * longer allows the current type. The price and tick handlers rewrite their own text, and their
 * rules depend on whether the third dot-separated part of strSymbol is "TWF".
 */
using I4Framework;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using System.Collections.Generic;
using TCoreAPI;
using TWOptionCompositeOffset;

namespace TWFlashOrderStop
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl, IDisposable
    {
        #region == 工具列 ==

        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only acts when the grid has rows and a row is selected. At the top edge, Up
                // calls AddDatagrid(1, 1), and at the bottom edge, Down calls AddDatagrid(-1, 1).
                // Every other key or row is left to the DataGrid's normal navigation.
                if (myDataGrid.Items.Count > 0 && myDataGrid.SelectedIndex > -1)
                {
                    if (e.Key == Key.Up && myDataGrid.SelectedIndex == 0)
                    {
                        AddDatagrid(1, 1);
                    }
                    else if (e.Key == Key.Down && myDataGrid.SelectedIndex == (Listdata.Count - 1))
                    {
                        AddDatagrid(-1, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region == 下單 ==

        private void myDataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Flags that a key-up has been processed; the confirmation cases below set it
                // again after their modal dialog returns.
                bKeyUp = true;
                // Copies the selected row's price into the limit-price box before any hotkey runs,
                // so the BU/BY cases order at the highlighted row's price rather than a stale one.
                if (myDataGrid.Items.Count > 0 && myDataGrid.SelectedIndex > -1)
                {
                    //reset 前 清空price 使用者有可能沒有選中價格就下單
                    QuoteData item = myDataGrid.SelectedItem as QuoteData;
                    tbk_limitprice.Text = item.Price.ToString();
                }

                // HotKeyMap is keyed by the converter's key name and holds action codes "0" to "8"
                // as strings.
                var key = keyConverter.ConvertToString(e.Key);
                // Holds decimal.TryParse output for the limit-price cases and is otherwise only
                // logged.
                decimal strPrice = long.MinValue;

                // When Alt or F10 is pressed, WPF reports Key.System and puts the real key in
                // SystemKey. Without this override, an F10 hotkey would never match the map.
                if (e.SystemKey == Key.F10)
                {
                    key = "F10";
                }

                if (HotKeyMap.ContainsKey(key))
                {
                    string strType = HotKeyMap[key];
                    var windows = new DialogWindow(false) { Owner = Window.GetWindow(this) };
                    switch (strType)
                    {
                        case "0"://BU
                            {
                                // Orders only when the limit-price text parses as a decimal. An
                                // empty or malformed box places nothing and gives no message.
                                if (!string.IsNullOrEmpty(tbk_limitprice.Text) && decimal.TryParse(tbk_limitprice.Text, out strPrice))
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] [HotKEy] 0 strPrice = " + strPrice });
                                    // Action "0" buys and action "1" sells, both as ROD at the
                                    // parsed limit price. The two trailing -1 arguments are the
                                    // same for every hotkey order here.
                                    NewOrder((int)ProdcutOrder.ROD, (int)OrderSide.Buy, strPrice.ToString(), -1, -1);
                                }
                                break;
                            }
                        case "1"://BY
                            {
                                if (!string.IsNullOrEmpty(tbk_limitprice.Text) && decimal.TryParse(tbk_limitprice.Text, out strPrice))
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] [HotKEy] 1 strPrice = " + strPrice });
                                    NewOrder((int)ProdcutOrder.ROD, (int)OrderSide.Sell, strPrice.ToString(), -1, -1);
                                }
                                break;
                            }
                        case "2"://全部刪除
                            {
                                // Action "2" asks for confirmation and then calls CancelOrder(0).
                                // Actions "3" and "4" follow the same pattern with codes 1 and 2,
                                // labelled as buy and sell cancels.
                                var dialog = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k032", "確定將所有回報全部刪單嗎?").ToString() }, checkBox = { Visibility = Visibility.Collapsed } };
                                dialog.ShowDialog();
                                bKeyUp = true;
                                var dr = dialog.DialogResult;
                                // Only an explicit false DialogResult returns early; any other
                                // result goes on to CancelOrder.
                                if (dr == false)
                                    return;
                                else
                                    CancelOrder(0);
                                break;
                            }
                        case "3"://刪單買委託
                            {
                                var dialog = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k033", "確定將所有買單委託全部刪單嗎?").ToString() }, checkBox = { Visibility = Visibility.Collapsed } };
                                dialog.ShowDialog();
                                bKeyUp = true;
                                var dr = dialog.DialogResult;
                                if (dr == false)
                                    return;
                                else
                                    CancelOrder(1);
                                break;
                            }
                        case "4"://刪單賣委託
                            {
                                var dialog = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("TWFlashOrderStop.k034", "確定將所有回報全部刪單嗎?").ToString() }, checkBox = { Visibility = Visibility.Collapsed } };
                                dialog.ShowDialog();
                                bKeyUp = true;
                                var dr = dialog.DialogResult;
                                if (dr == false)
                                    return;
                                else
                                    CancelOrder(2);
                                break;
                            }
                        case "5":
                            {

                                // Actions "5" and "6" add 5 or 10 to the order quantity.
                                // Unparsable text counts as 0, so an empty box becomes "5" or
                                // "10".
                                int Temp = 0;
                                int.TryParse(textBox_qty.Text, out Temp);

                                int Qty = Temp + 5;
                                // Caps the quantity at 99999999. Example: 99999996 + 5 =
                                // 100000001, which is written back as 99999999.
                                if (Qty >= 99999999)
                                {
                                    Qty = 99999999;
                                }
                                textBox_qty.Text = Qty.ToString();
                                break;
                            }
                        case "6":
                            {
                                int Temp = 0;
                                int.TryParse(textBox_qty.Text, out Temp);

                                int Qty = Temp + 10;
                                if (Qty >= 99999999)
                                {
                                    Qty = 99999999;
                                }
                                textBox_qty.Text = Qty.ToString();
                                break;
                            }
                        case "7"://找價下單 MP 買
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] [HotKey] 7 strPrice = " + strPrice });
                                // Action "7" buys at the current ask and action "8" sells at the
                                // current bid. The raw m_AskPrice or m_BidPrice is formatted for
                                // the symbol by Util.ConvertToDisplay, and the limit-price box is
                                // ignored.
                                NewOrder((int)ProdcutOrder.ROD, (int)OrderSide.Buy, Util.ConvertToDisplay(strSymbol, m_AskPrice), -1, -1);
                                break;
                            }
                        case "8"://找價下單 MP 賣
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] [HotKEy] 8 strPrice = " + strPrice });
                                NewOrder((int)ProdcutOrder.ROD, (int)OrderSide.Sell, Util.ConvertToDisplay(strSymbol, m_BidPrice), -1, -1);
                                break;
                            }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region == DataGrid 方便方向鍵多個OrderBox => UpDown Focus Change ==
        private void myDataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Swaps the border brush on focus changes so the user can see which of several
                // OrderBoxes the arrow keys will act on. The brushes come from the application
                // resources.
                myDataGrid.BorderBrush = Func.GetResource("Dock_FlashOrder_DataGridLostFocusBorderBrush", null) as SolidColorBrush;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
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
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region == 明細張數 ==
        /// <summary>
        /// ROD區改變明細數量
        /// </summary>
        private void spinner_ROD_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // Both spinner directions go through SetQty with the "ROD" target; AddOne is used
                // for Increase and DownOne for anything else.
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    SetQty((int)ProdcutOrder.AddOne, "ROD");
                }
                else
                {
                    SetQty((int)ProdcutOrder.DownOne, "ROD");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        #endregion

        #region == ROD事件 ==
        private void BtnROD_Click(object sender, RoutedEventArgs e)
        {
            BtnRODClick((int)ProdcutOrder.ROD, "ROD");
        }
        private void BtnRODSM_Click(object sender, RoutedEventArgs e)
        {
            BtnRODClick((int)ProdcutOrder.RODSM, "RODSM");
        }
        private void BtnRODSL_Click(object sender, RoutedEventArgs e)
        {
            BtnRODClick((int)ProdcutOrder.RODSL, "RODSL");
        }

        private void WarningMsgImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens a modal message-mode dialog titled from resource k036, sized to this control's
            // font. RecalculateLayout is called after the font and mode are set, so the layout
            // uses both.
            var w = new ActionWinodw();
            w.SetFont(this.FontSize);
            w.SetMode(ActionDialogType.MsgMode);
            w.Title = Func.GetResource("TWFlashOrderStop.k036", null).ToString();
            w.RecalculateLayout();
            w.ShowInTaskbar = true;
            w.ShowDialog();
        }
        /// <summary>
        /// IsTipShow defaults to true for user clicks. RODButtonVisibleBySymbol passes false, so an
        /// automatic fallback to ROD changes the type without popping a tip window.
        /// </summary>
        private void BtnRODClick(int OrderType, string OrderTypeName, bool IsTipShow = true)
        {
            // Resets all three ROD button styles first; the selected one is then given the click
            // style, so exactly one appears pressed.
            RODButtonStyleInitialize();
            try
            {
                // Persists the chosen order type as an application-wide property under the key
                // "TWFlashOrderStop_OrderType".
                Func.SetAppCommonProperty("TWFlashOrderStop_OrderType", OrderType.ToString(), false, null);
                Style s = Func.GetResource("DockBlackButtonClick", null) as Style;
                // The buttons pick up their style through the resource keys "DockBlackButtonbtn" +
                // OrderTypeName. OrderTypeName must therefore be one of "ROD", "RODSM" or "RODSL"
                // to match the keys reset in RODButtonStyleInitialize.
                this.Resources["DockBlackButtonbtn" + OrderTypeName] = s;
                // The ROD spinner panel is usable only for RODSL; ROD and RODSM disable it.
                if (OrderType == (int)ProdcutOrder.RODSL)
                {
                    StackPanel_RODSpinner.IsEnabled = true;
                }
                else
                {
                    StackPanel_RODSpinner.IsEnabled = false;
                }
                Global.RODType = OrderType;

                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] [Btn" + OrderTypeName + "_Click] OrderType=" + Global.RODType + ", OrderType Change Time=" + DateTime.Now.ToString() + ", Tick=" + textBox_Tick.Text + ", Symbol=" + strSymbol + ", m_account_brokerid=" + m_account_brokerid + ", m_brokerid=" + m_brokerid });
                // Refreshes the bid/ask list right after Global.RODType changes, so the grid
                // reflects the new order type.
                UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                // The tip is shown only when the main window's runtime type name is exactly
                // "Window" and tips are wanted.
                if (Application.Current.MainWindow.GetType().Name == "Window" && IsTipShow)
                {
                    // PointToScreen returns device pixels. Dividing by the M11 and M22 scale
                    // factors converts them back to WPF units for the window position.
                    Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                    RODTips tipWindow = new RODTips(OrderTypeName, this.ActualWidth, this.textBox_Tick.Text);
                    var screenPoint = this.PointToScreen(new Point(this.ActualWidth, 0));
                    tipWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Right-aligns the tip with the control's right edge and centres it
                    // vertically, offset up by 25 units. Example: a screen X of 1500 at 1.5 scale
                    // is 1000 units, so a 300-wide tip gets Left = 700.
                    tipWindow.Left = screenPoint.X / m.M11 - tipWindow.Width;
                    tipWindow.Top = screenPoint.Y / m.M22 + this.ActualHeight / 2 - 25;
                    tipWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 切換ROD按鈕狀態初始化
        /// </summary>
        private void RODButtonStyleInitialize()
        {
            // Gives all three ROD buttons the plain DockBlackButton style. BtnRODClick then
            // overrides one of them.
            Style s = Func.GetResource("DockBlackButton", null) as Style;
            this.Resources["DockBlackButtonbtnROD"] = s;
            this.Resources["DockBlackButtonbtnRODSM"] = s;
            this.Resources["DockBlackButtonbtnRODSL"] = s;
        }
        /// <summary>
        /// 依可下單條件改變ROD按鈕顯示狀態
        /// </summary>
        private void RODButtonVisibleBySymbol()
        {
            // TradableOrderType is a ';'-separated list. Only the entries "STOP" and "STPLMT" are
            // checked here.
            var p = Util.GetInstrumentInfo(strSymbol);
            var OrderTypes = p.TradableOrderType.Split(';');
            bool Less = false;
            // By C# precedence, this reads (neither STOP nor STPLMT) || !BoolStopGridVisibility.
            // The stop grid is hidden if the symbol supports no stop type or the host has switched
            // the grid off.
            if (!OrderTypes.Contains("STOP") && !OrderTypes.Contains("STPLMT") || !BoolStopGridVisibility)
            {
                #region Disable StopGrid,SwitchROD to "OPEN"
                Global.BoolStopGridVisibilityBySymbol = false;
                // Less becomes true only when the stop grid's visibility actually flips, so
                // ChangeSize runs only on a real layout change.
                if (StopGrid.Visibility == Visibility.Visible)
                {
                    Less = true;
                }
                StopGrid.Visibility = Visibility.Collapsed;
                // Falls back to plain ROD whenever the stop grid goes away, because the stop types
                // are no longer usable. The tip is suppressed.
                if (Global.RODType != (int)ProdcutOrder.ROD)
                {
                    BtnRODClick((int)ProdcutOrder.ROD, "ROD", false);
                }
                #endregion Disable StopGrid,SwitchROD to "OPEN"
            }
            else
            {
                Global.BoolStopGridVisibilityBySymbol = true;
                if (StopGrid.Visibility == Visibility.Collapsed)
                {
                    Less = true;
                }
                StopGrid.Visibility = Visibility.Visible;
            }
            if (Less)
            {
                ChangeSize();
            }
            if (!OrderTypes.Contains("STOP"))
            {
                // Hidden rather than Collapsed keeps the button's space in the layout, so the
                // remaining buttons do not shift.
                btnRODSM.Visibility = Visibility.Hidden;
                // If RODSM was selected but the symbol has no STOP, the order type is forced back
                // to ROD.
                if (Global.RODType == (int)ProdcutOrder.RODSM)
                {
                    BtnRODClick((int)ProdcutOrder.ROD, "ROD", false);
                }
            }
            else
            {
                btnRODSM.Visibility = Visibility.Visible;
            }
            if (!OrderTypes.Contains("STPLMT"))
            {
                // Without STPLMT, both the RODSL button and its spinner are hidden. A selected
                // RODSL is forced back to ROD.
                btnRODSL.Visibility = Visibility.Hidden;
                StackPanel_RODSpinner.Visibility = Visibility.Collapsed;
                if (Global.RODType == (int)ProdcutOrder.RODSL)
                {
                    BtnRODClick((int)ProdcutOrder.ROD, "ROD", false);
                }
            }
            else
            {
                btnRODSL.Visibility = Visibility.Visible;
                StackPanel_RODSpinner.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region == StopGrid OderControl.Visibility == bool ==
        /// <summary>
        /// Set from outside through StopGridVisibility and read in RODButtonVisibleBySymbol. A
        /// change takes effect only the next time that method runs.
        /// </summary>
        public bool BoolStopGridVisibility { get; private set; }
        public void StopGridVisibility(bool V)
        {
            BoolStopGridVisibility = V;
        }
        #endregion
        #endregion

        #region == tick ==

        private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts only input chunks made entirely of digits. Setting Handled to true drops the
            // typed text, so no sign or decimal point reaches the tick box.
            Regex r = new Regex("^[0-9]+$");
            e.Handled = !r.IsMatch(e.Text);
        }
        
        #region == tick == 數量文字改變事件
        private void textBox_Tick_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Normalises the tick text to an integer in the range 0 to 99999999. Examples: "007"
            // becomes "7", "123456789" becomes "99999999", and a value too large for int fails
            // TryParse and becomes "0".
            int Tick = 0;
            int.TryParse(textBox_Tick.Text, out Tick);
            if (Tick < 0)
            {
                Tick = 0;
            }
            if (Tick >= 99999999)
            {
                Tick = 99999999;
            }
            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] OrderControl Change Tick=" + Tick });
            // Writing Text back moves the caret to the start. The caret is therefore moved to the
            // end when it lands at 0, so typing continues after the digits.
            textBox_Tick.Text = Tick.ToString();
            if (textBox_Tick.CaretIndex == 0)
            { textBox_Tick.CaretIndex = textBox_Tick.Text.Length; }
        }
        #endregion

        #region == Click Tick== Spin數量Click事件
        private void textBox_Tick_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The first click only focuses the box and selects its contents. Later left clicks
                // step the ROD quantity up, and right clicks step it down.
                if (textBox_Tick.IsFocused)
                {
                    SetQty((int)ProdcutOrder.AddOne, "ROD");
                    textBox_Tick.Focus();
                    textBox_Tick.SelectAll();
                }
                else
                {
                    textBox_Tick.Focus();
                    textBox_Tick.SelectAll();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // Marks the click handled so the TextBox does not place the caret and undo the
            // SelectAll.
            e.Handled = true;
        }
        private void textBox_Tick_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (textBox_Tick.IsFocused)
                {
                    SetQty((int)ProdcutOrder.DownOne, "ROD");
                    textBox_Tick.Focus();
                    textBox_Tick.SelectAll();
                }
                else
                {
                    textBox_Tick.Focus();
                    textBox_Tick.SelectAll();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            e.Handled = true;
        }
        private void textBox_Tick_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects everything on focus, so typed digits replace the old tick value.
            textBox_Tick.SelectAll();
            e.Handled = true;
        }
        #endregion
        #endregion

        #region == 共用 ==
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The pattern allows an optional leading '-', digits and one optional fractional
                // part. It is applied to each typed chunk, not to the whole box.
                Regex regex = new Regex("^[-]?[0-9]*(?:\\.[0-9]*)?$");
                if (regex.IsMatch(e.Text))
                {
                    // 小數點不可以輸入一次以上
                    if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                    }
                    else // 負號只能輸入一次
                    {
                        if (e.Text == "-" && ((TextBox)sender).Text.Contains(e.Text))
                        {
                            e.Handled = true;
                        }
                        else
                            e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
                // Runs after the checks above, so it blocks '-' for symbols whose third
                // dot-separated part is "TWF" no matter what they decided. A symbol with fewer
                // than three parts throws here; the exception is logged and Handled keeps its
                // earlier value.
                if (strSymbol.Split(new char[] { '.' })[2].Equals("TWF") && e.Text.Equals("-"))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.StackTrace });
            }
        }

        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(strSymbol))
                {
                    TextBox textbox = sender as TextBox;
                    string strValue = textbox.Text;
                    string rightValue = null;
                    // Only the part after the first '.' is kept. When it is longer than six
                    // digits, one trailing digit is dropped. Writing Text back raises TextChanged
                    // again, so repeated passes trim it down to six.
                    if (strValue.Contains('.'))
                    {
                        rightValue = strValue.Split(new char[] { '.' })[1];
                        if (rightValue.Length > 6)
                        {
                            rightValue = rightValue.Remove(rightValue.Length - 1, 1);
                        }
                    }

                    string StrValue = "";
                    // For "TWF" symbols there is no lower clamp, because DecimalValidationTextBox
                    // blocks '-' for them. Values above 999999 are capped and keep their decimals.
                    if (strSymbol.Split(new char[] { '.' })[2].Equals("TWF"))
                    {
                        decimal PfValue = new decimal();
                        decimal.TryParse(strValue, out PfValue);
                        if (PfValue > 999999)
                        {
                            StrValue = string.IsNullOrEmpty(rightValue) ? "999999" : "999999" + "." + rightValue;
                        }
                        else
                        {
                            StrValue = string.IsNullOrEmpty(rightValue) ? strValue : strValue.Split(new char[] { '.' })[0] + "." + rightValue;
                        }
                    }
                    else
                    {
                        decimal Value = new decimal();
                        decimal.TryParse(strValue, out Value);
                        // Example: "1234567.5" parses to 1234567.5, so the text becomes
                        // "999999.5". Likewise "-1000000" becomes "-999999".
                        if (Value > 999999)
                        {
                            StrValue = string.IsNullOrEmpty(rightValue) ? "999999" : "999999" + "." + rightValue;
                        }
                        else if (Value < -999999)
                        {
                            StrValue = string.IsNullOrEmpty(rightValue) ? "-999999" : "-999999" + "." + rightValue;
                        }
                        else if (Value != 0)
                        {
                            StrValue = string.IsNullOrEmpty(rightValue) ? strValue : strValue.Split(new char[] { '.' })[0] + "." + rightValue;
                        }
                    }

                    if (!string.IsNullOrEmpty(StrValue))
                    {
                        // Turns a leading-dot entry such as ".5" into "0.5".
                        if (StrValue.StartsWith("."))
                        {
                            StrValue = "0" + StrValue;
                        }
                        textbox.Text = StrValue;
                        // Moves the caret to the end, because rewriting Text would otherwise reset
                        // it to the start.
                        textbox.CaretIndex = textbox.Text.Length;
                    }
                }
                else
                {
                    // With no symbol loaded, the same trimming and ±999999 clamping applies. There
                    // is no zero check, so any other text, including unparsable text, is written
                    // back unchanged.
                    TextBox textbox = sender as TextBox;
                    string strValue = textbox.Text;
                    string rightValue = null;
                    if (strValue.Contains('.'))
                    {
                        rightValue = strValue.Split(new char[] { '.' })[1];
                        if (rightValue.Length > 6)
                        {
                            rightValue = rightValue.Remove(rightValue.Length - 1, 1);
                        }
                    }

                    string StrValue = "";
                    decimal Value = new decimal();
                    decimal.TryParse(strValue, out Value);
                    if (Value > 999999)
                    {
                        StrValue = string.IsNullOrEmpty(rightValue) ? "999999" : "999999" + "." + rightValue;
                    }
                    else if (Value < -999999)
                    {
                        StrValue = string.IsNullOrEmpty(rightValue) ? "-999999" : "-999999" + "." + rightValue;
                    }
                    else
                    {
                        StrValue = string.IsNullOrEmpty(rightValue) ? strValue : strValue.Split(new char[] { '.' })[0] + "." + rightValue;
                    }
                    if (!string.IsNullOrEmpty(StrValue))
                    {
                        if (StrValue.StartsWith("."))
                        {
                            StrValue = "0" + StrValue;
                        }
                        textbox.Text = StrValue;
                        textbox.CaretIndex = textbox.Text.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.StackTrace });
            }
        }
        #endregion

        private void textBox_qty_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }

        #region 下單測試人員，切換帳號
        private void TestAccCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var strEntrustProperty = "";
                // The selected ComboBoxItem's Tag becomes TempAccount. No selection or an empty
                // tag leaves the previous TempAccount in place.
                if (TestAccCom.SelectedItem != null)
                {
                    strEntrustProperty = (TestAccCom.SelectedItem as ComboBoxItem).Tag.ToString();
                }

                if (!string.IsNullOrEmpty(strEntrustProperty))
                {
                    TempAccount = strEntrustProperty;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.StackTrace });
            }
        }
        #endregion

        #region 避免在輸入狀態下按預約了下單的HotKey
        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks Space handled on key down, so the price box and its parents do not act on it
            // while the user is typing.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
