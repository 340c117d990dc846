/*
 * Pulls position records for one account mask from the trade API and turns each into a
 * PositionData that is pushed on to the UI layer. Each record is read by index and parsed. Records
 * with no long or short quantity reset and hide the matching cached entry instead of producing new
 * data. Live records have their money fields scaled and formatted, and are written into the shared
 * Common dictionaries keyed by account plus symbol. After the loop, cached entries in
 * list_all_position2 that this pass did not report are dropped. Refresh messages are then
 * broadcast, followed by a status message chosen by itemCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Order;
using System.Threading;
using I4Framework;
using TCoreAPI;
using System.Runtime.CompilerServices;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Loads itemCount records of kind dataType for AccMask. AccMask must have the form
        /// BrokerID + "-" + Account for the pruning pass to find the cached entries of that
        /// account. A zero or negative itemCount skips the loop but not the pruning, so every
        /// list_all_position2 entry of the mask is removed. The final message depends on itemCount:
        /// any value of 0 or more reports a successful reload, -200 asks for the query-failure
        /// window, and any other negative value sends neither.
        /// </summary>
        private void ProcessPosition(int itemCount, string AccMask, int dataType)
        {
            try
            {
                string brokerId = "";
                string account = "";
                // Collects symbols in the group of list_all_position2 (those containing TC.F2,
                // TC.O2 or TC.FO) that still hold a long or short quantity. Any cached entry of
                // this account whose symbol is missing here is removed after the loop.
                List<string> sub_list_position = new List<string>();
                for (int i = 0; i < itemCount; ++i)
                {
                    // Per-record try, so one bad record is logged and the loop moves on to the
                    // next index.
                    try
                    {
                        TCTradeWrapperAPILib.ADIPosition position = new TCTradeWrapperAPILib.ADIPosition();
                        // Only a return of 1 counts as a filled record; any other value skips this
                        // index without logging.
                        int ret = TradeAPI.GetAccountData(dataType, i, AccMask, position);
                        if (ret == 1)
                        {
                            // 重写净持分作多、空统计Start
                            int SumCombLongPosition = 0;
                            int SumCombShortPosition = 0;
                            // These figures come from the generic item lookup rather than typed
                            // properties. If a string is blank or not numeric, TryParse leaves the
                            // count at 0.
                            string strCombLongPosition = position.GetItemData("CombLongPosition");
                            string strCombShortPosition = position.GetItemData("CombShortPosition");
                            int.TryParse(strCombLongPosition, out SumCombLongPosition);
                            int.TryParse(strCombShortPosition, out SumCombShortPosition);

                            int LongSelfCloseVolume = 0;
                            int ShortSelfCloseVolume = 0;
                            string strLongSelfCloseVolume = position.GetItemData("LongSelfCloseVolume");
                            string strShortSelfCloseVolume = position.GetItemData("ShortSelfCloseVolume");
                            int.TryParse(strLongSelfCloseVolume, out LongSelfCloseVolume);
                            int.TryParse(strShortSelfCloseVolume, out ShortSelfCloseVolume);
                            // 重写净持分作多、空统计End
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " +
                                string.Format("Query Account={0},Symbol={1},Quantity={2},SumLongQty={3},SumShortQty={4},TodayLongQty={5},TodayShortQty={6},YdLongQty={7},YdShortQty={8},LongFrozen={9},ShortFrozen={10},Side={11},AvgPrice={12},UsedMargin={13},OpenPrice={14},OpenCost={15},CombPosition={16},LongAvailable={17},ShortAvailable={18}," +
                                "CombLongPosiiton={19},CombShortPosition={20},LongAvgPrice={21},ShortAvgPrice={22},Lock_ExecFrozen={23},LongSelfCloseVolume={24},ShortSelfCloseVolume={25}",
                                position.Account, position.Symbol, position.Quantity, position.SumLongQty, position.SumShortQty, position.TodayLongQty, position.TodayShortQty, position.YdLongQty,
                                position.YdShortQty, position.LongFrozen, position.ShortFrozen, position.Side, position.AvgPrice, position.UsedMargin, position.OpenPrice, position.OpenCost, position.CombPosition,
                                position.LongAvailable, position.ShortAvailable, strCombLongPosition, strCombShortPosition, position.LongAvgPrice, position.ShortAvgPrice, position.Lock_ExecFrozen, strLongSelfCloseVolume, strShortSelfCloseVolume)
                                );
                            brokerId = position.BrokerID;
                            account = position.Account;
                            // A blank symbol is skipped before any cache is touched.
                            if (position.Symbol == "") continue;
                            // Symbols containing TC.F2, TC.O2 or TC.FO are cached in
                            // list_all_position2; every other symbol is cached in
                            // list_all_position. Both branches treat a record with no long and no
                            // short quantity as closed.
                            if ((position.Symbol.Contains("TC.F2") ||
                                position.Symbol.Contains("TC.O2")) ||
                                position.Symbol.Contains("TC.FO")
                                )
                            {
                                if (position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                {
                                    // Iterates a ToList copy and resets only the first entry
                                    // matching account and symbol. The entry stays in the list
                                    // with IsShow false. Qty and both sums are zeroed before
                                    // CalcMarketValue runs.
                                    foreach (PositionData data in Common.list_all_position2.ToList())
                                    {
                                        if (data.Account == position.Account && data.Symbol == position.Symbol)
                                        {
                                            data.IsShow = false;
                                            data.Qty = 0;
                                            data.SumLongQty = 0;
                                            data.SumShortQty = 0;
                                            data.CalcMarketValue();
                                            data.TQty = 0;
                                            data.YQty = 0;
                                            break;
                                        }
                                    }
                                    // No PositionData is built and the shared dictionaries keep
                                    // their old values. Because the symbol is not added to
                                    // sub_list_position, the pruning pass below removes this entry
                                    // from list_all_position2.
                                    continue;
                                }
                            }
                            else
                            {
                                if (position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                {
                                    // Same reset for the other list. This method only hides
                                    // entries in list_all_position and never removes them.
                                    foreach (PositionData data in Common.list_all_position.ToList())
                                    {
                                        if (data.Account == position.Account && data.Symbol == position.Symbol)
                                        {
                                            data.IsShow = false;
                                            data.Qty = 0;
                                            data.SumLongQty = 0;
                                            data.SumShortQty = 0;
                                            data.CalcMarketValue();
                                            data.TQty = 0;
                                            data.YQty = 0;
                                            break;
                                        }
                                    }
                                    continue;
                                }
                            }
                            // Reached only when SumLongQty or SumShortQty is above zero.
                            if (position.Symbol.Contains("TC.F2") ||
                                position.Symbol.Contains("TC.O2") ||
                                position.Symbol.Contains("TC.FO")) sub_list_position.Add(position.Symbol);
                            string SetPRIADJ = Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                            string CommoditysType = "";
                            // CommoditysType is still empty here, so the name always comes from
                            // GetProductShowName.
                            if (CommoditysType == "") CommoditysType = Util.GetProductShowName(position.Symbol);
                            string transactTimeStr = "";
                            try
                            {
                                // TransactTime holds HHMMSS as one integer. For example, 93015
                                // gives 93015/10000%100 = 9, 93015/100%100 = 30 and 93015%100 =
                                // 15, which formats as "09:30:15".
                                transactTimeStr = string.Format("{0:00}:{1:00}:{2:00}", position.TransactTime / 10000 % 100, position.TransactTime / 100 % 100, position.TransactTime % 100);
                            }
                            catch (Exception ex)
                            {
                                transactTimeStr = "";
                            }
                            string expirationDate = Util.GetExpirationDate(position.Symbol);
                            string spreadType = position.GetItemData("SpreadType");
                            // A missing spread type defaults to "0".
                            if (spreadType == "") spreadType = "0";
                            decimal avgOpenPrice = 0;
                            decimal avgClosePrice = 0;
                            // Both averages are passed as long.MinValue, the value this method
                            // otherwise treats as "absent".
                            avgOpenPrice = (decimal)long.MinValue;
                            avgClosePrice = (decimal)long.MinValue;
                            // TQty and YQty are net figures: today long 5 and today short 2 give
                            // 3. Prices equal to long.MinValue become 0. Money fields equal to
                            // long.MinValue become ""; the others are divided by 10^10 and
                            // formatted with "N". For example, 25000000000000 becomes 2500, shown
                            // with group separators and two decimals under the current culture.
                            // Strike and settlement prices go through ConvertToDisplay for the
                            // symbol. The frozen amounts are cast to int.
                            PositionData pd = new PositionData(
                                position.Account, CommoditysType, position.Side.ToString(), position.Quantity, (position.TodayLongQty - position.TodayShortQty), (position.YdLongQty - position.YdShortQty), 
                                position.SumLongQty, position.SumShortQty,
                                position.AvgPrice == long.MinValue ? 0 : position.AvgPrice, position.LongAvgPrice == long.MinValue ? 0 : position.LongAvgPrice, position.ShortAvgPrice == long.MinValue ? 0 : position.ShortAvgPrice,
                                avgOpenPrice, avgClosePrice, position.BrokerID, position.Symbol, position.SymbolA, position.SymbolB, position.CurrencyToSystem, position.AccountName,
                                position.UsedMargin == long.MinValue ? "" : ((decimal)position.UsedMargin / 10000000000.0m).ToString("N"),
                                position.FrozenMargin == long.MinValue ? "" : ((decimal)position.FrozenMargin / 10000000000.0m).ToString("N"),
                                position.Commission == long.MinValue ? "" : ((decimal)position.Commission / 10000000000.0m).ToString("N"),
                                position.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.StrikePrice),
                                position.CallPut, 
                                position.SettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.SettlementPrice),
                                position.PrevSettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.PrevSettlementPrice),
                                "", "", "", 0, true, 0, position.LongFrozen, position.ShortFrozen,
                                position.LongFrozenAmount == long.MinValue ? 0 : (int)position.LongFrozenAmount,
                                position.ShortFrozenAmount == long.MinValue ? 0 : (int)position.ShortFrozenAmount,
                                position.OpenVolume, position.CloseVolume,
                                position.PositionCost == long.MinValue ? "" : ((decimal)position.PositionCost / 10000000000.0m).ToString("N"),
                                position.OpenCost == long.MinValue ? "" : ((decimal)position.OpenCost / 10000000000.0m).ToString("N"),
                                position.OpenAmount == long.MinValue ? "" : ((decimal)position.OpenAmount / 10000000000.0m).ToString("N"),
                                position.CloseAmount == long.MinValue ? "" : ((decimal)position.CloseAmount / 10000000000.0m).ToString("N"),
                                position.CloseProfitByDate == long.MinValue ? "" : ((decimal)position.CloseProfitByDate / 10000000000.0m).ToString("N"),
                                position.CloseProfitByTrade == long.MinValue ? "" : ((decimal)position.CloseProfitByTrade / 10000000000.0m).ToString("N"),
                                position.PreMargin == long.MinValue ? "" : ((decimal)position.PreMargin / 10000000000.0m).ToString("N"),
                                position.FrozenCash == long.MinValue ? "" : ((decimal)position.FrozenCash / 10000000000.0m).ToString("N"),
                                position.CashIn == long.MinValue ? "" : ((decimal)position.CashIn / 10000000000.0m).ToString("N"),
                                position.StrikeFrozen,
                                position.StrikeFrozenAmount == long.MinValue ? "" : ((decimal)position.StrikeFrozenAmount / 10000000000.0m).ToString("N"),
                                position.AbandonFrozen, SumCombLongPosition, SumCombShortPosition, position.CombLongFrozen, position.CombShortFrozen ,position.Covered,
                                position.TodayLongQty, position.TodayShortQty, position.YdLongQty, position.YdShortQty, position.WorkingLong, position.WorkingShort, transactTimeStr, position.Lock_ExecFrozen,
                                position.LongAvailable, position.ShortAvailable, position.TdBuyQty, position.TdSellQty, position.TdTotalQty, 
                                position.OpenPrice == long.MinValue ? 0 : position.OpenPrice, position.Exchange, expirationDate, spreadType, LongSelfCloseVolume, ShortSelfCloseVolume, SetPRIADJ);
                            // For Side 2 the cost is shown as negative. The "N" string is parsed
                            // back, which decimal.TryParse accepts with group separators:
                            // "2,500.00" becomes -2,500.00. A blank cost fails to parse and is
                            // replaced by a formatted zero.
                            if (position.Side == 2) //持仓成本负数显示
                            {
                                decimal tempPositionCost = 0;
                                decimal.TryParse(pd.PositionCost, out tempPositionCost);
                                pd.PositionCost = (-(Math.Abs(tempPositionCost))).ToString("N");
                            }
                            // The currency comes from the instrument info, not from the API
                            // record.
                            pd.CurrencyToClient = Util.GetInstrumentInfo(position.Symbol).Currency;
                            // The record refers to itself through dataobj.
                            pd.dataobj = pd;
                            // Symbols starting with TC.F. or TC.S. get a fixed Delta of 1, with
                            // Common.frac_Delta decimals. A frac_Delta of 2 builds "{0:F2}", which
                            // gives "1.00".
                            if (pd.Symbol.StartsWith("TC.F.") || pd.Symbol.StartsWith("TC.S."))
                            {
                                pd.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                            }
                            decimal dvalue = 0;
                            // Each shared dictionary is keyed by Account and Symbol joined with no
                            // separator, and the latest record overwrites the earlier value. Money
                            // fields are parsed back from their formatted strings. A blank
                            // (absent) field fails to parse and leaves any earlier value for that
                            // key in place.
                            if (decimal.TryParse(pd.UsedMargin, out dvalue)) Common.m_dict_UsedMargin[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.FrozenMargin, out dvalue)) Common.m_dict_FrozenMargin[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.Commission, out dvalue)) Common.m_dict_Commission[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.OpenAmount, out dvalue)) Common.m_dict_OpenAmount[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.CloseAmount, out dvalue)) Common.m_dict_CloseAmount[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.CloseProfitByDate, out dvalue)) Common.m_dict_CloseProfitByDate[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.CloseProfitByTrade, out dvalue)) Common.m_dict_CloseProfitByTrade[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.PreMargin, out dvalue)) Common.m_dict_PreMargin[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.FrozenCash, out dvalue)) Common.m_dict_FrozenCash[pd.Account + pd.Symbol] = dvalue;
                            if (decimal.TryParse(pd.CashIn, out dvalue)) Common.m_dict_CashIn[pd.Account + pd.Symbol] = dvalue;
                            // Non-string counts are stored unconditionally, so they always reflect
                            // the latest record.
                            Common.m_dict_StrikeFrozen[pd.Account + pd.Symbol] = pd.StrikeFrozen;
                            if (decimal.TryParse(pd.StrikeFrozenAmount, out dvalue)) Common.m_dict_StrikeFrozenAmount[pd.Account + pd.Symbol] = dvalue;
                            Common.m_dict_AbandonFrozen[pd.Account + pd.Symbol] = pd.AbandonFrozen;
                            Common.m_dict_CombLongPosition[pd.Account + pd.Symbol] = pd.CombLongPosition;
                            Common.m_dict_CombShortPosition[pd.Account + pd.Symbol] = pd.CombShortPosition;
                            Common.m_dict_CombLongFrozen[pd.Account + pd.Symbol] = pd.CombLongFrozen;
                            Common.m_dict_CombShortFrozen[pd.Account + pd.Symbol] = pd.CombShortFrozen;
                            // Each record is handed on only after the dictionaries hold its
                            // values.
                            this.SendMessageToUC4(pd, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged with the thread id and the loop continues.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                // Scans a ToList copy, so Remove on the real list does not disturb the
                // enumeration. An entry matches when BrokerID + "-" + Account equals AccMask:
                // broker B1 and account A1 match "B1-A1". Matching entries whose symbol was not
                // collected in this pass are dropped.
                foreach (var v in Common.list_all_position2.ToList().Where((x) => { return (x.BrokerID + "-" + x.Account == AccMask); }))
                {
                    if (!sub_list_position.Contains(v.Symbol))
                    {
                        v.IsShow = false;
                        v.Qty = 0;
                        v.SumLongQty = 0;
                        v.SumShortQty = 0;
                        v.CalcMarketValue();
                        v.TQty = 0;
                        v.YQty = 0;

                        // The entry is zeroed and hidden first, then taken out of the list.
                        Common.list_all_position2.Remove(v);
                    }
                }
                // The position update is sent once, after all records are processed and the cache
                // is pruned.
                Func.SendMessage(this, Define.MessageType.UserControl, "", "OrderManager_UpdatePosition");
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "send message OrderManager_UpdatePosition");

                // The refresh is sent once without a group, then once for each non-empty group ID
                // in dict_groupID_showAcc.
                Func.SendMessage(this, Define.MessageType.UserControl, null, "OrderManager_RefreshPositionData");
                foreach (string groupID in Common.dict_groupID_showAcc.Keys)
                {
                    if (groupID != "") Func.SendMessage(this, Define.MessageType.UserControl, groupID, "OrderManager_RefreshPositionData");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // This runs even when the outer try caught an exception, so a reload that fails
            // partway still reports success if itemCount is 0 or more.
            if (itemCount >= 0)
            {
                Func.SendMessage(this, Define.MessageType.UserControl, null, "OrderManager_PositionReloadOK");
            }
            else if (itemCount == -200)
            {
                Func.SendMessage(this, Define.MessageType.UserControl, 5, "OrderManager_ShowQueryPositionFailMsgWindow");
            }
        }
    }
}
