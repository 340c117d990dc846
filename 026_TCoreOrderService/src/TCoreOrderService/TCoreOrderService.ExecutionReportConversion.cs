/*
 * Converts trading-API callbacks into domain objects. Extend reports arrive as JSON and are
 * deserialized into HedgePool records; those records get display names and a monitor security ID,
 * then go to the order work set as add commands keyed by report ID. FetchExecutionReport turns a
 * raw RPTExecutionReport into an ExecutionReport taken from a cache keyed by ReportID, so repeated
 * reports for one ID update the same instance. It fills that instance through the small mapping
 * helpers for side, order state, symbol type and multi-leg flag. Account names are read under the
 * account reader lock, and packed UTC times are converted to local time.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;

using TCoreOrderService.Context;
using TCoreOrderService.Command;

using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Enum.Services.Quote;

using TCTradeWrapperAPILib;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Windows;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Interfaces;
using Puzzle.Interfaces.Infrastructure;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region Trade Events

        /// <summary>
        /// Handles an extend report whose payload is JSON. Nothing is processed while the work set
        /// is missing, and nothing happens at all when the trade API is null; the start and end
        /// lines are logged on every path except the early return for DataType 1.
        /// </summary>
        private void TradeApi_OnExtendReport(int nType, string strReportData)
        {
            _logManager.Info(string.Format("[{0}] ] Start", _shortID));
            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] fail, _orderWorkSet is null", _shortID));
            }
            else if (_tradeApi != null)
            {
                // A null result from deserialization skips all further work, so malformed JSON is
                // silently dropped apart from the log lines.
                HedgePool data = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<HedgePool>(strReportData);

                if (data != null)
                {
                    // Reports with DataType 1 return here, before the topic calls and before the
                    // work set is fed, so the closing log line is also skipped.
                    if (data.DataType == 1)
                    { 
                        return;
                    }
                    // TopicPublish takes its last argument by ref, so an object variable is
                    // needed; it is reset before the second call because the first call may have
                    // replaced it.
                    object emptyStr = string.Empty;
                    // The same topic is called twice with the key formatted with and without
                    // spaces around the dash, e.g. "B - A:S" and then "B-A:S".
                    _tradeApi.TopicPublish("API_POSITIONS_GREEKS", 1, string.Format("{0} - {1}:{2}", data.BrokerID, data.MonitorAccount, data.MonitorSecurity), ref emptyStr);
                    emptyStr = string.Empty;
                    _tradeApi.TopicPublish("API_POSITIONS_GREEKS", 1, string.Format("{0}-{1}:{2}", data.BrokerID, data.MonitorAccount, data.MonitorSecurity), ref emptyStr);
               
                    _logManager.Info(string.Format("[{0}] TCoreOrderService update ]", _shortID));
                    // The order symbol name falls back to the product show name when the symbol
                    // name lookup gives nothing.
                    data.OrderSymbolName = TCoreAPI.Util.GetSymbolName(data.OrderSymbol);
                    if (Utility.IsNullOrEmpty(data.OrderSymbolName))
                    {
                        data.OrderSymbolName = TCoreAPI.Util.GetProductShowName(data.OrderSymbol);
                    }
                    data.MonitorSecurityName = data.UserKey;
                    // MonitorSecurityID is the text after the last dot of MonitorSecurity, e.g.
                    // "X.Y.Z" gives "Z"; without a dot the whole string is used. A null
                    // MonitorSecurity would throw here, and this handler has no catch.
                    string[] strTemp = data.MonitorSecurity.Split('.');
                    data.MonitorSecurityID = strTemp.Last();
                    // The record is queued with ReportID as the key, wrapped in an
                    // AddHedgePoolCommand; the work set decides when it is applied.
                    _orderWorkSet.Feed(new HedgePoolCommandWorkSetContext() {
                        Key = data.ReportID,
                        Value = new AddHedgePoolCommand() { HedgePool = data }
                    });
                }
            }
            _logManager.Info(string.Format("[{0}]  End", _shortID));
        }
        #endregion


        /// <summary>
        /// Maps the raw side code to BSType. Only 2 yields Sell; every other value, including
        /// unknown ones, yields Buy, and this result also drives the stock open/close choice in
        /// FetchExecutionReport.
        /// </summary>
        public BSType GetBSType(int iVal)
        {
            switch (iVal)
            {
                case 1: return BSType.Buy;
                case 2: return BSType.Sell;
                case 3: return BSType.Buy;
                case 4: return BSType.Buy;
                case 0: return BSType.Buy;
                case 9: return BSType.Buy;
                default: return BSType.Buy;
            }
        }

        /// <summary>
        /// Casts the raw exec type to TCoreExecType and collapses it into OrderState. Several
        /// terminal types (Canceled, Expired, Held, DoneForDay) all become Cancelled, and any value
        /// with no case becomes OrderState.None.
        /// </summary>
        public static OrderState GetOrderState(int iState)
        {
            switch ((TCoreExecType)iState)
            {
                case TCoreExecType.New:
                case TCoreExecType.PartialFill:
                case TCoreExecType.Replaced: return OrderState.Sent;
                case TCoreExecType.Canceled: return OrderState.Cancelled;
                case TCoreExecType.Completed: return OrderState.Completed;
                case TCoreExecType.Expired:
                case TCoreExecType.Held:
                case TCoreExecType.DoneForDay: return OrderState.Cancelled;
                case TCoreExecType.Rejected:
                case TCoreExecType.ReqRejected: return OrderState.Rejected;
                case TCoreExecType.PendingCancel: return OrderState.PendingCancel;
                case TCoreExecType.ConditionPending:
                case TCoreExecType.ConditionAmended: return OrderState.ConSending;
                case TCoreExecType.Queued:
                case TCoreExecType.QueuedAmend: return OrderState.Queued;
                case TCoreExecType.ConditionSent: return OrderState.ConSending;
                case TCoreExecType.ConditionTouched: return OrderState.UnTouched;
                case TCoreExecType.Suspended: return OrderState.Suspended;
                case TCoreExecType.PendingAmend: return OrderState.PendingAmend;
                case TCoreExecType.ConditionOn: return OrderState.UnTouched;
                default: return OrderState.None;
            }
        }


        /// <summary>
        /// Maps the security type code to SymbolType; the strategy codes "F2" and "O2" map to their
        /// single-leg types, and any other code, including null, gives SymbolType.None.
        /// </summary>
        public SymbolType GetSymbolType(String SecurityType)
        {
            switch (SecurityType)
            {
                case "S": return SymbolType.Stock;
                case "F": return SymbolType.Futures;
                case "O": return SymbolType.Option;
                case "F2": return SymbolType.Futures;   // 未来的Strategy特别改到分流的地方设定，这里不用处理
                case "O2": return SymbolType.Option;   // 未来的Strategy特别改到分流的地方设定，这里不用处理
                default: return SymbolType.None;  // 不应该出现, 目前IsFUTure的设定在新版从Symbol字串是否有^来判定
            }
        }


        /// <summary>
        /// Companion to GetSymbolType. Unknown or null codes count as multi-leg here even though
        /// GetSymbolType reports them as None, so a caller may see None together with IsMultiLegs
        /// true.
        /// </summary>
        public bool IsMultiLegs(String SecurityType)
        {
            switch (SecurityType)
            {
                case "S": return false;
                case "F": return false;
                case "O": return false;
                case "F2": return true;   // 未来的Strategy特别改到分流的地方设定，这里不用处理
                case "O2": return true;   // 未来的Strategy特别改到分流的地方设定，这里不用处理
                case "FO": return true;  // 不应该出现, 目前IsFUTure的设定在新版从Symbol字串是否有^来判定
                default: return true;        // 预设true
            }
        }



        /// <summary>
        /// 将TsQuote.ExecutionReport转化成Domain.ExecutionReport
        /// </summary>
        protected ExecutionReport FetchExecutionReport(RPTExecutionReport tcoreReport)
        {
            // Stays null until the cache lookup or creation below, and is set back to null if any
            // step throws, so callers must handle a null return.
            ExecutionReport report = null;
            try
            {
                // Reports are cached by ReportID and updated in place, so a field assigned only
                // conditionally below keeps its value from an earlier report with the same ID. On
                // an exception the cached instance stays in the dictionary partly updated.
                if (!_executionReport_all_temp.TryGetValue(tcoreReport.ReportID, out report))
                {
                    report = new ExecutionReport();
                    report.ReportID = tcoreReport.ReportID;
                    _executionReport_all_temp[tcoreReport.ReportID] = report;
                }

                report.Account = tcoreReport.Account;
                report.BrokerID = tcoreReport.BrokerID;
                string accountKey = string.Format("{0}-{1}", report.BrokerID, report.Account);
                // A timeout of -1 waits without limit for the reader lock; both account
                // dictionaries are read inside it so the name and show name come from the same
                // state.
                _AccountLock.AcquireReaderLock(-1);
                report.AccountName = _accountsName.ContainsKey(accountKey) ? _accountsName[accountKey] : string.Empty;
                // ShowAccount falls back to the raw account number, while AccountName falls back
                // to an empty string.
                report.ShowAccount = _accountsShowName.ContainsKey(accountKey) ? _accountsShowName[accountKey] : report.Account;
                _AccountLock.ReleaseReaderLock();
                report.Exchange = tcoreReport.Exchange;
                report.Key = tcoreReport.ReportID;
                report.UserKey1 = tcoreReport.UserKey1;

                report.OrderID = tcoreReport.OrderID;


                #region 时间处理    
                string date = "";
                string time = "";
                // A zero date has only a time of day. DateTime.Parse on a time-only string uses
                // the current date, so the resulting local date is the current day shifted by the
                // UTC offset.
                if (tcoreReport.TransactDate == 0)
                {
                    // 比如下条件单
                    try
                    {
                        date = "-";
                        // TransactTime is packed as HHmmss, e.g. 93045 gives "09:30:45"
                        // (93045/10000%100 = 9, /100%100 = 30, %100 = 45).
                        time = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);


                        DateTime localtimeF = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                        DateTime localtimeDb = localtimeF.ToLocalTime();


                        time = localtimeDb.ToString("HH:mm:ss");
                        date = localtimeDb.ToString("yyyy/MM/dd");
                    }
                    catch (Exception ex)
                    {
                        // On a parse failure the date stays "-" and the time becomes empty, so the
                        // later TryParse fails and TransactDateTime is not set.
                        time = "";
                    }
                }
                else
                {
                    date = tcoreReport.TransactDate.ToString(); // UTC了
                    try
                    {
                        if (date.Length >= 8)
                        {
                            // An eight-digit yyyyMMdd value is reshaped to yyyy/MM/dd; shorter
                            // values are left as plain digits and skip the UTC conversion below.
                            date = string.Concat(date.Substring(0, 4), "/", date.Substring(4, 2), "/", date.Substring(6, 2)); // UTC了，需要转换成当地时间显示
                        }
                        time = string.Format("{0:00}:{1:00}:{2:00}", tcoreReport.TransactTime / 10000 % 100, tcoreReport.TransactTime / 100 % 100, tcoreReport.TransactTime % 100);

                        // Only a fully reshaped date is combined with the time, marked as UTC and
                        // converted to local; the local date may move a day when the offset
                        // crosses midnight.
                        if (date.Length == "yyyy/MM/dd".Length)
                        {
                            DateTime localtimeF = DateTime.SpecifyKind(DateTime.Parse(date + " " + time), DateTimeKind.Utc);
                            DateTime localtimeDb = localtimeF.ToLocalTime();
                            date = localtimeDb.ToString("yyyy/MM/dd");
                            time = localtimeDb.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here keeps whatever date string was already built but clears
                        // the time.
                        time = "";
                    }
                }

                try
                {
                    report.TransactDate = date;
                    report.TransactTime = time;

                    DateTime dtTime;
                    // TransactDateTime is assigned only when the combined string parses, so a
                    // failed parse leaves any value from an earlier report with this ID.
                    if (DateTime.TryParse(date + " " + time, out dtTime))
                    {
                        report.TransactDateTime = dtTime;
                    }
                }
                catch (Exception ex)
                {

                }

                #endregion


                report.Price = tcoreReport.Price;

                // 这个字段有包含多少位了，所以就不转换了
                report.PriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, report.Price);

                report.StrikePrice = tcoreReport.StrikePrice;
                report.StrikePriceString = TCoreAPI.Util.ConvertToDisplay(tcoreReport.Symbol, report.StrikePrice);


                report.Symbol = tcoreReport.Symbol;
                // TradeSymbol comes from the "Instrument" item rather than Symbol.
                report.TradeSymbol = tcoreReport.GetItemData("Instrument");  // 显示的Symbol

                report.SymbolType = GetSymbolType(tcoreReport.SecurityType);
                report.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);

                // The cast relies on the domain OrderType enum sharing numeric values with the raw
                // order type, as the trailing comment says.
                report.OrderType = (OrderType)tcoreReport.OrderType;   // Domains中的OrderType直接使用Ts的OrderType数值
                report.OrderTypeString = TCoreAPI.Util.GetOrderTypeText(tcoreReport.OrderType);

                // 送出数量
                int iSendQty;
                // SendQty is updated only when the "SendQty" item parses as an int; otherwise the
                // previous value on the cached report stays.
                if (int.TryParse(tcoreReport.GetItemData("SendQty"), out iSendQty))
                {
                    report.SendQty = iSendQty;
                }

                // 委托数量
                report.OrderQty = tcoreReport.OrderQty;
                // When ExecType is 3 and the order quantity is zero or negative, the filled
                // quantity is used in its place.
                if (report.OrderQty <= 0 && tcoreReport.ExecType == 3) // 预防用户端没判断处理到，值原先帮为0，
                {
                    report.OrderQty = tcoreReport.CumQty;
                }
                report.LeavesQty = tcoreReport.LeavesQty;  // 剩余数量
                report.CumQty = tcoreReport.CumQty;    // 成交数量
                report.LeavesQty = tcoreReport.LeavesQty;  // 剩余数量

                report.OriginalQty = tcoreReport.OriginalQty; // 原始委托数量

                int iDisplayPriceDigit = -1;
                report.AvgPrice = tcoreReport.AvgPrice;
                report.AvgPriceString = TCoreConvertToDisplay(report.Symbol, tcoreReport.AvgPrice, -2); // 日期和状态栏显示的价格
                report.StopPrice = tcoreReport.StopPrice;

                // StopPrice
                report.StopPriceString = TCoreConvertToDisplay(report.Symbol, tcoreReport.StopPrice, -1);
                string conditionString = tcoreReport.GetItemData("ConditionString");

                // StopPrice 数值不存在，采用ConditionString转换
                if (report.StopPrice == 0 || report.StopPrice == long.MinValue)
                {
                    if (!string.IsNullOrEmpty(conditionString) && report.OrderType != OrderType.Market)
                    {
                        //conditionString 是 直接显示的 
                        //20200421_有些GA下条，会提示错误，需要增加防呆
                        string[] arrayCondItems = conditionString.Split(' ');
                        decimal decPrcie;
                        // Only a condition string of exactly three space-separated tokens whose
                        // third token parses as a decimal is used; anything else leaves the stop
                        // price as it came.
                        if (arrayCondItems.Length == 3 && decimal.TryParse(arrayCondItems[2], out decPrcie))
                        {
                            try
                            {
                                // The decimal is scaled by 10^10 into the long price form, e.g.
                                // 1.5 becomes 15000000000; values outside the long range are
                                // skipped, and an overflow while multiplying is swallowed by the
                                // empty catch.
                                if (decPrcie * 10000000000 <= long.MaxValue && decPrcie * 10000000000 >= long.MinValue)
                                {
                                    report.StopPrice = (long)(decPrcie * 10000000000);
                                    report.StopPriceString = TCoreConvertToDisplay(report.Symbol, report.StopPrice, -1);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                report.DisplayDigit = iDisplayPriceDigit > 0 ? iDisplayPriceDigit : 2;

                // Side, order state, exec type and status are all derived from the same raw
                // report. Status reads like "number: text", built from the exec type and its API
                // text.
                report.BSType = GetBSType(tcoreReport.Side);
                report.OrderState = GetOrderState(tcoreReport.ExecType);
                report.ExecType = tcoreReport.ExecType;
                report.Status = report.ExecType.ToString() + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType);
                // The bond flag is set only for Held reports; for other exec types a cached report
                // keeps its earlier flag.
                if (report.ExecType == (int)TCoreExecType.Held)
                {
                    report.IsBondType = TCoreAPI.Util.GetBondsType(report.Symbol) == string.Empty ? false : true;
                }

                report.TimeInForce = tcoreReport.TimeInForce;
                report.TimeInForceString = TCoreAPI.Util.GetTimeInForceText(tcoreReport.TimeInForce);

                report.ErrorCode = tcoreReport.ErrorCode;
                report.ExecTypeText = tcoreReport.ExecTypeText; // index report.ExecType.
                report.ExecTypeTextString = TCoreAPI.Util.ExecTypeTextToErrorMessage(tcoreReport.ExecTypeText, tcoreReport.ErrorCode);

                // Explicit open codes (Open, FOK) and close codes (Close, CloseToady, CloseYD,
                // RollCloseYDRollOpenToday) take priority. Only after them do stocks fall back to
                // side, buy meaning open and sell meaning close, followed by Cover, Arbitrage and
                // BorrowStock.
                if (tcoreReport.PositionEffect == (int)EOpenCloseRule.Open || tcoreReport.PositionEffect == (int)EOpenCloseRule.FOK)
                {
                    report.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == (int)EOpenCloseRule.Close || tcoreReport.PositionEffect == (int)EOpenCloseRule.CloseToady || tcoreReport.PositionEffect == (int)EOpenCloseRule.CloseYD || tcoreReport.PositionEffect == (int)EOpenCloseRule.RollCloseYDRollOpenToday)
                {
                    report.OpenClose = OpenCloseType.Close;
                }
                else
                {
                    if (report.SymbolType == SymbolType.Stock && report.BSType.Equals(BSType.Buy))
                    {
                        report.OpenClose = OpenCloseType.Open;
                    }
                    else if (report.SymbolType == SymbolType.Stock && report.BSType.Equals(BSType.Sell))
                    {
                        report.OpenClose = OpenCloseType.Close;
                    }
                    else if (tcoreReport.PositionEffect == (int)EOpenCloseRule.Cover)
                    {
                        report.OpenClose = OpenCloseType.Cover;
                    }
                    else if (tcoreReport.PositionEffect == (int)EOpenCloseRule.Arbitrage)
                    {
                        report.OpenClose = OpenCloseType.Arbitrage;
                    }
                    else if (tcoreReport.PositionEffect == (int)EOpenCloseRule.BorrowStock)
                    {
                        report.OpenClose = OpenCloseType.BorrowStock;
                    }
                    else
                    {
                        // An unmatched PositionEffect is logged, and OpenClose keeps whatever
                        // value the cached report already had.
                        _logManager.Error(string.Format("[{0}] TCoreOrderService Received Undeined PositionEffect: {1}", _shortID, tcoreReport.PositionEffect));
                    }
                }
                report.Side = tcoreReport.Side;
                report.PositionEffect = tcoreReport.PositionEffect;
                report.Synthetic = tcoreReport.GetItemData("Synthetic"); // 重新对单用
                report.SlicedType = tcoreReport.GetItemData("SlicedType"); // Iceberge 新增使用
                report.DiscloseQty = tcoreReport.GetItemData("DiscloseQty"); // Disclosed 新增使用

                // Reaches Touch价
                string strTouchPrice = tcoreReport.GetItemData("TouchPrice");
                Int64 i64TouchPrice = 0;
                // A missing or unparsable touch price becomes 0, because TryParse sets its out
                // value to 0 on failure.
                if (strTouchPrice != "")
                {
                    Int64.TryParse(strTouchPrice, out i64TouchPrice);
                }
                report.TouchPrice = i64TouchPrice;
                report.TouchPriceString = TCoreConvertToDisplay(report.Symbol, i64TouchPrice, -1);

                // 回写分组
                report.Group = tcoreReport.Group;
                // A "^" in the symbol marks a spread; its product name comes from both leg symbols
                // plus the spread type, and a missing spread type defaults to "0".
                if (tcoreReport.Symbol.Contains("^"))
                {
                    string strSpreadType = tcoreReport.GetItemData("SpreadType");
                    if (strSpreadType == "")
                    {
                        strSpreadType = "0";
                    }
                    string strSpreadTypeString = tcoreReport.GetItemData("SpreadTypeString");
                    string productKey, productName;
                    productKey = productName = "";
                    TCoreAPI.Util.GetProductAndProductName(tcoreReport.Symbol, tcoreReport.SymbolA, tcoreReport.SymbolB, strSpreadType, strSpreadTypeString, ref productKey, ref productName);
                    report.ProductName = productName;
                }
                else
                {
                    report.ProductName = TCoreAPI.Util.GetSymbolName(tcoreReport.Symbol);
                }
                // Both branches fall back to the product show name when no name was found.
                if (Utility.IsNullOrEmpty(report.ProductName))
                {
                    report.ProductName = TCoreAPI.Util.GetProductShowName(tcoreReport.Symbol);
                }

                // GA OrderType
                report.GrpAccOrdType = tcoreReport.GetItemData("GrpAcctOrdType");
                report.GrpOrdType = tcoreReport.GetItemData("GrpOrdType");
                // The resource key is built from GrpOrdType, and the raw GrpOrdType is passed as
                // the second argument; the result is converted to a string.
                report.GrpOrdTypeString = _gobalSetting.GetResource($"GrpAccOrdType.{report.GrpOrdType}", report.GrpOrdType).ToString();

                report.GroupBrokerId = tcoreReport.GetItemData("GroupBrokerId");
                report.GroupAccount = tcoreReport.GetItemData("GroupAccount");
                report.ChasePrice = tcoreReport.GetItemData("ChasePrice");

                report.Strategy = tcoreReport.Strategy;

            }
            catch (Exception ex)
            {
                // Any exception is logged with its full text, and null is returned instead of a
                // partly filled report.
                _logManager.Error(string.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, ex.ToString()));
                report = null;
            }
            return report;
        }
    }
}
