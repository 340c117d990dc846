/*
 * Keeps shared position, margin, closed-position and exercise collections in Common in step with
 * account data for the control's current groupID. Each incoming PositionData is merged into one of
 * two position lists, chosen by symbol, matching rows by Account, Symbol and BrokerID. Real-time
 * and non-real-time updates copy different field sets, and list_all_position_temp keeps the last
 * non-real-time record so that a row first created by a real-time update can be filled in. The Get
 * methods drop the group's old rows, post frontend loading messages and send one
 * TradeAPI.QueryAccountData request per broker-account in the group. Exceptions are logged with
 * the thread id and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using I4Framework;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TCoreAPI;
namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        #region[SendMessageToUC4]   更新部位資料
        /// <summary>
        /// Merges one position record into the shared lists. A row with the same Account, Symbol
        /// and BrokerID is updated in place. The record itself is added when no such row exists:
        /// always in the second-list path, but only for real-time updates in the other path.
        /// Afterwards the record's P&amp;L fields are cleared if the instrument has no point value.
        /// </summary>
        private void SendMessageToUC4(PositionData pdata, bool isRealTime)
        {
            try
            {             
                int index = -1;
                // Symbols containing any of these three substrings are kept in list_all_position2.
                // Every other symbol goes to list_all_position.
                if (pdata.Symbol.Contains("TC.F2") || pdata.Symbol.Contains("TC.O2") || pdata.Symbol.Contains("TC.FO"))
                {
                    index = -1;
                    // Iterates a ToList snapshot, so the loop does not enumerate the live list
                    // directly.
                    foreach (PositionData data in Common.list_all_position2.ToList())
                    {
                        // Account, Symbol and BrokerID together form the row key. Every row with
                        // that key is updated, not only the first.
                        if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                        {
                            index = Common.positionDatas2.IndexOf(data);
                            data.IsShow = true;
                            data.Time = pdata.Time;
                            // In this path a real-time update changes only IsShow and Time on the
                            // matched row.
                            if (isRealTime)
                            {
                            }
                            else
                            {
                                #region 非即時
                                // A non-real-time update copies product, quantity, margin, cost
                                // and price fields onto the existing row object. Because
                                // PositionData is a class, views that hold this object see the new
                                // values.
                                data.Product = pdata.Product;
                                
                                data.Side = pdata.Side;
                                
                                    data.Qty = pdata.Qty;
                                    data.SumLongQty = pdata.SumLongQty;
                                    data.SumShortQty = pdata.SumShortQty;
                                


                                data.TQty       = pdata.TQty;
                                data.YQty       = pdata.YQty;
                                
                                data.TodayLongQty = pdata.TodayLongQty;
                                data.TodayShortQty = pdata.TodayShortQty;
                                data.YdLongQty = pdata.YdLongQty;
                                data.YdShortQty = pdata.YdShortQty;
                                data.UsedMargin = pdata.UsedMargin;
                                data.FrozenMargin = pdata.FrozenMargin;
                                data.OpenCost = pdata.OpenCost;
                                
                                data.AvgPrice       = pdata.AvgPrice;
                                data.OpenPrice      = pdata.OpenPrice;
                                data.LongAvgPrice   = pdata.LongAvgPrice;
                                data.ShortAvgPrice  = pdata.ShortAvgPrice;
                                // Identity and contract fields such as exchange, broker, month,
                                // call/put, currency and strike are overwritten only when
                                // OrderManager_Jalrelor is "1". Otherwise the values already
                                // stored on the existing row are kept.
                                if (OrderManager_Jalrelor == "1")
                                {

                                    data.Exchange =pdata.Exchange;
                                    data.FutureOrOption = pdata.FutureOrOption;
                                    data.BrokerID = pdata.BrokerID;
                                    data.Month = pdata.Month;
                                    data.CallPut = pdata.CallPut;
                                    data.CurrencyToClient = pdata.CurrencyToClient;
                                    data.Time       = pdata.Time;

                                    data.TradingPrice   = pdata.TradingPrice;
                                    data.StrikePrice= pdata.StrikePrice;
                                }
                                // Derived cost and market values are recomputed from the fields
                                // just copied. The frontend is then asked to recalculate P&L for
                                // the key BrokerID-Account; for example, broker "B" with account
                                // "123" gives "B-123".
                                data.CalcOpenCost();
                                data.CalcPositionCost();
                                data.CalcMarketValue();
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, data.BrokerID + "-" + data.Account, "OrderManager_ReCalcPL");
                                #endregion
                            }
                        }
                    }
                    //更新所有部位資訊
                    index = -1;
                    // This second pass only checks whether the key already exists. It breaks on
                    // the first hit, and the Add below runs after the loop has finished.
                    foreach (PositionData data in Common.list_all_position2)
                    {
                        if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                        {
                            index = Common.list_all_position2.IndexOf(data);
                            break;
                        }
                    }
                    // The record object itself becomes the stored row. Later updates with the same
                    // key then modify this object through the loop above.
                    if (index < 0)
                        Common.list_all_position2.Add(pdata);
                }
                else
                {
                    // Same matching as the other path, but against list_all_position.
                    foreach (PositionData data in Common.list_all_position.ToList())
                    {
                        if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                        {
                            index = Common.positionDatas.IndexOf(data);
                            data.IsShow = true;
                            data.Time = pdata.Time;
                            // A real-time update refreshes quantities, average prices, frozen and
                            // available amounts, today's buy and sell totals and self-close
                            // volumes. It then recomputes derived values and requests a P&L
                            // recalculation.
                            if (isRealTime)
                            {
                                #region 即時
                                data.YQty = pdata.YQty;
                                data.YdLongQty = pdata.YdLongQty;
                                data.YdShortQty = pdata.YdShortQty;

                                data.Side = pdata.Side;
                                data.Qty = pdata.Qty;
                                data.SumLongQty = pdata.SumLongQty;
                                data.SumShortQty = pdata.SumShortQty;
                                data.TQty = pdata.TQty;
                                data.YQty = pdata.YQty;
                                data.TodayLongQty = pdata.TodayLongQty;
                                data.TodayShortQty = pdata.TodayShortQty;
                                data.YdLongQty = pdata.YdLongQty;
                                data.YdShortQty = pdata.YdShortQty;
                                data.LongAvgPrice = pdata.LongAvgPrice;
                                data.ShortAvgPrice = pdata.ShortAvgPrice;
                                data.AvgPrice = pdata.AvgPrice;
                                data.OpenPrice = pdata.OpenPrice;

                                data.FrozenAmount = pdata.FrozenAmount;
                                data.LongFrozen = pdata.LongFrozen;
                                data.ShortFrozen = pdata.ShortFrozen;
                                data.Covered = pdata.Covered;
                                data.WorkingLong = pdata.WorkingLong;
                                data.WorkingShort = pdata.WorkingShort;
                                data.Lock_ExecFrozen = pdata.Lock_ExecFrozen;
                                data.LongAvailable = pdata.LongAvailable;
                                data.ShortAvailable = pdata.ShortAvailable;

                                data.TodayBuyQty = pdata.TodayBuyQty;
                                data.TodaySellQty = pdata.TodaySellQty;
                                data.TodayTotalQty = pdata.TodayTotalQty;

                                data.LongSelfCloseVolume = pdata.LongSelfCloseVolume;
                                data.ShortSelfCloseVolume = pdata.ShortSelfCloseVolume;

                                data.CalcOpenCost();
                                data.CalcPositionCost();
                                data.CalcMarketValue();
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, data.BrokerID + "-" + data.Account, "OrderManager_ReCalcPL");
                                #endregion
                            }
                            else
                            {
                                #region 非即時
                                // A non-real-time update copies product, commission, option,
                                // margin, color, cost, profit and combination fields. This branch
                                // does not call the Calc methods or send the ReCalcPL message.
                                data.Product = pdata.Product;
                                data.Commission = pdata.Commission;
                                data.StrikePrice = pdata.StrikePrice;
                                data.CallPut = pdata.CallPut;
                                data.UsedMargin = pdata.UsedMargin;
                                data.FrozenMargin = pdata.FrozenMargin;
                                data.ColorSide = pdata.ColorSide;
                                data.ColorQty = pdata.ColorQty;
                                data.ColorAvgPrice = pdata.ColorAvgPrice;
                                data.PositionCost = pdata.PositionCost;
                                data.OpenCost = pdata.OpenCost;
                                data.OpenAmount = pdata.OpenAmount;
                                data.CloseAmount = pdata.CloseAmount;
                                data.CloseProfitByDate = pdata.CloseProfitByDate;
                                data.CloseProfitByTrade = pdata.CloseProfitByTrade;
                                data.PreMargin = pdata.PreMargin;
                                data.FrozenCash = pdata.FrozenCash;
                                data.CashIn = pdata.CashIn;
                                data.StrikeFrozen = pdata.StrikeFrozen;
                                data.StrikeFrozenAmount = pdata.StrikeFrozenAmount;
                                data.AbandonFrozen = pdata.AbandonFrozen;
                                data.CombLongPosition = pdata.CombLongPosition;
                                data.CombShortPosition = pdata.CombShortPosition;
                                data.CombLongFrozen = pdata.CombLongFrozen;
                                data.CombShortFrozen = pdata.CombShortFrozen;
                                #endregion
                            }
                        }
                    }
                    //更新所有部位資訊
                    index = -1;
                    // Checks the live list for the key. The result decides below whether the
                    // record must be added.
                    foreach (PositionData data in Common.list_all_position)
                    {
                        if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                        {
                            index = Common.list_all_position.IndexOf(data);
                            break;
                        }
                    }
                    //資料缺失時更新另存
                    if (index < 0 && isRealTime)
                    {
                        // The record is added first and then filled from the saved non-real-time
                        // copy. This works because the object in the list is the same one being
                        // written. If no saved copy matches, those fields keep whatever the record
                        // arrived with.
                        Common.list_all_position.Add(pdata);
                        // Only the first saved record with the same key is used; the break stops
                        // the search there.
                        foreach (PositionData data in Common.list_all_position_temp)
                        {
                            if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                            {
                                pdata.Product = data.Product;
                                pdata.Commission = data.Commission;
                                pdata.StrikePrice = data.StrikePrice;
                                pdata.CallPut = data.CallPut;
                                pdata.UsedMargin = data.UsedMargin;
                                pdata.FrozenMargin = data.FrozenMargin;
                                pdata.ColorSide = data.ColorSide;
                                pdata.ColorQty = data.ColorQty;
                                pdata.ColorAvgPrice = data.ColorAvgPrice;
                                pdata.PositionCost = data.PositionCost;
                                pdata.OpenAmount = data.OpenAmount;
                                pdata.CloseAmount = data.CloseAmount;
                                pdata.CloseProfitByDate = data.CloseProfitByDate;
                                pdata.CloseProfitByTrade = data.CloseProfitByTrade;
                                pdata.PreMargin = data.PreMargin;
                                pdata.FrozenCash = data.FrozenCash;
                                pdata.CashIn = data.CashIn;
                                pdata.StrikeFrozen = data.StrikeFrozen;
                                pdata.StrikeFrozenAmount = data.StrikeFrozenAmount;
                                pdata.AbandonFrozen = data.AbandonFrozen;
                                pdata.CombLongPosition = data.CombLongPosition;
                                pdata.CombShortPosition = data.CombShortPosition;
                                pdata.CombLongFrozen = data.CombLongFrozen;
                                pdata.CombShortFrozen = data.CombShortFrozen;
                                break;
                            }
                        }
                    }
                    //每個 account_map 都存一份，以免重新合計 account_sum 的資料後，計算未實現損益出錯
                    if (!isRealTime)
                    {
                        int idx2 = -1;
                        // Finds any earlier saved record for the key so that it can be replaced.
                        foreach (PositionData data in Common.list_all_position_temp)
                        {
                            if (pdata.Account == data.Account && pdata.Symbol == data.Symbol && pdata.BrokerID == data.BrokerID)
                            {
                                idx2 = Common.list_all_position_temp.IndexOf(data);
                                break;
                            }
                        }
                        // Removing before adding keeps at most one saved record per key. For
                        // example, two non-real-time updates for "B", "123" and one symbol leave
                        // only the second.
                        if (idx2 >= 0)
                            Common.list_all_position_temp.RemoveAt(idx2);

                        // The saved entry is the record object itself, not a copy of its fields.
                        Common.list_all_position_temp.Add(pdata);
                    }
                }
                // The point value is looked up for every record, whichever branch ran above.
                TCoreAPI.Util.InstrumentInfo ins = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                string sPointValue = ins.PointValue;

                // With an empty point value, DayPL and OpenPL are set to long.MinValue and their
                // color fields to 0. This is written to the record itself, so it reaches a stored
                // list only where that object was added or saved above.
                if (sPointValue == "")
                {
                    pdata.DayPL = long.MinValue;
                    pdata.ColorDayPL = 0;
                    pdata.OpenPL = long.MinValue;
                    pdata.ColorOpenPL = 0;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the thread id, message and stack trace. It is not
                // rethrown, so the caller cannot tell that the update stopped partway.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus._Exception_, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        } 
        #endregion
        #region[SendMessageToExerciseStatus] 更新行使相關資訊
        /// <summary>
        /// Stores one exercise record in the shared exerciseDatas collection.
        /// </summary>
        private void SendMessageToExerciseStatus(ExerciseData edata)
        {
            try
            {
                int index = -1;
                // index is always -1 at this point, so every call inserts. There is no check for
                // duplicates.
                if (index < 0)
                {
                    // Inserting at position 0 keeps the newest record first. For example, records
                    // A then B end up in the order B, A.
                    Common.exerciseDatas.Insert(0, edata);//從陣列前頭塞入
                } 
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus._Exception_, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region[GetStrategyName]策略類別轉換成文字
        /// <summary>
        /// Turns a strategy code string into localized text through resource keys. Codes pair up
        /// onto the same key: 1 and 3, 2 and 4, 5 and 12, 6 and 11, 7 and 10, 8 and 9.
        /// </summary>
        public static string GetStrategyName(string strategyNo)
        {
            string strategyY = "";

            // For example, "12" maps to Strategy.k02. Any code not listed, including null or "0",
            // returns the empty string set above.
            switch (strategyNo)
            {
                case "1":
                case "3":
                    strategyY = Func.GetResource("Strategy.k00", "").ToString();
                    break;
                case "2":
                case "4":
                    strategyY = Func.GetResource("Strategy.k01", "").ToString();
                    break;
                case "5":
                case "12":
                    strategyY = Func.GetResource("Strategy.k02", "").ToString();
                    break;
                case "6":
                case "11":
                    strategyY = Func.GetResource("Strategy.k03", "").ToString();
                    break;
                case "7":
                case "10":
                    strategyY = Func.GetResource("Strategy.k04", "").ToString();
                    break;
                case "8":
                case "9":
                    strategyY = Func.GetResource("Strategy.k05", "").ToString();
                    break;
            }
            return strategyY;
        }
        #endregion
        #region[SendMessageToUC5]   UC5 更新
        private void SendMessageToUC5(PositionData pdata)
        {
         
        } 
        #endregion
        #region[GetClosedPositionData]  更新已平倉資料
        /// <summary>
        /// Starts a closed-position reload for groupID. It clears the shared closed-position
        /// collections, shows a loading indicator, then sends a type 12 account query for each
        /// broker-account in the group that has an accountMap entry.
        /// </summary>
        private void GetClosedPositionData()
        {
            try
            {
              
                // Both collections are cleared before any query is sent, so rows from every
                // account, not only this group, are dropped.
                Common.closedPositionDatas.Clear();
                Common.closedPositionSummary.Clear();

                // The loading message is sent at Normal dispatcher priority before the queries go
                // out.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, null, DispatcherPriority.Normal, "OrderManager_ShowLoadingClosedPosition");
                
                // Debug logging only: it writes every group id known to dict_groupID_showAcc,
                // followed by the current groupID.
                foreach (string test in Common.dict_groupID_showAcc.Keys)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetClosedPosition] g_id=" + test);
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetClosedPosition] groupID=" + groupID);
                // Entries are broker-account strings such as "B-123". The ToList snapshot keeps
                // the loop independent of later changes to the group's collection.
                foreach (var acc in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetClosedPosition] broker_acc=" + acc);
                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetClosedPosition] key=" + key);
                        // Matching is by prefix and by the entry's broker and account: the first
                        // accountMap key that starts with the broker-account string and belongs to
                        // that broker-account is queried, and the loop then breaks, so only one
                        // query goes out per entry in the group. For example, the entry "B-123"
                        // does not match a key whose entry belongs to account "1234".
                        if (key.StartsWith(acc) && Common.accountMap[key].BrokerID + "-" + Common.accountMap[key].Account == acc)
                        {
                            var adAcc = Common.accountMap[key];
                            // The broker-account is added to list_doingQueryClosedPosition just
                            // before its query is sent, so the list holds one entry per query
                            // issued by this call.
                            list_doingQueryClosedPosition.Add(adAcc.BrokerID + "-" + adAcc.Account);
                            TradeAPI.QueryAccountData(12, adAcc.BrokerID, adAcc.Account);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetClosedPosition] QueryAccountData BrokerID=" + adAcc.BrokerID + " Account=" + adAcc.Account);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus._Exception_, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        } 
        #endregion
        #region[GetMarginData] 保證金查詢
        /// <summary>
        /// Starts a margin reload for groupID. For each broker-account with a matching accountMap
        /// key, it drops that account's old MarginData rows and sends a type 5 query.
        /// </summary>
        private void GetMarginData()
        {
            try
            {
                // The loading indicator is shown before any query. The ContextIdle message below
                // is the only path in this method that signals completion when nothing was
                // queried.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, null,DispatcherPriority.Normal, "OrderManager_ShowLoadingMargin");
                bool isQuery = false ; //判斷是否有送出查詢
                foreach (var a in Common.dict_groupID_showAcc[groupID].ToList())  //dict_groupID_showAcc [broker_acc , broker+acc+subacc] 可能同個 g_id 跨 broker 
                {
                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        if (key.StartsWith(a) && Common.accountMap[key].BrokerID + "-" + Common.accountMap[key].Account == a)
                        {
                            // marginData is read through Cast<MarginData>().ToList(), so removals
                            // act on the live collection while iterating a copy.
                            foreach (var data  in Common.marginData.Cast<MarginData>().ToList())
                            {
                                // Rows are removed only for accounts that also match an accountMap
                                // key. Rows for group accounts without a match are left as they
                                // are.
                                if (data.BrokerID + "-" + data.Account == a)
                                    Common.marginData.Remove(data);
                            }
                            var adAcc = Common.accountMap[key];
                            // Query type 5 is sent once per matched broker-account, because of the
                            // break below.
                            TradeAPI.QueryAccountData(5, adAcc.BrokerID, adAcc.Account);
                            isQuery = true;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetMarginData] QueryAccountData BrokerID=" + adAcc.BrokerID + " Account=" + adAcc.Account);
                            break;
                        }
                    }
                }
                if(isQuery  == false ) // 完全沒有查詢動作時 ,讓畫面與變數釋出
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, null, DispatcherPriority.ContextIdle, "OrderManager_MarginReloadOK"); //加priority 以免UI更新未完 就被close
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus._Exception_, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region[GetPositionData] 查詢部位
        /// <summary>
        /// Starts a position reload for groupID. It removes the group's rows from all four position
        /// collections, refreshes and shows loading on the frontend, then queries each matched
        /// broker-account.
        /// </summary>
        private void GetPositionData()
        {
            try
            {
                // Only rows whose BrokerID-Account is in the current group are removed. Rows of
                // other groups stay. list_all_position_temp is not touched, so its saved values
                // remain available to SendMessageToUC4 for refilling rows.
                var temPosition = (Common.list_all_position.ToList());
                foreach (var pp in temPosition)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(pp.BrokerID + "-" + pp.Account))
                        Common.list_all_position.Remove(pp);
                }
                // The lock on positionDatas is taken separately for each removal. The ToList
                // snapshot is taken outside the lock.
                foreach (var pp in Common.positionDatas.ToList())
                {
                    lock (Common.positionDatas)
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(pp.BrokerID + "-" + pp.Account))
                            Common.positionDatas.Remove(pp);
                    }
                }
                
                // The same group filter is applied to the second pair of lists, which hold the
                // TC.F2, TC.O2 and TC.FO symbols.
                foreach (var pp in Common.list_all_position2.ToList())
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(pp.BrokerID + "-" + pp.Account))
                        Common.list_all_position2.Remove(pp);
                }
                foreach (var pp in Common.positionDatas2.ToList())
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(pp.BrokerID + "-" + pp.Account))
                        Common.positionDatas2.Remove(pp);
                }
                
                // The refresh is sent after the removals, so the frontend is asked to redraw
                // without the group's old rows before the loading indicator and the queries.
                I4Framework.Func.SendMessage(this, Define.MessageType.Frontend, null, "OrderManager_RefreshPositionData");

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, null, DispatcherPriority.Normal,"OrderManager_ShowLoadingPosition");

                bool isQuery = false;
                foreach (var a in Common.dict_groupID_showAcc[groupID].ToList())  //dict_groupID_showAcc [broker_acc , broker+acc+subacc] 可能同個 g_id 跨 broker 
                {
                    foreach (string key in Common.accountMap.Keys.ToList())
                    {
                        if (key.StartsWith(a) && Common.accountMap[key].BrokerID + "-" + Common.accountMap[key].Account == a)
                        {
                            var adAcc = Common.accountMap[key];
                            // The query type is 6 by default and 10 when the app setting
                            // QuerySumPositionOnly is "1". The setting is read again for each
                            // matched account.
                            int type = 6;

                            string settingValue = Func.GetAppGlobalPermanentData("QuerySumPositionOnly", "0", false);
                            if (settingValue == "1")
                                type = 10;   
                            TradeAPI.QueryAccountData(type, adAcc.BrokerID, adAcc.Account);
                            isQuery = true;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + "[GetPositionData] QueryAccountData BrokerID=" + adAcc.BrokerID + " Account=" + adAcc.Account + " Type="+ type);
                            break;
                        }
                    }
                }
                // If no broker-account in the group matched an accountMap key, this ContextIdle
                // message is the only completion signal the frontend gets from this call.
                if (isQuery == false) // 完全沒有查詢動作時 ,讓畫面與變數釋出
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Frontend, null, DispatcherPriority.ContextIdle, "OrderManager_PositionReloadOK");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus._Exception_, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
