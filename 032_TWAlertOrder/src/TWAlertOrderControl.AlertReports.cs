/*
 * Turns trade execution reports and quote alerts into AlertReportData rows, keeps them in step
 * with the trading back ends, and handles the row buttons. SetAlertReport either updates
 * dict_reportData (keyed by ReportID) at once, or buffers a snapshot that a background widget
 * merges later through doUpdateAlertReport and UpdateAlertReport. Rows appear through the bound
 * collections AlertReportDatas and AlertReportTriggeredDatas, which are changed on the UI
 * dispatcher. Rows are persisted with SaveAlertReportFile and dropped with RemoveAlertReportFile,
 * while dict_HideReport records which reports the user has hidden. The click handlers act
 * according to whether an id is in dict_reportData, dict_alertData or dict_SaveData, and
 * SetAlertData and ReloadAlertData pull quote alerts from TradeAdvAPI.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeAdvAPILib;
using TCTradeWrapperAPILib;

namespace TWAlertOrder
{
    /// <summary>
    /// TWAlertOrderControl.xaml 的互動邏輯
    /// </summary>
    public partial class TWAlertOrderControl : UserControl, IDisposable
    {
        /// <summary>
        /// Builds or refreshes the row for one execution report. With useDispatcher true, a fresh
        /// snapshot always goes to listAlertReportDataBuffer and the merge happens later in
        /// UpdateAlertReport. With it false, a known ReportID is updated in place and an unknown
        /// one is registered and added to the lists. Before either path runs, reports the user has
        /// hidden are dropped here and their rows removed.
        /// </summary>
        void SetAlertReport(RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle)
        {
            AlertReportData reportData = null;

            try
            {
                string date = "";
                string time = "";
                // A zero TransactDate gives a date of "-", and only the time is converted. For
                // example, TransactTime 93015 splits into 9, 30 and 15, giving "09:30:15".
                if (report.TransactDate == 0)
                {
                    try
                    {
                        date = "-";
                        time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        // The time-only string parses onto today's date and is read as UTC, so
                        // "09:30:15" becomes "17:30:15" on a machine at UTC+8.
                        time = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        // If parsing fails the row keeps date "-" and gets an empty time.
                        time = "";
                    }
                }
                else
                {
                    date = report.TransactDate.ToString();
                    try
                    {
                        // An eight-or-more-digit yyyyMMdd value is reshaped to yyyy/MM/dd. Shorter
                        // values stay as the raw number.
                        if (date.Length >= 8)
                        {
                            date = date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
                        }
                        time = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        // Only a reshaped ten-character date is joined with the time and converted
                        // from UTC to local. That conversion can move the date to the neighbouring
                        // day. Otherwise the time stays in its UTC form.
                        if (date.Length == 10)
                        {
                            DateTime dt = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                            DateTime dt_local = dt.ToLocalTime();
                            date = dt_local.ToString("yyyy/MM/dd");
                            time = dt_local.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                        // On a parse failure the date may already be reshaped, but the time is
                        // cleared.
                        time = "";
                    }
                }
                // dict_HideReport maps a ReportID to the date it was hidden on. A report whose
                // date matches is hidden. A non-error report with a different date (including
                // CancelReport's "" and "0" markers, which no computed date equals) records its
                // own date, persists it and is hidden too. Error reports with a different stored
                // date fall through and are processed normally.
                if (dict_HideReport.ContainsKey(report.ReportID))
                {
                    bool hide = false;
                    if (dict_HideReport[report.ReportID] == date)
                    {
                        hide = true;
                    }
                    else if (report.ExecType != (int)TCTradeExecTypeEnum.tcetError)
                    {
                        dict_HideReport[report.ReportID] = date;
                        hide = true;
                        SaveHideReport();
                    }
                    if (hide)
                    {
                        // Hiding removes the cached row, its file and the dictionary entry. The
                        // bound list is changed through the dispatcher because this may run off
                        // the UI thread.
                        if (dict_reportData.ContainsKey(report.ReportID))
                        {
                            AlertReportData Data = dict_reportData[report.ReportID];
                            RemoveAlertReportFile(Data);
                            dict_reportData.Remove(report.ReportID);
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    AlertReportDatas.Remove(Data);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        // Returning here keeps a hidden report out of both the buffer and the
                        // direct update.
                        return;
                    }
                }

                int touchField = 0;
                // A missing or non-numeric item leaves the value at 0, because TryParse writes 0
                // on failure.
                int.TryParse(report.GetItemData("TouchField"), out touchField);
                int touchCondition = 0;
                int.TryParse(report.GetItemData("TouchCondition"), out touchCondition);
                long price = long.MinValue;
                long.TryParse(report.GetItemData("TouchPrice"), out price);
                // The touch price is formatted with the contingent symbol's display rules, while
                // the order price below uses the order symbol.
                string StopPrice = price == long.MinValue ? "" : Util.ConvertToDisplay(report.GetItemData("ContingentSymbol"), price);
                // Negative quantities are clamped to 0 for display, and the same is done for
                // CumQty and OriginalQty further down.
                int OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                string ExtCommands = report.GetItemData("ExtCommands");
                string Price = report.Price == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.Price);

                reportData = null;
                bool updated = false;
                // The in-place update only happens on the direct path. An error report then
                // changes only ErrorCode and ExecTypeText, so the last good price and quantity
                // stay visible, and it is not saved to file. Any other report overwrites every
                // mutable field and re-saves the file.
                if (!useDispatcher && dict_reportData.ContainsKey(report.ReportID))
                {
                    updated = true;
                    reportData = dict_reportData[report.ReportID];
                    if (report.ExecType == (int)TCTradeExecTypeEnum.tcetError)
                    {
                        reportData.ErrorCode = report.ErrorCode;
                        reportData.ExecTypeText = report.ExecTypeText;
                    }
                    else
                    {
                        reportData.Date = date;
                        reportData.Time = time;
                        reportData.TouchField = touchField;
                        reportData.TouchCondition = touchCondition;
                        reportData.StopPrice = StopPrice;
                        reportData.OrderType = report.OrderType;
                        reportData.OrderQty = OrderQty;
                        reportData.ExtCommands = report.GetItemData("ExtCommands");
                        reportData.OrderPrice = Price;
                        reportData.PositionEffect = report.PositionEffect;
                        reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                        reportData.LeavesQty = report.LeavesQty;
                        reportData.ExecType = report.ExecType;
                        reportData.ErrorCode = report.ErrorCode;
                        reportData.ExecTypeText = report.ExecTypeText;
                        SaveAlertReportFile(reportData);
                    }
                }
                else
                {
                    // A new object is built for an unknown ReportID on the direct path and for
                    // every report on the buffered path. UpdateAlertReport later folds buffered
                    // snapshots into an existing row by ReportID.
                    reportData = new AlertReportData(
                            date,         //Date
                            time,         //Time
                            report.BrokerID,         //BrokerID
                            report.Account,        //Account
                            report.ReportID,         //ReportID
                            report.Side,      //BuySell
                            report.PositionEffect, //PositionEffect
                            OrderQty,       //OrderQty
                            report.CumQty < 0 ? 0 : report.CumQty,      //CumQty
                            StopPrice,         //StopPrice
                            Price,      //OrderPrice
                            report.ExecTypeText,  //ExecType
                            report.UserKey1,       //UserKey1
                            report.OrderType,    //OrderType
                            report.TimeInForce,   //TimeInForce
                            report.OrderID,        //OrderID
                            report.GetItemData("ItsOdSeq"),     //OrderSeq
                            report.ExecType,      //ExecTypeValue
                            report.LeavesQty,      //LeavesQty
                            report.Symbol,         //Symbol
                            report.TouchCondition, //TouchCondition
                            report.OriginalQty < 0 ? 0 : report.OriginalQty,     //OriginalQty
                            report.ErrorCode,        //ErrorCode
                            report.UserKey2,       //UserKey2
                            report.GetItemData("ContingentSymbol"), //ContingentSymbol
                            report.DayTrade,        //DayTrade
                            touchField,         //TouchField
                            touchCondition,      //TouchCondition
                            report.GetItemData("ExtCommands"),     //ExtCommands
                            report.GetItemData("PriceString")      //PriceString
                            );
                }

                // Button states and the status text are derived from the fields just set, so they
                // are recomputed before the row is buffered or shown.
                reportData.SetBtnEnable();
                reportData.SetReportExecTypeTextString();

                // The buffered path only signals the widget while isLoaded2 is set and this layout
                // is in dictVisibleLayout. Otherwise snapshots wait in the buffer until a later
                // report finds the control visible.
                if (useDispatcher)
                {
                    lock (listAlertReportDataBuffer)
                    {
                        listAlertReportDataBuffer.Add(reportData);
                    }
                    if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        // The queued string is only a wake-up signal, and doUpdateAlertReport
                        // drains all of them before a single merge.
                        WidgetUpdateAlertReportQueue.Enqueue("Update");
                        // The widget is created and started once, and later reports only resume
                        // it.
                        if (widget_UpdateAlertReport == null)
                        {
                            widget_UpdateAlertReport = new Widget_UpdateAlertReport(this);
                            widget_UpdateAlertReport.Start();
                        }
                        else
                        {
                            widget_UpdateAlertReport.Resume();
                        }
                    }
                }
                else if (!updated)
                {
                    try
                    {
                        // A row that has a contingent symbol and is not yet triggered is indexed
                        // by that symbol. DoSubSymbol is called only when the symbol first enters
                        // dict_TouchSymbol2ReportId, and later rows for it are just appended to
                        // its list.
                        if (!string.IsNullOrEmpty(reportData.ContingentSymbol) && reportData.Triggered != 1)
                        {
                            List<string> listReportId = null;
                            if (dict_TouchSymbol2ReportId.ContainsKey(reportData.ContingentSymbol))
                            {
                                listReportId = dict_TouchSymbol2ReportId[reportData.ContingentSymbol];
                                listReportId.Add(reportData.ReportID);
                            }
                            else
                            {
                                listReportId = new List<string>();
                                listReportId.Add(reportData.ReportID);
                                dict_TouchSymbol2ReportId[reportData.ContingentSymbol] = listReportId;
                                DoSubSymbol(reportData.ContingentSymbol);
                            }
                        }
                        // The dictionary entry is set at once so that the next report for this
                        // ReportID takes the update path, even before the dispatcher has added the
                        // row. The Contains checks stop a queued add from duplicating a row that
                        // is already in either list.
                        dict_reportData[report.ReportID] = reportData;
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (!AlertReportDatas.Contains(reportData))
                                {
                                    AlertReportDatas.Add(reportData);
                                }
                                if (!AlertReportTriggeredDatas.Contains(reportData))
                                {
                                    AlertReportTriggeredDatas.Add(reportData);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        // The file is written on the calling thread without waiting for the UI
                        // add.
                        SaveAlertReportFile(reportData);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Callback run by the update widget. The 500 ms sleep lets a burst of reports collect; for
        /// example, 20 reports arriving within that time leave 20 "Update" signals, which are all
        /// drained before one UpdateAlertReport call handles the whole buffer.
        /// </summary>
        public void doUpdateAlertReport(object state)
        {
            try
            {
                Thread.Sleep(500);
                if (WidgetUpdateAlertReportQueue.Count > 0)
                {
                    string _key;
                    while (WidgetUpdateAlertReportQueue.TryDequeue(out _key)) { }
                    UpdateAlertReport();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges buffered snapshots into dict_reportData by ReportID and adds new rows to the top
        /// of both lists.
        /// </summary>
        void UpdateAlertReport()
        {
            try
            {
                // bAlertReportUpdating keeps overlapping calls out of the merge. If an exception
                // escapes the loop, the catch below resets the flag so later merges still run.
                if (!bAlertReportUpdating && listAlertReportDataBuffer.Count() > 0)
                {
                    bAlertReportUpdating = true;
                    // The pending reports are taken and the buffer emptied under its lock, so
                    // reports appended by SetAlertReport meanwhile wait for the next merge.
                    List<AlertReportData> listBuffer;
                    lock (listAlertReportDataBuffer)
                    {
                        listBuffer = new List<AlertReportData>(listAlertReportDataBuffer);
                        listAlertReportDataBuffer.Clear();
                    }
                    for (int i = 0; i < listBuffer.Count; i++)
                    {
                        AlertReportData reportData = null;
                        AlertReportData tempData = listBuffer[i];
                        // For a known ReportID the snapshot's values are copied onto the existing
                        // row object, so bindings that point to that object keep working. An error
                        // snapshot copies only the error fields, as the direct path does.
                        if (dict_reportData.ContainsKey(tempData.ReportID))
                        {
                            reportData = dict_reportData[tempData.ReportID];
                            if (tempData.ExecType == (int)TCTradeExecTypeEnum.tcetError)
                            {
                                reportData.ErrorCode = tempData.ErrorCode;
                                reportData.ExecTypeText = tempData.ExecTypeText;
                            }
                            else
                            {
                                reportData.Date = tempData.Date;
                                reportData.Time = tempData.Time;
                                reportData.TouchField = tempData.TouchField;
                                reportData.TouchCondition = tempData.TouchCondition;
                                reportData.StopPrice = tempData.StopPrice;
                                reportData.OrderType = tempData.OrderType;
                                reportData.OrderPrice = tempData.OrderPrice;
                                reportData.OrderQty = tempData.OrderQty;
                                reportData.ExtCommands = tempData.ExtCommands;
                                reportData.OrderPrice = tempData.OrderPrice;
                                reportData.PositionEffect = tempData.PositionEffect;
                                reportData.CumQty = tempData.CumQty;
                                reportData.LeavesQty = tempData.LeavesQty;
                                reportData.ExecType = tempData.ExecType;
                                reportData.ErrorCode = tempData.ErrorCode;
                                reportData.ExecTypeText = tempData.ExecTypeText;
                                reportData.SetBtnEnable();
                                reportData.SetReportExecTypeTextString();
                            }
                        }
                        else
                        {
                            reportData = tempData;
                            if (reportData.ExecType == (int)TCTradeExecTypeEnum.tcetError)
                            {
                                // An error snapshot for an unknown ReportID gets no row, no
                                // dictionary entry and no file, because continue also skips
                                // SaveAlertReportFile.
                                continue;
                            }
                            dict_reportData[reportData.ReportID] = reportData;
                            // Invoke blocks this worker until both lists hold the row. Inserting
                            // at index 0 puts the newest reports first.
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                if (!AlertReportDatas.Contains(reportData))
                                {
                                    AlertReportDatas.Insert(0, reportData);
                                }
                                if (!AlertReportTriggeredDatas.Contains(reportData))
                                {
                                    AlertReportTriggeredDatas.Insert(0, reportData);
                                }
                            }));

                            // Index the row by contingent symbol and subscribe to the symbol on
                            // its first use, as SetAlertReport does.
                            if (!string.IsNullOrEmpty(reportData.ContingentSymbol))
                            {
                                List<string> listReportId = null;
                                if (dict_TouchSymbol2ReportId.ContainsKey(reportData.ContingentSymbol))
                                {
                                    listReportId = dict_TouchSymbol2ReportId[reportData.ContingentSymbol];
                                    listReportId.Add(reportData.ReportID);
                                }
                                else
                                {
                                    listReportId = new List<string>();
                                    listReportId.Add(reportData.ReportID);
                                    dict_TouchSymbol2ReportId[reportData.ContingentSymbol] = listReportId;
                                    DoSubSymbol(reportData.ContingentSymbol);
                                }
                            }
                        }
                        // Both merged and new rows are re-saved here, including known rows that
                        // only received error fields.
                        SaveAlertReportFile(reportData);
                    }
                    bAlertReportUpdating = false;
                }
            }
            catch (Exception ex)
            {
                bAlertReportUpdating = false;
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The checkbox Tag carries the id. The id is looked up in dict_reportData, then
        /// dict_alertData, then dict_SaveData, and the first match decides the action. A sender
        /// that is not a CheckBox, or has no Tag, throws and is logged by the outer catch.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This message is sent before the lookup, so it goes out even when the id is found
                // in no dictionary.
                Func.SendMessage(this, MessageType.Normal, "StartCheckBox", "DockTrader_WidgetStatistics");
                CheckBox cbx = sender as CheckBox;
                string reportId = cbx.Tag.ToString();
                if (dict_reportData.ContainsKey(reportId))
                {
                    // A checked box is sent as action 1 and an unchecked one as 2. Any result
                    // other than 1 is only logged, and the checkbox state is not rolled back.
                    int action = cbx.IsChecked == true ? 1 : 2;
                    int result = TradeAPI.ChangeOrderAction(reportId, action);
                    if (result != 1)
                    {
                        Func.SystemLogger(LogStatus.Normal, this, "[TradeAPI.ChangeOrderAction Fail] nRet =" + result.ToString());
                    }
                }
                else if (dict_alertData.ContainsKey(reportId))
                {
                    AlertReportData alertData = dict_alertData[reportId];
                    string status = cbx.IsChecked == true ? "1" : "0";
                    // Produces compact JSON such as
                    // {"Command":"Update","Symbol":"...","Status":"1","AlertID":"...","TouchTime":""},
                    // with Status "1" for checked and "0" for unchecked.
                    string sTag = new JObject()
                    {
                        ["Command"] = "Update",
                        ["Symbol"] = alertData.ContingentSymbol,
                        ["Status"] = status,
                        ["AlertID"] = reportId,
                        ["TouchTime"] = "",
                    }.ToString(Formatting.None);
                    TradeAdvAPI.SetQuoteAlert(sTag);
                }
                else if (dict_SaveData.ContainsKey(reportId))
                {
                    // A saved strategy row is turned into a new synthetic order, sent for every
                    // account of its group, and then removed from the saved data, its file and
                    // both lists.
                    AlertReportData reportData = dict_SaveData[reportId];
                    var TradeOrder = new NOPFutOpt();
                    TradeOrder.Symbol = reportData.Symbol;
                    // The order type is chosen in this order: an exact ExtCommands match; a market
                    // or stop order type; OrderData containing the localized TWAlertOrder.k22
                    // text, in which case PriceString is passed through unconverted; and otherwise
                    // a limit price converted from the display price.
                    if (reportData.ExtCommands == "SyntheticOrderType=25")
                    {
                        TradeOrder.OrderType = 7;
                        TradeOrder.ExtCommands = reportData.ExtCommands;
                        TradeOrder.Price = "0";
                    }
                    else if (reportData.OrderType == (int)TCTradeOrderTypeEnum.totMarket || reportData.OrderType == (int)TCTradeOrderTypeEnum.totStop)
                    {
                        TradeOrder.OrderType = 7; //市價
                        TradeOrder.Price = "0";
                    }
                    else if (reportData.OrderData.IndexOf(((string)Func.GetResource("TWAlertOrder.k22", "行情成交價追")).ToString()) > -1)
                    {
                        TradeOrder.OrderType = 8;
                        TradeOrder.Price = reportData.PriceString;
                    }
                    else
                    {
                        TradeOrder.OrderType = 8; //限價
                        // The sign is removed before conversion and put back afterwards. For
                        // example, "-15" converts "15" and negates the result.
                        long price = Util.ConvertToTrade(reportData.Symbol, reportData.OrderPrice.Replace("-", ""));
                        if (reportData.OrderPrice.Contains("-"))
                        {
                            price *= -1;
                        }
                        TradeOrder.Price = price.ToString();
                    }
                    TradeOrder.Side = reportData.BuySell;
                    TradeOrder.TimeInForce = reportData.TimeInForce;
                    TradeOrder.ContingentSymbol = reportData.ContingentSymbol;
                    // The touch price is converted with the contingent symbol's rules, not the
                    // order symbol's.
                    long stop_price = Util.ConvertToTrade(reportData.ContingentSymbol, reportData.StopPrice.Replace("-", ""));
                    // The touch price's sign follows StopPrice, the same way the order price sign
                    // follows OrderPrice above.
                    if (reportData.StopPrice.Contains("-"))
                    {
                        stop_price *= -1;
                    }
                    TradeOrder.TouchPrice = stop_price.ToString();
                    TradeOrder.TouchField = reportData.TouchField;
                    TradeOrder.TouchCondition = reportData.TouchCondition;
                    // OrderQty is clamped to 0 when the row is built, and this falls back to
                    // OriginalQty in that case.
                    TradeOrder.OrderQty = reportData.OrderQty > 0 ? reportData.OrderQty : reportData.OriginalQty;
                    TradeOrder.PositionEffect = reportData.PositionEffect;
                    TradeOrder.DayTrade = reportData.DayTrade;
                    TradeOrder.Synthetic = 1;
                    TradeOrder.UserKey1 = Member.MemberID;
                    // UserKey2 joins the order text, contingent symbol and touch condition text
                    // with "@".
                    TradeOrder.UserKey2 = "TWAlertOrder PlaceOrder " + reportData.OrderData + "@" + reportData.ContingentSymbol + "@" + reportData.TouchConditionData;
                    TradeOrder.UserKey3 = "TWAlertOrder";
                    TradeOrder.Strategy = "TWAlertOrder";

                    List<string> listBrokerID = new List<string>();
                    List<string> listAccount = new List<string>();
                    List<int> listMultiple = new List<int>();
                    // A grouped account is keyed "BrokerID-Account". Each detail is
                    // colon-separated, with the broker first, the account second and the quantity
                    // multiple fourth. A detail with fewer than four fields throws while the lists
                    // are built, so no order is sent and the saved row stays.
                    if (accountGroupDetail.ContainsKey(reportData.BrokerID + "-" + reportData.Account))
                    {
                        foreach (string detail in accountGroupDetail[reportData.BrokerID + "-" + reportData.Account])
                        {
                            string[] vals = detail.Split(':');
                            string sBrokerID = vals[0];
                            string sAccount = vals[1];
                            int nMultiple = 1;
                            int.TryParse(vals[3], out nMultiple);
                            listBrokerID.Add(sBrokerID);
                            listAccount.Add(sAccount);
                            listMultiple.Add(nMultiple);
                        }
                    }
                    else
                    {
                        listBrokerID.Add(reportData.BrokerID);
                        listAccount.Add(reportData.Account);
                        listMultiple.Add(1);
                    }
                    // The base quantity is captured before the loop because TradeOrder.OrderQty is
                    // overwritten for each account. For example, 2 lots with multiples 1 and 3
                    // send 2 and 6.
                    int nLots = TradeOrder.OrderQty;
                    for (int i = 0; i < listBrokerID.Count; i++)
                    {
                        TradeOrder.BrokerID = listBrokerID[i];
                        TradeOrder.Account = listAccount[i];
                        TradeOrder.OrderQty = nLots * listMultiple[i];
                        int ret = TradeAPI.NewOrder2((int)TCTradeOrderCategoryEnum.tcocGeneral, TradeOrder);
                        Func.SystemLogger(LogStatus.Normal, "", "[TWAlertOrder NewOrder] ret=" + ret.ToString() + " ●[BrokerID]" + TradeOrder.BrokerID.ToString() + " ●[Symbol]" + TradeOrder.Symbol.ToString() + " ●[Account]" + TradeOrder.Account.ToString() + " ●[OrderQty]" + TradeOrder.OrderQty.ToString() + " ●[UserKey1]" + TradeOrder.UserKey1.ToString() + " ●[UserKey3]" + TradeOrder.UserKey3.ToString() + " ●[Side]" + TradeOrder.Side.ToString() + " ●[OrderType]" + TradeOrder.OrderType.ToString() + " ●[PositionEffect]" + TradeOrder.PositionEffect.ToString() + " ●[TimeInForce]" + TradeOrder.TimeInForce.ToString() + " ●[Price]" + TradeOrder.Price.ToString() + " ●[TouchPrice]" + TradeOrder.TouchPrice.ToString() + " ●[TouchField]" + TradeOrder.TouchField.ToString() + " ●[TouchCondition]" + TradeOrder.TouchCondition.ToString() + " ●[Synthetic]" + TradeOrder.Synthetic.ToString() + " ●[ContingentSymbol]" + TradeOrder.ContingentSymbol.ToString() + " ●[DayTrade]" + TradeOrder.DayTrade.ToString());
                        // A negative return pops that account's error message, and the loop goes
                        // on to the remaining accounts.
                        if (ret < 0)
                        {
                            string sMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(LogStatus.Normal, "", "警示啟動讀檔的策略 ret=" + ret.ToString() + " error message=" + sMsg);
                            PopErrorMsg(sMsg);
                        }
                    }
                    //移除working file
                    try
                    {
                        // The saved row is removed after the loop whatever each order returned.
                        // The lists are changed directly because click handlers run on the UI
                        // thread.
                        dict_SaveData.Remove(reportId);
                        RemoveAlertReportFile(reportData);
                        AlertReportDatas.Remove(reportData);
                        AlertReportTriggeredDatas.Remove(reportData);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The button Tag carries the id, and cancelling from the row also asks for it to be
        /// hidden.
        /// </summary>
        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            string reportId = (sender as Button).Tag.ToString();
            CancelReport(reportId, true);
        }

        /// <summary>
        /// Cancels or deletes whatever the id refers to. It returns false on a cancel error, when
        /// TradeAPI is null, when the id is unknown, or when an exception occurs, and true
        /// otherwise. An order with no leaves quantity and HideReport false is left untouched but
        /// still returns true.
        /// </summary>
        bool CancelReport(string reportID, bool HideReport = false)
        {
            try
            {
                if (dict_reportData.ContainsKey(reportID))
                {
                    int ret = 0;
                    if (TradeAPI != null)
                    {
                        if (dict_reportData[reportID].LeavesQty > 0)
                        {
                            // Only orders with quantity left are cancelled. The matching report
                            // stays on screen until SetAlertReport processes the next report for
                            // it.
                            ret = TradeAPI.CancelOrder(reportID, "");
                            Func.SystemLogger(LogStatus.Normal, this, "[CancelReport] reportID=" + reportID + " return=" + ret.ToString());
                            if (ret < 0)
                            {
                                // Error texts are resource keys built from the return code, for
                                // example ret -3 looks up "CancelOrder.k-3". Nothing pops up when
                                // no text is defined.
                                string msg = ((string)Func.GetResource("CancelOrder.k" + ret.ToString(), "")).ToString();
                                if (msg != "")
                                {
                                    PopErrorMsg(msg);
                                }
                                return false;
                            }
                            else if (HideReport)
                            {
                                // The "" marker is not persisted here. The next non-error report
                                // for this id replaces it with its own date, persists it and hides
                                // the row.
                                dict_HideReport[reportID] = "";
                            }
                        }
                        else if (HideReport)
                        {
                            // A finished order is hidden at once: the "0" marker is persisted, and
                            // the row, file and entry are removed immediately.
                            dict_HideReport[reportID] = "0";
                            SaveHideReport();
                            if (HideReport && dict_reportData.ContainsKey(reportID))
                            {
                                AlertReportData Data = dict_reportData[reportID];
                                RemoveAlertReportFile(Data);
                                dict_reportData.Remove(reportID);
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        AlertReportDatas.Remove(Data);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Normal, this, "[CancelReport] no TradeAPI");
                        return false;
                    }
                }
                else if (dict_alertData.ContainsKey(reportID))
                {
                    AlertReportData alertData = dict_alertData[reportID];
                    // Sends a Del command with Status "-1". The row is not removed here;
                    // SetAlertData removes an existing alert's row when it reads Status "-1" for
                    // it.
                    string sTag = new JObject()
                    {
                        ["Command"] = "Del",
                        ["Symbol"] = alertData.ContingentSymbol,
                        ["Status"] = "-1",
                        ["AlertID"] = reportID,
                    }.ToString(Formatting.None);
                    TradeAdvAPI.SetQuoteAlert(sTag);
                }
                else
                {
                    if (dict_SaveData.ContainsKey(reportID))
                    {
                        try
                        {
                            AlertReportData reportData = dict_SaveData[reportID];
                            // A saved strategy row has no back end to notify, so only its file,
                            // entry and rows are dropped.
                            RemoveAlertReportFile(reportData);
                            dict_SaveData.Remove(reportID);
                            AlertReportDatas.Remove(reportData);
                            AlertReportTriggeredDatas.Remove(reportData);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        PopErrorMsg(((string)Func.GetResource("TWAlertOrder.TimeInForceText.k40", "找不到該筆策略單")).ToString());
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reads every quote alert from TradeAdvAPI by index and turns each into a row in
        /// dict_alertData. Fields missing from the JSON stay as empty strings.
        /// </summary>
        void SetAlertData()
        {
            try
            {
                int count = TradeAdvAPI.GetQuoteAlertCount();
                for (int i = 0; i < count; i++)
                {
                    JObject result = JsonConvert.DeserializeObject(TradeAdvAPI.GetQuoteAlert(i)) as JObject;
                    if (result != null)
                    {
                        string Symbol = "";
                        string TouchField = "";
                        string TouchCondition = "";
                        string TouchValue = "";
                        string Status = "";
                        string AlertID = "";
                        string Touch = "";
                        string TouchTime = "";
                        if (result["Symbol"] != null)
                        {
                            Symbol = result["Symbol"].ToString();
                        }
                        if (result["TouchField"] != null)
                        {
                            TouchField = result["TouchField"].ToString();
                        }
                        if (result["TouchCondition"] != null)
                        {
                            TouchCondition = result["TouchCondition"].ToString();
                        }
                        if (result["TouchValue"] != null)
                        {
                            TouchValue = result["TouchValue"].ToString();
                        }
                        if (result["Status"] != null)
                        {
                            Status = result["Status"].ToString();
                        }
                        if (result["AlertID"] != null)
                        {
                            AlertID = result["AlertID"].ToString();
                        }
                        if (result["Touch"] != null)
                        {
                            Touch = result["Touch"].ToString();
                        }
                        if (result["TouchTime"] != null)
                        {
                            TouchTime = result["TouchTime"].ToString();
                        }

                        int touchField = 0;
                        int.TryParse(TouchField, out touchField);
                        // Only the last digit of TouchField is kept; for example, 13 becomes 3.
                        touchField %= 10;
                        TouchField = touchField.ToString();

                        long price = long.MinValue;
                        // An unparsable TouchValue becomes 0, because TryParse writes 0 on
                        // failure.
                        long.TryParse(TouchValue, out price);
                        // For fields 4 and 5 the value is shown as a plain integer. For other
                        // fields it uses the symbol's price display.
                        if (TouchField == "4" || TouchField == "5")
                        {
                            TouchValue = price.ToString();
                        }
                        else
                        {
                            TouchValue = Util.ConvertToDisplay(Symbol, price);
                        }

                        // The condition text falls back to the raw code when no resource exists.
                        // For example, field 3 and condition 1 look up TouchField.k3 and
                        // TouchCondition.k1.
                        string tf = ((string)Func.GetResource("TWAlertOrder.TouchField.k" + TouchField, TouchField)).ToString();
                        string tc = ((string)Func.GetResource("TWAlertOrder.TouchCondition.k" + TouchCondition, TouchCondition)).ToString();
                        string TouchConditionData = tf + " " + tc + " " + TouchValue;

                        AlertReportData reportData = null;
                        // add == false means the row should be checked into the bound lists. A new
                        // alert always goes there, while a known alert goes there only when it has
                        // a touch time.
                        bool add = true;
                        if (!dict_alertData.ContainsKey(AlertID))
                        {
                            add = false;
                            // A deleted alert that never triggered is skipped and not recorded at
                            // all.
                            if (Status == "-1" && string.IsNullOrWhiteSpace(TouchTime))
                            {
                                continue;
                            }
                            // The placeholder row keeps AlertID as ReportID, TouchValue as
                            // StopPrice and the alert symbol as ContingentSymbol, which the click
                            // and cancel handlers send back to TradeAdvAPI.
                            reportData = new AlertReportData("", "", "", "", AlertID, 0, 0, 0, 0, TouchValue, "", "", "", 0, 0, "", "", -1, 0, "", "", 0, 0, "", Symbol, 0, 0, 0, "", "")
                            {
                                ActiveBtnVisible = true,
                                CancelBtnVisible = true,
                                AlertActiveBtnEnable = true,
                                AlertActiveCkbEnable = true
                            };
                            dict_alertData[AlertID] = reportData;
                        }
                        else
                        {
                            reportData = dict_alertData[AlertID];
                            // A deleted known alert leaves AlertReportDatas but stays in the
                            // triggered list if it had triggered. Its dict_alertData entry is
                            // kept.
                            if (Status == "-1")
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        AlertReportDatas.Remove(reportData);
                                        if (reportData.Triggered == 0)
                                        {
                                            AlertReportTriggeredDatas.Remove(reportData);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                continue;
                            }
                        }
                        reportData.AlertActiveBtnChecked = Status == "1";
                        reportData.TouchField = touchField;
                        int nTouchCondition = 0;
                        int.TryParse(TouchCondition, out nTouchCondition);
                        reportData.TouchCondition = nTouchCondition;
                        reportData.StopPrice = TouchValue;
                        reportData.TouchConditionData = TouchConditionData;
                        // A touch time marks the alert as triggered. It is read as HHmmss and
                        // converted from UTC to local; for example, 13000 gives "01:30:00" before
                        // conversion, and a non-numeric value gives "00:00:00".
                        if (TouchTime != "")
                        {
                            int time = 0;
                            int.TryParse(TouchTime, out time);
                            string sTime = "";
                            sTime = string.Format("{0:00}:{1:00}:{2:00}", time / 10000 % 100, time / 100 % 100, time % 100);
                            sTime = DateTime.SpecifyKind(DateTime.Parse(sTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            reportData.Triggered = 1;
                            reportData.ProductNameString = reportData.ProductName + " " + ((string)Func.GetResource("TWAlertOrder.k03", "(已觸發)")).ToString();
                            reportData.ExecTypeTextString = sTime + "  " + ((string)Func.GetResource("TWAlertOrder.k04", "已觸發")).ToString();
                            add = false;
                        }
                        else
                        {
                            reportData.Triggered = 0;
                            reportData.ProductNameString = reportData.ProductName;
                        }
                        // The Contains checks keep repeated calls from duplicating rows. A deleted
                        // alert with a touch time goes only into the triggered list.
                        if (!add)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    if (Status != "-1" && !AlertReportDatas.Contains(reportData))
                                    {
                                        AlertReportDatas.Insert(0, reportData);
                                    }
                                    if (reportData.Triggered == 1 && !AlertReportTriggeredDatas.Contains(reportData))
                                    {
                                        AlertReportTriggeredDatas.Insert(0, reportData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void ReloadAlertData()
        {
            // The reload only runs while TradeAdvAPI is connected. Clearing dict_alertData makes
            // every alert take the "new" path again, so the previous alert rows are taken off
            // the bound lists before the new ones are inserted.
            if (nTradeAdvAPIConnected != 0)
            {
                // The old rows are snapshotted before Clear because the removal runs later on the
                // dispatcher. It is queued ahead of SetAlertData's inserts at the same priority,
                // so it runs before them.
                var listOldAlert = dict_alertData.Values.ToList();
                dict_alertData.Clear();
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        foreach (var oldData in listOldAlert)
                        {
                            AlertReportDatas.Remove(oldData);
                            AlertReportTriggeredDatas.Remove(oldData);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                SetAlertData();
            }
        }

        /// <summary>
        /// The order status checkbox only forwards to OnCheckBoxOrderStatusChange.
        /// </summary>
        private void CheckBoxOrder_Click(object sender, RoutedEventArgs e)
        {
            OnCheckBoxOrderStatusChange();
        }
    }
}
