/*
 * Connects the trade API with retries, reacts to its command messages, and keeps the account and
 * position caches current. Connect reads the host, session type and system name from app-wide
 * stored data, then retries until the API returns a positive key. After 30 failed attempts it
 * shows a modal error dialog that ends the process. When the connect message arrives,
 * TradeAPI_OnCommandMsg marks the service connected, raises OnInitialized and subscribes to the
 * trade topics. UpdateTradingAccount merges a fresh account list into _singleExchangeAccounts and
 * the broker/account/exchange/symbol-type map, and FireAccountUpdate waits on bFireAccountUpdate
 * before raising OnAccountUpdate and re-querying positions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using I4Framework;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCTradeWrapperAPILib;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using System.Windows;
using TCoreAPI;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region implement of IProcessMessageService

        protected void Connect(CTCTradeAPIEx tradeApi)
        {
            // The host defaults to "." and the session type and system name default to empty when
            // nothing is stored.
            string serverHost = Func.GetAppGlobalPermanentData(GET_TCHOSTADDRESS, ".", false).ToString();
            string sessionType = Func.GetAppGlobalPermanentData("SessionType", "", false).ToString();
            string systemName = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false).ToString();
            // A simulation session connects under the system name plus "_SIM", e.g. "ABC" becomes
            // "ABC_SIM".
            // A name already ending in "_SIM" is not doubled.
            if (sessionType == "SIM" && !systemName.EndsWith("_SIM")) systemName += "_SIM";
            string password = TCoreAPI.Util.RSADecrypt(Prop.AppServiceKey);

            // If decrypting the stored key gives null or empty, the stored key itself is sent as
            // the password.
            if (string.IsNullOrEmpty(password)) password = Prop.AppServiceKey;

            // retKey starts at 0 so at least one attempt is made; any result of zero or less
            // counts as a failure.
            int retKey = 0;
            int index = 1;
            while (retKey <= 0)
            {
                _logManager.Info($"[{_shortID}] TCoreOrderService Connect[{serverHost},{systemName},0] count[{index}]");
                retKey = tradeApi.Connect(serverHost, systemName, password, 0);
                _logManager.Info($"[{_shortID}] TCoreOrderService Connect[{serverHost},{systemName},0] result[{retKey}]");
                if (retKey <= 0)
                {
                    index++;
                    // index is 1 on the first attempt and is raised after each failure, so it
                    // passes 30 after the 30th failed attempt. That gives 30 attempts with a 200
                    // ms pause between each pair.
                    if (index > 30)
                    {
                        _logManager.Info($"[{_shortID}] TCoreOrderService Connect[{serverHost},{systemName},0] show system error message");

                        // BeginInvoke queues the dialog on the WPF application's dispatcher, where
                        // windows must be created, and returns at once; the loop then leaves
                        // through the break below.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            new TCoreAPI.DialogWindow(false)
                            {
                                Topmost = true,
                                Owner = Application.Current.MainWindow,
                                btn_no = { Visibility=Visibility.Collapsed },
                                txtBlock1 = { Text = Func.GetResource("TCoreOrderSevice.Dialog.SystemError", "系统错误，请重新启动 APP").ToString() }
                            }.ShowDialog();

                            // After the user closes the dialog, the process ends with exit code
                            // -999.
                            Environment.Exit(-999);
                            return;
                        }));
                        // The loop ends here with retKey still zero or less, so Connect returns
                        // without a connection while the exit waits on the dispatcher.
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }
        }

        /// <summary>
        /// _positions maps an account key to that account's positions keyed by position key. A
        /// command with symbols removes only those positions; a command without symbols removes
        /// whole account entries.
        /// </summary>
        private void RemoveCombPositions(RemoveAccountCombPositionsCommand command)
        {
            var accountKey = command.ToAccountKey();
            // The writer lock keeps other users of _PositionLock out while entries are removed,
            // waiting as long as needed to get it.
            _PositionLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // With no symbols, every position of the account is dropped: first the exact
                // account key, then any key containing "BrokerID-AccountID" as a whole token.
                if (command.Symbols == null || command.Symbols.Count == 0)
                {
                    if (_positions.ContainsKey(accountKey))
                    {
                        Dictionary<string, Position> outV;
                        _positions.TryRemove(accountKey, out outV);
                    }
                    _logManager.Info($"RemovePositions remove:{_positions.Count}, [{accountKey}] ");

                    // For example, BrokerID "B1" and AccountID "123" give "B1-123".
                    string prefixStr = string.Format("{0}-{1}", command.BrokerID, command.AccountID);
                    // Matching keys are gathered first and removed in a second pass, so the scan
                    // does not run over its own removals.
                    var finds = new List<string>();
                    foreach (var account in _positions)
                    {
                        // The text must not be preceded or followed by a letter or digit, so keys
                        // of accounts whose IDs merely start with this ID are kept.
                        if (ContainsAccountPart(account.Key, prefixStr))
                        {
                            finds.Add(account.Key);
                        }
                    }

                    foreach (var account in finds)
                    {
                        Dictionary<string, Position> outV;
                        _positions.TryRemove(account, out outV);
                    }
                }
                else
                {
                    // If the account key is absent, the listed symbols are ignored and nothing is
                    // removed.
                    if (_positions.ContainsKey(accountKey))
                    {
                        foreach (var symbolCode in command.Symbols)
                        {
                            // Each symbol's key is built with Position.KeyFormat from the
                            // exchange, symbol, broker and account; a symbol with no position
                            // under that key is skipped.
                            var positionKey = string.Format(Position.KeyFormat,
                                command.Exchange, symbolCode, command.BrokerID, command.AccountID);
                            if (_positions[accountKey].ContainsKey(positionKey))
                            {
                                _positions[accountKey].Remove(positionKey);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the lock release after the catch
                // still runs for them.
                _logManager.Error(this, ex);
            }
            _PositionLock.ReleaseWriterLock();
        }

        // 行情連線狀態
        private void TradeAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Messages of type 2 with code 11 are dropped before any other check.
            if (MsgType == 2 && MsgCode == 11) return;

            // Only connection-update messages are acted on, and here they are only logged. Unlike
            // TradeAPI_OnCommandMsg, this handler does not change _isConnected. Other message
            // types are ignored.
            if (MsgType == (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_TYPE.UpdateConnect)
            {
                switch (MsgCode)
                {
                    case (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_ADV_CONNECTION.DISCONNECT:
                        _logManager.Info($"[{_shortID}] TCoreOrderService TradeAdvAPI Disconnected");
                        break;
                    case (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_ADV_CONNECTION.CONNECT:
                        _logManager.Info($"[{_shortID}] TCoreOrderService TradeAdvAPI Connected");
                        break;
                }
                return;
            }
        }

        protected void TradeAPI_OnCommandMsg(int msgType, int msgCode, string msgContent)
        {
            // Every message is logged before it is examined.
            _logManager.Info($"[{_shortID}] TCoreOrderService TradeAPI_OnCommandMsg[{msgType},{msgCode},{msgContent}] ");
            if (msgType == (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_TYPE.Error)
            {
                // Error messages are logged at error level and go no further.
                _logManager.Error($"[{_shortID}] TCoreOrderService Error[{msgContent}]");
                return;
            }

            if (msgType == (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_TYPE.UpdateConnect)
            {
                switch (msgCode)
                {
                    case (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_CONNECTION.DISCONNECT:
                        _logManager.Info($"[{_shortID}] TCoreOrderService Disconnected");
                        // _isConnected follows the latest connection message, so it is false again
                        // after a disconnect.
                        _isConnected = false;
                        break;
                    case (int)CTCTradeAPIEx.enumCommandMsg.COMMAND_MSG_CONNECTION.CONNECT:
                        _logManager.Info($"[{_shortID}] TCoreOrderService Connected");
                        _isConnected = true;

                        // OnInitialized is raised with true on every connect message, so a
                        // reconnect raises it again and repeats the subscriptions below.
                        if (OnInitialized != null) OnInitialized(true);

                        //Trade Sub
                        foreach(var subTopicName in TCoreTopicName.Subscirbe.AllSubTopicName)
                        {
                            // Subscriptions go through the _tradeApi field, not through the API
                            // instance passed to Connect.
                            _tradeApi.TopicSub(subTopicName);
                        }
                        _tradeApi.TopicSub("PAPER.TRADE.RESET.POSITION");

                        break;
                }
                return;
            }
        }
        #endregion

        #region StaticInfo
        /// <summary>
        /// Returns true when any account was added, changed by update, or removed, and false if
        /// none was or if an exception occurred. Removed accounts are appended to the caller's
        /// lstExistAccounts. With bIsGroupAcct set, only CombAccount entries are pruned and
        /// removed; otherwise the nested map is cleared, and only SingleAccount entries are removed
        /// from the cache.
        /// </summary>
        protected bool UpdateTradingAccount(List<TradingAccount> newAccounts, CTCTradeAPIEx tradeApi,
                                                List<TradingAccount> lstExistAccounts, bool bIsGroupAcct = false)
        {
            bool changed = false;
            try
            {
                if (bIsGroupAcct)
                {
                    // The nested map is pruned from the bottom up: CombAccount entries by symbol
                    // type, then empty exchanges, empty accounts and empty brokers. At each level
                    // keys are collected and removed after the loop, because a Dictionary cannot
                    // be changed while it is being enumerated.
                    var needCleanBrokerIDs = new List<string>();
                    foreach (var brokerId in _brokerid_accountid_orderexchange_symboltype_map.Keys)
                    {
                        var needCleanAccountIDs = new List<string>();
                        var accountMap = _brokerid_accountid_orderexchange_symboltype_map[brokerId];
                        foreach (var accountID in accountMap.Keys)
                        {
                            var needCleanOrderExchangeKeys = new List<string>();
                            var oexchangeMap = accountMap[accountID];
                            foreach (var orderExchange in oexchangeMap.Keys)
                            {
                                var needCleanSymbolTypeKeys = new List<SymbolType>();
                                var stmap = oexchangeMap[orderExchange];
                                foreach (var stKey in stmap.Keys)
                                {
                                    var tradingAccount = stmap[stKey];
                                    if (tradingAccount.AccountGroupType == AccountGroupType.CombAccount)
                                    {
                                        needCleanSymbolTypeKeys.Add(stKey);
                                    }
                                }

                                foreach (var stKey in needCleanSymbolTypeKeys)
                                {
                                    stmap.Remove(stKey);
                                }

                                needCleanSymbolTypeKeys.Clear();
                                if (stmap.Count <= 0)
                                {
                                    needCleanOrderExchangeKeys.Add(orderExchange);
                                }
                            }

                            foreach (var oexKey in needCleanOrderExchangeKeys)
                            {
                                oexchangeMap.Remove(oexKey);
                            }

                            needCleanOrderExchangeKeys.Clear();
                            if (oexchangeMap.Count <= 0)
                            {
                                needCleanAccountIDs.Add(accountID);
                            }
                        }

                        foreach (var accKey in needCleanAccountIDs)
                        {
                            accountMap.Remove(accKey);
                        }

                        needCleanAccountIDs.Clear();
                        if (accountMap.Count <= 0)
                        {
                            needCleanBrokerIDs.Add(brokerId);
                        }
                    }

                    foreach (var brokerKey in needCleanBrokerIDs)
                    {
                        _brokerid_accountid_orderexchange_symboltype_map.Remove(brokerKey);
                    }

                    needCleanBrokerIDs.Clear();
                }
                else
                {
                    // A single-account refresh rebuilds the nested map from newAccounts alone, so
                    // entries of group accounts are dropped too.
                    _brokerid_accountid_orderexchange_symboltype_map.Clear();
                }

                // Changes are made on a copy that replaces _singleExchangeAccounts at the end, so
                // readers of the field see either the old dictionary or the finished one. If an
                // exception occurs first, the field keeps the old dictionary, but in-place account
                // updates and nested-map changes stay.
                var copyAccounts = new Dictionary<string, TradingAccount>(_singleExchangeAccounts);
                // removedKeysHashSet starts with every known key, and each key found in
                // newAccounts is struck off. For example, known {A, B} and new [B, C] leave {A},
                // while C is added.
                HashSet<string> removedKeysHashSet = new HashSet<string>(_singleExchangeAccounts.Keys.ToList());

                foreach (var account in newAccounts)
                {
                    var accountKey = account.ToString();
                    if (removedKeysHashSet.Contains(accountKey))
                    {
                        removedKeysHashSet.Remove(accountKey);
                    }
                    if (copyAccounts.ContainsKey(accountKey))
                    {
                        // An account already known is updated in place; the known object is then
                        // entered in the nested map below.
                        if (copyAccounts[accountKey].update(account)) changed = true;
                    }
                    else
                    {
                        copyAccounts.Add(accountKey, account);
                        changed = true;
                    }
                    // mapAccount is the cached object, so the nested map and
                    // _singleExchangeAccounts hold the same instance.
                    var mapAccount = copyAccounts[accountKey];
                    {
                        if (!_brokerid_accountid_orderexchange_symboltype_map.ContainsKey(account.BrokerId))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map.Add(account.BrokerId,
                                new Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>());
                        }

                        if (!_brokerid_accountid_orderexchange_symboltype_map[account.BrokerId].ContainsKey(account.AccountId))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map[account.BrokerId].Add(account.AccountId,
                                new Dictionary<string, Dictionary<SymbolType, TradingAccount>>());
                        }

                        if (!_brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId].ContainsKey(account.OrderExchange))
                        {
                            _brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId].Add(account.OrderExchange,
                                new Dictionary<SymbolType, TradingAccount>());
                        }
                        // Each symbol type of the account gets its own entry, and an entry already
                        // present is not replaced, so the first account mapped to a symbol type
                        // keeps it.
                        foreach (var st in mapAccount.SymbolTypeHashSet)
                        {
                            if (!_brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId][account.OrderExchange].ContainsKey(st))
                            {
                                _brokerid_accountid_orderexchange_symboltype_map[account.BrokerId][account.AccountId][account.OrderExchange].Add(st, mapAccount);
                            }
                        }
                    }
                }

                //處理已刪除帳號
                foreach (var key in removedKeysHashSet)
                {
                    // The key is sure to be in copyAccounts because it came from the original keys
                    // and nothing has been removed yet.
                    var existAccount = copyAccounts[key];
                    // && binds tighter than ||, so this reads as (group call and CombAccount) or
                    // (single call and SingleAccount).
                    if (bIsGroupAcct && existAccount.AccountGroupType == AccountGroupType.CombAccount ||
                        !bIsGroupAcct && existAccount.AccountGroupType == AccountGroupType.SingleAccount
                    )
                    {
                        lstExistAccounts.Add(existAccount);

                        copyAccounts.Remove(key);
                        changed = true;
                    }
                }
                _singleExchangeAccounts = copyAccounts;
            }
            catch (Exception ex)
            {
                if (bIsGroupAcct)
                {
                    _logManager.Error($"[{_shortID}] TCoreOrderService UpdateTradingGropuAccount exception {ex.ToString()}");
                }
                else
                {
                    _logManager.Error($"[{_shortID}] TCoreOrderService UpdateTradingAccount exception {ex.ToString()}");
                }
                // Any exception reports no change, even if some accounts were already updated in
                // place.
                changed = false;
            }

            return changed;
        }
        #endregion
        #region 廣播
        /// <summary>
        /// The loop never ends, so this method needs a thread of its own. SpinUntil has no timeout
        /// and waits until bFireAccountUpdate is set.
        /// </summary>
        public void FireAccountUpdate()
        {
            while (true)
            {
                System.Threading.SpinWait.SpinUntil(() => { return bFireAccountUpdate; });
                // The flag is cleared only after a 200 ms wait, so further requests within that
                // window merge into one update; a request made after the clear starts another
                // round.
                System.Threading.Thread.Sleep(200);
                bFireAccountUpdate = false;
                // With no OnAccountUpdate handler, the request is cleared without raising anything
                // or querying positions.
                if (OnAccountUpdate != null)
                {
                    OnAccountUpdate();
                    System.Threading.Thread.Sleep(100);
                    // About 100 ms after the event, positions are queried again with empty string
                    // arguments and null.
                    QueryPosition("", "", "", null, "");
                }
            }
        }
        #endregion
    }
}
