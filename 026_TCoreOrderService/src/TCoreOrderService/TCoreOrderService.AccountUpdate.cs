/*
 * Handles the trading API's account callback and uses the numeric type code to pick one of three
 * kinds of work. The first is rebuilding the account list: type 1 loads trade accounts and type 31
 * loads group accounts. Both replace entries in _accounts while holding _AccountLock's writer
 * lock, then feed add and remove commands to _orderWorkSet. The second is scheduling refreshes:
 * position, combination, group and update-ID types put a "type^mask" key on a queue, store the
 * latest count in a paired dictionary and resume the matching worker. The third is rebuilding
 * report lists: exercise, combination, closed-position and lock types clear the per-account list,
 * read each row with GetAccountData, turn the UTC times into local time and store the rows. Types
 * 21, 32 and 15 also feed each row to _orderWorkSet, with IsLast set on the row at the final
 * index. Type 31 looks up sub-account names among the trade accounts that a type 1 call put in
 * _accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService :
        Puzzle.Predefine.Interfaces.Services.Order.IAccountService,
        Puzzle.Predefine.Interfaces.IProcessMessageService,
        Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        #region I_最佳工作手冊
        /// <summary>
        /// type selects the branch, and any type without a case does nothing. count is usually the
        /// number of rows to read through GetAccountData(type, index, ...), indexed from 0 to count
        /// - 1, so a count of zero or below reads nothing. For type 12 a negative count carries a
        /// status instead of a row count. accountMask is the "BrokerID-Account" text for the
        /// per-account types. Types 1 and 31 read rows with an empty mask and pass accountMask only
        /// on to FetchTradingAccount.
        /// </summary>
        public void TradeAPI_OnAccountUpdate(int type, string accountMask, int count)
        {
            switch (type)
            {
                case 1://帳號更新
                    {
                        _logManager.Info($@"[{_shortID}] TCoreOrderService TradeAPI_OnAccountUpdate[{type},{accountMask},{count}] ");
                        // These three log-string dictionaries are cleared on every type 1 call,
                        // before the null check, so they are emptied even when _tradeApi is null
                        // and the branch exits without rebuilding anything.
                        dict_rt_position_log_string.Clear();
                        dict_q_position_log_string.Clear();
                        dict_z_position_log_string.Clear();
                        // Breaking out here also skips PortfolioUpdate, which otherwise runs at
                        // the end of every type 1 call.
                        if (null == _tradeApi)
                            break;
                        //旗標
                        bool Fine = false;
                        //記錄已有的帳號，確認移除時判斷
                        Dictionary<string, string> hasAccount = new Dictionary<string, string>();
                        //加帳號數
                        Dictionary<string, AccountUpdateCommand> updateCmds = new Dictionary<string, AccountUpdateCommand>();
                        //移除
                        Dictionary<string, AccountUpdateCommand> accCancelCmds = new Dictionary<string, AccountUpdateCommand>();
                        // Fine stays false unless UpdateTradingAccount returns. hasAccount
                        // collects the "BrokerId-AccountId" text of each trade account that was
                        // present before this refresh. updateCmds collects add commands for
                        // accounts not in hasAccount, and accCancelCmds collects removal commands.
                        // Both command sets are fed only when Fine is true. If anything in the
                        // clean-up loop throws, this outer catch logs it, and the Fine check after
                        // it still runs.
                        try
                        {
                            //加帳號資料
                            List<Puzzle.Predefine.Domains.Services.Order.TradingAccount> tradingAccounts = new List<Puzzle.Predefine.Domains.Services.Order.TradingAccount>();
                            // The timeout of -1 waits without limit. The writer lock is held while
                            // old entries are removed, new rows are read and FetchTradingAccount
                            // and UpdateTradingAccount run, so other holders of _AccountLock
                            // cannot run while _accounts is only partly rebuilt.
                            this._AccountLock.AcquireWriterLock(-1);
                            try
                            {
                                // The masks are gathered into removeKeys first and removed in a
                                // second loop, so _accounts is not changed while its key
                                // collection is being enumerated.
                                List<string> removeKeys = new List<string>();
                                foreach (string mask in _accounts.Keys)
                                {
                                    // Only TradeAccount entries are taken out. GroupAccount
                                    // entries loaded by a type 31 call stay in _accounts across a
                                    // type 1 refresh.
                                    if (_accounts[mask].AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.TradeAccount)
                                    {
                                        removeKeys.Add(mask);
                                    }
                                }
                                foreach (string mask in removeKeys)
                                {
                                    // This text has the same "BrokerId-AccountId" form as the mask
                                    // built for each new row. An account that comes back in this
                                    // refresh is therefore found in hasAccount and gets no add
                                    // command. For example, if "B1-A1" existed before and is
                                    // returned again, it is not announced again.
                                    var brokerId = $"{_accounts[mask].BrokerId}-{_accounts[mask].AccountId}";
                                    hasAccount.Add(brokerId, brokerId);
                                    _accounts.Remove(mask);
                                }
                                List<ADIAccount> accountItems = new List<ADIAccount>();

                                //更新帳號數量
                                for (int index = 0; index < count; index++)
                                {
                                    //建立物件
                                    var account = GetAccountItem();

                                    // GetAccountItem supplies a fresh object for each row.
                                    // GetAccountData fills it for row index of this type, with an
                                    // empty mask because the call lists every trade account of the
                                    // login.
                                    _tradeApi.GetAccountData(type, index, "", account);
                                    // For broker "B1" and account "A1" the mask is "B1-A1". It
                                    // keys _accounts, updateCmds and the hasAccount lookup.
                                    var mask = $"{account.BrokerID}-{account.Account}";
                                    var Agreements = account.GetStringItem("Agreements");

                                    var brokerGroup = account.GetStringItem("BrokerGroup");
                                    // An empty BrokerGroup leaves any earlier dict_brokerGroup
                                    // entry for this account unchanged. A value such as "G1" maps
                                    // "B1-A1" to "G1-A1", keeping the account id and swapping the
                                    // broker id for the group.
                                    if (!string.IsNullOrEmpty(brokerGroup))
                                    {
                                        dict_brokerGroup[account.BrokerID + "-" + account.Account] = brokerGroup + "-" + account.Account;
                                    }

                                    // The entry is tagged TradeAccount, so the next type 1 call
                                    // removes and rebuilds it. DisplayAccountType comes from
                                    // GetAccountDisplayType on the raw row, and the remaining
                                    // fields are copied from the row or read as named string
                                    // items.
                                    Puzzle.Predefine.Domains.Services.Order.TradingAccount tradingAccount = new Puzzle.Predefine.Domains.Services.Order.TradingAccount
                                    {
                                        AccountId = account.Account,
                                        AccountName = account.AccountName,
                                        AccountType = account.AccountType,
                                        BrokerId = account.BrokerID,
                                        BrokerName = account.BrokerName,
                                        DisplayAccountType = GetAccountDisplayType(account),
                                        LoginId = account.LoginID,
                                        OrderExchange = account.OrderExchange,
                                        AccountGroupType = Puzzle.Predefine.Domains.Services.Order.AccountGroupType.TradeAccount,
                                        MarginStyleType = account.GetStringItem("MarginStyleType"),
                                        Agreements = Agreements,
                                        AccNeedCheckSignDoc = account.GetStringItem("AccNeedCheckSignDoc"),
                                        AccEnableTouchOrder = account.GetStringItem("AccEnableTouchOrder")
                                    };
                                    // The indexer overwrites, so if two rows in one batch share a
                                    // mask, the later row wins and no exception is raised.
                                    _accounts[mask] = tradingAccount;
                                    _logManager.Debug(this, @"[TradeAPI_OnAccountUpdate] BrokerID=" + account.BrokerID + " Account=" + account.Account + " AccountType=" + account.AccountType + " OrderExchange=" + account.OrderExchange + " MarginStyleType=" + account.GetStringItem("MarginStyleType") + " Agreements=" + Agreements + " AccNeedCheckSignDoc=" + account.GetStringItem("AccNeedCheckSignDoc") + " AccEnableTouchOrder=" + account.GetStringItem("AccEnableTouchOrder"));

                                    // 取得此登入的子帳號資料
                                    int subCount = account.GetSubAccountCount();
                                    for (int i = 0; i < subCount; i++)
                                    {
                                        string[] proc = account.GetSubAccountData(i).Split(':');
                                        if (proc.Length > 1)
                                        {
                                            string sBrokerID = proc[0];
                                            string sAccount = proc[1];

                                        }
                                    }

                                    // accountItems keeps every raw row in index order, including
                                    // repeats, for FetchTradingAccount after the loop.
                                    accountItems.Add(account);

                                    //判斷已有的帳號，不需再加入
                                    if (!hasAccount.ContainsKey(mask))
                                    {
                                        // Only accounts that were not present before get an add
                                        // command. The command carries just the broker and account
                                        // ids.
                                        AccountUpdateCommand cmd = new AccountUpdateCommand
                                        {
                                            BrokerID = account.BrokerID,
                                            AccountID = account.Account,
                                        };
                                        // Writing through the indexer lets a repeated mask replace
                                        // its earlier command instead of throwing, unlike the
                                        // group branch, which uses Add.
                                        updateCmds[mask] = cmd;
                                    }
                                }
                                //Extend & Compare
                                var extendTradingAccounts = FetchTradingAccount(type, accountMask, count, accountItems, false);
                                // tradingAccounts goes in empty and is filled only through this
                                // call. Each account it holds afterwards has its cached IDs,
                                // reports and positions cleared in the loop after the lock is
                                // released. If this call or anything before it throws, Fine stays
                                // false and whatever the list holds is still cleaned up.
                                Fine = UpdateTradingAccount(extendTradingAccounts, _tradeApi, tradingAccounts, false);
                            }
                            catch (Exception e)
                            {
                                // The exception is logged and execution falls through, so the
                                // writer lock below is released even when the rebuild fails
                                // partway.
                                _logManager.Error(this, e);
                            }
                            
                            // The clean-up below runs without the account lock and works only on
                            // the concurrent ID and report dictionaries and on the position
                            // commands.
                            this._AccountLock.ReleaseWriterLock();

                            //清除關聯的 ID 數據
                            foreach (var item in tradingAccounts)
                            {
                                // The key list is copied with ToList before TryRemove is called. A
                                // key is removed when it contains the "BrokerId-AccountId" text
                                // anywhere, so a queue key such as "7^B1-A1" is dropped for
                                // account B1-A1. The same pattern is repeated for the greeks IDs
                                // and for the position and simulation key maps.
                                foreach (string key in _dctRtUpdID.Keys.ToList())
                                {
                                    if (key.Contains(item.BrokerId + "-" + item.AccountId))
                                        _dctRtUpdID.TryRemove(key, out var oldValue);
                                }

                                // These are the greeks update IDs stored by the position-count
                                // branch under the same "type^mask" keys as _dctRtUpdID.
                                foreach (string key in _dctGreeksUpdID.Keys.ToList())
                                {
                                    if (key.Contains(item.BrokerId + "-" + item.AccountId))
                                        _dctGreeksUpdID.TryRemove(key, out var oldValue);
                                }

                                // The next four loops clear the maps from position and simulation
                                // keys to update IDs, using the same containment match on the
                                // account text.
                                foreach (string key in _dctPosKeyToRtUpdID.Keys.ToList())
                                {
                                    if (key.Contains(item.BrokerId + "-" + item.AccountId))
                                        _dctPosKeyToRtUpdID.TryRemove(key, out var oldValue);
                                }

                                foreach (string key in _dctPosKeyToGreeksUpdID.Keys.ToList())
                                {
                                    if (key.Contains(item.BrokerId + "-" + item.AccountId))
                                        _dctPosKeyToGreeksUpdID.TryRemove(key, out var oldValue);
                                }

                                foreach (string key in _dctSimKeyToRtUpdID.Keys.ToList())
                                {
                                    if (key.Contains(item.BrokerId + "-" + item.AccountId))
                                        _dctSimKeyToRtUpdID.TryRemove(key, out var oldValue);
                                }

                                foreach (string key in _dctSimKeyToGreeksUpdID.Keys.ToList())
                                {
                                    if (key.Contains(item.BrokerId + "-" + item.AccountId))
                                        _dctSimKeyToGreeksUpdID.TryRemove(key, out var oldValue);
                                }

                                // The four report caches are keyed by the plain
                                // "BrokerId-AccountId" text, the same form the report branches
                                // receive as accountMask, so here an exact key is removed instead
                                // of a substring match.
                                _exerciseDatas.TryRemove($"{item.BrokerId}-{item.AccountId}", out var eoldValue);
                                _combReportDatas.TryRemove($"{item.BrokerId}-{item.AccountId}", out var coldValue);
                                _closedPositionDatas.TryRemove($"{item.BrokerId}-{item.AccountId}", out var poldValue);
                                _lockReportDatas.TryRemove($"{item.BrokerId}-{item.AccountId}", out var loldValue);

                                //部位更新
                                RemoveAccountPositionsCommand cmd = new RemoveAccountPositionsCommand
                                {
                                    BrokerID = item.BrokerId,
                                    AccountID = item.AccountId,
                                    Exchange = item.OrderExchange,
                                };
                                // The position removal is applied locally first and then fed to
                                // _orderWorkSet under the account key, so downstream work for that
                                // account is told about the removal.
                                RemovePositions(cmd);
                                var posKey = $"{item.BrokerId}-{item.AccountId}";
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = posKey, Value = cmd });
                                //訂單更新
                                RemoveAccountCombPositionsCommand cmd2 = new RemoveAccountCombPositionsCommand
                                {
                                    BrokerID = item.BrokerId,
                                    AccountID = item.AccountId,
                                    Exchange = item.OrderExchange,
                                };
                                // Combination positions are removed and fed the same way, under
                                // the same account key as the position command.
                                RemoveCombPositions(cmd2);
                                var combKey = $"{item.BrokerId}-{item.AccountId}";
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = combKey, Value = cmd2 });
                                // accCancelCmds keeps one cancel command per account even if
                                // tradingAccounts lists an account twice. These commands are held
                                // back until Fine is known.
                                if (!accCancelCmds.ContainsKey(posKey))
                                {
                                    var cmd3 = new AccountUpdateCommand
                                    {
                                        BrokerID = item.BrokerId,
                                        AccountID = item.AccountId,
                                    };
                                    accCancelCmds.Add(posKey, cmd3);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logManager.Error(this, e);
                        }
                        // Cancels are fed before adds. For example, with old accounts {B1-A1,
                        // B1-A2} and rows {B1-A2, B1-A3}, only B1-A3 gets an add command. The
                        // cancels are whatever accounts UpdateTradingAccount placed in
                        // tradingAccounts. If Fine is false, neither set is fed, but the position
                        // and combination removals above have already gone out.
                        if (Fine)
                        {
                            foreach (string key in accCancelCmds.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = accCancelCmds[key] });
                            }
                            foreach (string key in updateCmds.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = updateCmds[key] });
                            }
                        }
                        //做總合
                        PortfolioUpdate();
                        break;
                    }

                case 31://帳號群組上傳
                    {
                        // Without the "1" permission for this widget the method returns at once,
                        // so group accounts are not loaded and any earlier GroupAccount entries
                        // stay in _accounts.
                        if (_gobalSetting.GetWidgetPermission("TradeAccountGroup") != "1")
                            return;
                        if (null == _tradeApi)
                            break;
                        //旗標
                        bool Fine = false;
                        //記錄已有的帳號，確認移除時判斷
                        Dictionary<string, string> hasAccount = new Dictionary<string, string>();
                        //加帳號數
                        Dictionary<string, AccountUpdateCommand> updateCmds = new Dictionary<string, AccountUpdateCommand>();
                        //移除
                        Dictionary<string, AccountUpdateCommand> accCancelCmds = new Dictionary<string, AccountUpdateCommand>();
                        try
                        {
                            //加帳號資料
                            List<Puzzle.Predefine.Domains.Services.Order.TradingAccount> tradingAccounts = new List<Puzzle.Predefine.Domains.Services.Order.TradingAccount>();
                            // Same writer lock as the trade-account branch. Sub-account name
                            // lookups below read _accounts while it is held.
                            this._AccountLock.AcquireWriterLock(-1);
                            try
                            {
                                List<string> removeKeys = new List<string>();
                                foreach (string mask in _accounts.Keys)
                                {
                                    // Only GroupAccount entries are removed here. Trade accounts
                                    // from type 1 stay in place so the sub-account lookup below
                                    // can find their names.
                                    if (_accounts[mask].AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.GroupAccount)
                                    {
                                        removeKeys.Add(mask);
                                    }
                                }
                                foreach (string mask in removeKeys)
                                {
                                    var brokerId = $"{_accounts[mask].BrokerId}-{_accounts[mask].AccountId}";
                                    // Add would throw if two removed entries produced the same
                                    // broker-account text. That exception goes to the inner catch
                                    // and leaves Fine false.
                                    hasAccount.Add(brokerId, brokerId);
                                    _accounts.Remove(mask);
                                }
                                removeKeys.Clear();
                                List<ADIAccount> accountItems = new List<ADIAccount>();

                                //更新帳號數量
                                for (int index = 0; index < count; index++)
                                {
                                    //建立物件
                                    var account = GetAccountItem();

                                    // Each row is read into a fresh account object, with an empty
                                    // mask, as in the trade-account branch.
                                    _tradeApi.GetAccountData(type, index, "", account);
                                    var mask = $"{account.BrokerID}-{account.Account}";
                                    var Agreements = account.GetStringItem("Agreements");

                                    // The entry is tagged GroupAccount. GrpAcctOrdType and
                                    // SubAccounts are filled in after construction.
                                    Puzzle.Predefine.Domains.Services.Order.TradingAccount tradingAccount = new Puzzle.Predefine.Domains.Services.Order.TradingAccount
                                    {
                                        AccountId = account.Account,
                                        AccountName = account.AccountName,
                                        AccountType = account.AccountType,
                                        BrokerId = account.BrokerID,
                                        BrokerName = account.BrokerName,
                                        DisplayAccountType = GetAccountDisplayType(account),
                                        LoginId = account.LoginID,
                                        OrderExchange = account.OrderExchange,
                                        AccountGroupType = Puzzle.Predefine.Domains.Services.Order.AccountGroupType.GroupAccount,
                                        Agreements = Agreements,
                                        AccNeedCheckSignDoc = account.GetStringItem("AccNeedCheckSignDoc"),
                                        AccEnableTouchOrder = account.GetStringItem("AccEnableTouchOrder")
                                    };
                                    _logManager.Debug(this, @"[TradeAPI_OnAccountUpdate] (Group) BrokerID=" + account.BrokerID + " Account=" + account.Account + " AccountType=" + account.AccountType + " OrderExchange=" + account.OrderExchange + " Agreements=" + Agreements + " AccNeedCheckSignDoc=" + account.GetStringItem("AccNeedCheckSignDoc") + " AccEnableTouchOrder=" + account.GetStringItem("AccEnableTouchOrder"));

                                    var GrpAcctOrdType = account.GetStringItem("GrpAcctOrdType");
                                    // The order-type code is read as a string. For example, "22"
                                    // selects AverageSplitOrder and "24" ProportionalSplitOrder.
                                    // An empty or unknown code falls to the default.
                                    switch (GrpAcctOrdType)
                                    {
                                        case "10":
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.AllocationGroup;
                                            break;
                                        case "11":
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.PerformActualAccounting;
                                            break;
                                        case "21":
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.PartialSplitOrder;
                                            break;
                                        case "22":
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.AverageSplitOrder;
                                            break;
                                        case "23":
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.FixedSplitOrder;
                                            break;
                                        case "24":
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.ProportionalSplitOrder;
                                            break;
                                        default:
                                            //Default GrpAcctOrdType為11
                                            tradingAccount.GrpAcctOrdType = Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.PerformActualAccounting;
                                            break;
                                    }
                                    //需要設定Subaccounts
                                    if (tradingAccount.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.GroupAccount)
                                    {
                                        // 取得此登入的子帳號資料
                                        int subCount = account.GetSubAccountCount();
                                        // Each sub-account string is split on ':' into four
                                        // fields. For example, "B1:A2:F:3" gives broker B1,
                                        // account A2, type F and quantity 3. A string with fewer
                                        // than four fields throws IndexOutOfRangeException on
                                        // field access, which the inner catch logs, and Fine stays
                                        // false.
                                        for (int i = 0; i < subCount; i++)
                                        {
                                            //多帳號群組
                                            //  BrokerID + ":" + SubAccount + ":" + AccountType + ":" + Qty

                                            string[] proc = account.GetSubAccountData(i).Split(':');
                                            string sBrokerID = proc[0];
                                            string sAccount = proc[1];
                                            string sAccountType = proc[2];
                                            int iQty = 1;
                                            // int.TryParse sets iQty to 0 when it fails, so it is
                                            // set back to 1 here. "B1:A2:F:" and "B1:A2:F:x" both
                                            // give a quantity of 1.
                                            if (!int.TryParse(proc[3], out iQty))
                                            {
                                                iQty = 1;
                                            }

                                            string sName = sAccount;
                                            // The display name comes from a matching entry already
                                            // in _accounts. That is either a trade account from a
                                            // type 1 call or a group account added earlier in this
                                            // batch. With no match, the account id is used as the
                                            // name.
                                            if (_accounts.TryGetValue(sBrokerID + "-" + sAccount, out Puzzle.Predefine.Domains.Services.Order.TradingAccount ta))
                                            {
                                                sName = ta.AccountName;
                                            }

                                            Puzzle.Predefine.Domains.Services.Order.SubAccount subAccount = new Puzzle.Predefine.Domains.Services.Order.SubAccount
                                            {
                                                BrokerId = sBrokerID,
                                                AccountId = sAccount,
                                                AccountName = sName,
                                                AccountType = sAccountType,
                                                QtyOrMultiplier = iQty,
                                                GrpAcctOrdType = tradingAccount.GrpAcctOrdType,
                                            };
                                            // Each sub-account copies the group's GrpAcctOrdType,
                                            // so the group code read above also applies to its
                                            // members.
                                            tradingAccount.SubAccounts.Add(subAccount);
                                        }
                                    }

                                    // The group account is stored under its mask before the next
                                    // row is read, so later rows in the same batch can find it by
                                    // name.
                                    _accounts[mask] = tradingAccount;

                                    accountItems.Add(account);

                                    //判斷已有的帳號，不需再加入
                                    if (!hasAccount.ContainsKey(mask))
                                    {
                                        AccountUpdateCommand cmd = new AccountUpdateCommand
                                        {
                                            BrokerID = account.BrokerID,
                                            AccountID = account.Account,
                                        };
                                        // Unlike the trade-account branch, Add throws when the
                                        // same mask appears twice in one batch. The inner catch
                                        // logs it, Fine stays false and no account commands are
                                        // fed.
                                        updateCmds.Add(mask, cmd);
                                    }
                                }

                                //Extend & Compare
                                var extendTradingAccounts = FetchTradingAccount(type, accountMask, count, accountItems, true);
                                // true marks the group pass. As in the trade-account branch,
                                // tradingAccounts is filled only through this call and drives the
                                // removals below.
                                Fine = UpdateTradingAccount(extendTradingAccounts, _tradeApi, tradingAccounts, true);
                            }
                            catch (Exception e)
                            {
                                _logManager.Error(this, e);
                            }
                            // The lock is released after the inner catch, so a failed group
                            // rebuild still frees it.
                            this._AccountLock.ReleaseWriterLock();
                            //帳號移除
                            foreach (var item in tradingAccounts)
                            {
                                //部位更新
                                RemoveAccountPositionsCommand cmd = new RemoveAccountPositionsCommand
                                {
                                    BrokerID = item.BrokerId,
                                    AccountID = item.AccountId,
                                    Exchange = item.OrderExchange,
                                    PositionType = (int)PositionType.AggrPos
                                };
                                // For group accounts, only aggregate positions are removed,
                                // through PositionType AggrPos. This branch clears no update IDs,
                                // report caches or combination positions.
                                RemovePositions(cmd);
                                var posKey = $"{ item.BrokerId }-{item.AccountId}";
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = posKey, Value = cmd });
                                if (!accCancelCmds.ContainsKey(posKey))
                                {
                                    var cmd3 = new AccountUpdateCommand
                                    {
                                        BrokerID = item.BrokerId,
                                        AccountID = item.AccountId,
                                    };
                                    accCancelCmds.Add(posKey, cmd3);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logManager.Error(this, e);
                        }

                        // The same gating as the trade-account branch applies: cancels first, then
                        // adds, only when Fine is true. This branch does not call PortfolioUpdate.
                        if (Fine)
                        {
                            foreach (string key in accCancelCmds.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = accCancelCmds[key] });
                            }
                            foreach (string key in updateCmds.Keys)
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = updateCmds[key] });
                            }
                        }

                        break;
                    }

                case 7://部位數量
                case 8://訂單速量
                case 14://ZeroRtUptID & ZeroGreeksUptID
                    {
                        // Counts are recorded here only when they are zero. Type 7 writes to
                        // dict_position_count and type 8 to dict_combPosition_count, and type 14
                        // records nothing.
                        if (type == 7 && count == 0)
                        {
                            dict_position_count[accountMask] = count;
                        }
                        else if (type == 8 && count == 0)
                        {
                            dict_combPosition_count[accountMask] = count;
                        }

                        if (type == 7 && count == 0)
                        {
                            // The zero-count events fire before any update-ID comparison, so a
                            // zero count is always announced, even when the IDs below turn out to
                            // be unchanged.
                            OnPositionCount?.Invoke(accountMask, 0);
                        }
                        else if (type == 8 && count == 0)
                        {
                            OnCombPositionCount?.Invoke(accountMask, 0);
                        }

                        // Type 8 skips the update-ID comparison and enqueues its key on every
                        // call, even when the key is already waiting. _dctPosCombUpt keeps only
                        // the latest count.
                        if (type == 8)
                        {
                            //訂單暫時不用檢查ID
                            String key = $"{type}^{accountMask}";
                            // The key joins type and mask. For example, type 8 for "B1-A1" gives
                            // "8^B1-A1".
                            _queueCombPosUpt.Enqueue(key);
                            _dctPosCombUpt[key] = count;
                            qCombPosUptWorker.Resume();
                        }
                        else
                        {
                            String qPosUptID, qGreeksUptID;
                            // Type 14 asks for the Zero variants of both IDs. For mask "B1-A1" the
                            // names are "B1-A1|ZeroRtUptID" and "B1-A1|ZeroGreeksUptID". Type 7
                            // uses "B1-A1|RtUptID" and "B1-A1|GreeksUptID".
                            if (type == 14)
                            {
                                qPosUptID = $"{accountMask}|ZeroRtUptID";
                                qGreeksUptID = $"{accountMask}|ZeroGreeksUptID";
                            }
                            else
                            {
                                qPosUptID = $"{accountMask}|RtUptID";
                                qGreeksUptID = $"{accountMask}|GreeksUptID";
                            }
                            // Because the type is part of the key, types 7 and 14 for the same
                            // account keep separate stored IDs and separate queue entries.
                            String key = $"{type}^{accountMask}";

                            var qPosUptData = _tradeApi.GetGeneralService(qPosUptID);
                            var qGreeksUptData = _tradeApi.GetGeneralService(qGreeksUptID);
                            // An empty reply is replaced by a new GUID, which cannot match the
                            // stored value, so a missing ID always counts as changed and forces a
                            // refresh.
                            if (String.IsNullOrEmpty(qPosUptData))
                            {
                                Guid newGuid = Guid.NewGuid();
                                qPosUptData = newGuid.ToString();
                            }
                            if (String.IsNullOrEmpty(qGreeksUptData))
                            {
                                Guid newGuid = Guid.NewGuid();
                                qGreeksUptData = newGuid.ToString();
                            }

                            // The previous ID is read before it is overwritten. A key seen for the
                            // first time compares against "", so its first non-empty ID always
                            // triggers work.
                            String keyPosRtUptID = "";
                            if (_dctRtUpdID.ContainsKey(key))
                            {
                                keyPosRtUptID = _dctRtUpdID[key];
                            }
                            // The new ID is stored even when no work follows, so the next call
                            // compares against the latest value the API returned.
                            _dctRtUpdID[key] = qPosUptData;

                            String keyPosGreeksUptID = "";
                            if (_dctGreeksUpdID.ContainsKey(key))
                            {
                                keyPosGreeksUptID = _dctGreeksUpdID[key];
                            }
                            _dctGreeksUpdID[key] = qGreeksUptData;


                            // A changed position ID triggers a full position refresh. Only when it
                            // is unchanged is the greeks ID checked for a greeks-only refresh. If
                            // both IDs match their stored values, nothing is queued and the worker
                            // is not resumed.
                            if (qPosUptData != keyPosRtUptID)
                            {
                                //修改Work Thread
                                lock (_dctPosRtUpt)
                                {
                                    // The key is enqueued only if the dictionary has no entry for
                                    // it, so each key waits on the queue at most once. Repeated
                                    // updates only overwrite the count. For example, counts 5,
                                    // then 7, then 9 before the worker runs leave one queued key
                                    // with count 9.
                                    if (!_dctPosRtUpt.ContainsKey(key))
                                    {
                                        _queueRtPosUpt.Enqueue(key);
                                    }

                                    _dctPosRtUpt[key] = count;
                                }
                                lock (_dctPosGreeksUpt)
                                {
                                    // Any waiting greeks-only count for this key is dropped when a
                                    // full position refresh is scheduled.
                                    _dctPosGreeksUpt.TryRemove(key, out var oldValue);
                                }
                                qPosUptWorker.Resume();
                            }
                            else if (qGreeksUptData != keyPosGreeksUptID)
                            {
                                lock (_dctPosGreeksUpt)
                                {
                                    // This uses the same one-queued-key, latest-count rule as the
                                    // position queue, but with the greeks queue and dictionary.
                                    // The same position worker is resumed for both.
                                    if (!_dctPosGreeksUpt.ContainsKey(key))
                                    {
                                        _queueGreeksPosUpt.Enqueue(key);
                                    }
                                    _dctPosGreeksUpt[key] = count;
                                }
                                qPosUptWorker.Resume();
                            }

                        }
                        break;
                    }
                case 5:
                case 9://PMRIMarginUptID
                    {
                        // Types 5 and 9 both go to OnMarginUpdate with the original type, mask and
                        // count.
                        OnMarginUpdate(type, accountMask, count);
                        break;
                    }
                case 33://群組部位
                    {
                        // Group position updates share one queue and one count dictionary with the
                        // group allocation and split types. Keeping the type in the key, as in
                        // "33^B1-A1", lets each type wait separately for the same account. The
                        // lock makes the check, the enqueue and the count write happen as one
                        // step.
                        String key = $"{type}^{accountMask}";
                        lock (_dctGrpPosUpt)
                        {
                            if (!_dctGrpPosUpt.ContainsKey(key))
                            {
                                _queueGrpPosUpt.Enqueue(key);
                            }
                            _dctGrpPosUpt[key] = count;
                        }
                        qGrpPosUptWorker.Resume();
                        break;
                    }
                case 34://群組分攤策略
                    {
                        // This is the same queuing as the group-position type, but under a "34^"
                        // key, in the shared queue and dictionary.
                        String key = $"{type}^{accountMask}";
                        lock (_dctGrpPosUpt)
                        {
                            if (!_dctGrpPosUpt.ContainsKey(key))
                            {
                                _queueGrpPosUpt.Enqueue(key);
                            }
                            _dctGrpPosUpt[key] = count;
                        }
                        qGrpPosUptWorker.Resume();
                        break;
                    }
                case 36://群組分拆策略 - 平均拆單
                    {
                        // This is the same queuing under a "36^" key. Types 35 and 36 are separate
                        // cases with identical bodies.
                        String key = $"{type}^{accountMask}";
                        lock (_dctGrpPosUpt)
                        {
                            if (!_dctGrpPosUpt.ContainsKey(key))
                            {
                                _queueGrpPosUpt.Enqueue(key);
                            }
                            _dctGrpPosUpt[key] = count;
                        }
                        qGrpPosUptWorker.Resume();
                        break;
                    }
                case 35://群組分拆策略 - 固定拆單
                    {
                        // This is the same queuing under a "35^" key, again through
                        // _queueGrpPosUpt and the group worker.
                        String key = $"{type}^{accountMask}";
                        lock (_dctGrpPosUpt)
                        {
                            if (!_dctGrpPosUpt.ContainsKey(key))
                            {
                                _queueGrpPosUpt.Enqueue(key);
                            }
                            _dctGrpPosUpt[key] = count;
                        }
                        qGrpPosUptWorker.Resume();
                        break;
                    }

                case 21:
                    {
                        _logManager.Info($@"[{_shortID}] TCoreOrderService TradeAPI_OnAccountUpdate[{type},{accountMask},{count}] ");
                        // An empty mask ends the method without reading rows, and the existing
                        // exercise list is left unchanged.
                        if (accountMask == "")
                            return;

                        //每次up先clean. 在一筆一筆加. 最後全部加完再refresh ui
                        if (_exerciseDatas.ContainsKey(accountMask))
                        {
                            // The list is cleared only when one exists. Each row below is added
                            // back through StoreExerciseData.
                            _exerciseDatas[accountMask].Clear();
                        }

                        for (int i = 0; i < count; i++)
                        {
                            // An exception on a row is swallowed, so that row is neither stored
                            // nor fed and the loop moves on. If the final row fails, no row of
                            // this batch carries IsLast = true.
                            try
                            {
                                Boolean bLast = false;
                                // Only the row at index count - 1 is marked last, so that row can
                                // be used to tell the whole batch has arrived.
                                if (i == count - 1)
                                {
                                    bLast = true;
                                }

                                ADIExerciseStatus iADIExerciseStatus = new ADIExerciseStatus();
                                // The row is read with the account mask, so only this account's
                                // exercise records are returned.
                                _tradeApi.GetAccountData(type, i, accountMask, iADIExerciseStatus);

                                String ILoginId_LoginID = iADIExerciseStatus.GetItemData("LoginID");
                                String IUserName_UserName = iADIExerciseStatus.GetItemData("UserName");
                                String IUserName_BrokerID = iADIExerciseStatus.GetItemData("BrokerID");
                                String IUserName_BrokerName = iADIExerciseStatus.GetItemData("BrokerName");
                                String IUserName_Account = iADIExerciseStatus.GetItemData("Account");
                                String IUserName_AccountName = iADIExerciseStatus.GetItemData("AccountName");
                                String IUserName_Symbol = iADIExerciseStatus.GetItemData("Symbol");
                                String IUserName_Volume = iADIExerciseStatus.GetItemData("Volume");
                                String IUserName_OffsetFlag = iADIExerciseStatus.GetItemData("OffsetFlag");
                                String IUserName_OffsetFlag2 = "";
                                // Only codes 1, 2 and 3 get display text from resources, with the
                                // given fallback. Any other OffsetFlag leaves the display string
                                // empty.
                                if (IUserName_OffsetFlag == "1")
                                {
                                    IUserName_OffsetFlag2 = I4Framework.Func.GetResource("OffsetFlag.1", "平仓").ToString();
                                }
                                else if (IUserName_OffsetFlag == "2")
                                {
                                    IUserName_OffsetFlag2 = I4Framework.Func.GetResource("OffsetFlag.2", "平今").ToString();
                                }
                                else if (IUserName_OffsetFlag == "3")
                                {
                                    IUserName_OffsetFlag2 = I4Framework.Func.GetResource("OffsetFlag.3", "平昨").ToString();
                                }
                                String IUserName_HedgeFlag = iADIExerciseStatus.GetItemData("HedgeFlag");
                                // The resource key is "HedgeFlag." plus the code, and the raw code
                                // is the fallback. For example, a code with no resource shows that
                                // code unchanged.
                                String IUserName_HedgeFlag2 = I4Framework.Func.GetResource("HedgeFlag." + IUserName_HedgeFlag, IUserName_HedgeFlag).ToString();
                                String IUserName_ActionType = iADIExerciseStatus.GetItemData("ActionType");
                                String IUserName_ActionType2 = I4Framework.Func.GetResource("ActionType." + IUserName_ActionType, IUserName_ActionType).ToString();
                                String IUserName_ActionType3 = "";
                                // The cancel text depends on ActionType. Codes 1, 2 and 3 choose
                                // different resource keys, and any other code uses the same key as
                                // code 1.
                                if (IUserName_ActionType == "1")
                                    IUserName_ActionType3 = I4Framework.Func.GetResource("ExerciseStatus.k27", "取消行权").ToString();
                                else if (IUserName_ActionType == "2")
                                    IUserName_ActionType3 = I4Framework.Func.GetResource("ExerciseStatus.k31", "取消放弃行权").ToString();
                                else if (IUserName_ActionType == "3")
                                    IUserName_ActionType3 = I4Framework.Func.GetResource("ExerciseStatus.k34", "取消自对冲").ToString();
                                else
                                    IUserName_ActionType3 = I4Framework.Func.GetResource("ExerciseStatus.k27", "取消行权").ToString();

                                String IUserName_PosiDirection = iADIExerciseStatus.GetItemData("PosiDirection");
                                String IUserName_PosiDirection2 = I4Framework.Func.GetResource("PosiDirection." + IUserName_PosiDirection, IUserName_PosiDirection).ToString();
                                String IUserName_ReservePositionFlag = iADIExerciseStatus.GetItemData("ReservePositionFlag");
                                String IUserName_ReservePositionFlag2 = I4Framework.Func.GetResource("ReservePositionFlag." + IUserName_ReservePositionFlag, IUserName_ReservePositionFlag).ToString();
                                String IUserName_CloseFlag = iADIExerciseStatus.GetItemData("CloseFlag");
                                String IUserName_CloseFlag2 = I4Framework.Func.GetResource("CloseFlag." + IUserName_CloseFlag, IUserName_CloseFlag).ToString();
                                String IUserName_RequestID = iADIExerciseStatus.GetItemData("RequestID");
                                String IUserName_ExchangeID = iADIExerciseStatus.GetItemData("ExchangeID");
                                String IUserName_ExchangeInstID = iADIExerciseStatus.GetItemData("ExchangeInstID");
                                String IUserName_TradingDay = iADIExerciseStatus.GetItemData("TradingDay");
                                String IUserName_SettlementID = iADIExerciseStatus.GetItemData("SettlementID");
                                String IUserName_InsertDate = iADIExerciseStatus.GetItemData("InsertDate");
                                String IUserName_InsertTime = iADIExerciseStatus.GetItemData("InsertTime");
                                String IUserName_CancelTime = iADIExerciseStatus.GetItemData("CancelTime");
                                String IUserName_ExecResult = iADIExerciseStatus.GetItemData("ExecResult");
                                String IUserName_StatusMsg = iADIExerciseStatus.GetItemData("StatusMsg");
                                String IUserName_ExecOrderSysID = iADIExerciseStatus.GetItemData("ExecOrderSysID");
                                String IUserName_ExecStatus = iADIExerciseStatus.GetItemData("ExecStatus");
                                // The status is shown as "code:text". If the resource lookup finds
                                // nothing, the default "" leaves just "code:".
                                String IUserName_ExecStatus2 = IUserName_ExecStatus + ":" + I4Framework.Func.GetResource("ExecStatus." + IUserName_ExecStatus, "").ToString();
                                String IUserName_UpdateTime = iADIExerciseStatus.GetItemData("UpdateTime");
                                // The price adjustment setting comes from the instrument info for
                                // this row's symbol and is copied onto the record unchanged.
                                String setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(IUserName_Symbol).SetPRIADJ;
                                String IUserName_SelfCloseFlag = iADIExerciseStatus.GetItemData("SelfCloseFlag");
                                String IUserName_SelfCloseFlag2 = "";
                                // SelfCloseFlag "1" and "3" map to resource text, and any other
                                // value is shown as its raw code.
                                if (IUserName_SelfCloseFlag == "1")
                                {
                                    IUserName_SelfCloseFlag2 = I4Framework.Func.GetResource("SelfCloseFlag.2", IUserName_SelfCloseFlag).ToString();
                                }
                                else if (IUserName_SelfCloseFlag == "3")
                                {
                                    IUserName_SelfCloseFlag2 = I4Framework.Func.GetResource("SelfCloseFlag.3", IUserName_SelfCloseFlag).ToString();
                                }
                                else
                                {
                                    IUserName_SelfCloseFlag2 = IUserName_SelfCloseFlag;
                                }

                                String IUserName_SymbolA = iADIExerciseStatus.GetItemData("SymbolA");
                                String IUserName_SymbolB = iADIExerciseStatus.GetItemData("SymbolB");
                                String IUserName_SpreadType = iADIExerciseStatus.GetItemData("SpreadType");
                                String IUserName_SpreadTypeString = iADIExerciseStatus.GetItemData("SpreadTypeString");

                                String IUserName_InsertDate2 = "";
                                String IUserName_InsertTime2 = "";
                                // A colon-free numeric time of up to six digits is read as HHmmss.
                                // For example, 93005 gives 93005/10000%100 = 9, 93005/100%100 = 30
                                // and 93005%100 = 5, so "09:30:05". A value with a colon or more
                                // than six characters passes through unchanged. A colon-free value
                                // that does not parse leaves the time empty.
                                if (IUserName_InsertTime != "" && IUserName_InsertTime.Length <= 6 && IUserName_InsertTime.IndexOf(':') < 0)
                                {
                                    Int32 int_Hms;
                                    if (Int32.TryParse(IUserName_InsertTime, out int_Hms))
                                    {
                                        IUserName_InsertTime2 = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                    }

                                }
                                else
                                {
                                    IUserName_InsertTime2 = IUserName_InsertTime;
                                }
                                // An eight-or-more-character yyyyMMdd value becomes yyyy/MM/dd
                                // using its first eight characters. An empty date becomes "-", and
                                // any other value is kept as it is.
                                if (IUserName_InsertDate.Length >= 8)
                                {
                                    IUserName_InsertDate2 = IUserName_InsertDate.Substring(0, 4) + "/" + IUserName_InsertDate.Substring(4, 2) +
                                        "/" + IUserName_InsertDate.Substring(6, 2);
                                }
                                else if (IUserName_InsertDate == "")
                                {
                                    IUserName_InsertDate2 = "-";
                                }
                                else
                                {
                                    IUserName_InsertDate2 = IUserName_InsertDate;
                                }

                                //TCore統一都是UTC應格式化
                                if (IUserName_InsertDate2 != "" && IUserName_InsertDate2 != "-")
                                {
                                    try
                                    {
                                        // Only a ten-character yyyy/MM/dd date is converted. A
                                        // shorter raw date keeps both its date and time text
                                        // without conversion.
                                        if (IUserName_InsertDate2.Length == 10)
                                        {
                                            DateTime dt = DateTime.Parse(IUserName_InsertDate2 + " " + IUserName_InsertTime2);
                                            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                            DateTime dt2 = dt.ToLocalTime();

                                            IUserName_InsertDate2 = dt2.ToString("yyyy/MM/dd");
                                            IUserName_InsertTime2 = dt2.ToString("HH:mm:ss");
                                        }
                                    }
                                    catch (Exception c)
                                    {
                                        // If parsing fails, only the time is emptied. The date
                                        // keeps its yyyy/MM/dd form.
                                        IUserName_InsertTime2 = "";
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // This branch is reached when the date is "-".
                                        // DateTime.Parse on a time-only string fills in today's
                                        // date, so only the time of day is shifted to local and
                                        // the date stays "-".
                                        IUserName_InsertDate2 = "-";
                                        DateTime dt = DateTime.Parse(IUserName_InsertTime2);
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        DateTime dt2 = dt.ToLocalTime();

                                        IUserName_InsertTime2 = dt2.ToString("HH:mm:ss");
                                    }
                                    catch (Exception c)
                                    {
                                        IUserName_InsertTime2 = "";
                                    }
                                }

                                // UpdateTime uses the same HHmmss rule as InsertTime, but it
                                // rewrites the source string, and a value that does not parse
                                // stays as it is before the conversion below.
                                if (IUserName_UpdateTime != "" && IUserName_UpdateTime.Length <= 6 && IUserName_UpdateTime.IndexOf(':') < 0)
                                {
                                    Int32 int_Hms;
                                    if (Int32.TryParse(IUserName_UpdateTime, out int_Hms))
                                    {
                                        IUserName_UpdateTime = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                    }
                                }

                                String IUserName_UpdateTime2 = "";
                                // There is no date here, so the conversion moves only the time of
                                // day. Unparsable text gives an empty update time.
                                if (IUserName_UpdateTime != "")
                                {
                                    //TCore統一都是UTC應格式化
                                    try
                                    {
                                        DateTime dt = DateTime.Parse(IUserName_UpdateTime);
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        DateTime dt2 = dt.ToLocalTime();

                                        IUserName_UpdateTime2 = dt2.ToString("HH:mm:ss");
                                    }
                                    catch (Exception c)
                                    {
                                        IUserName_UpdateTime2 = "";
                                    }
                                }

                                // CancelTime uses the same two steps: numeric HHmmss is expanded
                                // first, then the time is converted from UTC to local, and a value
                                // that fails to parse becomes "".
                                if (IUserName_CancelTime != "" && IUserName_CancelTime.Length <= 6 && IUserName_CancelTime.IndexOf(':') < 0)
                                {
                                    Int32 int_Hms;
                                    if (Int32.TryParse(IUserName_CancelTime, out int_Hms))
                                    {
                                        IUserName_CancelTime = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                    }
                                }

                                String IUserName_CancelTime2 = "";
                                if (IUserName_CancelTime != "")
                                {
                                    //TCore統一都是UTC應格式化
                                    try
                                    {
                                        DateTime dt = DateTime.Parse(IUserName_CancelTime);
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        DateTime dt2 = dt.ToLocalTime();

                                        IUserName_CancelTime2 = dt2.ToString("HH:mm:ss");
                                    }
                                    catch (Exception c)
                                    {
                                        IUserName_CancelTime2 = "";
                                    }
                                }

                                // Raw codes are stored next to their display strings. The date and
                                // time fields hold the converted local values, not the API's raw
                                // text.
                                ExerciseData t_Data = new ExerciseData
                                {

                                    LoginID = ILoginId_LoginID,
                                    UserName = IUserName_UserName,
                                    BrokerID = IUserName_BrokerID,
                                    BrokerName = IUserName_BrokerName,
                                    Account = IUserName_Account,
                                    AccountName = IUserName_AccountName,

                                    Symbol = IUserName_Symbol,
                                    SymbolA = IUserName_SymbolA,
                                    SymbolB = IUserName_SymbolB,
                                    Volume = IUserName_Volume,

                                    OffsetFlag = IUserName_OffsetFlag,
                                    OffsetFlagString = IUserName_OffsetFlag2,
                                    HedgeFlag = IUserName_HedgeFlag,
                                    HedgeFlagString = IUserName_HedgeFlag2,
                                    ActionType = IUserName_ActionType,
                                    ActionTypeString = IUserName_ActionType2,
                                    PosiDirection = IUserName_PosiDirection,//PosiDirection
                                    PosiDirectionString = IUserName_PosiDirection2,
                                    ReservePositionFlag = IUserName_ReservePositionFlag,
                                    ReservePositionFlagString = IUserName_ReservePositionFlag2,
                                    CloseFlag = IUserName_CloseFlag,
                                    CloseFlagString = IUserName_CloseFlag2,
                                    RequestID = IUserName_RequestID,
                                    ExchangeID = IUserName_ExchangeID,
                                    ExchangeInstID = IUserName_ExchangeInstID,
                                    TradingDay = IUserName_TradingDay,
                                    SettlementID = IUserName_SettlementID,
                                    InsertDate = IUserName_InsertDate2,
                                    InsertTime = IUserName_InsertTime2,
                                    CancelTime = IUserName_CancelTime2,
                                    ExecResult = IUserName_ExecResult,
                                    StatusMsg = IUserName_StatusMsg,
                                    ExecOrderSysID = IUserName_ExecOrderSysID,

                                    ExecStatus = IUserName_ExecStatus,
                                    ExecStatusString = IUserName_ExecStatus2,
                                    CancelString = IUserName_ActionType3,
                                    UpdateTime = IUserName_UpdateTime2,

                                    SetPRIADJ = setPRIADJ,
                                    SelfCloseFlag = IUserName_SelfCloseFlag,
                                    SelfCloseFlagString = IUserName_SelfCloseFlag2,

                                    SpreadType = IUserName_SpreadType,
                                    SpreadTypeString = IUserName_SpreadTypeString
                                };
                                // IsLast is set outside the initializer, from the index check at
                                // the top of the loop.
                                t_Data.IsLast = bLast;

                                if (t_Data != null)
                                {
                                    // The row is stored in the account's exercise cache before it
                                    // is fed, so the cache already holds the row when
                                    // _orderWorkSet receives it.
                                    StoreExerciseData(t_Data);

                                    ExerciseDataWorkSetDataContext exerciseData = new ExerciseDataWorkSetDataContext
                                    {
                                        Key = t_Data.ToChannelKey(),
                                        Value = t_Data,
                                    };
                                    // The work set routes the row by the channel key the record
                                    // itself produces.
                                    _orderWorkSet.Feed(exerciseData);
                                }
                            }
                            catch (Exception r)
                            {

                            }

                        }
                    }
                    break;

                case 32:
                    //中文:买方组合业务的报表
                    //English:Order business report
                    {
                        // An empty mask ends the method, and the account's combination report list
                        // is left as it was.
                        if (accountMask == "")
                            return;

                        //每次up先clean. 在一筆一筆加. 最後全部加完再refresh ui
                        if (_combReportDatas.ContainsKey(accountMask))
                        {
                            // The list is cleared when it exists and created empty when it does
                            // not, so after a call with a count of zero the account still has an
                            // empty list.
                            _combReportDatas[accountMask].Clear();
                        }
                        else
                        {
                            _combReportDatas[accountMask] = new List<CombReportData>();
                        }

                        for (int i = 0; i < count; i++)
                        {
                            // A failing row is skipped silently. Rows are read with the account
                            // mask, so only that account's combination orders come back.
                            try
                            {
                                Boolean bLast = false;
                                if (i == count - 1)
                                {
                                    bLast = true;
                                }

                                adiCombinationOrderItem TheRequest = new adiCombinationOrderItem();
                                _tradeApi.GetAccountData(type, i, accountMask, TheRequest);

                                String BrokerID = TheRequest.GetItemData("BrokerID");
                                String Account = TheRequest.GetItemData("Account");

                                String CombSide = TheRequest.GetItemData("CombSide");
                                String StatusMsg = TheRequest.GetItemData("StatusMsg");
                                String ExecType = TheRequest.GetItemData("ExecType");
                                String InsertTime = TheRequest.GetItemData("InsertTime");
                                String FilledTime = TheRequest.GetItemData("FilledTime");
                                String OptCombCode = TheRequest.GetItemData("OptCombCode");
                                // When OptCombCode is empty, GroupCode is used as the combination
                                // code instead.
                                if (OptCombCode == "")
                                {
                                    OptCombCode = TheRequest.GetItemData("GroupCode");
                                }

                                String OrderID = TheRequest.GetItemData("OrderID");
                                String FilledID = TheRequest.GetItemData("FilledID");
                                String Quantity = TheRequest.GetItemData("Quantity");
                                String FilledQuantity = TheRequest.GetItemData("FilledQuantity");
                                String Symbol = TheRequest.GetItemData("Symbol");
                                String SpreadType = TheRequest.GetItemData("SpreadType");
                                String SpreadTypeString = TheRequest.GetItemData("SpreadTypeString");
                                String OptCombID = TheRequest.GetItemData("OptCombID");
                                _logManager.Debug(this, $"[OnAccountUpdate] 32 BrokerID={BrokerID} Account={Account} CombSide={CombSide} StatusMsg={StatusMsg} ExecType={ExecType} InsertTime={InsertTime} FilledTime={FilledTime} OptCombCode={OptCombCode} OrderID={OrderID} FilledID={FilledID} Quantity={Quantity} FilledQuantity={FilledQuantity} Symbol={Symbol} SpreadType={SpreadType} OptCombID={OptCombID}");

                                // A quantity that does not parse becomes 0, because TryParse
                                // writes 0 to its out value on failure.
                                int Quantity2 = 0;
                                Int32.TryParse(Quantity, out Quantity2);
                                int FilledQuantity2 = 0;
                                Int32.TryParse(FilledQuantity, out FilledQuantity2);

                                String InsertTime2 = "";
                                // Unlike the exercise branch there is no length limit, so any
                                // colon-free number is read as HHmmss. For example, 93005 becomes
                                // "09:30:05". Non-numeric text is left for DateTime.Parse to
                                // accept or reject.
                                if (InsertTime != "" && InsertTime.IndexOf(':') < 0)
                                {
                                    Int32 int_Hms;
                                    if (Int32.TryParse(InsertTime, out int_Hms))
                                    {
                                        InsertTime = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                    }
                                }
                                // The insert time is converted from UTC to local time of day. A
                                // parse failure leaves it empty.
                                if (InsertTime != "")
                                {
                                    //TCore統一都是UTC應格式化
                                    try
                                    {
                                        DateTime dt = DateTime.Parse(InsertTime);
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        DateTime dt2 = dt.ToLocalTime();

                                        InsertTime2 = dt2.ToString("HH:mm:ss");
                                    }
                                    catch (Exception c)
                                    {
                                        InsertTime2 = "";
                                    }
                                }

                                String FilledTime2 = "";
                                // The filled time follows the same HHmmss expansion and
                                // UTC-to-local conversion, with "" when parsing fails.
                                if (FilledTime != "" && FilledTime.IndexOf(':') < 0)
                                {
                                    Int32 int_Hms;
                                    if (Int32.TryParse(FilledTime, out int_Hms))
                                    {
                                        FilledTime = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                    }
                                }
                                if (FilledTime != "")
                                {
                                    //TCore統一都是UTC應格式化
                                    try
                                    {
                                        DateTime dt = DateTime.Parse(FilledTime);
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        DateTime dt2 = dt.ToLocalTime();

                                        FilledTime2 = dt2.ToString("HH:mm:ss");
                                    }
                                    catch (Exception c)
                                    {
                                        FilledTime2 = "";
                                    }
                                }

                                // A row with an empty symbol is dropped after the last-row check.
                                // If the final row has no symbol, no row of the batch is fed with
                                // IsLast = true.
                                if (Symbol == "")
                                    continue;

                                CombReportData t_Data = new CombReportData
                                {
                                    BrokerID = BrokerID,
                                    Account = Account,
                                    CombSide = CombSide,
                                    StatusMsg = StatusMsg,
                                    ExecType = ExecType,
                                    InsertTime = InsertTime2,
                                    FilledTime = FilledTime2,
                                    OptCombCode = OptCombCode,

                                    OrderID = OrderID,
                                    FilledID = FilledID,
                                    Quantity = Quantity2,
                                    FilledQuantity = FilledQuantity2,
                                    Symbol = Symbol,
                                    SpreadType = SpreadType,
                                    SpreadTypeString = SpreadTypeString,
                                    OptCombID = OptCombID,
                                };
                                t_Data.IsLast = bLast;

                                if (t_Data != null)
                                {
                                    // The row is stored in the account's list first and then fed
                                    // to _orderWorkSet under its own channel key.
                                    StoreCombReportData(t_Data);

                                    CombReportDataWorkSetDataContext combReportData = new CombReportDataWorkSetDataContext
                                    {
                                        Key = t_Data.ToChannelKey(),
                                        Value = t_Data,
                                    };
                                    _orderWorkSet.Feed(combReportData);
                                }
                            }
                            catch (Exception r)
                            {

                            }

                        }
                        break;
                    }

                case 12:
                    _logManager.Info($@"[{_shortID}] TCoreOrderService TradeAPI_OnAccountUpdate[{type},{accountMask},{count}] ");
                    if (accountMask == "")
                        return;

                    //要在一次送上來新數據時候清空一次比較好
                    if (_closedPositionDatas_detail.ContainsKey(accountMask))
                    {
                        // The account's detail list is cleared once, before any row of the new
                        // reply is stored.
                        _closedPositionDatas_detail[accountMask].Clear();
                    }

                    // A count of zero or more ends the loading state and publishes the done event.
                    // The negative values -200 and -300 publish the same event and also show a
                    // dialog. Any other negative count publishes nothing and reads no rows.
                    if (count >= 0)
                    {
                        //take off loading
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.PublishEvent, accountMask, "QueryClosedPositionData_OK");
                        // Removing the account from list_showLoading_closedPosition clears its
                        // loading flag. In the error branches a dialog is shown only if this flag
                        // was still set.
                        if (list_showLoading_closedPosition.Contains(accountMask))
                            list_showLoading_closedPosition.Remove(accountMask);
                    }
                    else if (count == -200)
                    {
                        // With -200, the done event is still published, so the loading indicator
                        // goes away even though no rows follow.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.PublishEvent, accountMask, "QueryClosedPositionData_OK");
                        if (list_showLoading_closedPosition.Contains(accountMask))
                        {
                            list_showLoading_closedPosition.Remove(accountMask);

                            // The dialog is created through the WPF dispatcher with BeginInvoke,
                            // because window objects must be made on the UI thread, and this
                            // callback does not wait for the dialog to close.
                            Application.Current.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                DialogWindow DS = new DialogWindow(false);
                                DS.txtBlock1.Text = I4Framework.Func.GetResource("OrderManager.DialogWindow.k15", "平仓明细重新查询失败").ToString();
                                DS.Owner = Application.Current.MainWindow;
                                DS.btn_no.Visibility = Visibility.Collapsed;

                                // The message is prefixed with the account's DisplayName when
                                // GetTradingAccount finds it, and with the raw mask otherwise. A
                                // mask with no '-' after its first character gets no prefix.
                                String t_queryAccountMask = accountMask;
                                if (t_queryAccountMask != "")
                                {
                                    int idx = t_queryAccountMask.IndexOf('-');
                                    if (idx > 0)
                                    {
                                        String brokerID = t_queryAccountMask.Substring(0, idx);
                                        String account = t_queryAccountMask.Substring(idx + 1);
                                        var acct = GetTradingAccount(t_queryAccountMask);
                                        if (acct == null)
                                        {
                                            DS.txtBlock1.Text = t_queryAccountMask + " " + DS.txtBlock1.Text;
                                        }
                                        else
                                        {
                                            DS.txtBlock1.Text = acct.DisplayName + " " + DS.txtBlock1.Text;
                                        }
                                    }
                                }
                                // ShowDialog blocks the UI thread until the single OK button
                                // closes the dialog, because btn_no is hidden above.
                                DS.ShowDialog();
                            }));
                        }
                    }
                    else if (count == -300)
                    {
                        // -300 follows the same flow as -200: publish, clear the flag, and show a
                        // dialog only if the flag was set, but with the k16 message resource.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.PublishEvent, accountMask, "QueryClosedPositionData_OK");
                        if (list_showLoading_closedPosition.Contains(accountMask))
                        {
                            list_showLoading_closedPosition.Remove(accountMask);

                            Application.Current.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                DialogWindow DS = new DialogWindow(false);
                                DS.txtBlock1.Text = I4Framework.Func.GetResource("OrderManager.DialogWindow.k16", "未支援当日平仓查询").ToString();
                                DS.Owner = Application.Current.MainWindow;
                                DS.btn_no.Visibility = Visibility.Collapsed;


                                String t_queryAccountMask = accountMask;
                                if (t_queryAccountMask != "")
                                {
                                    int idx = t_queryAccountMask.IndexOf('-');
                                    if (idx > 0)
                                    {
                                        String brokerID = t_queryAccountMask.Substring(0, idx);
                                        String account = t_queryAccountMask.Substring(idx + 1);
                                        var acct = GetTradingAccount(t_queryAccountMask);
                                        if (acct == null)
                                        {
                                            DS.txtBlock1.Text = t_queryAccountMask + " " + DS.txtBlock1.Text;
                                        }
                                        else
                                        {
                                            DS.txtBlock1.Text = acct.DisplayName + " " + DS.txtBlock1.Text;
                                        }
                                    }
                                }

                                DS.ShowDialog();
                            }));
                        }
                    }

                    // Negative counts skip this loop, so the error statuses store no rows.
                    for (int i = 0; i < count; i++)
                    {
                        // An exception on one row is swallowed, and that row is left out of the
                        // details and of the summary built afterwards.
                        try
                        {
                            ADIFutureClosedPosition _closedPos = new ADIFutureClosedPosition();
                            _tradeApi.GetAccountData(type, i, accountMask, _closedPos);

                            String _Account = _closedPos.Account;
                            String _AccountName = _closedPos.AccountName;
                            String _BrokerID = _closedPos.BrokerID;
                            String _BrokerName = _closedPos.BrokerName;

                            // Money fields arrive as scaled integers and are divided by
                            // 10000000000. For example, 12345000000000 becomes 1234.5.
                            // long.MinValue is passed through unscaled, so that value keeps its
                            // meaning after conversion.
                            decimal _CloseProfitByDate = _closedPos.CloseProfitByDate == long.MinValue ? long.MinValue : _closedPos.CloseProfitByDate / (decimal)10000000000;
                            decimal _CloseProfitByTrade = _closedPos.CloseProfitByTrade == long.MinValue ? long.MinValue : _closedPos.CloseProfitByTrade / (decimal)10000000000;
                            decimal _Fee = _closedPos.Fee == long.MinValue ? long.MinValue : _closedPos.Fee / (decimal)10000000000;
                            String _OrderID = _closedPos.OrderID;
                            String _OrgOrderID = _closedPos.OrgOrderID;
                            Int32 _Side = _closedPos.Side;
                            String _Symbol = _closedPos.Symbol;
                            decimal _Tax = _closedPos.Tax == long.MinValue ? long.MinValue : _closedPos.Tax / (decimal)10000000000;
                            // TradingDay is turned into text and reformatted below only when it
                            // has at least eight characters.
                            String _TransactDate = _closedPos.TradingDay.ToString();

                            String setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(_Symbol).SetPRIADJ;

                            String _Exch = _closedPos.Exchange;
                            int _CloseVolume = _closedPos.CloseQuantity;
                            String _CloseVolume2 = _closedPos.CloseQuantity.ToString("N");

                            String _OpenDate = _closedPos.OpenDate.ToString();
                            // A positive OpenDate of eight or more digits becomes yyyy/MM/dd. Zero
                            // or a negative value gives an empty string.
                            if (_closedPos.OpenDate > 0)
                            {
                                try
                                {
                                    if (_OpenDate.Length >= 8)
                                    {
                                        _OpenDate = _OpenDate.Substring(0, 4) + "/" + _OpenDate.Substring(4, 2) + "/" + _OpenDate.Substring(6, 2);
                                    }
                                }
                                catch (Exception)
                                {
                                    _OpenDate = "";
                                }
                            }
                            else
                            {
                                _OpenDate = "";
                            }

                            if (_TransactDate.Length >= 8)
                            {
                                _TransactDate = _TransactDate.Substring(0, 4) + "/" + _TransactDate.Substring(4, 2) + "/" + _TransactDate.Substring(6, 2);
                            }

                            // The index is built from the local clock at processing time plus "
                            // 1", not from any field of the row.
                            String _Index = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
                            Int64 _OpenPrice = _closedPos.OpenPrice;
                            Int64 _ClosePrice = _closedPos.ClosePrice;

                            // Prices go through TCoreConvertToDisplay with -2 and money amounts
                            // with -3. Each display string is built from the symbol of the row.
                            ClosedPositionData t_Data = new ClosedPositionData
                            {
                                Account = _Account,
                                AccountName = _AccountName,
                                BrokerID = _BrokerID,
                                BrokerName = _BrokerName,
                                ClosePrice = _ClosePrice,
                                ClosePriceString = TCoreConvertToDisplay(_Symbol, _ClosePrice, -2),
                                CloseProfitByDate = _CloseProfitByDate,
                                CloseProfitByDateString = TCoreConvertToDisplay(_Symbol, _CloseProfitByDate, -3),
                                CloseProfitByTrade = _CloseProfitByTrade,
                                CloseProfitByTradeString = TCoreConvertToDisplay(_Symbol, _CloseProfitByTrade, -3),
                                CloseVolume = _CloseVolume,
                                Fee = _Fee,
                                FeeString = TCoreConvertToDisplay(_Symbol, _Fee, -3),
                                OpenPrice = _OpenPrice,
                                OpenPriceString = TCoreConvertToDisplay(_Symbol, _OpenPrice, -2),
                                OrderID = _OrderID,
                                OrgOrderID = _OrgOrderID,
                                Side = _Side,
                                Symbol = _Symbol,
                                Tax = _Tax,
                                TaxString = TCoreConvertToDisplay(_Symbol, _Tax, -3),
                                OpenDate = _OpenDate,
                                TransactDate = _TransactDate,
                                Index = _Index + " 1",
                                SetPRIADJ = setPRIADJ,
                                Exchange = _Exch
                            };

                            //處理買賣方向與淨倉多空

                            if (_Side == 1)//買
                            {
                                // A side of 1 puts the whole closed volume in LongLots, takes the
                                // long average from the close price and the short average from the
                                // open price. Any other side value is handled as the opposite
                                // case.
                                t_Data.LongLots = t_Data.CloseVolume;
                                t_Data.ShortLots = 0;
                                t_Data.LongAvgPrice = _closedPos.ClosePrice;
                                t_Data.ShortAvgPrice = _closedPos.OpenPrice;
                            }
                            else
                            {
                                t_Data.LongLots = 0;
                                t_Data.ShortLots = t_Data.CloseVolume;
                                t_Data.LongAvgPrice = _closedPos.OpenPrice;
                                t_Data.ShortAvgPrice = _closedPos.ClosePrice;
                            }
                            // The average-price strings are built after the side split, so they
                            // show whichever of the open and close prices each side received.
                            t_Data.LongAvgPriceString = TCoreConvertToDisplay(t_Data.Symbol, t_Data.LongAvgPrice, -2);
                            t_Data.ShortAvgPriceString = TCoreConvertToDisplay(t_Data.Symbol, t_Data.ShortAvgPrice, -2);

                            if (t_Data != null)
                            {
                                // Each row is stored with true as the second argument.
                                StoreClosedPositionData(t_Data, true);
                            }
                        }
                        catch (Exception r)
                        {
                        }
                    }

                    // The summary is rebuilt after every type 12 call with a non-empty mask. That
                    // includes zero and negative counts, when the detail list has just been
                    // cleared.
                    CreateClosedPositionSummary(accountMask);//加總
                    break;

                case 15:
                    // An empty mask ends the method, and any existing lock report list is left
                    // unchanged.
                    if (accountMask == "")
                        return;

                    //要在一次送上來新數據時候清空一次比較好
                    if (_lockReportDatas.ContainsKey(accountMask))
                    {
                        // The list is cleared only when it exists. StoreLockReportData adds each
                        // new row.
                        _lockReportDatas[accountMask].Clear();
                    }

                    // Rows follow the same per-row rules as the exercise report: failures are
                    // swallowed, and the row at index count - 1 carries IsLast.
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            Boolean bLast = false;
                            if (i == count - 1)
                            {
                                bLast = true;
                            }

                            // Lock rows are read into an ADIExerciseStatus object, and their
                            // fields are taken by name with GetItemData.
                            ADIExerciseStatus iADIExerciseStatus = new ADIExerciseStatus();
                            _tradeApi.GetAccountData(type, i, accountMask, iADIExerciseStatus);

                            String ILoginId_LoginID = iADIExerciseStatus.GetItemData("LoginID");
                            String IUserName_UserName = iADIExerciseStatus.GetItemData("UserName");
                            String IUserName_BrokerID = iADIExerciseStatus.GetItemData("BrokerID");
                            String IUserName_BrokerName = iADIExerciseStatus.GetItemData("BrokerName");
                            String IUserName_Account = iADIExerciseStatus.GetItemData("Account");
                            String IUserName_AccountName = iADIExerciseStatus.GetItemData("AccountName");
                            String IUserName_Symbol = iADIExerciseStatus.GetItemData("Symbol");
                            String IUserName_Volume = iADIExerciseStatus.GetItemData("Volume");
                            String IUserName_OrderID = iADIExerciseStatus.GetItemData("OrderID");
                            String IUserName_ActionType = iADIExerciseStatus.GetItemData("ActionType");
                            String IUserName_ExchangeID = iADIExerciseStatus.GetItemData("ExchangeID");
                            String IUserName_ExchangeInstID = iADIExerciseStatus.GetItemData("ExchangeInstID");
                            String IUserName_InsertDate = iADIExerciseStatus.GetItemData("InsertDate");
                            String IUserName_InsertTime = iADIExerciseStatus.GetItemData("InsertTime");
                            String IUserName_UpdateTime = iADIExerciseStatus.GetItemData("UpdateTime");
                            String IUserName_ExecResult = iADIExerciseStatus.GetItemData("ExecResult");
                            String IUserName_StatusMsg = iADIExerciseStatus.GetItemData("StatusMsg");
                            String IUserName_LockStatus = iADIExerciseStatus.GetItemData("LockStatus");

                            String IUserName_InsertDate2 = "";
                            String IUserName_InsertTime2 = "";
                            // Times follow the exercise-report rules: colon-free numbers of up to
                            // six digits become HH:mm:ss, an empty date becomes "-", and a
                            // ten-character date is converted from UTC to local time together with
                            // its time.
                            if (IUserName_InsertTime != "" && IUserName_InsertTime.Length <= 6 && IUserName_InsertTime.IndexOf(':') < 0)
                            {
                                Int32 int_Hms;
                                if (Int32.TryParse(IUserName_InsertTime, out int_Hms))
                                {
                                    IUserName_InsertTime2 = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                }
                            }
                            else
                            {
                                IUserName_InsertTime2 = IUserName_InsertTime;
                            }
                            if (IUserName_InsertDate.Length >= 8)
                            {
                                IUserName_InsertDate2 = IUserName_InsertDate.Substring(0, 4) + "/" + IUserName_InsertDate.Substring(4, 2) +
                                    "/" + IUserName_InsertDate.Substring(6, 2);
                            }
                            else if (IUserName_InsertDate == "")
                            {
                                IUserName_InsertDate2 = "-";
                            }
                            else
                            {
                                IUserName_InsertDate2 = IUserName_InsertDate;
                            }

                            //TCore統一都是UTC應格式化
                            if (IUserName_InsertDate2 != "" && IUserName_InsertDate2 != "-")
                            {
                                try
                                {
                                    if (IUserName_InsertDate2.Length == 10)
                                    {
                                        DateTime dt = DateTime.Parse(IUserName_InsertDate2 + " " + IUserName_InsertTime2);
                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                        DateTime dt2 = dt.ToLocalTime();

                                        IUserName_InsertDate2 = dt2.ToString("yyyy/MM/dd");
                                        IUserName_InsertTime2 = dt2.ToString("HH:mm:ss");
                                    }
                                }
                                catch (Exception c)
                                {
                                    IUserName_InsertTime2 = "";
                                }
                            }
                            else
                            {
                                try
                                {
                                    // When the date is "-", only the time is converted, using
                                    // today's date from DateTime.Parse. The date text stays "-".
                                    IUserName_InsertDate2 = "-";
                                    DateTime dt = DateTime.Parse(IUserName_InsertTime2);
                                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                    DateTime dt2 = dt.ToLocalTime();

                                    IUserName_InsertTime2 = dt2.ToString("HH:mm:ss");
                                }
                                catch (Exception c)
                                {
                                    IUserName_InsertTime2 = "";
                                }
                            }

                            // UpdateTime is expanded the same way, then converted to local time of
                            // day. Unparsable text ends as "".
                            if (IUserName_UpdateTime != "" && IUserName_UpdateTime.Length <= 6 && IUserName_UpdateTime.IndexOf(':') < 0)
                            {
                                Int32 int_Hms;
                                if (Int32.TryParse(IUserName_UpdateTime, out int_Hms))
                                {
                                    IUserName_UpdateTime = String.Format("{0:00}:{1:00}:{2:00}", int_Hms / 10000 % 100, int_Hms / 100 % 100, int_Hms % 100);
                                }
                            }
                            String IUserName_UpdateTime2 = "";
                            if (IUserName_UpdateTime != "")
                            {
                                try
                                {
                                    //TCore統一都是UTC應格式化
                                    DateTime dt = DateTime.Parse(IUserName_UpdateTime);
                                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                    DateTime dt2 = dt.ToLocalTime();

                                    IUserName_UpdateTime2 = dt2.ToString("HH:mm:ss");
                                }
                                catch (Exception c)
                                {
                                    IUserName_UpdateTime2 = "";
                                }
                            }

                            // The record keeps the raw LockStatus and ActionType codes, and only
                            // the times are converted.
                            LockReportData t_Data = new LockReportData
                            {

                                LoginID = ILoginId_LoginID,
                                UserName = IUserName_UserName,
                                Account = IUserName_Account,
                                AccountName = IUserName_AccountName,
                                BrokerID = IUserName_BrokerID,
                                BrokerName = IUserName_BrokerName,
                                Symbol = IUserName_Symbol,
                                Volume = IUserName_Volume,
                                OrderID = IUserName_OrderID,
                                ActionType = IUserName_ActionType,
                                ExchangeID = IUserName_ExchangeID,
                                ExchangeInstID = IUserName_ExchangeInstID,

                                InsertDate = IUserName_InsertDate2,
                                InsertTime = IUserName_InsertTime2,
                                UpdateTime = IUserName_UpdateTime2,

                                ExecResult = IUserName_ExecResult,
                                StatusMsg = IUserName_StatusMsg,
                                LockStatus = IUserName_LockStatus
                            };
                            t_Data.IsLast = bLast;

                            if (t_Data != null)
                            {
                                // The row is stored in the account's lock report list and then fed
                                // to _orderWorkSet under its channel key.
                                StoreLockReportData(t_Data);

                                LockReportDataWorkSetDataContext lockReportData = new LockReportDataWorkSetDataContext
                                {
                                    Key = t_Data.ToChannelKey(),
                                    Value = t_Data,
                                };
                                _orderWorkSet.Feed(lockReportData);
                            }
                        }
                        catch (Exception r)
                        {

                        }

                    }
                    break;
            }
        }
        #endregion
    }
}
