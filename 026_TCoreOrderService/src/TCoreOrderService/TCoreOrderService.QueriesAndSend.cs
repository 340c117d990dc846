/*
 * Turns account, position, report and order calls into request objects and either feeds them to
 * the keyed _reportStore or _orderWorkSet, or sends them straight to the trade API. Most
 * store-backed queries follow one pattern: return with a warning if the store is null, log, build
 * a request, wrap it in a context keyed by the request's ToChannelKey, and call Feed. Overloads
 * that take bFromServer choose between that store path (false) and a direct trade API path (true).
 * On the direct path, local position data is cleared or the account list is walked before
 * QueryAccountData or GeneralQuery is issued. Position queries also raise a zero-count event for
 * accounts whose stored count is already zero. Initialize guards startup with lockObj and
 * _isConnecting so that Init runs only once while a connection is pending.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TCoreOrderService.Command;
using TCoreOrderService.Context;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Builds an ExecutionReportRequest for the given exchange, symbol type and account and
        /// feeds it to the report store. No callback is attached to this request.
        /// </summary>
        public void QueryExecutionReport(String exchange, SymbolType symbolType, String brokerId, String accountId, String txid)
        {
            // Without a report store the request is logged as a warning and dropped, so the caller
            // gets no error back. Every store-backed query in this class uses the same guard.
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryExecutionReport[{2},{3},{4},{5}] txid[{6}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, exchange, symbolType, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryExecutionReport[{2},{3},{4},{5}] txid[{6}]",
                _shortID, this.GetType().Name, exchange, symbolType, brokerId, accountId, txid));
            var request = new ReportRequest
            {
                Command = ReportCommand.ExecutionReportRequest,
                Exchange = exchange, SymbolType = symbolType,
                BrokerID = brokerId, Account = accountId, TxID = txid
            };

            // The context carries the key from the request's ToChannelKey together with the
            // request itself into Feed.
            var context = new ReportCommandContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }

        /// <summary>
        /// Position query that can go either to the report store or straight to the trade API,
        /// depending on bFromServer. Any exception on either path is logged and swallowed.
        /// </summary>
        public void QueryPosition(String exchange, String brokerId, String accountId, HashSet<string> symbols, String txid, bool bFromServer)
        {
            try
            {
                // With bFromServer false, control passes to the five-argument overload, so the
                // store path runs and none of the cache clearing below happens.
                if (!bFromServer)
                {
                    QueryPosition(exchange, brokerId, accountId, symbols, txid);
                    return;
                }

                // When both ids are given, only one key is checked. For broker "B1" and account
                // "A2" that key is "B1-A2", and OnPositionCount fires with 0 only if that key is
                // stored with a count of exactly 0.
                if (!String.IsNullOrEmpty(brokerId) && !String.IsNullOrEmpty(accountId))
                {
                    int nCount;
                    if (dict_position_count.TryGetValue(brokerId + "-" + accountId, out nCount) && nCount == 0)
                    {
                        OnPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                    }
                }
                else
                {
                    // This branch also runs when just one of brokerId or accountId is empty. In
                    // that case every stored account key whose count is 0 gets the event, not only
                    // the one partly named.
                    foreach (var strkey in dict_position_count.Keys)
                    {
                        int nCount;
                        if (dict_position_count.TryGetValue(strkey, out nCount) && nCount == 0)
                        {
                            OnPositionCount?.Invoke(strkey, 0);
                        }
                    }
                }
                // The shared _positions cache is emptied under the writer side of _PositionLock,
                // and the timeout of -1 waits with no limit. It is emptied before the trade API
                // request is issued.
                _PositionLock.AcquireWriterLock(-1);
                _positions.Clear();
                _PositionLock.ReleaseWriterLock();

                // Only this server path clears these three log-string dictionaries. The
                // combined-position path below leaves them untouched.
                dict_rt_position_log_string.Clear();
                dict_q_position_log_string.Clear();
                dict_z_position_log_string.Clear();

                //查詢持倉要包含：1、當日歷史未平倉的庫存;2、搓合回報庫存+歷史庫存;
                _tradeApi.QueryAccountData((int)AccountDataType.atHistUnSettledDay, brokerId, accountId);
                _logManager.Debug(this, "[QueryPosition] QueryAccountData brokerId=" + brokerId + " accountId=" + accountId);
            }
            catch (Exception ex)
            {
                // The error is only logged, so callers of either path cannot tell that the query
                // failed.
                _logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// Store-backed position query. It raises the zero-count events the same way as the server
        /// path, then feeds a PositionRequestCommand.
        /// </summary>
        public void QueryPosition(String exchange, String brokerId, String accountId, HashSet<string> symbols, String txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryPosition[{2},{3},{4}] txid[{5}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, exchange, brokerId, accountId, txid));
                return;
            }

            // A null symbols set is logged as an empty string. The set itself is still passed as
            // null into the request.
            _logManager.Info(string.Format("[{0}] {1} QueryPosition[{2},{3},{4}] txid[{5}] symbols[{6}]",
                _shortID, this.GetType().Name, exchange, brokerId, accountId, txid, symbols == null ? "" : string.Join(",", symbols)));
            if (!String.IsNullOrEmpty(brokerId) && !String.IsNullOrEmpty(accountId))
            {
                int nCount;
                if (dict_position_count.TryGetValue(brokerId + "-" + accountId, out nCount) && nCount == 0)
                {
                    OnPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                }
            }
            else
            {
                foreach (var strkey in dict_position_count.Keys)
                {
                    int nCount;
                    if (dict_position_count.TryGetValue(strkey, out nCount) && nCount == 0)
                    {
                        OnPositionCount?.Invoke(strkey, 0);
                    }
                }
            }

            // PositionType 0 marks an ordinary account position request. The group-account,
            // strategy and spread queries below reuse the same command type with values 1, 2 and
            // 3.
            var request = new PositionRequestCommand
            {
                Exchange = exchange, Symbols = symbols,
                BrokerID = brokerId, AccountID = accountId, PositionType = 0, TxID = txid
            };

            var context = new PositionCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }

        /// <summary>
        /// Combined-position counterpart of the flagged QueryPosition. It uses
        /// dict_combPosition_count, OnCombPositionCount and atSpreadHistUnSettledDay, and it
        /// swallows exceptions the same way.
        /// </summary>
        public void QueryCombPosition(String exchange, String brokerId, String accountId, HashSet<string> symbols, String txid, bool bFromServer)
        {
            try
            {
                if (!bFromServer)
                {
                    QueryCombPosition(exchange, brokerId, accountId, symbols, txid);
                    return;
                }

                if (!String.IsNullOrEmpty(brokerId) && !String.IsNullOrEmpty(accountId))
                {
                    int nCount;
                    if (dict_combPosition_count.TryGetValue(brokerId + "-" + accountId, out nCount) && nCount == 0)
                    {
                        OnCombPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                    }
                }
                else
                {
                    foreach (var strkey in dict_combPosition_count.Keys)
                    {
                        int nCount;
                        if (dict_combPosition_count.TryGetValue(strkey, out nCount) && nCount == 0)
                        {
                            OnCombPositionCount?.Invoke(strkey, 0);
                        }
                    }
                }
                // This clears the same _positions cache as the single-position path, so a combined
                // query from the server also discards single positions already held.
                _PositionLock.AcquireWriterLock(-1);
                _positions.Clear();
                _PositionLock.ReleaseWriterLock();

                //查詢組合式持倉要包含：1、當日歷史未平倉的庫存;2、搓合回報庫存+歷史庫存;
                _tradeApi.QueryAccountData((int)AccountDataType.atSpreadHistUnSettledDay, brokerId, accountId);
                _logManager.Debug(this, "[QueryPosition] QueryCombPosition brokerId=" + brokerId + " accountId=" + accountId);
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        /// <summary>
        /// Store path for combined positions. It feeds a CombPositionRequestCommand inside the same
        /// PositionCommandStoreContext type used for ordinary positions.
        /// </summary>
        public void QueryCombPosition(String exchange, String brokerId, String accountId, HashSet<string> symbols, String txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryCombPosition[{2},{3},{4}] txid[{5}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, exchange, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryCombPosition[{2},{3},{4}] txid[{5}] symbols[{6}]",
                _shortID, this.GetType().Name, exchange, brokerId, accountId, txid, symbols == null ? "" : string.Join(",", symbols)));
            if (!String.IsNullOrEmpty(brokerId) && !String.IsNullOrEmpty(accountId))
            {
                int nCount;
                if (dict_combPosition_count.TryGetValue(brokerId + "-" + accountId, out nCount) && nCount == 0)
                {
                    OnCombPositionCount?.Invoke(brokerId + "-" + accountId, 0);
                }
            }
            else
            {
                foreach (var strkey in dict_combPosition_count.Keys)
                {
                    int nCount;
                    if (dict_combPosition_count.TryGetValue(strkey, out nCount) && nCount == 0)
                    {
                        OnCombPositionCount?.Invoke(strkey, 0);
                    }
                }
            }

            var request = new CombPositionRequestCommand
            {
                Exchange = exchange, Symbols = symbols,
                BrokerID = brokerId, AccountID = accountId, PositionType = 0, TxID = txid
            };

            var context = new PositionCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }
        /// <summary>
        /// Group-account position query with PositionType 1. Unlike QueryPosition it raises no
        /// zero-count events before feeding the request.
        /// </summary>
        public void QueryGrpAcctPosition(String exchange, String brokerId, String accountId, HashSet<string> symbols, String txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryGrpAcctPosition[{2},{3},{4}] txid[{5}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, exchange, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryGrpAcctPosition[{2},{3},{4}] txid[{5}]",
                _shortID, this.GetType().Name, exchange, brokerId, accountId, txid));
            var request = new PositionRequestCommand
            {
                Exchange = exchange, Symbols = symbols,
                BrokerID = brokerId, AccountID = accountId, PositionType = 1, TxID = txid
            };

            var context = new PositionCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }

        /// <summary>
        /// Strategy position query with PositionType 2. StrategyID goes into the AccountID field,
        /// and exchange and broker are set to empty strings, so the channel key is built from those
        /// values.
        /// </summary>
        public void QueryStrategyPosition(string StrategyID, HashSet<string> symbols, String txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryStrategyPosition[{2}] txid[{3}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, StrategyID, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryStrategyPosition StrategyID[{2}] txid[{3}]",
                _shortID, this.GetType().Name, StrategyID, txid));
            var request = new PositionRequestCommand
            {
                Exchange = "", Symbols = symbols,
                BrokerID = "", AccountID = StrategyID, PositionType = 2, TxID = txid
            };

            var context = new PositionCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }
        /// <summary>
        /// Spread position query with PositionType 3. Exchange and broker are empty, and AccountID
        /// is never assigned, so it keeps the command's default value.
        /// </summary>
        public void QuerySpreadPosition(HashSet<string> symbols, String txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QuerySpreadPosition txid[{2}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QuerySpreadPosition txid[{2}]",
                _shortID, this.GetType().Name, txid));
            var request = new PositionRequestCommand
            {
                Exchange = "", Symbols = symbols,
                BrokerID = "", PositionType = 3, TxID = txid
            };

            var context = new PositionCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }
        /// <summary>
        /// Fire-and-forget margin request using MarginRequest with no callback. Unlike most queries
        /// here, it writes no info log before feeding.
        /// </summary>
        public void QueryMargin(String brokerId, String accountId, String txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryMargin[{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                return;
            }

            var request = new MarginRequestCommand
            {
                CommandType = MarginCommandType.MarginRequest,
                BrokerID = brokerId, AccountID = accountId,
                TxID = txid
            };

            var context = new MarginCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }

        /// <summary>
        /// Margin query with a result callback. The typed Action&lt;BalanceMargin&gt; is wrapped by
        /// Convert so the command can hold it as Action&lt;object&gt;. A null callback stays null.
        /// </summary>
        public void QueryMargin(string brokerId, string accountId, string txid, System.Action<BalanceMargin> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryMargin[{2},{3}] txid[{4}] fail, _reportStore is null",
                   _shortID, this.GetType().Name, brokerId, accountId, txid));
                return;
            }

            var request = new MarginRequestCommand
            {
                CommandType = MarginCommandType.MarginQuery,
                BrokerID = brokerId, AccountID = accountId,
                TxID = txid,
                Callback = Convert(callback)
            };

            var context = new MarginCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }
        /// <summary>
        /// Feeds a hedge pool request for one broker and account pair. No exchange or symbol filter
        /// is involved.
        /// </summary>
        public void QueryHedgePool(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryHedgePool[{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryHedgePool[{2},{3}] txid[{4}]",
                _shortID, this.GetType().Name, brokerId, accountId, txid));
            var request = new HedgePoolRequestCommand
            {
                BrokerID = brokerId, AccountID = accountId,
                TxID = txid
            };

            var context = new HedgePoolCommandStoreContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }
        /// <summary>
        /// Requests filled reports through the store. The list result is delivered through the
        /// converted callback rather than returned from this method.
        /// </summary>
        public void QueryFilledReport(String exchange, SymbolType symbolType, String brokerId, String accountId, String txid,
            System.Action<List<FilledReport>> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryFilledReport[{2},{3},{4},{5}] txid[{6}] fail, _reportStore is null",
                   _shortID, this.GetType().Name, exchange, symbolType, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryFilledReport[{2},{3},{4},{5}] txid[{6}]",
                _shortID, this.GetType().Name, exchange, symbolType, brokerId, accountId, txid));
            var request = new ReportRequest
            {
                Command = ReportCommand.FilledReportRequest,
                Exchange = exchange, SymbolType = symbolType,
                BrokerID = brokerId, Account = accountId,
                TxID = txid,
                Callback = Convert(callback)
            };

            var context = new ReportCommandContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }

        /// <summary>
        /// Does not use the report store, so it works even when _reportStore is null. The callback
        /// runs synchronously on the calling thread and receives the _portfolios field itself, so
        /// any change the callback makes affects the shared list.
        /// </summary>
        public void QueryPortfolio(String txid, System.Action<List<Portfolio>> callback)
        {
            callback(_portfolios);
        }

        // 查詢行權損益資料
        public void QueryExerciseData(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] {1} QueryExerciseData[{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] {1} QueryExerciseData[{2},{3}] txid[{4}]",
                _shortID, this.GetType().Name, brokerId, accountId, txid));
            // Sends an ExerciseDataRequest for one broker and account through the store. No
            // callback is attached.
            var request = new ExerciseRequest
            {
                Command = ExerciseCommand.ExerciseDataRequest,
                BrokerID = brokerId, Account = accountId,
                TxID = txid
            };

            var context = new ExerciseCommandContext
            {
                Key = request.ToChannelKey(), Value = request
            };
            _reportStore.Feed(context);
        }

        // 查詢組合式部位未平倉損益資料
        public void QueryCombReportData(string brokerId, string accountId, string txid = "", bool bFromServer = false)
        {
            // The server path starts trade API requests per account and sends nothing to the
            // report store.
            if (bFromServer)
            {
                // While reloadTimer_queryCombReport is non-null, a further server call does
                // nothing here. The list, the timer and the queries are only set up when no timer
                // is pending.
                if (reloadTimer_queryCombReport == null)
                {
                    // One-shot timer: ReloadTimeOut2 runs once, about 10000 ms later, with txid as
                    // its state. The period of 0 means it does not repeat.
                    reloadTimer_queryCombReport = new System.Threading.Timer(ReloadTimeOut2, txid, 10000, 0);
                    // list_ReQueryOrder is rebuilt from scratch for each new round, so it holds
                    // only the accounts of this request.
                    list_ReQueryOrder.Clear();
                    // Both ids must be empty to query every account. If just one is empty, the
                    // single-account branch runs with a partial key.
                    if (String.IsNullOrEmpty(brokerId) && String.IsNullOrEmpty(accountId))
                    {
                        foreach (TradingAccount account in GetTradingAccount(false))
                        {
                            list_ReQueryOrder.Add(account);
                            // Accounts whose id contains "1999_" or "1998_" are still added to
                            // list_ReQueryOrder, but no GeneralQuery is sent for them.
                            if (!account.AccountId.Contains("1999_") && !account.AccountId.Contains("1998_"))
                            {
                                GeneralQuery((int)TCTradeAPIExRequestType.trUnclosedPosition, "ReQueryOrder", "ACTIONTYPE=2", 1, account.BrokerId + "-" + account.AccountId);
                            }
                        }
                    }
                    else
                    {
                        // The lookup key joins broker and account with a hyphen, for example
                        // "B1-A2". If no account matches, nothing is added to the list, but the
                        // GeneralQuery below is still sent.
                        TradingAccount account = GetTradingAccount(brokerId + "-" + accountId);
                        if (account != null)
                        {
                            list_ReQueryOrder.Add(account);
                        }
                        if (!accountId.Contains("1999_") && !accountId.Contains("1998_"))
                        {
                            GeneralQuery((int)TCTradeAPIExRequestType.trUnclosedPosition, "ReQueryOrder", "ACTIONTYPE=2", 1, brokerId + "-" + accountId);
                        }
                    }
                }
            }
            else
            {
                // Store path: feeds a CombReportDataRequest for the given broker and account. It
                // does not touch the timer or list_ReQueryOrder.
                if (_reportStore == null)
                {
                    _logManager.Warn(string.Format("[{0}] {1} QueryCombReportData[{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                    return;
                }

                _logManager.Info(string.Format("[{0}] {1} QueryCombReportData[{2},{3}] txid[{4}]",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                var request = new CombReportRequest
                {
                    Command = CombReportCommand.CombReportDataRequest,
                    BrokerID = brokerId,
                    Account = accountId,
                    TxID = txid
                };

                var context = new CombReportCommandContext
                {
                    Key = request.ToChannelKey(),
                    Value = request
                };
                _reportStore.Feed(context);
            }

        }
        /// <summary>
        /// Closed-position query. With bFromServer true it asks the trade API directly for
        /// atSpreadClosedUnSettledDay data; with false it feeds a ClosedPositionRequest to the
        /// store.
        /// </summary>
        public void QueryClosedPositionData(string brokerId, string accountId, string txid, bool bFromServer)
        {
            if (bFromServer)
            {
                if (String.IsNullOrEmpty(brokerId) && String.IsNullOrEmpty(accountId))
                {
                    foreach (TradingAccount account in GetTradingAccount(false))
                    {
                        string BrokerID_AccountID = account.BrokerId + "-" + account.AccountId;
                        // list_showLoading_closedPosition gets each broker-account key at most
                        // once, so repeated queries do not add duplicates.
                        if (!list_showLoading_closedPosition.Contains(BrokerID_AccountID))
                        {
                            list_showLoading_closedPosition.Add(BrokerID_AccountID);
                        }
                        //查詢平倉未結算要包含：1、搓合回報庫存+歷史庫存
                        _tradeApi.QueryAccountData((int)AccountDataType.atSpreadClosedUnSettledDay, account.BrokerId, account.AccountId);
                        _logManager.Info(string.Format("[{0}] {1} QueryClosedPositionData QueryAccountData [{2},{3}] txid[{4}]",
                            _shortID, this.GetType().Name, account.BrokerId, account.AccountId, txid));
                    }
                }
                else
                {
                    // This branch runs unless both ids are empty, so a key such as "B1-" can be
                    // recorded when only the account is missing.
                    string BrokerID_AccountID = brokerId + "-" + accountId;
                    if (!list_showLoading_closedPosition.Contains(BrokerID_AccountID))
                    {
                        list_showLoading_closedPosition.Add(BrokerID_AccountID);
                    }
                    //查詢平倉未結算要包含：1、搓合回報庫存+歷史庫存
                    _tradeApi.QueryAccountData((int)AccountDataType.atSpreadClosedUnSettledDay, brokerId, accountId);
                    _logManager.Info(string.Format("[{0}] {1} QueryClosedPositionData QueryAccountData [{2},{3}] txid[{4}]",
                        _shortID, this.GetType().Name, brokerId, accountId, txid));
                }
            }
            else
            {
                if (_reportStore == null)
                {
                    _logManager.Warn(string.Format("[{0}] {1} QueryClosedPositionData[{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                    return;
                }

                _logManager.Info(string.Format("[{0}] {1} QueryClosedPositionData[{2},{3}] txid[{4}]",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                // The store path needs _reportStore. The server path above never checks it.
                var request = new ClosedPositionRequest
                {
                    Command = ClosedPositionCommand.ClosedPositionDataRequest,
                    BrokerID = brokerId,
                    Account = accountId,
                    TxID = txid
                };

                var context = new ClosedPositionCommandContext
                {
                    Key = request.ToChannelKey(),
                    Value = request
                };
                _reportStore.Feed(context);
            }
        }

        // 查詢單式部位未平倉損益
        public void QueryLockReportData(string brokerId, string accountId, string txid, bool bFromServer)
        {
            // Server path for lock report data. Unlike QueryCombReportData, it uses no timer, no
            // tracking list, no account-prefix filter and an empty parameter string, tagging each
            // GeneralQuery with "ReQueryLock".
            if (bFromServer)
            {
                if (String.IsNullOrEmpty(brokerId) && String.IsNullOrEmpty(accountId))
                {
                    foreach (TradingAccount account in GetTradingAccount(false))
                    {
                        GeneralQuery((int)TCTradeAPIExRequestType.trUnclosedPosition, "ReQueryLock", "", 1, account.BrokerId + "-" + account.AccountId);
                    }
                }
                else
                {
                    GeneralQuery((int)TCTradeAPIExRequestType.trUnclosedPosition, "ReQueryLock", "", 1, brokerId + "-" + accountId);
                }
            }
            else
            {
                if (_reportStore == null)
                {
                    _logManager.Warn(string.Format("[{0}] {1} QueryLockReportData[{2},{3}] txid[{4}] fail, _reportStore is null",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                    return;
                }

                _logManager.Info(string.Format("[{0}] {1} QueryLockReportData[{2},{3}] txid[{4}]",
                    _shortID, this.GetType().Name, brokerId, accountId, txid));
                // Feeds a LockReportDataRequest to the store for one broker and account. No
                // callback is attached.
                var request = new LockReportRequest
                {
                    Command = LockReportCommand.LockReportDataRequest,
                    BrokerID = brokerId,
                    Account = accountId,
                    TxID = txid
                };

                var context = new LockReportCommandContext
                {
                    Key = request.ToChannelKey(),
                    Value = request
                };
                _reportStore.Feed(context);
            }
        }

        /// <summary>
        /// Wraps a typed callback as Action&lt;object&gt;, and the wrapper casts its argument back
        /// to T. A null input gives a null result rather than a wrapper. An argument of the wrong
        /// type throws InvalidCastException when the wrapper is invoked.
        /// </summary>
        public Action<object> Convert<T>(Action<T> myActionT)
        {
            return myActionT == null ? (Action<object>)null : o => myActionT((T)o);
        }

        /// <summary>
        /// If already connected, it raises OnInitialized with false and returns without calling
        /// Init. Otherwise Init runs at most once while _isConnecting stays set.
        /// </summary>
        public void Initialize()
        {
            if (_isConnected)
            {
                if (OnInitialized != null)
                    OnInitialized(false);
                return;
            }
            // The check and set of _isConnecting happen together under lockObj, so concurrent
            // callers cannot both start Init. Later callers return without waiting for the
            // connection.
            lock (lockObj)
            {
                if (!_isConnecting)
                {
                    _isConnecting = true;
                    Init();
                }
            }
        }

        /// <summary>
        /// The JSON is logged and then forwarded only when TCTradeAPI_is_ready is true. When the
        /// API is not ready the order is dropped with no further log. Exceptions from the API are
        /// logged and swallowed.
        /// </summary>
        public void NewStrategyOrder(String strJson)
        {
            _logManager.Info("TCoreOrderService _tradeApi.NewStrategyOrder strJson=" + strJson);
            try
            {
                if (TCTradeAPI_is_ready)
                {
                    _tradeApi.NewStrategyOrder(strJson);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }

        }
        /// <summary>
        /// The spread order is fed to the order work set under the key from its own ToChannelKey. A
        /// null order or a missing work set is logged as an error and the order is dropped.
        /// </summary>
        public void SendSpreadOrder(SpreadOrderData ordData)
        {
            if (ordData != null && _orderWorkSet != null)
            {
                _logManager.Info(string.Format("[{0}] {1} SendSpreadOrder[{2}]", _shortID, this.GetType().Name, ordData.ToString()));
                var context = new OrderCommandWorkSetContext
                {
                    Key = ordData.ToChannelKey(),
                    Value = ordData
                };
                _orderWorkSet.Feed(context);
            }
            else
            {
                _logManager.Error(string.Format("[{0}] {1} Null SpreadOrderData or _orderWorkSet is null", _shortID, this.GetType().Name));
            }
        }
        /// <summary>
        /// Single-leg counterpart of SendSpreadOrder. It uses the same OrderCommandWorkSetContext
        /// wrapper and the same drop-with-error rule for a null order or work set.
        /// </summary>
        public void SendOrder(OrderData ordData)
        {
            if (ordData != null && _orderWorkSet != null)
            {
                _logManager.Info(string.Format("[{0}] {1} SendOrder[{2}]", _shortID, this.GetType().Name, ordData.ToString()));
                var context = new OrderCommandWorkSetContext
                {
                    Key = ordData.ToChannelKey(),
                    Value = ordData
                };
                _orderWorkSet.Feed(context);
            }
            else
            {
                _logManager.Error(string.Format("[{0}] {1} Null OrderData or _orderWorkSet is null", _shortID, this.GetType().Name));
            }
        }
    }
}
