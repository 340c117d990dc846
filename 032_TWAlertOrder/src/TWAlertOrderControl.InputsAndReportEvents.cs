/*
 * Event handlers behind the alert-order control's inputs and its trade-report feed. One group
 * reacts to buttons, checkboxes, combos and spinners. They keep the touch selector
 * (FSelectorCtrl1) and the order selector (FSelectorCtrl2) in step through the bCheckTheSameSymbol
 * flag, rebuild the order-type, price-type and open/close combos, and step prices by tick.
 * GetUpPrice and GetDownPrice step prices in a fixed-point long scaled by 10^10. A second group
 * handles report resets and single execution reports from TradeAPI, keeps reportMap in sync and
 * passes the work for the alert grids to the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using GarviRex;
using TCTradeWrapperAPILib;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TWAlertOrder 
{
    public partial class TWAlertOrderControl : System.Windows.Controls.UserControl, System.IDisposable, System.Windows.Markup.IComponentConnector 
    {
        /// <summary>
        /// Asks for confirmation in a modal dialog. DialogResult is a bool?, so only an explicit
        /// true counts; closing the dialog without choosing leaves it null and nothing is
        /// cancelled.
        /// </summary>
        private void btn_AllCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win1 = new TCoreAPI.DialogWindow(false) {
                    Owner = Window.GetWindow(this),
                    txtBlock1= { Text = Func.GetResource("TWAlertOrder.k50", "是否全部刪除策略").ToString()},
                    btn_no = { Visibility = Visibility.Visible },
                    btn_ok = { Visibility = Visibility.Visible }
                };
                win1.ShowDialog();

                if (win1.DialogResult == true)
                {
                    // Copies the rows first so the loop never enumerates the live Items collection
                    // while CancelReport runs, in case cancelling changes the grid.
                    List<AlertReportData> removeAlerts = new List<AlertReportData>();
                    foreach (AlertReportData alert in dataGridAlert.Items)
                    {
                        removeAlerts.Add(alert);
                    }
                    foreach (AlertReportData removeAlert in removeAlerts)
                    {
                        // Skips null rows and rows whose active button is disabled. It also
                        // re-checks Contains, so a row that has left the grid since the snapshot
                        // is not cancelled again.
                        if (removeAlert != null && removeAlert.AlertActiveBtnEnable == true &&
                            dataGridAlert.Items.Contains(removeAlert)==true)
                        {                            
                            CancelReport(removeAlert.ReportID, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the account lock, with the combo's IsEnabled as the lock state: disabled means
        /// locked. The setting sent is the new lock flag plus broker and account. For example,
        /// locking broker 9 account 123 sends "True,9-123". The style and the enabled state are
        /// changed together so the icon matches the combo.
        /// </summary>
        private void AccImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)

        {
            try
            {
                if (comboAccount.IsEnabled == false)
                {
                    acclockimage.Style = Func.GetResource("UnLockImageStyle", null) as Style;
                    string param = "False," + selectedAccount.BrokerID + '-' + selectedAccount.Account;
                    Func.SendMessage(this, MessageType.WriteUserSetting, param, "DockTrader_WriteUserSetting");
                    comboAccount.IsEnabled = true;
                }
                else
                {
                    acclockimage.Style = Func.GetResource("LockImageStyle", null) as Style;
                    string param = "True," + selectedAccount.BrokerID + '-' + selectedAccount.Account;
                    Func.SendMessage(this, MessageType.WriteUserSetting, param, "DockTrader_WriteUserSetting");
                    comboAccount.IsEnabled = false;
                }

            }
            catch (Exception ex)
            { Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace); }

        }

        private void CheckBoxChase_Click(object sender, RoutedEventArgs e) {
            OnCheckBoxChaseChanged();
        }
        /// <summary>
        /// In chase mode the manual price spinner is disabled and the price type is forced to the
        /// first entry. The order type is reduced to the single ROD entry. Unchecking re-enables
        /// the spinner and refills three time-in-force entries. Either way the first entry ends up
        /// selected.
        /// </summary>
        private void OnCheckBoxChaseChanged()
        {
            try
            {
                if (CheckBoxChase.IsChecked == true)
                {
                    ButtonSpinner_Price.IsEnabled = false;
                    ComboBoxPriceType.SelectedIndex = 0;
                    ComboBoxOrderType.Items.Clear();
                    ComboBoxOrderType.Items.Add(((string)Func.GetResource("TWAlertOrder.TimeInForceText.k1", "ROD")).ToString());
                    ComboBoxOrderType.SelectedIndex = 0;
                }
                else
                {
                    ButtonSpinner_Price.IsEnabled = true;
                    ComboBoxOrderType.Items.Clear();
                    ComboBoxOrderType.Items.Add(((string)Func.GetResource("TWAlertOrder.TimeInForceText.k1", "ROD")).ToString());
                    ComboBoxOrderType.Items.Add(((string)Func.GetResource("TWAlertOrder.TimeInForceText.k2", "IOC")).ToString());
                    ComboBoxOrderType.Items.Add(((string)Func.GetResource("TWAlertOrder.TimeInForceText.k3", "IOC")).ToString());
                    ComboBoxOrderType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes the order selector show whatever symbol the touch selector currently has.
        /// </summary>
        public void SetCtrl2Symbol()
        {
            FSelectorCtrl2.ChangeSymbol(FSelectorCtrl1.SelectSymbol);
        }

        private void CheckBoxSetSymbol_Click(object sender, RoutedEventArgs e) {
            OnCheckBoxSetSymbolClick();
        }

        /// <summary>
        /// Links the two selectors. While checked, bCheckTheSameSymbol makes OnTouchSymbolChanged
        /// keep copying the touch symbol across, and the order selector is deactivated so it can't
        /// be edited separately. Unchecking clears the flag and reactivates it.
        /// </summary>
        private void OnCheckBoxSetSymbolClick()
        {
            try
            {
                if (CheckBoxSetSymbol.IsChecked == true)
                {
                    bCheckTheSameSymbol = true;
                    SetCtrl2Symbol();
                    FSelectorCtrl2.SetActive(false);
                }
                else
                {
                    bCheckTheSameSymbol = false;
                    FSelectorCtrl2.SetActive(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        public void OnTouchSymbolChanged()
        {

            try
            {
                // Reads the fraction denominator of the touch symbol. int.TryParse sets
                // Denominator to 0 when the text doesn't parse, and 0 fails the > 1 test. So
                // non-fractional and unparsable instruments both hide the fraction boxes. A
                // denominator of "32" shows the boxes with "/32".
                Util.InstrumentInfo productinfo = Util.GetInstrumentInfo(FSelectorCtrl1.SelectSymbol);
                int Denominator = 1;
                int.TryParse(productinfo.Denominator, out Denominator);
                if (Denominator > 1)
                {
                    TextBoxValueFraction.Visibility = Visibility.Visible;
                    TextBoxValueDeno.Visibility = Visibility.Visible;
                    TextBoxValueDeno.Text = "/" + Denominator.ToString();
                }
                else {
                    TextBoxValueFraction.Visibility = Visibility.Collapsed;
                    TextBoxValueDeno.Visibility = Visibility.Collapsed;
                }
                // A touch symbol with exactly four dot-separated parts, such as "A.B.C.D", can't
                // be linked. The checkbox is disabled and unchecked, the flag is cleared and the
                // order selector is reactivated. For other symbols the checkbox is re-enabled only
                // if it was disabled and the order checkbox is checked.
                string[] items = FSelectorCtrl1.SelectSymbol.Split('.');
                if (items.Length == 4)
                {
                    CheckBoxSetSymbol.IsEnabled = false;
                    CheckBoxSetSymbol.IsChecked = false;
                    bCheckTheSameSymbol = false;
                    FSelectorCtrl2.SetActive(true);
                }
                else if (CheckBoxSetSymbol.IsEnabled == false)
                {
                    if (CheckBoxOrder.IsChecked == true)
                    {
                        CheckBoxSetSymbol.IsEnabled = true;
                    }
                }


                // Runs after the four-part branch has cleared the flag, so four-part touch symbols
                // are never copied into the order selector.
                if (bCheckTheSameSymbol)
                {
                    SetCtrl2Symbol();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }

        }

        /// <summary>
        /// Rebuilds the order inputs for a new order symbol. The price text is always cleared. A
        /// fractional instrument shows the fraction spinner reset to "0" and its denominator label.
        /// </summary>
        public void OnOrderSymbolChanged()
        {
            try
            {
                Util.InstrumentInfo productinfo = Util.GetInstrumentInfo(FSelectorCtrl2.SelectSymbol);
                Text_Price.Text = "";
                int Denominator = 1;
                int.TryParse(productinfo.Denominator, out Denominator);
                if (Denominator > 1)
                {
                    ButtonSpinner_PriceFraction.Visibility = Visibility.Visible;
                    Text_PriceFraction.Text = "0";
                    TextBoxPriceDeno.Visibility = Visibility.Visible;
                    TextBoxPriceDeno.Text = "/" + Denominator.ToString();
                }
                else
                {
                    ButtonSpinner_PriceFraction.Visibility = Visibility.Collapsed;
                    TextBoxPriceDeno.Visibility = Visibility.Collapsed;
                }
                // Symbols containing "TC.O." hide the day-trade box and also uncheck it, so a
                // hidden box never stays checked.
                if (FSelectorCtrl2.SelectSymbol.IndexOf("TC.O.") > -1)
                {
                    CheckBoxDayTrade.Visibility = Visibility.Collapsed;
                    CheckBoxDayTrade.IsChecked = false;
                }
                else
                {
                    CheckBoxDayTrade.Visibility = Visibility.Visible;
                }


                ComboBoxOpenClose.Items.Clear();
                // PositionEffect is a semicolon list. Entries are added in the fixed order A, O, C
                // whatever order the list has, so "C;A" gives the A entry then the C entry. An
                // empty or unknown list leaves the combo empty, and the Count guard then skips
                // selecting an item.
                string[] PositionEffects = productinfo.PositionEffect.Split(';');
                
                if (PositionEffects.Contains("A"))
                {
                    ComboBoxOpenClose.Items.Add(((string)Func.GetResource("TWAlertOrder.PositionEffect.k4", "自動")).ToString());
                }
                if (PositionEffects.Contains("O"))
                {
                    ComboBoxOpenClose.Items.Add(((string)Func.GetResource("TWAlertOrder.PositionEffect.k0", "新倉")).ToString());
                }
                if (PositionEffects.Contains("C"))
                {
                    ComboBoxOpenClose.Items.Add(((string)Func.GetResource("TWAlertOrder.PositionEffect.k1", "平倉")).ToString());
                }
                if (ComboBoxOpenClose.Items.Count != 0)
                    ComboBoxOpenClose.SelectedIndex = 0;


                // Two price types are always offered and a third only for symbols containing
                // ".TWF.". For other symbols the order-type combo is also reduced to ROD alone.
                ComboBoxPriceType.Items.Clear();
                ComboBoxPriceType.Items.Add(((string)Func.GetResource("TWAlertOrder.OrderType.k1", "限價")).ToString());
                ComboBoxPriceType.Items.Add(((string)Func.GetResource("TWAlertOrder.OrderType.k2", "市價")).ToString());

                if (FSelectorCtrl2.SelectSymbol.IndexOf(".TWF.") > -1)
                {
                    ComboBoxPriceType.Items.Add(((string)Func.GetResource("TWAlertOrder.OrderType.k3", "一定範圍市價")).ToString());
                }
                else
                {
                    ComboBoxOrderType.Items.Clear();
                    ComboBoxOrderType.Items.Add(((string)Func.GetResource("TWAlertOrder.TimeInForceText.k1", "ROD")).ToString());
                    ComboBoxOrderType.SelectedIndex = 0;
                }
                // Selects the first price type and then calls the price-type handler directly, so
                // controls that depend on the price type follow the new list.
                ComboBoxPriceType.SelectedIndex = 0;
                OnComboBoxPriceTypeChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }


/// <summary>
/// Builds the lookup key as BrokerID, a dash and the selected value, for example "9-123". It is
/// checked in accountMap first and then in accountGroupMap. A key present in both ends with the
/// group entry, because that assignment runs last. strDockAccount is rebuilt from the account that
/// was found, not from the combo text.
/// </summary>
private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboAccount.SelectedItem != null)
                {                    
                    string selectedValue = comboAccount.SelectedValue.ToString();
                    selectedValue = (comboAccount.SelectedItem as AccountData).BrokerID.ToString() + "-" + selectedValue;
                    if (selectedValue!=null && accountMap.ContainsKey(selectedValue))
                    {
                        TCTradeWrapperAPILib.ADIAccount account = accountMap[selectedValue];
                        if (account != null)
                        {
                            selectedAccount = account;
                            strDockAccount = account.BrokerID.ToString() + "-" + account.Account;
                        }
                    }

                    //BrokerAccountGroup Map
                    if (selectedValue != null && accountGroupMap.ContainsKey(selectedValue))
                    {
                        TCTradeWrapperAPILib.ADIAccount account2 = accountGroupMap[selectedValue];
                        if (account2 != null)
                        {
                            selectedAccount = account2;
                            strDockAccount = account2.BrokerID.ToString() + "-" + account2.Account;
                        }
                    }
                }
                           
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Does nothing while the spinner is disabled, as in chase mode. Increase means one tick up
        /// and anything else one tick down.
        /// </summary>
        private void ButtonSpinner_Price_Spin(object sender, SpinEventArgs e)
        {
            try
            {                
                if (!ButtonSpinner_Price.IsEnabled)
                {
                    return;
                }
                int diff = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    diff = 1;
                }
                else
                {
                    diff = -1;
                }
                CalcTickPrice(Text_Price, diff);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// A positive wheel delta steps one tick up, a negative delta one tick down, and zero does
        /// nothing.
        /// </summary>
        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!ButtonSpinner_Price.IsEnabled)
                {
                    return;
                }
                if (e.Delta > 0)
                {
                    CalcTickPrice(Text_Price, 1);
                }
                else if (e.Delta < 0)
                {
                    CalcTickPrice(Text_Price, -1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// The fractional counterpart of the price spinner. It passes both the whole-part and
        /// fraction boxes so the combined price is stepped.
        /// </summary>
        private void ButtonSpinner_PriceFraction_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (!ButtonSpinner_PriceFraction.IsEnabled)
                {
                    return;
                }
                int diff = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    diff = 1;
                }
                else
                {
                    diff = -1;
                }
                CalcTickPrice2(Text_Price, Text_PriceFraction, diff);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wheel stepping for the fraction spinner. It marks the event handled so the wheel event
        /// stops routing to parent elements after a step.
        /// </summary>
        private void ButtonSpinner_PriceFraction_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!ButtonSpinner_PriceFraction.IsEnabled)
                {
                    return;
                }
                if (e.Delta > 0)
                {
                    CalcTickPrice2(Text_Price, Text_PriceFraction, 1);
                }
                else if (e.Delta < 0)
                {
                    CalcTickPrice2(Text_Price, Text_PriceFraction, -1);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prices arrive as longs scaled by 10^10. long.MinValue is returned untouched. Each of the
        /// jump iterations asks Util.GetPriceByTick for the next tick. A negative price is
        /// mirrored: its magnitude is stepped down and negated again, so moving up brings it toward
        /// zero. For example, 105000000000 becomes 10.5m before stepping. Converting back to long
        /// truncates any digits below the scale. On an exception the original price is returned
        /// after logging against owner.
        /// </summary>
        private long GetUpPrice(object owner, string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return price;
                }

                decimal nPrice = (decimal)price / 10000000000m;

                for (int i = 1; i <= jump; i++)
                {
                    if (nPrice >= 0)
                    {
                        nPrice = Util.GetPriceByTick(symbol, nPrice, 1);
                    }
                    else
                    {
                        nPrice = Util.GetPriceByTick(symbol, -nPrice, -1) * -1;
                    }
                }

                return (long)(nPrice * 10000000000m);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, owner, ex.Message + "\r\n" + ex.StackTrace);
            }

            return price;
        }

        /// <summary>
        /// Mirror of GetUpPrice. Non-negative prices step down one tick per jump. Negative prices
        /// have their magnitude stepped up and are negated, so they move away from zero.
        /// long.MinValue and failures return the input price.
        /// </summary>
        private long GetDownPrice(object owner, string symbol, long price, int jump = 1)
        {
            try
            {
                if (price == long.MinValue)
                {
                    return price;
                }

                decimal nPrice = (decimal)price / 10000000000m;

                for (int i = 1; i <= jump; i++)
                {
                    if (nPrice >= 0)
                    {
                        nPrice = Util.GetPriceByTick(symbol, nPrice, -1);
                    }
                    else
                    {
                        nPrice = Util.GetPriceByTick(symbol, -nPrice, 1) * -1;
                    }
                }

                return (long)(nPrice * 10000000000m);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, owner, ex.Message + "\r\n" + ex.StackTrace);
            }

            return price;
        }

        private void CalcTickPrice(System.Windows.Controls.TextBox textBox, int diff)
        {
            try
            {
                // The minus sign is removed before conversion and applied afterwards, so a
                // negative price like "-5" converts as 5 and then becomes negative.
                long price = Util.ConvertToTrade(FSelectorCtrl2.SelectSymbol, textBox.Text.Replace("-", ""));
                if (textBox.Text.Contains("-"))
                {
                    price = price * -1;
                }

                Util.InstrumentInfo productinfo = Util.GetInstrumentInfo(FSelectorCtrl2.SelectSymbol);
                int Denominator = 1;
                int.TryParse(productinfo.Denominator, out Denominator);
                // For fractional instruments the whole part moves by diff whole units (diff ×
                // 10^10 in the same scale GetUpPrice assumes). Only the text before the first
                // space of the display string is written back, so the fraction box is left as it
                // was.
                if (Denominator > 1)
                {
                    price = price + (diff * 10000000000L);
                    string[] fraction_int = Util.ConvertToDisplay(FSelectorCtrl2.SelectSymbol, price).Split(' ');
                    textBox.Text = fraction_int[0];
                }
                else
                {
                    // Non-fractional prices step by exchange ticks. A diff of zero returns before
                    // the text box is rewritten.
                    if (diff > 0) {
                        price = GetUpPrice(this, FSelectorCtrl2.SelectSymbol, price, Math.Abs(diff));
                    }
                    else if (diff < 0)
                    {
                        price = GetDownPrice(this, FSelectorCtrl2.SelectSymbol, price, Math.Abs(diff));
                    }
                    else
                    {
                        return;
                    }
                    textBox.Text = Util.ConvertToDisplay(FSelectorCtrl2.SelectSymbol, price);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void CalcTickPrice2(System.Windows.Controls.TextBox textBox, System.Windows.Controls.TextBox textBoxFraction, int diff)
        {
            try
            {
                // Rebuilds the full fractional text from three boxes. With "101", "3" and a
                // denominator label "/32", the text is "101 3/32". The sign is then handled as in
                // CalcTickPrice.
                string text = textBox.Text + " " + textBoxFraction.Text + TextBoxPriceDeno.Text;
                long price = Util.ConvertToTrade(FSelectorCtrl2.SelectSymbol, text.Replace("-", ""));
                if (text.Contains("-"))
                {
                    price = price * -1;
                }
                if (diff > 0)
                {
                    price = GetUpPrice(this, FSelectorCtrl2.SelectSymbol, price, Math.Abs(diff));
                }
                else if (diff < 0)
                {
                    price = GetDownPrice(this, FSelectorCtrl2.SelectSymbol, price, Math.Abs(diff));
                }
                else
                {
                    return;
                }
                
                // A display containing "/" is split into the whole part and the numerator, for
                // example "101 4/32" gives "101" and "4". A display without a slash, such as a
                // whole number, goes wholly into the first box with the fraction reset to "0".
                string text2 = Util.ConvertToDisplay(FSelectorCtrl2.SelectSymbol, price);
                if (text2.Contains("/"))
                {
                    string[] fraction_int = text2.Split(' ');
                    string[] fraction = fraction_int[1].Split('/');
                    textBox.Text = fraction_int[0];
                    textBoxFraction.Text = fraction[0];
                }
                else
                {
                    textBox.Text = text2;
                    textBoxFraction.Text = "0";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribes only non-empty symbols while QuoteAPI exists. The second character after the
        /// first dot must itself be a dot, so the segment after the first dot is one character
        /// long. "TC.F.X" passes because "F.X"[1] is '.', while "TC.FX.A" is skipped.
        /// </summary>
        public void DoSubSymbol(string symbol)
        {
            if (symbol == "")
                return ;
            if (QuoteAPI == null)
                return ;
            if (symbol.Substring(symbol.IndexOf(".") + 1)[1] != '.')
            {
                return;
            }
            Quote.SubSymbol(QuoteAPI, 1, symbol);
            Func.SystemLogger(LogStatus.Debug, this, "SubSymbol= " + symbol);
        }

        /// <summary>
        /// Unsubscribes under the same rules as DoSubSymbol, so only symbols that could have been
        /// subscribed are released.
        /// </summary>
        public void DoUnSubSymbol(string symbol)
        {
            if (symbol == "")
                return;
            if (QuoteAPI == null)
                return;
            if (symbol.Substring(symbol.IndexOf(".") + 1)[1] != '.')
            {
                return;
            }
            Quote.UnSubSymbol(QuoteAPI, 1, symbol);
            Func.SystemLogger(LogStatus.Debug, this, "UNSubSymbol= " + symbol);
        }

        /// <summary>
        /// Rebuilds all alert state after a report reset. reportMap is cleared and the full report
        /// list is fetched with query type 3 before any UI work.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }
                reportMap.Clear();
                RPTReports reports = new RPTReports();
                TradeAPI.GetReportData(3, "", reports);
                // Wait blocks this thread until the dispatcher has cleared the dictionaries and
                // collections and detached both grids' ItemsSource. The refill below therefore
                // starts from empty collections.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        dict_reportData.Clear();
                        AlertReportDatas.Clear();
                        AlertReportTriggeredDatas.Clear();
                        dataGridAlert.ItemsSource = null;
                        dataGridAlertTriggered.ItemsSource = null;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
                    }
                })).Wait();

                int count = 0;
                // Walks the report list from the last index to the first. It loads each report
                // with query type 0 and keeps only those whose UserKey2 carries the TWAlertOrder
                // PlaceOrder marker. Kept reports go into reportMap and are queued to
                // SetAlertReport at ContextIdle priority with false as the flag, unlike the true
                // used for live execution reports. The debug line logs the running count of kept
                // reports.
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    string report_id = reports.GetReportID(i);
                    TCTradeWrapperAPILib.RPTExecutionReport r = new RPTExecutionReport();
                    if (TradeAPI.GetReportData(0, report_id, r) == 1)
                    {
                        if (r.UserKey2.IndexOf("TWAlertOrder PlaceOrder") < 0)
                        {
                            continue;
                        }
                        reportMap[report_id] = r;

                        SetAlertReport(r, false, DispatcherPriority.ContextIdle);

                        count++;

                        Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnReportReset] reports.Count = " + count.ToString());
                    }
                }

                // Runs once all report rows have been queued, so the alert data is reloaded and
                // the saved file read after reportMap is complete.
                ReloadAlertData();
                LoadAlertDataFile();

                // Reattaches the collections to the grids without waiting, and only if ItemsSource
                // is still null, so a source set elsewhere in the meantime is kept.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        if (dataGridAlert.ItemsSource == null)
                        {
                            dataGridAlert.ItemsSource = AlertReportDatas;
                            dataGridAlertTriggered.ItemsSource = AlertReportTriggeredDatas;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }


        /// <summary>
        /// Handles one report update. A report that loads and carries the TWAlertOrder marker
        /// replaces its reportMap entry and is passed to SetAlertReport at Normal priority. The
        /// inner try logs a SetAlertReport failure without stopping the handler. A report that
        /// fails to load or lacks the marker has its id removed from reportMap, so entries that no
        /// longer qualify drop out.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string strReportID)
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }
                string report_id = strReportID;
                TCTradeWrapperAPILib.RPTExecutionReport r = new RPTExecutionReport();
                if (TradeAPI.GetReportData(0, report_id, r) == 1 && r.UserKey2.IndexOf("TWAlertOrder PlaceOrder") >= 0)
                {
                    if (!dict_reportData.ContainsKey(r.ReportID) && r.ExecType == 12)
                    {
                        //已經不是警示委託，就不需要處理了
                        return;
                    }
                    reportMap[report_id] = r;
                    try
                    {
                        SetAlertReport(r, true, DispatcherPriority.Normal);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
                    }
                }
                else
                {
                    if (reportMap.ContainsKey(report_id))
                    {
                        reportMap.Remove(report_id);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}
