/*
 * Manages the chart control's registries and quote feed. One part keeps the child visuals and
 * lookup tables: the time scale, the technical components and real-time listeners, and per-row
 * maps of containers, main K-bars, scales and scale limits. Row indices in these maps step by a
 * fixed count. The other part handles quote API callbacks. Connection and symbol-lookup events set
 * shared flags (isQuoteApiConnected, isOnSymbolLookupUpdate, isCloseing), and whichever of the two
 * arrives second requests K data through TC_GetKData. Each stock, future or option tick becomes a
 * KData, updates today's summary row on the dispatcher and is tested against the trading sessions.
 * Its time is rounded up to the minute, it is handed to setNowData for the matching symbol's
 * lists, and it then triggers a full redraw or a timed redraw of the last bar.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Reflection;
using ValleTix.Components.Base;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using ValleTix.Components;
using ValleTix.Container;
using TCoreAPI;
using DataColumn = System.Data.DataColumn;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Builds the time scale, keeps it in the timeLine field and places it in column 0 of
        /// grid_time at row irow, with the given style.
        /// </summary>
        public void AddTimeScale(Grid grid_time, Style style, int irow = 0)
        {
            // The time scale is created by type name from the ValleTix assembly. The instance is
            // only set up and added when the cast to TimeScale succeeds.
            Type type = Assembly.Load("ValleTix").GetType("ValleTix.Components.TimeScale");
            timeLine = Activator.CreateInstance(type) as TimeScale;
            if (timeLine != null)
            {
                // Gives the new time scale a reference to this control before it is styled and
                // added to the grid.
                timeLine.setComponet(this);
                timeLine.Style = style;
                // Binds the scale's Background to the global ChartBackground setting, so its
                // colour follows that setting instead of staying at a fixed value.
                TC_SetGlobalBinding(timeLine, BackgroundProperty, GlobalSettingKey.ChartBackground, null);
                Grid.SetColumn(timeLine, 0);
                Grid.SetRow(timeLine, irow);
                grid_time.Children.Add(timeLine);
            }
        }

        /// <summary>
        /// 增加即時損益的接口
        /// </summary>
        /// <param name="rt"></param>
        public void TC_AddRTcontrol(RealTimeInterface rt)
        {
            // Every listener added here later receives its own clone of each main-symbol tick,
            // from inside the dispatcher callback in QuoteAPI_OnQuoteDataSyn.
            RTList.Add(rt);
        }

        /// <summary>
        /// Registers a technical component, then rebuilds IsNeedGreeksUpdate from the whole list
        /// rather than only from the new item.
        /// </summary>
        public void TC_AddComponent(BaseControl tech)
        {
            techList.Add(tech);

            // The flag is reset first and set again only if some component's runtime type name is
            // exactly OptGreeks, OptMA or OptVol. A type with any other short name does not count,
            // even if it derives from one of these.
            IsNeedGreeksUpdate = false;
            foreach (var comp in techList)
            {
                if (comp.GetType().Name == "OptGreeks" || comp.GetType().Name == "OptMA" || comp.GetType().Name == "OptVol")
                {
                    IsNeedGreeksUpdate = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Removing a component that is not registered changes nothing, and the Greeks flag is left
        /// as it was.
        /// </summary>
        public void TC_RemoveComponent(BaseControl tech)
        {
            if (techList.Contains(tech))
            {
                techList.Remove(tech);

                // Same rescan as in TC_AddComponent. The flag stays true only while at least one
                // matching component remains after the removal.
                IsNeedGreeksUpdate = false;
                foreach (var comp in techList)
                {
                    if (comp.GetType().Name == "OptGreeks" || comp.GetType().Name == "OptMA" || comp.GetType().Name == "OptVol")
                    {
                        IsNeedGreeksUpdate = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes one chart row and closes the gap. Rows are keyed by irow in steps of icnt, so
        /// row n has key n*icnt. Each later row's scale max, scale min and container move down one
        /// step, and the highest key is dropped. For example, with three rows keyed 0, 2 and 4,
        /// removing irow 2 makes the count 2. Entries at key 4 are copied to key 2, and then key 4
        /// is removed.
        /// </summary>
        public void TC_RemoveRow(int irow, int icnt = 2)
        {
            // The count is decremented before any comparison, so every test below is against the
            // row count after removal.
            TC_ValleTixRowCount--;

            // When the removed row was the last one (new count equals irow/icnt), nothing needs
            // shifting, and only its container entry is removed on this path.
            if (TC_ValleTixRowCount == irow / icnt)
            {
                mapTechContainers.Remove(irow);
                return;
            }

            int j = 0;
            // Loops while rows above the current position remain. With irow 0, icnt 2 and a new
            // count of 2, the loop runs for newRow 2 and then newRow 4, and stops when (0+4)/2 is
            // no longer below 2.
            while (TC_ValleTixRowCount > (irow + icnt * j) / icnt)
            {
                j++;
                var newRow = irow + icnt * j;
                if (mapScaleMaxList.ContainsKey(newRow))
                {
                    // Copies the next row's limits one step down, only where that row had a stored
                    // value, through the same setters and getters used elsewhere for scale limits.
                    TC_SetScaleMax(newRow - icnt, TC_GetScaleMax(newRow));
                }
                if (mapScaleMinList.ContainsKey(newRow))
                {
                    TC_SetScaleMin(newRow - icnt, TC_GetScaleMin(newRow));
                }
                if (mapTechContainers.ContainsKey(newRow))
                {
                    mapTechContainers[newRow - icnt] = mapTechContainers[newRow];
                }
                // Once newRow is the former last row (its index newRow/icnt equals the new count),
                // its three map entries are removed, because their values now sit one step lower.
                if (TC_ValleTixRowCount == newRow/icnt)
                {
                    mapScaleMaxList.Remove(newRow);
                    mapScaleMinList.Remove(newRow);
                    mapTechContainers.Remove(newRow);
                }
            }
        }

        public void TC_AddTechContainer(ValleTixContainer techcontainer)
        {
            // Keyed by the container's own rowIndex, so a second container for the same row
            // replaces the first.
            mapTechContainers[techcontainer.rowIndex] = techcontainer;
        }

        /// <summary>
        /// Returns null for rows with no registered container, so callers must check before use.
        /// </summary>
        public ValleTixContainer TC_GetTechContainer(int row)
        {
            if (mapTechContainers.ContainsKey(row))
            {
                return mapTechContainers[row];
            }
            return null;
        }

        /// <summary>
        /// Row 0 is the default. Returns null when no main K-bar was registered for that row.
        /// </summary>
        public BaseControl TC_GetMainKBar(int row = 0)
        {
            if (mapMainKBar.ContainsKey(row))
            {
                return mapMainKBar[row];
            }
            return null;
        }

        public void TC_AddMainKBar(BaseControl tech)
        {
            // Keyed by the component's TC_row, so each row holds at most one main K-bar and the
            // latest one registered wins.
            mapMainKBar[tech.TC_row] = tech;
        }

        public void TC_AddMainScale(BaseScale techScale)
        {
            // Keyed by TC_row, so a later scale for the same row replaces the earlier one.
            mapScaleList[techScale.TC_row] = techScale;
        }

        /// <summary>
        /// Removing a row's scale also discards that row's stored max and min limits, so a scale
        /// added later for the row starts without them.
        /// </summary>
        public void TC_RemoveMainScale(BaseScale techScale)
        {
            var index = techScale.TC_row;
            mapScaleList.Remove(index);
            mapScaleMaxList.Remove(index);
            mapScaleMinList.Remove(index);
        }

        /// <summary>
        /// Returns null when the row has no registered scale.
        /// </summary>
        public BaseScale TC_GetMainScale(int row)
        {
            if (mapScaleList.ContainsKey(row))
            {
                return mapScaleList[row];
            }
            return null;
        }

        public void TC_SendMessage(TechInterface tech, string message)
        {
            // Sends the message as a Notify in this control's M_GroupName group, with the given
            // component as sender.
            Func.SendMessage(tech, MessageType.Notify, message, M_GroupName);
        }

        /// <summary>
        /// 訂閱Topic訊息
        /// </summary>
        public void subTopic()
        {
            // The topic name is taken from the app property I3TOPIC / i3_changesymbol, the same
            // lookup QuoteAPI_OnSetTopic compares against.
            SystemLogger(LogStatus.HINT, this, "QuoteAPI_subTopic");
            string subTopoc = Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString();
            // The name is recorded even when the API is not connected, so QuoteAPI_OnSetTopic will
            // accept messages for it. The API subscription itself is only sent when connected and
            // not closing.
            quoteSubTopicList.Add(subTopoc);
            if ((QuoteAPI != null) && isQuoteApiConnected && !isCloseing)
            {
                QuoteAPI.TopicSub(subTopoc);
            }
        }

        /// <summary>
        /// 對指定的Topic送訊號
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="iParam"></param>
        /// <param name="strParam"></param>
        public void PublicTopic(string strTopic, int iParam, string strParam)
        {

            // Publishing is skipped, without notice, when there is no API object, the API is not
            // connected or the control is closing.
            if ((QuoteAPI != null) && isQuoteApiConnected && !isCloseing)
            {
                // The publish call runs on a new thread, so the caller does not wait for the API.
                // Any exception there is only logged with its stack trace.
                Thread threadQuoteAPI = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        SystemLogger(LogStatus.HINT, this, m_Name + ":PublicTopic:" + strTopic);
                        object pvParam = null;
                        // pvParam is passed by reference as null. Any value the API writes back is
                        // not used.
                        QuoteAPI.TopicPublish(strTopic, iParam, strParam, ref pvParam);
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(LogStatus.WARN, this, ex.StackTrace);
                    }
                }));
                threadQuoteAPI.Start();
            }
        }

        /// <summary>
        /// Handles only MsgType 2. Within it, codes 1, 0 and 5 are acted on, and all other types
        /// and codes are ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // 2: connection message
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 1:
                        // connected
                        if (!isSetSubscriptionLevel && !isCloseing)
                        {
                            {
                                // The flag is set before the thread starts, so repeated connect
                                // messages do not start it again. The disconnect case resets it
                                // for the next connection.
                                isSetSubscriptionLevel = true;
                                SystemLogger(LogStatus.HINT, this, m_Name + ":QuoteAPI TC Connected Not SetSubscriptionLevel(1) : " + M_StatusChange + " Symbol:" + m_symbol);
                                Thread SetSubscriptionLevelThread = new Thread(new ThreadStart(() =>
                                {
                                    try
                                    {
                                        SystemLogger(LogStatus.HINT, this, m_Name + ":QuoteAPI TC Connected SetSubscriptionLevel(1) : " + M_StatusChange + " Symbol:" + m_symbol);
                                    }
                                    catch (Exception ex)
                                    {
                                        SystemLogger(LogStatus.WARN, this, ex.StackTrace);
                                    }
                                }));
                                // The thread runs at AboveNormal priority and logs the connected
                                // state with the status group and current symbol.
                                SetSubscriptionLevelThread.Priority = ThreadPriority.AboveNormal;
                                SetSubscriptionLevelThread.Start();
                            }
                        }
                        SystemLogger(LogStatus.HINT, this, m_Name + ":QuoteAPI TC Connected : " + M_StatusChange + " Symbol:" + m_symbol);
                        // K data is requested here only when this is the first connect since a
                        // disconnect (isQuoteApiConnected is still false) and symbol lookup has
                        // already finished. If lookup finishes later,
                        // QuoteAPI_OnSymbolLookupUpdate makes the request instead.
                        if (m_symbol != "" && !isQuoteApiConnected && isOnSymbolLookupUpdate)
                        {
                            // The request uses the _temp copies of the symbols rather than the
                            // live fields.
                            m_symbol_temp = m_symbol;
                            m_symbol2_temp = m_symbol2;
                            SystemLogger(LogStatus.HINT, this, m_Name + ":QuoteAPI TC Connected GetKData " + m_symbol_temp);
                            TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
                        }
                        // Set only after the check above, so that check sees the state from before
                        // this message.
                        isQuoteApiConnected = true;
                        break;
                    case 0:
                        // disconnected
                        SystemLogger(LogStatus.HINT, this, "TC Disconnected");
                        isSetSubscriptionLevel = false;
                        // Clearing both flags means the next connect and the next lookup update
                        // must both arrive again before K data is reloaded.
                        isQuoteApiConnected = false;
                        isOnSymbolLookupUpdate = false;
                        break;

                    case 5:
                        //交易開始
                        SystemLogger(LogStatus.HINT, this, "PRODUCT Clear:" + MsgString);
                        // MsgString holds the product name. An empty or whitespace name does
                        // nothing.
                        string name = MsgString;
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            // IndexOf(name) == 0 means the symbol starts with the name. With name
                            // "AB", symbol "AB123" matches and "XAB" does not.
                            if (!string.IsNullOrWhiteSpace(m_symbol) && m_symbol.IndexOf(name) == 0)
                            {
                                // Symbol info is refreshed and orders for the name are cancelled
                                // right away. The recovery is queued on the UI dispatcher with
                                // BeginInvoke, so it runs later, and this callback does not wait
                                // for it.
                                TC_GetSymbolInfo(m_symbol);
                                CancelOrder(name, "", "", 0);
                                this.Dispatcher.BeginInvoke(
                                    DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        TC_forceRecovery();
                                    }));
                            }

                            if (!string.IsNullOrWhiteSpace(m_symbol2) && m_symbol2.IndexOf(name) == 0)
                            {
                                // The second symbol is checked on its own. If both symbols start
                                // with the name, info refresh, cancel and recovery all happen
                                // twice.
                                TC_GetSymbolInfo(m_symbol2);
                                CancelOrder(name, "", "", 0);
                                this.Dispatcher.BeginInvoke(
                                    DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        TC_forceRecovery();
                                    }));
                            }
                        }
                        break;
                }
            }
        }

        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // Topics never added by subTopic are ignored, and so is every topic while the control
            // is closing.
            if (!quoteSubTopicList.Contains(strTopic) || isCloseing) return;
            SystemLogger(LogStatus.HINT, this, "QuoteAPI_OnSetTopic:" + strTopic + ", Param:" + strParam);

            // Compared against the same app property subTopic used, so only the change-symbol
            // topic is handled.
            if (strTopic == Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString())
            {
                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                data.Symbol = strParam;
                // The security name is looked up only while connected, and the first lookup result
                // is used. With no connection or an empty result, SecurityName keeps its default.
                if (isQuoteApiConnected)
                {
                    List<string> list = Quote.SymbolLookup(QuoteAPI, 0, strParam);
                    if (list != null && list.Count > 0)
                    {
                        data.SecurityName = list[0];
                    }
                }
                // The symbol-change data goes out as a Notify in the "i3SendTopic" group.
                Func.SendMessage(this, MessageType.Notify, data, "i3SendTopic");
            }
        }

        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            // The old value is kept so that K data is only requested by the first lookup update
            // after a disconnect, not by every later one.
            bool oldIsOnSymbolLookupUpdate = isOnSymbolLookupUpdate;
            SystemLogger(LogStatus.HINT, this, "QuoteAPI_OnSymbolLookupUpdate Symbol:" + m_symbol + " pre status:" + isOnSymbolLookupUpdate.ToString());
            isOnSymbolLookupUpdate = true;
            // The charts load the symbols they hold back once quotes and symbol lookup are ready.
            if (isQuoteApiConnected)
                Func.SendMessage(this, MessageType.Notify, "QuoteConnect", M_StatusChange);

            // With no main symbol there is nothing to name or load. The QuoteConnect notice above
            // is still sent.
            if (string.IsNullOrEmpty(m_symbol))
            {
                return;
            }
            string str = "";
            string nameext = "";
            string name2Ext = "";
            // Builds the display name as "[Formula ]name1[ - name2]". With Formula "F", main name
            // "A" and second name "B", the result is "F A - B".
            if (!string.IsNullOrEmpty(Formula))
            {
                str += Formula + " ";
            }
            nameext = TC_GetSymbolName(m_symbol);
            str += nameext;
            if (!string.IsNullOrEmpty(m_symbol2))
            {
                name2Ext = TC_GetSymbolName(m_symbol2);
            }
            if (!string.IsNullOrEmpty(m_symbol2))
            {
                str += " - " + name2Ext;
            }
            TC_SymbolName = str;
            try
            {
                // Writes the name into the first row of today's table. Any exception, such as the
                // table having no rows yet, is swallowed.
                todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;
            }
            catch (Exception)
            {
            }

            // Counterpart to the connect handler. Loads K data when the API is already connected,
            // IsOrderDataIng is false and this is the first lookup update since the last
            // disconnect.
            if (isQuoteApiConnected && !IsOrderDataIng && !oldIsOnSymbolLookupUpdate)
            {
                m_symbol_temp = m_symbol;
                m_symbol2_temp = m_symbol2;
                TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
            }
        }

        /// <summary>
        /// DataType 1 carries a tick, handled for SecurityType 1 (stock), 2 (future) or 3 (option).
        /// DataType 6 carries Greeks. A tick that passes every check ends in setNowData and a
        /// redraw. Any exception inside the tick path is logged and that tick is dropped.
        /// </summary>
        private void QuoteAPI_OnQuoteDataSyn(int SecurityType, int DataType, object QuoteData, string bstrModifiedFields)
        {

            KData nData;
            bool drawLast = false;
            bool drawLastX = false;

            string nSymbol = "";
            string nMonth = "";
            // long.MinValue marks a missing price throughout this method. RefPrice falls back to
            // YClose when it is missing.
            long RefPrice = 0;
            long YClose = 0;

            switch (DataType)
            {
                case 1:
                    {
                        try
                        {
                            // Stays 0 for stocks. For futures and options it is parsed from Month,
                            // and TryParse leaves it 0 when parsing fails.
                            int nYyyyMM = 0;
                            nData = new KData();

                            switch (SecurityType)
                            {
                                case 1:
                                    // 1:股票報價     
                                    GarviRex.QuoteDataStock stockQuoteData = (GarviRex.QuoteDataStock)QuoteData;
                                    // Ticks for other symbols are dropped unless IsComparedSymbol
                                    // accepts them. The same test opens the future and option
                                    // branches.
                                    if ((stockQuoteData.Symbol != m_symbol) && (stockQuoteData.Symbol != m_symbol2) && !IsComparedSymbol(stockQuoteData.Symbol))
                                    {
                                        return;
                                    }
                                    nSymbol = stockQuoteData.Symbol;
                                    nData.utcDate = stockQuoteData.TradeDate;
                                    nData.utcTime = stockQuoteData.FilledTime;
                                    nData.Open = stockQuoteData.OpeningPrice;
                                    nData.High = stockQuoteData.HighPrice;
                                    nData.Low = stockQuoteData.LowPrice;
                                    nData.Close = stockQuoteData.TradingPrice;
                                    nData.Volume = stockQuoteData.TradeQuantity;
                                    nData.todayVolume = stockQuoteData.TradeVolume;
                                    RefPrice = stockQuoteData.ReferencePrice;
                                    YClose = stockQuoteData.YClosedPrice;
                                    break;

                                case 2:

                                    // 2:期貨報價 
                                    GarviRex.QuoteDataFuture futureQuoteData = (GarviRex.QuoteDataFuture)QuoteData;
                                    if ((futureQuoteData.Symbol != m_symbol) && (futureQuoteData.Symbol != m_symbol2) && !IsComparedSymbol(futureQuoteData.Symbol))
                                    {
                                        return;
                                    }
                                    // The parsed month is used later: with a positive month and
                                    // zero tick and day volume, the tick is ignored.
                                    int.TryParse(futureQuoteData.Month, out nYyyyMM);

                                    nData.utcDate = futureQuoteData.TradeDate;
                                    nData.utcTime = futureQuoteData.FilledTime;
                                    nData.Open = futureQuoteData.OpeningPrice;
                                    nData.High = futureQuoteData.HighPrice;
                                    nData.Low = futureQuoteData.LowPrice;
                                    nData.Close = futureQuoteData.TradingPrice;
                                    nData.todayVolume = futureQuoteData.TradeVolume;
                                    // For symbols that isTWFSymbol accepts, outside m_type 4, and
                                    // when the value at index 101 is positive, the values at
                                    // indices 132 to 137 are copied into the TA fields.
                                    if (isTWFSymbol(futureQuoteData.Symbol))
                                    {
                                        if (futureQuoteData.GetValueFromIndex(101) > 0 && m_type != 4)
                                        {
                                            nData.TAOPEN = futureQuoteData.GetValueFromIndex(132);
                                            nData.TAHIGH = futureQuoteData.GetValueFromIndex(133);
                                            nData.TALOW = futureQuoteData.GetValueFromIndex(134);
                                            nData.TACLOSE = futureQuoteData.GetValueFromIndex(135);
                                            nData.TAVOL = futureQuoteData.GetValueFromIndex(136);
                                            nData.TATRADINGDATE = futureQuoteData.GetValueFromIndex(137);
                                            // Compared while utcDate still holds the quote's own
                                            // TradeDate. Open, high, low or close that are 0 or
                                            // missing are filled from the matching TA values only
                                            // when the dates agree.
                                            if (nData.utcDate == nData.TATRADINGDATE)
                                            {
                                                if (nData.Open == 0 || nData.Open == long.MinValue)
                                                {
                                                    nData.Open = nData.TAOPEN;
                                                }
                                                if (nData.High == 0 || nData.High == long.MinValue)
                                                {
                                                    nData.High = nData.TAHIGH;
                                                }
                                                if (nData.Low == 0 || nData.Low == long.MinValue)
                                                {
                                                    nData.Low = nData.TALOW;
                                                }
                                                if (nData.Close == 0 || nData.Close == long.MinValue)
                                                {
                                                    nData.Close = nData.TACLOSE;
                                                }
                                            }
                                            // After the fill, the bar date is replaced by the
                                            // index-101 value. For these symbols the rest of the
                                            // method works on that date.
                                            nData.utcDate = (int)futureQuoteData.GetValueFromIndex(101);
                                        }
                                    }
                                    else if ((int)futureQuoteData.GetValueFromIndex(127) > 0)
                                    {
                                        nData.utcDate = (int)futureQuoteData.GetValueFromIndex(127);
                                        nData.utcTime = (int)futureQuoteData.GetValueFromIndex(128);
                                    }
                                    nSymbol = futureQuoteData.Symbol;
                                    nMonth = futureQuoteData.Month;
                                    nData.Volume = futureQuoteData.TradeQuantity;
                                    // UnchVolume carries the open interest here, not a traded
                                    // quantity.
                                    nData.UnchVolume = futureQuoteData.OpenInterest;
                                    if (!IsKDataReady)
                                    {
                                        // Until the K data is ready, each tick overwrites
                                        // m_symbolMonth with its own Month.
                                        m_symbolMonth = futureQuoteData.Month;
                                    }
                                    RefPrice = futureQuoteData.ReferencePrice;
                                    YClose = futureQuoteData.YClosedPrice;
                                    break;

                                case 3:
                                    // 3:選擇權報價
                                    GarviRex.QuoteDataOption optionQuoteData = (GarviRex.QuoteDataOption)QuoteData;
                                    if ((optionQuoteData.Symbol != m_symbol) && (optionQuoteData.Symbol != m_symbol2) && !IsComparedSymbol(optionQuoteData.Symbol))
                                    {
                                        return;
                                    }
                                    // Same steps as the futures branch, applied to the option
                                    // quote's fields and indices.
                                    int.TryParse(optionQuoteData.Month, out nYyyyMM);

                                    nData.utcDate = optionQuoteData.TradeDate;
                                    nData.utcTime = optionQuoteData.FilledTime;
                                    nData.Open = optionQuoteData.OpeningPrice;
                                    nData.High = optionQuoteData.HighPrice;
                                    nData.Low = optionQuoteData.LowPrice;
                                    nData.Close = optionQuoteData.TradingPrice;
                                    nData.todayVolume = optionQuoteData.TradeVolume;
                                    if (isTWFSymbol(optionQuoteData.Symbol))
                                    {
                                        if (optionQuoteData.GetValueFromIndex(101) > 0 && m_type != 4)
                                        {
                                            nData.TAOPEN = optionQuoteData.GetValueFromIndex(132);
                                            nData.TAHIGH = optionQuoteData.GetValueFromIndex(133);
                                            nData.TALOW = optionQuoteData.GetValueFromIndex(134);
                                            nData.TACLOSE = optionQuoteData.GetValueFromIndex(135);
                                            nData.TAVOL = optionQuoteData.GetValueFromIndex(136);
                                            nData.TATRADINGDATE = optionQuoteData.GetValueFromIndex(137);
                                            if (nData.utcDate == nData.TATRADINGDATE)
                                            {
                                                if (nData.Open == 0 || nData.Open == long.MinValue)
                                                {
                                                    nData.Open = nData.TAOPEN;
                                                }
                                                if (nData.High == 0 || nData.High == long.MinValue)
                                                {
                                                    nData.High = nData.TAHIGH;
                                                }
                                                if (nData.Low == 0 || nData.Low == long.MinValue)
                                                {
                                                    nData.Low = nData.TALOW;
                                                }
                                                if (nData.Close == 0 || nData.Close == long.MinValue)
                                                {
                                                    nData.Close = nData.TACLOSE;
                                                }
                                            }
                                            nData.utcDate = (int)optionQuoteData.GetValueFromIndex(101);
                                        }
                                    }
                                    else if ((int)optionQuoteData.GetValueFromIndex(127) > 0)
                                    {
                                        nData.utcDate = (int)optionQuoteData.GetValueFromIndex(127);
                                        nData.utcTime = (int)optionQuoteData.GetValueFromIndex(128);
                                    }
                                    nSymbol = optionQuoteData.Symbol;
                                    nMonth = optionQuoteData.Month;
                                    nData.Volume = optionQuoteData.TradeQuantity;
                                    nData.UnchVolume = optionQuoteData.OpenInterest;
                                    if (!IsKDataReady)
                                    {
                                        m_symbolMonth = optionQuoteData.Month;
                                    }
                                    RefPrice = optionQuoteData.ReferencePrice;
                                    YClose = optionQuoteData.YClosedPrice;
                                    break;
                            }

                            // A missing day volume is treated as 0. Later checks then read it as
                            // "no volume yet" rather than as a very low number.
                            if (nData.todayVolume == long.MinValue) nData.todayVolume = 0;

                            // Today's summary row is only updated on single-symbol charts, for the
                            // main symbol, when Numerator is not 0. The work is queued on the
                            // dispatcher, and any exception inside it is swallowed.
                            if (nSymbol == m_symbol && string.IsNullOrWhiteSpace(m_symbol2) && Numerator != 0)
                            {
                                this.Dispatcher.BeginInvoke(
                                    DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            // Each price becomes an empty string when missing.
                                            // Otherwise it is converted with ConvertToDisplay2 at
                                            // m_DecimalCnt decimals and then formatted by
                                            // TC_TradeFormat.
                                            todayData_db.Rows[0]["OPEN"] = TC_TradeFormat(nData.Open == long.MinValue ? "" : Util.ConvertToDisplay2(nSymbol, nData.Open, true, m_DecimalCnt), "");
                                            todayData_db.Rows[0]["HIGH"] = TC_TradeFormat(nData.High == long.MinValue ? "" : Util.ConvertToDisplay2(nSymbol, nData.High, true, m_DecimalCnt), "");
                                            todayData_db.Rows[0]["LOW"] = TC_TradeFormat(nData.Low == long.MinValue ? "" : Util.ConvertToDisplay2(nSymbol, nData.Low, true, m_DecimalCnt), "");
                                            todayData_db.Rows[0]["CLOSE"] = TC_TradeFormat(nData.Close == long.MinValue ? "" : Util.ConvertToDisplay2(nSymbol, nData.Close, true, m_DecimalCnt), "");
                                            long vol = nData.todayVolume == long.MinValue ? 0 : nData.todayVolume;
                                            todayData_db.Rows[0]["VOLUME"] = vol;
                                            todayData_db.Rows[0]["QTY"] = (nData.Volume == long.MinValue) ? 0 : nData.Volume;

                                            // The displayed date and time come from the tick's UTC
                                            // date and time. For TWF symbols with a TA trading
                                            // date, that date is used instead, with the same time.
                                            DateTime now = UtcToLocal(nData.utcDate, nData.utcTime);
                                            if (isTWFSymbol() && nData.TATRADINGDATE > 0)
                                            {
                                                now = UtcToLocal((int)nData.TATRADINGDATE, nData.utcTime);
                                            }
                                            todayData_db.Rows[0]["DATE"] = string.Format("{0:yyyy/MM/dd}", now);
                                            todayData_db.Rows[0]["TIME"] = string.Format("{0:HH:mm:ss}", now);
                                            if (RefPrice == long.MinValue) RefPrice = YClose;
                                            if ((RefPrice != long.MinValue) && (nData.Close != long.MinValue))
                                            {
                                                // The change is computed on the raw long values. For
                                                // close 10250 and reference 10000, z is 250 before
                                                // display conversion.
                                                long z = nData.Close - RefPrice;
                                                todayData_db.Rows[0]["UPDOWN"] = TC_TradeFormat(Util.ConvertToDisplay2(nSymbol, z, true, m_DecimalCnt), "");
                                            }
                                            else
                                            {
                                                todayData_db.Rows[0]["UPDOWN"] = 0;
                                            }
                                            // The percentage is taken from raw values, so scaling
                                            // cancels out. For close 10250 and reference 10000,
                                            // (250 / 10000) * 100 gives "2.5%". A missing or zero
                                            // reference gives "0%".
                                            todayData_db.Rows[0]["UPDOWNPERCENT"] = ((RefPrice != long.MinValue) && (RefPrice != 0) && (nData.Close != long.MinValue)
                                                ? Math.Round((double)(nData.Close - RefPrice) / RefPrice * 100, 2) : 0)
                                                .ToString() + "%";

                                            TC_RefPrice = RefPrice;

                                            foreach (RealTimeInterface rt in RTList)
                                            {
                                                // Each listener gets its own clone, so no listener
                                                // can change the KData another one sees.
                                                rt.TC_RealTimeData(nData.Clone());
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }));

                            }


                            // Only logs ticks with a non-positive date or negative time. The
                            // rejection happens in the checks that follow.
                            if ((nData.utcDate <= 0) || (nData.utcTime < 0))
                            {
                                string quote = String.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                    nSymbol, nData.utcDate, nData.utcTime, nData.Open, nData.High, nData.Low, nData.Close, nData.Volume, m_volume);
                                SystemLogger(LogStatus.HINT, this, quote);
                            }
                            // A tick missing any of open, high, low or close is dropped before
                            // session checks, so it never reaches the bar lists.
                            if ((nData.Open == long.MinValue) || (nData.High == long.MinValue) || (nData.Low == long.MinValue) || (nData.Close == long.MinValue))
                            {
                                return;
                            }
                            // A zero date or zero time also ends processing for this tick.
                            if ((nData.utcDate == 0) || (nData.utcTime == 0))
                            {
                                return;
                            }

                            //假如是期貨, 然後月份不是0, 或是成交量跟總成交量都是0, 因為遠月如果是0就是填值的意思, 忽略之!!!
                            if ((nYyyyMM > 0) && (nData.Volume <= 0) && (nData.todayVolume <= 0)) return;

                            //判斷是否為正常交易時段，20120918-改為存在utcTime變數；20150728-改為OCT和Trade_Session交錯檢查

                            if (IsKDataReady && OriDataList.Count > 0 && nData.Volume >= 0)
                            {
                                //凌晨跨日的商品, 遠月會先收到才收到近月資料, 成交量會跳回
                                if (nSymbol == m_symbol && nData.todayVolume < m_volume)
                                {
                                    // Day volume below the last accepted value means a new trading
                                    // day has started. Resetting m_volume to 0 lets the tick pass
                                    // the volume check below. For example, m_volume 5000 and
                                    // todayVolume 120 resets to 0, and then 120 is accepted.
                                    SystemLogger(LogStatus.HINT, this, "QuoteAPI-diffDay1:" + OriDataList.Last().utcDate.ToString() + ":" + OriDataList.Last().utcTime.ToString());
                                    SystemLogger(LogStatus.HINT, this, "QuoteAPI-diffDay2:" + nData.utcDate.ToString() + ":" + nData.utcTime.ToString());
                                    m_volume = 0;
                                }
                                else if (nSymbol == m_symbol2 && nData.todayVolume < m_volume2)
                                {
                                    // Same reset for the second symbol, using m_volume2.
                                    SystemLogger(LogStatus.HINT, this, "QuoteAPI-diffDay3:" + OriDataList.Last().utcDate.ToString() + ":" + OriDataList.Last().utcTime.ToString());
                                    SystemLogger(LogStatus.HINT, this, "QuoteAPI-diffDay4:" + nData.utcDate.ToString() + ":" + nData.utcTime.ToString());
                                    m_volume2 = 0;
                                }
                            }

                            // The local time computed here gives the bar's minute and date further
                            // down. Session checks use the raw utcTime instead.
                            DateTime gmtTime = UtcToLocal(nData.utcDate, nData.utcTime);

                            int openTime = 0;
                            // The close time defaults to 240000 (HHmmss), so a session list with
                            // no entries leaves open 0 and close 240000 on the bar.
                            int closeTime = 240000;// 天期貨收盤時間會給24:00;） 
                            bool isInTradeSpan = false;
                            int week = (int)gmtTime.DayOfWeek;
                            // The date string keys a cache. The date-specific session lists are
                            // rebuilt only when the tick's date differs from the last one seen.
                            string dateTimeStr = nData.utcDate.ToString();
                            //清空特定日期資料
                            if (m_sGmtDate != dateTimeStr)
                            {
                                m_iOpenTimeSpe2.Clear();
                                m_iCloseTimeSpe2.Clear();
                                m_sGmtDate = dateTimeStr;
                                if (mapSpecificOCT.ContainsKey(m_sGmtDate))
                                {
                                    var temp = mapSpecificOCT[dateTimeStr];
                                    if ((temp != null) && (temp.Length > 1))
                                    {

                                        for (int i = 0; i < temp.Length; i += 2)
                                        {
                                            // Entries alternate open and close as "HHmm" text and
                                            // are converted to HHmmss integers. "0845" becomes
                                            // 8*10000 + 45*100 = 84500. A parse failure throws and
                                            // is caught by the outer handler.
                                            int num = int.Parse(temp[i].Substring(0, 2)) * 10000 + int.Parse(temp[i].Substring(2)) * 100;
                                            m_iOpenTimeSpe2.Add(num);

                                            int num2 = int.Parse(temp[i + 1].Substring(0, 2)) * 10000 + int.Parse(temp[i + 1].Substring(2)) * 100;
                                            m_iCloseTimeSpe2.Add(num2);
                                        }
                                    }
                                }
                            }
                            // A comparison chart checks each symbol's tick against that symbol's
                            // own sessions.
                            int iOCT = m_bMultiSymbol ? symbolForiOpeniCloseTimeList.IndexOf(nSymbol) : -1;
                            // When the symbol is not in the per-symbol list, or the chart is not
                            // multi-symbol, the control-wide session lists are used.
                            List<int> iOpenTimeSpe = iOCT >= 0 ? m_iOpenTimeSpeList[iOCT] : m_iOpenTimeSpe;
                            List<int> iCloseTimeSpe = iOCT >= 0 ? m_iCloseTimeSpeList[iOCT] : m_iCloseTimeSpe;
                            List<int> iOpenTime = iOCT >= 0 ? m_iOpenTimeList[iOCT] : m_iOpenTime;
                            List<int> iCloseTime = iOCT >= 0 ? m_iCloseTimeList[iOCT] : m_iCloseTime;
                            // Session sources are tried in order: sessions for this specific date
                            // first, then the new-format weekday sessions when m_bNewFormatOCT is
                            // set and the weekday equals m_iNewFormatOCT, then the regular lists.
                            if (m_iOpenTimeSpe2.Count > 0)
                            {
                                for (int i = 0; (i < m_iOpenTimeSpe2.Count) && (i < m_iCloseTimeSpe2.Count); i++)
                                {
                                    openTime = m_iOpenTimeSpe2[i];
                                    closeTime = m_iCloseTimeSpe2[i];
                                    // Equal open and close times mean the session covers the whole
                                    // day, so any time is accepted.
                                    if (openTime == closeTime)
                                    {
                                        isInTradeSpan = true;
                                        break;
                                    }
                                    else if (
                                        (openTime < closeTime && nData.utcTime >= openTime && nData.utcTime <= closeTime) ||
                                        (openTime > closeTime && nData.utcTime >= openTime && nData.utcTime < 240000) ||
                                        ((openTime > closeTime) && nData.utcTime >= 00000 && nData.utcTime <= closeTime))
                                    {
                                        isInTradeSpan = true;
                                        break;
                                    }
                                }
                            }
                            else if (m_bNewFormatOCT && week == m_iNewFormatOCT)
                            {
                                for (int i = 0; (i < iOpenTimeSpe.Count) && (i < iCloseTimeSpe.Count); i++)
                                {
                                    openTime = iOpenTimeSpe[i];
                                    closeTime = iCloseTimeSpe[i];

                                    // For TWF symbols in isTWF_MinK_Mode, only the first session
                                    // pair is tested. Reaching index 1 means that pair did not
                                    // match, so the tick is dropped here.
                                    if (isTWFSymbol(nSymbol) && isTWF_MinK_Mode && i > 0) // 只收1 2 3 4 5與夜盤做判斷就好
                                    {
                                        return;
                                    }

                                    if (openTime == closeTime)
                                    {
                                        isInTradeSpan = true;
                                        break;
                                    }
                                    else if (
                                        (openTime < closeTime && nData.utcTime >= openTime && nData.utcTime <= closeTime) ||
                                        (openTime > closeTime && nData.utcTime >= openTime && nData.utcTime < 240000) ||
                                        ((openTime > closeTime) && nData.utcTime >= 00000 && nData.utcTime <= closeTime))
                                    {
                                        isInTradeSpan = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Regular sessions use the same matching rules. After the loop,
                                // openTime and closeTime hold the matching pair, or the last pair
                                // tested when none matched.
                                for (int i = 0; (i < iOpenTime.Count) && (i < iCloseTime.Count); i++)
                                {
                                    openTime = iOpenTime[i];
                                    closeTime = iCloseTime[i];

                                    if (isTWFSymbol(nSymbol) && isTWF_MinK_Mode && i > 0) // 只收1 2 3 4 5與夜盤做判斷就好
                                    {
                                        return;
                                    }

                                    if (openTime == closeTime)
                                    {
                                        isInTradeSpan = true;
                                        break;
                                    }
                                    else if (
                                        (openTime < closeTime && nData.utcTime >= openTime && nData.utcTime <= closeTime) ||
                                        (openTime > closeTime && nData.utcTime >= openTime && nData.utcTime < 240000) ||
                                        ((openTime > closeTime) && nData.utcTime >= 00000 && nData.utcTime <= closeTime))
                                    {
                                        isInTradeSpan = true;
                                        break;
                                    }
                                }
                            }
                            // A tick outside every session is dropped, with one exception. For
                            // symbols containing "TC.F.TWF", when day volume has grown past a
                            // non-zero m_volume, the tick is kept and its utcTime is moved to
                            // closeTime.
                            if (!isInTradeSpan)
                            {
                                //股期YM存在之前彈開判斷(boolen),但會造成某筆資料會在一分鐘前的問題(EX:14項資料會在13:59分會有一根)
                                //這邊會判斷 利用volume前後不同去判斷OCT非換日後的第一筆OCT
                                if (nSymbol.IndexOf("TC.F.TWF") >= 0 && m_volume > 0 && nData.todayVolume > m_volume)
                                {
                                    nData.utcTime = closeTime;
                                }
                                else
                                    return;
                            }
                            //無條件捨去秒數，滿1秒多就進位(改為gmtTime資料);
                            if (gmtTime.Second != 0)
                            {
                                // Any seconds push the bar to the next minute, and the HH:mm
                                // format below drops the seconds. 09:00:00 stays 09:00, while
                                // 13:44:30 becomes "13:45". A tick at 23:59:30 moves into the next
                                // day's date.
                                gmtTime = gmtTime.AddMinutes(1);
                            }
                            // The date is stored as a yyyyMMdd integer. For example, 2 January of
                            // year Y becomes Y*10000 + 102.
                            nData.Date = gmtTime.Year * 10000 + gmtTime.Month * 100 + gmtTime.Day;

                            nData.Time = string.Format("{0:HH:mm}", gmtTime);
                            if (isTWFSymbol(nSymbol) && m_type != 4)//若為國內即時報價就不做換掉;+
                            {
                                // For TWF symbols outside m_type 4, the bar keeps utcDate, which
                                // may already have been replaced from the index-101 value, instead
                                // of the rounded local date.
                                nData.Date = nData.utcDate;
                            }
                            // The bar records the session bounds found by the session search.
                            nData.iOpenTime = openTime;
                            nData.iCloseTime = closeTime;
                            bool isNowDataSet = false;
                            // A zero-volume near-month future whose symbol contains "TC.F." is
                            // handled on this path only when UtcToLocal returned the default
                            // DateTime. Such a tick skips the volume-growth check used below.
                            if (nData.todayVolume == 0 && (nSymbol == m_symbol || nSymbol == m_symbol2))
                            {
                                if (SecurityType == 2 && nMonth == "0" && nSymbol.IndexOf("TC.F.") >= 0)
                                {
                                    //台指期近月不能過非近月的資料
                                    if (gmtTime == default(DateTime))
                                    {
                                        // On that path, a tick whose close equals the last X bar's
                                        // close is ignored.
                                        if (XDataList.Count > 0 && nData.Close == XDataList[XDataList.Count - 1].Close) //等於上根 不要；用新的原因改為Compare close
                                        {
                                            return;
                                        }
                                        nData.todayVolume = 0;

                                        //通常表示已經遠月了
                                        //如果是新增商品
                                        if (nSymbol == m_symbol)
                                        {
                                            // m_LastQuote1 keeps a clone of the latest main-symbol
                                            // tick. realData copies its close and volumes only on
                                            // single-symbol charts.
                                            m_LastQuote1 = nData.Clone();
                                            if (string.IsNullOrWhiteSpace(m_symbol2))
                                            {
                                                realData.Close = m_LastQuote1.Close;
                                                realData.Volume = m_LastQuote1.Volume;
                                                realData.todayVolume = m_LastQuote1.todayVolume;
                                                realData.UnchVolume = m_LastQuote1.UnchVolume;
                                            }
                                            setNowData(nSymbol, nData, OriDataList, XDataList, todayDataList, ref drawLast, ref drawLastX);
                                        }
                                        else
                                        {
                                            m_LastQuote2 = nData.Clone();
                                            setNowData(nSymbol, nData, OriDataList2, XDataList2, todayDataList2, ref drawLast, ref drawLastX);
                                        }
                                        isNowDataSet = true;
                                    }
                                }
                            }
                            // Normal path: the tick goes to the lists of whichever symbol it
                            // belongs to.
                            if (!isNowDataSet)
                            {
                                if (nSymbol == m_symbol)
                                {
                                    m_LastQuote1 = nData.Clone();
                                    if (string.IsNullOrWhiteSpace(m_symbol2))
                                    {
                                        realData.Close = m_LastQuote1.Close;
                                        realData.Volume = m_LastQuote1.Volume;
                                        realData.todayVolume = m_LastQuote1.todayVolume;
                                        realData.UnchVolume = m_LastQuote1.UnchVolume;
                                    }

                                    // Only a zero day volume or a higher one is accepted. With
                                    // m_volume 300, a tick at 300 is skipped, while 305 is passed
                                    // on and m_volume becomes 305. m_LastQuote1 is updated either
                                    // way.
                                    if ((nData.todayVolume == 0) || (nData.todayVolume > m_volume))
                                    {
                                        m_volume = nData.todayVolume;
                                        setNowData(nSymbol, nData, OriDataList, XDataList, todayDataList, ref drawLast, ref drawLastX);
                                    }
                                }
                                else if (nSymbol == m_symbol2)
                                {
                                    m_LastQuote2 = nData.Clone();
                                    // Same volume rule for the second symbol, against m_volume2
                                    // and its own three lists.
                                    if ((nData.todayVolume == 0) || (nData.todayVolume > m_volume2))
                                    {
                                        m_volume2 = nData.todayVolume;
                                        setNowData(nSymbol, nData, OriDataList2, XDataList2, todayDataList2, ref drawLast, ref drawLastX);
                                    }
                                }
                                else if (IsComparedSymbol(nSymbol))
                                {
                                    // The comparison chart's other symbols: each tick goes into
                                    // its own symbol's bars.
                                    setNowData(nSymbol, nData, OriDataList, XDataList, todayDataList, ref drawLast, ref drawLastX);
                                }
                            }

                            // setNowData reports through drawLast and drawLastX whether a full
                            // redraw is needed. The redraw is skipped in dock mode while the dock
                            // is hidden.
                            if (drawLast || drawLastX)
                            {
                                bool dobool = true;
                                if (m_bDockMode && !m_bDockModeVisible)
                                {
                                    dobool = false;
                                }
                                if (dobool)
                                {
                                    // The redraw steps run in this order each time: view index,
                                    // view max/min, list count, tech data, then drawing.
                                    SetViewIndex();
                                    GetViewMaxMin();
                                    SendListCount();
                                    SetTechData(true);
                                    QuoteDataDrawTechs(false, false);

                                }
                            }
                            else
                            {
                                //算是最後一根算下來
                                if ((TC_TotalBarCount > TC_ViewBarIndex) && (TC_TotalBarCount <= (TC_ViewBarIndex + TC_ViewBarCount)))
                                {//只有再要show的東西裡面才做畫圖的動作
                                    // Used only when the last bar is inside the visible window,
                                    // that is ViewBarIndex < TotalBarCount <= ViewBarIndex +
                                    // ViewBarCount. For index 100 and count 50, totals 101 to 150
                                    // qualify. When the tick falls in or before the last K bar,
                                    // the draw timer is set to 100 ms and m_nDrawLastBar is raised
                                    // to at least 1.
                                    if ((DateTime.Parse(KDataList.Last().Time) >= DateTime.Parse(nData.Time)) ||
                                        ((KDataList.Last().Date >= nData.Date) && m_type != 4))
                                    {//由於海期的時間有問題，必須加上if條件;+
                                        m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100);
                                        if (m_nDrawLastBar < 1)
                                            m_nDrawLastBar = 1;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception while handling a tick, including parse errors in
                            // session strings, is logged by stack trace, and that tick is dropped.
                            SystemLogger(LogStatus.WARN, this, ex.StackTrace);
                        }
                    }
                    break;
                //Greeks
                case 6:
                    {
                        // Greeks data is cast to the option Greeks type and passed unchanged to
                        // ParseOptGreeksData. None of the tick checks above apply to it.
                        GarviRex.qdOptionGreeks optGreeks = (GarviRex.qdOptionGreeks)QuoteData;
                        ParseOptGreeksData(optGreeks);
                    }
                    break;
            }
        }
    }
}
