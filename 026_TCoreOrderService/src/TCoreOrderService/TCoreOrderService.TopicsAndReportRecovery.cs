/*
 * Handles the trading API's topic notifications, user-config callbacks and execution reports, and
 * replays stored reports when reports are recovered. TradeApi_OnSetTopic compares the topic string
 * against fixed names: it reformats the cached position display strings, re-queries positions and
 * margin, turns a margin reply into can-open volumes, or publishes on event channels.
 * RecoveringReport walks every report ID the API holds and feeds each execution report to
 * _orderWorkSet. It has RecoveringFilledReport replay that report's fills, holding the newest fill
 * back in lastFillReport so the final one can be flagged IsLast. TradeAPI_OnExecutionReport is the
 * live path for one report ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.Concurrent;
using Puzzle.Predefine.Enum;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using Predefine.Utilities;
using CommonServiceLocator;
using Prism;
using I4Framework;
using System.Diagnostics;
using Puzzle.Predefine.Enum.Services.Order;
using System.IO.Compression;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Dispatches on an exact, case-sensitive match of strTopic. A topic that matches no branch
        /// is ignored. lParam is read only by the paper-trade reset branch, and strParam only by
        /// the process-message and RETURN_USEDMARGIN branches.
        /// </summary>
        private void TradeApi_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            if (strTopic == "ProcessMessageServiceTopicName")
            {
                // The parameter is passed on unchanged to the receive channel that
                // GetReceiveEventPlatform hands to listeners.
                var processMessageEventChannel = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ProcessMessageServiceReceiveChannel);
                processMessageEventChannel.Publish(strParam);
            }
            else if (strTopic == "App_AvgPriceShowDigitLength")
            {
                // 均價小數點位數調整
                _gobalSetting.ClearAvgPriceShowDigitLength();

                // Positions are collected while the lock is held so that OnPosition can be raised
                // after the lock is released.
                List<Position> lstPosition = new List<Position>();
                // A writer lock is taken because every cached Position object's display strings
                // are rewritten in place. The -1 argument waits with no timeout.
                _PositionLock.AcquireWriterLock(-1);
                try
                {
                    foreach (Dictionary<string, Position> dctMd5Pos in this._positions.Values)
                    {
                        foreach (Position pos in dctMd5Pos.Values)
                        {
                            // Prices are scaled by 10^10 and truncated to a long before
                            // formatting. For example, an AveragePrice of 12.5 becomes
                            // 125000000000. The same scale is divided back out in the
                            // RETURN_USEDMARGIN branch.
                            pos.AveragePriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.AveragePrice * 10000000000), -2);
                            pos.OpenPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.OpenPrice * 10000000000), -2);
                            pos.LongAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.LongAvgPrice * 10000000000), -2);
                            pos.ShortAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.ShortAvgPrice * 10000000000), -2);
                            pos.TodayBuyAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodayBuyAvgPrice * 10000000000), -2);
                            pos.TodaySellAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodaySellAvgPrice * 10000000000), -2);
                            pos.TodayNetAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodayNetAvgPrice * 10000000000), -2);
                            lstPosition.Add(pos);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                _PositionLock.ReleaseWriterLock();

                // Events are raised only if a handler is attached. The list is cleared either way.
                if (OnPosition != null)
                {
                    for (int i = 0; i < lstPosition.Count; i++)
                    {
                        Position position = lstPosition[i];
                        // The third argument is true only for the final position, so a listener
                        // can tell when the batch is complete. With three positions, the flags are
                        // false, false, true. With no positions, no event is raised.
                        if (i == lstPosition.Count - 1)
                        {
                            OnPosition(position, string.Empty, true);
                        }
                        else
                        {
                            OnPosition(position, string.Empty, false);
                        }
                    }
                }
                lstPosition.Clear();

                return;
            }
            else if (strTopic == "App_ShortDollarGreeks")
            {
                // Reads the Common/ShortDollarGreeks entry from UserSetting.ini under the
                // application root, decoded as UTF-8 with a 1024 buffer and an empty-string
                // default. The cached copy in _gobalSetting is cleared after the read.
                ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024);
                _gobalSetting.ClearShortDollarGreeks();

                // Empty filters with a null fourth argument re-query positions so they come back
                // under the new setting.
                QueryPosition(string.Empty, string.Empty, string.Empty, null, string.Empty);

                return;
            }
            else if (strTopic == "App_OrderBoxClickType")
            {
                // This branch only drops the cached setting. Nothing is re-queried or republished.
                _gobalSetting.ClearOrderBoxClickType();
                return;
            }
            else if (strTopic == "App_MarginIsInteger")
            {
                // Follows the same lock-collect-publish pattern as the average-price branch. Here
                // it rewrites the cost, profit, market-value, margin and commission strings with
                // the -3 mode argument instead of -2.
                _gobalSetting.ClearMarginIsIntegerType();
                List<Position> lstPosition = new List<Position>();
                _PositionLock.AcquireWriterLock(-1);
                try
                {
                    foreach (Dictionary<string, Position> dctMd5Pos in this._positions.Values)
                    {
                        foreach (Position pos in dctMd5Pos.Values)
                        {
                            pos.OpenCostString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.OpenCost * 10000000000), -3);
                            pos.PositionCostString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.PositionCost * 10000000000), -3);
                            pos.FloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.FloatProfitByDate * 10000000000), -3);
                            pos.FloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.FloatProfitByTrade * 10000000000), -3);
                            pos.LongFloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.LongFloatProfitByDate * 10000000000), -3);
                            pos.ShortFloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.ShortFloatProfitByDate * 10000000000), -3);
                            pos.LongFloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.LongFloatProfitByTrade * 10000000000), -3);
                            pos.ShortFloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.ShortFloatProfitByTrade * 10000000000), -3);
                            pos.CloseProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.CloseProfitByDate * 10000000000), -3);
                            pos.CloseProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.CloseProfitByTrade * 10000000000), -3);
                            pos.TodayProfitString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodayProfit * 10000000000), -3);
                            pos.TotalProfitString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TotalProfit * 10000000000), -3);
                            // PosDelta is formatted with a plain ToString, not with the
                            // symbol-aware converter.
                            pos.PosDeltaString = pos.PosDelta.ToString();

                            // Dollar greeks are refreshed for each position here as well, inside
                            // the same writer lock.
                            UpdateDollarGreeksString(pos);

                            pos.MarketPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.MarketPrice * 10000000000), -3);
                            pos.TheoMktValString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TheoMktVal * 10000000000), -3);
                            pos.UsedMarginString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.UsedMargin * 10000000000), -3);
                            pos.CommissionString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.Commission * 10000000000), -3);
                            pos.EstCommissionString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.EstCommission * 10000000000), -3);
                            pos.FrozenMarginString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.FrozenMargin * 10000000000), -3);

                            lstPosition.Add(pos);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                _PositionLock.ReleaseWriterLock();

                if (OnPosition != null)
                {
                    for (int i = 0; i < lstPosition.Count; i++)
                    {
                        Position position = lstPosition[i];
                        if (i == lstPosition.Count - 1)
                        {
                            OnPosition(position, string.Empty, true);
                        }
                        else
                        {
                            OnPosition(position, string.Empty, false);
                        }
                    }
                }
                lstPosition.Clear();
                // After the cached strings are republished, positions and margin are queried
                // again, so the fresh replies arrive after the local update.
                QueryPosition(string.Empty, string.Empty, string.Empty, null, string.Empty);
                QueryMargin(string.Empty, string.Empty, string.Empty);
                return;
            }
            else if (strTopic == "RETURN_USEDMARGIN")
            {
                // The expected payload is account@brokerKey@scaledMargin. For example,
                // "ACC@BRK:svr:7001@25000000000000" splits into three parts. Any other part count
                // skips the whole branch.
                string[] strParams = strParam.Split('@');

                if (strParams.Count() == 3)
                {
                    // Rebuilds the first two parts as "ACC@BRK:svr:7001". This is the key under
                    // which a pending request must sit in _WaitMarginTopic.
                    string strACCKey = string.Format("{0}@{1}", strParams[0], strParams[1]);
                    string marginStr = strParams[2];

                    string account = strParams[0];
                    // The middle part splits on ':' into broker, url and port. Missing trailing
                    // pieces stay empty, so "BRK" alone yields an empty url and port.
                    string[] accKey = strParams[1].Split(':');
                    string broker = "";
                    string url = "";
                    string port = "";
                    if (accKey.Length > 0) broker = accKey[0];
                    if (accKey.Length > 1) url = accKey[1];
                    if (accKey.Length > 2) port = accKey[2];

                    long tmpMargin;
                    // If parsing fails, tmpMargin is 0. Margin is then 0, and the code takes the
                    // -1 branch further down.
                    long.TryParse(marginStr, out tmpMargin);
                    decimal Margin = 0;
                    // Int64.MinValue is kept as-is rather than scaled. That lets the later branch
                    // recognise it by comparing Margin with Int64.MinValue.
                    if (tmpMargin == Int64.MinValue)
                    {
                        Margin = new decimal(Int64.MinValue);
                    }
                    else
                    {
                        // Undoes the 10^10 scale. In the example, 25000000000000 becomes a Margin
                        // of 2500.
                        Margin = System.Convert.ToDecimal(tmpMargin) / 10000000000;
                    }
                    // 比對這一個Topic，是否為CanOpenVolume，如果有，就作為判斷式

                    string sourcesymbol = "";

                    _logManager.Debug(this, "[TradeApi_OnSetTopic] topic=RETURN_USEDMARGIN strParam=" + strParam);

                    // Finds the request waiting for this account key and removes it. Each margin
                    // reply therefore serves one pending request, and a reply with no pending
                    // request updates nothing.
                    foreach (string key in _WaitMarginTopic.Keys)
                    {
                        if (key == strACCKey)
                        {
                            sourcesymbol = _WaitMarginTopic[key];
                            string outs;
                            _WaitMarginTopic.TryRemove(key, out outs);
                            break;
                        }
                    }

                    // From here on, the code runs only when a pending request supplied a source
                    // symbol.
                    if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(sourcesymbol))
                    {
                        // 得到symbol的類型，才知道回推為BS都是可下的or B才可下
                        SimpleTCSymbol st = new SimpleTCSymbol(account);

                        // 因為要讀取帳號內數值，所以要改為不含URL for URES
                        string acckey = string.Format("{0}-{1}", broker, port);

                        // The balance map is read under the margin reader lock. The per-key
                        // dictionary itself is used after the lock is released.
                        _MarginLock.AcquireReaderLock(-1);
                        // The lookup key drops the url, so "BRK" and "7001" give "BRK-7001". If
                        // the key is absent, FirstOrDefault yields a default pair whose Value is
                        // null, and the calculation is skipped.
                        Dictionary<string, BalanceMargin> balancemargindata = _balMargins.FirstOrDefault(p => p.Key == acckey).Value;
                        _MarginLock.ReleaseReaderLock();

                        if (balancemargindata != null)
                        {
                            // 計算Balance的Excess / Margin
                            //预估可开量=超额保证金/开仓时需要的保证金
                            try
                            {
                                decimal excess;
                                // 只有一筆資料，所以可直接使用First取出即可
                                decimal.TryParse(balancemargindata.FirstOrDefault().Value.ExcessEquity, out excess);
                                // Excess comes from the first balance entry. A failed parse leaves
                                // excess at 0, which falls through to the later branches. If the
                                // inner map is empty, reading Value throws and the catch logs it
                                // without updating volumes.
                                if (excess > 0 && Margin > 0)
                                {
                                    // 可開張數顯示為整數
                                    long qty = (long)(excess / Margin);
                                    _logManager.Debug(this, "[TradeApi_OnSetTopic] UpdateCanOpenVolume BSType.Sell ExcessEquity=" + excess.ToString() + " Margin=" + Margin.ToString() + " qty=" + qty.ToString());
                                    // The long cast truncates the quotient. For example, an
                                    // ExcessEquity of 12000 with a Margin of 2500 gives 4.8, so
                                    // qty is 4. The sell side is always updated, and the buy side
                                    // only when the SymbolType of st is Future.
                                    UpdateCanOpenVolume(BSType.Sell, qty, sourcesymbol);
                                    if (st.SymbolType == SymbolType.Future)
                                    {
                                        _logManager.Debug(this, "[TradeApi_OnSetTopic] UpdateCanOpenVolume BSType.Buy ExcessEquity=" + excess.ToString() + " Margin=" + Margin.ToString() + " qty=" + qty.ToString());
                                        UpdateCanOpenVolume(BSType.Buy, qty, sourcesymbol);
                                    }
                                }
                                else if (Margin == Int64.MinValue)
                                {
                                    // The Int64.MinValue marker is passed unchanged as the volume
                                    // for the same sides.
                                    UpdateCanOpenVolume(BSType.Sell, Int64.MinValue, sourcesymbol);
                                    if (st.SymbolType == SymbolType.Future)
                                    {
                                        UpdateCanOpenVolume(BSType.Buy, Int64.MinValue, sourcesymbol);
                                    }
                                }
                                else
                                {
                                    // 無法算出可用數量
                                    UpdateCanOpenVolume(BSType.Sell, -1, sourcesymbol);
                                    // -1 is sent when excess or Margin is not positive and Margin
                                    // is not the marker, for example when Margin is zero because
                                    // the parse failed.
                                    if (st.SymbolType == SymbolType.Future)
                                    {
                                        UpdateCanOpenVolume(BSType.Buy, -1, sourcesymbol);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }

                        }

                    }
                
                }
            }
            else if (strTopic == "InvestGroupSettingChange")
            {
                // The investment-group settings topic is handled entirely by PortfolioUpdate,
                // which receives no parameters.
                PortfolioUpdate();

            }
            else if (strTopic == "PAPER.TRADE.RESET.POSITION")
            {
                _logManager.Debug("[TradeApi_OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam.ToString());

                //本事件會在模擬交易重置部位時發送
                //目前處理重置部位時要砍掉庫存作業，但是如果不歸零庫存部位，畫面上會出現0的鬼部位
                //因此若有收到本事件時會再做一次查詢部位
                if (lParam == 1) // 模擬交易下收到本事件代表重置部位開始
                {
                    // Other lParam values are only logged. The clear is published before the query
                    // so that the fresh replies are not wiped out by the clear.
                    _logManager.Debug("[TradeApi_OnSetTopic] send ClearPositionPlatform message");
                    //先清空原有部位 畫面跑0
                    EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ClearPositionPlatform).Publish("");

                    _logManager.Debug("[TradeApi_OnSetTopic] do QueryPosition by " + strTopic);
                    //再用硬要求拿新的部位回覆
                    QueryPosition(string.Empty, string.Empty, string.Empty, null, "", true);
                }
            }
        }

        /// <summary>
        /// Only logs the query key and the config text. Nothing is stored or forwarded.
        /// </summary>
        public void TradeAPI_OnUserAppConfig(string queryKey, string appConfig)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnUserAppConfig[{1},{2}] ", _shortID, queryKey, appConfig));

        }
        /// <summary>
        /// Replays the fills of one execution report, indexed from 0 to FilledOrdersCount - 1. Each
        /// fill is emitted one step late: the previously held fill is fed when the next one
        /// arrives, and the newest is kept in lastFillReport. RecoveringReport feeds the last held
        /// fill after its loop. With bReportReset true, no fill is marked IsLast here.
        /// </summary>
        protected void RecoveringFilledReport(TCTradeWrapperAPILib.RPTExecutionReport executionReport, bool isGroupHeader, bool bReportReset)
        {
            //recovering filled
            
            for(int i = 0; i < executionReport.FilledOrdersCount; i++)
            {
                // Each fill is addressed as "<ReportID>-<index>". For example, the third fill of
                // report R1 is "R1-2".
                string cIndex = String.Format("{0}-{1}", executionReport.ReportID, i);
                TCTradeWrapperAPILib.RptFilledOrder tcFilledReport = new TCTradeWrapperAPILib.RptFilledOrder();
                // Fills for which GetReportData does not return 1 are skipped silently, and the
                // indexes after them are still tried.
                if (_tradeApi.GetReportData(0, cIndex, tcFilledReport) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData recovering filled[{1}]", _shortID ,cIndex));
                    Puzzle.Predefine.Domains.Services.Order.FilledReport filledReport = FetchFilledReport(tcFilledReport);
                    if(filledReport!=null)
                    {
                        var isLast = false;
                        // IsLast is true only for the final index when bReportReset is false. The
                        // only call in RecoveringReport passes true.
                        if(!bReportReset && i==executionReport.FilledOrdersCount-1)
                        {
                            isLast = true;
                        }
                        filledReport.IsLast = isLast;
                        if (isGroupHeader)
                        {
                            // Group-header fills get a key made of "GR" plus their ReportID, which
                            // replaces the key FetchFilledReport produced.
                            filledReport.Key = "GR"+filledReport.ReportID;
                        }
                        filledReport.IsRecoveredReport = true;
                        //update last but no exec match filled flag is false.
                        if (lastFillReport != null)
                        {
                            // Feeds the fill held from the previous call, which may belong to an
                            // earlier report. lastFillReport is shared across
                            // RecoveringFilledReport calls until RecoveringReport finishes.
                            var filledReportWorkSetDataContext = new FilledReportWorkSetDataContext
                            {
                                Key = lastFillReport.ToChannelKey(),
                                Value = lastFillReport
                            };
                            _orderWorkSet.Feed(filledReportWorkSetDataContext);
                        }

                        // A clone is held, so the deferred feed and the later IsLast change act on
                        // a separate object from filledReport.
                        lastFillReport = filledReport.GetClone();

                    }
                    else
                    {
                        _logManager.Info(
                            string.Format("[{0}] TCoreOrderService RecoveringFilledReport[{1}] Execution Report Error",_shortID, cIndex));
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds order state from the API's stored reports. It must not overlap with another
        /// run, because lastFillReport is reset at the start and fed at the end.
        /// </summary>
        protected void RecoveringReport()
        {
            // Clears any fill held from an earlier run, so only fills from this pass are fed at
            // the end.
            lastFillReport = null;
            _logManager.Info(
                        string.Format("[{0}] TCoreOrderService RecoveringReport Start", _shortID));

            // With no work set, the run logs a warning and does nothing more. A null _tradeApi
            // just skips to the end log.
            if (_orderWorkSet == null)
            {
                _logManager.Warn(
                    string.Format("[{0}] TCoreOrderService RecoveringReport fail, _orderWorkSet is null", _shortID));
            }
            else
            {

                if (_tradeApi != null)
                {
                    //先取出所有回報次數，依次數CallAPI一次取回回報資料內容                    
                    //先取出
                    TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                    // Request type 3 with an empty key fills reports with the list of stored
                    // report IDs. Each ID is then fetched with request type 0.
                    _tradeApi.GetReportData(3, "", reports);
                    _logManager.Info(
                        string.Format("[{0}] TCoreOrderService RecoveringReport _tradeApi.GetReportData  reports.Count[{1}]",_shortID, reports.Count));

                    string rpId = string.Empty;
                    if (reports.Count > 0)
                    {
                        rpId =  reports.GetReportID(reports.Count - 1);
                    }
                    else
                    {
                        rpId = string.Empty;
                    }

                    Dictionary<string, string> rpIDDict = new Dictionary<string, string>();

                    // Reports are fetched in the API's index order. A report whose fetch does not
                    // return 1 is not fed, not enqueued, and does not wake the strategy worker.
                    for (int i = 0; i < reports.Count; i++)
                    {
                        string rptIds = reports.GetReportID(i);
                        TCTradeWrapperAPILib.RPTExecutionReport rpt = GetReportItem();
                        if (_tradeApi.GetReportData(0, rptIds, rpt) == 1)
                        {
                            // Only the report at the last index is flagged IsLast. If that final
                            // fetch fails, no execution report carries the flag.
                            var isLast = false;
                            if (i == reports.Count - 1)
                            {
                                isLast = true;
                            }
                            ExecutionReport executionReport = FetchExecutionReport(rpt);
                            _logManager.Info(
                                string.Format("[{0}] TCoreOrderService RecoveringReport FetchExecutionReport done... i=[{1}]",_shortID, i));
                            if (executionReport != null)
                            {
                                executionReport.IsLast = isLast;

                                if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(executionReport.OrderID))
                                {
                                    // Leaves quantities are grouped by broker, account, exchange,
                                    // symbol and side, for example "B1-A1:EX-SYM-Buy". Each group
                                    // maps order ID to LeavesQty.
                                    String acckey = string.Format("{0}-{1}:{2}-{3}-{4}",
                                        executionReport.BrokerID,
                                        executionReport.Account,
                                        executionReport.Exchange,
                                        executionReport.Symbol,
                                        executionReport.BSType);
                                    Dictionary<string, int> dctOrd2Qty = null;
                                    try
                                    {
                                        // Creates the inner map the first time a group is seen.
                                        if (_dctLeavesQty.ContainsKey(acckey))
                                        {
                                            dctOrd2Qty = _dctLeavesQty[acckey];
                                        }
                                        else
                                        {
                                            dctOrd2Qty = new Dictionary<string, int>();
                                            _dctLeavesQty[acckey] = dctOrd2Qty;
                                        }
                                        // During recovery, the later report for the same order
                                        // simply overwrites the earlier one, and leavesqtyWorker
                                        // is not resumed. The live path does resume it.
                                        dctOrd2Qty[executionReport.OrderID] = executionReport.LeavesQty;
                                    }
                                    catch (Exception ex)
                                    {
                                        _logManager.Error(
                                            string.Format("[{0}] TCoreOrderService RecoveringReport exception {1}",_shortID, ex.ToString()));
                                    }
                                }


                                _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport _tradeApi.GetReportData [{1}][{3}] recovering execution[{2}] TransactTime={4} Symbol={5} OrderQty={6} LeavesQty={7} ExecType={8} BrokerID={9} Account={10}",
                                    _shortID, i, rptIds, executionReport.ToChannelKey(),
                                    executionReport.TransactTime, executionReport.Symbol, executionReport.OrderQty, executionReport.LeavesQty, executionReport.ExecType, executionReport.BrokerID, executionReport.Account));


                                // Marks the report as recovered before it is fed.
                                executionReport.IsRecoveredReport = true;


                                var executionReportWorkSetDataContext = new ExecutionReportWorkSetDataContext
                                {
                                    Key = executionReport.ToChannelKey(),
									Value = executionReport
                                };

                                // The execution report is fed before its fills are replayed, so
                                // the fills reach the work set after the report they belong to.
                                _orderWorkSet.Feed(executionReportWorkSetDataContext);

                                // rpIDDict ensures each report ID's fills are replayed at most
                                // once per recovery.
                                if (!rpIDDict.ContainsKey(rptIds))
                                {
                                    rpIDDict.Add(rptIds, rptIds);
                                    bool reportReset = true;
                                    // Passes reportReset true, so none of these fills is flagged
                                    // IsLast. The flag is set after the loop instead.
                                    RecoveringFilledReport(rpt, false, reportReset);
                                }

                            }
                            else
                            {
                                _logManager.Info(
                                    string.Format("[{0}] TCoreOrderService RecoveringReport[{1}] Execution Report Error",_shortID, rptIds));
                            }
                            // The raw API object is queued even when FetchExecutionReport returned
                            // null. StrategyReportWorker consumes queue_report.
                            queue_report.Enqueue(rpt);

                            // The worker is created and started on the first report, and resumed
                            // for every later report.
                            if (strategyReportWorker == null)
                            {
                                strategyReportWorker = new StrategyReportWorker(this);// 策略窗用
                                strategyReportWorker.Start();
                            }
                            else
                            {
                                strategyReportWorker.Resume();
                            }
                        }
                    }

                    // start lastfilledreport for execution match
                    if (lastFillReport != null)
                    {
                        // The one fill still held is fed last, flagged IsLast. Nothing is fed if
                        // no fill was recovered.
                        lastFillReport.IsLast = true;
                        var filledReportWorkSetDataContext = new FilledReportWorkSetDataContext
                        {
                            Key = lastFillReport.ToChannelKey(),
                            Value = lastFillReport
                        };

                        _orderWorkSet.Feed(filledReportWorkSetDataContext);

                    }
                }
            }

            _logManager.Info(
                string.Format("[{0}] TCoreOrderService RecoveringReport End", _shortID));
        }

        /// <summary>
        /// Handles a single live report ID in four steps: fetch it, track changes in leaves
        /// quantity, feed the converted report, then queue the raw object for the strategy worker.
        /// Unlike the recovery path, it does not set IsRecoveredReport or replay fills.
        /// </summary>
        public void TradeAPI_OnExecutionReport(string reportId)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[reportId={1}] Start", _shortID, reportId));
            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[reportId={1}] fail, _orderWorkSet is null", _shortID, reportId));
            }
            else if (_tradeApi != null)
            {
                // GetReportItem supplies the API object that GetReportData fills for request type
                // 0.
                TCTradeWrapperAPILib.RPTExecutionReport executionReport = GetReportItem();

                // Becomes true only when an order's leaves quantity is new or has changed. It
                // decides whether leavesqtyWorker is woken.
                bool isOrderQtyUpdate = false;
                if (_tradeApi.GetReportData(0, reportId, executionReport) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport _tradeApi.GetReportData update execution[ReportID={1}][OrderID={2}][ExecType={3}]" +
                                                   "[OrderType={4}][OrderQty={5}][SendQty={6}][CumQty={7}][LeavesQty={8}][PositionEffect={9}][TimeInForce={10}]" +
                                                   "[Price={11}][StopPrice={12}][UserKey1={13}][Side={14}][TouchPrice={15}][ConditionString={16}][Symbol={17}][AvgPrice={18}]]]", _shortID, 
                                                   executionReport.ReportID, executionReport.OrderID, executionReport.ExecType,
                                                   executionReport.OrderType, executionReport.OrderQty, executionReport.GetItemData("SendQty"), executionReport.CumQty, executionReport.LeavesQty, executionReport.PositionEffect, 
                                                   executionReport.TimeInForce, executionReport.Price, executionReport.StopPrice, executionReport.UserKey1, executionReport.Side, executionReport.GetItemData("TouchPrice"), executionReport.GetItemData("ConditionString"), executionReport.Symbol, executionReport.AvgPrice));

                    ExecutionReport report = FetchExecutionReport(executionReport);
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport FetchExecutionReport done... ReportID=[{1}]", _shortID, reportId));
                    // Leaves quantities are tracked only for converted reports that carry an order
                    // ID.
                    if (report != null && !Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(report.OrderID))
                    {
                        // Uses the same broker, account, exchange, symbol and side key as
                        // RecoveringReport, so live updates land in the maps that recovery filled.
                        String acckey = string.Format("{0}-{1}:{2}-{3}-{4}",
                            report.BrokerID,
                            report.Account,
                            report.Exchange,
                            report.Symbol,
                            report.BSType);
                        Dictionary<string, int> dctOrd2Qty = null;
                        try
                        {
                            if (_dctLeavesQty.ContainsKey(acckey))
                            {
                                dctOrd2Qty = _dctLeavesQty[acckey];
                            }
                            else
                            {
                                dctOrd2Qty = new Dictionary<string, int>();
                                _dctLeavesQty[acckey] = dctOrd2Qty;
                            }
                            // A repeated report with the same LeavesQty does not set the flag. For
                            // example, a stored 5 followed by another 5 changes nothing, while 5
                            // followed by 3 stores 3 and sets the flag.
                            if (dctOrd2Qty.ContainsKey(report.OrderID))
                            {
                                if (dctOrd2Qty[report.OrderID]!=report.LeavesQty)
                                {
                                    dctOrd2Qty[report.OrderID] = report.LeavesQty;
                                    isOrderQtyUpdate = true;
                                }
                            }
                            else
                            {
                                // The first report for an order always counts as an update.
                                dctOrd2Qty[report.OrderID] = report.LeavesQty;
                                isOrderQtyUpdate = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(
                                string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport exception {1}", _shortID, ex.ToString()));
                        }
                    }

                    if (report != null)
                    {
                        // Live reports are tagged GroupOrderType.Single before they are fed.
                        report.GroupOrderType = GroupOrderType.Single;
                        var executionReportWorkSetDataContext = new ExecutionReportWorkSetDataContext
                        {
                            Key = report.ToChannelKey(),
                            Value = report
                        };

                        _orderWorkSet.Feed(executionReportWorkSetDataContext);
                    }

                    // The raw report is queued even when conversion returned null, matching the
                    // recovery path.
                    queue_report.Enqueue(executionReport);

                    // Starts the strategy worker on first use, otherwise resumes it.
                    if (strategyReportWorker == null)
                    {

                        strategyReportWorker = new StrategyReportWorker(this);// 策略窗用
                        strategyReportWorker.Start();
                    }
                    else
                    {
                        strategyReportWorker.Resume();
                    }
                }

                // Runs only after a successful fetch changed a quantity. A failed fetch leaves the
                // flag false.
                if (isOrderQtyUpdate)
                {
                    leavesqtyWorker.Resume();
                }
            }
            // This end line is logged on every path, including when the work set is null.
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] End", _shortID, reportId));
        }
    }
}
