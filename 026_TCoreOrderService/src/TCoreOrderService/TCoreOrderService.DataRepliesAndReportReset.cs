/*
 * Answers queries for exercise, combination, closed-position and lock report data from per-account
 * caches guarded by reader-writer locks. Each answer is streamed to an event one item at a time
 * with the request's TxID and a flag that is true only on the final item. FeedReportReset rebuilds
 * two dedicated event services, a work set and a report store, registering context types against
 * one handler per service. OnReportStoreTask is the report store's handler: it dispatches each
 * delivered value by runtime type to storage, reply and event-raising code. DoReportReset empties
 * the execution and fill caches and then notifies subscribers. DEBUG is undefined and TRACE
 * defined here, so Trace.WriteLine calls in this file are compiled in.
 */
#undef DEBUG
#undef TRACE
#define TRACE

using System;
using System.Collections.Generic;
using TCTradeWrapperAPILib;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using System.Diagnostics;
using System.Collections.Concurrent;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Infrastructure;
using TCoreOrderService.Command;
using TCoreOrderService.Context;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Interfaces;
using Puzzle;
 
namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Collects ExerciseData for the request's account, or for every account when the key is
        /// the empty-account key, then raises OnExerciseData once per item with request.TxID. Only
        /// the final item carries true, so three items produce false, false, true and a single item
        /// produces true. When nothing matches, no event is raised at all; ReplyCombReportData
        /// differs in this case.
        /// </summary>
        private void ReplyExerciseData(ExerciseRequest request)
        {
            
            try
            {
                // Checked before any collecting, so with no subscriber the caches are never locked
                // or copied.
                if (this.OnExerciseData != null)
                {
                    ExerciseData data = null;
                    List<ExerciseData> results = new List<ExerciseData>();

                    // The same key serves both as the wildcard test and as the dictionary lookup
                    // key.
                    string accountKey = request.ToAccountKey();

                    // An empty-account key acts as "all accounts" and flattens every cached list.
                    if (ExerciseRequest.IsEmptyAccountAccountKey(accountKey))
                    {
                        // A timeout of -1 waits indefinitely. A reader lock lets several replies
                        // copy at once while writers are held off.
                        _ExerciseLock.AcquireReaderLock(-1);
                        try
                        {
                            // Items are appended account by account in the dictionary's
                            // enumeration order, so no cross-account ordering is guaranteed.
                            foreach (var kvp in _exerciseDatas)
                            {
                                foreach (var value in kvp.Value)
                                {
                                    // Because the list holds ExerciseData, the `as` cast only
                                    // filters out null entries.
                                    data = value as ExerciseData;
                                    if (data != null)
                                    {
                                        results.Add(data);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure part-way through is logged and swallowed, and whatever was
                            // already copied is still sent below.
                            _logManager.Error(this, ex);
                        }
                        // Reached after the catch as well, because the exception is handled inside
                        // the try and does not escape.
                        _ExerciseLock.ReleaseReaderLock();
                    }
                    else if (_exerciseDatas.ContainsKey(accountKey))
                    {
                        List<ExerciseData> values = _exerciseDatas[accountKey];
                        _ExerciseLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var value in values)
                            {
                                data = value as ExerciseData;
                                if (data != null)
                                {
                                    results.Add(data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ExerciseLock.ReleaseReaderLock();
                    }

                    // Events are raised from the private copy after the lock is released, so
                    // handlers run without holding _ExerciseLock.
                    for (int i = 0; i < results.Count; i++)
                    {
                        data = results[i] as ExerciseData;
                        // Compares against Count - 1 to mark the final item. With one item, index
                        // 0 is both first and last and gets true.
                        if (i == (results.Count - 1))
                        {
                            //最後一筆
                            if (this.OnExerciseData != null)
                            {
                                this.OnExerciseData.Invoke(data, request.TxID, true);
                            }
                        }
                        else
                        {
                            if (this.OnExerciseData != null)
                            {
                                this.OnExerciseData.Invoke(data, request.TxID, false);
                            }
                        }
                    }

                    results.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Works like ReplyExerciseData against _combReportDatas and _CombReportLock. An empty
        /// result still produces exactly one OnCombReportData call, so the requester always
        /// receives a terminating reply.
        /// </summary>
        private void ReplyCombReportData(CombReportRequest request)
        {

            try
            {
                if (this.OnCombReportData != null)
                {
                    CombReportData data = null;
                    List<CombReportData> results = new List<CombReportData>();

                    string accountKey = request.ToAccountKey();

                    // The empty-account key selects every account's combination reports.
                    if (CombReportRequest.IsEmptyAccountAccountKey(accountKey))
                    {
                        _CombReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // Flattens all accounts in dictionary order while the reader lock is
                            // held.
                            foreach (var kvp in _combReportDatas)
                            {
                                foreach (var value in kvp.Value)
                                {
                                    data = value as CombReportData;
                                    if (data != null)
                                    {
                                        results.Add(data);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Copy errors are logged, and the partial results are still delivered.
                            _logManager.Error(this, ex);
                        }
                        _CombReportLock.ReleaseReaderLock();
                    }
                    else if (_combReportDatas.ContainsKey(accountKey))
                    {
                        List<CombReportData> values = _combReportDatas[accountKey];
                        _CombReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var value in values)
                            {
                                data = value as CombReportData;
                                if (data != null)
                                {
                                    results.Add(data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _CombReportLock.ReleaseReaderLock();
                    }

                    // Splits the non-empty case, which streams items, from the empty case, which
                    // sends a sentinel.
                    if (results.Count > 0)
                    {
                        for (int i = 0; i < results.Count; i++)
                        {
                            data = results[i] as CombReportData;
                            // The final item is flagged true; earlier items are flagged false.
                            if (i == (results.Count - 1))
                            {
                                //最後一筆
                                if (this.OnCombReportData != null)
                                {
                                    this.OnCombReportData.Invoke(data, request.TxID, true);
                                }
                            }
                            else
                            {
                                if (this.OnCombReportData != null)
                                {
                                    this.OnCombReportData.Invoke(data, request.TxID, false);
                                }
                            }
                        }

                        results.Clear();
                    }
                    else
                    {
                        // A null data object with the TxID and true tells the requester the answer
                        // is complete and empty.
                        this.OnCombReportData?.Invoke(null, request.TxID, true);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Same collect-then-stream pattern for closed positions under _ClosedPositionLock. When
        /// nothing matches, no OnClosedPositionData call is made.
        /// </summary>
        private void ReplyClosedPositionData(ClosedPositionRequest request)
        {

            try
            {
                if (this.OnClosedPositionData != null)
                {
                    ClosedPositionData data = null;
                    List<ClosedPositionData> results = new List<ClosedPositionData>();

                    string accountKey = request.ToAccountKey();

                    // The empty-account key means every account's closed positions are returned.
                    if (ClosedPositionRequest.IsEmptyAccountAccountKey(accountKey))
                    {
                        _ClosedPositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kvp in _closedPositionDatas)
                            {
                                foreach (var value in kvp.Value)
                                {
                                    data = value as ClosedPositionData;
                                    if (data != null)
                                    {
                                        results.Add(data);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors while copying are logged; the lock is then released and the
                            // partial list is sent.
                            _logManager.Error(this, ex);
                        }
                        _ClosedPositionLock.ReleaseReaderLock();
                    }
                    else if (_closedPositionDatas.ContainsKey(accountKey))
                    {
                        List<ClosedPositionData> values = _closedPositionDatas[accountKey];
                        _ClosedPositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var value in values)
                            {
                                data = value as ClosedPositionData;
                                if (data != null)
                                {
                                    results.Add(data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _ClosedPositionLock.ReleaseReaderLock();
                    }

                    // Streams outside the lock; a single result is sent once with true.
                    for (int i = 0; i < results.Count; i++)
                    {
                        data = results[i] as ClosedPositionData;
                        if (i == (results.Count - 1))
                        {
                            //最後一筆
                            if (this.OnClosedPositionData != null)
                            {
                                this.OnClosedPositionData.Invoke(data, request.TxID, true);
                            }
                        }
                        else
                        {
                            if (this.OnClosedPositionData != null)
                            {
                                this.OnClosedPositionData.Invoke(data, request.TxID, false);
                            }
                        }
                    }

                    results.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Same collect-then-stream pattern for lock reports under _LockReportLock. An empty result
        /// raises nothing, matching the exercise and closed-position replies.
        /// </summary>
        private void ReplyLockReportData(LockReportRequest request)
        {
            try
            {
                if (this.OnLockReportData != null)
                {
                    LockReportData data = null;
                    List<LockReportData> results = new List<LockReportData>();

                    string accountKey = request.ToAccountKey();

                    // The empty-account key gathers lock reports from all accounts.
                    if (LockReportRequest.IsEmptyAccountAccountKey(accountKey))
                    {
                        _LockReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var kvp in _lockReportDatas)
                            {
                                foreach (var value in kvp.Value)
                                {
                                    data = value as LockReportData;
                                    if (data != null)
                                    {
                                        results.Add(data);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged and swallowed so the reply still goes out with what was
                            // gathered.
                            _logManager.Error(this, ex);
                        }
                        _LockReportLock.ReleaseReaderLock();
                    }
                    else if (_lockReportDatas.ContainsKey(accountKey))
                    {
                        List<LockReportData> values = _lockReportDatas[accountKey];
                        _LockReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var value in values)
                            {
                                data = value as LockReportData;
                                if (data != null)
                                {
                                    results.Add(data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _LockReportLock.ReleaseReaderLock();
                    }

                    // Raises OnLockReportData for each copied item; the final one carries true.
                    for (int i = 0; i < results.Count; i++)
                    {
                        data = results[i] as LockReportData;
                        if (i == (results.Count - 1))
                        {
                            //最後一筆
                            if (this.OnLockReportData != null)
                            {
                                this.OnLockReportData.Invoke(data, request.TxID, true);
                            }
                        }
                        else
                        {
                            if (this.OnLockReportData != null)
                            {
                                this.OnLockReportData.Invoke(data, request.TxID, false);
                            }
                        }
                    }

                    results.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Replaces both dedicated event services with freshly named ones. The previous ones are
        /// destroyed by their stored IDs first, and the new IDs are recorded so the next reset can
        /// destroy them in turn.
        /// </summary>
        private void FeedReportReset(string serviceGUID)
        {
            try
            {
                // One GUID prefixes both IDs, so the two services created by the same reset share
                // a prefix and differ only by suffix, e.g. "<guid>TCoreOrderService_workSet" and
                // "<guid>TCoreOrderService_querySet".
                string guid = Guid.NewGuid().ToString();

                //訂單相關的工作交換集
                if (!string.IsNullOrEmpty(_orderWorkSetID))
                {
                    // Destroyed before _orderWorkSetID is overwritten; afterwards the old ID would
                    // no longer be available.
                    _dsFactor.DestroyDedicatedEventService(_orderWorkSetID);
                }
                _orderWorkSetID = guid + "TCoreOrderService_workSet";
                var orderWorkSet = _dsFactor.FetchDedicatedEventService(_orderWorkSetID);
                // Registers twelve context types, all routed to OnReportWorkSetTask. Each AddTask
                // returns an object that accepts the next AddTask, allowing the chain.
                orderWorkSet.AddTask("OnReportWorkSetTask1", typeof(PositionCommandWorkSetContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask2", typeof(OrderCommandWorkSetContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask3", typeof(ExecutionReportWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask4", typeof(FilledReportWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask5", typeof(MarginCommandWorkSetContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask6", typeof(global::TCoreOrderService.Context.HedgePoolCommandWorkSetContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask7", typeof(StrategyReportWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask8", typeof(SpreadReportWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask9", typeof(ExerciseDataWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask10", typeof(CombReportDataWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask11", typeof(ClosedPositionDataWorkSetDataContext), OnReportWorkSetTask)
                           .AddTask("OnReportWorkSetTask12", typeof(LockReportDataWorkSetDataContext), OnReportWorkSetTask);
                // The field is updated only after all twelve registrations have succeeded.
                _orderWorkSet = orderWorkSet;

                // Same destroy-before-replace step for the report store.
                if (!string.IsNullOrEmpty(_reportStoreID))
                {
                    _dsFactor.DestroyDedicatedEventService(_reportStoreID);
                }
                _reportStoreID = guid + "TCoreOrderService_querySet";
                // Unlike the work set, the report store is assigned to its field before its tasks
                // are registered, and it is fetched with an extra argument of 1.
                _reportStore = _dsFactor.FetchDedicatedEventService(_reportStoreID,1);
                // Seventeen context types are routed to OnReportStoreTask, which decides what to
                // do from the runtime type of the delivered value.
                _reportStore.AddTask("OnReportStoreTask1", typeof(ReportCommandContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask2", typeof(ExecutionReportStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask3", typeof(ReportResetContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask4", typeof(PositionCommandStoreContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask5", typeof(FilledReportStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask6", typeof(MarginCommandStoreContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask7", typeof(global::TCoreOrderService.Context.HedgePoolCommandStoreContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask8", typeof(StrategyReportStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask9", typeof(SpreadReportStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask10", typeof(ExerciseDataStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask11", typeof(ExerciseCommandContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask12", typeof(CombReportDataStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask13", typeof(CombReportCommandContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask14", typeof(ClosedPositionDataStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask15", typeof(ClosedPositionCommandContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask16", typeof(LockReportDataStoreDataContext), OnReportStoreTask)
                            .AddTask("OnReportStoreTask17", typeof(LockReportCommandContext), OnReportStoreTask);
                 
            }
            catch (Exception ex)
            {
                // Failures are written to Trace and not rethrown. Any steps completed before the
                // failure, such as destroying the old services, remain in effect.
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Empties the cached execution and fill reports, then raises OnReportReset, so subscribers
        /// are notified only after every cache listed here is empty.
        /// </summary>
        private void DoReportReset()
        {
            // Cleared without taking either reader-writer lock, unlike the collections below.
            this._executionReport.Clear();

            // The writer lock is exclusive, so no reply can be copying _filledReports while it is
            // cleared.
            _FillReportLock.AcquireWriterLock(-1);
            this._filledReports.Clear();
            _FillReportLock.ReleaseWriterLock();

            // All three execution collections are cleared under one writer lock, so a reader never
            // sees one cleared and another still filled.
            _ExecReportLock.AcquireWriterLock(-1);
            this._executionReport_all.Clear();
            this._executionReport_list.Clear();
            this._executionReport_list_all.Clear();
            _ExecReportLock.ReleaseWriterLock();

            if(this.OnReportReset!=null)
            {
                this.OnReportReset.Invoke();
            }
        }

        /// <summary>
        /// Tests the value against each known type in turn, and the first match handles it and
        /// returns. A value of any other type reaches the end without effect. If one of these types
        /// derives from another, its position in this chain decides which branch runs.
        /// </summary>
        private void OnReportStoreTask(string key, Object value, Dictionary<string, Object> cache, Dictionary<string, Object> shareCache)
        {
            try
            {
                // Fill reports are stored before OnFilledReport is raised, so a handler that
                // queries fills already finds this one.
                FilledReport filledReport = value as FilledReport;
                if (filledReport != null)
                {
                    StoreFilledReport(filledReport);
                    if (this.OnFilledReport != null)
                    {
                        this.OnFilledReport.Invoke(filledReport, string.Empty, filledReport.IsLast);
                    }

                    return;
                }
                // Stored before forwarding. The key passed is BrokerID and Account joined by a
                // dash, e.g. "B1-A7".
                SpreadReport spreadReport = value as SpreadReport;
                if (spreadReport != null)
                {
                    StoreSpreadReport(spreadReport);
                    if (this.OnSpreadReport != null)
                    {
                        this.OnSpreadReport.Invoke(spreadReport, spreadReport.BrokerID + "-" + spreadReport.Account, spreadReport.IsLast);
                    }

                    return;
                }
                // Strategy reports are only forwarded, keyed by their Strategy value; this branch
                // does not store them.
                StrategyReport strategyReport = value as StrategyReport;
                if (strategyReport != null)
                {
                    if (this.OnStrategyReport != null)
                    {
                        this.OnStrategyReport.Invoke(strategyReport, strategyReport.Strategy, strategyReport.IsLast);
                    }

                    return;
                }
                // Stored, then forwarded with an empty key and the report's own IsLast flag.
                ExecutionReport execReport = value as ExecutionReport;
                if (execReport != null)
                {
                    StoreExecutionReport(execReport);
                    if (this.OnExecutionReport != null)
                    {
                        this.OnExecutionReport.Invoke(execReport, string.Empty, execReport.IsLast);
                    }

                    return;
                }
                // Report queries are answered from stored data according to Command.
                ReportRequest request = value as ReportRequest;
                if (request != null)
                {
                    // This test stands on its own, before the else-if chain that follows.
                    if (request.Command.Equals(ReportCommand.SpreadReportRequest))
                    {
                        ReplySpreadReport(request);
                    }

                    if (request.Command.Equals(ReportCommand.StrategyReportRequest))
                    {
                        ReplyStrategyReport(request);
                    }
                    else if (request.Command.Equals(ReportCommand.ExecutionReportRequest))
                    {
                        ReplyExecutionReport(request);
                    }
                    else if (request.Command.Equals(ReportCommand.FilledReportRequest))
                    {
                        ReplyFilledReport(request);
                    }
                    else if (request.Command.Equals(ReportCommand.ActvieReportRequest))
                    {
                        // The active-report request is answered by ReplyActiveReport.
                        ReplyActiveReport(request); //波段CoreST要求,#60407, 需要補主動單回報
                    }
                    return;
                }
                // StorePosition's result decides whether anything is raised; null means no event.
                // Otherwise iUpdateType picks the event: group-account, strategy, simulated,
                // spread, or plain OnPosition for any other value.
                AddAccountPositionCommand addAccountPositionCommand = value as AddAccountPositionCommand;
                if (addAccountPositionCommand != null)
                {
                    Position position = StorePosition(addAccountPositionCommand.Position);
                    if (position != null)
                    {
                        if (position.iUpdateType == (int)I4Define.I4Request.QueryGrpAccPositions)//#59929修改數量讀值，顯示於監控狀態上
                        {
                            if (this.OnGrpAcctPosition != null)
                            {
                                this.OnGrpAcctPosition.Invoke(position, string.Empty, addAccountPositionCommand.isLast);
                            }
                        }
                        else if (position.iUpdateType == (int)I4Define.I4Request.QueryStrategyPosition)
                        {
                            if (this.OnStrategyPosition != null)
                            {
                                this.OnStrategyPosition.Invoke(position, string.Empty, addAccountPositionCommand.isLast);
                            }
                        }
                        else if(position.iUpdateType == (int)I4Define.I4Request.QuerySimPosition)
                        {
                            // For simulated positions the event carries the entry in _simPositions
                            // under the position's Symbol, not the returned position. If that
                            // symbol is absent, nothing is raised.
                            if(this._simPositions.ContainsKey(position.Symbol))
                            {
                                if(this.OnSimPosition!=null)
                                {
                                    this.OnSimPosition.Invoke(this._simPositions[position.Symbol], addAccountPositionCommand.isLast);
                                }
                            }
                            
                        }
                        else if (position.iUpdateType == (int)I4Define.I4Request.QueryPositionSpr)//#59929修改數量讀值，顯示於監控狀態上
                        {
                            if (this.OnSpreadPosition != null)
                            {
                                this.OnSpreadPosition.Invoke(position, string.Empty, addAccountPositionCommand.isLast);
                            }
                        }
                        else
                        {
                            if (this.OnPosition != null)
                            {
                                var p = position.IsMultiLegs;
                                this.OnPosition.Invoke(position, string.Empty, addAccountPositionCommand.isLast);
                            }
                        }
                    }
                    return;
                }
                // Positions are removed first, then one removal event fires: the group-account
                // event for AggrPos, the plain removal event for every other PositionType.
                RemoveAccountPositionsCommand removeAccountPositionCommand = value as RemoveAccountPositionsCommand;
                if (removeAccountPositionCommand != null)
                {
                    RemovePositions(removeAccountPositionCommand);
                    if (removeAccountPositionCommand.PositionType == (int)PositionType.AggrPos)
                    {
                        if (this.OnGrpAcctPositionRemove != null)
                        {
                            this.OnGrpAcctPositionRemove.Invoke(removeAccountPositionCommand.Exchange, removeAccountPositionCommand.BrokerID, removeAccountPositionCommand.AccountID, removeAccountPositionCommand.Symbols);
                        }
                    }
                    else
                    {
                        if (this.OnPositionRemove != null)
                        {
                            this.OnPositionRemove.Invoke(removeAccountPositionCommand.Exchange, removeAccountPositionCommand.BrokerID, removeAccountPositionCommand.AccountID, removeAccountPositionCommand.Symbols);
                        }
                    }
                    return;
                }
                // Combination positions go through their own store and event. A null from
                // StoreCombPosition suppresses OnCombPosition.
                AddAccountCombPositionCommand addAccCombPosCommand = value as AddAccountCombPositionCommand;
                if (addAccCombPosCommand != null)
                {
                    Position position = StoreCombPosition(addAccCombPosCommand.Position);
                    if (position != null)
                    {
                        if (this.OnCombPosition != null)
                        {
                            this.OnCombPosition.Invoke(position, string.Empty, addAccCombPosCommand.isLast);
                        }
                    }
                    return;
                }
                // Removal happens before OnCombPositionRemove is raised, so handlers see the data
                // already gone.
                RemoveAccountCombPositionsCommand removeAccCombPosCommand = value as RemoveAccountCombPositionsCommand;
                if (removeAccCombPosCommand != null)
                {
                    RemoveCombPositions(removeAccCombPosCommand);
                    if (this.OnCombPositionRemove != null)
                    {
                        this.OnCombPositionRemove.Invoke(removeAccCombPosCommand.Exchange, removeAccCombPosCommand.BrokerID, removeAccCombPosCommand.AccountID, removeAccCombPosCommand.Symbols);
                    }
                    return;
                }
                // Only sets bFireAccountUpdate to true; no event is raised in this branch.
                AccountUpdateCommand accountUpdateCommand = value as AccountUpdateCommand;
                if (accountUpdateCommand != null)
                {
                    bFireAccountUpdate = true;
                    return;
                }
                UpdatePositionTrackerCommand updateTrackerCommand = value as UpdatePositionTrackerCommand;
                if (updateTrackerCommand != null)
                {
                    SendPositionTracker(updateTrackerCommand.posTrackerData);
                    return;
                }
                // PositionType 1 answers group-account positions, 2 strategy positions and 3
                // spread positions. Any other value, including 0, answers plain positions and then
                // sends a position tracker snapshot.
                PositionRequestCommand positionRequestCommand = value as PositionRequestCommand;
                if (positionRequestCommand != null)
                {
                    if (positionRequestCommand.PositionType == 1)
                    {
                        //此為GrpPosition的查詢回補動作，GrpPosition與CurPosition是兩個獨立的資料集
                        ReplyGrpAcctPosition(positionRequestCommand);
                    }
                    else if (positionRequestCommand.PositionType == 2)
                    {
                        ReplyStrategyPosition(positionRequestCommand);
                    }
                    else if (positionRequestCommand.PositionType == 3)
                    {
                        ReplySpreadPosition(positionRequestCommand);
                    }
                    else
                    {
                        ReplyPosition(positionRequestCommand);

                        // The tracker item is created on the first plain position request and
                        // reused afterwards.
                        if (m_adiPosTracker == null)
                        {
                            m_adiPosTracker = GetPositionTrackerItem();
                        }
                        string posTrackerData = string.Empty;
                        // Locking the tracker item keeps the fill by GetPositionTracker and the
                        // read by GetSubKeys together for this thread; the resulting string is
                        // sent after the lock is released.
                        lock (m_adiPosTracker)
                        {
                            _tradeApi.GetPositionTracker(m_adiPosTracker);
                            posTrackerData = m_adiPosTracker.GetSubKeys("GetAllData");
                        }
                        SendPositionTracker(posTrackerData);
                    }
                    return;
                }
                // Combination position queries have one reply path with no type split.
                CombPositionRequestCommand combPositionRequestCommand = value as CombPositionRequestCommand;
                if (combPositionRequestCommand != null)
                {
                    ReplyCombPosition(combPositionRequestCommand);
                    return;
                }
                // BalanceMargin data is stored and raised with true as the last flag.
                // QueryAccountMarginData instead completes a pending one-shot query registered by
                // the MarginRequestCommand branch below.
                AddAccountMarginCommand addAccountMarginCommand = value as AddAccountMarginCommand;
                if (addAccountMarginCommand != null)
                {
                    if (addAccountMarginCommand.Margin.MarginDataType == MarginDataType.BalanceMargin)
                    {
                        BalanceMargin balanceMargin = StoreMargin(addAccountMarginCommand.Margin);
                        if (balanceMargin != null)
                        {
                            if (this.OnBalanceMargin != null)
                            {
                                this.OnBalanceMargin.Invoke(balanceMargin, string.Empty, true);
                            }
                        }
                    }
                    else if (addAccountMarginCommand.Margin.MarginDataType == MarginDataType.QueryAccountMarginData)
                    {
                        Action<Object> callback = null;
                        // Looking up and removing the callback under the same lock as its
                        // registration makes a callback fire at most once per pending query.
                        lock (_queryMarginCallback)
                        {
                            if (_queryMarginCallback.ContainsKey(addAccountMarginCommand.Margin.ToAccountKey()))
                            {
                                callback = _queryMarginCallback[addAccountMarginCommand.Margin.ToAccountKey()];

                                Action<Object> callback_removed;
                                _queryMarginCallback.TryRemove(addAccountMarginCommand.Margin.ToAccountKey(), out callback_removed);
                            }
                        }

                        // The callback runs outside the lock. It receives the result of
                        // Margin.clone(), not the Margin held by the command.
                        if (callback != null)
                        {
                            callback.Invoke(addAccountMarginCommand.Margin.clone());
                        }
                    }
                    return;
                }
                // MarginQuery sends an account query to the trade API and then records the
                // callback by account key. MarginRequest answers from stored margins through
                // ReplyMargin.
                MarginRequestCommand marginRequestCommand = value as MarginRequestCommand;
                if (marginRequestCommand != null)
                {
                    if (marginRequestCommand.CommandType == MarginCommandType.MarginQuery)
                    {
                        _tradeApi.QueryAccountData(5, marginRequestCommand.BrokerID, marginRequestCommand.AccountID);
                        lock (_queryMarginCallback)
                        {
                            // If a query for the same account is already pending, the new callback
                            // is not recorded and the earlier one stays in place.
                            if (!_queryMarginCallback.ContainsKey(marginRequestCommand.ToAccountKey()))
                            {
                                _queryMarginCallback[marginRequestCommand.ToAccountKey()] = marginRequestCommand.Callback;
                            }
                        }
                    }
                    else if (marginRequestCommand.CommandType == MarginCommandType.MarginRequest)
                    {
                        ReplyMargin(marginRequestCommand);
                    }
                    return;
                }
                // Hedge pool queries are answered from stored hedge pools.
                global::TCoreOrderService.Command.HedgePoolRequestCommand hedgePoolRequestCommand = value as global::TCoreOrderService.Command.HedgePoolRequestCommand;
                if (hedgePoolRequestCommand != null)
                {
                    ReplyHedgePool(hedgePoolRequestCommand);
                    return;
                }
                // Stored first; OnHedgePool is raised only when StoreHedgePool returns a non-null
                // pool, always with true as the last flag.
                global::TCoreOrderService.Command.AddHedgePoolCommand addHedgePoolCommand = value as global::TCoreOrderService.Command.AddHedgePoolCommand;
                if (addHedgePoolCommand != null)
                {
                    HedgePool hedgePool = StoreHedgePool(addHedgePoolCommand.HedgePool);
                    if (hedgePool != null)
                    {
                        if (this.OnHedgePool != null)
                        {
                            this.OnHedgePool.Invoke(hedgePool, string.Empty, true);
                        }
                    }
                    return;
                }
                // Request types below are answered from the cached dictionaries by the Reply
                // methods in this file.
                ExerciseRequest exerciseRequest = value as ExerciseRequest;
                if (exerciseRequest != null)
                {
                    ReplyExerciseData(exerciseRequest);
                    return;
                }
                // Data types below are not stored in this branch; they are only forwarded with an
                // empty key and their own IsLast flag.
                ExerciseData exerciseData = value as ExerciseData;
                if (exerciseData != null)
                {
                    if (this.OnExerciseData != null)
                    {
                        this.OnExerciseData.Invoke(exerciseData, string.Empty, exerciseData.IsLast);
                    }
                    return;
                }
                // The combination report query goes to ReplyCombReportData, which sends a null
                // sentinel when nothing matches.
                CombReportRequest combReportRequest = value as CombReportRequest;
                if (combReportRequest != null)
                {
                    ReplyCombReportData(combReportRequest);
                    return;
                }
                CombReportData combReportData = value as CombReportData;
                if (combReportData != null)
                {
                    if (this.OnCombReportData != null)
                    {
                        this.OnCombReportData.Invoke(combReportData, string.Empty, combReportData.IsLast);
                    }
                    return;
                }
                // The closed-position query goes to ReplyClosedPositionData.
                ClosedPositionRequest closedPositionRequest = value as ClosedPositionRequest;
                if (closedPositionRequest != null)
                {
                    ReplyClosedPositionData(closedPositionRequest);
                    return;
                }
                ClosedPositionData closedPositionData = value as ClosedPositionData;
                if (closedPositionData != null)
                {
                    if (this.OnClosedPositionData != null)
                    {
                        this.OnClosedPositionData.Invoke(closedPositionData, string.Empty, closedPositionData.IsLast);
                    }
                    return;
                }
                // The lock report query goes to ReplyLockReportData.
                LockReportRequest lockReportRequest = value as LockReportRequest;
                if (lockReportRequest != null)
                {
                    this.ReplyLockReportData(lockReportRequest);
                    return;
                }
                LockReportData lockReportData = value as LockReportData;
                if (lockReportData != null)
                {
                    if (this.OnLockReportData != null)
                    {
                        // The OrderID is logged only when a subscriber exists, just before the
                        // report is forwarded.
                        _logManager.Debug(this, "[OnReportStoreTask] OrderID="+lockReportData.OrderID);
                        this.OnLockReportData.Invoke(lockReportData, string.Empty, lockReportData.IsLast);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception from storage, replies or event handlers is logged here and does
                // not reach the event service that delivered the value.
                _logManager.Error(this, ex);
            }
        }               
    }
}
