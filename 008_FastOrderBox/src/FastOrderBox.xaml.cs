/*
 * Drains queued account-update notifications and folds each one into the control's account,
 * position and margin state, then refreshes the account combo box and the position display on the
 * UI thread. Each queued entry carries a data type, an account mask and an item count; the count
 * drives a loop that fetches one COM record per index through TradeAPI.GetAccountData. Account
 * entries rebuild accountMap, reset the per-account quantity maps and resync TestAccCom. Both
 * position kinds write into the same per-account dictionary in positionbyAccount, each pruning
 * only its own symbol family. Margin entries update dic__marginData. Any entry that touches the
 * selected account also copies figures into SelectedAccount.
 */
#pragma warning disable CS1591
#pragma warning disable IDE0051 // 已移除未使用的私人成員

using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using I4Framework;
using I4Framework.Define;
using System.Linq;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// 目前再處理帳務資訊是非同步的而不是即時的 所以要把新資訊放到queue中
        /// </summary>
        public void DequeueOnAccountUpdate()
        {
            // One try wraps the whole drain, so an exception ends this call: the entry being
            // handled is already dequeued and is lost, while later entries stay queued until the
            // next call.
            try
            {
                // The loop runs until the queue is empty, so one call can process many entries of
                // mixed types in arrival order; each branch below reads only the three fields it
                // needs from the entry.
                while (onAccountUpdateQueue.TryDequeue(out var parm))
                {
                    int dataType = parm.dataType;
                    string accMask = parm.accMask;
                    int itemCount = parm.itemCount;

                    # region ===ACCOUNT_DATA_TYPE_ACCOUNT===
                    // Account list refresh: itemCount is the number of account rows to fetch, and
                    // no account mask is needed for this type (an empty string is passed below).
                    if (dataType == (int)TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT)
                    {

                        Func.SystemLogger(LogStatus.SysInfo, this, $".............ACCOUNT_DATA_TYPE_ACCOUNT itemCount={ itemCount } AcctMask={ accMask }");

                        // The map is emptied before refilling, so accounts missing from this
                        // update vanish from accountMap; a null accountMap skips the clear.
                        if (accountMap != null)
                        {
                            lock (accountMap)
                            {
                                accountMap.Clear();
                            }
                        }


                        // Collects the accepted accounts for the UI lambda below, which runs later
                        // on the dispatcher and reads this list rather than accountMap for the
                        // combo contents.
                        List<AccountData> accountlist = new List<AccountData>();
                        for (int i = 0; i < itemCount; i++)
                        {
                            // Each row gets a fresh COM object created from its CLSID;
                            // GetAccountData fills it in place for index i.
                            TCTradeWrapperAPILib.ADIAccount ac; ac = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("758B63D4-D8C9-492B-AB2B-A1014AAC1FA3"))) as TCTradeWrapperAPILib.ADIAccount;
                            int err = TradeAPI.GetAccountData(dataType, i, "", ac);
                            // Only rows where the call returned 1 and the record's Status is 2 are
                            // kept; all other rows are dropped without logging.
                            if (err == 1 && ac.Status == 2)
                            {
                                AccountData accountData = new AccountData
                                              (
                                                  ac.Account,
                                                  ac.AccountName,
                                                  ac.BrokerID,
                                                  ac.BrokerName,
                                                  ac.AccountType,
                                                  ac.OrderExchange
                                              );
                                // accountMap is keyed "BrokerID-Account", the same string used as
                                // the combo item Tag and as the account mask for positions, so
                                // these three must stay in the same format.
                                accountMap[ac.BrokerID + "-" + ac.Account] = accountData;
                                accountlist.Add(accountData);
                                // The quantity maps use the opposite order, "Account,BrokerID" as
                                // a prefix; ToList takes a snapshot of the keys so entries can be
                                // removed while looping. Every key for this account is dropped
                                // from all four maps, resetting the buy, sell and matched totals.
                                foreach (string key in mapBuyQty.Keys.ToList())
                                {
                                    if (key.StartsWith(ac.Account + "," + ac.BrokerID))
                                    {
                                        mapBuyQty.Remove(key);
                                    }
                                }
                                foreach (string key in mapSellQty.Keys.ToList())
                                {
                                    if (key.StartsWith(ac.Account + "," + ac.BrokerID))
                                    {
                                        mapSellQty.Remove(key);
                                    }
                                }
                                foreach (string key in mapBuyMatchQty.Keys.ToList())
                                {
                                    if (key.StartsWith(ac.Account + "," + ac.BrokerID))
                                    {
                                        mapBuyMatchQty.Remove(key);
                                    }
                                }
                                foreach (string key in mapSellMatchQty.Keys.ToList())
                                {
                                    if (key.StartsWith(ac.Account + "," + ac.BrokerID))
                                    {
                                        mapSellMatchQty.Remove(key);
                                    }
                                }
                            }
                        }
                        // The combo box belongs to the UI thread, so its update is posted at
                        // ContextIdle priority and runs after this method has moved on; exceptions
                        // inside are logged by the lambda's own catch.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                        {
                            try
                            {
                                // Two parallel lists, keys and display texts, share index i; they
                                // are trimmed in step below so that, at the end, they hold only
                                // accounts that still need a new combo item.
                                List<string> account_brokerid_display_lst = new List<string>();
                                List<string> display_lst = new List<string>();
                                for (int i = 0; i < accountlist.Count; i++)
                                {
                                    account_brokerid_display_lst.Add(accountlist[i].BrokerID + "-" + accountlist[i].Account);
                                    display_lst.Add(accountlist[i].AccountDisplay);
                                }

                                // Items to drop are gathered first and removed after the loop,
                                // because removing from Items while enumerating it would throw.
                                List<ComboBoxItem> removeCbbItemList = new List<ComboBoxItem>();
                                foreach (ComboBoxItem cbbItem in this.TestAccCom.Items)
                                {
                                    if (cbbItem != null)
                                    {
                                        // An item whose Tag is no longer in the fresh list is
                                        // stale; if it is the selected account, SelectedAccount's
                                        // data is cleared first so the display stops showing a
                                        // vanished account.
                                        if (!account_brokerid_display_lst.Contains(cbbItem.Tag.ToString()))
                                        {
                                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == cbbItem.Tag.ToString())
                                            {
                                                SelectedAccount.AccountDataClear();
                                            }
                                            removeCbbItemList.Add(cbbItem);
                                        }
                                        else
                                        {
                                            // An item that is still valid stays in place, and its
                                            // key and text are taken out of the to-add lists so it
                                            // is not added twice.
                                            account_brokerid_display_lst.Remove(cbbItem.Tag.ToString());
                                            display_lst.Remove(cbbItem.Content.ToString());
                                        }
                                    }
                                }
                                foreach (ComboBoxItem cbbItem in removeCbbItemList)
                                {
                                    this.TestAccCom.Items.Remove(cbbItem);
                                }
                                // Whatever remains in the lists is new, for example fresh accounts
                                // "B1-A1" and "B2-A2" with only "B1-A1" already present leaves one
                                // item, "B2-A2", to add.
                                for (int i = 0; i < account_brokerid_display_lst.Count; i++)
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Content = display_lst[i];
                                    item.Tag = account_brokerid_display_lst[i];

                                    this.TestAccCom.Items.Add(item);
                                }
                                // Only on the first refresh is the saved m_account_brokerid used
                                // to restore a selection; the flag is cleared at the end of this
                                // lambda.
                                if (bFirst_ComboboxSelectedChanged)
                                {
                                    for (int i = 0; i < TestAccCom.Items.Count; i++)
                                    {
                                        ComboBoxItem item = (ComboBoxItem)TestAccCom.Items[i];
                                        if (m_account_brokerid == item.Tag.ToString())
                                        {
                                            TestAccCom.SelectedIndex = i;
                                            break;
                                        }
                                    }
                                }
                                // If SelectedAccount has no display text, for instance after it
                                // was cleared above, the selection is reset so the fallback below
                                // can pick an account.
                                if (SelectedAccount.AccountDisplay == "")
                                {
                                    try
                                    {
                                        TestAccCom.SelectedIndex = -1;
                                    }
                                    catch (Exception e)
                                    {
                                        Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
                                    }

                                }
                                // Fallback selection: picks the first account whose AccountType
                                // contains the second dot-separated part of strSymbol, e.g.
                                // strSymbol "A.B.C" gives "B", which matches an AccountType such
                                // as "AB".
                                if (TestAccCom.SelectedIndex < 0)
                                {
                                    for (int i = 0; i < TestAccCom.Items.Count; i++)
                                    {
                                        ComboBoxItem item = (ComboBoxItem)TestAccCom.Items[i];
                                        string accList = "";
                                        string symbol = "";
                                        if (item.Tag.ToString() != "")
                                        {
                                            // Every remaining item's Tag was added to accountMap
                                            // in this refresh, since stale items were removed
                                            // above.
                                            accList = accountMap[item.Tag.ToString()].AccountType;
                                        }
                                        if (strSymbol != "")
                                        {
                                            // Split('.')[1] needs at least one dot in strSymbol;
                                            // without one it throws, the catch below logs it and
                                            // bFirst_ComboboxSelectedChanged is not cleared.
                                            symbol = strSymbol.Split('.')[1];
                                        }
                                        // An empty symbol never matches, so with no current symbol
                                        // no account is selected automatically.
                                        if (accList.Contains(symbol) && symbol != "")
                                        {
                                            TestAccCom.SelectedIndex = i;
                                            break;
                                        }
                                    }
                                }
                                // Runs only if nothing above threw, so the saved-selection restore
                                // is retried on the next account refresh after a failure.
                                bFirst_ComboboxSelectedChanged = false;
                            }
                            catch (Exception e)
                            {
                                // Errors in the UI update are logged here and do not reach the
                                // outer catch, which has already returned by the time this runs.
                                Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                    }
                    # endregion ===ACCOUNT_DATA_TYPE_ACCOUNT===

                    # region ===ACCOUNT_DATA_TYPE_POSITION===
                    else if (dataType == (int)TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION)
                    {

                        // Records every symbol seen in this update; after the loop, any previously
                        // stored non-F2/O2 symbol missing here is treated as closed and removed.
                        ObservableCollection<string> symbolList = new ObservableCollection<string>();

                        // One dictionary per account mask, keyed by symbol, is shared with the
                        // symbol-position branch, so each branch touches only its own symbol
                        // family when pruning.
                        Dictionary<string, PositionShow> itemDic = null;
                        if (!positionbyAccount.ContainsKey(accMask))
                        {
                            itemDic = new Dictionary<string, PositionShow>();
                            positionbyAccount[accMask] = itemDic;
                        }
                        else
                        {
                            itemDic = positionbyAccount[accMask];
                        }

                        // itemCount is the number of position rows for accMask; with an empty mask
                        // no rows are fetched, and pruning below then removes every stored
                        // non-F2/O2 symbol for the "" key.
                        for (int i = 0; i < itemCount; i++)
                        {
                            if (accMask != "")
                            {
                                TCTradeWrapperAPILib.ADIPosition position; position = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("D5F1627F-0150-45C4-86EB-6FAAC952775C"))) as TCTradeWrapperAPILib.ADIPosition;
                                int err = TradeAPI.GetAccountData(dataType, i, accMask, position);
                                if (err == 1)
                                {
                                    // Rows with zero net, long and short quantity are skipped, so
                                    // they are neither updated nor added to symbolList and get
                                    // pruned below.
                                    if (position.Quantity != 0 || position.SumLongQty != 0 || position.SumShortQty != 0)
                                    {

                                        #region === String to Decimal ===

                                        // Profit figures arrive as strings from GetItemData;
                                        // TryParse always writes its out value (0 when parsing
                                        // fails), and the bool results decide below whether a
                                        // field is updated.
                                        decimal FloatProfitByTrade = long.MinValue;
                                        decimal LongFloatProfitByTrade = long.MinValue;
                                        decimal ShortFloatProfitByTrade = long.MinValue;

                                        decimal FloatProfitByDate = long.MinValue;
                                        decimal LongFloatProfitByDate = long.MinValue;
                                        decimal ShortFloatProfitByDate = long.MinValue;

                                        decimal TodayProfit = long.MinValue;


                                        bool isFloatProfitByTrade = decimal.TryParse(position.GetItemData("FloatProfitByTrade"), out FloatProfitByTrade);
                                        bool isLongFloatProfitByTrade = decimal.TryParse(position.GetItemData("LongFloatProfitByTrade"), out LongFloatProfitByTrade);
                                        bool isShortFloatProfitByTrade = decimal.TryParse(position.GetItemData("ShortFloatProfitByTrade"), out ShortFloatProfitByTrade);

                                        bool isFloatProfitByDate = decimal.TryParse(position.GetItemData("FloatProfitByDate"), out FloatProfitByDate);
                                        bool isLongFloatProfitByDate = decimal.TryParse(position.GetItemData("LongFloatProfitByDate"), out LongFloatProfitByDate);
                                        bool isShortFloatProfitByDate = decimal.TryParse(position.GetItemData("ShortFloatProfitByDate"), out ShortFloatProfitByDate);

                                        bool isTodayProfit = decimal.TryParse(position.GetItemData("TodayProfit"), out TodayProfit);
                                        // The CloseProfitByDate fallback applies only when the
                                        // TodayProfit string parsed to exactly long.MinValue; its
                                        // parse result replaces isTodayProfit, so that second
                                        // parse decides whether TodayProfit is written.
                                        if (TodayProfit == long.MinValue)
                                        {
                                            isTodayProfit = decimal.TryParse(position.GetItemData("CloseProfitByDate"), out TodayProfit);
                                        }


                                        #endregion === Decimal ===

                                        // An existing PositionShow for the symbol is reused and
                                        // updated in place, so fields not overwritten below keep
                                        // their earlier values.
                                        PositionShow itemTest = null;
                                        if (itemDic.ContainsKey(position.Symbol))
                                        {
                                            itemTest = itemDic[position.Symbol];
                                        }
                                        else
                                        {
                                            itemTest = new PositionShow();
                                            itemDic[position.Symbol] = itemTest;
                                        }

                                        // set value

                                        itemTest.Account = position.Account;
                                        itemTest.Symbol = position.Symbol;
                                        itemTest.Side = position.Side;
                                        itemTest.Qty = position.Quantity;

                                        // Prices arrive as integers scaled by 10^10: a raw
                                        // AvgPrice of 15000000000 becomes 1.5; these three are
                                        // scaled with no sentinel check.
                                        itemTest.AvgPrice = (decimal)position.AvgPrice / 10000000000m;
                                        itemTest.BuyAvgPrice = (decimal)position.LongAvgPrice / 10000000000m;
                                        itemTest.SellAvgPrice = (decimal)position.ShortAvgPrice / 10000000000m;
                                        // The _Long fields keep the raw scaled integer, with the
                                        // long.MinValue sentinel mapped to 0, e.g. raw 15000000000
                                        // is stored as is.
                                        itemTest.BuyAvgPrice_Long = position.LongAvgPrice != long.MinValue ? position.LongAvgPrice : 0;


                                        itemTest.SellAvgPrice_Long = position.ShortAvgPrice != long.MinValue ? position.ShortAvgPrice : 0;

                                        // Short quantity is stored as a negative number
                                        // (SumShortQty 3 gives -3) while long quantity stays
                                        // positive; long.MinValue passes through unchanged as the
                                        // "no value" marker.
                                        itemTest.ShortQty = (decimal)position.SumShortQty == long.MinValue ? long.MinValue : (decimal)position.SumShortQty * -1;
                                        itemTest.LongQty = (decimal)position.SumLongQty == long.MinValue ? long.MinValue : (decimal)position.SumLongQty;

                                        // Unlike AvgPrice above, these keep long.MinValue as a
                                        // marker instead of scaling it, so display code can test
                                        // for it.
                                        itemTest.ShortAvgPrice = (decimal)position.ShortAvgPrice == long.MinValue ? long.MinValue : (decimal)position.ShortAvgPrice / 10000000000m;
                                        itemTest.LongAvgPrice = (decimal)position.LongAvgPrice == long.MinValue ? long.MinValue : (decimal)position.LongAvgPrice / 10000000000m;

                                        // A profit field is overwritten only when its string
                                        // parsed and the value is not long.MinValue; otherwise the
                                        // previous value stays. The value is scaled by 10^10, so
                                        // "25000000000" becomes 2.5.
                                        if (FloatProfitByTrade != long.MinValue & isFloatProfitByTrade)
                                        {
                                            itemTest.FloatProfitByTrade = FloatProfitByTrade == long.MinValue ? long.MinValue : FloatProfitByTrade / 10000000000m;
                                        }
                                        if (LongFloatProfitByTrade != long.MinValue & isLongFloatProfitByTrade)
                                        {
                                            itemTest.LongFloatProfitByTrade = LongFloatProfitByTrade == long.MinValue ? long.MinValue : LongFloatProfitByTrade / 10000000000m;
                                        }
                                        if (ShortFloatProfitByTrade != long.MinValue & isShortFloatProfitByTrade)
                                        {
                                            itemTest.ShortFloatProfitByTrade = ShortFloatProfitByTrade == long.MinValue ? long.MinValue : ShortFloatProfitByTrade / 10000000000m;
                                        }
                                        if (FloatProfitByDate != long.MinValue & isFloatProfitByDate)
                                        {
                                            itemTest.FloatProfitByDate = FloatProfitByDate == long.MinValue ? long.MinValue : FloatProfitByDate / 10000000000m;
                                        }
                                        if (LongFloatProfitByDate != long.MinValue & isLongFloatProfitByDate)
                                        {
                                            itemTest.LongFloatProfitByDate = LongFloatProfitByDate == long.MinValue ? long.MinValue : LongFloatProfitByDate / 10000000000m;
                                        }
                                        if (ShortFloatProfitByDate != long.MinValue & isShortFloatProfitByDate)
                                        {
                                            itemTest.ShortFloatProfitByDate = ShortFloatProfitByDate == long.MinValue ? long.MinValue : ShortFloatProfitByDate / 10000000000m;
                                        }
                                        if (TodayProfit != long.MinValue & isTodayProfit)
                                        {
                                            itemTest.TodayProfit = TodayProfit == long.MinValue ? long.MinValue : TodayProfit / 10000000000m;
                                        }
                                        positionbyAccount[accMask] = itemDic;
                                        symbolList.Add(position.Symbol);
                                    }
                                }
                            }
                        }

                        // remove thse position had been delete
                        foreach (PositionShow item in itemDic.Values.ToList())
                        {
                            // Pruning covers only symbols without "F2" or "O2"; those belong to
                            // the symbol-position branch and survive this pass even when absent
                            // from symbolList.
                            if (!item.Symbol.Contains("F2") && !item.Symbol.Contains("O2"))
                            {
                                if (!symbolList.Contains(item.Symbol))
                                {
                                    lock (positionbyAccount)
                                    {
                                        positionbyAccount[accMask].Remove(item.Symbol);
                                    }
                                }
                            }
                        }



                        // SelectedAccount is refreshed only when this update's mask is the
                        // selected account's "BrokerID-Account" key; itemDic and
                        // positionbyAccount[accMask] are the same dictionary here.
                        if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == accMask)
                        {
                            // strSymbol is the symbol whose figures are shown; if it has no
                            // position row after pruning, the else branch resets the shown figures
                            // to zero and the long.MinValue marker.
                            if (positionbyAccount[accMask].ContainsKey(strSymbol))
                            {
                                SelectedAccount.ShortAvgPrice = itemDic[strSymbol].ShortAvgPrice;
                                SelectedAccount.LongAvgPrice = itemDic[strSymbol].LongAvgPrice;

                                SelectedAccount.ShortQty = itemDic[strSymbol].ShortQty;
                                SelectedAccount.LongQty = itemDic[strSymbol].LongQty;

                                SelectedAccount.LongFloatProfitByTrade = itemDic[strSymbol].LongFloatProfitByTrade;
                                SelectedAccount.ShortFloatProfitByTrade = itemDic[strSymbol].ShortFloatProfitByTrade;
                                SelectedAccount.FloatProfitByTrade = itemDic[strSymbol].FloatProfitByTrade;

                                SelectedAccount.LongFloatProfitByDate = itemDic[strSymbol].LongFloatProfitByDate;
                                SelectedAccount.ShortFloatProfitByDate = itemDic[strSymbol].ShortFloatProfitByDate;
                                SelectedAccount.FloatProfitByDate = itemDic[strSymbol].FloatProfitByDate;

                                SelectedAccount.TodayProfit = itemDic[strSymbol].TodayProfit;


                                // SumQty and SumAvgPrice come from whichever side is open: LongQty
                                // 0 with ShortQty -2 gives SumQty -2 and the short average price.
                                // When both sides are open, neither branch runs and the previous
                                // sums are kept.
                                if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = 0;
                                    SelectedAccount.SumAvgPrice = long.MinValue;
                                }
                                else if (SelectedAccount.LongQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                                }
                                else if (SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.LongQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                                }

                                // checkVisible(true) runs on the UI thread at ContextIdle, after
                                // the SelectedAccount values above are set, so it sees the new
                                // figures.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        checkVisible(true);
                                    }
                                    catch (Exception e)
                                    {
                                        Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
                                    }
                                }));

                            }
                            else
                            {
                                // No position for the shown symbol: quantities go to 0 and prices
                                // and profits to long.MinValue, the same "no value" marker used
                                // above, before checkVisible(false) is posted.
                                SelectedAccount.LongQty = 0;
                                SelectedAccount.ShortQty = 0;
                                SelectedAccount.LongAvgPrice = long.MinValue;
                                SelectedAccount.ShortAvgPrice = long.MinValue;
                                SelectedAccount.SumQty = 0;
                                SelectedAccount.SumAvgPrice = long.MinValue;

                                SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                                SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                                SelectedAccount.FloatProfitByTrade = long.MinValue;

                                SelectedAccount.LongFloatProfitByDate = long.MinValue;
                                SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                                SelectedAccount.FloatProfitByDate = long.MinValue;

                                SelectedAccount.TodayProfit = long.MinValue;


                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        checkVisible(false);
                                    }
                                    catch (Exception e)
                                    {
                                        Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                    #endregion ===ACCOUNT_DATA_TYPE_POSITION===

                    #region ===ACCOUNT_DATA_TYPE_SYMBOL_POSITION===
                    else if (dataType == (int)TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_SYMBOL_POSITION)
                    {

                        // Same flow as the position branch, but this branch handles only symbols
                        // containing "F2" or "O2" and writes into the same per-account dictionary.
                        ObservableCollection<string> symbolList = new ObservableCollection<string>();

                        Dictionary<string, PositionShow> itemDic = null;
                        if (!positionbyAccount.ContainsKey(accMask))
                        {
                            itemDic = new Dictionary<string, PositionShow>();
                            positionbyAccount[accMask] = itemDic;
                        }
                        else
                        {
                            itemDic = positionbyAccount[accMask];
                        }

                        // As above, rows are fetched only for a non-empty mask; each fetched row
                        // must return 1 and have a nonzero quantity before the symbol filter
                        // applies.
                        for (int i = 0; i < itemCount; i++)
                        {
                            if (accMask != "")
                            {
                                TCTradeWrapperAPILib.ADIPosition position; position = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("D5F1627F-0150-45C4-86EB-6FAAC952775C"))) as TCTradeWrapperAPILib.ADIPosition;
                                int err = TradeAPI.GetAccountData(dataType, i, accMask, position);
                                if (err == 1)
                                {
                                    if (position.Quantity != 0 || position.SumLongQty != 0 || position.SumShortQty != 0)
                                    {
                                        // Rows for other symbols are skipped without being
                                        // recorded, so this branch never updates or prunes entries
                                        // owned by the position branch.
                                        if (position.Symbol.Contains("F2") || position.Symbol.Contains("O2"))
                                        {
                                            #region === String to Decimal ===

                                            decimal FloatProfitByTrade = long.MinValue;
                                            decimal LongFloatProfitByTrade = long.MinValue;
                                            decimal ShortFloatProfitByTrade = long.MinValue;

                                            decimal FloatProfitByDate = long.MinValue;
                                            decimal LongFloatProfitByDate = long.MinValue;
                                            decimal ShortFloatProfitByDate = long.MinValue;

                                            decimal TodayProfit = long.MinValue;


                                            bool isFloatProfitByTrade = decimal.TryParse(position.GetItemData("FloatProfitByTrade"), out FloatProfitByTrade);
                                            bool isLongFloatProfitByTrade = decimal.TryParse(position.GetItemData("LongFloatProfitByTrade"), out LongFloatProfitByTrade);
                                            bool isShortFloatProfitByTrade = decimal.TryParse(position.GetItemData("ShortFloatProfitByTrade"), out ShortFloatProfitByTrade);

                                            bool isFloatProfitByDate = decimal.TryParse(position.GetItemData("FloatProfitByDate"), out FloatProfitByDate);
                                            bool isLongFloatProfitByDate = decimal.TryParse(position.GetItemData("LongFloatProfitByDate"), out LongFloatProfitByDate);
                                            bool isShortFloatProfitByDate = decimal.TryParse(position.GetItemData("ShortFloatProfitByDate"), out ShortFloatProfitByDate);

                                            // Here the fallback parse's success flag is discarded,
                                            // so isTodayProfit still reflects the TodayProfit
                                            // parse when deciding whether to write TodayProfit.
                                            bool isTodayProfit = decimal.TryParse(position.GetItemData("TodayProfit"), out TodayProfit);
                                            if (TodayProfit == long.MinValue)
                                            {
                                                decimal.TryParse(position.GetItemData("CloseProfitByDate"), out TodayProfit);
                                            }


                                            #endregion === Decimal ===

                                            PositionShow itemTest = null;
                                            if (itemDic.ContainsKey(position.Symbol))
                                            {
                                                itemTest = itemDic[position.Symbol];
                                            }
                                            else
                                            {
                                                itemTest = new PositionShow();
                                                itemDic[position.Symbol] = itemTest;
                                            }

                                            // set value

                                            itemTest.Account = position.Account;
                                            itemTest.Symbol = position.Symbol;
                                            itemTest.Side = position.Side;
                                            itemTest.Qty = position.Quantity;

                                            itemTest.AvgPrice = (decimal)position.AvgPrice / 10000000000m;
                                            itemTest.BuyAvgPrice = (decimal)position.LongAvgPrice / 10000000000m;
                                            itemTest.SellAvgPrice = (decimal)position.ShortAvgPrice / 10000000000m;
                                            // This branch maps any non-positive raw price, not
                                            // only long.MinValue, to 0 in the _Long fields.
                                            itemTest.BuyAvgPrice_Long = position.LongAvgPrice > 0 ? position.LongAvgPrice : 0;
                                            itemTest.SellAvgPrice_Long = position.ShortAvgPrice > 0 ? position.ShortAvgPrice : 0;

                                            // Same sign and marker rules as the position branch:
                                            // short quantities negated and long.MinValue passed
                                            // through.
                                            itemTest.ShortQty = (decimal)position.SumShortQty == long.MinValue ? long.MinValue : (decimal)position.SumShortQty * -1;
                                            itemTest.LongQty = (decimal)position.SumLongQty == long.MinValue ? long.MinValue : (decimal)position.SumLongQty;

                                            itemTest.ShortAvgPrice = (decimal)position.ShortAvgPrice == long.MinValue ? long.MinValue : (decimal)position.ShortAvgPrice / 10000000000m;
                                            itemTest.LongAvgPrice = (decimal)position.LongAvgPrice == long.MinValue ? long.MinValue : (decimal)position.LongAvgPrice / 10000000000m;

                                            // Profit fields follow the same rule: written, scaled
                                            // by 10^10, only when parsing succeeded and the value
                                            // is not long.MinValue.
                                            if (FloatProfitByTrade != long.MinValue & isFloatProfitByTrade)
                                            {
                                                itemTest.FloatProfitByTrade = FloatProfitByTrade == long.MinValue ? long.MinValue : FloatProfitByTrade / 10000000000m;
                                            }
                                            if (LongFloatProfitByTrade != long.MinValue & isLongFloatProfitByTrade)
                                            {
                                                itemTest.LongFloatProfitByTrade = LongFloatProfitByTrade == long.MinValue ? long.MinValue : LongFloatProfitByTrade / 10000000000m;
                                            }
                                            if (ShortFloatProfitByTrade != long.MinValue & isShortFloatProfitByTrade)
                                            {
                                                itemTest.ShortFloatProfitByTrade = ShortFloatProfitByTrade == long.MinValue ? long.MinValue : ShortFloatProfitByTrade / 10000000000m;
                                            }
                                            if (FloatProfitByDate != long.MinValue & isFloatProfitByDate)
                                            {
                                                itemTest.FloatProfitByDate = FloatProfitByDate == long.MinValue ? long.MinValue : FloatProfitByDate / 10000000000m;
                                            }
                                            if (LongFloatProfitByDate != long.MinValue & isLongFloatProfitByDate)
                                            {
                                                itemTest.LongFloatProfitByDate = LongFloatProfitByDate == long.MinValue ? long.MinValue : LongFloatProfitByDate / 10000000000m;
                                            }
                                            if (ShortFloatProfitByDate != long.MinValue & isShortFloatProfitByDate)
                                            {
                                                itemTest.ShortFloatProfitByDate = ShortFloatProfitByDate == long.MinValue ? long.MinValue : ShortFloatProfitByDate / 10000000000m;
                                            }
                                            if (TodayProfit != long.MinValue & isTodayProfit)
                                            {
                                                itemTest.TodayProfit = TodayProfit == long.MinValue ? long.MinValue : TodayProfit / 10000000000m;
                                            }

                                            positionbyAccount[accMask] = itemDic;

                                            symbolList.Add(position.Symbol);
                                        }
                                    }
                                }
                            }
                        }

                        // remove thse position had been delete
                        foreach (PositionShow item in itemDic.Values.ToList())
                        {
                            // Mirror of the position-branch pruning: only F2/O2 symbols not seen
                            // in this update are removed.
                            if (item.Symbol.Contains("F2") || item.Symbol.Contains("O2"))
                            {
                                if (!symbolList.Contains(item.Symbol))
                                {
                                    lock (positionbyAccount)
                                    {
                                        positionbyAccount[accMask].Remove(item.Symbol);
                                    }
                                }
                            }
                        }



                        // SelectedAccount is refreshed from whichever branch ran last for this
                        // account, so the shown figures for strSymbol come from this branch only
                        // when strSymbol is an F2/O2 symbol.
                        if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == accMask)
                        {
                            if (positionbyAccount[accMask].ContainsKey(strSymbol))
                            {
                                SelectedAccount.ShortAvgPrice = itemDic[strSymbol].ShortAvgPrice;
                                SelectedAccount.LongAvgPrice = itemDic[strSymbol].LongAvgPrice;

                                SelectedAccount.ShortQty = itemDic[strSymbol].ShortQty;
                                SelectedAccount.LongQty = itemDic[strSymbol].LongQty;

                                SelectedAccount.LongFloatProfitByTrade = itemDic[strSymbol].LongFloatProfitByTrade;
                                SelectedAccount.ShortFloatProfitByTrade = itemDic[strSymbol].ShortFloatProfitByTrade;
                                SelectedAccount.FloatProfitByTrade = itemDic[strSymbol].FloatProfitByTrade;

                                SelectedAccount.LongFloatProfitByDate = itemDic[strSymbol].LongFloatProfitByDate;
                                SelectedAccount.ShortFloatProfitByDate = itemDic[strSymbol].ShortFloatProfitByDate;
                                SelectedAccount.FloatProfitByDate = itemDic[strSymbol].FloatProfitByDate;

                                SelectedAccount.TodayProfit = itemDic[strSymbol].TodayProfit;


                                // SumQty and SumAvgPrice are chosen as in the position branch;
                                // with both sides open, the earlier sums remain.
                                if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = 0;
                                    SelectedAccount.SumAvgPrice = long.MinValue;
                                }
                                else if (SelectedAccount.LongQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                                }
                                else if (SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.LongQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                                }

                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        checkVisible(true);
                                    }
                                    catch (Exception e)
                                    {
                                        Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
                                    }

                                }));
                            }
                            else
                            {
                                // Reset to zero and the long.MinValue marker when strSymbol has no
                                // row in this account's dictionary, followed by
                                // checkVisible(false).
                                SelectedAccount.LongQty = 0;
                                SelectedAccount.ShortQty = 0;
                                SelectedAccount.LongAvgPrice = long.MinValue;
                                SelectedAccount.ShortAvgPrice = long.MinValue;
                                SelectedAccount.SumQty = 0;
                                SelectedAccount.SumAvgPrice = long.MinValue;

                                SelectedAccount.LongFloatProfitByTrade = long.MinValue;
                                SelectedAccount.ShortFloatProfitByTrade = long.MinValue;
                                SelectedAccount.FloatProfitByTrade = long.MinValue;

                                SelectedAccount.LongFloatProfitByDate = long.MinValue;
                                SelectedAccount.ShortFloatProfitByDate = long.MinValue;
                                SelectedAccount.FloatProfitByDate = long.MinValue;

                                SelectedAccount.TodayProfit = long.MinValue;


                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        checkVisible(false);
                                    }
                                    catch (Exception e)
                                    {
                                        Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
                                    }

                                }));
                            }
                        }
                    }
                    #endregion ===ACCOUNT_DATA_TYPE_SYMBOL_POSITION===

                    #region ===ACCOUNT_DATA_TYPE_MARGIN===
                    else if (dataType == (int)TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN)
                    {
                        // return, not continue: an empty mask ends the whole drain, leaving any
                        // entries still queued for the next call.
                        if (accMask == "")
                        {
                            return;
                        }
                        // Rows are fetched first and filtered in a second pass, because whether a
                        // "BaseCurrency" row exists is known only after every row has been read.
                        List<TCTradeWrapperAPILib.ADIMargin> itemList = new List<TCTradeWrapperAPILib.ADIMargin>();

                        bool hasBaseCurrency = false;
                        for (int i = 0; i < itemCount; i++)
                        {
                            TCTradeWrapperAPILib.ADIMargin item; item = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000F4D92-9D84-4B59-AFEF-8EBCDE144D36"))) as TCTradeWrapperAPILib.ADIMargin;
                            // The return code is not checked; each row is judged only by its
                            // CurrencyToClient and Account fields.
                            TradeAPI.GetAccountData(dataType, i, accMask, item);
                            if (item.CurrencyToClient == "BaseCurrency")
                            {
                                hasBaseCurrency = true;
                            }

                            // Rows with an empty Account are dropped, though a dropped row still
                            // counts when setting hasBaseCurrency.
                            if (item.Account == "")
                            {
                                continue;
                            }
                            itemList.Add(item);
                        }

                        foreach (TCTradeWrapperAPILib.ADIMargin item in itemList)
                        {
                            var currency_client = item.CurrencyToClient;
                            var currency_sys = item.CurrencyToSystem;
                            // When a "BaseCurrency" row exists, only such rows are used; otherwise
                            // every row with an account is processed.
                            if (hasBaseCurrency && currency_client != "BaseCurrency")
                            {
                                continue;
                            }

                            #region === String to Decimal ===

                            // TryExcessEquity is parsed from its string; a failed parse leaves 0
                            // and the bool stops it from being written below.
                            decimal TryExcessEquity = 0;

                            bool isTryExcessEquity = decimal.TryParse(item.GetItemData("TryExcessEquity"), out TryExcessEquity);




                            #endregion === Decimal ===


                            // One MarginData per account mask: every row processed for this mask
                            // writes into the same object, so the last qualifying row's values
                            // remain.
                            MarginData itemTest = null;
                            if (dic__marginData.ContainsKey(accMask))
                            {
                                itemTest = dic__marginData[accMask];
                            }
                            else
                            {
                                itemTest = new MarginData();
                            }
                            itemTest.Account = item.Account;
                            itemTest.BrokerID = item.BrokerID;
                            // Margin equity is scaled by 10^6 rather than 10^10: "5000000" becomes
                            // 5; a failed parse or the long.MinValue marker keeps the previous
                            // value.
                            if (TryExcessEquity != long.MinValue & isTryExcessEquity)
                            {
                                itemTest.TryExcessEquity = TryExcessEquity == long.MinValue ? long.MinValue : TryExcessEquity / 1000000;
                            }

                            // Storing under accMask also adds a newly created MarginData to the
                            // dictionary on the first update for that account.
                            dic__marginData[accMask] = itemTest;

                            // The row's own "BrokerID-Account" is compared, not accMask, and only
                            // the equity figure is copied to the selected account.
                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == item.BrokerID + "-" + item.Account)
                            {
                                SelectedAccount.TryExcessEquity = itemTest.TryExcessEquity;
                            }
                        }
                    }
                    #endregion ===ACCOUNT_DATA_TYPE_MARGIN===
                }
            }
            catch (Exception e)
            {
                // Logs message and stack trace; the drain stops here and the remaining entries
                // wait for the next call.
                Func.SystemLogger(LogStatus.SysError, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
