/*
 * Drives the alert-order panel: clicking an alert row copies that alert's trigger and order
 * settings back into the input controls, and the order checkbox, price-type and trigger-field
 * handlers keep the dependent controls consistent with each other. Alerts are kept in an INI-style
 * file through the Win32 private-profile calls: one section per alert named Alerts_N, with
 * General/count holding the next free N, plus a HideReport/saveString entry. LoadAlertDataFile
 * must finish before SaveAlertReportFile writes anything, because it sets the flag the save
 * checks. Removing a section leaves a gap that the loader skips, and SaveAllAlertReportFile
 * repacks the file from Alerts_0. Loading merges saved sections into reports already in
 * dict_reportData or builds new alert objects, groups them by trigger symbol and subscribes each
 * newly seen trigger symbol.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using static I4Framework.Define;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Runtime.Serialization.Json;
using Directory = System.IO.Directory;

namespace TWAlertOrder
{
    /// <summary>
    /// TWAlertOrderControl.xaml 的互動邏輯
    /// </summary>
    public partial class TWAlertOrderControl : UserControl, IDisposable
    {
        /// <summary>
        /// Switches the form between alert-with-order mode (checkbox on) and alert-only mode: it
        /// enables or disables the order inputs and rebuilds the trigger-field list. The grid-row
        /// handler calls it after setting CheckBoxOrder, so the list matches the loaded alert.
        /// </summary>
        private void OnCheckBoxOrderStatusChange()
        {
            try
            {
                if (CheckBoxOrder.IsChecked == true)
                {
                    // The set-symbol checkbox is enabled here only when the monitored symbol
                    // splits on '.' into more than four parts, e.g. "A.B.C.D.E" gives five. With
                    // four or fewer parts it keeps whatever enabled state it already had.
                    if (FSelectorCtrl1.SelectSymbol.Split(new char[] { '.' }).Length > 4)
                    {
                        CheckBoxSetSymbol.IsEnabled = true; //選擇股票代碼是否為現貨()
                    }

                    BtnBuy.IsEnabled = true;
                    BtnSell.IsEnabled = true;
                    TextBlockOrderType.IsEnabled = true;
                    ComboBoxOrderType.IsEnabled = true;
                    ComboBoxOpenClose.IsEnabled = true;
                    CheckBoxDayTrade.IsEnabled = true;
                    TextBlockQty.IsEnabled = true;
                    intUpDown_Qty.IsEnabled = true;
                    TextBlockPrice.IsEnabled = true;
                    ButtonSpinner_Price.IsEnabled = true;
                    ComboBoxPriceType.IsEnabled = true;
                    CheckBoxChase.IsEnabled = true;
                    intUpDown_Tick.IsEnabled = true;
                    TextBlockTick.IsEnabled = true;
                    FSelectorCtrl2.IsEnabled = true;

                    // With an order attached only three trigger fields are offered, the same first
                    // three entries as the alert-only list, so indexes 0 to 2 mean the same field
                    // in both modes; the list is rebuilt and reset to its first entry on every
                    // call.
                    ComboBoxField.Items.Clear();
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k1", "成交價")).ToString());
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k2", "買價")).ToString());
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k3", "賣價")).ToString());
                    ComboBoxField.SelectedIndex = 0;
                }
                else
                {
                    // In alert-only mode all order inputs are disabled and the buy/sell toggles
                    // and price text are cleared, so no order values from an earlier alert remain
                    // in the form.
                    CheckBoxSetSymbol.IsEnabled = false;
                    BtnBuy.IsEnabled = false;
                    BtnSell.IsEnabled = false;
                    TextBlockOrderType.IsEnabled = false;
                    ComboBoxOrderType.IsEnabled = false;
                    ComboBoxOpenClose.IsEnabled = false;
                    CheckBoxDayTrade.IsEnabled = false;
                    TextBlockQty.IsEnabled = false;
                    intUpDown_Qty.IsEnabled = false;
                    TextBlockPrice.IsEnabled = false;
                    ButtonSpinner_Price.IsEnabled = false;
                    ComboBoxPriceType.IsEnabled = false;
                    CheckBoxChase.IsEnabled = false;
                    intUpDown_Tick.IsEnabled = false;
                    TextBlockTick.IsEnabled = false;
                    FSelectorCtrl2.IsEnabled = false;

                    BtnBuy.IsChecked = false;
                    BtnSell.IsChecked = false;
                    Text_Price.Text = "";

                    // Alert-only mode adds two more trigger fields at indexes 3 and 4;
                    // OnComboBoxFieldChange treats any index above 2 as one of these and hides the
                    // fraction inputs.
                    ComboBoxField.Items.Clear();
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k1", "成交價")).ToString());
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k2", "買價")).ToString());
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k3", "賣價")).ToString());
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k4", "單量")).ToString());
                    ComboBoxField.Items.Add((Func.GetResource("TWAlertOrder.TouchField.k5", "總量")).ToString());
                    ComboBoxField.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                // Failures are logged with message and stack trace and then swallowed, leaving the
                // controls in whatever state they had reached.
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.Message + System.Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Loads the clicked alert row back into the form so it can be inspected or modified:
        /// account, trigger symbol, order side, position effect, quantity, price type, time in
        /// force, trigger field, condition and value.
        /// </summary>
        private void dataGridAlert_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The click source may be any element inside a cell template, so the visual tree
                // is walked upward until a DataGridCell or the root is reached.
                DependencyObject original = (DependencyObject)e.OriginalSource;

                while ((original != null) && !(original is DataGridCell))
                {
                    original = VisualTreeHelper.GetParent(original);
                }

                // Clicks outside a cell, or on the column displayed first (DisplayIndex 0), are
                // ignored entirely.
                if (original != null && original is DataGridCell && (original as DataGridCell).Column.DisplayIndex > 0)
                {
                    if (dataGridAlert.SelectedIndex >= 0)
                    {
                        AlertReportData selectedData = dataGridAlert.SelectedItem as AlertReportData;
                        if (selectedData != null)
                        {
                            // Accounts are matched in the "BrokerID-Account" form, the same text
                            // compared against the account combo's selected value.
                            string SelectAlertAccount = selectedData.BrokerID + "-" + selectedData.Account;

                            if (comboAccount.Items.Count > 0 && comboAccount.SelectedItem != null)
                            {
                                if (comboAccount.SelectedValue.ToString() != SelectAlertAccount)
                                {
                                    // The combo index is taken from the item's position in
                                    // accountDataList, so this relies on the combo listing
                                    // accounts in the same order as that list; when no account
                                    // matches, the selection is not changed.
                                    AccountData item = accountDataList.Where(s => s.BrokerID + "-" + s.Account == SelectAlertAccount).FirstOrDefault();
                                    if (item != null)
                                    {
                                        comboAccount.SelectedIndex = accountDataList.IndexOf(item);
                                    }
                                }
                            }

                            // The alert's trigger symbol goes to the first selector in both
                            // branches; the order symbol and order fields are filled only for
                            // alerts whose ReportID is not in dict_alertData.
                            FSelectorCtrl1.ChangeSymbol(selectedData.ContingentSymbol);

                            if (dict_alertData.ContainsKey(selectedData.ReportID))
                            {
                                //如果正在檢查中, 則不可點選任意位置
                                CheckBoxOrder.IsChecked = false;
                            }
                            else
                            {
                                // OnCheckBoxOrderStatusChange is called explicitly further down,
                                // after the order fields are filled, so the enabled states and the
                                // trigger-field list follow this value.
                                CheckBoxOrder.IsChecked = true;

                                // The order symbol is set and OnOrderSymbolChanged is run before
                                // anything else in the order form, so the later price-type and
                                // time-in-force choices apply to controls already set up for this
                                // symbol.
                                FSelectorCtrl2.ChangeSymbol(selectedData.Symbol);
                                OnOrderSymbolChanged();
                                // An alert whose order symbol equals its trigger symbol ticks the
                                // set-symbol checkbox, and its click handler is then run by hand
                                // to apply that state.
                                CheckBoxSetSymbol.IsChecked = selectedData.Symbol == selectedData.ContingentSymbol ? true : false;
                                OnCheckBoxSetSymbolClick();

                                // BuySell 1 selects buy; any other value selects sell.
                                if (selectedData.BuySell == 1)
                                {
                                    BtnBuy.IsChecked = true;
                                }
                                else
                                {
                                    BtnSell.IsChecked = true;
                                }
                                // Position effect values 4, 0 and 1 map to combo indexes 0, 1 and
                                // 2; any other value leaves the current selection as it is.
                                if (selectedData.PositionEffect == 4)//自動
                                {
                                    ComboBoxOpenClose.SelectedIndex = 0;
                                }
                                else if (selectedData.PositionEffect == 0)//新倉
                                {
                                    ComboBoxOpenClose.SelectedIndex = 1;
                                }
                                else if (selectedData.PositionEffect == 1)//平倉
                                {
                                    ComboBoxOpenClose.SelectedIndex = 2;
                                }

                                CheckBoxDayTrade.IsChecked = selectedData.DayTrade == 1 ? true : false;

                                // Quantity uses the current order quantity and falls back to the
                                // original one when OrderQty is zero or below.
                                string Qty = selectedData.OrderQty > 0 ? selectedData.OrderQtyString : selectedData.OriginalQtyString;

                                intUpDown_Qty.Text = Qty;
                                // An exact ExtCommands match selects the third price type,
                                // provided the combo has at least three entries. Price text and
                                // tick are cleared, since OnComboBoxPriceTypeChange disables the
                                // price inputs for that index.
                                if (selectedData.ExtCommands == "SyntheticOrderType=25" && ComboBoxPriceType.Items.Count >= 3)//意外失聯委託
                                {
                                    ComboBoxPriceType.SelectedIndex = 2;
                                    OnComboBoxPriceTypeChange();
                                    Text_Price.Text = "";
                                    intUpDown_Tick.Value = 0;
                                }
                                else if (ComboBoxPriceType.Items.Count >= 2)
                                {
                                    // Chase orders are recognised by the chase text inside
                                    // OrderData. The default resource text is six characters long,
                                    // so the character right after it is read as the tick count.
                                    int Quote = selectedData.OrderData.IndexOf((Func.GetResource("TWAlertOrder.k22", "行情成交價追")).ToString());
                                    if (Quote > -1)
                                    {
                                        CheckBoxChase.IsChecked = true;
                                        OnCheckBoxChaseChanged();
                                        int Tick = 0;
                                        // Only one character is read, so the tick count is a
                                        // single digit; a non-digit leaves Tick at 0. When
                                        // OrderData ends before Quote + 6, Substring throws and
                                        // the rest of the row load ends in the catch.
                                        int.TryParse(selectedData.OrderData.Substring(Quote + 6, 1), out Tick);

                                        intUpDown_Tick.Value = Tick;
                                        Text_Price.Text = "";
                                    }
                                    else
                                    {
                                        // Order types 1 and 7 select the second price type, whose
                                        // price inputs are disabled, so the price text and tick
                                        // are cleared.
                                        if (selectedData.OrderType == 1 || selectedData.OrderType == 7)
                                        {
                                            ComboBoxPriceType.SelectedIndex = 1;
                                            OnComboBoxPriceTypeChange();
                                            Text_Price.Text = "";
                                            intUpDown_Tick.Value = 0;
                                        }
                                        else
                                        {
                                            CheckBoxChase.IsChecked = false;
                                            ComboBoxPriceType.SelectedIndex = 0;//限價
                                            OnComboBoxPriceTypeChange();
                                            // Fractional prices are stored as "whole
                                            // numerator/denominator". For "12 3/8" the
                                            // whole-number box gets "12" and the fraction box gets
                                            // "3"; the denominator text is not copied.
                                            if (selectedData.OrderPrice.Contains('/'))
                                            {
                                                string[] vals = selectedData.OrderPrice.Split(' ');
                                                string[] vals1 = vals[1].Split('/');
                                                Text_Price.Text = vals[0];
                                                Text_PriceFraction.Text = vals1[0];
                                            }
                                            else
                                            {
                                                Text_Price.Text = selectedData.OrderPrice;
                                            }
                                            intUpDown_Tick.Value = 0;
                                        }
                                    }
                                }

                                // This runs after OnComboBoxPriceTypeChange, which may have
                                // rebuilt the order-type list, so the index chosen below depends
                                // on how many entries that left.
                                if (ComboBoxOrderType.Items.Count >= 2)
                                {
                                    //委託類型
                                    string timeinforce = selectedData.OrderData.Split(' ')[3];
                                    // The time-in-force code is the end of the fourth
                                    // space-separated token of OrderData. With fewer than four
                                    // tokens the indexing throws and the remaining steps are
                                    // skipped through the catch.
                                    if (timeinforce.EndsWith("ROD"))
                                    {
                                        ComboBoxOrderType.SelectedIndex = 0;
                                    }
                                    else if (timeinforce.EndsWith("IOC"))
                                    {
                                        // A two-entry list holds only IOC and FOK, so IOC is index
                                        // 0 and FOK index 1; a three-entry list starts with ROD,
                                        // which shifts them to 1 and 2.
                                        if (ComboBoxOrderType.Items.Count == 2)
                                        {
                                            ComboBoxOrderType.SelectedIndex = 0;
                                        }
                                        else
                                        {
                                            ComboBoxOrderType.SelectedIndex = 1;
                                        }
                                    }
                                    else if (timeinforce.EndsWith("FOK"))
                                    {
                                        if (ComboBoxOrderType.Items.Count == 2)
                                        {
                                            ComboBoxOrderType.SelectedIndex = 1;
                                        }
                                        else
                                        {
                                            ComboBoxOrderType.SelectedIndex = 2;
                                        }
                                    }
                                    else
                                    {
                                        // Codes that are not recognised fall back to the first
                                        // entry.
                                        ComboBoxOrderType.SelectedIndex = 0;
                                    }
                                }
                            }

                            // This rebuilds the trigger-field list for the current order mode and
                            // resets it to index 0, so the stored field has to be applied after
                            // this call, not before it.
                            OnCheckBoxOrderStatusChange();
                            // TouchField and TouchCondition are stored 1-based, and 0 leaves the
                            // default selection; e.g. TouchField 2 selects index 1.
                            if (selectedData.TouchField > 0)
                            {
                                ComboBoxField.SelectedIndex = selectedData.TouchField - 1;
                                // Re-evaluates the fraction inputs for the chosen field and for
                                // the trigger symbol just set on the first selector.
                                OnComboBoxFieldChange();
                            }

                            if (selectedData.TouchCondition > 0)
                            {
                                ComboBoxCondition.SelectedIndex = selectedData.TouchCondition - 1;
                            }

                            // The stop price uses the same "whole numerator/denominator" split as
                            // the order price, filling the value box and its fraction box.
                            if (selectedData.StopPrice.Contains('/'))
                            {
                                string[] vals = selectedData.StopPrice.Split(' ');
                                string[] vals1 = vals[1].Split('/');
                                TextBoxValue.Text = vals[0];
                                TextBoxValueFraction.Text = vals1[0];
                            }
                            else
                            {
                                TextBoxValue.Text = selectedData.StopPrice;
                            }

                            // Alerts whose Triggered is 1 get the modify button disabled.
                            if (selectedData.Triggered == 1)
                            {
                                btn_Modify.IsEnabled = false;
                            }
                            else
                            {
                                btn_Modify.IsEnabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception es)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { es.Message + System.Environment.NewLine + es.StackTrace });
            }
        }

        /// <summary>
        /// Handles a choice made through the drop-down; the grid-row handler calls
        /// OnComboBoxPriceTypeChange directly, because setting SelectedIndex from code does not
        /// raise DropDownClosed.
        /// </summary>
        private void ComboBoxPriceType_DropDownClosed(object sender, EventArgs e)
        {
            OnComboBoxPriceTypeChange();
        }

        /// <summary>
        /// Enables or disables the price inputs for the chosen price type. For order symbols
        /// containing ".TWF." it also rebuilds the time-in-force list. Indexes 1 and 2 are the
        /// types that disable the price spinners.
        /// </summary>
        private void OnComboBoxPriceTypeChange()
        {
            try
            {
                if (FSelectorCtrl2.SelectSymbol.IndexOf(".TWF.") != -1)
                {
                    // For these symbols, price types 1 and 2 offer only IOC and FOK and uncheck
                    // chase. Rebuilding the list resets the selection to its first entry.
                    if (ComboBoxPriceType.SelectedIndex == 1 || ComboBoxPriceType.SelectedIndex == 2)
                    {
                        ButtonSpinner_Price.IsEnabled = false;
                        ButtonSpinner_PriceFraction.IsEnabled = false;
                        CheckBoxChase.IsChecked = false;

                        ComboBoxOrderType.Items.Clear();
                        ComboBoxOrderType.Items.Add((Func.GetResource("TWAlertOrder.TimeInForceText.k2", "IOC")).ToString());
                        ComboBoxOrderType.Items.Add((Func.GetResource("TWAlertOrder.TimeInForceText.k3", "FOK")).ToString());
                        ComboBoxOrderType.SelectedIndex = 0;
                    }
                    else
                    {
                        // A priced type restores all three time-in-force choices, with ROD first.
                        ButtonSpinner_Price.IsEnabled = true;
                        ButtonSpinner_PriceFraction.IsEnabled = true;

                        ComboBoxOrderType.Items.Clear();
                        ComboBoxOrderType.Items.Add((Func.GetResource("TWAlertOrder.TimeInForceText.k1", "ROD")).ToString());
                        ComboBoxOrderType.Items.Add((Func.GetResource("TWAlertOrder.TimeInForceText.k2", "IOC")).ToString());
                        ComboBoxOrderType.Items.Add((Func.GetResource("TWAlertOrder.TimeInForceText.k3", "FOK")).ToString());
                        ComboBoxOrderType.SelectedIndex = 0;
                    }
                }
                else
                {
                    // Other symbols keep whatever time-in-force list they already have; only the
                    // price inputs and the chase checkbox follow the type.
                    if (ComboBoxPriceType.SelectedIndex == 1 || ComboBoxPriceType.SelectedIndex == 2)
                    {
                        ButtonSpinner_Price.IsEnabled = false;
                        ButtonSpinner_PriceFraction.IsEnabled = false;
                        CheckBoxChase.IsChecked = false;
                    }
                    else
                    {
                        ButtonSpinner_Price.IsEnabled = true;
                        ButtonSpinner_PriceFraction.IsEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.Message + System.Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Reads every Alerts_N section of the alert file. Each section either completes a matching
        /// report already in dict_reportData or becomes a new saved alert. The method then applies
        /// the hidden-report list and marks loading as done.
        /// </summary>
        private void LoadAlertDataFile()
        {
            try
            {
                // Without a main account nothing is read. NeedloadSaveAlertData is set, and
                // bLoadAlertDataFile stays false, so saves keep being ignored.
                if (MainAccount == "")
                {
                    NeedloadSaveAlertData = true;
                    return;
                }

                // General/count is the next free slot number, not the number of live alerts.
                // Removed sections leave gaps; e.g. count 3 with Alerts_1 removed reads Alerts_0
                // and Alerts_2. A missing key yields 0, so nothing is loaded.
                int iCount = GetPrivateProfileInt("General", "count", 0, AlertDataFilePath);
                string Section;
                // One 4096-character buffer is reused for every string read. Each call overwrites
                // it, so each value is copied out with ToString before the next read.
                StringBuilder result = new StringBuilder(4096);

                for (int i = 0; i < iCount; ++i)
                {
                    Section = "Alerts_" + i.ToString();
                    GetPrivateProfileString(Section, "touchsymbol", "", result, 4096, AlertDataFilePath);
                    string TouchSymbol = result.ToString();

                    // A section with no trigger symbol, such as one deleted by
                    // RemoveAlertReportFile, is skipped.
                    if (string.IsNullOrEmpty(TouchSymbol))
                        continue;

                    GetPrivateProfileString(Section, "reportid", "", result, 4096, AlertDataFilePath);
                    string sReportId = result.ToString();
                    GetPrivateProfileString(Section, "symbol", "", result, 4096, AlertDataFilePath);
                    string Symbol = result.ToString();
                    int BuySell = GetPrivateProfileInt(Section, "buysell", 0, AlertDataFilePath);
                    GetPrivateProfileString(Section, "tradedate", "", result, 4096, AlertDataFilePath);
                    string TradeDate = result.ToString();
                    GetPrivateProfileString(Section, "pretradedate", "", result, 4096, AlertDataFilePath);
                    string PreTradeDate = result.ToString();
                    GetPrivateProfileString(Section, "nexttradedate", "", result, 4096, AlertDataFilePath);
                    string NextTradeDate = result.ToString();

                    AlertReportData alertData = null;
                    // A known report ID is merged only when symbol and side also match; otherwise
                    // the section is ignored and no saved alert is created for it.
                    if (dict_reportData.ContainsKey(sReportId))
                    {
                        alertData = dict_reportData[sReportId];
                        if (Symbol == alertData.Symbol && BuySell == alertData.BuySell)
                        {
                            alertData.Section = Section;
                            alertData.TradeDate = TradeDate;
                            alertData.PreTradeDate = PreTradeDate;
                            alertData.NextTradeDate = NextTradeDate;
                            // Trigger details are filled from the file only when the report has no
                            // trigger symbol yet. A report that already has one keeps its own
                            // values and is not registered below.
                            if (string.IsNullOrEmpty(alertData.ContingentSymbol))
                            {
                                GetPrivateProfileString(Section, "touchsymbol", "", result, 4096, AlertDataFilePath);
                                alertData.ContingentSymbol = result.ToString();
                                alertData.ProductName = TCoreAPI.Util.GetSymbolName(alertData.ContingentSymbol);
                                alertData.SetReportExecTypeTextString();
                                alertData.TouchField = GetPrivateProfileInt(Section, "touchfield", 0, AlertDataFilePath);
                                alertData.TouchCondition = GetPrivateProfileInt(Section, "touchcondition", 0, AlertDataFilePath);
                                GetPrivateProfileString(Section, "stopprice", "", result, 4096, AlertDataFilePath);
                                alertData.StopPrice = result.ToString();
                                GetPrivateProfileString(Section, "touchconditiondata", "", result, 4096, AlertDataFilePath);
                                alertData.TouchConditionData = result.ToString();

                                // Report IDs are grouped by trigger symbol. DoSubSymbol runs only
                                // when a list is created for a symbol, not when an ID is added to
                                // an existing list.
                                List<string> TouchSymbol2ReportId = null;
                                if (dict_TouchSymbol2ReportId.ContainsKey(alertData.ContingentSymbol))
                                {
                                    TouchSymbol2ReportId = dict_TouchSymbol2ReportId[alertData.ContingentSymbol];
                                    TouchSymbol2ReportId.Add(alertData.ReportID);
                                }
                                else
                                {
                                    TouchSymbol2ReportId = new List<string>();
                                    TouchSymbol2ReportId.Add(alertData.ReportID);
                                    dict_TouchSymbol2ReportId[alertData.ContingentSymbol] = TouchSymbol2ReportId;
                                    DoSubSymbol(alertData.ContingentSymbol);
                                }
                            }
                        }
                    }
                    else
                    {
                        GetPrivateProfileString(Section, "lastupdated", "", result, 4096, AlertDataFilePath);
                        string lastupdated = result.ToString();
                        GetPrivateProfileString(Section, "account", "", result, 4096, AlertDataFilePath);
                        string Account = result.ToString();
                        GetPrivateProfileString(Section, "brokerid", "", result, 4096, AlertDataFilePath);
                        string BrokerID = result.ToString();
                        int touchfield = GetPrivateProfileInt(Section, "touchfield", 0, AlertDataFilePath);
                        int touchcondition = GetPrivateProfileInt(Section, "touchcondition", 0, AlertDataFilePath);
                        GetPrivateProfileString(Section, "stopprice", "", result, 4096, AlertDataFilePath);
                        string stopprice = result.ToString();
                        int timeinforce = GetPrivateProfileInt(Section, "timeinforce", 0, AlertDataFilePath);
                        int positioneffect = GetPrivateProfileInt(Section, "positioneffect", 0, AlertDataFilePath);
                        int daytrade = GetPrivateProfileInt(Section, "daytrade", 0, AlertDataFilePath);
                        int originalqty = GetPrivateProfileInt(Section, "originalqty", 0, AlertDataFilePath);
                        int orderqty = GetPrivateProfileInt(Section, "orderqty", 0, AlertDataFilePath);
                        GetPrivateProfileString(Section, "orderprice", "", result, 4096, AlertDataFilePath);
                        string orderprice = result.ToString();
                        GetPrivateProfileString(Section, "extcommands", "", result, 4096, AlertDataFilePath);
                        string extcommands = result.ToString();
                        int ordertype = GetPrivateProfileInt(Section, "ordertype", 0, AlertDataFilePath);
                        GetPrivateProfileString(Section, "touchconditiondata", "", result, 4096, AlertDataFilePath);
                        string touchconditiondata = result.ToString();
                        GetPrivateProfileString(Section, "orderdata", "", result, 4096, AlertDataFilePath);
                        string orderdata = result.ToString();
                        GetPrivateProfileString(Section, "pricestring", "", result, 4096, AlertDataFilePath);
                        string pricestring = result.ToString();

                        // The saved alert is built from the file, and the constructor arguments
                        // not kept in the file are passed as empty strings or zeros. The lines
                        // after it set Triggered to 0, leave the active button unchecked and make
                        // both buttons visible.
                        alertData = new AlertReportData(lastupdated, "", BrokerID, Account, sReportId, BuySell, positioneffect, orderqty, 0, stopprice, orderprice, "", "", ordertype, timeinforce, "", "", -2, 0, Symbol, "", originalqty, 0, "", TouchSymbol, daytrade, touchfield, touchcondition, extcommands, pricestring);
                        alertData.SetReportExecTypeTextString();
                        alertData.AlertActiveBtnChecked = false;
                        alertData.ActiveBtnVisible = true;
                        alertData.CancelBtnVisible = true;
                        alertData.TouchConditionData = touchconditiondata;
                        alertData.OrderData = orderdata;
                        alertData.Triggered = 0;
                        alertData.TradeDate = TradeDate;
                        alertData.PreTradeDate = PreTradeDate;
                        alertData.NextTradeDate = NextTradeDate;
                        alertData.Section = Section;

                        // Saved alerts are grouped by trigger symbol in
                        // dict_TouchSymbol2SaveReportData, separately from the report-ID map
                        // above. They follow the same rule of subscribing when a symbol's list is
                        // first created.
                        List<AlertReportData> TouchSymbol2SaveReportData = null;
                        if (dict_TouchSymbol2SaveReportData.ContainsKey(TouchSymbol))
                        {
                            TouchSymbol2SaveReportData = dict_TouchSymbol2SaveReportData[TouchSymbol];
                            TouchSymbol2SaveReportData.Add(alertData);
                        }
                        else
                        {
                            TouchSymbol2SaveReportData = new List<AlertReportData>();
                            TouchSymbol2SaveReportData.Add(alertData);
                            dict_TouchSymbol2SaveReportData[TouchSymbol] = TouchSymbol2SaveReportData;
                            DoSubSymbol(TouchSymbol);
                        }
                    }
                }

                // Hidden reports are applied only after every section has been merged, since
                // LoadHideReport looks reports up in dict_reportData.
                LoadHideReport();

                // The flag is set last, so an exception earlier leaves it false and
                // SaveAlertReportFile keeps returning without writing.
                bLoadAlertDataFile = true;
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { er.Message + System.Environment.NewLine + er.StackTrace });
            }
        }

        /// <summary>
        /// Deletes the alert's section by passing null to WritePrivateProfileSection. General/count
        /// is not lowered, so the slot stays as a gap that LoadAlertDataFile skips. Items without a
        /// Section are left alone.
        /// </summary>
        private void RemoveAlertReportFile(AlertReportData Item)
        {
            if(string.IsNullOrEmpty(Item.Section) == false)
            {
                WritePrivateProfileSection(Item.Section, null, AlertDataFilePath);
            }
        }

        /// <summary>
        /// Writes one alert into its section, allocating a new Alerts_N slot the first time; on
        /// later calls the same keys are overwritten in place.
        /// </summary>
        private void SaveAlertReportFile(AlertReportData Item)
        {
            try
            {
                // Until LoadAlertDataFile has completed and set bLoadAlertDataFile, calls return
                // without touching the file.
                if (!bLoadAlertDataFile)
                    return;

                string sSection;
                if (string.IsNullOrEmpty(Item.Section))
                {
                    // A new item takes the slot number equal to count, and count is incremented;
                    // e.g. count 3 gives Alerts_3 and writes 4. Item.Section is stored so later
                    // saves update the same section.
                    int iCount = GetPrivateProfileInt("General", "count", 0, AlertDataFilePath);
                    sSection = "Alerts_" + iCount.ToString();
                    Item.Section = sSection;
                    iCount = iCount + 1;
                    WritePrivateProfileString("General", "count", iCount.ToString(), AlertDataFilePath);
                }
                else
                {
                    sSection = Item.Section;
                }

                // savedate is the local date of this write in yyyyMMdd form; LoadAlertDataFile
                // does not read it back.
                WritePrivateProfileString(sSection, "savedate", DateTime.Now.ToString("yyyyMMdd"), AlertDataFilePath);
                WritePrivateProfileString(sSection, "lastupdated", Item.Date, AlertDataFilePath);
                WritePrivateProfileString(sSection, "tradedate", Item.TradeDate, AlertDataFilePath);
                WritePrivateProfileString(sSection, "pretradedate", Item.PreTradeDate, AlertDataFilePath);
                WritePrivateProfileString(sSection, "nexttradedate", Item.NextTradeDate, AlertDataFilePath);
                WritePrivateProfileString(sSection, "reportid", Item.ReportID, AlertDataFilePath);
                WritePrivateProfileString(sSection, "account", Item.Account, AlertDataFilePath);
                WritePrivateProfileString(sSection, "brokerid", Item.BrokerID, AlertDataFilePath);
                // The trigger symbol is stored under touchsymbol, the key LoadAlertDataFile reads
                // first to decide whether a section is in use.
                WritePrivateProfileString(sSection, "touchsymbol", Item.ContingentSymbol, AlertDataFilePath);
                WritePrivateProfileString(sSection, "touchfield", Item.TouchField.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "touchcondition", Item.TouchCondition.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "stopprice", Item.StopPrice, AlertDataFilePath);
                WritePrivateProfileString(sSection, "buysell", Item.BuySell.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "timeinforce", Item.TimeInForce.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "positioneffect", Item.PositionEffect.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "daytrade", Item.DayTrade.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "originalqty", Item.OriginalQty.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "orderqty", Item.OrderQty.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "symbol", Item.Symbol, AlertDataFilePath);
                WritePrivateProfileString(sSection, "orderprice", Item.OrderPrice, AlertDataFilePath);
                WritePrivateProfileString(sSection, "extcommands", Item.ExtCommands, AlertDataFilePath);
                WritePrivateProfileString(sSection, "ordertype", Item.OrderType.ToString(), AlertDataFilePath);
                WritePrivateProfileString(sSection, "touchconditiondata", Item.TouchConditionData, AlertDataFilePath);
                WritePrivateProfileString(sSection, "orderdata", Item.OrderData, AlertDataFilePath);
                WritePrivateProfileString(sSection, "pricestring", Item.PriceString, AlertDataFilePath);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rewrites the file from scratch, packing sections from Alerts_0 on; alerts still in
        /// dict_alertData are left out and lose their Section, and each written item's Section
        /// field is set to its new slot.
        /// </summary>
        private void SaveAllAlertReportFile()
        {
            // Deleting the file first drops every old section and the HideReport entry, so both
            // are rewritten below. This method has no try/catch, so IO exceptions propagate to the
            // caller.
            if (File.Exists(AlertDataFilePath) == true)
            {
                File.Delete(AlertDataFilePath);
            }

            int iCount = 0;
            string Section;

            // For example, with three items and the middle one in dict_alertData, the other two
            // become Alerts_0 and Alerts_1, count becomes 2 and the middle item's Section is
            // cleared.
            ObservableCollection<AlertReportData> __AlertReportDatas = AlertReportDatas;
            foreach (AlertReportData Item in __AlertReportDatas)
            {
                if (!dict_alertData.ContainsKey(Item.ReportID))
                {
                    Section = "Alerts_" + iCount.ToString();

                    WritePrivateProfileSection(Section, null, AlertDataFilePath);
                    WritePrivateProfileString(Section, "savedate", DateTime.Now.ToString("yyyyMMdd"), AlertDataFilePath);
                    WritePrivateProfileString(Section, "lastupdated", Item.Date, AlertDataFilePath);
                    WritePrivateProfileString(Section, "tradedate", Item.TradeDate, AlertDataFilePath);
                    WritePrivateProfileString(Section, "pretradedate", Item.PreTradeDate, AlertDataFilePath);
                    WritePrivateProfileString(Section, "nexttradedate", Item.NextTradeDate, AlertDataFilePath);
                    WritePrivateProfileString(Section, "reportid", Item.ReportID, AlertDataFilePath);
                    WritePrivateProfileString(Section, "account", Item.Account, AlertDataFilePath);
                    WritePrivateProfileString(Section, "brokerid", Item.BrokerID, AlertDataFilePath);
                    WritePrivateProfileString(Section, "touchsymbol", Item.ContingentSymbol, AlertDataFilePath);
                    WritePrivateProfileString(Section, "touchfield", Item.TouchField.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "touchcondition", Item.TouchCondition.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "stopprice", Item.StopPrice, AlertDataFilePath);
                    WritePrivateProfileString(Section, "buysell", Item.BuySell.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "timeinforce", Item.TimeInForce.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "positioneffect", Item.PositionEffect.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "daytrade", Item.DayTrade.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "originalqty", Item.OriginalQty.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "orderqty", Item.OrderQty.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "symbol", Item.Symbol, AlertDataFilePath);
                    WritePrivateProfileString(Section, "orderprice", Item.OrderPrice, AlertDataFilePath);
                    WritePrivateProfileString(Section, "extcommands", Item.ExtCommands, AlertDataFilePath);
                    WritePrivateProfileString(Section, "ordertype", Item.OrderType.ToString(), AlertDataFilePath);
                    WritePrivateProfileString(Section, "touchconditiondata", Item.TouchConditionData, AlertDataFilePath);
                    WritePrivateProfileString(Section, "orderdata", Item.OrderData, AlertDataFilePath);
                    WritePrivateProfileString(Section, "pricestring", Item.PriceString, AlertDataFilePath);
                    Item.Section = Section;
                    ++iCount;
                }
                else
                {
                    Item.Section = "";
                }
            }

            // count equals the number of sections written, so the next SaveAlertReportFile appends
            // right after them.
            WritePrivateProfileString("General", "count", iCount.ToString(), AlertDataFilePath);

            // The hidden-report list is written again because the file it was stored in was
            // deleted above.
            SaveHideReport();
        }

        /// <summary>
        /// Reads the HideReport entry, a '|'-separated list of "reportId-value" pairs. Each pair
        /// for a known report is recorded in dict_HideReport, and the report is dropped from the
        /// file and the lists when the value is "0" or equals the report's Date.
        /// </summary>
        private void LoadHideReport()
        {
            // Up to 8192 characters are read; an empty or missing entry ends the method at once.
            StringBuilder result = new StringBuilder(8192);
            GetPrivateProfileString("HideReport", "saveString", "", result, 8192, AlertDataFilePath);
            if(result.ToString() == "")
            {
                return;
            }
            string[] results = result.ToString().Split('|');

            try
            {
                foreach (var Item in results)
                {
                    if (Item == "")
                    {
                        continue;
                    }

                    // The entry is split on every '-', so the key is the text before the first
                    // dash and the value the text up to the second. An entry without a dash makes
                    // key_value[1] throw, and the outer catch ends the loop.
                    string[] key_value = Item.Split('-');
                    // Pairs for reports not in dict_reportData are not recorded here, so
                    // SaveHideReport does not get them from this load.
                    if (dict_reportData.ContainsKey(key_value[0]))
                    {
                        dict_HideReport[key_value[0]] = key_value[1];

                        AlertReportData alertReport = dict_reportData[key_value[0]];
                        // For example, "R1-0|R2-X|" hides R1 whatever its date and hides R2 only
                        // if its Date is "X". Pairs that do not match stay in dict_HideReport and
                        // are saved again.
                        if (alertReport.Date == key_value[1] || key_value[1] == "0")
                        {
                            // The inner catch logs a failed removal and continues with the next
                            // pair.
                            try
                            {
                                RemoveAlertReportFile(alertReport);

                                dict_reportData.Remove(alertReport.ReportID);

                                AlertReportDatas.Remove(alertReport);

                                if (alertReport.Triggered != 1)
                                {
                                    AlertReportTriggeredDatas.Remove(alertReport);
                                }
                            }
                            catch(Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.Message + System.Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Serialises dict_HideReport back to the "key-value|" form LoadHideReport parses, skipping
        /// empty values. An empty map writes an empty string, which the loader treats as nothing to
        /// hide.
        /// </summary>
        private void SaveHideReport()
        {
            StringBuilder result = new StringBuilder();
            try
            {
                foreach (KeyValuePair<string, string> key_value in dict_HideReport)
                {
                    if (key_value.Value != "")
                    {
                        result.Append(key_value.Key + "-" + key_value.Value + "|");
                    }
                }
                WritePrivateProfileString("HideReport", "saveString", result.ToString(), AlertDataFilePath);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { e.Message + System.Environment.NewLine + e.StackTrace });
            }
        }

        private void ComboBoxField_DropDownClosed(object sender, EventArgs e)
        {
            OnComboBoxFieldChange();
        }
        /// <summary>
        /// Shows the numerator box and the "/denominator" label when the trigger symbol's
        /// instrument info gives a denominator above 1. It hides them for fields at indexes above
        /// 2, which only the alert-only list has.
        /// </summary>
        private void OnComboBoxFieldChange()
        {
            try
            {
                // Hiding also clears the numerator, so no fraction text stays behind with a field
                // that has no fraction box.
                if (ComboBoxField.SelectedIndex > 2)
                {
                    TextBoxValueFraction.Text = "";
                    TextBoxValueFraction.Visibility = Visibility.Collapsed;
                    TextBoxValueDeno.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The denominator comes from the first selector's symbol, which is the trigger
                    // symbol, not from the order symbol.
                    TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(FSelectorCtrl1.SelectSymbol);
                    int denominator = 1;
                    // If the text does not parse, TryParse sets denominator to 0, and 0 falls to
                    // the hidden branch just as 1 does.
                    int.TryParse(instrumentInfo.Denominator, out denominator);
                    // For example, Denominator "32" shows both boxes with the label "/32", while
                    // "1" hides them.
                    if (denominator > 1)
                    {
                        TextBoxValueFraction.Visibility = Visibility.Visible;
                        TextBoxValueDeno.Visibility = Visibility.Visible;
                        TextBoxValueDeno.Text = "/" + denominator.ToString();
                    }
                    else
                    {
                        TextBoxValueFraction.Visibility = Visibility.Collapsed;
                        TextBoxValueDeno.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
