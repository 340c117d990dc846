/*
 * Answers strategy and spread report queries and drains the queued position-update notifications.
 * ReplyStrategyReport rebuilds per-symbol order reports from the strategy history file while
 * holding a reader lock. It caches them in dict_strategy_report and pushes them one at a time
 * through OnQueryStrategyReport, with the last one flagged true. QuerySpreadReport wraps an
 * optional symbol filter in a ReportRequest and feeds it to _reportStore; ReplySpreadReport
 * gathers matching spread reports under _SpreadReportLock, sorts them by transaction time and
 * streams them the same way. DoPositionUpdate pairs each static key queue with a dictionary of
 * pending costs, so a key is dispatched to one of the instance's position callbacks only while its
 * dictionary entry is still present.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;

using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using System;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using System.Linq;
using System.Runtime.CompilerServices;
using Puzzle.Predefine.Enum;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService
    {
        /// <summary>
        /// Builds reports only when a subscriber exists and both StrategyGuid and OrderGuid are
        /// set; with either guid empty, reports stays empty and no callback fires at all. An
        /// exception outside the locked block is logged and ends the reply with no callbacks.
        /// </summary>
        private void ReplyStrategyReport(ReportRequest request)
        {
            try
            {
                if (OnQueryStrategyReport != null)
                {
                    var reports = new List<StrategyReport>();

                    // The two guids joined by "_" (for example "S1_O9") name every read from the
                    // history file and also form the outer key of dict_strategy_report.
                    if (!string.IsNullOrEmpty(request.StrategyGuid) && !string.IsNullOrEmpty(request.OrderGuid))
                    {
                        // A timeout of -1 waits for the reader lock without limit.
                        _StrategyReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // If the history file does not exist, nothing is read and the reply
                            // sends no reports.
                            if (System.IO.File.Exists(OrderStrategyHistoryFile))
                            {
                                string[] keys = TCoreAPI.Util.ReadKeys(request.StrategyGuid + "_" + request.OrderGuid, OrderStrategyHistoryFile);

                                // Only keys starting with "TC." count as symbol entries, so
                                // companion keys such as SendTime and the OrderSetting_ entries
                                // are skipped; duplicates are dropped so each symbol yields at
                                // most one report.
                                List<string> tspds = new List<string>();
                                if (keys != null)
                                {
                                    foreach (string s in keys)
                                    {
                                        if (s.StartsWith("TC."))
                                        {
                                            if (!tspds.Contains(s))
                                                tspds.Add(s);
                                        }
                                    }
                                }

                                if (tspds != null && tspds.Count > 0)
                                {
                                    // SendTime becomes the default transaction time of every
                                    // report built below. An empty or unparsable value makes
                                    // DateTime.Parse throw; the catch logs it and no reports are
                                    // sent for this request.
                                    DateTime txTime = DateTime.Parse(TCoreAPI.Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, "SendTime", "", OrderStrategyHistoryFile, "utf-8", 1024));
                                    foreach (string s in tspds)
                                    {
                                        // The per-symbol setting is read from the key
                                        // "OrderSetting_" plus the symbol key. It may be a JSON
                                        // object or a comma-separated list, and any value found
                                        // here takes precedence over the matching field of the
                                        // order record read later.
                                        string orderSet = TCoreAPI.Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, "OrderSetting_" + s, "", OrderStrategyHistoryFile, "utf-8", 1024);
                                        // The values -1 and Undefined mean "not given", and they
                                        // let the code below fall back to the order record.
                                        OrderType orderType = OrderType.Undefined;
                                        int timeInForce = -1;
                                        int sendQty = -1;
                                        int side = -1;
                                        OpenCloseType openClose = OpenCloseType.Undefined;
                                        if (!string.IsNullOrEmpty(orderSet))
                                        {
                                            JObject jObject = null;
                                            // Text that is not JSON throws a JsonException, and
                                            // valid JSON that is not an object becomes null
                                            // through the as cast; in both cases the
                                            // comma-separated branch is used instead.
                                            try
                                            {
                                                jObject = JsonConvert.DeserializeObject(orderSet) as JObject;
                                            }
                                            catch (JsonException)
                                            {
                                                jObject = null;
                                            }
                                            if (jObject != null)
                                            {
                                                // An unrecognised OrderType text leaves orderType as
                                                // Undefined, so the order record's type name can
                                                // still apply.
                                                if (jObject["OrderType"] != null)
                                                {
                                                    switch (jObject["OrderType"].ToString())
                                                    {
                                                        case "MARKET":
                                                            orderType = OrderType.MARKET;
                                                            break;
                                                        case "LIMIT":
                                                            orderType = OrderType.LIMIT;
                                                            break;
                                                        case "HIT":
                                                            orderType = OrderType.HIT;
                                                            break;
                                                        case "JOIN":
                                                            orderType = OrderType.JOIN;
                                                            break;
                                                    }
                                                }

                                                // Only these five texts set openClose; anything else
                                                // keeps Undefined, and the position-effect code from
                                                // the order record then decides.
                                                if (jObject["OpenClose"] != null)
                                                {
                                                    switch (jObject["OpenClose"].ToString())
                                                    {
                                                        case "Auto":
                                                            openClose = OpenCloseType.Auto;
                                                            break;
                                                        case "Open":
                                                            openClose = OpenCloseType.Open;
                                                            break;
                                                        case "Close":
                                                            openClose = OpenCloseType.Close;
                                                            break;
                                                        case "CoveredFlag_Close":
                                                            openClose = OpenCloseType.CoveredFlag_Close;
                                                            break;
                                                        case "CoveredFlag_Open":
                                                            openClose = OpenCloseType.CoveredFlag_Open;
                                                            break;
                                                    }
                                                }

                                                // The time-in-force names map to the integer codes
                                                // ROD 1, IOC 2 and FOK 3, which are the same
                                                // integers the comma form and the order record
                                                // supply directly.
                                                if (jObject["TimeInForce"] != null)
                                                {
                                                    switch (jObject["TimeInForce"].ToString())
                                                    {
                                                        case "ROD":
                                                            timeInForce = 1;
                                                            break;
                                                        case "IOC":
                                                            timeInForce = 2;
                                                            break;
                                                        case "FOK":
                                                            timeInForce = 3;
                                                            break;
                                                    }
                                                }

                                                if (jObject["OrderQty"] != null)
                                                {
                                                    // A quantity or side that is not an integer is reset
                                                    // to -1 rather than left as the 0 that TryParse
                                                    // writes, so the order record's value is used
                                                    // instead.
                                                    if (!int.TryParse(jObject["OrderQty"].ToString(), out sendQty))
                                                        sendQty = -1;
                                                }

                                                if (jObject["Side"] != null)
                                                {
                                                    if (!int.TryParse(jObject["Side"].ToString(), out side))
                                                        side = -1;
                                                }
                                            }
                                            else
                                            {
                                                // The comma form has order type name at position 0,
                                                // time-in-force code at 2, quantity at 3 and side at
                                                // 4. Position 1 is not read and there is no
                                                // open/close slot. For example, "LIMIT,x,2,5,1"
                                                // gives LIMIT, code 2, quantity 5 and side 1.
                                                string[] settings = orderSet.Split(',');
                                                if (settings.Length > 0)
                                                {
                                                    switch (settings[0])
                                                    {
                                                        case "MARKET":
                                                            orderType = OrderType.MARKET;
                                                            break;
                                                        case "LIMIT":
                                                            orderType = OrderType.LIMIT;
                                                            break;
                                                        case "HIT":
                                                            orderType = OrderType.HIT;
                                                            break;
                                                        case "JOIN":
                                                            orderType = OrderType.JOIN;
                                                            break;
                                                    }
                                                }

                                                if (settings.Length > 2)
                                                {
                                                    if (!int.TryParse(settings[2], out timeInForce))
                                                        timeInForce = -1;
                                                }

                                                if (settings.Length > 3)
                                                {
                                                    if (!int.TryParse(settings[3], out sendQty))
                                                        sendQty = -1;
                                                }

                                                if (settings.Length > 4)
                                                {
                                                    if (!int.TryParse(settings[4], out side))
                                                        side = -1;
                                                }
                                            }
                                        }

                                        // The order record is stored under the symbol key itself;
                                        // when it is empty, the symbol produces no report.
                                        string order = TCoreAPI.Util.ReadString(request.StrategyGuid + "_" + request.OrderGuid, s, "", OrderStrategyHistoryFile, "utf-8", 1024);
                                        if (!string.IsNullOrEmpty(order))
                                        {
                                            if (s.StartsWith("TC."))
                                            {
                                                StrategyReport sc = null;
                                                string symbol = s;

                                                // A report already cached for this guid pair and
                                                // symbol is reused as it is, so the record is parsed
                                                // only on the first query for each symbol, and later
                                                // queries return the cached values.
                                                if (dict_strategy_report.ContainsKey(request.StrategyGuid + "_" + request.OrderGuid) && dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid].ContainsKey(symbol))
                                                {
                                                    sc = dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][symbol];
                                                }
                                                if (sc == null)
                                                {
                                                    
                                                        // Fields of the order record are: 0 send qty, 1 cum
                                                        // qty, 2 leaves qty, 3 exec type, 4 order type name,
                                                        // 5 price, 6 avg price, 7 position effect, 8 time in
                                                        // force, 9 transact time, 10 broker ID, 11 account,
                                                        // 12 side, 13 order qty, 14 report ID. A shorter
                                                        // record leaves the missing fields unset.
                                                        string[] setting = order.Split(',');
                                                        sc = new StrategyReport();
                                                        sc.TransactDateTime = txTime;
                                                        // Symbol keeps only the part of the key before the
                                                        // first comma; a key with no comma is used whole.
                                                        sc.Symbol = symbol.Split(',')[0]; 
                                                        sc.Strategy = request.StrategyGuid + "_" + request.OrderGuid;
                                                        sc.SendQty = sendQty;
                                                        // Falls back to field 0 only when the setting gave
                                                        // no quantity; for example, sendQty -1 and the
                                                        // record "10,4,6,..." give SendQty 10.
                                                        if (sc.SendQty == -1 && setting.Length > 0)
                                                        {
                                                            if (int.TryParse(setting[0], out sendQty))
                                                            {
                                                                sc.SendQty = sendQty;
                                                            }
                                                        }

                                                        int cumQty = 0;
                                                        if (setting.Length > 1 && int.TryParse(setting[1], out cumQty))
                                                        {
                                                            sc.CumQty = cumQty;
                                                        }

                                                        int leavesQty = 0;
                                                        if (setting.Length > 2 && int.TryParse(setting[2], out leavesQty))
                                                        {
                                                            sc.LeavesQty = leavesQty;
                                                        }

                                                        int execType = -1;
                                                        if (setting.Length > 3 && int.TryParse(setting[3], out execType))
                                                        {
                                                            sc.ExecType = execType;
                                                        }

                                                        // The order type from the setting wins; field 4 is
                                                        // consulted only while it is still Undefined, and
                                                        // this list accepts more names than the setting
                                                        // parser does.
                                                        sc.OrderType = orderType;
                                                        if (sc.OrderType == OrderType.Undefined && setting.Length > 4)
                                                        {
                                                            switch (setting[4])
                                                            {
                                                                case "Undefined": sc.OrderType = OrderType.Undefined; break;
                                                                case "MARKET": sc.OrderType = OrderType.MARKET; break;
                                                                case "LIMIT": sc.OrderType = OrderType.LIMIT; break;
                                                                case "STOP": sc.OrderType = OrderType.STOP; break;
                                                                case "STOPLIMIT": sc.OrderType = OrderType.STOPLIMIT; break;
                                                                case "TSTOP": sc.OrderType = OrderType.TSTOP; break;
                                                                case "TSTPLMT": sc.OrderType = OrderType.TSTPLMT; break;
                                                                case "MIT": sc.OrderType = OrderType.MIT; break;
                                                                case "LIT": sc.OrderType = OrderType.LIT; break;
                                                                case "TLMT": sc.OrderType = OrderType.TLMT; break;
                                                                case "HIT": sc.OrderType = OrderType.HIT; break;
                                                                case "JOIN": sc.OrderType = OrderType.JOIN; break;
                                                                case "DTS": sc.OrderType = OrderType.DTS; break;
                                                                case "DTSL": sc.OrderType = OrderType.DTSL; break;
                                                                case "BE": sc.OrderType = OrderType.BE; break;
                                                                case "MID": sc.OrderType = OrderType.MID; break;
                                                                case "BST": sc.OrderType = OrderType.BST; break;
                                                                case "BSTL": sc.OrderType = OrderType.BSTL; break;
                                                                case "LVL5MKT": sc.OrderType = OrderType.LVL5MKT; break;
                                                                case "LVL5MKTL": sc.OrderType = OrderType.LVL5MKTL; break;
                                                                case "MTL": sc.OrderType = OrderType.MTL; break;
                                                                case "MWP": sc.OrderType = OrderType.MWP; break;
                                                            }
                                                        }
                                                        if (setting.Length > 5)
                                                        {
                                                            sc.PriceString = setting[5];
                                                        }
                                                        // The average price is copied only once something
                                                        // has filled. For example, a cum qty of 0 leaves
                                                        // AvgPriceString unset even when field 6 is present.
                                                        if (setting.Length > 6 && sc.CumQty > 0)
                                                        {
                                                            sc.AvgPriceString = setting[6];
                                                        }

                                                        int positionEffect;
                                                        if (setting.Length > 7 && int.TryParse(setting[7], out positionEffect))
                                                        {
                                                            sc.PositionEffect = positionEffect;
                                                            // PositionEffect keeps the raw code, but only the
                                                            // listed codes set OpenClose; codes such as 7, 8 or
                                                            // 9 leave it as it was.
                                                            switch (positionEffect)
                                                            {
                                                                case 0: sc.OpenClose = OpenCloseType.Open; break;
                                                                case 1: sc.OpenClose = OpenCloseType.Close; break;
                                                                case 2: sc.OpenClose = OpenCloseType.CloseToday; break;
                                                                case 3: sc.OpenClose = OpenCloseType.CloseYesterday; break;
                                                                case 4: sc.OpenClose = OpenCloseType.Auto; break;
                                                                case 5: sc.OpenClose = OpenCloseType.DayTrade; break;
                                                                case 6: sc.OpenClose = OpenCloseType.DayTradeClose; break;
                                                                case 10: sc.OpenClose = OpenCloseType.CoveredFlag_Open; break;
                                                                case 11: sc.OpenClose = OpenCloseType.CoveredFlag_Close; break;
                                                            }
                                                        }

                                                        // An open/close taken from the JSON setting
                                                        // overrides the value derived from the
                                                        // position-effect code.
                                                        if (openClose != OpenCloseType.Undefined)
                                                            sc.OpenClose = openClose;


                                                        sc.TimeInForce = timeInForce;
                                                        // Field 8 is used only when the setting gave no
                                                        // time-in-force code.
                                                        if (sc.TimeInForce == -1 && setting.Length > 8)
                                                        {
                                                            int timeInForce_;
                                                            if (int.TryParse(setting[8], out timeInForce_))
                                                            {
                                                                sc.TimeInForce = timeInForce_;
                                                            }
                                                        }

                                                        DateTime txDateTime;
                                                        // A parsable time in field 9 replaces the SendTime
                                                        // default for this report only.
                                                        if (setting.Length > 9 && DateTime.TryParse(setting[9], out txDateTime))
                                                        {
                                                            sc.TransactDateTime = txDateTime;
                                                        }

                                                        if (setting.Length > 10)
                                                        {
                                                            sc.BrokerID = setting[10];
                                                        }

                                                        if (setting.Length > 11)
                                                        {
                                                            sc.Account = setting[11];
                                                        }

                                                        // A side from the setting wins over field 12. Side 1
                                                        // gives Buy and 2 gives Sell; any other value leaves
                                                        // BSType as the report's default.
                                                        if (side != -1)
                                                            sc.Side = side;
                                                        else
                                                        {
                                                            int side_;
                                                            if (setting.Length > 12 && int.TryParse(setting[12], out side_))
                                                            {
                                                                sc.Side = side_;
                                                            }
                                                        }
                                                        if (sc.Side == 1)
                                                        {
                                                            sc.BSType = BSType.Buy;
                                                        }
                                                        else if (sc.Side == 2)
                                                        {
                                                            sc.BSType = BSType.Sell;
                                                        }

                                                        int ordQty;
                                                        if (setting.Length > 13 && int.TryParse(setting[13], out ordQty))
                                                        {
                                                            sc.OrderQty = ordQty;
                                                        }

                                                        if (setting.Length > 14)
                                                        {
                                                            sc.ReportID = setting[14];
                                                        }

                                                        // The per-pair dictionary is created when its first
                                                        // symbol is cached.
                                                        if (!dict_strategy_report.ContainsKey(request.StrategyGuid + "_" + request.OrderGuid))
                                                        {
                                                            dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid] = new Dictionary<string, StrategyReport>();
                                                        }
                                                        if (!dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid].ContainsKey(s))
                                                        {
                                                            dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][s] = sc;
                                                        }

                                                        // AllReports on the cached entry is keyed by
                                                        // ReportID. The entry just stored is sc itself, so
                                                        // the report registers itself under its own ID.
                                                        if (!string.IsNullOrEmpty(sc.ReportID))
                                                        {
                                                            dict_strategy_report[request.StrategyGuid + "_" + request.OrderGuid][s].AllReports[sc.ReportID] = sc;
                                                        }

                                                }
                                                // Both freshly built and cached reports are added,
                                                // in the order of the keys from the history file.
                                                if (sc != null)
                                                {
                                                    reports.Add(sc);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        // The reader lock is released after the try/catch, so an exception logged
                        // above still frees it before the callbacks run.
                        _StrategyReportLock.ReleaseReaderLock();
                    }

                    // Every report except the last is sent with false, and the last with true, so
                    // the subscriber can tell when the reply is complete. With an empty list, no
                    // callback is made.
                    for (int i = 0; i < reports.Count; i++)
                    {
                        var report = reports[i];
                        if (i == reports.Count - 1)
                        {
                            OnQueryStrategyReport?.Invoke(report, request.TxID, request.StrategyGuid, request.OrderGuid, true);
                        }
                        else
                        {
                            OnQueryStrategyReport?.Invoke(report, request.TxID, request.StrategyGuid, request.OrderGuid, false);
                        }
                    }
                    reports.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #region QuerySpreadReport
        /// <summary>
        /// Queues a spread-report request instead of answering directly; without a _reportStore it
        /// only logs a warning. A null or empty symbol leaves Symbols empty, and ReplySpreadReport
        /// reads that as no symbol filter.
        /// </summary>
        public void QuerySpreadReport(string symbol, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn($"[{_shortID}] {nameof(TCoreOrderService)} QuerySpreadReport[{symbol}] txid[{txid}] fail, _reportStore is null");
                return;
            }
            _logManager.Info($"[{_shortID}] {nameof(TCoreOrderService)} QuerySpreadReport[{symbol}] txid[{txid}]");
            var symbols = new HashSet<string>();
            if (!string.IsNullOrEmpty(symbol))
            {
                symbols.Add(symbol);
            }

            var request = new ReportRequest
            {
                Command = ReportCommand.SpreadReportRequest,
                TxID = txid,
                Symbols = symbols
            };

            // The message is keyed by request.ToChannelKey() and carries the request itself as its
            // value.
            var message = new ReportCommandContext
            {
                Key = request.ToChannelKey(),
                Value = request
            };

            this._reportStore.Feed(message);
        }
        #region private void ReplySpreadReport(ReportRequest request)
        /// <summary>
        /// Gathers reports only for requests whose account key is empty according to
        /// IsEmptyAccountAccountKey. Any other request ends with an empty list and no callback.
        /// </summary>
        private void ReplySpreadReport(ReportRequest request)
        {
            try
            {
                if (this.OnQuerySpreadReport != null)
                {
                    SpreadReport report = null;
                    var reportlist = new List<SpreadReport>();

                    if (ReportRequest.IsEmptyAccountAccountKey(request.ToAccountKey()))
                    {
                        _SpreadReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // Walks _spreadReport_list_all from its last index back to its first
                            // and looks up each ID in _spreadReport_all. An exception here is
                            // logged, and whatever was gathered before it is still sent.
                            for (int i = _spreadReport_list_all.Count - 1; i >= 0; i--)
                            {
                                var sc_id = _spreadReport_list_all[i];
                                report = _spreadReport_all[sc_id];
                                // An empty Symbols set selects every report; otherwise only
                                // reports whose Symbol is in the set are kept.
                                if (request.Symbols.Count <= 0 || request.Symbols.Contains(report.Symbol))
                                {
                                    reportlist.Add(report);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _SpreadReportLock.ReleaseReaderLock();
                    }
                    // Sorts ascending by TransactDateTime. OrderBy is stable, so reports with
                    // equal times keep the reversed order produced by the loop above.
                    reportlist = reportlist.OrderBy(x => x.TransactDateTime).ToList();

                    // As with strategy reports, only the last report is flagged true, and an empty
                    // list produces no callback.
                    for (int j = 0; j < reportlist.Count; j++)
                    {
                        report = reportlist[j];
                        if (j == reportlist.Count - 1)
                        {
                            this.OnQuerySpreadReport?.Invoke(report, request.TxID, true);
                        }
                        else
                        {
                            this.OnQuerySpreadReport?.Invoke(report, request.TxID, false);
                        }
                    }
                    reportlist.Clear();
                }
            }
            catch (Exception exception)
            {
                _logManager.Error(this, exception);
            }

        }
        #endregion
        #endregion
    }

    public partial class TCoreOrderService : IProcessMessageService
    {

        /// <summary>
        /// Static drain of the shared position queues for instance p. bComb takes precedence over
        /// bGroup, and with neither set, the real-time and Greeks queues are drained. Each queue
        /// carries "account^symbol" keys, and a matching dictionary holds the pending cost per key.
        /// The method returns once the selected queues are empty.
        /// </summary>
        public static void DoPositionUpdate(TCoreOrderService p, bool bGroup, bool bComb)
        {
            int iCost = 0;
            // The 350 ms pause is used only in group mode.
            int timeDiff = 350;
            if (bComb)
            {
                iCost = -1;
                string key = "";
                while (_queueCombPosUpt.Count > 0)
                {
                    iCost = -1;
                    if (_queueCombPosUpt.TryDequeue(out key))
                    {
                        // Holding the dictionary's monitor keeps the check, the read and the
                        // removal together for any code that locks the same object.
                        lock (_dctPosCombUpt)
                        {
                            if (_dctPosCombUpt.ContainsKey(key)) // this is combo to process
                            {
                                iCost = _dctPosCombUpt[key];
                                // Removing the entry means a duplicate of the same key later in
                                // the queue finds nothing, keeps iCost at -1 and is skipped, so a
                                // key queued twice is dispatched once.
                                _dctPosCombUpt.TryRemove(key, out int dummy);
                            }
                        }
                    }
                    // Failed dequeues, missing entries and negative costs all skip dispatch. For
                    // example, "12^TXF" splits into account 12 and symbol "TXF"; a key without '^'
                    // or with a non-numeric first part throws out of this method.
                    if (iCost >= 0)
                    {
                          string[] keyspd = key.Split('^');
                          string acctkey = keyspd[0];
                          string symbol = keyspd[1];
                          p.OnPositionUpdate(int.Parse(acctkey), symbol, iCost, false);
                    }
                }
                return;
            }
            else if (bGroup)
            {
                while (_queueGrpPosUpt.Count > 0)
                {
                    // Group mode sleeps 350 ms before every dequeue and again after every
                    // dispatch, so N dispatched keys take at least 700·N ms.
                    Thread.Sleep(timeDiff);

                    iCost = -1;
                    string key = "";
                    if (_queueGrpPosUpt.TryDequeue(out key))
                    {
                        lock (_dctGrpPosUpt)
                        {
                            if (_dctGrpPosUpt.ContainsKey(key)) // this is group to process
                            {
                                iCost = _dctGrpPosUpt[key];
                                _dctGrpPosUpt.TryRemove(key, out int dummy);
                            }
                        }
                    }
                    if (iCost >= 0)
                    {
                        string[] keyspd = key.Split('^');
                        string acctkey = keyspd[0];
                        string symbol = keyspd[1];
                       
                        // Here the first key part is compared with request codes: group account,
                        // strategy, simulated position (OnPositionUpdate with true) or spread. Any
                        // other code is dropped, but the pause after it still happens.
                        if( int.Parse(acctkey) == (int)I4Define.I4Request.QueryGrpAccPositions )
                        {
                            p.OnGrpAcctPositionUpdate(int.Parse(acctkey), symbol, iCost);
                        } else if (int.Parse(acctkey) == (int)I4Define.I4Request.QueryStrategyPosition)
                        {
                            p.OnStrategyPositionUpdate(int.Parse(acctkey), symbol, iCost);
                        }else if (int.Parse(acctkey) == (int)I4Define.I4Request.QuerySimPosition)
                        {
                            p.OnPositionUpdate(int.Parse(acctkey), symbol, iCost, true);
                        }else if (int.Parse(acctkey) == (int)I4Define.I4Request.QueryPositionSpr)
                        {
                            p.OnSpreadPositionUpdate(int.Parse(acctkey), symbol, iCost);
                        }
                        Thread.Sleep(timeDiff);
                    }
                }
                return;
            }
            int iOverall = 0;

            // Real-time keys have priority: each pass drains the whole real-time queue before
            // taking a single Greeks key, and the loop repeats while either queue has keys.
            while (_queueRtPosUpt.Count > 0 || _queueGreeksPosUpt.Count > 0)
            {
               
                while (_queueRtPosUpt.Count > 0)
                {
                    iCost = -1;
                    string key = "";
                    if (_queueRtPosUpt.TryDequeue(out key))
                    {
                        lock (_dctPosRtUpt)
                        {
                            if (_dctPosRtUpt.ContainsKey(key))
                            {
                                iCost = _dctPosRtUpt[key];
                                _dctPosRtUpt.TryRemove(key, out int dummy);
                            }
                        }
                    }
                    if (iCost >= 0)
                    {
                        string[] keyspd = key.Split('^');
                        string acctkey = keyspd[0];
                        string symbol = keyspd[1];
                        p.OnPositionUpdate(int.Parse(acctkey), symbol, iCost, false);
                    }
                 
                }

                // The pause after the real-time drain is the delay set by the previous Greeks
                // dispatch. It is 0 on the first pass and after a skipped Greeks key, and
                // Thread.Sleep(0) only yields.
                Thread.Sleep(iOverall);
                iOverall = 0;

                if (_queueGreeksPosUpt.Count > 0)
                {
                    iCost = -1;
                    string key = "";
                    if (_queueGreeksPosUpt.TryDequeue(out key))
                    {
                        lock (_dctPosGreeksUpt)
                        {
                            if (_dctPosGreeksUpt.ContainsKey(key))
                            {
                                iCost = _dctPosGreeksUpt[key];
                                _dctPosGreeksUpt.TryRemove(key, out int dummy);
                            }
                        }
                    }
                    if (iCost >= 0)
                    {
                        string[] keyspd = key.Split('^');
                        string acctkey = keyspd[0];
                        string symbol = keyspd[1];
                        p.OnPositionUpdate(int.Parse(acctkey), symbol, iCost, false);
                        // The cost is both passed to the callback and used as a throttle. For
                        // example, a cost of 40 gives a 120 ms sleep on the next pass, after the
                        // real-time queue is drained again.
                        iOverall = iCost * 3;
                    }
                }
            }
        }
    }
}
