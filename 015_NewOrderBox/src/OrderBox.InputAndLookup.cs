/*
 * Input filtering, symbol lookup and a few order actions for the order box control, held in one
 * part of a partial UserControl class. PreviewTextInput handlers drop keystrokes by checking them
 * against small character-class regex helpers. The helper is signed or unsigned depending on the
 * current symbol and the IsTAS flag. LostFocus handlers warn when a price is not a whole multiple
 * of m_priceInterval. The DoSymbolLookup overloads send a "page||count||text" request to
 * TCoreAPI.Quote.SymbolLookup and post the reply rows into symbolList on the UI dispatcher. Lock,
 * unlock and cover-quantity actions send GeneralQuery requests through MutilControl.TradeAPI,
 * addressed by a "BrokerID-Account" mask, and static INI readers grow the shared capacity field
 * until a Win32 profile call fits.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using TCoreAPI;
using TCoreAPI.Define;
using System.Security.Cryptography;
using I4Framework;
using static I4Framework.Define;

using GarviRex;
using OrderBoxWindow = BraroVan.OrderBoxWindow;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Only the Return key is inspected; any exception is written to the system log instead of
        /// escaping into WPF key routing.
        /// </summary>
        private void textBox_contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Return:
                        if (this.symbolList.Count > 0)
                        {
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true when text holds nothing but digits and '-', so an empty string passes; only
        /// characters are checked, not format, so "1-2" passes while "1a" fails.
        /// </summary>
        private static bool IsTextAllowed_Int(String text)
        {
            Regex regex = new Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Same check as IsTextAllowed_Int with '.' added, so "-1.5" passes; repeated dots or minus
        /// signs are not rejected here.
        /// </summary>
        private static bool IsTextAllowed_Num(String text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //於此檢查並為0-9數字及小數點
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Unsigned variant: digits and '.' only, so "-" fails and "2.5" passes.
        /// </summary>
        private static bool IsTextAllowed_PosNum(String text)
        {
            Regex regex = new Regex("[^0-9.]+"); //於此檢查並為0-9數字及小數點
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Strictest filter: digits only, so "0" passes and "-" or "." fail.
        /// </summary>
        private static bool IsTextAllowed_PosInt(String text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Setting Handled to true cancels the keystroke, so the quantity box accepts digits only.
        /// </summary>
        private void intUpDown_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        private void textBox_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Symbols containing "TC.F", or any symbol while IsTAS is set, use the signed filter
            // so a minus sign can be typed; all other symbols get digits and '.' only.
            if (this.m_symbol.Contains("TC.F") || IsTAS)
            {
                e.Handled = !IsTextAllowed_Num(e.Text);
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
        }

        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same symbol-dependent choice of filter as the limit price box.
            if (this.m_symbol.Contains("TC.F") || IsTAS)
            {
                e.Handled = !IsTextAllowed_Num(e.Text);
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
        }

        private void textBox_stopPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same symbol-dependent choice of filter as the limit price box.
            if (this.m_symbol.Contains("TC.F") || IsTAS)
            {
                e.Handled = !IsTextAllowed_Num(e.Text);
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
        }

        /// <summary>
        /// Stop-loss takes digits only.
        /// </summary>
        private void intUpDown_stopLoss_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_stopProfit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Tick uses the signed integer filter, so unlike stop-loss and stop-profit it accepts a
        /// minus sign.
        /// </summary>
        private void intUpDown_tick_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// Copy, cut and paste are cancelled at the preview stage because pasted text does not
        /// raise PreviewTextInput and would bypass the character filters above.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Swallowing keys and wheel moves stops the selection from changing by keyboard or
        /// scrolling; it changes through the dropdown instead.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Fetches one page of matches for symbol, where p is the page number as text; the request
        /// carries page minus one, so "3" sends "2" and unparsable p leaves page 0 and sends "-1".
        /// Unlike the public overload it leaves TotalCount and PageCount alone.
        /// </summary>
        private void DoSymbolLookup(string symbol, string p)
        {
            try
            {
                int page = 0;
                int.TryParse(p, out page);
                p = (page - 1).ToString();
                this.isDoSymbolLookup = true;

                List<string> orderlists = null;
                if (symbol != "")
                    orderlists = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, p + "||" + listResultCount.ToString() + "||" + symbol);
                CheckPageNum();
                // The list refresh is posted at ContextIdle so symbolList and the combo box are
                // touched on the dispatcher thread after pending input and render work; the query
                // above runs on the caller's thread.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    #region --- 更新 UI ---

                    try
                    {
                        this.symbolList.Clear();
                        // Entry 0 of the reply carries the total count, so rows start at index 1
                        // and at most listResultCount rows are added; rows with fewer than two
                        // comma-separated fields are skipped and the first two fields build a
                        // SymbolLookupData.
                        for (int i = 1; i < orderlists.Count && i <= listResultCount; i++)
                        {
                            string[] OrderDataLine = orderlists[i].Split(',');
                            if (OrderDataLine.Length > 1)
                            {
                                SymbolLookupData _data = new SymbolLookupData(OrderDataLine[0], OrderDataLine[1]);
                                this.symbolList.Add(_data);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    if (this.textBox_contract.IsDropDownOpen == false)
                    {
                        this.textBox_contract.IsDropDownOpen = true;
                    }
                    #endregion --- 更新 UI ---
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Cleared as soon as the dispatcher work is queued, so the flag spans the query call
            // but not the later list refresh.
            this.isDoSymbolLookup = false;
        }
        /// <summary>
        /// Looks up symbol on the page chosen in PageSelectedValue and, unlike the private
        /// overload, recomputes TotalCount and PageCount from the reply's first entry before the
        /// list refresh is queued.
        /// </summary>
        public void DoSymbolLookup(string symbol)
        {
            try
            {
                // Reset first so an empty symbol or a null reply leaves zero pages and a zero
                // total.
                this.PageCount = 0;
                this.isDoSymbolLookup = true;
                int page = 0;
                int.TryParse(PageSelectedValue, out page);

                List<string> orderlists = null;
                if (symbol != "")
                    orderlists = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, (page - 1).ToString() + "||" + listResultCount.ToString() + "||" + symbol);
                this.TotalCount = 0;
                if (orderlists != null)
                    int.TryParse(orderlists[0], out this.TotalCount);

                // PageCount is TotalCount divided by listResultCount, rounded up: with 20 per
                // page, 40 results give 2 pages and 41 give 3; a zero total keeps PageCount at 0.
                if (TotalCount % listResultCount == 0 && TotalCount != 0 && orderlists != null)
                {
                    this.PageCount = TotalCount/listResultCount;
                }
                else if (TotalCount % listResultCount != 0 && TotalCount != 0 && orderlists != null)
                {
                    this.PageCount = TotalCount / listResultCount + 1;
                }

                CheckPageNum();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    #region --- 更新 UI ---
                    // A null or empty reply, or a first entry containing "(null)" in any letter
                    // case, means no matches: the list is emptied and the dropdown closed rather
                    // than opened.
                    if (orderlists == null || orderlists.Count() == 0 || orderlists[0].ToLower().Contains("(null)"))
                    {
                        this.symbolList.Clear();
                        textBox_contract.IsDropDownOpen = false;
                        return;
                    }

                    try
                    {
                        this.symbolList.Clear();
                        for (int i = 1; i < orderlists.Count && i <= listResultCount; i++)
                        {
                            string[] OrderDataLine = orderlists[i].Split(',');
                            if (OrderDataLine.Length > 1)
                            {
                                SymbolLookupData _data = new SymbolLookupData(OrderDataLine[0], OrderDataLine[1]);
                                this.symbolList.Add(_data);
                            }
                        }
                        if (this.textBox_contract.IsDropDownOpen == false)
                        {
                            this.textBox_contract.IsDropDownOpen = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    #endregion --- 更新 UI ---
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            this.isDoSymbolLookup = false;
        }

        /// <summary>
        /// Builds the tooltip each time it opens so it reflects the current disclose and variance
        /// values. Bounds are disclose ± disclose × variance / 100, truncated toward zero and
        /// raised to 1 when not positive: disclose 150 and variance 10 give 135 and 165. An empty
        /// up-down makes .Value.Value throw, which is logged and leaves the previous tooltip.
        /// </summary>
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var _TextBlock = sender as TextBlock;
                if (_TextBlock != null)
                {
                    int _Disclose = this.intUpDown_disclose.Value.Value;
                    int _Variance = this.intUpDown_Variance.Value.Value;
                    // The double cast keeps the fraction until truncation: disclose 7 at 15% gives
                    // 5.95 → 5 and 8.05 → 8.
                    double _Limit_Down_DisclosedPriority = _Disclose - (double)_Disclose * _Variance / 100;
                    double _Limit_Up_DisclosedPriority = _Disclose + (double)_Disclose * _Variance / 100;
                    int _Confirm_Down_DisclosedPriority = (int)_Limit_Down_DisclosedPriority;
                    int _Confirm_Up_DisclosedPriority = (int)_Limit_Up_DisclosedPriority;
                    if (_Confirm_Down_DisclosedPriority <= 0)
                    {
                        _Confirm_Down_DisclosedPriority = 1;
                    }
                    if (_Confirm_Up_DisclosedPriority <= 0)
                    {
                        _Confirm_Up_DisclosedPriority = 1;
                    }

                    // [N], [X] and [Y] are replaced in the localized resource text, or in the
                    // built-in fallback when the resource is absent.
                    _TextBlock.ToolTip = Func.GetResource("NewOrderBox.k70", "偏移比例輸入範圍必須介於 [N] % ~ [X] % 至 [Y] % 之間").ToString().
                            Replace("[N]", _Variance.ToString()).
                            Replace("[X]", _Confirm_Down_DisclosedPriority.ToString()).
                            Replace("[Y]", _Confirm_Up_DisclosedPriority.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same bound computation as TextBlock_ToolTipOpening, set on the ratio up-down itself.
        /// </summary>
        private void intUpDown_ratio_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var _IntegerUpDown = sender as Xceed.Wpf.Toolkit.IntegerUpDown;
                if (_IntegerUpDown != null)
                {
                    int _Disclose = this.intUpDown_disclose.Value.Value;
                    int _Variance = this.intUpDown_Variance.Value.Value;
                    double _Limit_Down_DisclosedPriority = _Disclose - (double)_Disclose * _Variance / 100;
                    double _Limit_Up_DisclosedPriority = _Disclose + (double)_Disclose * _Variance / 100;
                    int _Confirm_Down_DisclosedPriority = (int)_Limit_Down_DisclosedPriority;
                    int _Confirm_Up_DisclosedPriority = (int)_Limit_Up_DisclosedPriority;
                    if (_Confirm_Down_DisclosedPriority <= 0)
                    {
                        _Confirm_Down_DisclosedPriority = 1;
                    }
                    if (_Confirm_Up_DisclosedPriority <= 0)
                    {
                        _Confirm_Up_DisclosedPriority = 1;
                    }

                    _IntegerUpDown.ToolTip = Func.GetResource("NewOrderBox.k70", "偏移比例輸入範圍必須介於 [N] % ~ [X] % 至 [Y] % 之間").ToString().
                            Replace("[N]", _Variance.ToString()).
                            Replace("[X]", _Confirm_Down_DisclosedPriority.ToString()).
                            Replace("[Y]", _Confirm_Up_DisclosedPriority.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Warns, without changing the text, when the limit price is not a whole multiple of
        /// m_priceInterval; symbols starting with "TC.S.TWS" skip the check. Unparsable text counts
        /// as 0, which passes since 0 % interval is 0. A zero interval makes % throw, and the
        /// exception is logged.
        /// </summary>
        private void textBox_limitPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderData.Symbol.StartsWith("TC.S.TWS"))
                    return;
                decimal price = 0;
                decimal.TryParse((sender as TextBox).Text, out price);
                // Decimal keeps the remainder exact: interval 0.05 and price 12.03 leave 0.03, so
                // the dialog opens, while 12.05 leaves 0 where double could leave a tiny fraction.
                if (price % m_priceInterval != 0)
                {
                    DialogWindow _dialog = new DialogWindow(false);
                    _dialog.SizeToContent = SizeToContent.Manual;
                    _dialog.Height = 150;
                    _dialog.Width = 300;
                    _dialog.checkBox.Visibility = Visibility.Hidden;
                    // The dialog is owned by the parent Window when the control sits directly in
                    // one, otherwise by the main window; ShowDialog blocks until it is dismissed.
                    Window _w = this.Parent as Window;
                    if (_w != null)
                    {
                        _dialog.Owner = _w;
                    }
                    else
                    {
                        _dialog.Owner = Application.Current.MainWindow;
                    }
                    _dialog.btn_no.Visibility = Visibility.Hidden;
                    _dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    _dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same tick-multiple check as the limit price box, reading textBox_stopPrice.
        /// </summary>
        private void textBox_stopPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderData.Symbol.StartsWith("TC.S.TWS"))
                    return;
                decimal price = 0;
                decimal.TryParse(textBox_stopPrice.Text, out price);
                if (price % m_priceInterval != 0)
                {
                    DialogWindow _dialog = new DialogWindow(false);
                    _dialog.SizeToContent = SizeToContent.Manual;
                    _dialog.Height = 150;
                    _dialog.Width = 300;
                    _dialog.checkBox.Visibility = Visibility.Hidden;
                    Window _w = this.Parent as Window;
                    if (_w != null)
                    {
                        _dialog.Owner = _w;
                    }
                    else
                    {
                        _dialog.Owner = Application.Current.MainWindow;
                    }
                    _dialog.btn_no.Visibility = Visibility.Hidden;
                    _dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    _dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same tick-multiple check as the limit price box, reading textBox_price.
        /// </summary>
        private void textBox_price_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderData.Symbol.StartsWith("TC.S.TWS"))
                    return;
                decimal price = 0;
                decimal.TryParse(textBox_price.Text, out price);
                if (price % m_priceInterval != 0)
                {
                    DialogWindow _dialog = new DialogWindow(false);
                    _dialog.SizeToContent = SizeToContent.Manual;
                    _dialog.Height = 150;
                    _dialog.Width = 300;
                    _dialog.checkBox.Visibility = Visibility.Hidden;
                    Window _w = this.Parent as Window;
                    if (_w != null)
                    {
                        _dialog.Owner = _w;
                    }
                    else
                    {
                        _dialog.Owner = Application.Current.MainWindow;
                    }
                    _dialog.btn_no.Visibility = Visibility.Hidden;
                    _dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    _dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void combobox_account_DropDownOpened(object sender, EventArgs e)
        {
            isComboboxAccountDropDown = true;
        }

        /// <summary>
        /// Validates the volume and sends an unlock (action type "0") through DoCoverLock. Volume
        /// must be positive and, when the max-unlock box holds an integer, must not exceed it; a
        /// blank or non-numeric max sets no limit.
        /// </summary>
        private void btn_UnLock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int Volumn = 0;
                int MaxVolume = 0;
                int.TryParse(this.textBox_volume.Text, out Volumn);
                int.TryParse(this.textBox_MaxUnLockvolume.Text, out MaxVolume);
                // && binds before ||, so this reads Volumn <= 0 or (max parses and Volumn > max):
                // volume 5 with max 3 is refused, volume 5 with a blank max is sent.
                if (Volumn <= 0 || int.TryParse(this.textBox_MaxUnLockvolume.Text, out MaxVolume) && Volumn > MaxVolume)
                {
                    DialogWindow _dialog = new DialogWindow(false);
                    // The cast throws when Parent is not a Window; that exception is logged and no
                    // request is sent.
                    _dialog.Owner = (Window)this.Parent;
                    _dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k93.1", "Over Max Unlock Volume").ToString();
                    _dialog.checkBox.Visibility = Visibility.Hidden;
                    _dialog.btn_no.Visibility = Visibility.Hidden;
                    _dialog.ShowDialog();
                    return;
                }
                this.DoCoverLock("0", Volumn);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of btn_UnLock_Click against the max-lock box, sending action type "1".
        /// </summary>
        private void btn_Lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int Volumn = 0;
                int MaxVolume = 0;
                int.TryParse(this.textBox_volume.Text, out Volumn);
                int.TryParse(this.textBox_MaxLockvolume.Text, out MaxVolume);
                if (Volumn <= 0 || int.TryParse(this.textBox_MaxLockvolume.Text, out MaxVolume) && Volumn > MaxVolume)
                {
                    DialogWindow _dialog = new DialogWindow(false);
                    _dialog.Owner = (Window)this.Parent;
                    _dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k93.2", "Over Max Lock Volume").ToString();
                    _dialog.checkBox.Visibility = Visibility.Hidden;
                    _dialog.btn_no.Visibility = Visibility.Hidden;
                    _dialog.ShowDialog();
                    return;
                }
                this.DoCoverLock("1", Volumn);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one COVER_LOCK general query for orderData.Symbol with the given volume and action
        /// type, addressed by "BrokerID-Account". With no account, the user is asked to log in and,
        /// when hosted in an OrderBoxWindow, the box unsubscribes and closes.
        /// </summary>
        private void DoCoverLock(string ActionType, int Volumn)
        {
            try
            {
                // An account counts as missing when orderData.Account is empty, or when no combo
                // item is selected and no account name was typed.
                if (orderData.Account == "" || (combobox_account.SelectedItem == null && textBox_accountname.Text == ""))
                {
                    DialogWindow _dialog = new DialogWindow(false);
                    _dialog.SizeToContent = SizeToContent.Manual;
                    _dialog.Height = 150;
                    _dialog.Width = 300;
                    _dialog.checkBox.Visibility = Visibility.Hidden;
                    OrderBoxWindow obw = this.Parent as OrderBoxWindow;
                    if (obw != null)
                    {
                        _dialog.Owner = obw;
                    }
                    else
                    {
                        _dialog.Owner = Application.Current.MainWindow;
                    }
                    _dialog.btn_no.Visibility = Visibility.Hidden;
                    _dialog.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    _dialog.ShowDialog();
                    if (obw != null)
                    {
                        this.UnSubAll();
                        obw.WindowClose();
                    }
                    
                    return;
                }

                string strMask = orderData.BrokerID + "-" + orderData.Account;
                // Parameters form a query string: symbol "ABC", volume 3 and action "1" give
                // "SYMBOL=ABC&VOLUME=3&ACTIONTYPE=1".
                string strParam = "SYMBOL=" + orderData.Symbol +
                                    "&VOLUME=" + Volumn +
                                    "&ACTIONTYPE=" + ActionType;
                string strQueryName = "COVER_LOCK";

                MutilControl.TradeAPI.GeneralQuery(1, strQueryName, strParam, 1, strMask);   //GQ消化
                Func.SystemLogger(LogStatus.Normal, this, "[DoCoverLock] GeneralQuery queryName=" + strQueryName + " param=" + strParam + " accMask=" + strMask);
                // The window closes after sending only when AutoHide and auto_close_order_window
                // are both set; the main window is reactivated, after a 10 ms sleep on the UI
                // thread, only if it is visible.
                if (AutoHide)
                {
                    if (auto_close_order_window == true)
                    {
                        OrderBoxWindow OBW = this.Parent as OrderBoxWindow;
                        if (OBW != null)
                        {
                            this.UnSubAll();
                            OBW.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                System.Threading.Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Requests COVER_QTY for every account in the group stored under "BrokerID-Account", or
        /// for that single account when no group exists. Returns silently when the account or
        /// symbol is missing. Sends data type 0 and an empty SYMBOL value, unlike DoCoverLock's 1.
        /// </summary>
        private void DoCoverQty()
        {
            try
            {
            if (orderData.Account == "" || (combobox_account.SelectedItem == null && textBox_accountname.Text == "") || orderData.Symbol == "")
            {
                return;
            }

            List<string> accountList = new List<string>();
                if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                {
                    // ToList takes a snapshot, so the loop runs over its own list rather than the
                    // dictionary's collection.
                    accountList = MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account].ToList();
                }
                else
                {
                    accountList.Add(orderData.BrokerID + "-" + orderData.Account);
                }

                foreach (string strMask in accountList)
                {
                    string strParam = "SYMBOL=";
                    string strQueryName = "COVER_QTY";

                    int DataType = 0;

                    MutilControl.TradeAPI.GeneralQuery(DataType, strQueryName, strParam, 1, strMask);   //GQ消化
                    Func.SystemLogger(LogStatus.Normal, this, "[DoCoverQty] GeneralQuery queryName=" + strQueryName + " param=" + strParam + " accMask=" + strMask);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps textBox_volume by one per spin and clamps at 0; non-numeric text counts as 0, so
        /// spinning up on "abc" gives "1" and spinning down on "0" stays "0".
        /// </summary>
        private void buttonSpinner_volume_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int _minusValue = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    _minusValue = 1;
                }
                else
                {
                    _minusValue = -1;
                }
                int _Value = 0;
                int.TryParse(this.textBox_volume.Text, out _Value);

                _Value = _minusValue + _Value;

                if (_Value < 0)
                {
                    _Value = 0;
                }
                this.textBox_volume.Text = _Value.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the INI file's section names, or null when the call copies nothing. Null section
        /// and key make GetPrivateProfileString fill the buffer with names separated by '\0'. A
        /// buffer that is too small yields capacity - 2, so any size at or above that doubles the
        /// static capacity and retries; the larger capacity persists for later calls.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                int size = GetPrivateProfileString(null, null, "",
                chars, capacity, filePath);
                if (size == 0) { return null; }
                if (size < capacity - 2)
                {
                    // Radix: I only have to remove the last one , because the last one is empty , so can achieve similar string.Split string.
                    string Contents = new String(chars, 0, size);
                    // RemoveEmptyEntries drops the empty piece left after the last separator.
                    string[] result = Contents.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    return result;
                }
                capacity = capacity * 2;
            }
        }

        /// <summary>
        /// Reads one key into a buffer of the shared capacity and returns defaultValue when the key
        /// or file is missing. Unlike the list readers it does not grow the buffer, so the result
        /// holds at most capacity - 1 characters.
        /// </summary>
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            StringBuilder _temp = new StringBuilder(capacity);
            int i = GetPrivateProfileString(section, key, defaultValue, _temp,
                                 _temp.Capacity, filePath);
            return _temp.ToString();
        }
        /// <summary>
        /// Same doubling loop as ReadSections, listing the key names of one section instead of
        /// section names.
        /// </summary>
        public static string[] ReadKeys(string section, string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                int size = GetPrivateProfileString(section, null, "", chars, capacity, filePath);
                if (size == 0) { return null; }
                if (size < capacity - 2)
                {
                    // Radix: I only have to remove the last one , because the last one is empty , so can achieve similar string.Split string.
                    string Contents = new String(chars, 0, size);
                    string[] result = Contents.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    return result;
                }
                capacity = capacity * 2;
            }
        }

        /// <summary>
        /// On each key release, text at or below the control's Minimum is replaced by Minimum, and
        /// Minimum is written to orderData.RetryTimes; unparsable text counts as 0. With Minimum 1,
        /// typing "0" resets both the box and RetryTimes to 1. A null Minimum makes the comparison
        /// false, so nothing is clamped.
        /// </summary>
        private void IntegerUpDown_KeyUp1(object sender, KeyEventArgs e)
        {
            var _IntegerUpDown = sender as Xceed.Wpf.Toolkit.IntegerUpDown;
            try
            {
                int _value = 0;
                int.TryParse(_IntegerUpDown.Text, out _value);
                if (_value <= _IntegerUpDown.Minimum)
                {
                    _value = _IntegerUpDown.Minimum.Value;
                    orderData.RetryTimes =_value;
                    _IntegerUpDown.Text = _value.ToString();
                    e.Handled = true;
                  
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same clamp as IntegerUpDown_KeyUp1, writing the value to orderData.RetryTimeInterval.
        /// </summary>
        private void IntegerUpDown_KeyUp2(object sender, KeyEventArgs e)
        {
            var _IntegerUpDown = sender as Xceed.Wpf.Toolkit.IntegerUpDown;
            try
            {
                int _value = 0;
                int.TryParse(_IntegerUpDown.Text, out _value);
                if (_value <= _IntegerUpDown.Minimum)
                {
                    _value = _IntegerUpDown.Minimum.Value;
                    orderData.RetryTimeInterval =_value;
                    _IntegerUpDown.Text = _value.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_limitPrice_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// When IsTAS is set and neither limit is long.MinValue, the typed price is converted to
        /// trade units, clamped to [PriceDnLimit, PriceUpLimit] and written back only if it
        /// changed. Writing it back raises TextChanged again, but that pass finds the price in
        /// range and stops.
        /// </summary>
        private void textBox_price_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsTAS && this.PriceUpLimit != long.MinValue && this.PriceDnLimit != long.MinValue && !string.IsNullOrEmpty(textBox_price.Text))
            {
                long curr = Util.ConvertToTrade(orderData.Symbol, textBox_price.Text);
                long target = curr;
                // Min before Max: if the down limit exceeds the up limit, the down limit wins.
                target = Math.Min(target, this.PriceUpLimit);
                target = Math.Max(target, this.PriceDnLimit); 
                if (target != curr)
                {
                    textBox_price.Text = Util.ConvertToDisplay(orderData.Symbol, target);
                }
            }
        }

        private void checkBox_checkTradeCost_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current CheckTradeCost flag as "1" or "0" under NewOrderBox/CheckTradeCost
            // in user_setting_file, written as UTF-8.
            TCoreAPI.Util.WriteString("NewOrderBox", "CheckTradeCost", (this.orderData.CheckTradeCost ? "1" : "0"), user_setting_file, "utf-8");
        }

        /// <summary>
        /// Reads a whole section as "key=value" strings in file order into unmanaged memory from
        /// AllocCoTaskMem, which is freed on every path before returning or retrying. A short
        /// buffer again shows as capacity - 2, so the same doubling of the shared capacity applies.
        /// </summary>
        public static string[] ReadKeyValuePairs(string section, string filePath)   //按順序讀取每個section鍵值對
        {
            while (true)
            {
                IntPtr returnedString = Marshal.AllocCoTaskMem(capacity * sizeof(char));
                int size = GetPrivateProfileSection(section, returnedString, capacity, filePath);

                if (size == 0)
                {
                    Marshal.FreeCoTaskMem(returnedString);
                    return null;
                }

                if (size < capacity - 2)
                {
                    // size counts the last entry's terminator, so size - 1 drops it and Split
                    // leaves no trailing empty string: "a=1\0b=2" splits into two entries.
                    String result = Marshal.PtrToStringAuto(returnedString, size - 1);
                    Marshal.FreeCoTaskMem(returnedString);
                    return result.Split('\0');
                }
                Marshal.FreeCoTaskMem(returnedString);
                capacity = capacity * 2;
            }
        }
        /// <summary>
        /// For symbol type 34 with at least three dot-separated parts, keeps the first three and
        /// appends "TYPE34", so "A.B.C.D" becomes "A.B.C.TYPE34". Other types and shorter symbols
        /// come back unchanged, and any exception is swallowed with the input returned.
        /// </summary>
        private string ConvertSymbol(string symbol, int symboltype)
        {
            string convert_symbol = symbol;
            try
            {
                if(symboltype == 34)
                {
                    string[] kk = symbol.Split('.');
                    if (kk.Length >= 3)
                    {
                        convert_symbol = string.Format("{0}.{1}.{2}.TYPE{3}", kk[0], kk[1], kk[2], symboltype);
                    }
                    Logger.Debug(this, "[ConvertSymbol] symbol=" + symbol + " symboltype=" + symboltype + " --> " + convert_symbol);
                }
            }
            catch
            {

            }
            return convert_symbol;
        }
    }

}
