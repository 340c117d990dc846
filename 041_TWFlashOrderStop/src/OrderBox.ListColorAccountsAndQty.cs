/*
 * Turns trade API callbacks and stored execution reports into the state the order box shows:
 * colour codes for the price ladder rows, the account combo box, per-account positions and
 * per-price order quantities. TradeAPI_OnAccountUpdate branches on the data type. Account updates
 * rebuild accountMap, drop cached quantity entries for each listed account and then post the combo
 * box update to the Dispatcher. Position updates refresh positionbyAccount for one
 * "BrokerID-Account" key and copy the current symbol's figures into SelectedAccount. CalBuySellQty
 * recomputes the quantity maps, keyed by "Account,BrokerID,Symbol" and then by display price, from
 * reportMapbyPrice for one price level. UpdateListColor compares each row of Listdata with the
 * limit, trade, high, low and reference prices to set its colour codes.
 */
using I4Framework;
using ProductSelector2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TCoreAPI;
using System.Windows.Media.Effects;
using TCTradeWrapperAPILib;
using System.Diagnostics;
using System.Windows.Threading;
using TWTradeController;
using System.Xml.Linq;
using System.Windows.Shell;
using Xceed.Wpf.Toolkit;
using BraroVan;

namespace TWFlashOrderStop
{
    /// <summary>
    /// Interaction logic for OrderBox.xaml
    /// </summary>
    public partial class OrderBox : UserControl
    {
        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {


        }

        /// <summary>
        /// Walks Listdata in order and sets three colour codes on each row: the trade quantity
        /// cell, the TPrice cell and the Price cell. It gets them by comparing the row's PriceLong
        /// with UpperLimitPrice, LowerLimitPrice, tradingPrice, highPrice, lowPrice and
        /// ReferencePrice. The try wraps the whole loop, so an exception on one row is logged and
        /// the rows after it keep their previous colours.
        /// </summary>
        public void UpdateListColor(bool needReset = false)
        {
            try
            {
                for (int i = 0; i < Listdata.Count(); i++)
                {
                    // The quantity colour is set before the empty-price check, so rows without a
                    // price also get code 20.
                    Listdata[i].Color_TTradeQuantity = 20;
                    // A PriceLong of long.MinValue marks a row with no price. Only Color_Price is
                    // set for such a row, and Color_TPrice keeps whatever value it already had.
                    if (Listdata[i].PriceLong == long.MinValue)
                    {
                        Listdata[i].Color_Price = 21;
                    }
                    else
                    {
                        // Blank price text gives TPrice code 13 first. The chain below can still
                        // overwrite it if PriceLong matches one of the market levels.
                        if (string.IsNullOrWhiteSpace(Listdata[i].Price))
                        {
                            Listdata[i].Color_TPrice = 13;
                        }
                        // The first matching branch wins, so the order sets the priority: upper
                        // limit, trade-at-high, trade-at-low, high, low, lower limit, reference,
                        // then above or below reference. Example: with tradingPrice = highPrice =
                        // 10050, a row at 10050 gets TradingPriceUp rather than High. If
                        // UpperLimitPrice were also 10050, that row would get UpperLimitPrice
                        // instead.
                        if (Listdata[i].PriceLong == UpperLimitPrice)
                        {
                            Listdata[i].Color_TPrice = (int)MDCellColor.UpperLimitPrice;
                        }
                        else if (Listdata[i].PriceLong == tradingPrice && Listdata[i].PriceLong == highPrice)
                        {
                            // The row is both the last trade and the session high.
                            Listdata[i].Color_TPrice = (int)MDCellColor.TradingPriceUp;
                        }
                        else if (Listdata[i].PriceLong == tradingPrice && Listdata[i].PriceLong == lowPrice)
                        {
                            // The row is both the last trade and the session low.
                            Listdata[i].Color_TPrice = (int)MDCellColor.TradingPriceDown;
                        }
                        else if (Listdata[i].PriceLong == highPrice)
                        {
                            Listdata[i].Color_TPrice = (int)MDCellColor.High;
                        }
                        else if (Listdata[i].PriceLong == lowPrice)
                        {
                            Listdata[i].Color_TPrice = (int)MDCellColor.High;
                        }
                        else if (Listdata[i].PriceLong == LowerLimitPrice)
                        {
                            // The lower limit is checked only after the high and low checks, so a
                            // low that sits on the lower limit takes the earlier branch.
                            Listdata[i].Color_TPrice = (int)MDCellColor.LowerLimitPrice;
                        }
                        else if (Listdata[i].PriceLong == ReferencePrice)
                        {
                            // A row exactly at the reference price gets code 13.
                            Listdata[i].Color_TPrice = 13;
                        }
                        else if (Listdata[i].PriceLong > ReferencePrice)
                        {
                            // Example: ReferencePrice 10000 and a row at 10020 that matches none
                            // of the earlier levels gets TradingPriceUp. A row at 9980 under the
                            // same conditions falls to the next branch and gets TradingPriceDown.
                            Listdata[i].Color_TPrice = (int)MDCellColor.TradingPriceUp;
                        }
                        else if (Listdata[i].PriceLong < ReferencePrice)
                        {
                            Listdata[i].Color_TPrice = (int)MDCellColor.TradingPriceDown;
                        }

                        // The Price cell uses its own chain, independent of TPrice. Blank text is
                        // checked first and gets code 21 even when PriceLong holds a real value.
                        if (string.IsNullOrWhiteSpace(Listdata[i].Price))
                        {
                            Listdata[i].Color_Price = 21;
                        }
                        else if (Listdata[i].PriceLong == UpperLimitPrice)
                        {
                            // The limit prices take precedence over the trade, high and low prices
                            // for the Price cell.
                            Listdata[i].Color_Price = (int)MDCellColor.PriceUpperLimitPrice;
                        }
                        else if (Listdata[i].PriceLong == LowerLimitPrice)
                        {
                            Listdata[i].Color_Price = (int)MDCellColor.PriceLowerLimitPrice;
                        }
                        else if (Listdata[i].PriceLong == tradingPrice && !string.IsNullOrWhiteSpace(Listdata[i].Price))
                        {
                            // Checked before the high and low, so a trade at the session high
                            // shows PriceTradingPrice.
                            Listdata[i].Color_Price = (int)MDCellColor.PriceTradingPrice;
                        }
                        else if (Listdata[i].PriceLong == highPrice && !string.IsNullOrWhiteSpace(Listdata[i].Price))
                        {
                            Listdata[i].Color_Price = (int)MDCellColor.PriceHighBorder;
                        }
                        else if (Listdata[i].PriceLong == lowPrice && !string.IsNullOrWhiteSpace(Listdata[i].Price))
                        {
                            Listdata[i].Color_Price = (int)MDCellColor.PriceLowBorder;
                        }
                        else if (Listdata[i].PriceLong > lowPrice && Listdata[i].PriceLong < highPrice)
                        {
                            // The bounds are strict. Example: with low 9950 and high 10100, a row
                            // at 10000 gets PriceMiddle. A row at 10200, or any row when no high
                            // or low has been set, falls to the else branch and gets code 21.
                            Listdata[i].Color_Price = (int)MDCellColor.PriceMiddle;
                        }
                        else
                        {
                            Listdata[i].Color_Price = 21;
                        }
                        Listdata[i].Color_TTradeQuantity = 20;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with message and stack trace and is not rethrown, so the
                // caller continues as if the colour update had finished.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Right-clicking the price column calls ToLastPrice and does nothing else.
        /// </summary>
        private void Grid_MouseRightButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
            ToLastPrice();
        }
        /// <summary>
        /// Handles trade API account notifications. dataType selects the account-list branch or the
        /// position branch, and any other type is ignored. accMask is the "BrokerID-Account" key
        /// for position data. itemCount is the number of rows to fetch by index through
        /// GetAccountData. The map updates run on the calling thread, and only the combo box
        /// changes are posted to the Dispatcher.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            // A fresh list is built on every account update and captured by the Dispatcher lambda,
            // so a later update cannot change the list that a pending UI update will read.
            List<AccountData> accountlist;
            try
            {
                // Once end is true, every notification is dropped before any state is touched.
                if (end)
                {
                    return;
                }
                switch (dataType)
                {
                    case (int)AccountDataType.ACCOUNT_DATA_TYPE_ACCOUNT:
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] .............ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount.ToString() + " AcctMask=" + accMask });
                        // The map is emptied before the rebuild so the new snapshot replaces the
                        // old one: an account missing from this update leaves accountMap.
                        if (accountMap != null)
                        {
                            lock (accountMap)
                            {
                                accountMap.Clear();
                            }
                        }
                        accountlist = new List<AccountData>();
                        // Each index from 0 to itemCount-1 is read. Only rows that GetAccountData
                        // returns as 1 and whose status is ACCOUNT_STATUS_H are kept.
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount adiAccount = new ADIAccount() as ADIAccount;
                            // Returning here leaves accountMap already cleared and schedules no
                            // combo box update, so the combo keeps its old items.
                            if (TradeAPI == null)
                            {
                                return;
                            }
                            if (TradeAPI.GetAccountData(dataType, i, "", adiAccount) == 1 && adiAccount.Status == (int)AccountStatus.ACCOUNT_STATUS_H)
                            {
                                AccountData account = new AccountData(adiAccount.Account, adiAccount.AccountName, adiAccount.BrokerID, adiAccount.BrokerName, adiAccount.AccountType, adiAccount.OrderExchange, adiAccount.GetStringItem("Region"));
                                account.ServerKeyForIceCream = adiAccount.GetStringItem("ServerKeyForIceCream");
                                // The "BrokerID-Account" key has the same format as the combo item
                                // Tag and as accMask in the position branch, which is what lets
                                // those lookups match.
                                accountMap[adiAccount.BrokerID + "-" + adiAccount.Account] = account;
                                accountlist.Add(account);
                                // Drops the cached quantity entries whose key begins with
                                // "Account,BrokerID". Those keys come from CalBuySellQty as
                                // "Account,BrokerID,Symbol". Example: account A1 at broker B9
                                // removes "A1,B9,TXF". Only these four maps are pruned here; the
                                // _L, RODSM, RODSL and processing maps keep their entries until
                                // CalBuySellQty replaces them for a price.
                                List<string> removelist;
                                // The keys are copied with ToList first, because removing from a
                                // Dictionary while enumerating its Keys throws
                                // InvalidOperationException.
                                removelist = mapBuyQty.Keys.ToList();
                                foreach (string key in removelist)
                                {
                                    if (key.StartsWith(adiAccount.Account + "," + adiAccount.BrokerID))
                                    {
                                        mapBuyQty.Remove(key);
                                    }
                                }
                                removelist = mapSellQty.Keys.ToList();
                                foreach (string key in removelist)
                                {
                                    if (key.StartsWith(adiAccount.Account + "," + adiAccount.BrokerID))
                                    {
                                        mapSellQty.Remove(key);
                                    }
                                }
                                removelist = mapBuyMatchQty.Keys.ToList();
                                foreach (string key in removelist)
                                {
                                    if (key.StartsWith(adiAccount.Account + "," + adiAccount.BrokerID))
                                    {
                                        mapBuyMatchQty.Remove(key);
                                    }
                                }
                                removelist = mapSellMatchQty.Keys.ToList();
                                foreach (string key in removelist)
                                {
                                    if (key.StartsWith(adiAccount.Account + "," + adiAccount.BrokerID))
                                    {
                                        mapSellMatchQty.Remove(key);
                                    }
                                }
                            }
                        }
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[" + this.GetHashCode() + "] .............ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount.ToString() + " AcctMask=" + accMask + "for end" });
                        // Combo box items belong to the UI thread, so this block is queued at
                        // Background priority and runs after this method has returned.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            try
                            {
                                // These two lists run in parallel: index i holds the key and the
                                // display text of the same account.
                                List<string> accounts = new List<string>();
                                List<string> accounts_display = new List<string>();
                                for (int i = 0; i < accountlist.Count; i++)
                                {
                                    accounts.Add(accountlist[i].BrokerID + "-" + accountlist[i].Account);
                                    accounts_display.Add(@accountlist[i].AccountDisplay);
                                }
                                List<ComboBoxItem> removelist = new List<ComboBoxItem>();
                                // Reconciles the combo with the new account list. Items whose Tag
                                // is not in the list are queued for removal. Items already present
                                // are removed from the pending lists so they are not added twice.
                                // Example: items B1-A1 and B1-A2 with a new list of B1-A1 and
                                // B1-A3 removes A2, adds A3 and leaves A1 with its selection.
                                foreach (ComboBoxItem item in TestAccCom.Items)
                                {
                                    if (item != null)
                                    {
                                        if (!accounts.Contains(item.Tag.ToString()))
                                        {
                                            // If the account being dropped is the selected one,
                                            // its cached figures are cleared so stale data is not
                                            // shown against a vanished account.
                                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == item.Tag.ToString())
                                            {
                                                SelectedAccount.AccountDataClear();
                                            }
                                            removelist.Add(item);
                                        }
                                        else
                                        {
                                            accounts.Remove(item.Tag.ToString());
                                            // The key and its display text are removed together so
                                            // the remaining entries stay index-aligned for the add
                                            // loop below.
                                            accounts_display.Remove(item.Content.ToString());
                                        }
                                    }
                                }
                                // Removal happens after the foreach, because changing Items while
                                // it is being enumerated would throw.
                                foreach (ComboBoxItem item in removelist)
                                {
                                    TestAccCom.Items.Remove(item);
                                }
                                for (int i = 0; i < accounts.Count; i++)
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Content = accounts_display[i];
                                    item.Tag = accounts[i];
                                    TestAccCom.Items.Add(item);
                                }

                                // Only the first account update after the flag is set selects the
                                // account stored in m_account_brokerid. The flag is cleared next
                                // whether or not a match was found, so later updates never
                                // override the user's choice.
                                if (bFirst_ComboboxSelectedChanged)
                                {
                                    for (int i = 0; i < TestAccCom.Items.Count; i++)
                                    {
                                        ComboBoxItem accItem = TestAccCom.Items[i] as ComboBoxItem;
                                        if (m_account_brokerid == accItem.Tag.ToString())
                                        {
                                            TestAccCom.SelectedIndex = i;
                                            break;
                                        }
                                    }
                                }
                                bFirst_ComboboxSelectedChanged = false;

                                // A pending TempAccount is honoured on every update. If accountMap
                                // no longer holds it, the selection is cleared to -1; otherwise
                                // the matching combo item is selected. accountMap is read here
                                // when the queued block runs, not when the update arrived.
                                if (!string.IsNullOrEmpty(TempAccount))
                                {
                                    if (!accountMap.ContainsKey(TempAccount))
                                    {
                                        TestAccCom.SelectedIndex = -1;
                                    }
                                    else
                                    {
                                        for (int i = 0; i < TestAccCom.Items.Count; i++)
                                        {
                                            ComboBoxItem accItem = TestAccCom.Items[i] as ComboBoxItem;
                                            if (TempAccount == accItem.Tag.ToString())
                                            {
                                                TestAccCom.SelectedIndex = i;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                        break;

                    // Position updates for one account. The braces scope the locals of this case.
                    case (int)AccountDataType.ACCOUNT_DATA_TYPE_POSITION:
                        {
                            // Collects the symbols reported as open in this update. The pruning
                            // pass below uses it to remove positions that were not reported.
                            ObservableCollection<string> symbolList = new ObservableCollection<string>();
                            Dictionary<string, PositionShow> dictionary = null;
                            // The per-account dictionary is created on the first position update
                            // for accMask and then reused, so PositionShow objects persist between
                            // updates.
                            if (!positionbyAccount.ContainsKey(accMask))
                            {
                                dictionary = new Dictionary<string, PositionShow>();
                                positionbyAccount[accMask] = dictionary;
                            }
                            else
                            {
                                dictionary = (Dictionary<string, PositionShow>)positionbyAccount[accMask];
                            }

                            for (int i = 0; i < itemCount; i++)
                            {
                                // An empty accMask skips every row. The dictionary stored under ""
                                // is still pruned below and ends up empty.
                                if (accMask == "")
                                {
                                    continue;
                                }
                                ADIPosition adiPosition = new ADIPosition() as ADIPosition;
                                if (TradeAPI == null)
                                {
                                    return;
                                }
                                // A row counts only if the fetch returns 1 and at least one of
                                // Quantity, SumLongQty or SumShortQty is non-zero. Fully flat rows
                                // are skipped, so the pruning pass removes them.
                                if (TradeAPI.GetAccountData(dataType, i, accMask, adiPosition) == 1 && (adiPosition.Quantity != 0 || adiPosition.SumLongQty != 0 || adiPosition.SumShortQty != 0))
                                {
                                    PositionShow position = null;
                                    // An existing PositionShow is updated in place, so anything
                                    // holding that object sees the new values. The else branch
                                    // fills a new object with the same fields.
                                    if (dictionary.ContainsKey(adiPosition.Symbol))
                                    {
                                        position = dictionary[adiPosition.Symbol];
                                        position.Account = adiPosition.Account;
                                        position.Symbol = adiPosition.Symbol;
                                        position.Side = adiPosition.Side;
                                        position.Qty = adiPosition.Quantity;
                                        if (TradeAPI == null)
                                        {
                                            return;
                                        }
                                        position.Currency = TradeAPI.GetProductCurrency(adiPosition.Symbol);
                                        // Raw integer prices are divided by 10^10 for the decimal
                                        // fields. Example: an OpenPrice of 175000000000000 gives
                                        // AvgPrice 17500. The _Long fields keep the raw integers.
                                        position.AvgPrice = (decimal)adiPosition.OpenPrice / 10000000000;
                                        position.BuyAvgPrice = (decimal)adiPosition.LongAvgPrice / 10000000000;
                                        position.SellAvgPrice = (decimal)adiPosition.ShortAvgPrice / 10000000000;
                                        position.BuyAvgPrice_Long = adiPosition.LongAvgPrice;
                                        position.SellAvgPrice_Long = adiPosition.ShortAvgPrice;
                                        // The short quantity is stored negated: SumShortQty 3
                                        // becomes ShortQty -3. long.MinValue passes through
                                        // unchanged as the no-value marker.
                                        position.ShortQty = (decimal)adiPosition.SumShortQty == long.MinValue ? long.MinValue : (decimal)adiPosition.SumShortQty * -1;
                                        position.LongQty = (decimal)adiPosition.SumLongQty == long.MinValue ? long.MinValue : (decimal)adiPosition.SumLongQty;
                                        // These keep raw integer prices and become long.MinValue
                                        // when OpenPrice carries the marker.
                                        position.ShortAvgPrice = (decimal)adiPosition.OpenPrice == long.MinValue ? long.MinValue : adiPosition.ShortAvgPrice;
                                        position.LongAvgPrice = (decimal)adiPosition.OpenPrice == long.MinValue ? long.MinValue : adiPosition.LongAvgPrice;
                                        decimal floatProfitByTrade = 0.0M;
                                        // The floating profit arrives as a string item and is
                                        // scaled by 10^10 like the prices. A missing or unparsable
                                        // value gives 0.
                                        position.FloatProfitByTrade = decimal.TryParse(adiPosition.GetItemData("FloatProfitByTrade"), out floatProfitByTrade) ? floatProfitByTrade / 10000000000.0M : 0.0M;
                                        positionbyAccount[accMask] = dictionary;

                                    }
                                    else
                                    {
                                        // The new object is inserted into the dictionary before
                                        // its fields are set.
                                        position = new PositionShow();
                                        dictionary[adiPosition.Symbol] = position;
                                        position.Account = adiPosition.Account;
                                        position.Symbol = adiPosition.Symbol;
                                        position.Side = adiPosition.Side;
                                        position.Qty = adiPosition.Quantity;
                                        if (TradeAPI == null)
                                        {
                                            return;
                                        }
                                        position.Currency = TradeAPI.GetProductCurrency(adiPosition.Symbol);
                                        position.AvgPrice = (decimal)adiPosition.OpenPrice / 10000000000;
                                        position.BuyAvgPrice = (decimal)adiPosition.LongAvgPrice / 10000000000;
                                        position.SellAvgPrice = (decimal)adiPosition.ShortAvgPrice / 10000000000;
                                        position.BuyAvgPrice_Long = adiPosition.LongAvgPrice;
                                        position.SellAvgPrice_Long = adiPosition.ShortAvgPrice;
                                        position.ShortQty = (decimal)adiPosition.SumShortQty == long.MinValue ? long.MinValue : (decimal)adiPosition.SumShortQty * -1;
                                        position.LongQty = (decimal)adiPosition.SumLongQty == long.MinValue ? long.MinValue : (decimal)adiPosition.SumLongQty;
                                        position.ShortAvgPrice = adiPosition.OpenPrice == long.MinValue ? long.MinValue : adiPosition.ShortAvgPrice;
                                        position.LongAvgPrice = adiPosition.OpenPrice == long.MinValue ? long.MinValue : adiPosition.LongAvgPrice;
                                        decimal floatProfitByTrade = 0.0M;
                                        // Same parsing and scaling as the update branch:
                                        // unparsable text gives 0.
                                        position.FloatProfitByTrade = decimal.TryParse(adiPosition.GetItemData("FloatProfitByTrade"), out floatProfitByTrade) ? floatProfitByTrade / 10000000000.0M : 0.0M;
                                        positionbyAccount[accMask] = dictionary;
                                    }
                                    // Recorded so the pruning pass keeps this symbol.
                                    symbolList.Add(adiPosition.Symbol);

                                }
                            }
                            // The values are copied with ToList because Remove mutates the
                            // dictionary; dictionary is the same object stored in
                            // positionbyAccount[accMask]. Every position whose symbol was not
                            // reported in this update is removed under a lock on
                            // positionbyAccount.
                            foreach (PositionShow position in dictionary.Values.ToList())
                            {
                                if (!symbolList.Contains(position.Symbol))
                                {
                                    lock (positionbyAccount)
                                    {
                                        positionbyAccount[accMask].Remove(position.Symbol);
                                    }
                                }
                            }
                            // SelectedAccount is refreshed only when this update belongs to the
                            // selected account, and only for the current symbol strSymbol.
                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == accMask)
                            {
                                if (positionbyAccount[accMask].ContainsKey((string)strSymbol))
                                {
                                    SelectedAccount.ShortAvgPrice = dictionary[strSymbol].ShortAvgPrice;
                                    SelectedAccount.LongAvgPrice = dictionary[strSymbol].LongAvgPrice;
                                    SelectedAccount.ShortQty = dictionary[strSymbol].ShortQty;
                                    SelectedAccount.LongQty = dictionary[strSymbol].LongQty;
                                    // SumQty and SumAvgPrice are picked by side. Both sides zero
                                    // gives 0 and long.MinValue. Only short gives the short
                                    // figures, and only long gives the long figures. When both
                                    // sides are non-zero no branch runs and the previous SumQty
                                    // and SumAvgPrice stay. Example: LongQty 0 and ShortQty -2
                                    // gives SumQty -2 and SumAvgPrice = ShortAvgPrice.
                                    if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                                    {
                                        // The debug line is written only when the summary actually
                                        // changes, which keeps repeated identical updates out of
                                        // the log.
                                        if (SelectedAccount.SumQty != 0)
                                        {
                                            TCoreAPI.Logger.Debug(this, "[TradeAPI_OnAccountUpdate] (no) Symbol=" + strSymbol + " SumQty=0" + " SumAvgPrice=" + long.MinValue.ToString());
                                        }
                                        SelectedAccount.SumQty = 0;
                                        SelectedAccount.SumAvgPrice = long.MinValue;
                                    }
                                    else if (SelectedAccount.LongQty == 0)
                                    {
                                        if (SelectedAccount.SumQty != SelectedAccount.ShortQty)
                                        {
                                            TCoreAPI.Logger.Debug(this, "[TradeAPI_OnAccountUpdate] (short) Symbol=" + strSymbol + " SumQty=" + SelectedAccount.ShortQty.ToString() + " SumAvgPrice=" + SelectedAccount.ShortAvgPrice.ToString());
                                        }
                                        SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                        SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                                    }
                                    else if (SelectedAccount.ShortQty == 0)
                                    {
                                        if (SelectedAccount.SumQty != SelectedAccount.LongQty)
                                        {
                                            TCoreAPI.Logger.Debug(this, "[TradeAPI_OnAccountUpdate] (long) Symbol=" + strSymbol + " SumQty=" + SelectedAccount.LongQty.ToString() + " SumAvgPrice=" + SelectedAccount.LongAvgPrice.ToString());
                                        }
                                        SelectedAccount.SumQty = SelectedAccount.LongQty;
                                        SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                                    }
                                    // The floating profit is copied whichever side branch ran,
                                    // including when both sides are non-zero.
                                    SelectedAccount.FloatProfitByTrade = dictionary[strSymbol].FloatProfitByTrade;
                                }
                                else
                                {
                                    // The symbol is no longer held by this account: quantities
                                    // become 0, averages become the long.MinValue marker and
                                    // profit becomes 0.
                                    SelectedAccount.LongQty = 0;
                                    SelectedAccount.ShortQty = 0;
                                    SelectedAccount.LongAvgPrice = long.MinValue;
                                    SelectedAccount.ShortAvgPrice = long.MinValue;
                                    if (SelectedAccount.SumQty != 0)
                                    {
                                        TCoreAPI.Logger.Debug(this, "[TradeAPI_OnAccountUpdate] (no) Symbol=" + strSymbol + " SumQty=0" + " SumAvgPrice=" + long.MinValue.ToString());
                                    }
                                    SelectedAccount.SumQty = 0;
                                    SelectedAccount.SumAvgPrice = long.MinValue;
                                    SelectedAccount.FloatProfitByTrade = 0;
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged without rethrow. Positions processed before it keep their
                // new values, and the later ones keep their old values.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Recomputes one price level of the twelve per-price quantity maps for the report's
        /// account, broker and symbol. It removes that level from every map, then sums all reports
        /// stored in reportMapbyPrice for the same key and price and writes the totals back. Other
        /// price levels of the key are not touched.
        /// </summary>
        private void CalBuySellQty(TCTradeWrapperAPILib.RPTExecutionReport report)
        {
            try
            {
                string key = "";
                string p = "";
                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> dicreportByPrice = null;
                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> accountreportMap = null;
                // The outer key "Account,BrokerID,Symbol" matches the prefix that
                // TradeAPI_OnAccountUpdate uses to prune these maps.
                key = report.Account + "," + report.BrokerID + "," + report.Symbol;
                // Stop-limit and stop-market orders with a stop price are bucketed at the stop
                // price, and other orders at their limit price. If both prices are long.MinValue,
                // p stays "" and the "" bucket is used. The string returned by ConvertToDisplay2
                // is the inner key of every map.
                if (report.StopPrice != long.MinValue && (report.OrderType == (int)OrderType.STOP_LIMIT || report.OrderType == (int)OrderType.STOP_MARKET))
                {
                    p = TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.StopPrice, true,0);
                }
                else if (report.Price != long.MinValue)
                {
                    p = TCoreAPI.Util.ConvertToDisplay2(report.Symbol, report.Price, true,0);
                }
                // Removing the level first makes the totals a fresh recount rather than an
                // addition to old values, because ContainsKey(p) is false when the += branches
                // below are reached. Example: a stale value of 5 at price "100" with new reports
                // totalling 3 ends at 3, not 8.
                if (mapBuyQty.ContainsKey(key))
                {
                    mapBuyQty[key].Remove(p);
                }
                if (mapBuyMatchQty.ContainsKey(key))
                {
                    mapBuyMatchQty[key].Remove(p);
                }
                if (mapSellQty.ContainsKey(key))
                {
                    mapSellQty[key].Remove(p);
                }
                if (mapSellMatchQty.ContainsKey(key))
                {
                    mapSellMatchQty[key].Remove(p);
                }
                if (mapBuyQty_L.ContainsKey(key))
                {
                    mapBuyQty_L[key].Remove(p);
                }
                if (mapSellQty_L.ContainsKey(key))
                {
                    mapSellQty_L[key].Remove(p);
                }
                if (mapProcessingBuyQty_L.ContainsKey(key))
                {
                    mapProcessingBuyQty_L[key].Remove(p);
                }
                if (mapProcessingSellQty_L.ContainsKey(key))
                {
                    mapProcessingSellQty_L[key].Remove(p);
                }
                if (mapBuyQty_RODSM.ContainsKey(key))
                {
                    mapBuyQty_RODSM[key].Remove(p);
                }
                if (mapSellQty_RODSM.ContainsKey(key))
                {
                    mapSellQty_RODSM[key].Remove(p);
                }
                if (mapBuyQty_RODSL.ContainsKey(key))
                {
                    mapBuyQty_RODSL[key].Remove(p);
                }
                if (mapSellQty_RODSL.ContainsKey(key))
                {
                    mapSellQty_RODSL[key].Remove(p);
                }
                // If no reports are stored for this key or price, the level stays removed from
                // every map and nothing is shown for it.
                if (reportMapbyPrice.TryGetValue(key, out accountreportMap))
                {

                    if (accountreportMap.TryGetValue(p, out dicreportByPrice))
                    {
                        int totalBuyOrdQty = 0;
                        int totalSellOrdQty = 0;
                        int totalBuyMatQty = 0;
                        int totalSellMatQty = 0;
                        int buyProcessingQty = 0;
                        int sellProcessingQty = 0;

                        int buyOrderQtyL = 0;
                        int sellOrderQtyL = 0;

                        int buyOrderQtyRODSM = 0;
                        int sellOrderQtyRODSM = 0;

                        int buyOrderQtyRODSL = 0;
                        int sellOrderQtyRODSL = 0;

                        // The report values are copied with ToList before summing.
                        foreach (TCTradeWrapperAPILib.RPTExecutionReport report_one in dicreportByPrice.Values.ToList())
                        {
                            if (report_one.Side == (int)FIX_Side.SIDE_BUY)
                            {
                                // Only positive LeavesQty counts as working. A limit order whose
                                // ExecType is in execType_processing goes to the processing total
                                // instead of the order totals. Other orders add to the total and
                                // to their type bucket; a type other than LIMIT, STOP_MARKET or
                                // STOP_LIMIT counts in the total only. Example: a buy limit with 5
                                // left and 2 filled plus a buy stop-market with 3 left gives total
                                // 8, L 5, RODSM 3 and matched 2.
                                if (report_one.LeavesQty > 0)
                                {
                                    if (report_one.OrderType == (int)OrderType.LIMIT && execType_processing.Contains(report_one.ExecType))
                                    {
                                        buyProcessingQty += report_one.LeavesQty;
                                    }
                                    else
                                    {
                                        totalBuyOrdQty += report_one.LeavesQty;
                                        if (report_one.OrderType == (int)OrderType.LIMIT)
                                        {
                                            buyOrderQtyL += report_one.LeavesQty;
                                        }
                                        else if(report_one.OrderType == (int)OrderType.STOP_MARKET)
                                        {
                                            buyOrderQtyRODSM += report_one.LeavesQty;
                                        }
                                        else if (report_one.OrderType == (int)OrderType.STOP_LIMIT)
                                        {
                                            buyOrderQtyRODSL += report_one.LeavesQty;
                                        }
                                    }
                                }
                                // Filled quantity is summed whether or not the order still has
                                // quantity left, so fully filled orders still contribute to the
                                // matched total.
                                if (report_one.CumQty > 0)
                                {
                                    totalBuyMatQty += report_one.CumQty;
                                }
                            }
                            else if (report_one.Side == (int)FIX_Side.SIDE_SELL)
                            {
                                // Sell side, mirroring the buy logic above.
                                if (report_one.LeavesQty > 0)
                                {
                                    if (report_one.OrderType == (int)OrderType.LIMIT && execType_processing.Contains(report_one.ExecType))
                                    {
                                        sellProcessingQty += report_one.LeavesQty;
                                    }
                                    else
                                    {
                                        totalSellOrdQty += report_one.LeavesQty;
                                        if (report_one.OrderType == (int)OrderType.LIMIT)
                                        {
                                            sellOrderQtyL += report_one.LeavesQty;
                                        }
                                        else if (report_one.OrderType == (int)OrderType.STOP_MARKET)
                                        {
                                            sellOrderQtyRODSM += report_one.LeavesQty;
                                        }
                                        else if (report_one.OrderType == (int)OrderType.STOP_LIMIT)
                                        {
                                            sellOrderQtyRODSL += report_one.LeavesQty;
                                        }
                                    }
                                }
                                if (report_one.CumQty > 0)
                                {
                                    totalSellMatQty += report_one.CumQty;
                                }
                            }
                        }
                        {
                            // Creates any missing inner dictionary for this key in all twelve
                            // maps, so the indexed writes below cannot throw KeyNotFoundException.
                            if (!mapBuyQty.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapBuyQty[key] = bymap;
                            }
                            if (!mapSellQty.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapSellQty[key] = bymap;
                            }
                            if (!mapBuyMatchQty.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapBuyMatchQty[key] = bymap;
                            }
                            if (!mapSellMatchQty.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapSellMatchQty[key] = bymap;
                            }
                            if (!mapBuyQty_L.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapBuyQty_L[key] = bymap;
                            }
                            if (!mapSellQty_L.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapSellQty_L[key] = bymap;
                            }
                            if (!mapBuyQty_RODSM.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapBuyQty_RODSM[key] = bymap;
                            }
                            if (!mapSellQty_RODSM.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapSellQty_RODSM[key] = bymap;
                            }
                            if (!mapBuyQty_RODSL.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapBuyQty_RODSL[key] = bymap;
                            }
                            if (!mapSellQty_RODSL.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapSellQty_RODSL[key] = bymap;
                            }
                            if (!mapProcessingBuyQty_L.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapProcessingBuyQty_L[key] = bymap;
                            }
                            if (!mapProcessingSellQty_L.ContainsKey(key))
                            {
                                Dictionary<string, int> bymap = new Dictionary<string, int>();
                                mapProcessingSellQty_L[key] = bymap;
                            }
                            // The buy figures are written only when there is working or matched
                            // quantity, so a level with nothing stays absent rather than holding
                            // zeros. The per-type maps can still be written as 0. Example: a level
                            // with only a stop-market buy stores 0 in mapBuyQty_L.
                            if ((totalBuyOrdQty > 0 || totalBuyMatQty > 0))
                            {
                                if (mapBuyQty[key].ContainsKey(p))
                                {
                                    mapBuyQty[key][p] += totalBuyOrdQty;
                                }
                                else
                                {
                                    mapBuyQty[key][p] = totalBuyOrdQty;
                                }
                                if (mapBuyMatchQty[key].ContainsKey(p))
                                {
                                    mapBuyMatchQty[key][p] += totalBuyMatQty;
                                }
                                else
                                {
                                    mapBuyMatchQty[key][p] = totalBuyMatQty;
                                }
                                if (mapBuyQty_L[key].ContainsKey(p))
                                {
                                    mapBuyQty_L[key][p] += buyOrderQtyL;
                                }
                                else
                                {
                                    mapBuyQty_L[key][p] = buyOrderQtyL;
                                }
                                if (mapBuyQty_RODSM[key].ContainsKey(p))
                                {
                                    mapBuyQty_RODSM[key][p] += buyOrderQtyRODSM;
                                }
                                else
                                {
                                    mapBuyQty_RODSM[key][p] = buyOrderQtyRODSM;
                                }
                                if (mapBuyQty_RODSL[key].ContainsKey(p))
                                {
                                    mapBuyQty_RODSL[key][p] += buyOrderQtyRODSL;
                                }
                                else
                                {
                                    mapBuyQty_RODSL[key][p] = buyOrderQtyRODSL;
                                }
                            }
                            // Processing quantity is stored only when it is positive, independent
                            // of the working and matched totals.
                            if (buyProcessingQty > 0)
                            {
                                if (mapProcessingBuyQty_L[key].ContainsKey(p))
                                {
                                    mapProcessingBuyQty_L[key][p] += buyProcessingQty;
                                }
                                else
                                {
                                    mapProcessingBuyQty_L[key][p] = buyProcessingQty;
                                }
                            }
                            // Sell side, mirroring the buy writes above.
                            if ((totalSellOrdQty > 0 || totalSellMatQty > 0))
                            {
                                if (mapSellQty[key].ContainsKey(p))
                                {
                                    mapSellQty[key][p] += totalSellOrdQty;
                                }
                                else
                                {
                                    mapSellQty[key][p] = totalSellOrdQty;
                                }
                                if (mapSellMatchQty[key].ContainsKey(p))
                                {
                                    mapSellMatchQty[key][p] += totalSellMatQty;
                                }
                                else
                                {
                                    mapSellMatchQty[key][p] = totalSellMatQty;
                                }

                                if (mapSellQty_L[key].ContainsKey(p))
                                {
                                    mapSellQty_L[key][p] += sellOrderQtyL;
                                }
                                else
                                {
                                    mapSellQty_L[key][p] = sellOrderQtyL;
                                }

                                if (mapSellQty_RODSM[key].ContainsKey(p))
                                {
                                    mapSellQty_RODSM[key][p] += sellOrderQtyRODSM;
                                }
                                else
                                {
                                    mapSellQty_RODSM[key][p] = sellOrderQtyRODSM;
                                }

                                if (mapSellQty_RODSL[key].ContainsKey(p))
                                {
                                    mapSellQty_RODSL[key][p] += sellOrderQtyRODSL;
                                }
                                else
                                {
                                    mapSellQty_RODSL[key][p] = sellOrderQtyRODSL;
                                }
                            }
                            // Sell-side processing quantity, stored only when it is positive.
                            if (sellProcessingQty > 0)
                            {
                                if (mapProcessingSellQty_L[key].ContainsKey(p))
                                {
                                    mapProcessingSellQty_L[key][p] += sellProcessingQty;
                                }
                                else
                                {
                                    mapProcessingSellQty_L[key][p] = sellProcessingQty;
                                }
                            }
                        }
                    }
                }

            }

            catch (Exception ex)
            {
                // The error is logged and swallowed. Maps already cleared for this price stay
                // cleared until the next successful call.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

            }
        }
    }
}
