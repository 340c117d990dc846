/*
 * Drains the queued execution reports and turns each one that carries a strategy into a
 * StrategyReport for HandleStrategyReport. Each report's account name is looked up in the shared
 * account dictionaries under the account reader lock. Its UTC time is moved to local time, and
 * prices are formatted for display. Its position effect is then mapped to an open/close type.
 * Reports with an empty strategy are dequeued and dropped without further work.
 */
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region StrategyReport
        public void FetchStrategyReport()
        {
            try
            {
                RPTExecutionReport report;
                // The loop runs until the queue is empty. An exception in any report ends this
                // call through the outer catch, and reports not yet dequeued stay queued for the
                // next call.
                while (queue_report.TryDequeue(out report))
                {
                    StrategyReport reportData = null;

                    if (!string.IsNullOrEmpty(report.Strategy))
                    {
                        reportData = new StrategyReport();
                        reportData.Account = report.Account;
                        reportData.BrokerID = report.BrokerID;

                        // Dictionary key is "BrokerID-Account", e.g. broker "B1" and account "123"
                        // give "B1-123".
                        string accountName = string.Format("{0}-{1}", reportData.BrokerID, reportData.Account);

                        // A timeout of -1 waits without limit for the reader lock, which guards
                        // the two name dictionaries while they are read.
                        this._AccountLock.AcquireReaderLock(-1);
                        // Missing entries fall back to an empty AccountName, while ShowAccount
                        // falls back to the raw account number.
                        reportData.AccountName = this._accountsName.ContainsKey(accountName) ? this._accountsName[accountName] : string.Empty;
                        reportData.ShowAccount = this._accountsShowName.ContainsKey(accountName) ? this._accountsShowName[accountName] : reportData.Account;
                        this._AccountLock.ReleaseReaderLock();

                        reportData.Exchange = report.Exchange;
                        reportData.ReportID = report.ReportID;
                        reportData.Key = report.ReportID;
                        reportData.OrderID = report.OrderID;

                        string transactDate = "";
                        string transactTime = "";
                        // A zero TransactDate means only the time is known. DateTime.Parse of a
                        // time-only string takes the current date, so the displayed date is that
                        // date after conversion to local time.
                        if (report.TransactDate == 0)
                        {
                            try
                            {
                                transactDate = "-";
                                // TransactTime is packed as HHMMSS: 93005 gives 93005/10000%100=9,
                                // 93005/100%100=30 and 93005%100=5, so the result is "09:30:05".
                                transactTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);

                                // The reported time is treated as UTC and shown in the machine's
                                // local zone.
                                DateTime utcDate = DateTime.SpecifyKind(DateTime.Parse(transactTime), DateTimeKind.Utc);
                                DateTime localDate = utcDate.ToLocalTime();
                                transactTime = localDate.ToString("HH:mm:ss");
                                transactDate = localDate.ToString("yyyy/MM/dd");
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine(exception.Message + Environment.NewLine + exception.StackTrace);
                                // On a parse failure the time is blanked, and the date stays "-"
                                // or whatever was already assigned.
                                transactTime = "";
                            }
                        }
                        else
                        {
                            transactDate = report.TransactDate.ToString();
                            try
                            {
                                // An eight-digit yyyyMMdd value is reformatted as yyyy/MM/dd.
                                // Shorter values are kept as their raw digits.
                                if (transactDate.Length >= 8)
                                {
                                    transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                                }
                                transactTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);

                                // Only a fully reformatted date (length 10) is converted to local
                                // time. Otherwise both date and time stay as reported.
                                if (transactDate.Length == 10)
                                {
                                    DateTime utcDate = DateTime.SpecifyKind(DateTime.Parse(transactDate + " " + transactTime), DateTimeKind.Utc);
                                    DateTime localDate = utcDate.ToLocalTime();
                                    transactDate = localDate.ToString("yyyy/MM/dd");
                                    transactTime = localDate.ToString("HH:mm:ss");
                                }
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine(exception.Message + Environment.NewLine + exception.StackTrace);
                                // A failure here clears only the time, so a reformatted date
                                // survives.
                                transactTime = "";
                            }
                        }
                        try
                        {
                            reportData.TransactDate = transactDate;
                            reportData.TransactTime = transactTime;
                            DateTime transactDateTime;
                            // TransactDateTime is set only when the combined text parses, e.g. the
                            // "-" placeholder leaves it at its default.
                            if (DateTime.TryParse(transactDate + " " + transactTime, out transactDateTime))
                            {
                                reportData.TransactDateTime = transactDateTime;
                            }
                        }
                        catch (Exception) { }

                        reportData.Price = report.Price;
                        // long.MinValue marks a missing price and is shown as "-". The strike
                        // price has no such check.
                        if (reportData.Price == long.MinValue)
                        {
                            reportData.PriceString = "-";
                        }
                        else
                        {
                            reportData.PriceString = Util.ConvertToDisplay(report.Symbol, reportData.Price);
                        }
                        reportData.StrikePrice = report.StrikePrice;
                        reportData.StrikePriceString = Util.ConvertToDisplay(report.Symbol, reportData.StrikePrice);

                        reportData.Symbol = report.Symbol;
                        reportData.SymbolType = this.GetSymbolType(report.SecurityType);
                        reportData.IsMultiLegs = this.IsMultiLegs(report.SecurityType);
                        // SendQty is assigned only when the extra item data holds an integer.
                        if (int.TryParse(report.GetItemData("SendQty"), out int sendQty))
                        {
                            reportData.SendQty = sendQty;
                        }
                        reportData.OrderQty = report.OrderQty;
                        // A filled report with no positive order quantity shows the cumulative
                        // filled quantity as its order quantity.
                        if (reportData.OrderQty <= 0 && report.ExecType == TSReportExecType.trsetFilled)
                        {
                            reportData.OrderQty = report.CumQty;
                        }
                        reportData.LeavesQty = report.LeavesQty;

                        reportData.CumQty = report.CumQty;
                        reportData.LeavesQty = report.LeavesQty;
                        reportData.OriginalQty = report.OriginalQty;
                        int DP = -1;

                        reportData.AvgPrice = report.AvgPrice;
                        reportData.AvgPriceString = this.TCoreConvertToDisplay(reportData.Symbol, report.AvgPrice, -2);
                        reportData.StopPrice = report.StopPrice;
                        reportData.StopPriceString = this.TCoreConvertToDisplay(reportData.Symbol, report.StopPrice, -1);
                        // With DP at -1, DisplayDigit comes out as 2.
                        reportData.DisplayDigit = DP > 0 ? DP : 2;

                        reportData.OrderType = (OrderType)report.OrderType;
                        reportData.OrderTypeString = Util.GetOrderTypeText(report.OrderType);
                        reportData.BSType = this.GetBSType(report.Side);
                        reportData.OrderState = GetOrderState(report.ExecType);
                        reportData.ExecType = report.ExecType;
                        // Status combines the enum name with its text, e.g. "trsetFilled: "
                        // followed by the text Trade returns.
                        reportData.Status = reportData.ExecType.ToString() + ": " + Trade.GetExecTypeText(reportData.ExecType);
                        // IsBondType is set only on replace reports and keeps its default on every
                        // other exec type.
                        if (reportData.ExecType == TSReportExecType.trsetReplace)
                        {
                            reportData.IsBondType = Util.GetBondsType(reportData.Symbol) != string.Empty;
                        }
                        reportData.TimeInForce = report.TimeInForce;
                        reportData.TimeInForceString = Util.GetTimeInForceText(report.TimeInForce);
                        reportData.ErrorCode = report.ErrorCode;
                        reportData.ExecTypeText = report.ExecTypeText;
                        reportData.ExecTypeTextString = Util.ExecTypeTextToErrorMessage(report.ExecTypeText, report.ErrorCode);

                        // Order matters here: explicit entry or exit effects win first. Only after
                        // them does a CASH symbol use its side, where sell means New and buy means
                        // Close, before the short/long effects are checked.
                        if (report.PositionEffect == (char)TSPositionEffect.tspeEntry || report.PositionEffect == (char)TSPositionEffect.tspeEntryDropCopySent)
                        {
                            reportData.OpenClose = OpenCloseType.New;
                        }
                        else if (report.PositionEffect == (char)TSPositionEffect.tspeExit
                            || report.PositionEffect == (char)TSPositionEffect.tspeExitFIFO
                            || report.PositionEffect == (char)TSPositionEffect.tspeExitLIFO
                            || report.PositionEffect == (char)TSPositionEffect.tspeExitDropCopySent)
                        {
                            reportData.OpenClose = OpenCloseType.Close;
                        }
                        else if (reportData.SymbolType == SymbolType.CASH && reportData.BSType.Equals(BSType.Sell))
                        {
                            reportData.OpenClose = OpenCloseType.New;
                        }
                        else if (reportData.SymbolType == SymbolType.CASH && reportData.BSType.Equals(BSType.Buy))
                        {
                            reportData.OpenClose = OpenCloseType.Close;
                        }
                        else if (report.PositionEffect == (char)TSPositionEffect.tspeShort)
                        {
                            reportData.OpenClose = OpenCloseType.OpenShort;
                        }
                        else if (report.PositionEffect == (char)TSPositionEffect.tspeLong)
                        {
                            reportData.OpenClose = OpenCloseType.OpenLong;
                        }
                        else if (report.PositionEffect == (char)TSPositionEffect.tspeOpenLongCloseShort)
                        {
                            reportData.OpenClose = OpenCloseType.ShsortLong;
                        }
                        else
                        {
                            // An unmatched position effect is logged and OpenClose keeps its
                            // default value.
                            _logManager.Error($"[{this._shortID}] TCoreOrderService Received Undeined PositionEffect: {report.PositionEffect}");
                        }

                        reportData.Side = report.Side;
                        reportData.PositionEffect = report.PositionEffect;
                        reportData.Synthetic = report.GetItemData("Synthetic");
                        reportData.SlicedType = report.GetItemData("SlicedType");
                        reportData.DiscloseQty = report.GetItemData("DiscloseQty");
                        string TouchPrice = report.GetItemData("TouchPrice");
                        long TouchPriceLong = 0;
                        // An empty TouchPrice stays 0. A non-numeric one also ends as 0, because
                        // TryParse writes 0 on failure.
                        if (TouchPrice != "")
                        {
                            long.TryParse(TouchPrice, out TouchPriceLong);
                        }
                        reportData.TouchPrice = TouchPriceLong;
                        reportData.TouchPriceString = this.TCoreConvertToDisplay(reportData.Symbol, TouchPriceLong, -1);
                        reportData.Group = report.Group;

                        reportData.ProductName = Util.GetSymbolName(report.Symbol);
                        // When the symbol has no name, the product's show name is used instead.
                        if (Utility.IsNullOrEmpty(reportData.ProductName))
                        {
                            reportData.ProductName = Util.GetProductShowName(report.Symbol);
                        }

                        reportData.GrpAccOrdType = report.GetItemData("GrpAcctOrdType");
                        reportData.GrpOrdType = report.GetItemData("GrpOrdType");
                        // The resource key is "GrpAccOrdType." plus the raw group order type, and
                        // that raw value is the fallback when no resource exists.
                        reportData.GrpOrdTypeString = _gobalSetting.GetResource("GrpAccOrdType." + reportData.GrpOrdType, reportData.GrpOrdType).ToString();
                        reportData.GroupBrokerId = report.GetItemData("GroupBrokerId");
                        reportData.GroupAccount = report.GetItemData("GroupAccount");
                        reportData.Strategy = report.Strategy;
                        // Strategy is set last, after every other field, and the finished report
                        // is passed on.
                        HandleStrategyReport(reportData);
                    }
                }
            }
            catch (Exception exception)
            {
                // Logging the exception swallows it, so FetchStrategyReport never throws. The
                // report that failed is already dequeued and is not retried.
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, exception.ToString()));
            }
        }
        #endregion
    }
}
