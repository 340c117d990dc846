/*
 * Answers position, margin, execution-report, fill, hedge-pool and active-order queries from the
 * service's in-memory dictionaries, most of them keyed first by account key and then by record
 * key. An empty account key in the request selects every account, and for execution and active
 * reports a HistogramGroup account is expanded to its sub-accounts. Most methods copy matching
 * records into a local collection while holding the matching reader lock, release the lock, and
 * only then deliver. Handler replies send one record per call and flag the final call with true;
 * filled and active reports go to the request's Callback in one call.
 */
namespace TCoreOrderService
{
    using global::TCoreOrderService.Command;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Puzzle.Predefine.Constants;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services;
    using Puzzle.Predefine.Domains.Services.Order;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using TCoreAPI;

    public partial class TCoreOrderService : Puzzle.Predefine.Interfaces.Services.Order.IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        /// <summary>
        /// Sends the multi-leg positions that match the request's account and symbols to
        /// OnCombPosition, one call per position. Positions are gathered under the position reader
        /// lock and their dollar-greek strings are rebuilt. Their keys are then sorted and grouped
        /// by the key text after the second '-', and the handler is called outside the lock.
        /// </summary>
        private void ReplyCombPosition(CombPositionRequestCommand request)
        {
            try
            {
                // With no handler attached, nothing is read or sent and the lock is never taken.
                if (this.OnCombPosition != null)
                {
                    string tmpkey = request.ToAccountKey();
                    Position tmppositon = null;
                    // Keyed by position key, so each position can be found again after the key
                    // list has been sorted.
                    System.Collections.Generic.Dictionary<string, Position> tmppositions = new System.Collections.Generic.Dictionary<string, Position>();
                    System.Collections.Generic.List<string> tmppositonkeys = new System.Collections.Generic.List<string>();
                    // A timeout of -1 waits without limit. The release comes after every catch
                    // below, so an exception caught during collection still reaches it.
                    this._PositionLock.AcquireReaderLock(-1);
                    try
                    {
                        // An empty account key means every account: all per-account dictionaries
                        // are walked instead of one.
                        if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                        {
                            try
                            {
                                foreach (var item in this._positions)
                                {
                                    foreach (var item2 in item.Value)
                                    {
                                        // A null Symbols list means no symbol filter; otherwise
                                        // the position's Symbol must appear in the list.
                                        if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                        {
                                            tmppositon = item2.Value;
                                            if (tmppositon != null)
                                            {
                                                // Only multi-leg positions are replied here;
                                                // single-leg ones are skipped.
                                                if (tmppositon.IsMultiLegs)
                                                {
                                                    // The string fields are rebuilt from the Ori_ values
                                                    // each time a position is about to be sent, so the
                                                    // reply carries text for the current raw values.
                                                    UpdateDollarGreeksString(tmppositon);
                                                    tmppositonkeys.Add(tmppositon.ToPositionKey());
                                                    // Dictionary.Add throws on a key that is already
                                                    // present. By then the key is already in the list,
                                                    // so the catch logs it, the walk stops, and that
                                                    // position is later sent twice from the same
                                                    // dictionary entry.
                                                    tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // Only the error is logged; positions gathered before the failure
                                // are still sent below.
                                _logManager.Error(this, ex);
                            }
                        }
                        else if (this._positions.ContainsKey(tmpkey))
                        {
                            // Only this account's positions are walked; an unknown account key
                            // leaves both collections empty, and nothing is sent.
                            System.Collections.Generic.Dictionary<string, Position> accDics = this._positions[tmpkey];
                            try
                            {
                                foreach (var item2 in accDics)
                                {
                                    if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                    {
                                        tmppositon = item2.Value;
                                        if (tmppositon != null)
                                        {
                                            if (tmppositon.IsMultiLegs)
                                            {
                                                UpdateDollarGreeksString(tmppositon);
                                                tmppositonkeys.Add(tmppositon.ToPositionKey());
                                                // Same duplicate-key behaviour as in the
                                                // all-accounts walk.
                                                tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Catches failures from the account test and lookup, so execution still
                        // reaches the lock release below.
                        _logManager.Error(this, ex);
                    }
                    // Released before any handler runs, so handler code never executes while this
                    // method holds the position lock.
                    this._PositionLock.ReleaseReaderLock();
                    if (tmppositonkeys.Count > 0)
                    {
                        // Sorting with the default string comparer fixes the send order. Because
                        // keys are appended to their groups in this order, each group's list is
                        // already sorted too.
                        tmppositonkeys.Sort();
                        // Maps the key text after the second '-' segment to the full position keys
                        // that share it.
                        var grpAccDatas = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<System.String>>();
                        foreach (var key in tmppositonkeys)
                        {
                            // Worked example: a key "p-q-r-s" splits into four segments and is
                            // rebuilt as "r-s". A key with fewer than three segments yields "", so
                            // all such keys share one group.
                            var splitAccDatas = key.Split(new Char[] { '-' });
                            var accdata = "";
                            for (var n = 2; n < splitAccDatas.Length; n++)
                            {
                                if (accdata.Length > 0)
                                {
                                    accdata += "-";
                                }
                                accdata += splitAccDatas[n];
                            }
                            // The first key of a group creates its list; later keys append to it.
                            if (!grpAccDatas.ContainsKey(accdata))
                            {
                                grpAccDatas[accdata] = new System.Collections.Generic.List<string>();
                            }
                            grpAccDatas[accdata].Add(key);
                        }
                        // Groups are visited in the dictionary's enumeration order, not sorted by
                        // group key. Their order follows where each group first appears in the
                        // sorted full-key list, while positions within a group go in sorted key
                        // order.
                        foreach (var key in grpAccDatas.Keys)
                        {
                            var pkeys = grpAccDatas[key];
                            for (int n = 0; n < pkeys.Count; n++)
                            {
                                var pkey = pkeys[n];
                                // Every key in the groups came from the same pass that filled
                                // tmppositions, so this lookup finds an entry.
                                tmppositon = tmppositions[pkey];
                                var isLast = false;
                                // isLast is set only on the final item of the final group, so it
                                // follows the order in which the callbacks are sent.
                                if (key == grpAccDatas.Keys.Last() && n == (pkeys.Count - 1))
                                {
                                    isLast = true;
                                }
                                // Passes the request's TxID with every position so each reply is
                                // tied to this query.
                                this.OnCombPosition?.Invoke(tmppositon, request.TxID, isLast);
                            }
                        }
                        tmppositonkeys.Clear();
                        tmppositions.Clear();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Exceptions from a handler or the grouping step end here. Only the message is
                // logged, with the service's short ID, and later positions are not sent.
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyPosition :{ex.Message}");
            }
        }

        /// <summary>
        /// Fills each display string of the position from its matching Ori_ raw value through
        /// ConvertToDollarGreeksString, overwriting what the strings held. ReplyCombPosition calls
        /// it for each multi-leg position just before sending. The method is public, so other code
        /// can refresh a position the same way.
        /// </summary>
        public void UpdateDollarGreeksString(Position inpos)
        {
            // Every field below goes through the same converter on its raw value; only speed is
            // scaled first.
            inpos.DDeltaString = 
                ConvertToDollarGreeksString(inpos.Ori_DDelta);
            inpos.TdDDeltaString = 
                ConvertToDollarGreeksString(inpos.Ori_TdDDelta);
            inpos.YdDDeltaString = 
                ConvertToDollarGreeksString(inpos.Ori_YdDDelta);
            inpos.DGammaString = 
                ConvertToDollarGreeksString(inpos.Ori_DGamma);
            inpos.TdDGammaString = 
                ConvertToDollarGreeksString(inpos.Ori_TdDGamma);
            inpos.YdDGammaString = 
                ConvertToDollarGreeksString(inpos.Ori_YdDGamma);
            inpos.PctDGammaString = 
                ConvertToDollarGreeksString(inpos.Ori_PctDGamma);
            inpos.PctTdDGammaString = 
                ConvertToDollarGreeksString(inpos.Ori_PctTdDGamma);
            inpos.PctYdDGammaString = 
                ConvertToDollarGreeksString(inpos.Ori_PctYdDGamma);
            inpos.DVegaString = 
                ConvertToDollarGreeksString(inpos.Ori_DVega);
            inpos.TdDVegaString = 
                ConvertToDollarGreeksString(inpos.Ori_TdDVega);
            inpos.YdDVegaString = 
                ConvertToDollarGreeksString(inpos.Ori_YdDVega);
            inpos.DThetaString = 
                ConvertToDollarGreeksString(inpos.Ori_DTheta);
            inpos.DLongThetaString = 
                ConvertToDollarGreeksString(inpos.Ori_DLongTheta);
            inpos.DShortThetaString = 
                ConvertToDollarGreeksString(inpos.Ori_DShortTheta);
            inpos.TdDThetaString = 
                ConvertToDollarGreeksString(inpos.Ori_TdDTheta);
            inpos.YdDThetaString = 
                ConvertToDollarGreeksString(inpos.Ori_YdDTheta);
            inpos.DRhoString = 
                ConvertToDollarGreeksString(inpos.Ori_DRho);
            inpos.TdDRhoString = 
                ConvertToDollarGreeksString(inpos.Ori_TdDRho);
            inpos.YdDRhoString = 
                ConvertToDollarGreeksString(inpos.Ori_YdDRho);
            inpos.TimeValueString = 
                ConvertToDollarGreeksString(inpos.Ori_TimeValue);
            inpos.LongTimeValueString = 
                ConvertToDollarGreeksString(inpos.Ori_LongTimeValue);
            inpos.ShortTimeValueString = 
                ConvertToDollarGreeksString(inpos.Ori_ShortTimeValue);
            inpos.TdTimeValueString = 
                ConvertToDollarGreeksString(inpos.Ori_TdTimeValue);
            inpos.YdTimeValueString = 
                ConvertToDollarGreeksString(inpos.Ori_YdTimeValue);
            inpos.DCharmString = 
                ConvertToDollarGreeksString(inpos.Ori_DCharm);
            inpos.DVannaString = 
                ConvertToDollarGreeksString(inpos.Ori_DVanna);
            inpos.DVommaString = 
                ConvertToDollarGreeksString(inpos.Ori_DVomma);
            // Speed is divided by 100 before conversion; for example, a raw 500 becomes 5. A raw
            // value equal to long.MinValue skips the division and reaches the converter unchanged.
            var tmpspeed = inpos.Ori_DSpeed;
            tmpspeed = (tmpspeed == long.MinValue ? tmpspeed : tmpspeed / 100);
            inpos.DSpeedString = 
                ConvertToDollarGreeksString(tmpspeed);
            inpos.DZommaString = 
                ConvertToDollarGreeksString(inpos.Ori_DZomma);
            inpos.PctDVannaString = 
                ConvertToDollarGreeksString(inpos.Ori_PctDVanna);
        }

        /// <summary>
        /// Sends positions from the group-account store that match the request's account and
        /// symbols to OnGrpAcctPosition, one per call in sorted key order, with true on the final
        /// call. Unlike the combination reply, it keeps single-leg positions, does not rebuild
        /// dollar-greek strings and does not group keys.
        /// </summary>
        private void ReplyGrpAcctPosition(PositionRequestCommand request)
        {
            try
            {
                if (this.OnGrpAcctPosition != null)
                {
                    string tmpkey = request.ToAccountKey();
                    Position tmppositon = null;
                    System.Collections.Generic.Dictionary<string, Position> tmppositions = new System.Collections.Generic.Dictionary<string, Position>();
                    System.Collections.Generic.List<string> tmppositonkeys = new System.Collections.Generic.List<string>();
                    // An empty account key walks every account in the group-account store;
                    // otherwise only the matching account is read, and an unknown key sends
                    // nothing.
                    if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                    {
                        // The lock is taken separately in each branch and released right after
                        // that branch's collection loop, before any handler runs.
                        this._PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in this._grpacctpositions)
                            {
                                foreach (var item2 in item.Value)
                                {
                                    if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                    {
                                        tmppositon = item2.Value;
                                        if (tmppositon != null)
                                        {
                                            tmppositonkeys.Add(tmppositon.ToPositionKey());
                                            // A duplicate position key makes this Add throw. The
                                            // catch logs it and collection stops, while the key
                                            // already added to the list causes that position to be
                                            // sent twice.
                                            tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._PositionLock.ReleaseReaderLock();
                    }
                    else if (this._grpacctpositions.ContainsKey(tmpkey))
                    {
                        Dictionary<string, Position> accdics = this._grpacctpositions[tmpkey];
                        this._PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item2 in accdics)
                            {
                                if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                {
                                    tmppositon = item2.Value;
                                    if (tmppositon != null)
                                    {
                                        tmppositonkeys.Add(tmppositon.ToPositionKey());
                                        tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._PositionLock.ReleaseReaderLock();
                    }
                    // With nothing collected the handler is never called, so no call carries the
                    // final flag.
                    if (tmppositonkeys.Count > 0)
                    {
                        // Sorting by position key gives a send order that does not depend on
                        // dictionary order.
                        tmppositonkeys.Sort();
                        for (int n = 0; n < tmppositonkeys.Count; n++)
                        {
                            var key = tmppositonkeys[n];
                            tmppositon = tmppositions[key];
                            // For three keys the calls go out with false, false, true; a single
                            // match is sent once with true.
                            if (n == (tmppositonkeys.Count - 1))
                            {
                                this.OnGrpAcctPosition?.Invoke(tmppositon, request.TxID, true);
                            }
                            else
                            {
                                this.OnGrpAcctPosition?.Invoke(tmppositon, request.TxID, false);
                            }
                        }
                        tmppositonkeys.Clear();
                        tmppositions.Clear();
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Handler failures land here; only the message is logged, and the remaining
                // positions are not sent.
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyGrpAcctPosition :{ex.Message}");
            }
        }

        /// <summary>
        /// Same flow as the group-account reply, but over the strategy position store and delivered
        /// to OnStrategyPosition.
        /// </summary>
        private void ReplyStrategyPosition(PositionRequestCommand request)
        {
            try
            {
                if (this.OnStrategyPosition != null)
                {
                    // The strategy store is looked up by the request's AccountID exactly as given,
                    // not by the ToAccountKey form used by the other position replies.
                    string tmpkey = request.AccountID;
                    Position tmppositon = null;
                    System.Collections.Generic.Dictionary<string, Position> tmppositions = new System.Collections.Generic.Dictionary<string, Position>();
                    System.Collections.Generic.List<string> tmppositonkeys = new System.Collections.Generic.List<string>();
                    if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                    {
                        this._PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            // An empty AccountID walks the strategy positions of every account.
                            foreach (var item in this._strategypositions)
                            {
                                foreach (var item2 in item.Value)
                                {
                                    if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                    {
                                        tmppositon = item2.Value;
                                        if (tmppositon != null)
                                        {
                                            tmppositonkeys.Add(tmppositon.ToPositionKey());
                                            tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._PositionLock.ReleaseReaderLock();
                    }
                    else if (this._strategypositions.ContainsKey(tmpkey))
                    {
                        System.Collections.Generic.Dictionary<string, Position> accdics = this._strategypositions[tmpkey];
                        this._PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item2 in accdics)
                            {
                                if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                {
                                    tmppositon = item2.Value;
                                    if (tmppositon != null)
                                    {
                                        tmppositonkeys.Add(tmppositon.ToPositionKey());
                                        tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._PositionLock.ReleaseReaderLock();
                    }
                    // Positions are sent in sorted key order, with true only on the last call; an
                    // empty result sends nothing.
                    if (tmppositonkeys.Count > 0)
                    {
                        tmppositonkeys.Sort();
                        for (int n = 0; n < tmppositonkeys.Count; n++)
                        {
                            var key = tmppositonkeys[n];
                            tmppositon = tmppositions[key];
                            if (n == (tmppositonkeys.Count - 1))
                            {
                                this.OnStrategyPosition?.Invoke(tmppositon, request.TxID, true);
                            }
                            else
                            {
                                this.OnStrategyPosition?.Invoke(tmppositon, request.TxID, false);
                            }
                        }
                        tmppositonkeys.Clear();
                        tmppositions.Clear();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Handler failures end the loop here; only the message is logged.
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplyStrategyPosition :{ex.Message}");
            }
        }

        /// <summary>
        /// Sends every spread position whose symbol passes the filter to OnSpreadPosition, in
        /// sorted key order. The request's account is ignored: the spread store is a single
        /// dictionary of positions, guarded by its own spread lock rather than the position lock.
        /// </summary>
        private void ReplySpreadPosition(PositionRequestCommand request)
        {
            try
            {
                if (this.OnSpreadPosition != null)
                {
                    Position tmppositon = null;
                    System.Collections.Generic.Dictionary<string, Position> tmppositions = new System.Collections.Generic.Dictionary<string, Position>();
                    System.Collections.Generic.List<string> tmppositonkeys = new System.Collections.Generic.List<string>();
                    {
                        // The extra braces only scope this block; the lock is released before any
                        // handler is called.
                        this._SpreadPositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item2 in this._spreadpositions)
                            {
                                if ((request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol)))
                                {
                                    tmppositon = item2.Value;
                                    if (tmppositon != null)
                                    {
                                        tmppositonkeys.Add(tmppositon.ToPositionKey());
                                        tmppositions.Add(tmppositon.ToPositionKey(), tmppositon);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._SpreadPositionLock.ReleaseReaderLock();
                    }
                    if (tmppositonkeys.Count > 0)
                    {
                        tmppositonkeys.Sort();
                        for (int n = 0; n < tmppositonkeys.Count; n++)
                        {
                            var key = tmppositonkeys[n];
                            tmppositon = tmppositions[key];
                            // True marks the final position; earlier calls pass false.
                            if (n == (tmppositonkeys.Count - 1))
                            {
                                this.OnSpreadPosition?.Invoke(tmppositon, request.TxID, true);
                            }
                            else
                            {
                                this.OnSpreadPosition?.Invoke(tmppositon, request.TxID, false);
                            }
                        }
                        tmppositonkeys.Clear();
                        tmppositions.Clear();
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService ReplySpreadPosition :{ex.Message}");
            }
        }

        /// <summary>
        /// Sends balance and margin records for the requested account, or for every account when
        /// the key is empty, to OnBalanceMargin. Records are neither sorted nor filtered by symbol,
        /// so they go out in the dictionaries' enumeration order, with true on the last call.
        /// </summary>
        private void ReplyMargin(MarginRequestCommand request)
        {
            try
            {
                if (this.OnBalanceMargin != null)
                {
                    BalanceMargin tmpmarginData = null;
                    System.Collections.Generic.List<BalanceMargin> tmpMarginLists = new System.Collections.Generic.List<BalanceMargin>();
                    string tmpkey = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                    {
                        this._MarginLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item in this._balMargins)
                            {
                                foreach (var item2 in item.Value)
                                {
                                    // Null entries are skipped, so the handler never receives a
                                    // null record from this store.
                                    tmpmarginData = item2.Value;
                                    if (tmpmarginData != null)
                                    {
                                        tmpMarginLists.Add(tmpmarginData);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._MarginLock.ReleaseReaderLock();
                    }
                    else if (this._balMargins.ContainsKey(tmpkey))
                    {
                        // An unknown account key skips both branches, so the list stays empty and
                        // no call is made.
                        System.Collections.Generic.Dictionary<string, BalanceMargin> tmpmargins = this._balMargins[tmpkey];
                        this._MarginLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var item2 in tmpmargins)
                            {
                                tmpmarginData = item2.Value;
                                if (tmpmarginData != null)
                                {
                                    tmpMarginLists.Add(tmpmarginData);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._MarginLock.ReleaseReaderLock();
                    }
                    // The loop runs after the margin lock is released; an empty list makes no call
                    // at all.
                    for (int n = 0; n < tmpMarginLists.Count; n++)
                    {
                        tmpmarginData = tmpMarginLists[n];
                        if (n == (tmpMarginLists.Count - 1))
                        {
                            this.OnBalanceMargin?.Invoke(tmpmarginData, request.TxID, true);
                        }
                        else
                        {
                            this.OnBalanceMargin?.Invoke(tmpmarginData, request.TxID, false);
                        }
                    }
                    tmpMarginLists.Clear();
                }

            }
            catch (System.Exception ex)
            {
                // Failures in lookup or in a handler are logged with the exception, and records
                // not yet sent are dropped.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Sends execution reports to OnQueryExecutionReport, one per call with true on the last.
        /// An empty account key reads the all-accounts store, a HistogramGroup account is replaced
        /// by its sub-accounts, and any other key reads its own store. A SymbolType other than
        /// Unknow keeps only reports of that type.
        /// </summary>
        private void ReplyExecutionReport(ReportRequest request)
        {
            try
            {
                if (this.OnQueryExecutionReport != null)
                {
                    ExecutionReport tmpreport = null;
                    System.Collections.Generic.List<ExecutionReport> tmpreports = new System.Collections.Generic.List<ExecutionReport>();
                    string tmpkey = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                    {
                        this._ExecReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // The key list is walked from its last entry to its first, so replies
                            // come in the reverse of the list's order.
                            for (int n = (this._executionReport_list_all.Count - 1); n >= 0; n--)
                            {
                                var key = this._executionReport_list_all[n];
                                // A key missing from _executionReport_all throws here; the catch
                                // logs it, and no further reports are gathered from this store.
                                tmpreport = this._executionReport_all[key];
                                // SymbolType.Unknow means no type filter. The account-specific
                                // branches below apply the same filter.
                                if (!SymbolType.Unknow.Equals(request.SymbolType))
                                {
                                    if (!request.SymbolType.Equals(tmpreport.SymbolType))
                                    {
                                        continue;
                                    }
                                }
                                tmpreports.Add(tmpreport);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._ExecReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        var goACGAcks = false;
                        // For BrokerID "B" and Account "A" the lookup key is "B-A". This differs
                        // from tmpkey, which is used only for accounts that are not groups.
                        var acg = request.BrokerID + "-" + request.Account;
                        // A missing account, or any group type other than HistogramGroup, falls
                        // through to reading tmpkey directly.
                        if (this._accounts.ContainsKey(acg) && this._accounts[acg].AccountGroupType == AccountGroupType.HistogramGroup)
                        {
                            goACGAcks = true;
                        }
                        if (goACGAcks)
                        {
                            foreach (var item in this._accounts[acg].SubAccounts)
                            {
                                // Each sub-account's key is built from the request's Exchange and
                                // the sub-account's own broker and account IDs, in the shared
                                // account key format.
                                string acckey = String.Format(PuzzleConstant.AccountKeyFormat, request.Exchange, item.BrokerId, item.AccountId);
                                // The lock is taken and released once per sub-account, so each
                                // sub-account is read in its own lock hold, and results are
                                // appended in sub-account order.
                                this._ExecReportLock.AcquireReaderLock(-1);
                                if (this._executionReport.ContainsKey(acckey))
                                {
                                    try
                                    {
                                        System.Collections.Generic.Dictionary<string, ExecutionReport> worTmp = this._executionReport[acckey];
                                        // The same reverse walk as in the all-accounts branch,
                                        // over this sub-account's key list; a failure stops only
                                        // this sub-account's walk.
                                        for (int n = (this._executionReport_list[acckey].Count - 1); n >= 0; n--)
                                        {
                                            var key = this._executionReport_list[acckey][n];
                                            tmpreport = worTmp[key];
                                            if (!SymbolType.Unknow.Equals(request.SymbolType) && !request.SymbolType.Equals(tmpreport.SymbolType))
                                            {
                                                continue;
                                            }
                                            tmpreports.Add(tmpreport);
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        _logManager.Error(this, ex);
                                    }
                                }
                                this._ExecReportLock.ReleaseReaderLock();
                            }
                        }
                        else
                        {
                            // A plain account reads only its own store; an unknown key collects
                            // nothing.
                            this._ExecReportLock.AcquireReaderLock(-1);
                            if (this._executionReport.ContainsKey(tmpkey))
                            {
                                try
                                {
                                    System.Collections.Generic.Dictionary<string, ExecutionReport> worTmp = this._executionReport[tmpkey];
                                    for (int n = (this._executionReport_list[tmpkey].Count - 1); n >= 0; n--)
                                    {
                                        var key = this._executionReport_list[tmpkey][n];
                                        tmpreport = worTmp[key];
                                        if (!SymbolType.Unknow.Equals(request.SymbolType) && !request.SymbolType.Equals(tmpreport.SymbolType))
                                        {
                                            continue;
                                        }
                                        tmpreports.Add(tmpreport);
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                            }
                            this._ExecReportLock.ReleaseReaderLock();
                        }
                    }
                    // Delivery happens outside the lock; nothing is sent when no report matched.
                    for (int n = 0; n < tmpreports.Count; n++)
                    {
                        tmpreport = tmpreports[n];
                        if (n == (tmpreports.Count - 1))
                        {
                            this.OnQueryExecutionReport?.Invoke(tmpreport, request.TxID, true);
                        }
                        else
                        {
                            this.OnQueryExecutionReport?.Invoke(tmpreport, request.TxID, false);
                        }
                    }
                    tmpreports.Clear();

                }

            }
            catch (System.Exception ex)
            {
                // Handler failures are logged with the exception, and the remaining reports are
                // dropped.
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Collects filled reports for the requested account, or all accounts when the key is
        /// empty, optionally limited to one SymbolType. The whole list goes to the request's
        /// Callback in a single call. Each report is added one loop step late through tmpreport,
        /// and a Contains check keeps repeats out.
        /// </summary>
        private void ReplyFilledReport(ReportRequest request)
        {
            try
            {
                var callbackCommand = request.Callback;
                System.Collections.Generic.List<FilledReport> tmpreports = new System.Collections.Generic.List<FilledReport>();
                // Without a Callback nothing is read and nothing is sent.
                if (callbackCommand != null)
                {
                    string tmpkey = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                    {
                        // tmpreport is declared outside both loops, so the last report taken from
                        // one account is still pending when the next account's walk starts.
                        FilledReport tmpreport = null;
                        {
                            this._FillReportLock.AcquireReaderLock(-1);
                            try
                            {
                                foreach (var item in this._filledReports)
                                {
                                    foreach (var item2 in item.Value)
                                    {
                                        // Trace for reports a (type matches), b (type differs) and
                                        // c (matches): a becomes pending; b adds a and is skipped;
                                        // c finds a already listed and becomes pending. The check
                                        // after the loop then adds c, giving [a, c].
                                        if (tmpreport != null && !tmpreports.Contains(tmpreport))
                                        {
                                            tmpreports.Add(tmpreport);
                                        }
                                        if (!SymbolType.Unknow.Equals(request.SymbolType))
                                        {
                                            if (!request.SymbolType.Equals(item2.Value.SymbolType))
                                            {
                                                continue;
                                            }
                                        }
                                        tmpreport = item2.Value;
                                    }
                                    // Flushes the report still pending when an account's walk
                                    // ends; the Contains test stops it being added again when the
                                    // next account starts.
                                    if (tmpreport != null && !tmpreports.Contains(tmpreport))
                                    {
                                        tmpreports.Add(tmpreport);
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                            this._FillReportLock.ReleaseReaderLock();
                        }
                    }
                    else if (this._filledReports.ContainsKey(tmpkey))
                    {
                        FilledReport tmpreport = null;
                        this._FillReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // The same one-step-late collection as above, over a single account's
                            // reports.
                            foreach (var item2 in this._filledReports[tmpkey])
                            {
                                if (tmpreport != null && !tmpreports.Contains(tmpreport))
                                {
                                    tmpreports.Add(tmpreport);
                                }
                                if (!SymbolType.Unknow.Equals(request.SymbolType))
                                {
                                    if (!request.SymbolType.Equals(item2.Value.SymbolType))
                                    {
                                        continue;
                                    }
                                }
                                tmpreport = item2.Value;
                            }
                            if (tmpreport != null && !tmpreports.Contains(tmpreport))
                            {
                                tmpreports.Add(tmpreport);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._FillReportLock.ReleaseReaderLock();
                    }

                    if (callbackCommand != null)
                    {
                        // Called even when the list is empty, so the caller gets an answer
                        // whenever a Callback is set and no exception occurs.
                        callbackCommand(tmpreports);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures here go to System.Diagnostics.Trace with the stack trace, not to the
                // log manager, and the Callback is not called.
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends hedge pools for the requested account, or every account when the key is empty, to
        /// OnHedgePool, one per call with true on the last. Each pool is held back one step so the
        /// final one can carry true. The stores are read with no lock and no try block, so an
        /// exception from a handler or the enumeration reaches the caller.
        /// </summary>
        private void ReplyHedgePool(HedgePoolRequestCommand request)
        {
            if (this.OnHedgePool != null)
            {
                string tmpkey = request.ToAccountKey();
                if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                {
                    HedgePool tmphedgePool = null;
                    {
                        foreach (var item in this._hedgePools)
                        {
                            foreach (var item2 in item.Value)
                            {
                                // For pools p1, p2 and p3, p1 and p2 are sent with false inside
                                // the loops and p3 with true after them. No pools means no call.
                                // The pending pool carries across accounts.
                                if (tmphedgePool != null)
                                {
                                    this.OnHedgePool?.Invoke(tmphedgePool, request.TxID, false);
                                }

                                tmphedgePool = item2.Value;
                            }
                        }
                    }
                    // The pending pool is the last one enumerated and is the only one sent with
                    // true.
                    if (tmphedgePool != null)
                    {
                        this.OnHedgePool?.Invoke(tmphedgePool, request.TxID, true);
                    }
                }
                else if (this._hedgePools.ContainsKey(tmpkey))
                {
                    HedgePool tmphedgePool2 = null;
                    {
                        // The same held-back sending over one account's pools; an unknown key
                        // sends nothing.
                        foreach (var item2 in this._hedgePools[tmpkey])
                        {
                            if (tmphedgePool2 != null)
                            {
                                this.OnHedgePool?.Invoke(tmphedgePool2, request.TxID, false);
                            }

                            tmphedgePool2 = item2.Value;
                        }
                    }
                    if (tmphedgePool2 != null)
                    {
                        this.OnHedgePool?.Invoke(tmphedgePool2, request.TxID, true);
                    }
                }
            }
        }

        /// <summary>
        /// Collects active execution reports that pass the symbol and SymbolType filters and hands
        /// them to the request's Callback as one set. An empty key reads every account's store, and
        /// a HistogramGroup account is expanded to its sub-accounts.
        /// </summary>
        private void ReplyActiveReport(ReportRequest request)
        {
            try
            {
                var callbackCommand = request.Callback;
                // A HashSet absorbs the repeated adds of the same pending report that the loops
                // below make.
                System.Collections.Generic.HashSet<ExecutionReport> tmpreports = new System.Collections.Generic.HashSet<ExecutionReport>();
                if (callbackCommand != null)
                {
                    string tmpkey = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(tmpkey))
                    {
                        this._ExecReportLock.AcquireReaderLock(-1);
                        try
                        {
                            ExecutionReport tmpreport = null;
                            foreach (var item in this._executionReport)
                            {
                                foreach (var item2 in item.Value)
                                {
                                    // Reports whose symbol fails the filter are skipped first, so
                                    // they neither flush nor replace the pending report.
                                    if (request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol))
                                    {
                                        // The pending report is added again on every later
                                        // matching step; the set keeps one copy.
                                        if (tmpreport != null)
                                        {
                                            tmpreports.Add(tmpreport);
                                        }
                                        if (!SymbolType.Unknow.Equals(request.SymbolType))
                                        {
                                            if (!request.SymbolType.Equals(item2.Value.SymbolType))
                                            {
                                                continue;
                                            }
                                        }
                                        // Inactive reports never become pending, so they never
                                        // reach the set. Trace for a (active), b (inactive) and c
                                        // (active): a becomes pending; b adds a and leaves it
                                        // pending; c adds a again and becomes pending. The check
                                        // after the loop adds c, giving {a, c}.
                                        if (item2.Value.IsActive)
                                        {
                                            tmpreport = item2.Value;
                                        }
                                    }
                                }
                                // Flushes the report pending at the end of this account's walk.
                                if (tmpreport != null)
                                {
                                    tmpreports.Add(tmpreport);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._ExecReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        // Starts with the request's own account key; a group account replaces it
                        // below.
                        System.Collections.Generic.List<string> acckeys = new System.Collections.Generic.List<string>();
                        acckeys.Add(tmpkey); //原帳號
                        var acg = request.BrokerID + "-" + request.Account;
                        if (this._accounts.ContainsKey(acg) && this._accounts[acg].AccountGroupType == AccountGroupType.HistogramGroup) //群體帳戶要轉換的帳戶
                        {
                            // The original key is cleared, so only the sub-account keys are read,
                            // each built from the request's Exchange and that sub-account's IDs.
                            acckeys.Clear();
                            foreach (var item in this._accounts[acg].SubAccounts)
                            {
                                string acckey = String.Format(PuzzleConstant.AccountKeyFormat, request.Exchange, item.BrokerId, item.AccountId);
                                acckeys.Add(acckey);
                            }
                        }
                        {
                            // One pending report is shared by all accounts in the loop, so the
                            // last active report of one account is added again at the start of the
                            // next; the set keeps a single copy.
                            ExecutionReport tmpreport = null;
                            foreach (var acckey in acckeys)
                            {
                                // The lock is taken and released per account, so accounts are read
                                // in separate lock holds; a key missing from the store is passed
                                // over.
                                this._ExecReportLock.AcquireReaderLock(-1);
                                if (this._executionReport.ContainsKey(acckey))
                                {
                                    try
                                    {
                                        foreach (var item2 in this._executionReport[acckey])
                                        {
                                            if (request.Symbols == null || request.Symbols.Contains(item2.Value.Symbol))
                                            {
                                                if (tmpreport != null)
                                                {
                                                    tmpreports.Add(tmpreport);
                                                }
                                                if (!SymbolType.Unknow.Equals(request.SymbolType))
                                                {
                                                    if (!request.SymbolType.Equals(item2.Value.SymbolType))
                                                    {
                                                        continue;
                                                    }
                                                }
                                                if (item2.Value.IsActive)
                                                {
                                                    tmpreport = item2.Value;
                                                }
                                            }
                                        }
                                        if (tmpreport != null)
                                        {
                                            tmpreports.Add(tmpreport);
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        _logManager.Error(this, ex);
                                    }
                                }
                                this._ExecReportLock.ReleaseReaderLock();
                            }
                        }
                    }
                    if (callbackCommand != null)
                    {
                        // The set is handed over as is, even when empty. A HashSet gives no
                        // ordering guarantee, so the callback cannot rely on report order.
                        callbackCommand(tmpreports);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // As with filled reports, failures go to Trace and the Callback is not called.
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
