/*
 * Turns subscription and unsubscription calls for live quotes, greeks, per-second history, match
 * lists and daily snapshots into QueueObject requests on SubUnsubQueue. The worker is resumed only
 * while _isConnected is true, so requests made while disconnected just wait in the queue here.
 * Snapshot calls first check the in-memory snapshot caches, keyed "underlying,yyyyMMdd", and
 * answer through _quoteWorkSet when a day is already cached; only missing days are queued.
 * Piecewise per-second unsubscribes also drop the matching local cache entry, keyed
 * "Symbol,PiecewiseKey,EndTime", under a lock. RemoveHistoryCache skips the queue and publishes
 * straight to _quoteApi.
 */
namespace TCoreQuoteService
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Utilities;

    using Puzzle.Predefine.Interfaces.Services.Quote;

    using GarviRex;
    using Puzzle.Interfaces.Infrastructure;

    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Replays one cached snapshot-greeks record for a full option symbol and date, and
        /// requests nothing from the API. When no cache entry exists, or nothing is attached to
        /// OnSnapshotGreeksData, the call does nothing.
        /// </summary>
        public void SubSnapshotGreeks(string symbol, string date)
        {
            // The symbol needs at least four dot-separated parts, because parts 2 and 3 are read
            // directly. There is no try block here, so a shorter symbol throws
            // IndexOutOfRangeException to the caller.
            string[] symboluy = symbol.Split('.');
            // Builds the underlying key from parts 2 and 3 and strips "U_", so a symbol shaped
            // "A.B.U_C.D" gives "C.D". This matches how SubSnapshot builds its cache keys.
            string symbolua = string.Format("{0}.{1}", symboluy[2], symboluy[3]);
            symbolua = symbolua.Replace("U_", "");
            // There are two cache levels: the outer key is "underlying,date" and the inner key is
            // the full symbol. Both must be present before the indexer reads, so the lookup below
            // cannot throw KeyNotFoundException.
            if (snap_dict_date_symbol_snap_greeks.ContainsKey(symbolua + "," + date)
            && snap_dict_date_symbol_snap_greeks[symbolua + "," + date].ContainsKey(symbol))
            {
                GreeksData temp = snap_dict_date_symbol_snap_greeks[symbolua + "," + date][symbol];
                // The record is only pushed when some handler is attached to the snapshot-greeks
                // event; otherwise the cached value is left unused.
                if (this.OnSnapshotGreeksData != null)
                {
                    // The work set is the only delivery path for cached data, so a null work set
                    // is logged as a failure and the call returns without feeding anything.
                    if (_quoteWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService SubSnapshotGreeks[{1}] fail, _quoteWorkSet is null", this._shortID, symbol));
                        return;
                    }
                    // The work-set item carries the full symbol as Key and a (date, GreeksData)
                    // pair as Value, so the consumer gets the date along with the record.
                    SnapshotGreeksWorkSetDataContext _Input = new SnapshotGreeksWorkSetDataContext();
                    _Input.Key = symbol;
                    _Input.Value = Tuple.Create(date, temp);
                    this._quoteWorkSet.Feed(_Input);
                }
            }
        }

        /// <summary>
        /// Requests the snapshot symbol list for every calendar day from StartTime to EndTime, both
        /// ends included. Days whose quote and greeks snapshots are both cached are answered from
        /// the work set; the other days are queued as one-day subscription requests.
        /// </summary>
        public void SubSnapshot(string Symbol ,int StartTime ,int EndTime)
        {
            _logManager.Debug(this, "[SubSnapshot] Symbol=" + Symbol + " StartTime=" + StartTime.ToString() + " EndTime=" + EndTime.ToString());
            try
            {
                // Null or empty symbols return without logging anything beyond the debug line
                // above.
                if (string.IsNullOrEmpty(Symbol)) return;

                string formatSymbol = "";
                string[] sym = Symbol.Split('.');
                // Only symbols starting with "TC." and having at least four parts are accepted.
                // Any parts after the fourth are dropped, so "TC.A.B.C.D" is queued as "TC.A.B.C";
                // any other shape leaves formatSymbol empty and returns below.
                if (Symbol.StartsWith("TC.") && sym.Length >= 4)
                {
                    formatSymbol = String.Format("{0}.{1}.{2}.{3}", sym[0], sym[1], sym[2], sym[3]);
                }

                if (string.IsNullOrEmpty(formatSymbol)) return;

                // Times may be passed as 8-digit dates or as dates with two extra trailing digits.
                // An 8-digit value is multiplied by 100, so 12345678 becomes 1234567800, and both
                // forms then divide back to the same 8-digit date.
                if (StartTime.ToString().Length == 8) StartTime *= 100;
                if (EndTime.ToString().Length == 8) EndTime *= 100;

                string startDate = (StartTime / 100).ToString();
                string endDate = (EndTime / 100).ToString();
                // After dividing by 100, both values must be exactly 8 digits; anything else (for
                // example a 6-digit or 9-digit input) returns silently.
                if (startDate.Length != 8 || endDate.Length != 8) return;

                // Rebuilds the date as "yyyy/MM/dd" for DateTime.Parse. A digit string that is not
                // a real calendar date throws here and is logged by the catch below.
                DateTime start = DateTime.Parse(string.Format("{0}/{1}/{2}", startDate.Substring(0, 4), startDate.Substring(4, 2), startDate.Substring(6, 2)));
                DateTime end = DateTime.Parse(string.Format("{0}/{1}/{2}", endDate.Substring(0, 4), endDate.Substring(4, 2), endDate.Substring(6, 2)));

                DateTime curDateTime = start;
                // Both dates are at midnight, so Days counts whole days and the loop runs once per
                // day including the end day. If EndTime's date is before StartTime's date, the
                // loop body never runs.
                while (end.Subtract(curDateTime).Days >= 0)
                {
                    string strCurDate = curDateTime.ToString("yyyyMMdd");
                    bool bExistSecuritySnapshot = false;
                    bool bExistGreeksSnapshot = false;

                    // The key drops "U_" as the snapshot caches are stored (see SubSnapshotGreeks).
                    string symbolua = string.Format("{0}.{1}", sym[2], sym[3]).Replace("U_", "");
                    // A day is treated as complete only if both the security snapshot cache and
                    // the greeks snapshot cache hold "underlying,yyyyMMdd".
                    if (snap_dict_date_symbol_snap_quote.ContainsKey(symbolua+","+ strCurDate))
                    {
                        bExistSecuritySnapshot = true;
                    }
                    if (snap_dict_date_symbol_snap_greeks.ContainsKey(symbolua + "," + strCurDate))
                    {
                        bExistGreeksSnapshot = true;
                    }
                    if (bExistSecuritySnapshot && bExistGreeksSnapshot)
                    {
                        // Cached days are fed to the work set under the fixed key "Option" with an
                        // (underlying, date) pair. Nothing is fed when OnSnapshotSymbolList has no
                        // handlers.
                        if (this.OnSnapshotSymbolList != null)
                        {
                            SnapshotSymbolListWorkSetDataContext _Input = new SnapshotSymbolListWorkSetDataContext();
                            _Input.Key = "Option";
                            _Input.Value = Tuple.Create(symbolua, strCurDate);
                            this._quoteWorkSet.Feed(_Input);
                        }
                    }
                    else
                    {
                        // Start and end are the same day with "00" appended, so each missing day
                        // becomes its own queued request rather than one request for the whole
                        // range.
                        int start_time = int.Parse(curDateTime.ToString("yyyyMMdd")) * 100;
                        int end_time = int.Parse(curDateTime.ToString("yyyyMMdd")) * 100;
                        if (_quoteApi != null)
                        {
                            QueueObject eventArgs = new QueueObject();
                            eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SnapshotSymbolList;
                            eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                            eventArgs.Symbol = formatSymbol;
                            eventArgs.StartTime = start_time;
                            eventArgs.EndTime = end_time;
                            // The queued symbol is the four-part formatSymbol, while the cache
                            // lookups above use the stripped underlying key.
                            SubUnsubQueue.Enqueue(eventArgs);
                            // Resuming the worker only while connected means requests made while
                            // disconnected stay queued and are not processed from here.
                            if (_isConnected)
                            {
                                worker.Resume();
                            }
                            _logManager.Info(string.Format("[{0}] TCoreQuoteService SubSnapshot[{1}][{2}][{3}]", this._shortID, formatSymbol, start_time, end_time));
                        }
                        else
                        {
                            _logManager.Info($"[{this._shortID}] TCoreQuoteService SubSnapshot[{formatSymbol}][{start_time}][{end_time}] fail, QuoteAPI is null");
                            // A null API ends the whole loop, so the remaining days in the range
                            // are not processed; days already fed or queued are kept.
                            return;
                        }
                    }
                    curDateTime = curDateTime.AddDays(1);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse failures from the date handling above, is logged
                // with the raw Symbol and not rethrown.
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService SubSnapshot[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a live quote subscription for the symbol as given, with no format check and no
        /// time range.
        /// </summary>
        public void SubSymbol(string Symbol)
        {
            try
            {
                // Without an API instance nothing is queued; the failure is only logged at Info
                // level, and the caller gets no error.
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SymbolQuote;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                    eventArgs.Symbol = Symbol;
                    // The request is queued first, then the worker is woken, so the worker sees
                    // the new item when it runs.
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService SubSymbol[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService SubSymbol[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService SubSymbol[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Mirror of SubSymbol with SubUnsubType.UnSub. It uses the same queue, so a subscribe and
        /// a later unsubscribe for one symbol stay in call order.
        /// </summary>
        public void UnSubSymbol(string Symbol)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SymbolQuote;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.UnSub;
                    eventArgs.Symbol = Symbol;
                    // Only the request is queued here; no local cache is touched for plain quote
                    // unsubscribes.
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSubSymbol[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSubSymbol[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService UnSubSymbol[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a live greeks subscription. GreeksType is passed through unchanged, and the
        /// default is an empty string.
        /// </summary>
        public void SubGreeks(string Symbol, string GreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.GreeksQuote;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                    eventArgs.Symbol = Symbol;
                    // GreeksType is what separates greeks requests for one symbol, so an
                    // unsubscribe should pass the same value that the subscribe used.
                    eventArgs.GreeksType = GreeksType;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService SubGreeks[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService SubGreeks[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService SubGreeks[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Mirror of SubGreeks with SubUnsubType.UnSub, carrying the same symbol and GreeksType
        /// fields.
        /// </summary>
        public void UnSubGreeks(string Symbol, string GreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.GreeksQuote;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.UnSub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.GreeksType = GreeksType;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSubGreeks[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSubGreeks[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService UnSubGreeks[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Asks the quote API to drop its history cache for one symbol and history kind. The call
        /// is sent synchronously through TopicPublish instead of through SubUnsubQueue, so it does
        /// not wait behind queued requests.
        /// </summary>
        public void RemoveHistoryCache(Puzzle.Predefine.Enum.Services.Quote.HistoryType enumType, string strSymbol)
        {
            // Each HistoryType maps to a numeric code passed to TopicPublish. A HistoryType not
            // listed in the switch keeps the initial 700, the same code used for Sec.
            var dataType = 700;
            switch (enumType)
            {
                case Puzzle.Predefine.Enum.Services.Quote.HistoryType.Sec: dataType = 700; break;
                case Puzzle.Predefine.Enum.Services.Quote.HistoryType.SecGreeks: dataType = 20; break;
                case Puzzle.Predefine.Enum.Services.Quote.HistoryType.MatchList: dataType = 2; break;
                case Puzzle.Predefine.Enum.Services.Quote.HistoryType.Snapshot: dataType = 4; break;
                case Puzzle.Predefine.Enum.Services.Quote.HistoryType.SnapshotGreeks: dataType = 5; break;
                case Puzzle.Predefine.Enum.Services.Quote.HistoryType.SnapshotSymbolList: dataType = 9; break;
            }

            _logManager.Info(string.Format("RemoveHistoryCache({0}, {1}) {2}", enumType, strSymbol, dataType));

            object extParam = null;
            // extParam is passed by ref as null, and its value after the call is not read.
            _quoteApi.TopicPublish(
                        "REMOVEHISTORYCACHE",
                        dataType,
                        strSymbol,
                        ref extParam);
            // Blocks the calling thread for 100 ms after each publish, so clearing several caches
            // in a row costs that delay once per call.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Queues a per-second history subscription for the StartTime–EndTime range. A non-empty
        /// PiecewiseKey is sent as ExtParam "PiecewiseKey=&lt;key&gt;"; the same key and EndTime
        /// later name the cache entry that UnSub1Sec removes.
        /// </summary>
        public void Sub1Sec(string Symbol, int StartTime, int EndTime, string PiecewiseKey="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.Sec;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    // With no PiecewiseKey, ExtParam is never set here and keeps whatever
                    // QueueObject's default is.
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        eventArgs.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService Sub1Sec[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService Sub1Sec[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService Sub1Sec[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues per-second greeks using DataType SecGreeks. Sub1SecIv uses the same DataType, and
        /// only the ExtendGreeks flag in ExtParam tells the two apart.
        /// </summary>
        public void Sub1SecGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SecGreeks;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    // The default ExtParam marks this as the plain greeks variant.
                    eventArgs.ExtParam = "ExtendGreeks=0;";
                    // With a key, this assignment replaces "ExtendGreeks=0;" instead of appending
                    // to it, so the queued ExtParam is just "PiecewiseKey=K". Sub1SecIv appends
                    // instead, giving "ExtendGreeks=1;PiecewiseKey=K".
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        eventArgs.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService Sub1SecGreeks[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService Sub1SecGreeks[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService Sub1SecGreeks[{Symbol}] Exception[{ex.ToString()}]");
            }

        }

        /// <summary>
        /// Queues the implied-volatility variant of per-second greeks: DataType SecGreeks with
        /// ExtendGreeks=1.
        /// </summary>
        public void Sub1SecIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SecGreeks;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    eventArgs.ExtParam = "ExtendGreeks=1;";
                    // Appends after the trailing semicolon, so key "K" yields
                    // "ExtendGreeks=1;PiecewiseKey=K".
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        eventArgs.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService Sub1SecIv[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService Sub1SecIv[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService Sub1SecIv[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a match-list request for the time range. There is no PiecewiseKey here, so
        /// ExtParam is left unset.
        /// </summary>
        public void SubMatchList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.MatchList;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.Sub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService SubMatchList[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService SubMatchList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService SubMatchList[{Symbol}] Exception[{ex.ToString()}]");
            }


        }

        /// <summary>
        /// Queues an unsubscribe for per-second data and, when a PiecewiseKey is given, drops the
        /// local entry keyed "Symbol,PiecewiseKey,EndTime" from dict_matchListData. For example,
        /// Symbol "X", key "P1" and EndTime 900 remove "X,P1,900".
        /// </summary>
        public void UnSub1Sec(string Symbol, int StartTime, int EndTime, string PiecewiseKey="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.Sec;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.UnSub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        eventArgs.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    // The local entry is removed right away, before the worker handles the queued
                    // unsubscribe. StartTime is not part of the key, so ranges that differ only in
                    // StartTime share one entry.
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        // The ContainsKey check and the Remove run under one lock on the
                        // dictionary instance, so no other code holding that same lock can change
                        // the entry between them.
                        lock (dict_matchListData)
                        {
                            if (dict_matchListData.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_matchListData.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSub1Sec[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSub1Sec[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService UnSub1Sec[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribes per-second greeks; with a PiecewiseKey, it also removes
        /// "Symbol,PiecewiseKey,EndTime" from dict_SecGreeks.
        /// </summary>
        public void UnSub1SecGreeks(string Symbol, int StartTime, int EndTime, string PiecewiseKey="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SecGreeks;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.UnSub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    // Like Sub1SecGreeks with a key, ExtParam here carries only the PiecewiseKey
                    // and no ExtendGreeks flag.
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        eventArgs.ExtParam = "PiecewiseKey=" + PiecewiseKey;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    // Without a PiecewiseKey no cache entry is removed, because the cache key is
                    // built from it.
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        lock (dict_SecGreeks)
                        {
                            if (dict_SecGreeks.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_SecGreeks.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSub1SecGreeks[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSub1SecGreeks[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService UnSub1SecGreeks[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribes the implied-volatility variant. Its ExtParam is built the same way
        /// Sub1SecIv builds it, so the two requests match.
        /// </summary>
        public void UnSub1SecIv(string Symbol, int StartTime, int EndTime, string PiecewiseKey="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.SecGreeks;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.UnSub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    // The flag is set before the key is appended, giving
                    // "ExtendGreeks=1;PiecewiseKey=K" when a key is given and "ExtendGreeks=1;"
                    // when it is not.
                    eventArgs.ExtParam = "ExtendGreeks=1;";
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        eventArgs.ExtParam += "PiecewiseKey=" + PiecewiseKey;
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    // The cache entry is removed from dict_SecIv, which is a separate dictionary
                    // from the dict_SecGreeks used for plain greeks, under its own lock.
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        lock (dict_SecIv)
                        {
                            if (dict_SecIv.ContainsKey(Symbol + "," + PiecewiseKey + "," + EndTime.ToString()))
                            {
                                dict_SecIv.Remove(Symbol + "," + PiecewiseKey + "," + EndTime.ToString());
                            }
                        }
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSub1SecIv[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSub1SecIv[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService UnSub1SecIv[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Mirror of SubMatchList with SubUnsubType.UnSub. It queues the same symbol and range and
        /// clears no local cache.
        /// </summary>
        public void UnSubMatchList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject eventArgs = new QueueObject();
                    eventArgs.DataType = Puzzle.Predefine.Enum.Services.Quote.DataType.MatchList;
                    eventArgs.SubUnsubType = Puzzle.Predefine.Enum.Services.Quote.SubUnsubType.UnSub;
                    eventArgs.Symbol = Symbol;
                    eventArgs.StartTime = StartTime;
                    eventArgs.EndTime = EndTime;
                    // The request is queued even while disconnected; the worker is only resumed
                    // below when _isConnected is true.
                    SubUnsubQueue.Enqueue(eventArgs);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSubMatchList[{Symbol}]");
                }
                else
                {
                    this._logManager.Info($"[{this._shortID}] TCoreQuoteService UnSubMatchList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"[{this._shortID}] TCoreQuoteService UnSubMatchList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }
    }
}
