/*
 * Handles three events of a two-leg consecutive strategy screen: a report reset from the trade
 * API, an account switch and the add-strategy button. On reset, a background thread reloads every
 * execution report and rebuilds ConditionList2 from the rows in ConditionList1. For each strategy
 * key it keeps the report with the highest start count and the lowest retry count, and it records
 * trigger prices, cumulative quantities and counts in shared dictionaries. It then queues a
 * LoadStrategy job for the worker. The add click validates the form and builds a ConditionRowData
 * and a NOPFutOpt order. It adds the row to ConditionList1, saves it in an INI section, sends it
 * through NewOrder2 and queues a strategy price update. The two handlers share the UserKey1 format
 * "guid_startTimes": the add click writes it and the reset handler splits it back into the GUID
 * key and the start count.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace TWConsecutive
{
    public partial class UserControl1
    {
                /// <summary>
                /// Logs the event and then does all the work on a new thread, so the caller is not
                /// held up by the report queries. Any exception thrown inside that thread is caught
                /// below and passed to WriteLog, so a bad report stops the reload without ending
                /// the process.
                /// </summary>
                private void TradeAPI_OnReportReset()
        {
            SystemLogger(LogStatus.DEBUG, this, new string[1]
            {
        "[TradeAPI_OnReportReset]"
            });
            new Thread((ThreadStart)(() =>
            {
                try
                {
                    // With no trade API the thread exits before clearing anything, so the lists
                    // and dictionaries from the previous load stay as they were.
                    if (TradeAPI == null)
                        return;
                    // Only dict_userkey_report is rebuilt from scratch. The price, start-count,
                    // retry and cumulative-quantity dictionaries keep their older entries and are
                    // merged with the reports read below.
                    dict_userkey_report.Clear();
                    // ConditionList2 is changed only through
                    // Application.Current.Dispatcher.Invoke, which runs the change on the UI
                    // thread and waits for it to finish before the loop goes on.
                    Application.Current.Dispatcher.Invoke((Action)(() => ConditionList2.Clear()));
                    // The flag is set as soon as the list is cleared, before any report below has
                    // been fetched.
                    bDoneLoadReport = true;
                    RPTReports reportFilterClass = new RPTReports();
                    // Fetching with 3 and an empty ID fills reportFilterClass with the report IDs.
                    // The return code is only logged; the loop is driven solely by
                    // reportFilterClass.Count, so an empty result skips straight to queuing
                    // LoadStrategy.
                    int reportData1 = TradeAPI.GetReportData(3, "", reportFilterClass);
                    SystemLogger(LogStatus.DEBUG, this,
                        "[TradeAPI_OnReportReset] ThreadStart reports.Count = " +
                        reportFilterClass.Count.ToString() + " nRet=" + reportData1.ToString());
                    Application.Current.Dispatcher.Invoke((Action)(() => ConditionList2.Clear()));
                    for (int index = 0; index <= reportFilterClass.Count - 1; ++index)
                    {
                        string reportId = reportFilterClass.GetReportID(index);
                        RPTExecutionReport reportData2 = new RPTExecutionReport();
                        // A report counts only when its detail fetch with 0 returns 1 and its
                        // Strategy is exactly "TWConsecutive"; every other report is ignored.
                        if (TradeAPI.GetReportData(0, reportId, reportData2) == 1 &&
                            reportData2.Strategy == "TWConsecutive")
                        {
                            // UserKey1 is split on '_'. Part 0 is the GUID key shared by every
                            // dictionary below and part 1 is the start count. For example, "abc_3"
                            // gives the key "abc" and result2 = 3. If part 1 is not an integer,
                            // result2 stays 0.
                            string[] strArray1 = reportData2.UserKey1.Split('_');
                            int retriesTimes1 = 0;
                            // The retry count comes from the report's "NumberOfRetries" item and
                            // stays 0 when that item is missing or not an integer.
                            int.TryParse(reportData2.GetItemData("NumberOfRetries"), out retriesTimes1);

                            // retriesTimes2 receives, in the TryGetValue below, the lowest retry
                            // count already stored for this key.
                            int retriesTimes2 = 99;
                            int result1 = 0;
                            int result2 = 0;
                            int.TryParse(strArray1[1], out result2);
                            string touchCondition = reportData2.TouchCondition;
                            string str = "";
                            // The trigger price is the last space-separated token of
                            // TouchCondition, taken only when it parses as a decimal. For example,
                            // "X >= 12.5" gives "12.5"; when the token is not numeric, str stays
                            // empty and no price is stored or substituted.
                            string[] strArray2 = touchCondition.Split(' ');
                            decimal result3;
                            if (strArray2.Length != 0 && decimal.TryParse(strArray2[strArray2.Length - 1], out result3))
                                str = strArray2[strArray2.Length - 1];
                            if (!string.IsNullOrEmpty(str))
                            {
                                // When several reports share a key, the price from the last report
                                // processed wins.
                                dict_userkey_price[strArray1[0]] = str;
                                Logger.Debug(this,
                                    "[TradeAPI_OnReportReset] add price UserKey1=" + strArray1[0] + " Price=" + str);
                            }

                            // dict_userkey_Times_0 keeps the highest start count seen per key. The
                            // first report for a key stores its count, and result1 becomes that
                            // count.
                            if (!dict_userkey_Times_0.TryGetValue(strArray1[0], out result1))
                            {
                                dict_userkey_Times_0[strArray1[0]] = result2;
                                result1 = result2;
                            }
                            else if (result2 > result1)
                            {
                                // A newer start count replaces the stored one and drops the stored
                                // retry minimum, so the retries of the new start are tracked from
                                // scratch. result1 keeps the older, lower value here, so the check
                                // at 97 passes for this report.
                                dict_userkey_Times_0[strArray1[0]] = result2;
                                int nRetries;
                                dict_userkey_NumberOfRetries_0.TryRemove(strArray1[0], out nRetries);
                            }

                            // Cumulative quantity is recorded per key and per report ID for every
                            // matching report, whatever its start count. A second report with the
                            // same ID overwrites the earlier quantity.
                            if (!m_dicPositionKeyCumQty.ContainsKey(strArray1[0]))
                                m_dicPositionKeyCumQty[strArray1[0]] =
                                    new ConcurrentDictionary<string, int>();
                            if (!m_dicPositionKeyCumQty[strArray1[0]].ContainsKey(reportData2.ReportID))
                            {
                                m_dicPositionKeyCumQty[strArray1[0]].TryAdd(reportData2.ReportID,
                                    reportData2.CumQty);
                            }
                            else
                            {
                                m_dicPositionKeyCumQty[strArray1[0]][reportData2.ReportID] =
                                    reportData2.CumQty;
                            }

                            // Only a report whose start count is at least the highest stored so
                            // far goes on. Reports are handled in the order the API lists them, so
                            // a report from an older start can be selected before a newer one is
                            // seen and then replaced by it.
                            if (result2 >= result1)
                            {
                                // Keeps the lowest retry count per key. For example, with 3 stored
                                // and this report at 1, the store becomes 1 and retriesTimes2
                                // still holds 3, so the check at 109 passes. A report at 5 against
                                // a stored 3 fails it.
                                if (!dict_userkey_NumberOfRetries_0.TryGetValue(strArray1[0], out retriesTimes2))
                                {
                                    dict_userkey_NumberOfRetries_0[strArray1[0]] = retriesTimes1;
                                    retriesTimes2 = retriesTimes1;
                                }
                                else if (retriesTimes1 < retriesTimes2)
                                {
                                    dict_userkey_NumberOfRetries_0[strArray1[0]] = retriesTimes1;
                                }

                                // A selected report becomes the only entry in the key's report
                                // list, because the list is cleared before the ID is added. The
                                // list therefore ends up holding the last report that passed both
                                // checks.
                                if (retriesTimes1 <= retriesTimes2)
                                {
                                    if (!dict_userkey_report.ContainsKey(strArray1[0]))
                                        dict_userkey_report[strArray1[0]] = new List<string>();
                                    dict_userkey_report[strArray1[0]].Clear();
                                    dict_userkey_report[strArray1[0]].Add(reportData2.ReportID);
                                    Logger.Debug(this,
                                        "[TradeAPI_OnReportReset] UserKey1=" + reportData2.UserKey1 +
                                        " TransactTime=" +
                                        reportData2.TransactTime.ToString() + " ContIOCState=" +
                                        reportData2.GetItemData("ContIOCState") + " NumberOfRetries=" +
                                        reportData2.GetItemData("NumberOfRetries") + " ExecTypeHis=" +
                                        reportData2.GetItemData("ExecTypeHis") + "ReportID=" +
                                        reportData2.ReportID);
                                    string orderId = reportData2.OrderID;
                                    string execTypeText = reportData2.ExecTypeText;
                                    bool isAdded = false;
                                    // The ExecType decides whether a row is shown. Types 8 and 20
                                    // qualify only with an empty OrderID, type 10 only when
                                    // ExecTypeText differs from that one failure text, and types
                                    // 13 and 31 never qualify. Every other type qualifies.
                                    switch (reportData2.ExecType)
                                    {
                                        case 8:
                                            isAdded = string.IsNullOrEmpty(orderId);
                                            break;
                                        case 10:
                                            isAdded = !execTypeText.Equals("Order Failed [can't get price]");
                                            break;
                                        case 13:
                                            isAdded = false;
                                            break;
                                        case 20:
                                            isAdded = string.IsNullOrEmpty(orderId);
                                            break;
                                        case 31:
                                            isAdded = false;
                                            break;
                                        default:
                                            isAdded = true;
                                            break;
                                    }
                                    if (isAdded)
                                    {
                                        UserControl1.ConditionRowData manual;
                                        // The matching row is the first ConditionList1 row whose
                                        // OrderID equals the report's OrderID. Without a match,
                                        // nothing is added to ConditionList2 for this report.
                                        ConditionRowData currentRow = ConditionList1.Where(x => x.OrderID.Equals(orderId)).FirstOrDefault();
                                        if (currentRow != null)
                                        {
                                            try
                                            {
                                                // Replaces the last token of the matched row's
                                                // trigger condition with the report's price, and
                                                // only when the condition has at least two tokens.
                                                // For example, "A >= 10" with price "12" becomes "A
                                                // >= 12". This changes the ConditionList1 row
                                                // itself, and any failure is logged.
                                                if (!string.IsNullOrEmpty(str))
                                                {
                                                    var splitted = currentRow.TriggerCondition.Split(' ').ToList();
                                                    if (splitted.Count() > 1)
                                                    {
                                                        splitted[splitted.Count() - 1] = str;
                                                        currentRow.TriggerCondition = string.Join(" ", splitted.ToArray());
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Exception(this, ex);
                                            }
                                            // Builds a new row from the matched row's fields,
                                            // setting the GUID key and this report's ID. The first
                                            // argument is false, whereas the add click passes
                                            // true.
                                            manual = new UserControl1.ConditionRowData(false,
                                                currentRow.AccountName, currentRow.AccMask, currentRow.SymbolName,
                                                currentRow.OrderData, currentRow.OrderQty, 0, 0,
                                                currentRow.TriggerCondition, "", currentRow.AddTime)
                                            {
                                                UserKey1 = strArray1[0],
                                                ReportID = reportData2.ReportID
                                            };
                                            // Repeats the price substitution on the new row.
                                            // Unlike the step above, any exception here is
                                            // swallowed without a log entry.
                                            if (!string.IsNullOrEmpty(str))
                                            {
                                                try
                                                {
                                                    var splitted = manual.TriggerCondition.Split(' ').ToList();
                                                    if (splitted.Count() > 1)
                                                    {
                                                        splitted[splitted.Count() - 1] = str;
                                                        manual.TriggerCondition = string.Join(" ", splitted.ToArray());
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // The row is added on the UI thread. Because
                                            // ConditionList2 was cleared at the start, it ends up
                                            // with at most one row per selected report.
                                            Application.Current.Dispatcher.Invoke((Action)(() => ConditionList2.Add(manual)));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    Logger.Debug(this, "LoadStrategy TradeAPI_OnReportReset");
                    // The job is queued before the worker is created or resumed, so the worker
                    // finds it waiting. The worker is created and started on the first reset only;
                    // later resets resume the existing one.
                    LoadStrategyQueue.Enqueue("LoadStrategy");
                    if (this.worker_LoadStrategy == null)
                    {
                        this.worker_LoadStrategy = new Worker_LoadStrategy(this);
                        this.worker_LoadStrategy.Start();
                    }
                    else
                        this.worker_LoadStrategy.Resume();
                }
                catch (Exception ex)
                {
                    // The whole exception text is logged under the handler's name.
                    this.WriteLog(string.Format("{0}", ex), true, nameof(TradeAPI_OnReportReset));
                }
            })).Start();
        }

        /// <summary>
        /// Looks up the chosen account mask in dict_AcctData and sets selectedAccount to that
        /// account. An unknown mask logs an error and clears the selection, and an empty mask
        /// clears it without saving. The user setting is written only for a non-empty mask, yet
        /// m_strSelectedAccMask records the mask in every case, even an unknown one.
        /// </summary>
        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            try
            {
                if (!string.IsNullOrEmpty(AccMask))
                {
                    if (dict_AcctData.ContainsKey(AccMask))
                    {
                        TCTradeWrapperAPILib.ADIAccount adiAccount = dict_AcctData[AccMask];
                        if (adiAccount != null)
                        {
                            selectedAccount = adiAccount;
                        }
                        else
                        {
                            selectedAccount = null;
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, "AccountSelector_OnAccountChanged: dict_AcctData not contains key: " + AccMask);
                        selectedAccount = null;
                    }
                    // WriteUserSetting runs after the lookup, whether or not the mask was found.
                    WriteUserSetting();
                }
                else
                {
                    selectedAccount = null;
                }
                m_strSelectedAccMask = AccMask;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing until m_isInit is true. It then checks, in order, the connection, the
        /// account, leg 1, leg 2, the strategy-specific choice, the condition, the price and the
        /// volume. The first failed check shows a resource message, with a built-in default text,
        /// and stops.
        /// </summary>
        private void BtnAddStrategy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!m_isInit)
                    return;
                if (this.TradeAPI == null)
                {
                    string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k01", "無TCore連線")).ToString();
                    this.ShowMessageBox(messageBoxText);
                }
                else
                {
                    if (this.selectedAccount == null)
                    {
                        string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k02", "帳號無法新增")).ToString();
                        this.ShowMessageBox(messageBoxText);
                    }
                    else
                    {
                        // str1 ("BrokerID-Account") becomes the row's account mask and str2
                        // ("Account(AccountName)") its display name. An empty mask is rejected
                        // with the same message as a missing account.
                        string str1 = "";
                        string str2 = "";
                        if (this.selectedAccount != null)
                        {
                            str1 = this.selectedAccount.BrokerID + "-" + this.selectedAccount.Account;
                            str2 = this.selectedAccount.Account + "(" + this.selectedAccount.AccountName + ")";
                        }
                        else
                            str1 = "";
                        if (string.IsNullOrEmpty(str1))
                        {
                            string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k02", "帳號無法新增")).ToString();
                            this.ShowMessageBox(messageBoxText);
                        }
                        else
                        {
                            // Each leg needs a selected strike item carrying a Tag and a non-empty
                            // resolved symbol (m_symbol1 or m_symbol2).
                            if (this.cbStrike1.SelectedItem == null || (this.cbStrike1.SelectedItem as ComboBoxItem).Tag == null || string.IsNullOrEmpty(this.m_symbol1))
                            {
                                string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k03", "商品1無法新增")).ToString();
                                this.ShowMessageBox(messageBoxText);
                            }
                            else
                            {
                                if (this.cbStrike2.SelectedItem == null || (this.cbStrike2.SelectedItem as ComboBoxItem).Tag == null || string.IsNullOrEmpty(this.m_symbol2))
                                {
                                    string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k04", "商品2無法新增")).ToString();
                                    this.ShowMessageBox(messageBoxText);
                                }
                                else
                                {
                                    // Both symbols are appended on every click that gets this far,
                                    // before the checks that follow.
                                    this.list_strategy_symbol.Add(this.m_symbol1);
                                    this.list_strategy_symbol.Add(this.m_symbol2);
                                    // Strategy index 0 needs two strikes whose Content differs,
                                    // and index 1 needs two months whose Content differs. Any
                                    // other index skips this step.
                                    switch (this.cbStrategy.SelectedIndex)
                                    {
                                        case 0:
                                            if (this.cbStrike1.SelectedItem == null || this.cbStrike2.SelectedItem == null)
                                            {
                                                string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k05", "履約價無法新增")).ToString();
                                                this.ShowMessageBox(messageBoxText);
                                                return;
                                            }
                                            if ((this.cbStrike1.SelectedItem as ComboBoxItem).Content as string == (this.cbStrike2.SelectedItem as ComboBoxItem).Content as string)
                                            {
                                                string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k06", "請選不同履約價")).ToString();
                                                this.ShowMessageBox(messageBoxText);
                                                return;
                                            }
                                            break;
                                        case 1:
                                            if (this.cbMonth1.SelectedItem == null || this.cbMonth2.SelectedItem == null)
                                            {
                                                string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k07", "無法新增")).ToString();
                                                this.ShowMessageBox(messageBoxText);
                                                return;
                                            }
                                            if ((this.cbMonth1.SelectedItem as ComboBoxItem).Content as string == (this.cbMonth2.SelectedItem as ComboBoxItem).Content as string)
                                            {
                                                string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k08", "請選不同月份")).ToString();
                                                this.ShowMessageBox(messageBoxText);
                                                return;
                                            }
                                            break;
                                    }
                                    if (this.cbStrategyCondition.Items.Count < 1 || this.cbStrategyCondition.SelectedItem == null)
                                    {
                                        string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k09", "條件無法新增")).ToString();
                                        this.ShowMessageBox(messageBoxText);
                                        return;
                                    }
                                    // The parsed number only validates the price. The raw text of
                                    // tBoxPrice is what goes into the strings and the trade
                                    // conversion below.
                                    float result1 = 0.0f;
                                    if (!float.TryParse(this.tBoxPrice.Text, out result1))
                                    {
                                        string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k10", "價格無法新增")).ToString();
                                        this.ShowMessageBox(messageBoxText);
                                        return;
                                    }
                                    int result2 = 0;
                                    // The volume must be an integer of at least 1.
                                    if (!int.TryParse(this.tBoxVolume.Text, out result2) || result2 < 1)
                                    {
                                        string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k11", "量無法新增")).ToString();
                                        this.ShowMessageBox(messageBoxText);
                                        return;
                                    }
                                    // With the market-price box checked, the volume may be at most
                                    // 10, or at most 5 when isNightTime is set. For example, 8
                                    // lots at market is accepted by day and rejected at night.
                                    if (this.chBoxMarket.IsChecked.Value && (result2 > 10 || (this.isNightTime && result2 > 5)))
                                    {
                                        string messageBoxText = ((object)Func.GetResource("TWConsecutive.MsgBox.k11", "量無法新增")).ToString();
                                        this.ShowMessageBox(messageBoxText);
                                        return;
                                    }
                                    string content1 = (this.cbSymbol.SelectedItem as ComboBoxItem).Content as string;
                                    string content2 = (this.cbStrategy.SelectedItem as ComboBoxItem).Content as string;
                                    // str3 is the trigger condition text: a fixed label, the
                                    // selected condition and the price text. The reset handler
                                    // later replaces its last token, the price, with the price
                                    // taken from a report.
                                    string str3 = "價差／價和 " + (this.cbStrategyCondition.SelectedItem as ComboBoxItem).Content?.ToString() + " " + this.tBoxPrice.Text;
                                    string str4 = this.m_symbol1;
                                    // str5 is a one-line summary of both legs, joined by U+FF0F,
                                    // with time in force and position effect. str6 is a multi-line
                                    // version that uses Util.GetSymbolName when it gives a
                                    // non-blank name and the raw symbol otherwise.
                                    string str5 = str4 + " " + (this.cbBuySell1.SelectedItem as ComboBoxItem).Content?.ToString() + "\uFF0F" + this.m_symbol2 + " " + (this.cbBuySell2.SelectedItem as ComboBoxItem).Content?.ToString() + " " + (this.cbTimeInForce.SelectedItem as ComboBoxItem).Content?.ToString() + " " + (this.cbPositionEffect.SelectedItem as ComboBoxItem).Content?.ToString();
                                    string str6 = (string.IsNullOrWhiteSpace(Util.GetSymbolName(this.m_symbol1).ToString()) ? this.m_symbol1 : Util.GetSymbolName(this.m_symbol1).ToString()) + " " + (this.cbBuySell1.SelectedItem as ComboBoxItem).Content?.ToString() + "\r\n" + ((string.IsNullOrWhiteSpace(Util.GetSymbolName(this.m_symbol2).ToString()) ? this.m_symbol2 : Util.GetSymbolName(this.m_symbol2).ToString()) + " " + (this.cbBuySell2.SelectedItem as ComboBoxItem).Content?.ToString()) + "\r\n" + " " + (this.cbTimeInForce.SelectedItem as ComboBoxItem).Content?.ToString() + " " + (this.cbPositionEffect.SelectedItem as ComboBoxItem).Content?.ToString();
                                    string str7;
                                    string str8;
                                    // A market order shows a market-price label instead of the
                                    // typed price. The one-line text becomes OrderData and the
                                    // multi-line text ShowOrderData.
                                    if (this.chBoxMarket.IsChecked.GetValueOrDefault() == true && this.chBoxMarket.IsChecked.HasValue)
                                    {
                                        str7 = str6 + " 價格:市價";
                                        str8 = str5 + " 價格:市價";
                                    }
                                    else
                                    {
                                        str7 = str6 + " 價格:" + this.tBoxPrice.Text;
                                        str8 = str5 + " 價格:" + this.tBoxPrice.Text;
                                    }
                                    string s = str8 + " 總口數:" + this.tBoxVolume.Text;
                                    string orderData = str7 + " 總口數:" + this.tBoxVolume.Text;
                                    // The row is created as started (true), with the entered
                                    // volume and the trigger text, and with AddTime in UTC.
                                    UserControl1.ConditionRowData rowData = new UserControl1.ConditionRowData(true, str2, str1, content1, s, result2, 0, 0, str3, "", DateTime.UtcNow);
                                    rowData.ShowOrderData = orderData;
                                    string account = this.selectedAccount.Account;
                                    string brokerId = this.selectedAccount.BrokerID;
                                    NOPFutOpt newOrder2ClassP = new NOPFutOpt();
                                    newOrder2ClassP.Consecutive = 2;
                                    // NumberOfRetries is one less than m_iRetriesTime. Sides are
                                    // the combo indexes plus 1, so index 0 sends 1.
                                    newOrder2ClassP.NumberOfRetries = this.m_iRetriesTime - 1;
                                    newOrder2ClassP.Synthetic = 0;
                                    newOrder2ClassP.BrokerID = brokerId;
                                    newOrder2ClassP.Account = account;
                                    newOrder2ClassP.SymbolA = this.m_symbol1;
                                    newOrder2ClassP.SymbolB = this.m_symbol2;
                                    newOrder2ClassP.Side1 = this.cbBuySell1.SelectedIndex + 1;
                                    newOrder2ClassP.Side2 = this.cbBuySell2.SelectedIndex + 1;
                                    newOrder2ClassP.Strategy = nameof(TWConsecutive);
                                    int result3 = 0;
                                    // TimeInForce comes from the Tag of the selected item and
                                    // falls back to 2 when the Tag is not an integer.
                                    newOrder2ClassP.TimeInForce = !int.TryParse((this.cbTimeInForce.SelectedItem as ComboBoxItem).Tag.ToString(), out result3) ? 2 : result3;
                                    // Position-effect index 0 sends 4, index 1 sends 0 and any
                                    // other index sends 1.
                                    if (this.cbPositionEffect.SelectedIndex == 0)
                                        newOrder2ClassP.PositionEffect = 4;
                                    else if (this.cbPositionEffect.SelectedIndex == 1)
                                        newOrder2ClassP.PositionEffect = 0;
                                    else
                                        newOrder2ClassP.PositionEffect = 1;
                                    // Condition index 0 sends 2 and any other index sends 4.
                                    if (this.cbStrategyCondition.SelectedIndex == 0)
                                        newOrder2ClassP.TouchCondition = 2;
                                    else
                                        newOrder2ClassP.TouchCondition = 4;
                                    newOrder2ClassP.TouchField = 0;
                                    // The touch price and the limit price are both converted with
                                    // Util.ConvertToTrade against symbol 1, even though the order
                                    // has two legs.
                                    newOrder2ClassP.TouchPrice = Util.ConvertToTrade(this.m_symbol1, this.tBoxPrice.Text).ToString();
                                    // A market order is sent as OrderType 7 with price "0", and
                                    // any other order as OrderType 2 with the converted price.
                                    if (this.chBoxMarket.IsChecked.GetValueOrDefault() == true && this.chBoxMarket.IsChecked.HasValue)
                                    {
                                        newOrder2ClassP.OrderType = 7;
                                        newOrder2ClassP.Price = "0";
                                    }
                                    else
                                    {
                                        newOrder2ClassP.OrderType = 2;
                                        newOrder2ClassP.Price = Util.ConvertToTrade(this.m_symbol1, this.tBoxPrice.Text).ToString();
                                    }
                                    newOrder2ClassP.OrderQty = result2;
                                    // Each click makes a new GUID. The order's UserKey1 is
                                    // "guid_startTimes" and the row's UserKey1 is the bare GUID.
                                    // For example, with startTimes 0 the order key ends in "_0",
                                    // which the reset handler splits back into the GUID key and
                                    // count 0.
                                    this.guidStrategy = Guid.NewGuid();
                                    newOrder2ClassP.UserKey1 = this.guidStrategy.ToString() + "_" + rowData.startTimes.ToString();
                                    rowData.UserKey1 = this.guidStrategy.ToString();
                                    // NewOrder2 is a comma-joined list of the order fields in a
                                    // fixed order, saved on the row and in the INI file. It leaves
                                    // out NumberOfRetries and UserKey2.
                                    string str9 = newOrder2ClassP.BrokerID + "," + newOrder2ClassP.Account + "," + newOrder2ClassP.SymbolA + "," + newOrder2ClassP.SymbolB + "," + newOrder2ClassP.Price + "," + (object)newOrder2ClassP.Side1 + "," + (object)newOrder2ClassP.Side2 + "," + (object)newOrder2ClassP.TimeInForce + "," + (object)newOrder2ClassP.OrderType + "," + newOrder2ClassP.TouchPrice + "," + (object)newOrder2ClassP.TouchField + "," + (object)newOrder2ClassP.TouchCondition + "," + (object)newOrder2ClassP.OrderQty + "," + (object)newOrder2ClassP.PositionEffect + "," + (object)newOrder2ClassP.Synthetic + "," + (object)newOrder2ClassP.Consecutive + "," + newOrder2ClassP.Strategy + "," + newOrder2ClassP.UserKey1;
                                    rowData.NewOrder2 = str9;
                                    rowData.LoginID = this.selectedAccount.LoginID;
                                    rowData.priceType1 = this.m_nPriceType1;
                                    rowData.priceType2 = this.m_nPriceType2;
                                    rowData.PriceCondition = this.m_nStrategyPriceType;
                                    // The INI section name joins LoginID, BrokerID, Account and
                                    // the GUID. Because each click makes a new GUID, each strategy
                                    // gets its own section.
                                    rowData.Section = rowData.LoginID + "_" + this.selectedAccount.BrokerID + "_" + this.selectedAccount.Account + "_" + rowData.UserKey1;
                                    // The row is added on the UI thread before the order is sent,
                                    // so it stays listed even when NewOrder2 fails; the failure
                                    // then shows only in Memo.
                                    Application.Current.Dispatcher.Invoke((Action)(() => ConditionList1.Add(rowData)));
                                    // Quotes for either leg missing from dictPrice are subscribed
                                    // on a separate thread. The lambda reads m_symbol1 and
                                    // m_symbol2 when it runs, not when it was created.
                                    new Thread((ThreadStart)(() =>
                                    {
                                        if (!this.dictPrice.ContainsKey(this.m_symbol1))
                                            this.DoSubSymbol(this.m_symbol1);
                                        if (this.dictPrice.ContainsKey(this.m_symbol2))
                                            return;
                                        this.DoSubSymbol(this.m_symbol2);
                                    })).Start();
                                    this.SystemLogger(LogStatus.DEBUG, this, "[BtnAddStrategy_Click] 條件清單 Add ●[Market]" + this.tBlockPrice.Text + "=" + this.tBlockPrice.Tag?.ToString() + " " + newOrder2ClassP.UserKey2);
                                    // Each login has its own INI file under the users root.
                                    // LocalDate is written as the local date in yyyyMMdd form,
                                    // while AddTime holds the UTC time from the row.
                                    string iniPath = Prop.AppUsersRootPath + "TWConsecutive_" + rowData.LoginID + ".ini";
                                    IniFileHelper.WriteValue(rowData.Section, "LocalDate", DateTime.Now.ToString("yyyyMMdd"), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "BrokerID", newOrder2ClassP.BrokerID, iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "Account", newOrder2ClassP.Account, iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "StartStatus", rowData.StartStatus.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "AccountName", rowData.AccountName, iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "SymbolName", rowData.SymbolName.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "OrderData", rowData.OrderData.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "OrderQty", rowData.OrderQty.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "CumQty", rowData.CumQty.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "LeaveQty", rowData.LeaveQty.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "TriggerCondition", rowData.TriggerCondition.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "Memo", rowData.Memo.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "NewOrder2", rowData.NewOrder2.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "UserKey1", rowData.UserKey1.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "LoginID", rowData.LoginID.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "ExecType", rowData.ExecType.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "UserStop", rowData.UserStop.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "Trigger", rowData.Trigger.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "StartTimes", rowData.startTimes.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "AddTime", rowData.AddTime.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "SymbolID1", rowData.SymbolID1.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "SymbolID2", rowData.SymbolID2.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "priceType1", rowData.priceType1.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "priceType2", rowData.priceType2.ToString(), iniPath);
                                    IniFileHelper.WriteValue(rowData.Section, "PriceCondition", rowData.PriceCondition.ToString(), iniPath);
                                    // Line breaks in ShowOrderData are turned into commas so the
                                    // value fits on one INI line.
                                    IniFileHelper.WriteValue(rowData.Section, "ShowOrderData", rowData.ShowOrderData.Replace("\r\n", ",").ToString(), iniPath);
                                    // The order is sent only after the INI section is written, so
                                    // Memo is still empty in the file when an error is recorded
                                    // below.
                                    int num1 = this.TradeAPI.NewOrder2(5, newOrder2ClassP);
                                    NOPFutOpt nopFutOpt = newOrder2ClassP;
                                    bool startStatus = rowData.StartStatus;
                                    string msg = "[BtnAddStrategy_Click][NewOrder2] ret=" + num1.ToString() + " ●[BrokerID]" + nopFutOpt.BrokerID + " ●[Account]" + nopFutOpt.Account + " ●[SymbolA]" + nopFutOpt.SymbolA + " ●[SymbolB]" + nopFutOpt.SymbolB + " ●[Price]" + nopFutOpt.Price + " ●[Side1]" + (object)nopFutOpt.Side1 + " ●[Side2]" + (object)nopFutOpt.Side2 + " ●[TimeInForce]" + (object)nopFutOpt.TimeInForce + " ●[OrderType]" + (object)nopFutOpt.OrderType + " ●[TouchPrice]" + nopFutOpt.TouchPrice + " ●[TouchField]" + (object)nopFutOpt.TouchField + " ●[TouchCondition]" + (object)nopFutOpt.TouchCondition + " ●[OrderQty]" + (object)nopFutOpt.OrderQty + " ●[PositionEffect]" + (object)nopFutOpt.PositionEffect + " ●[Synthetic]" + (object)nopFutOpt.Synthetic + " ●[Consecutive]" + (object)nopFutOpt.Consecutive + " ●[NumberOfRetries]" + (object)nopFutOpt.NumberOfRetries + " ●[Strategy]" + nopFutOpt.Strategy + " ●[UserKey1]" + nopFutOpt.UserKey1 + " ●[UserKey2]" + nopFutOpt.UserKey2 + " ●[Market]" + this.tBlockPrice.Text + "=" + this.tBlockPrice.Tag?.ToString() + " StartStatus=" + startStatus.ToString();
                                    this.SystemLogger(LogStatus.DEBUG, this, msg);
                                    // A negative return code only fills Memo with the error text
                                    // from Util.GetNewOrderErrorMsg and the code, for example
                                    // "text(-3)". The row and its INI section are kept.
                                    if (num1 < 0)
                                    {
                                        string newOrderErrorMsg = Util.GetNewOrderErrorMsg(num1);
                                        rowData.Memo = newOrderErrorMsg + "(" + num1.ToString() + ")";
                                        this.SystemLogger(LogStatus.DEBUG, this, "[BtnAddStrategy_Click][New Order] ret=" + num1.ToString() + " error message=" + newOrderErrorMsg);
                                    }
                                    // The counter is raised and the job queued before the widget
                                    // is started or resumed. The widget is created on the first
                                    // add only and resumed on later adds.
                                    ++this.m_nUpdateStrategyPrice;
                                    WidgetUpdateStrategyPriceQueue.Enqueue("UpdateStrategyPrice");
                                    if (this.widget_UpdateStrategyPrice == null)
                                    {
                                        this.widget_UpdateStrategyPrice = new Widget_UpdateStrategyPrice(this);
                                        this.widget_UpdateStrategyPrice.Start();
                                        return;
                                    }
                                    this.widget_UpdateStrategyPrice.Resume();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the click, including one from a combo box with no selected
                // item, is logged under the handler's name and ends the click.
                this.WriteLog(string.Format("{0}", ex), true, nameof(BtnAddStrategy_Click));
            }
        }
    }

}
