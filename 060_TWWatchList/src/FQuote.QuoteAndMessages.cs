/*
 * Handles this quote widget's live data and its messages from the trading framework. Quote
 * callbacks arrive with a security-type code and a data-type code, are cast to the matching
 * GarviRex stock, future or option record, and are passed to the per-type update routines.
 * Framework messages are dispatched by their group string: they pick up search results, account
 * changes, added symbols, watch-list reloads and layout bookkeeping. Visibility messages go into
 * dictVisibleLayout and a status queue, which a worker drains through doStatus. doStatus then
 * unsubscribes all subscribed symbols when the widget's layout is hidden and subscribes them again
 * when it is shown.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;

namespace TWWatchList
{
    /// <summary>
    /// 報價單 FQuote.xaml 的互動邏輯
    /// </summary>
    public partial class FQuote : UserControl
    {
        #region [日誌 null]

        /// <summary>
        /// 日誌 談單整
        /// </summary>
        /// <param name="symbolType">商品類型</param>
        /// <param name="quoteData">報價數據</param>
        private void LogQuoteData(int symbolType, object quoteData)
        {
            // The three cases below follow the same pattern: cast to the type's record, take the
            // current wall-clock time and log at most one Debug line per minute. The log line
            // carries symbol, trade date, filled time, price, quantity, bid/ask with volumes, and
            // total volume. An invalid cast, such as a future record passed with code 1, falls
            // into the empty catch, so the method ends without logging and without throwing.
            try
            {
                //股票
                switch (symbolType)
                {
                    case 1:
                        GarviRex.QuoteDataStock quoteData_s = ((GarviRex.QuoteDataStock)quoteData);
                        // The 14-digit yyyyMMddHHmmss text is parsed as a decimal, so timestamps
                        // increase numerically with time and can be compared with greater-than.
                        decimal tick_s = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss")); //時間至秒
                        if (tick_s > 0)
                        {
                            // Dividing by 100 and truncating drops the seconds, so a value ending
                            // in ...093015 becomes ...0930. Every quote inside the same minute
                            // therefore maps to the same key.
                            decimal tick_time_s = decimal.Truncate(tick_s / 100M);
                            // With logType 0, one timestamp field is shared by all stock symbols,
                            // so only the first stock quote in each minute is logged, whatever its
                            // symbol.
                            if (logType == 0)
                            {
                                // Logs only when the minute is later than the last logged minute,
                                // then records it. The stored value only moves forward.
                                if (tick_time_s != this.quote_tick_time_s && tick_time_s > this.quote_tick_time_s)
                                {
                                    this.quote_tick_time_s = tick_time_s;
                                    TCoreAPI.Logger.Debug(this, string.Format("[" + this.GetHashCode().ToString() + "][QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}",
                                                                     quoteData_s.Symbol, quoteData_s.TradeDate, quoteData_s.FilledTime, quoteData_s.TradingPrice, quoteData_s.TradeQuantity,
                                                                     quoteData_s.Bid, quoteData_s.BidVolume, quoteData_s.Ask, quoteData_s.AskVolume, quoteData_s.TradeVolume));
                                }
                            }
                            else
                            {
                                // In the other logType mode the throttle is per symbol: each
                                // symbol gets its own first-quote-per-minute log line.
                                bool flag = false;
                                decimal quote_tick_time;
                                // The dictionary is keyed by symbol only and is shared with the
                                // future and option cases, so the same symbol string under two
                                // types shares one throttle entry.
                                if (this.dict_quote_tick_time.TryGetValue(quoteData_s.Symbol, out quote_tick_time))
                                {
                                    if (tick_time_s != quote_tick_time && tick_time_s > quote_tick_time)
                                    {
                                        flag = true;
                                    }
                                }
                                else
                                {
                                    // A symbol seen for the first time is always logged, which
                                    // also seeds its entry.
                                    flag = true;
                                }
                                if (flag)
                                {
                                    this.dict_quote_tick_time[quoteData_s.Symbol] = tick_time_s;
                                    TCoreAPI.Logger.Debug(this, string.Format("[" + this.GetHashCode().ToString() + "][QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}",
                                                                     quoteData_s.Symbol, quoteData_s.TradeDate, quoteData_s.FilledTime, quoteData_s.TradingPrice, quoteData_s.TradeQuantity,
                                                                     quoteData_s.Bid, quoteData_s.BidVolume, quoteData_s.Ask, quoteData_s.AskVolume, quoteData_s.TradeVolume));
                                }
                            }
                        }
                        break;
                    case 2:
                        GarviRex.QuoteDataFuture quoteData_f = ((GarviRex.QuoteDataFuture)quoteData);
                        decimal tick_f = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss")); //時間至秒
                        if (tick_f > 0)
                        {
                            // Same minute truncation as the stock case. In logType 0 it uses its
                            // own quote_tick_time_f field, so futures are throttled independently
                            // of stocks and options.
                            decimal tick_time_f = decimal.Truncate(tick_f / 100M);
                            if (logType == 0)
                            {
                                if (tick_time_f != this.quote_tick_time_f && tick_time_f > this.quote_tick_time_f)
                                {
                                    this.quote_tick_time_f = tick_time_f;
                                    TCoreAPI.Logger.Debug(this, string.Format("[" + this.GetHashCode().ToString() + "][QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}",
                                                                     quoteData_f.Symbol, quoteData_f.TradeDate, quoteData_f.FilledTime, quoteData_f.TradingPrice, quoteData_f.TradeQuantity,
                                                                     quoteData_f.Bid, quoteData_f.BidVolume, quoteData_f.Ask, quoteData_f.AskVolume, quoteData_f.TradeVolume));
                                }
                            }
                            else
                            {
                                bool flag = false;
                                decimal quote_tick_time;
                                // Per-symbol throttle sharing dict_quote_tick_time with the stock
                                // and option cases.
                                if (this.dict_quote_tick_time.TryGetValue(quoteData_f.Symbol, out quote_tick_time))
                                {
                                    if (tick_time_f != quote_tick_time && tick_time_f > quote_tick_time)
                                    {
                                        flag = true;
                                    }
                                }
                                else
                                {
                                    flag = true;
                                }
                                if (flag)
                                {
                                    this.dict_quote_tick_time[quoteData_f.Symbol] = tick_time_f;
                                    TCoreAPI.Logger.Debug(this, string.Format("[" + this.GetHashCode().ToString() + "][QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}",
                                                                     quoteData_f.Symbol, quoteData_f.TradeDate, quoteData_f.FilledTime, quoteData_f.TradingPrice, quoteData_f.TradeQuantity,
                                                                     quoteData_f.Bid, quoteData_f.BidVolume, quoteData_f.Ask, quoteData_f.AskVolume, quoteData_f.TradeVolume));
                                }
                            }
                        }
                        break;
                    case 3:
                        GarviRex.QuoteDataOption quoteData_o = ((GarviRex.QuoteDataOption)quoteData);
                        decimal tick_o = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmss")); //時間至秒
                        if (tick_o > 0)
                        {
                            // Same minute truncation as the stock case, throttled through
                            // quote_tick_time_o in logType 0.
                            decimal tick_time_o = decimal.Truncate(tick_o / 100M);
                            if (logType == 0)
                            {
                                if (tick_time_o != this.quote_tick_time_o && tick_time_o > this.quote_tick_time_o)
                                {
                                    this.quote_tick_time_o = tick_time_o;
                                    TCoreAPI.Logger.Debug(this, string.Format("[" + this.GetHashCode().ToString() + "][QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}",
                                                                     quoteData_o.Symbol, quoteData_o.TradeDate, quoteData_o.FilledTime, quoteData_o.TradingPrice, quoteData_o.TradeQuantity,
                                                                     quoteData_o.Bid, quoteData_o.BidVolume, quoteData_o.Ask, quoteData_o.AskVolume, quoteData_o.TradeVolume));
                                }
                            }
                            else
                            {
                                bool flag = false;
                                decimal quote_tick_time;
                                // Per-symbol throttle sharing dict_quote_tick_time with the stock
                                // and future cases.
                                if (this.dict_quote_tick_time.TryGetValue(quoteData_o.Symbol, out quote_tick_time))
                                {
                                    if (tick_time_o != quote_tick_time && tick_time_o > quote_tick_time)
                                    {
                                        flag = true;
                                    }
                                }
                                else
                                {
                                    flag = true;
                                }
                                if (flag)
                                {
                                    this.dict_quote_tick_time[quoteData_o.Symbol] = tick_time_o;
                                    TCoreAPI.Logger.Debug(this, string.Format("[" + this.GetHashCode().ToString() + "][QuoteAPI_OnQuoteData] s={0} d={1} t={2} p={3} q={4} b={5} bv={6} a={7} av={8} v={9}",
                                                                     quoteData_o.Symbol, quoteData_o.TradeDate, quoteData_o.FilledTime, quoteData_o.TradingPrice, quoteData_o.TradeQuantity,
                                                                     quoteData_o.Bid, quoteData_o.BidVolume, quoteData_o.Ask, quoteData_o.AskVolume, quoteData_o.TradeVolume));
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception) { }
        }
        #endregion
        #region [行情訂閱]
        /// <summary>
        /// 行情訂閱
        /// </summary>
        /// <param name="SecurityType">商品類型</param>
        /// <param name="DataType">0是全部 6是GreekLetter 1是一般行情 2是五檔 3是逐筆 7是L2五檔 8是L2逐筆</param>
        /// <param name="QuoteData">行情</param>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // The outer catch logs failures the inner per-type handlers do not catch, such as an
            // invalid cast of QuoteData.
            try
            {
                #region 一般行情
                // Only DataType 1 (general quotes) is acted on. Greek-letter, five-level, tick and
                // L2 data fall through with no effect.
                if (DataType != 6)
                {
                    if (DataType == 1)
                    {
                        // SecurityType 1 is stock, 2 future, 3 option. Any other code matches no
                        // case and is ignored.
                        switch (SecurityType)
                        {
                            case 1:
                                GarviRex.QuoteDataStock quoteData_s = ((GarviRex.QuoteDataStock)QuoteData);
                                string symbol_s = quoteData_s.Symbol;
                                // Records with an empty symbol are dropped. Unlike futures and
                                // options, stocks are not checked against Dic_symbol here.
                                if (symbol_s == "")
                                {
                                    return;
                                }
                                try
                                {
                                    // Errors from the update routine are logged with the symbol
                                    // appended, then the switch breaks normally, so one bad quote
                                    // does not stop later ones.
                                    stockDataUpdate(quoteData_s);
                                }
                                catch (Exception exc)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace + " " + quoteData_s.Symbol);
                                }
                                break;
                            case 2:
                                GarviRex.QuoteDataFuture quoteData_f = ((GarviRex.QuoteDataFuture)QuoteData);
                                string symbol_f = quoteData_f.Symbol;
                                // Futures are processed only if their symbol is registered in
                                // Dic_symbol; otherwise the callback returns at once.
                                if (symbol_f == "" || !Dic_symbol.ContainsKey(symbol_f))
                                {
                                    return;
                                }
                                try
                                {
                                    futureDataUpdate(quoteData_f);
                                }
                                catch (Exception exc)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace + " " + quoteData_f.Symbol);
                                }
                                break;
                            case 3:
                                GarviRex.QuoteDataOption quoteData_o = ((GarviRex.QuoteDataOption)QuoteData);
                                string symbol_o = quoteData_o.Symbol;
                                // Options use the same Dic_symbol filter as futures.
                                if (symbol_o == "" || !Dic_symbol.ContainsKey(symbol_o))
                                {
                                    return;
                                }
                                try
                                {
                                    optionDataUpdate(quoteData_o);
                                }
                                catch (Exception exc)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace + " " + quoteData_o.Symbol);
                                }
                                break;
                        }
                    }
                }
                #endregion


            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 接收Framework的事件
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Messages are routed by Group.ToString(), so Group must not be null. Group names not
            // listed reach the default case and are ignored.
            switch (Group.ToString())
            {
                case "DockTrader_OpenFindSymbolResult":
                    // Expects "id,text,hash": three or more comma-separated fields. Only the
                    // instance whose GetHashCode text equals the third field takes the result, so
                    // several open widgets don't all react to one search.
                    if (MsgData != null && MsgData is string)
                    {
                        string[] data = (MsgData as string).Split(',');
                        if (data.Length > 2)
                        {
                            string ID = data[2];
                            if (ID.Equals(this.GetHashCode().ToString()))
                            {
                                // Keeps the first field as the found symbol's id and shows the
                                // second field in the contract text box.
                                m_FindSymbolID = data[0];
                                this.Text_Contract.Text = data[1];
                            }
                        }
                    }
                    break;
                case "Watchlist_ChangeColumnShowHide":
                    // A column show/hide change is persisted immediately.
                    this.SaveColumnSetting();
                    break;
                case "DockTrader_SelectedAccount":      //訂閱當前帳號
                    // Unregisters right away, so this instance takes the selected account from
                    // this message only once and relies on DockTrader_ChangeAccount afterwards.
                    Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                    SelectAccount = MsgData as string;

                    this.DoPositionDataUpdate();
                    break;
                case "DockTrader_ChangeAccount":        //初始化部位欄讀檔(選擇帳號)
                    string account = MsgData as string;

                    // A repeated message for the account already selected does nothing.
                    if (account == SelectAccount) return;

                    // The account is stored before the dispatcher call. The closure captures the
                    // local account, so the UI work uses the value from this message even if
                    // SelectAccount changes again before it runs.
                    SelectAccount = account;
                    
                    // Only accounts that already have position data schedule a list rebuild.
                    // Otherwise just the selection is updated.
                    if (dict_position.ContainsKey(account))
                    {
                        // BeginInvoke queues the rebuild on the UI thread asynchronously, because
                        // it touches Group_combo and the displayed list.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                        {
                            try
                            {
                                this.SelectAccount = account;
                                // The list is rebuilt only while the combo shows the group named
                                // by resource TWWatchList.w01 and an account is set. Other groups
                                // keep their contents on an account change.
                                if ((this.Group_combo.SelectedItem as string) == Func.GetResource("TWWatchList.w01").ToString() && SelectAccount != "")
                                {
                                    Func.SystemLogger(LogStatus.Info, this, "ListClear from DockTrader_ChangeAccount");
                                    // Clears both the shown list and the symbols held back while
                                    // hidden, so no symbol from the previous account is subscribed
                                    // again later.
                                    ListClear();
                                    this.list_UnLoadSymbol.Clear();
                                    
                                    if (dict_position.ContainsKey(SelectAccount))
                                    {
                                        var list = dict_position[SelectAccount];
                                        for (int i = 0; i < list.Count(); i++)
                                        {
                                            // Only position symbols not already in
                                            // dict_PositonSymbol are added, which avoids
                                            // duplicating symbols the group already lists.
                                            if (!dict_PositonSymbol.ContainsKey(list[i]))                           //原始W01沒有的部位商品
                                            {
                                                addSymboltoList(list[i]);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) 
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            } 
                        }));

                    }
                    break;
                case "Watchlist_AddSymbol":                 //其他視窗新增商品_商品代碼,版面
                    // MsgData must be a string with two or more comma-separated fields,
                    // "paperID,symbol". There is no null or length check here.
                    string[] tag = (MsgData as string).Split(',');                          //paperID,symbol
                    string selectGroup = Group_combo.SelectedItem.ToString();               //ComboBox選中 W01、W02、W03
                    string paperID = tag[0];
                    // The group id is made to end with a dot before it is written, so "W01" and
                    // "W01." name the same entry in the file.
                    if (!paperID.EndsWith("."))
                    {
                        paperID += ".";
                    }

                    // The symbol is written with value "1" under the dot-terminated group id to
                    // the UTF-8 list file, whether or not that group is shown.
                    TCoreAPI.Util.WriteString(paperID, tag[1], "1", ListFilePath_utf8, "utf-8");

                    // The raw id from the message, without the added dot, is compared with the
                    // selected combo text. The symbol is put on screen only when it targets the
                    // visible group.
                    if (tag[0] == selectGroup)
                    {
                        addSymboltoList(tag[1]);
                    }

                    // The watch list and user config are saved even when the symbol went to a
                    // group that isn't shown.
                    StoreWatchList();
                    SetUserConfig();
                    break;
                case "DockTrader_UpdateWatchList":
                    // Only a message with null data triggers a reload; any payload makes the case
                    // return without action.
                    if (MsgData != null)
                    {
                        return;
                    }
                    // Reading the file first lets ReloadLoadGroup rebuild the groups from the
                    // fresh contents.
                    ReadWatchListFile();
                    ReloadLoadGroup();
                    break;
                case "DockTrader_SetLayoutName":
                    // The layout name is set at most once: only while still unknown and while the
                    // control has a parent. The payload format is "layoutName,hash".
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && Parent != null && MsgData != null && MsgData is string)
                    { //這個物件在某個Layout裡面
                        string[] sLayout = (MsgData as string).Split(',');
                        // Matching on this instance's hash code makes sure only the widget the
                        // message targets takes the name.
                        if (sLayout.Length > 1 && sLayout[1].Equals(this.GetHashCode().ToString()))
                        {
                            m_sMyLayoutName = sLayout[0];
                            Func.SystemLogger(LogStatus.Info, this, "DockTrader_SetLayoutName " + MsgData.ToString());
                        }
                    }
                    break;
                case "DockTrader_Visible":
                    // If the layout name is unknown, it is first read from the visual tree. The
                    // path is parent Grid, then that Grid's parent Control, then the Grid stored
                    // in the Control's Tag, then that Grid's Tag string.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        if (this.Parent as Grid != null)
                        {
                            Grid parent = (this.Parent as Grid).Parent as Control != null ? ((this.Parent as Grid).Parent as Control).Tag as Grid : null;
                            if (parent != null)
                            {
                                string tag1 = parent.Tag as string;
                                if (tag1 != null)
                                {
                                    m_sMyLayoutName = tag1;
                                }
                            }
                        }
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            // If the tree gives no name, the framework is asked for it with a
                            // GetStatus message.
                            Func.SendMessage(this, MessageType.GetStatus, null, "DockTrader_GetLayoutName");
                        }
                    }

                    // Without a string payload the name lookup above may still have run, but no
                    // visibility is recorded.
                    if (MsgData == null || !(MsgData is string)) return;

                    string sLayoutName = (MsgData as string);

                    // Every visible layout name is recorded, not only this widget's own. doStatus
                    // later checks this dictionary to confirm the queued change still holds.
                    if (!string.IsNullOrWhiteSpace(sLayoutName) && !dictVisibleLayout.ContainsKey(sLayoutName))
                    {
                        dictVisibleLayout[sLayoutName] = sLayoutName;
                    }
                    // A change is queued only when the shown layout is the one this widget lives
                    // in.
                    if (sLayoutName == m_sMyLayoutName) QueueVisibleStatus("Visible");

                    break;
                case "DockTrader_Invisible":
                          
                    // Same layout-name lookup as in DockTrader_Visible.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        if (this.Parent as Grid != null)
                        {
                            Grid parent = (this.Parent as Grid).Parent as Control != null ? ((this.Parent as Grid).Parent as Control).Tag as Grid : null;
                            if (parent != null)
                            {
                                string tag1 = parent.Tag as string;
                                if (tag1 != null)
                                {
                                    m_sMyLayoutName = tag1;
                                }
                            }
                        }


                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            Func.SendMessage(this, MessageType.GetStatus, null, "DockTrader_GetLayoutName");
                        }
                    }

                    if (MsgData == null || !(MsgData is string)) return;

                    string sLayoutName2 = (MsgData as string);

                    // An empty or whitespace name returns before the dictionary is touched.
                    if (string.IsNullOrWhiteSpace(sLayoutName2)) return;

                    // Removing the name lets doStatus confirm the layout is hidden before it
                    // unsubscribes.
                    dictVisibleLayout.Remove(sLayoutName2);
                    if (sLayoutName2 == m_sMyLayoutName) QueueVisibleStatus("InVisible");

                   

                    break;
                case "DockTrader_PopupLayoutBegin":
                    if (MsgData == null || !(MsgData is string)) return;
                    string hidePopupName = MsgData as string;
                    // Popup state is changed only for this widget's own layout. Unknown or other
                    // layout names return without effect.
                    if (string.IsNullOrWhiteSpace(hidePopupName) || hidePopupName != m_sMyLayoutName) return;
                    IsPopup = true;
                    break;
                case "DockTrader_PopupLayoutEnd":
                    if (MsgData == null || !(MsgData is string)) return;
                    string showPopupName = MsgData as string;
                    if (string.IsNullOrWhiteSpace(showPopupName) || showPopupName != m_sMyLayoutName) return;
                    IsPopup = false;
                    break;
                case "DockTrader_LayoutChanging":
                    // Unlike the Visible and Invisible cases, the layout name is refreshed from
                    // the visual tree even if one is already known, since the widget may be moving
                    // to another layout.
                    IsDockLayoutChanging = true;
                    if (this.Parent as Grid != null)
                    {
                        Grid parent = (this.Parent as Grid).Parent as Control != null ? ((this.Parent as Grid).Parent as Control).Tag as Grid : null;
                        if (parent != null)
                        {
                            string tag1 = parent.Tag as string;
                            if (tag1 != null)
                            {
                                m_sMyLayoutName = tag1;
                            }
                        }
                    }
                    // The name is always requested as well, whether or not the tree provided one.
                    Func.SendMessage(this, MessageType.GetStatus, null, "DockTrader_GetLayoutName");
                    break;
                default:
                    break;
            }
        }

        #region [Backup 類型資料未設計完成]
        /// <summary>
        /// Queues a visibility change of this widget's own layout for the status worker, which is
        /// made on first use.
        /// </summary>
        private void QueueVisibleStatus(string status)
        {
            // The status is queued before the worker is touched, so a worker that starts or
            // resumes always finds it.
            WidgetVisibleStatusQueue.Enqueue(status);
            if (widget_VisibleStatus == null)
            {
                // The worker is created and started on the first call only. Later calls just
                // resume it.
                widget_VisibleStatus = new Widget_VisibleStatus(this);
                widget_VisibleStatus.Start();
            }
            else
            {
                widget_VisibleStatus.Resume();
            }
        }

        /// <summary>
        /// The status worker's pass: only the last queued change counts, and only while it still
        /// agrees with the layouts now visible, so a quick hide-and-show does nothing.
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                // Draining the whole queue keeps only the last entry. For example, a queue of
                // Visible then InVisible leaves InVisible. An empty queue leaves null and nothing
                // happens.
                string strStatus = null;
                while (WidgetVisibleStatusQueue.TryDequeue(out string queued))
                {
                    strStatus = queued;
                }
                // The dictionary check drops a stale status. For example, if InVisible was queued
                // last but the layout was shown again before the pass, its name is back in
                // dictVisibleLayout and no unsubscribe happens.
                if (strStatus == "Visible" && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                {
                    Widget_Visible();
                }
                else if (strStatus == "InVisible" && !dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                {
                    Widget_InVisible();
                }
            }
            catch (Exception ex)
            {
                // Errors in the pass are logged and swallowed.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Subscribes again the symbols the widget let go while it was hidden.</summary>
        public void Widget_Visible()
        {
            // The lock on list_UnLoadSymbol stops Widget_InVisible from adding symbols while they
            // are being subscribed again and cleared.
            lock (list_UnLoadSymbol)
            {
                foreach (string symbol in list_UnLoadSymbol)
                {
                    DoSubSymbol(symbol);
                }
                // Clearing after subscribing means each held symbol is subscribed again once per
                // show.
                list_UnLoadSymbol.Clear();
            }
        }

        /// <summary>While hidden, the listed symbols' quotes are let go and kept for Widget_Visible.</summary>
        public void Widget_InVisible()
        {
            // Takes the same lock as Widget_Visible, so hiding and showing don't run on the list
            // at the same time.
            lock (list_UnLoadSymbol)
            {
                // ToList makes a snapshot, so changes to m_subSymbolList during the loop don't
                // alter which symbols are visited.
                foreach (string symbol in m_subSymbolList.ToList())
                {
                    // A symbol already held back is skipped, so a second hide does not unsubscribe
                    // or list it twice.
                    if (list_UnLoadSymbol.Contains(symbol)) continue;
                    DoUnSubSymbol(symbol);
                    list_UnLoadSymbol.Add(symbol);
                }
            }
        }
        #endregion
    }
}
