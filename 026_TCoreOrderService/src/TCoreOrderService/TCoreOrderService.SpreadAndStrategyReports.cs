/*
 * Turns report callbacks from the trade API into entries fed to _orderWorkSet. Spread reports are
 * fetched by ID, converted by FetchSpreadReport and fed under their channel key. The "ReportReset"
 * ID makes the code clear both spread caches under _SpreadReportLock, raise OnSpreadReportReset
 * and refeed every spread report the API lists. Strategy reports are merged per strategy and per
 * symbol/broker-account into dict_strategy_report and enriched with order settings saved in the
 * strategy history file. Each merged entry gets an exec type and a quantity-weighted average
 * price, is written back to that file with an AllCum flag, and is fed. Filled reports take the
 * same fetch-convert-feed path, and a full report reset disposes the query timer before running
 * the rebuild steps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Rebuilds spread report state from scratch: it empties the caches, notifies subscribers,
        /// lists all spread report IDs from the API and refeeds each one that converts. Any
        /// exception from the outer block is logged and swallowed, so the calling callback never
        /// sees it.
        /// </summary>
        private void DoSpreadReportReset()
        {
            try
            {
                // A timeout of -1 waits indefinitely for the writer lock. Exceptions from Clear
                // are swallowed by the inner catch, so execution always reaches the release below.
                _SpreadReportLock.AcquireWriterLock(-1);
                try
                {
                    _spreadReport_all.Clear();
                    _spreadReport_list_all.Clear();
                }
                catch (Exception)
                {
                }
                // The lock is released before the event fires and before the API is queried, so
                // handlers and the refetch do not run while the writer lock is held.
                _SpreadReportLock.ReleaseWriterLock();
                // Raised after clearing, so subscribers observe the emptied caches before any
                // report is refed.
                if (OnSpreadReportReset != null)
                    OnSpreadReportReset();
                // Query code 16 with an empty key fills the list with spread report IDs. The
                // return value is not checked, so only Count decides how many entries are fetched.
                var reports_spread_all = new TCTradeWrapperAPILib.RPTReports();
                _tradeApi.GetReportData(16, "", reports_spread_all);
                _logManager.Info(string.Format("[{0}] TCoreOrderService DoSpreadReportReset reports.Count={1}", _shortID, reports_spread_all.Count));
                for (int i = 0; i < reports_spread_all.Count; i++)
                {
                    string spdReportId = reports_spread_all.GetReportID(i);
                    var spd = new TCTradeWrapperAPILib.RptSpreadOrder();
                    // Query code 15 fetches one spread report by ID. Only a result of 1 counts as
                    // success; any other code skips that report without logging.
                    int err = _tradeApi.GetReportData(15, spdReportId, spd);
                    if (err == 1)
                    {
                        _logManager.Info(string.Format("[{0}] TCoreOrderService DoSpreadReportReset _tradeApi.GetReportData spread SpdReportID={1} OrderCopies={2} ExecCopies={3} ExecedCopies={4} WaitCopies={5} CumCopies={6} LegQty={7}:{8}:{9}:{10}:{11}"
                            , _shortID, spd.SpdReportID, spd.GetItemValue("OrderCopies"), spd.GetItemValue("ExecCopies"), spd.GetItemValue("ExecedCopies"), spd.GetItemValue("WaitCopies"), spd.GetItemValue("CumCopies"), spd.GetItemValue("LegQtyA"), spd.GetItemValue("LegQtyB"), spd.GetItemValue("LegQtyC"), spd.GetItemValue("LegQtyD"), spd.GetItemValue("LegQtyE")));
                        // FetchSpreadReport may return null, and null results are simply not fed.
                        var spds = FetchSpreadReport(spd);
                        if (spds != null)
                        {
                            var context = new SpreadReportWorkSetDataContext()
                            {
                                Key = spds.ToChannelKey(),
                                Value = spds
                            };
                            _orderWorkSet.Feed(context);
                        }
                    }
                }
            }
            catch (System.Exception wex)
            {
                _logManager.Error(this, wex);
            }
        }
        /// <summary>
        /// Callback for a single spread report ID. The guards run in order: a null work set logs a
        /// warning and returns, a null trade API returns silently, and the sentinel ID triggers the
        /// full rebuild. Any other ID is fetched and fed on its own, and exceptions are logged.
        /// </summary>
        private void TradeApi_OnSpreadReport(string bstrSpdReportID)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeApi_OnSpreadReport[{1}] Start", _shortID, bstrSpdReportID));
            try
            {
                if (_orderWorkSet == null)
                {
                    _logManager.Warn(string.Format("[{0}] TCoreOrderService TradeApi_OnSpreadReport[{1}] fail, _orderWorkSet is null"
                        , _shortID, bstrSpdReportID));
                    return;
                }
                if (_tradeApi == null)
                    return;
                // "ReportReset" is not a real report ID; it tells the handler to rebuild every
                // spread report instead.
                if (bstrSpdReportID == "ReportReset")
                {
                    DoSpreadReportReset();
                    return;
                }
                var spd = new TCTradeWrapperAPILib.RptSpreadOrder();
                int err = _tradeApi.GetReportData(15, bstrSpdReportID, spd);
                if (err == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData update spread SpdReportID={1} OrderCopies={2} ExecCopies={3} ExecedCopies={4} WaitCopies={5} CumCopies={6} LegQty={7}:{8}:{9}:{10}:{11}"
 , _shortID, spd.SpdReportID, spd.GetItemValue("OrderCopies"), spd.GetItemValue("ExecCopies"), spd.GetItemValue("ExecedCopies"), spd.GetItemValue("WaitCopies"), spd.GetItemValue("CumCopies"), spd.GetItemValue("LegQtyA"), spd.GetItemValue("LegQtyB"), spd.GetItemValue("LegQtyC"), spd.GetItemValue("LegQtyD"), spd.GetItemValue("LegQtyE")));
                    var spds = FetchSpreadReport(spd);
                    if (spds != null)
                    {
                        var context = new SpreadReportWorkSetDataContext()
                        {
                            Key = spds.ToChannelKey(),
                            Value = spds
                        };
                        _orderWorkSet.Feed(context);
                    }
                }
            }
            catch (System.Exception wex)
            {
                _logManager.Error(this, wex);
            }
        }

        /// <summary>
        /// Splits the symbol on dots and looks only at the fifth segment (index 4). HOT is replaced
        /// by the "HotMonth" lookup and HOT2 by the "HotMonth2" lookup. Symbols with four or fewer
        /// segments, or with any other fifth segment, come back unchanged. For example, a symbol
        /// "a.b.c.d.HOT" is replaced by whatever GetSingleInstrumentInfo returns for HotMonth.
        /// </summary>
        string ConvertFromHOT(string strSymbol)
        {
            string newSym = strSymbol;
            var ss = strSymbol.Split('.');
            if (ss.Length > 4)
            {
                if (ss[4] == "HOT")
                {
                    newSym = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
                }
                else if (ss[4] == "HOT2")
                {
                    newSym = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
                }
            }
            return newSym;
        }

        /// <summary>
        /// Merges one strategy report into an aggregate per strategy and per symbol/broker-account.
        /// It overrides fields from the saved order setting, recomputes the aggregate's exec type
        /// and average price, persists a record plus an AllCum flag to the history file, and feeds
        /// the aggregate to the work set. Reports whose strategy ID has no name in either settings
        /// file are dropped silently.
        /// </summary>
        public void HandleStrategyReport(StrategyReport strategyReport)
        {
            if (strategyReport == null)
                return;
            // Every report passing through here is tagged as a strategy order, whether or not it
            // is later merged.
            strategyReport.GroupOrderType = GroupOrderType.StrategyOrder;
            var strategy = strategyReport.Strategy;
            // Drops a prefix up to the first colon only when that colon comes before the first
            // underscore. "P:12_3_4" becomes "12_3_4". If there is no underscore, IndexOf('_') is
            // -1, the test fails and the prefix stays.
            if (strategy.Contains(":") && strategy.IndexOf(':') < strategy.IndexOf('_')) strategy = strategy.Substring(strategy.IndexOf(':') + 1);
            // The strategy key keeps only the first two underscore segments, so "12_3_4" becomes
            // "12_3", and the ID is the first segment, "12". With two or fewer segments the key
            // stays as it is.
            var paras = strategy.Split('_');
            if (paras.Length > 2)
            {
                strategy = paras[0] + "_" + paras[1];
            }
            string StrategyID = "";
            string StrategyName = "";
            if (paras.Length > 0) StrategyID = paras[0];
            // The name is looked up by strategy ID in the strategy file first. The spread file is
            // consulted only when that lookup gives nothing.
            if (File.Exists(OrderStrategyFile))
            {
                if (!string.IsNullOrEmpty(StrategyID) && string.IsNullOrEmpty(StrategyName)) StrategyName = TCoreAPI.Util.ReadString(StrategyID, "Name", "", OrderStrategyFile);
            }
            if (string.IsNullOrEmpty(StrategyName))
            {
                if (File.Exists(OrderSpreadFile))
                {
                    if (!string.IsNullOrEmpty(StrategyID) && string.IsNullOrEmpty(StrategyName)) StrategyName = TCoreAPI.Util.ReadString(StrategyID, "Name", "", OrderSpreadFile);
                }
            }
            // A non-empty name is the gate for all merging, persisting and feeding below.
            if (!string.IsNullOrEmpty(StrategyID) && !string.IsNullOrEmpty(StrategyName))
            {
                // Each strategy has its own inner dictionary, keyed by "symbol,broker-account".
                if (!dict_strategy_report.ContainsKey(strategy))
                {
                    dict_strategy_report[strategy] = new Dictionary<string, StrategyReport>();
                }
                // The converted symbol, not the raw one, forms both the history setting key and
                // the aggregate key.
                var symbol = ConvertFromHOT(strategyReport.Symbol);
                // Reads the saved order setting stored under
                // "OrderSetting_<symbol>,<broker>-<account>" in the strategy's section. The result
                // is empty when no setting is stored.
                var strStrategyHistory = TCoreAPI.Util.ReadString(strategy, "OrderSetting_" + symbol + "," + strategyReport.BrokerID + "-" + strategyReport.Account, "", OrderStrategyHistoryFile);
                // These start as sentinels (NoneOrder, Undefined, -1) meaning "not found", so only
                // fields actually present in the history override the incoming report.
                OrderType originalOrderType = OrderType.NoneOrder;
                OpenCloseType originalPositionEffect = OpenCloseType.Undefined;
                int originalTimeInForce = -1;
                int originalOrderQty = -1;
                int originalSide = -1;
                if (!string.IsNullOrEmpty(strStrategyHistory))
                {
                    JObject jObject = null;
                    try
                    {
                        // A parse error is swallowed, and JSON that is not an object becomes null
                        // through the 'as' cast. In both cases the else branch parses the text as
                        // comma-separated fields.
                        jObject = JsonConvert.DeserializeObject(strStrategyHistory) as JObject;
                    }
                    catch (JsonException)
                    {
                    }
                    if (jObject != null)
                    {
                        if (jObject["OrderType"] != null)
                        {
                            // Unrecognised strings leave the sentinel in place, so the report
                            // keeps its own value.
                            switch (jObject["OrderType"].ToString())
                            {
                                case "MARKET":
                                    originalOrderType = OrderType.Market;
                                    break;
                                case "LIMIT":
                                    originalOrderType = OrderType.Limit;
                                    break;
                                case "HIT":
                                    originalOrderType = OrderType.HitOffer;
                                    break;
                                case "JOIN":
                                    originalOrderType = OrderType.Join;
                                    break;
                            }
                        }
                        if (jObject["OpenClose"] != null)
                        {
                            switch (jObject["OpenClose"].ToString())
                            {
                                case "Auto":
                                    originalPositionEffect = OpenCloseType.Auto;
                                    break;
                                case "Open":
                                    originalPositionEffect = OpenCloseType.Open;
                                    break;
                                case "Close":
                                    originalPositionEffect = OpenCloseType.Close;
                                    break;
                                case "CoveredFlag_Open":
                                    originalPositionEffect = OpenCloseType.CoveredFlagOpen;
                                    break;
                                case "CoveredFlag_Close":
                                    originalPositionEffect = OpenCloseType.CoveredFlagClose;
                                    break;
                            }
                        }
                        if (jObject["TimeInForce"] != null)
                        {
                            // Text names map to numbers: ROD to 1, IOC to 2 and FOK to 3. These
                            // numbers are copied into TimeInForce below.
                            switch (jObject["TimeInForce"].ToString())
                            {
                                case "ROD":
                                    originalTimeInForce = 1;
                                    break;
                                case "IOC":
                                    originalTimeInForce = 2;
                                    break;
                                case "FOK":
                                    originalTimeInForce = 3;
                                    break;
                            }
                        }
                        if (jObject["OrderQty"] != null)
                        {
                            int oq;
                            // A non-numeric quantity resets to the sentinel, which means the
                            // report's own SendQty is kept.
                            if (int.TryParse(jObject["OrderQty"].ToString(), out oq))
                                originalOrderQty = oq;
                            else
                                originalOrderQty = -1;
                        }
                        if (jObject["Side"] != null)
                        {
                            int side;
                            if (int.TryParse(jObject["Side"].ToString(), out side))
                                originalSide = side;
                            else
                                originalSide = -1;
                        }
                    }
                    else
                    {
                        // In the comma form, field 0 is the order type name, field 2 is a numeric
                        // time in force, field 3 is the quantity and field 4 is the side. Field 1
                        // is not read, and open/close cannot be set from this form. For example,
                        // "LIMIT,x,2,5,1" gives Limit, time in force 2, quantity 5 and side 1.
                        string[] items = strStrategyHistory.Split(',');
                        if (items.Length > 0)
                        { 
                            switch (items[0])
                            {
                                case "MARKET":
                                    originalOrderType = OrderType.Market;
                                    break;
                                case "LIMIT":
                                    originalOrderType = OrderType.Limit;
                                    break;
                                case "HIT":
                                    originalOrderType = OrderType.HitOffer;
                                    break;
                                case "JOIN":
                                    originalOrderType = OrderType.Join;
                                    break;
                            }
                        }
                        if (items.Length > 2)
                        {
                            int tif;
                            if (int.TryParse(items[2], out tif))
                                originalTimeInForce = tif;
                            else
                                originalTimeInForce = -1;
                        }
                        if (items.Length > 3)
                        {
                            int qt;
                            if (int.TryParse(items[3], out qt))
                                originalOrderQty = qt;
                            else
                                originalOrderQty = -1;
                        }
                        if (items.Length > 4)
                        {
                            int side;
                            if (int.TryParse(items[4], out side))
                                originalSide = side;
                            else
                                originalSide = -1;
                        }
                    }
                }

                // Each override is applied independently, so a partial setting changes only the
                // fields it supplied.
                if (originalOrderType != OrderType.NoneOrder)
                {
                    strategyReport.OrderType = originalOrderType;
                }
                if (originalTimeInForce != -1)
                {
                    strategyReport.TimeInForce = originalTimeInForce;
                }
                if (originalOrderQty != -1)
                {
                    strategyReport.SendQty = originalOrderQty;
                }
                if (originalSide != -1)
                {
                    // Side 1 means Buy. Any other value except the -1 sentinel means Sell.
                    strategyReport.BSType = (originalSide == 1 ? BSType.Buy : BSType.Sell);
                }
                if (originalPositionEffect != OpenCloseType.Undefined)
                {
                    strategyReport.OpenClose = originalPositionEffect;
                }
                var brokerAccount = strategyReport.BrokerID + "-" + strategyReport.Account;
                // The first report seen for a key becomes the aggregate object itself. Later
                // reports only refresh the aggregate fields assigned below, so its other fields
                // keep the first report's values.
                if (!dict_strategy_report[strategy].ContainsKey(symbol + "," + brokerAccount))
                {
                    dict_strategy_report[strategy][symbol + "," + brokerAccount] = strategyReport;
                }
                // ExecType 12 can create the aggregate but is not stored in AllReports, persisted
                // or fed.
                if (strategyReport.ExecType == 12)
                {
                    return;
                }
                // AllReports is keyed by ReportID, so a repeated ID replaces the earlier entry
                // instead of being counted twice in the average.
                dict_strategy_report[strategy][symbol + "," + brokerAccount].AllReports[strategyReport.ReportID] = strategyReport;
                // Only ExecType 11 or 0 moves the aggregate's transaction times and ReportID
                // forward to this report.
                if (strategyReport.ExecType == 11 || strategyReport.ExecType == 0)
                {
                    dict_strategy_report[strategy][symbol + "," + brokerAccount].TransactDate = strategyReport.TransactDate;
                    dict_strategy_report[strategy][symbol + "," + brokerAccount].TransactDateTime = strategyReport.TransactDateTime;
                    dict_strategy_report[strategy][symbol + "," + brokerAccount].TransactTime = strategyReport.TransactTime;
                    dict_strategy_report[strategy][symbol + "," + brokerAccount].ReportID = strategyReport.ReportID;
                }
                else if (strategyReport.ExecType == 10)
                {
                    strategyReport.ExecType = 10;
                }
                // The exec type is derived from the aggregate's own quantities, not from the
                // incoming report.
                var strategyExecType = MakeStrategyExecType(dict_strategy_report[strategy][symbol + "," + brokerAccount]);
                dict_strategy_report[strategy][symbol + "," + brokerAccount].ExecType = strategyExecType;
                // The average is recomputed over every stored report each time, not updated
                // incrementally.
                dict_strategy_report[strategy][symbol + "," + brokerAccount].AvgPrice = CalculateStrategyAvgPrice(dict_strategy_report[strategy][symbol + "," + brokerAccount].AllReports);
                // The average is truncated to long and formatted with -2. Commas are stripped
                // because the record written below is comma-separated.
                dict_strategy_report[strategy][symbol + "," + brokerAccount].AvgPriceString = TCoreConvertToDisplay(symbol, (long)dict_strategy_report[strategy][symbol + "," + brokerAccount].AvgPrice, -2).Replace(",", "");
                // Price and PriceString always come from the most recent report.
                dict_strategy_report[strategy][symbol + "," + brokerAccount].Price = strategyReport.Price;
                dict_strategy_report[strategy][symbol + "," + brokerAccount].PriceString = strategyReport.PriceString;

                // Builds a 15-field comma-separated record whose field at index 3 is the ExecType.
                // That is the field the AllCum check reads back.
                var strRecord =
                dict_strategy_report[strategy][symbol + "," + brokerAccount].SendQty
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].StrategyCumQty
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].StrategyLeavesQty
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].ExecType
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].OrderType
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].PriceString
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].AvgPriceString
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].PositionEffect
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].TimeInForce
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].TransactDateTime.ToString("yyyy/MM/dd HH:mm:ss")
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].BrokerID
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].Account
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].Side
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].OrderQty
                + "," +
                dict_strategy_report[strategy][symbol + "," + brokerAccount].ReportID;

                // The record goes under "symbol,broker-account", a key different from the
                // "OrderSetting_" key read earlier, so the saved setting is not overwritten.
                TCoreAPI.Util.WriteString(strategy, symbol + "," + brokerAccount, strRecord, OrderStrategyHistoryFile);

                List<string> strategyKeys = new List<string>();
                string AllCum = "0";
                // Removing the "OrderSetting_" prefix from each setting key gives the record key
                // of each configured leg.
                string[] allkeys = TCoreAPI.Util.ReadKeys(strategy, OrderStrategyHistoryFile);
                foreach (var key in allkeys)
                {
                    if (key.StartsWith("OrderSetting_"))
                    {
                        string strategyKey = key.Replace("OrderSetting_", "");
                        strategyKeys.Add(strategyKey);
                    }
                }
                if (strategyKeys.Count > 0)
                {
                    bool bAllCum = true;
                    // AllCum becomes "1" only when every configured leg has a record with more
                    // than three fields whose index 3 is "102". A missing record, a short record
                    // or any other value makes it "0", and so does having no setting keys at all.
                    foreach (var strategyKey in strategyKeys)
                    {
                        string strCum = TCoreAPI.Util.ReadString(strategy, strategyKey, "", OrderStrategyHistoryFile);
                        if (string.IsNullOrEmpty(strCum))
                        {
                            bAllCum = false;
                            break;
                        }
                        var items = strCum.Split(',');
                        if (items.Length <= 3)
                        {
                            bAllCum = false;
                            break;
                        }
                        var exectype = items[3];
                        if (exectype != "102")
                        {
                            bAllCum = false;
                            break;
                        }
                    }
                    if (bAllCum)
                    {
                        AllCum = "1";
                    }
                    else
                    {
                        AllCum = "0";
                    }
                }
                else
                {
                    AllCum = "0";
                }
                // The flag is rewritten on every merged report, replacing the previous value.
                TCoreAPI.Util.WriteString(strategy, "AllCum", AllCum, OrderStrategyHistoryFile);

                // The aggregate is fed, not the incoming report, so consumers always see the
                // merged state.
                var strategyContext = new StrategyReportWorkSetDataContext()
                {
                    Key = dict_strategy_report[strategy][symbol + "," + brokerAccount].ToChannelKey(),
                    Value = dict_strategy_report[strategy][symbol + "," + brokerAccount]
                };
                _orderWorkSet.Feed(strategyContext);
            }
        }
        /// <summary>
        /// Computes a quantity-weighted mean of each report's AvgPrice by CumQty using integer
        /// division, which truncates. For example, reports with (100, 2) and (110, 1) give (200 +
        /// 110) / 3 = 103. It returns 0 when the total quantity is zero, which includes an empty
        /// map.
        /// </summary>
        private long CalculateStrategyAvgPrice(Dictionary<string, StrategyReport> mapReport)
        {
            List<KeyValuePair<string, StrategyReport>> listReport = mapReport.ToList();
            long totalPrice = 0;
            long totalCumQty = 0;
            for (int i = 0; i < listReport.Count; i++)
            {
                StrategyReport report = listReport[i].Value;
                totalPrice += report.AvgPrice * report.CumQty;
                totalCumQty += report.CumQty;
            }
            if (totalCumQty == 0)
            {
                return 0;
            }
            return totalPrice / totalCumQty;
        }

        /// <summary>
        /// The order of the checks decides the result. ExecType 11 or 15 is Rejected regardless of
        /// quantities. Otherwise the result is Trade once StrategyCumQty reaches SendQty, Canceled
        /// when nothing is left, and PartTrade in any other case. With SendQty 10 and cum 4, leaves
        /// 0 gives Canceled and leaves 6 gives PartTrade; SendQty 0 gives Trade.
        /// </summary>
        private int MakeStrategyExecType(StrategyReport objStrategyReport)
        {
            if (objStrategyReport.ExecType == 11)
            {
                return (int)EnumExecType.ExecRejected;
            }
            if (objStrategyReport.ExecType == 15)
            {
                return (int)EnumExecType.ExecRejected;
            }
            if (objStrategyReport.SendQty <= objStrategyReport.StrategyCumQty)
            {
                return (int)EnumExecType.ExecTrade;
            }
            if (objStrategyReport.StrategyLeavesQty == 0)
            {
                return (int)EnumExecType.ExecCanceled;
            }
            return (int)EnumExecType.ExecPartTrade;
        }

        /// <summary>
        /// Returns the SubIds of the cached execution report, or a new empty list when the ID is
        /// unknown, so callers never receive null for an unknown ID.
        /// </summary>
        public List<string> GetSubOrderReportID(string ReportID)
        {
            if (_executionReport_all.ContainsKey(ReportID))
            {
                return _executionReport_all[ReportID].SubIds;
            }
            return new List<string>();
        }

        /// <summary>
        /// Handles a full report reset. Query code 3 is used here only to log the count. The reload
        /// timer is disposed and nulled so it cannot fire during the rebuild. The reset,
        /// leaves-quantity clearing, recovery and working-quantity steps then run in sequence, and
        /// leavesqtyWorker resumes after them.
        /// </summary>
        public void TradeAPI_OnReportReset()
        {
            var report = new TCTradeWrapperAPILib.RPTReports();
            _tradeApi.GetReportData(3, "", report);
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnReportReset count={1}"
              , _shortID, report.Count));
            if (reloadTimer_queryOrder != null)
            {
                reloadTimer_queryOrder.Dispose();
                reloadTimer_queryOrder = null;
            }
            DoReportReset();
            ClearLeavesQty();
            RecoveringReport();
            SetWorkingQty();
            leavesqtyWorker.Resume();
        }

        /// <summary>
        /// Fetches one filled report with query code 0 and feeds it when it converts. A null work
        /// set logs a warning and a null trade API is skipped silently. Unlike the spread callback,
        /// the End line is logged on every path.
        /// </summary>
        public void TradeAPI_OnFilledReport(string reportId)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnFilledReport[{1}] Start", _shortID, reportId));
            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService TradeAPI_OnFilledReport[{1}] fail, _orderWorkSet is null"
                    , _shortID, reportId));
            }
            else if (_tradeApi != null)
            {
                var filled = new TCTradeWrapperAPILib.RptFilledOrder();
                int err = _tradeApi.GetReportData(0, reportId, filled);
                if (err == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData update filled[{1}]"
                        , _shortID, reportId));
                    var wreport = FetchFilledReport(filled);
                    if (wreport != null)
                    {
                        var context = new FilledReportWorkSetDataContext()
                        {
                            Key = wreport.ToChannelKey(),
                            Value = wreport
                        };
                        _orderWorkSet.Feed(context);
                    }
                    else
                    {
                        // A null result from FetchFilledReport is only logged; nothing is fed for
                        // this report.
                        _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] Execution Report Error"
                            , _shortID,
                            reportId
                            ));
                    }
                }
            }
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnFilledReport[{1}] End", _shortID, reportId));
        }

    }
}
