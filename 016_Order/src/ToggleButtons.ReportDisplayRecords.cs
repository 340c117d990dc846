/*
 * Turns one execution report into a display row and keeps the shared report stores in step with
 * it. The report's date, time, trigger price and condition text are normalised first. Then, keyed
 * by ReportID, the row is either updated in place in Common.dict_reportData for one-phase reports
 * or Common.dict_groupReportData for two-phase reports, or it is built and stored there. Finally
 * the row is removed from or added to the matching display list. That step is either queued onto
 * the control's Dispatcher at the given priority or done at once on the calling thread. Any
 * exception along the way is logged with the thread id and swallowed.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCTradeWrapperAPILib;
using TCoreAPI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Threading.Tasks;
using LogStatus = I4Framework.Define.LogStatus;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// reportType selects one-phase storage or two-phase group storage. With useDispatcher the
        /// list change is posted to the UI thread; otherwise it happens on the calling thread.
        /// priority only matters on the Dispatcher path, where it is also passed on to
        /// ReportManager_Jalrelor.
        /// </summary>
        private void SendMessageToUC2(RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle, int reportType = (int)ReportType.OnePhase)
        {
            // Every failure below ends in the catch at the bottom, so the caller never sees an
            // exception and no step after the failing one runs.
            try
            {
                string reportDate = "";
                string reportTime = "";

                // A zero TransactDate means the report carries only a time, and the date column
                // then shows '-'.
                if (report.TransactDate == 0)
                {
                    try
                    {
                        reportDate = "-";
                        // TransactTime is read as an HHMMSS integer: 93005 gives 9, 30 and 5,
                        // formatted as 09:30:05.
                        reportTime = String.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        // DateTime.Parse puts the time on the current date, the value is marked
                        // UTC and shifted to local time, so 09:30:05 becomes 17:30:05 in a UTC+8
                        // zone.
                        reportTime = DateTime.SpecifyKind(DateTime.Parse(reportTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        // An unparsable time, such as an hour field of 24 or more, leaves the time
                        // blank while the date stays '-'.
                        reportTime = "";
                    }
                }
                else
                {
                    // TransactDate is read as yyyyMMdd digits.
                    reportDate = report.TransactDate.ToString();
                    try
                    {
                        // Only strings of at least eight characters get slashes. The first eight
                        // characters are split 4/2/2 and any extra digits are dropped, while
                        // shorter values stay as raw digits.
                        if (!(reportDate.Length < 8))
                            reportDate = reportDate.Substring(0, 4) + "/" + reportDate.Substring(4, 2) + "/" + reportDate.Substring(6, 2);
                        reportTime = String.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);

                        // After the slash step the length is exactly 10 for any input of eight or
                        // more digits, so this gate means the date was reformatted. Otherwise the
                        // date and the time are shown as received, without conversion.
                        if (reportDate.Length == 10)
                        {
                            // Date and time are converted together, so a UTC time near midnight
                            // can move the local date too: 20:00:00 UTC at UTC+8 becomes 04:00:00
                            // on the next day.
                            DateTime utcTime = DateTime.SpecifyKind(DateTime.Parse(reportDate + " " + reportTime), DateTimeKind.Utc);
                            DateTime localTime = utcTime.ToLocalTime();
                            reportDate = localTime.ToString("yyyy/MM/dd");
                            reportTime = localTime.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                        // If parsing fails, the date keeps its slash form without conversion and
                        // the time is blank.
                        reportTime = "";
                    }
                }

                string cond = "";
                // cond carries the trailing amount only for order types 5 and 6 and is empty for
                // all others. Because it starts empty, no comma is added here.
                if (report.OrderType == 5 || report.OrderType == 6)
                {
                    if (cond != "") cond += ",";
                    cond += report.TrailingAmount.ToString();
                }


                ReportData reportData = null;
                bool visible = false;

                // stopPrice is the trigger price in raw trade units. When StopPrice is zero or
                // negative, it is recovered from the report's other fields.
                long stopPrice = report.StopPrice;

                if (!(stopPrice > 0))
                {
                    long stopPriceL;
                    // First fallback is a positive TouchPrice item value.
                    if ((long.TryParse(report.GetItemData("TouchPrice"), out stopPriceL)) && (stopPriceL > 0))
                        stopPrice = stopPriceL;
                    else
                    {
                        // Second fallback is the last space-separated token of TouchCondition,
                        // converted by Util.ConvertToTrade. Split always returns at least one
                        // element, so the whole string is used when it contains no space.
                        var strArray = report.TouchCondition.Split(' ');
                        if (strArray.Length > 0)
                            stopPrice = Util.ConvertToTrade(report.Symbol, strArray[strArray.Length - 1]);
                    }
                }

                //2021-2-2 加入 SlicedType保留原本的顯示
                int slicedType = 0;
                // A missing or non-numeric SlicedType item leaves slicedType at 0, since TryParse
                // writes 0 on failure.
                int.TryParse(report.GetItemData("SlicedType"), out slicedType);
                if (reportType == (int)ReportType.OnePhase)
                {
                    // An existing entry means a row was built for this ReportID earlier. It is
                    // changed in place and visible is set, which stops the Dispatcher step below
                    // from queuing it again.
                    if (Common.dict_reportData.ContainsKey(report.ReportID) == true)
                    {
                        visible = true;
                        reportData = Common.dict_reportData[report.ReportID];

                        // ExecType 12 only refreshes the error code and text; every other field,
                        // including ExecType itself, keeps its earlier value.
                        if (report.ExecType == 12)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            // oriStr and newStr encode which ExecType lists hold the old and the
                            // new ExecType. For example, an old type found only in list_execType1
                            // and absent from list_canNotCancel gives '6,1,', while a new type in
                            // list_canNotCancel and no other list gives ''. The old side must be
                            // read before reportData.ExecType is overwritten further down.
                            string oriStr = "";
                            if (list_execType9.Contains(reportData.ExecType)) oriStr += "9,";
                            if (list_execType8.Contains(reportData.ExecType)) oriStr += "8,";
                            if (list_execType7.Contains(reportData.ExecType)) oriStr += "7,";
                            if (!list_canNotCancel.Contains(reportData.ExecType)) oriStr += "6,";
                            if (list_execType4.Contains(reportData.ExecType)) oriStr += "4,";
                            if (list_execType3.Contains(reportData.ExecType)) oriStr += "3,";
                            if (list_execType2.Contains(reportData.ExecType)) oriStr += "2,";
                            if (list_execType1.Contains(reportData.ExecType)) oriStr += "1,";

                            string newStr = "";
                            if (list_execType9.Contains(report.ExecType)) newStr += "9,";
                            if (list_execType8.Contains(report.ExecType)) newStr += "8,";
                            if (list_execType7.Contains(report.ExecType)) newStr += "7,";
                            if (!list_canNotCancel.Contains(report.ExecType)) newStr += "6,";
                            if (list_execType4.Contains(report.ExecType)) newStr += "4,";
                            if (list_execType3.Contains(report.ExecType)) newStr += "3,";
                            if (list_execType2.Contains(report.ExecType)) newStr += "2,";
                            if (list_execType1.Contains(report.ExecType)) newStr += "1,";

                            // updateUC2 is set only when the two signatures differ, so a report
                            // that leaves the type in the same lists triggers no refresh below.
                            bool updateUC2 = false;
                            if (oriStr != newStr)
                                updateUC2 = true;

                            var instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
                            var setPRIADJ = instrumentInfo.SetPRIADJ;

                            // Product is refreshed only for non-spread rows (SpreadType empty or
                            // '0'), so a spread row keeps the product label it was created with.
                            if (reportData.SpreadType == "" || reportData.SpreadType == "0")
                                reportData.Product = Util.GetProductShowName(report.Symbol);
                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = reportDate;
                            reportData.Time = reportTime;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType);
                            // Negative quantities are shown as 0.
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            // A negative stopPrice shows as blank, while zero is still passed to
                            // the display conversion.
                            reportData.StopPrice = stopPrice < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, stopPrice, true, 0);
                            reportData.OrderPrice = Util.ConvertToDisplay(report.Symbol, report.Price);

                            Util.InstrumentInfo ii = Util.GetInstrumentInfo(report.Symbol);
                            int tickSizeDecimals = -1;
                            decimal tickSize = 0;
                            string strAvgPrice = "";

                            // The tick size sets the decimals of the average price. A TickSize of
                            // 0.05 gives '0.05', whose '.' is at index 1 of a 4-character string,
                            // so 4 - 1 - 1 = 2 decimals and the average is shown with 3. A whole
                            // tick such as 1 gives 0, shown with 1.
                            if (decimal.TryParse(ii.TickSize, out tickSize))
                            {
                                string sTickSize = tickSize.ToString();
                                if (sTickSize.IndexOf('.') > 0)
                                    tickSizeDecimals = sTickSize.Length - sTickSize.IndexOf('.') - 1;
                                else tickSizeDecimals = 0;
                                // long.MinValue marks a missing average price and shows as blank.
                                strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, tickSizeDecimals+1);
                            }
                            else
                            {
                                // Without a parsable tick size, the plain display conversion is
                                // used for the average price.
                                strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                            }

                            reportData.AvgPrice = strAvgPrice;

                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            // Trader and UserKey1 both take report.UserKey1.
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = cond;
                            reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            reportData.LeavesQty = report.LeavesQty;
                            // Strike and call/put are filled only for symbols starting with
                            // 'TC.O.'. A negative strike shows blank, and other symbols get empty
                            // strings.
                            reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice) : "";
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;
                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = slicedType;
                            reportData.Strategy = report.Strategy;
                            reportData.UserKey1 = report.UserKey1;
                            if (updateUC2)
                            {
                                    // Parallel.ForEach calls Update_pc on each entry of
                                    // Common.list_uc2 on pool threads and returns only after every
                                    // call finishes, so this thread waits for all refreshes.
                                    Parallel.ForEach(Common.list_uc2, UC2 => UC2.Update_pc());
                            }
                        }
                    }
                    else
                    {
                        // For a new row, an absent SpreadType item is stored as '0', which the
                        // update path later treats as non-spread.
                        string spreadType = report.GetItemData("SpreadType");
                        if (spreadType == "")
                            spreadType = "0";

                        var instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
                        int tickSizeDecimals = -1;
                        decimal tickSize = 0;
                        string strAvgPrice = "";

                        // Same tick-size rule as the update path: the parsed TickSize's decimals
                        // plus one for the average price.
                        if (decimal.TryParse(instrumentInfo.TickSize, out tickSize))
                        {
                            string sTickSize = tickSize.ToString();
                            if (sTickSize.IndexOf('.') > 0)
                                tickSizeDecimals = sTickSize.Length - sTickSize.IndexOf('.') - 1;
                            else
                                tickSizeDecimals = 0;
                            strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, tickSizeDecimals+1);
                        }
                        else
                        {
                            strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }

                        var setPRIADJ = Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                        // The new row gets the same normalised values as the update path. It also
                        // gets BrokerID, Side, SymbolA, SymbolB, spreadType and setPRIADJ, which
                        // the update path never changes. Here the stop price goes through
                        // ConvertToDisplay rather than ConvertToDisplay2.
                        reportData = new ReportData(reportDate, reportTime, report.BrokerID, report.Account, report.ReportID, Util.GetProductShowName(report.Symbol), report.Side.ToString(), report.PositionEffect, report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType), report.OrderQty < 0 ? 0 : report.OrderQty, report.CumQty < 0 ? 0 : report.CumQty, stopPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, stopPrice), Util.ConvertToDisplay(report.Symbol, report.Price), strAvgPrice, report.ExecType.ToString(), report.ExecTypeText, report.UserKey1, report.OrderType, report.TimeInForce, report.OrderID, cond, report.GetItemData("ItsOdSeq"), report.ExecType, report.LeavesQty, report.Symbol.StartsWith("TC.O.") ? report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice) : "", report.Symbol.StartsWith("TC.O.") ? report.CallPut : "", report.Symbol, report.SymbolA, report.SymbolB, report.Group, report.TouchCondition, report.OriginalQty < 0 ? 0 : report.OriginalQty, report.ErrorCode, slicedType, report.Strategy, report.UserKey1, spreadType, setPRIADJ);

                        string thisProductName = "";
                        try
                        {
                            // A failed name lookup is logged and leaves ProductName as the
                            // constructor set it; the row is still stored.
                            thisProductName = Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (thisProductName != "")
                            reportData.ProductName = thisProductName;

                        // The indexer stores or replaces the entry, so the next report with this
                        // ReportID takes the update path and changes this same object.
                        Common.dict_reportData[report.ReportID] = reportData;
                    }
                }
                else if (reportType == (int)ReportType.TwoPhase)
                {
                    // Two-phase reports repeat the one-phase steps above against
                    // Common.dict_groupReportData.
                    if (Common.dict_groupReportData.ContainsKey(report.ReportID) == true)
                    {
                        visible = true;
                        reportData = Common.dict_groupReportData[report.ReportID];

                        if (report.ExecType == 12)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            // Same list signature as the one-phase path, but a change here
                            // refreshes through UpdateGroup_pc instead of Update_pc.
                            string oriStr = "";
                            if (list_execType9.Contains(reportData.ExecType)) oriStr += "9,";
                            if (list_execType8.Contains(reportData.ExecType)) oriStr += "8,";
                            if (list_execType7.Contains(reportData.ExecType)) oriStr += "7,";
                            if (!list_canNotCancel.Contains(reportData.ExecType)) oriStr += "6,";
                            if (list_execType4.Contains(reportData.ExecType)) oriStr += "4,";
                            if (list_execType3.Contains(reportData.ExecType)) oriStr += "3,";
                            if (list_execType2.Contains(reportData.ExecType)) oriStr += "2,";
                            if (list_execType1.Contains(reportData.ExecType)) oriStr += "1,";

                            string newStr = "";
                            if (list_execType9.Contains(report.ExecType)) newStr += "9,";
                            if (list_execType8.Contains(report.ExecType)) newStr += "8,";
                            if (list_execType7.Contains(report.ExecType)) newStr += "7,";
                            if (!list_canNotCancel.Contains(report.ExecType)) newStr += "6,";
                            if (list_execType4.Contains(report.ExecType)) newStr += "4,";
                            if (list_execType3.Contains(report.ExecType)) newStr += "3,";
                            if (list_execType2.Contains(report.ExecType)) newStr += "2,";
                            if (list_execType1.Contains(report.ExecType)) newStr += "1,";

                            bool updateUC2 = false;
                            if (oriStr != newStr)
                                updateUC2 = true;

                            var instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
                            var setPRIADJ = instrumentInfo.SetPRIADJ;

                            if (reportData.SpreadType == "" || reportData.SpreadType == "0")
                                reportData.Product = Util.GetProductShowName(report.Symbol);
                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = reportDate;
                            reportData.Time = reportTime;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType);
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            reportData.StopPrice = stopPrice < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, stopPrice, true, 0);
                            reportData.OrderPrice = Util.ConvertToDisplay(report.Symbol, report.Price);

                            Util.InstrumentInfo ii = Util.GetInstrumentInfo(report.Symbol);
                            int tickSizeDecimals = -1;
                            decimal tickSize = 0;
                            string strAvgPrice = "";

                            if (decimal.TryParse(ii.TickSize, out tickSize))
                            {
                                string sTickSize = tickSize.ToString();
                                if (sTickSize.IndexOf('.') > 0)
                                    tickSizeDecimals = sTickSize.Length - sTickSize.IndexOf('.') - 1;
                                else tickSizeDecimals = 0;
                                strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, tickSizeDecimals+1);
                            }
                            else
                            {
                                strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                            }

                            reportData.AvgPrice = strAvgPrice;

                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = cond;
                            reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            reportData.LeavesQty = report.LeavesQty;
                            reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice) : "";
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;
                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = slicedType;
                            reportData.Strategy = report.Strategy;
                            reportData.UserKey1 = report.UserKey1;
                            if (updateUC2)
                            {
                                    // Each entry of Common.list_uc2 runs UpdateGroup_pc in
                                    // parallel, and this call blocks until all of them return.
                                    Parallel.ForEach(Common.list_uc2, UC2 => UC2.UpdateGroup_pc());
                            }
                        }
                    }
                    else
                    {
                        // A new group row is built exactly as in the one-phase path and stored in
                        // Common.dict_groupReportData.
                        string spreadType = report.GetItemData("SpreadType");
                        if (spreadType == "")
                            spreadType = "0";

                        var instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
                        int tickSizeDecimals = -1;
                        decimal tickSize = 0;
                        string strAvgPrice = "";

                        if (decimal.TryParse(instrumentInfo.TickSize, out tickSize))
                        {
                            string sTickSize = tickSize.ToString();
                            if (sTickSize.IndexOf('.') > 0)
                                tickSizeDecimals = sTickSize.Length - sTickSize.IndexOf('.') - 1;
                            else
                                tickSizeDecimals = 0;
                            strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, tickSizeDecimals+1);
                        }
                        else
                        {
                            strAvgPrice = report.AvgPrice == long.MinValue ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }

                        var setPRIADJ = Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                        reportData = new ReportData(reportDate, reportTime, report.BrokerID, report.Account, report.ReportID, Util.GetProductShowName(report.Symbol), report.Side.ToString(), report.PositionEffect, report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType), report.OrderQty < 0 ? 0 : report.OrderQty, report.CumQty < 0 ? 0 : report.CumQty, stopPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, stopPrice), Util.ConvertToDisplay(report.Symbol, report.Price), strAvgPrice, report.ExecType.ToString(), report.ExecTypeText, report.UserKey1, report.OrderType, report.TimeInForce, report.OrderID, cond, report.GetItemData("ItsOdSeq"), report.ExecType, report.LeavesQty, report.Symbol.StartsWith("TC.O.") ? report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice) : "", report.Symbol.StartsWith("TC.O.") ? report.CallPut : "", report.Symbol, report.SymbolA, report.SymbolB, report.Group, report.TouchCondition, report.OriginalQty < 0 ? 0 : report.OriginalQty, report.ErrorCode, slicedType, report.Strategy, report.UserKey1, spreadType, setPRIADJ);

                        string thisProductName = "";
                        try
                        {
                            thisProductName = Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (thisProductName != "")
                            reportData.ProductName = thisProductName;

                        // Group rows live in a dictionary of their own, so one ReportID can have
                        // both a one-phase and a two-phase row.
                        Common.dict_groupReportData[report.ReportID] = reportData;
                    }
                }

                // From here reportData is the updated or new row. A reportType matching neither
                // branch leaves it null, so reading ExecType throws and the outer catch logs it.
                if (useDispatcher)
                {
                    // A negative ExecType takes the row out of both display lists. Its dictionary
                    // entry stays, so a later report with this ReportID still goes through the
                    // update path.
                    if (reportData.ExecType < 0)
                    {
                        // BeginInvoke queues the delegate on the control's UI thread at the given
                        // priority and returns at once. The delegate captures reportData, so it
                        // sees any later change made to the same object before it runs.
                        Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                        {
                            try
                            {
                                // Both lists are tried regardless of reportType.
                                Common.list_all_report.Remove(reportData);
                                Common.groupReportDatas.Remove(reportData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else
                    {
                        // Only a row new to the dictionary is handed on. An existing row was
                        // already changed in place above, so nothing is queued for it.
                        if (visible == false)
                        {
                            Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                            {
                                try
                                {
                                    // The row is passed with priority and reportType to
                                    // ReportManager_Jalrelor, which runs here on the UI thread.
                                    ReportManager_Jalrelor(reportData, priority, reportType);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                    }
                }
                else
                {
                    // Without the Dispatcher, the same removal runs at once on the calling thread,
                    // checking Contains before each Remove.
                    if (reportData.ExecType < 0)
                    {
                        try
                        {
                            if (Common.list_all_report.Contains(reportData))
                                Common.list_all_report.Remove(reportData);
                            if (Common.groupReportDatas.Contains(reportData))
                                Common.groupReportDatas.Remove(reportData);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        // On this path the row is appended by reportType whether it came from the
                        // update path or the new-row path; visible is not consulted.
                        if (reportType == (int)ReportType.OnePhase)
                        {
                            Common.list_all_report.Add(reportData);
                        }
                        else if (reportType == (int)ReportType.TwoPhase)
                            Common.groupReportDatas.Add(reportData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the thread id, message and stack trace, and the report is dropped without a
                // rethrow.
                Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
