/*
 * Drives one order-ladder box: it binds an account, broker and symbol, turns clicks on bid and ask
 * cells into orders, and keeps the quote header, row list and floating-profit figure up to date.
 * SetAccountBrokerIDSymbol stores the identity fields, loads the hot-key and quantity-button
 * settings from the app's common properties, and wires every UI event. SetData switches the box to
 * a new futures or options symbol, resets the quote header, rebuilds the position-effect choices,
 * reformats trading times and sizes the row list. Symbol lookup runs on a worker thread under a
 * lock and posts its results back through the Dispatcher, and CalProfit likewise runs its
 * arithmetic on the Dispatcher. Most methods share the same instance state (strSymbol, m_account,
 * m_brokerid, SelectedAccount, Listdata), and every handler logs and swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using I4Framework;

namespace TWFlashOrderStop
{
    #region  OrderBox
    public partial class OrderBox 
    {
        /// <summary>
        /// Stores the account, broker and symbol, resets m_nSymbolType to -1, loads settings and
        /// attaches the event handlers. Handlers are added with +=, so each call adds one more
        /// subscription per event.
        /// </summary>
        private void SetAccountBrokerIDSymbol(string account = "", string brokerid = "", string symbol="")
        {
            try
            {
				m_account = account;
                m_brokerid = brokerid;
                strSymbol = symbol;
                m_nSymbolType = -1;
                // The combined key is rebuilt only when both parts are non-empty; otherwise the
                // previous m_account_brokerid stays. For example, brokerid "B1" and account "123"
                // give "B1-123".
                if ((brokerid != "") && (account != ""))
                {
                    m_account_brokerid = brokerid + "-" + account;
                }

                // Clears the account data before the profit and position buttons are rebound to
                // SelectedAccount.
                SelectedAccount.AccountDataClear();
                //Update Account 特別資料
                ProfitButton.DataContext = SelectedAccount;
                PositionButton.DataContext = SelectedAccount;
                PositionButton1.DataContext = SelectedAccount;
                PositionButton2.DataContext = SelectedAccount;

                #region HotKeySetting
                try
                {
                    // The setting is a '|'-separated list of "key,value,flag" entries, and only
                    // entries whose flag is "TRUE" (any case) enter HotKeyMap. A later entry with
                    // the same key overwrites an earlier one. For example,
                    // "F1,Buy,true|F2,Sell,false" maps only F1 to Buy.
                    string keyset = Func.GetAppCommonProperty("TWFlashOrderStop_HotKeySetting", "").ToString();
                    if ((keyset != null) && (keyset != ""))
                    {
                        string[] settings = keyset.Split('|');
                        for (int i = 0; i < settings.Length; i++)
                        {
                            // Empty segments, such as one left by a trailing '|', are skipped.
                            if (settings[i] != null && settings[i] != "")
                            {
                                // An entry with fewer than three comma fields throws here. The
                                // catch below then stops reading the remaining entries, but the
                                // keys already added stay in HotKeyMap.
                                string[] keys = settings[i].Split(',');
                                if (keys[2].ToUpper() == "TRUE")
                                {
                                    HotKeyMap[keys[0]] = keys[1];
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                #endregion

                #region QtySetting
                try
                {
                    // The quantity setting is five '|'-separated labels, assigned in order to
                    // btn_1 through btn_20. The button names do not fix the values: "2|4|6|8|10"
                    // puts "2" on btn_1.
                    string strQ = Func.GetAppCommonProperty("TWFlashOrderStop_QtySetting", "").ToString();
                    if ((strQ != null) && (strQ != ""))
                    {
                        string[] strSets = strQ.Split('|');
                        // If fewer than five fields are present, an index exception jumps to the
                        // catch, which resets all five buttons. This stops a partial set of labels
                        // from being left behind.
                        btn_1.Content = strSets[0];
                        btn_5.Content = strSets[1];
                        btn_10.Content = strSets[2];
                        btn_15.Content = strSets[3];
                        btn_20.Content = strSets[4];
                    }
                    else
                    {
                        // A missing or empty setting falls back to the labels 1, 5, 10, 15 and 20.
                        btn_1.Content = "1";
                        btn_5.Content = "5";
                        btn_10.Content = "10";
                        btn_15.Content = "15";
                        btn_20.Content = "20";
                    }

                }
                catch (Exception ex)
                {
                    // Uses the same defaults as the empty-setting branch, so a malformed setting
                    // still leaves usable quantity buttons.
                    Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    btn_1.Content = "1";
                    btn_5.Content = "5";
                    btn_10.Content = "10";
                    btn_15.Content = "15";
                    btn_20.Content = "20";
                }
                #endregion

                #region Event
                // Populating starts a lookup for the typed text. The DropDownClosing handler is
                // empty.
                Text_Contract.Populating += Text_Contract_Populating;
                Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;
                #endregion

                #region OrderBox
                // All five quick-quantity buttons share one preview handler.
                btn_1.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_5.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_10.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_15.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_20.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;

                btnLock.MouseLeftButtonDown += btnLock_MouseLeftButtonDown;

                #region 数量
                // Clearing the context menu removes the default text-box menu, so a right click
                // reaches only the PreviewMouseRightButtonDown handler below.
                textBox_qty.ContextMenu = null;
                textBox_qty.GotKeyboardFocus += textBox_qty_GotKeyboardFocus;
                textBox_qty.PreviewMouseLeftButtonDown += textBox_qty_PreviewMouseLeftButtonDown;
                textBox_qty.PreviewMouseRightButtonDown += textBox_qty_PreviewMouseRightButtonDown;
                textBox_qty.TextChanged += textBox_qty_TextChanged;
                #endregion

                #region 檔位
                //檔位
                textBox_Tick.ContextMenu = null;
                // The tick box gets the same focus, left-click and right-click handling as the
                // quantity box, but no TextChanged handler.
                textBox_Tick.GotKeyboardFocus += textBox_Tick_GotKeyboardFocus;
                textBox_Tick.PreviewMouseLeftButtonDown += textBox_Tick_PreviewMouseLeftButtonDown;
                textBox_Tick.PreviewMouseRightButtonDown += textBox_Tick_PreviewMouseRightButtonDown;
                #endregion

                #region 張數增減
                btn_BuyOne.Click += btn_BuyOne_Click;
                btn_SellOne.Click += btn_SellOne_Click;
                #endregion
                #region 自選價格觸價
                //自选价格触价
                buttonSpinner_price.Spin += buttonSpinner_price_Spin;
                #endregion

                #region stoptrigger
                // Both spinners feed the stop-trigger settings through their own Spin handlers.
                spinner_qty.Spin += spinner_qty_Spin;

                spinner_ROD.Spin += spinner_ROD_Spin;
                #endregion
                #region 組合箱
                // Selection changes in TestAccCom are routed to the shared
                // combobox_SelectionChanged handler.
                TestAccCom.SelectionChanged += combobox_SelectionChanged;
            #endregion
            //Add Event:SizeChange
            this.PreviewMouseWheel += myDataGrid_PreviewMouseWheel;
                // This is the last subscription in the method.
                SizeChanged += UserControl_SizeChanged;
            #endregion
        }
        catch (Exception ex)
        {
            // One catch covers all of the event wiring, so an exception partway through leaves the
            // later handlers unattached.
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #region Lock功能
    /// <summary>
    /// Toggles the lock and then calls WriteUserSetting, so every click saves the new state.
    /// </summary>
    private void btnLock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // DoLock must run before WriteUserSetting so that the saved state is the toggled one.
            DoLock();
            WriteUserSetting();
        }
        catch (Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }

    /// <summary>
    /// Flips isLocked and the contract box with it. The icon style is picked from the state before
    /// the flip: starting unlocked sets LockImageStyle, makes isLocked true and disables
    /// Text_Contract, so the symbol cannot be changed while locked.
    /// </summary>
    public void DoLock()
    {
        try
        {
            if (isLocked)
            {
                btnLock.Style = Func.GetResource("UnLockImageStyle", "") as Style;
            }
            else
            {
                btnLock.Style = Func.GetResource("LockImageStyle", "") as Style;
            }

            isLocked = !isLocked;

            if (isLocked)
            {
                Text_Contract.IsEnabled = false;
            }
            else
            {
                Text_Contract.IsEnabled = true;
            }
                
        }
        catch (Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #endregion

    #region 自动完成功能函数
    /// <summary>
    /// Looks up the text currently in the contract box, with istyping left at its default of true.
    /// </summary>
    private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
    {
        DoSymbolLookup(Text_Contract.Text);
    }

    /// <summary>
    /// Each call starts a new thread, and lock(locker) makes overlapping lookups run one at a time.
    /// When istyping is false, the lookup still runs but nothing is posted to the UI.
    /// </summary>
    public void DoSymbolLookup(string symbol, Boolean istyping = true)
    {
        new Thread(() =>
        {
            lock (locker)
            {
                try
                {
                    
                    List<string> strList = new List<string>();
                    // Returning here only ends this worker thread, and it leaves the dropdown as
                    // it was.
                    if (this.QuoteAPI == null)
                    {
                        return;
                    }
                    //查前商品
                    if (symbol != "")
                    {
                        // An empty symbol skips the lookup, so strList stays an empty list.
                        strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol);
                    }

                    // Searches again with the alternate form of the character and appends the
                    // matches. Only one branch runs, so text containing both forms gets only the
                    // first swap.
                    if (symbol.IndexOf("台") > -1)
                    {
                        strList.AddRange(TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol.Replace("台", "臺")));
                    }
                    else if (symbol.IndexOf("臺") > -1)
                    {
                        strList.AddRange(TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol.Replace("臺", "台")));
                    }

                    //UI線程 設定資料
                    if (istyping)
                    {
                        // A null or empty result, or a first entry containing "(null)" in any
                        // case, counts as no match: the list is cleared and the dropdown is
                        // closed.
                        if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                            new ThreadStart(delegate
                            {
                                try
                                {
                                    // symbolList is changed only inside Dispatcher callbacks,
                                    // never on the worker thread.
                                    symbolList.Clear();
                                    Text_Contract.IsDropDownOpen = false;

                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                            new ThreadStart(delegate
                            {
                                try
                                {
                                    symbolList.Clear();

                                    // At most listResultCount rows are shown. Entries whose code
                                    // contains "^" or "HOT" raise the cap by one as they are
                                    // skipped, so they do not use up a slot. With a cap of 5 and
                                    // one HOT entry among the first six, the other five are shown.
                                    // Entries without a comma are skipped but still count toward
                                    // the cap.
                                    int ResultCount = listResultCount; // 要顯示出來的搜尋結果
                                    for (int i = 0; (i < strList.Count) && (i < ResultCount); i++)
                                    {
                                        string[] str = strList[i].Split(',');
                                        if (str.Length > 1)
                                        {
                                            if (str[0].Contains("^") || str[0].Contains("HOT"))
                                            {
                                                ResultCount++;
                                                continue;
                                            }
                                            // The first comma field is the code and the second is
                                            // the display text. Any further fields are ignored.
                                            SymbolLookupData data = new SymbolLookupData(str[0], str[1]);
                                            symbolList.Add(data);
                                        }

                                    }
                                    // Opens the dropdown only when it is closed, to avoid an extra
                                    // open while the user keeps typing.
                                    if (!Text_Contract.IsDropDownOpen)
                                    {
                                        Text_Contract.IsDropDownOpen = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }

                            }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
        }).Start();
    }


    private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
    {

    }
    #endregion
    #region 停損界面
    /// <summary>
    /// Computes the floating profit of SelectedAccount as if the market stood at lProfitPrice, on
    /// the Dispatcher at ContextIdle. There are three branches: TWF symbols, symbols whose
    /// Denominator is above 1, and all others. The first and last branches use the same formula.
    /// </summary>
    public void CalProfit()
    {
        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
        new ThreadStart(delegate
        {
            try
            {
                // long.MinValue means there is no profit price; the result is then set to 0. This
                // return also skips RODButtonVisibleBySymbol.
                if (lProfitPrice == long.MinValue)
                {
                    SelectedAccount.FloatProfitByTrade = 0;
                    return;
                }
                TCoreAPI.Util.InstrumentInfo InsInfo = TCoreAPI.Util.GetInstrumentInfo(strSymbol);
                decimal TotalProfit;
                TotalProfit = default(decimal);
                // The ".TWF." branch turns the raw price into a display decimal with
                // ConvertToDisplay2 at the symbol's tick size. It then compares that with the
                // string average prices, and the result is used only if at least one average price
                // is set.
                if (strSymbol.Contains(".TWF."))
                {
                    decimal temp = long.MinValue;
                    int tickSize = TakeTickSize(strSymbol, lProfitPrice);
                    if (decimal.TryParse(TCoreAPI.Util.ConvertToDisplay2(strSymbol, lProfitPrice, true, tickSize).ToString(), out temp)
                        && ((SelectedAccount.ShortAvgPrice != long.MinValue) || (SelectedAccount.LongAvgPrice != long.MinValue)))
                    {
                        decimal PointV = decimal.Parse(InsInfo.PointValue);
                        decimal TempL = decimal.Parse(InsInfo.Numerator);
                        decimal tempP = long.MinValue;
                        if (SelectedAccount.LongQty != 0 && decimal.TryParse(SelectedAccount.SumLongAvgPriceString, out tempP))
                        {
                            
                            // The long term is (price − average) × PointValue × LongQty. For
                            // example, price 17010, average 17000, PointValue 200 and LongQty 2
                            // give 4000 before the Numerator division.
                            TotalProfit += (temp - tempP) * PointV * SelectedAccount.LongQty;

                        }
                        if (SelectedAccount.ShortQty != 0 && decimal.TryParse(SelectedAccount.SumShortPriceString, out tempP))
                        {
                            // The short term is (average − price) × PointValue × ShortQty × −1, so
                            // its sign also follows the sign of ShortQty as stored.
                            TotalProfit += (tempP - temp)*PointV * SelectedAccount.ShortQty * -1;
                        }
                        // The sum is divided by the instrument's Numerator before it is stored.
                        string pText = (TotalProfit / TempL).ToString();
                        SelectedAccount.FloatProfitByTrade = decimal.Parse(pText);
                    }
                    else
                    {
                        SelectedAccount.FloatProfitByTrade = 0;
                    }
                }
                else if (long.Parse(InsInfo.Denominator) > 1)
                {
                    decimal temp = long.MinValue;
                    
                    if (decimal.TryParse((Decimal.Parse(lProfitPrice.ToString()) / 10000000000m).ToString(), out temp)
                        && ((SelectedAccount.ShortAvgPrice != long.MinValue) || (SelectedAccount.LongAvgPrice != long.MinValue)))
                    {
                        decimal PointV = decimal.Parse(InsInfo.PointValue);

                        // A leg with zero quantity adds nothing, so a flat account ends at 0 as
                        // long as one average price is set.
                        if (SelectedAccount.LongQty != 0)
                        {
                            decimal tempLongAvg = decimal.Parse((SelectedAccount.LongAvgPrice / 10000000000m).ToString());
                            TotalProfit += (temp - tempLongAvg) * PointV * SelectedAccount.LongQty;

                        }
                        if (SelectedAccount.ShortQty != 0)
                        {
                            decimal tempShortAvg = decimal.Parse((SelectedAccount.ShortAvgPrice / 10000000000m).ToString());
                            TotalProfit += (tempShortAvg - temp) * PointV * SelectedAccount.ShortQty * -1;
                        }
                        string pText = (TotalProfit).ToString();
                        SelectedAccount.FloatProfitByTrade = decimal.Parse(pText);
                    }
                    else
                    {
                        SelectedAccount.FloatProfitByTrade = 0;
                    }
                }
                else
                {
                    // Identical to the TWF branch: the display-price conversion, the string
                    // averages, and the division by Numerator.
                    decimal temp = long.MinValue;
                    int tickSize = TakeTickSize(strSymbol, lProfitPrice);
                    if(decimal.TryParse(TCoreAPI.Util.ConvertToDisplay2(strSymbol,lProfitPrice,true,tickSize).ToString(),out temp)
                        && ((SelectedAccount.ShortAvgPrice != long.MinValue) || (SelectedAccount.LongAvgPrice != long.MinValue)))
                    {
                        decimal PointV = decimal.Parse(InsInfo.PointValue);
                        decimal TempL = decimal.Parse(InsInfo.Numerator);
                        decimal tempP = long.MinValue;
                        if (SelectedAccount.LongQty != 0 && decimal.TryParse(SelectedAccount.SumLongAvgPriceString, out tempP))
                        {
                            
                            TotalProfit += (temp - tempP) * PointV * SelectedAccount.LongQty;

                        }
                        if (SelectedAccount.ShortQty != 0 && decimal.TryParse(SelectedAccount.SumShortPriceString, out tempP))
                        {
                            TotalProfit += (tempP - temp)* PointV * SelectedAccount.ShortQty * -1;
                        }
                        string pText = (TotalProfit / TempL).ToString();
                        SelectedAccount.FloatProfitByTrade = decimal.Parse(pText);
                    }
                    else
                    {
                        SelectedAccount.FloatProfitByTrade = 0;
                    }
                }
                    
                // Refreshes the ROD button visibility after each computed result, including the 0
                // fallbacks.
                RODButtonVisibleBySymbol();
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, not the message.
                Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.StackTrace });
            }
        }));
    }
    #endregion
    //SetData:初始化報價界面
    public void SetData(string account = "", string brokerid = "", string symbol = "")
    {
        // Switches the box to a new symbol and identity. The call is ignored when the symbol is
        // empty or when symbol, account and broker all match the current ones, so choosing the
        // same item again does not reset the grid.
        try
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            if ((this.strSymbol == symbol) && (!string.IsNullOrEmpty(symbol)) && (account == m_account) && (brokerid == m_brokerid))
            {
                return;
            }
            //加權指數
            if (symbol.Contains("^"))
            {
                return;
            }
            
            // Futures show the day-trade toggle and options hide it.
            if (symbol.Contains("TC.F."))
            {
                tglbtn_daytrade.Visibility = Visibility.Visible;
            }
            else if (symbol.Contains("TC.O."))
            {
                //期權 無當沖問題
                tglbtn_daytrade.Visibility = Visibility.Collapsed; 
            }
            else
            {
                return;
            }
            // The instrument info is read on the calling thread, and the callback below captures
            // it.
            TCoreAPI.Util.InstrumentInfo info2 = TCoreAPI.Util.GetInstrumentInfo(symbol);
            // Posted at Send, the highest Dispatcher priority, so the header reset and combo
            // rebuild run ahead of other queued UI work.
            Dispatcher.BeginInvoke(DispatcherPriority.Send,
            new ThreadStart(delegate
            {
                try
                {
                    tbBidVol.Text = (Func.GetResource("TWFlashOrderStop.k016", null) as string) + "(0)";
                    tbAskVol.Text = (Func.GetResource("TWFlashOrderStop.k017", null) as string) + "(0)";
                    // Zeroing both star columns collapses the bid-versus-ask ratio bar until new
                    // volumes arrive.
                    BidVSAsk.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                    BidVSAsk.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);


                    // PositionEffect is a ';'-list. "A", "O" and "C" add items tagged "4", "0" and
                    // "1", always in that order, and the first item is selected. For example,
                    // "O;C" yields two items with the "0" item selected, and an empty list leaves
                    // the combo with no selection.
                    string[] tags = info2.PositionEffect.Split(';');
                    PositionEffectCom.Items.Clear();

                    if (tags.Contains("A"))
                    {
                        ComboBoxItem item_auto = new ComboBoxItem();
                        item_auto.Content = Func.GetResource("TWFlashOrder.k030", null);
                        item_auto.Tag = "4";
                        PositionEffectCom.Items.Add(item_auto);
                    }
                    if (tags.Contains("O"))
                    {
                        ComboBoxItem item_new = new ComboBoxItem();
                        item_new.Content = Func.GetResource("TWFlashOrder.k028", null);
                        item_new.Tag = "0";
                        PositionEffectCom.Items.Add(item_new);
                    }
                    if (tags.Contains("C"))
                    {
                        ComboBoxItem item_close = new ComboBoxItem();
                        item_close.Content = Func.GetResource("TWFlashOrder.k029", null);
                        item_close.Tag = "1";
                        PositionEffectCom.Items.Add(item_close);
                    }
                    if (PositionEffectCom.Items.Count != 0)
                    {
                        PositionEffectCom.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
            
            // Clears the quote header. int.MinValue marks the volume fields as having no value.
            quoteData2.Price = ""; //報價基礎界面的價格設空
            quoteData2.UpDn = "";
            quoteData2.TradeQuantity = int.MinValue; //最新成交量
            quoteData2.TradeVolume = int.MinValue; //最新成交量
            quoteData2.UpdateTime = "";
            quoteData2.SingleFG = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
            quoteData2.PriceFG = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
            quoteData2.PriceBG = Func.GetResource("TWFlashOrderStop_OrderBox_tbPriceBG_Par", null) as SolidColorBrush;
            quoteData2.UpDnFG = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
            ClearDataGrid();

            // Int64.Parse throws on a non-numeric Numerator. The catch then ends SetData after the
            // header reset but before strSymbol and the account fields change.
            SelectedAccount.lMultiplier = Int64.Parse(info2.Numerator);
            // A ".HOT" symbol is replaced by its HotMonth contract, so strSymbol and the
            // trade-time key below use the resolved contract.
            if (symbol.Contains(".HOT"))
            {
                symbol = info2.HotMonth;
            }

            if (symbol.Contains("TC.F.TWF.") || symbol.Contains("TC.O.TWF."))
            {
                // Each range "HH:MM~HH:MM" loses its colons, has 800 added to each end, and wraps
                // by 2400 only above 2400. For example, "00:45~05:00" becomes "0845~1300" and
                // "17:00" becomes "0100". A result of exactly 2400 stays 2400.
                string[] tempTone = info2.TradableTime.Split(';');
                string temp2 = "";
                foreach (string tone in tempTone)
                {
                string[] strDate = tone.Split('~');
                string start = strDate[0].Replace(":", "");
                string end = strDate[1].Replace(":", "");
                int a1 = 0, a2 = 0;
                // An end that fails to parse stays 0 and becomes "0800". A range without '~'
                // throws at strDate[1].
                int.TryParse(start, out a1);
                int.TryParse(end, out a2);
                a1 += 800;
                if (a1 > 2400)
                {
                    a1 -= 2400;
                }
                a2 += 800;
                if (a2 > 2400)
                {
                    a2 -= 2400;
                }
                string s1 = string.Format("{0:0000}", a1);
                string s2 = string.Format("{0:0000}", a2);
                    temp2 += s1 + "~" + s2 + ";";
                }
                temp2 = temp2.TrimEnd(';');
                // The converted ranges are stored under the resolved symbol, replacing any earlier
                // value.
                SymboltoTradeTime[symbol] = temp2;

            }

            // The account and broker are stored even when empty. The combined key is rebuilt only
            // when both are set.
            m_account = account;
            m_brokerid = brokerid;
            if ((m_account != "") && (brokerid != ""))
            {
                m_account_brokerid = brokerid + "-" + account;
            }
            strSymbol = symbol;
            m_nSymbolType = -1;


            // This works out the number of visible rows. float.Epsilon is so small that only an
            // exact multiple of m_rowHeight takes the first branch. With a row height of 20, a
            // height of 400 gives round(19.5) = 20, so 20 rows. A height of 410 gives round(20) −
            // 1 + 2 = 21 rows.
            if (myDataGrid.ActualHeight % m_rowHeight < float.Epsilon)
            {
                nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 1;
            }
            else
            {
                nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 2;
            }

            // The currency is refreshed only when a trade connection exists; otherwise the
            // previous value stays.
            if (TradeAPI != null)
            {
                SelectedAccount.Currency = TradeAPI.GetProductCurrency(strSymbol);
            }

            // Runs after the new account, broker and symbol have been stored.
            AccountChangeNSetData();

            #region 第一次
            tbk_limitprice.Text = "";
            // Grows Listdata to at least nGridDataCount + 2 rows. The list never shrinks, and
            // every row, including extras left from a taller earlier layout, is re-initialised
            // with the new symbol and font size.
            while (Listdata.Count <= nGridDataCount + 1)
            {
                QuoteData data = new QuoteData();
                Listdata.Add(data);
            }
            foreach (QuoteData data in Listdata)
            {
                data.Symbol = strSymbol;
                data.Font_Size = m_fontSize;
                data.ini();
            }
            #endregion

            // Saves the new selection once setup has finished.
            WriteUserSetting();
        }
        catch(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
                
    }
    #region Grid_MouseLeftButtonDown_Bid:點擊bid 停損成交
    
    /// <summary>
    /// Single-click buy on a bid cell. It does nothing when TWFlashOrder_EnableDoubleClickOrder is
    /// "1"; CellBid_MouseDoubleClick does the reverse, so the setting picks exactly one of the two
    /// paths.
    /// </summary>
    private void Grid_MouseLeftButtonDown_Bid(object sender, MouseButtonEventArgs e)
    {
        int Type = 2;
        try
        {
            if ((Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "")).ToString() == "1")
            {
                return;
            }
            Grid tempGrid = sender as Grid;
            // A tag of "" or two spaces marks a row with no price. A null Tag throws on ToString,
            // and the exception is caught and logged.
            if(tempGrid == null || tempGrid.Tag.ToString() == "" || tempGrid.Tag.ToString() == "  ")
            {
                return;
            }
            string strPrice = tempGrid.Tag.ToString();
            // The order type is 2 unless both stop-grid flags are true; in that case it is
            // Global.RODType.
            if (!(BoolStopGridVisibility && Global.BoolStopGridVisibilityBySymbol))
            {
                Type = 2;
            }
            else
            {
                Type = TWFlashOrderStop.Global.RODType;
            }
            Func.SystemLogger(Define.LogStatus.Debug,this,new string[]{"[" + this.GetHashCode().ToString() +"] [Grid_MouseLeftButtonDown_Bid] strPrice = "+ strPrice.ToString() + ", OrderType = "+ Type.ToString() });
            // Side 1 is used for the bid column, and the tag's price text is passed on unchanged.
            NewOrder(Type, 1, strPrice); 
        }
        catch(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    /// <summary>
    /// Double-click buy on a bid cell. It runs only when the double-click setting is "1", and
    /// otherwise follows the same rules as the single-click handler.
    /// </summary>
    private void CellBid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        int Type = 2;
        try
        {
            if ((Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "")).ToString() != "1")
            {
                return;
            }
            DataGridCell tempGrid = sender as DataGridCell;
            if(tempGrid == null || tempGrid.Tag.ToString() == "" || tempGrid.Tag.ToString() == "  ")
            {
                return;
            }
            string strPrice = tempGrid.Tag.ToString();
            if (!(BoolStopGridVisibility && Global.BoolStopGridVisibilityBySymbol))
            {
                Type = 2;
            }
            else
            {
                Type = TWFlashOrderStop.Global.RODType;
            }
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[" + this.GetHashCode().ToString() + "] [Grid_MouseLeftButtonDown_Bid] strPrice = " + strPrice.ToString() + ", OrderType = " + Type.ToString() });
            NewOrder(Type, 1, strPrice); 
        }
        catch(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #endregion

    #region Grid_MouseLeftButtonDown_Ask:点击ask停损成交
    /// <summary>
    /// Single-click order on an ask cell. It works like the bid handler but sends side 2.
    /// </summary>
    private void Grid_MouseLeftButtonDown_Ask(object sender, MouseButtonEventArgs e)
    {
        int Type = 2;
        try
        {
            if ((Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "")).ToString() == "1")
            {
                return;
            }
            Grid tempGrid = sender as Grid;
            if(tempGrid == null || tempGrid.Tag.ToString() == "" || tempGrid.Tag.ToString() == "  ")
            {
                return;
            }
            string strPrice = tempGrid.Tag.ToString();
            if (!(BoolStopGridVisibility && Global.BoolStopGridVisibilityBySymbol))
            {
                Type = 2;
            }
            else
            {
                Type = TWFlashOrderStop.Global.RODType;
            }
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[" + this.GetHashCode().ToString() + "] [Grid_MouseLeftButtonDown_Ask] strPrice = " + strPrice.ToString() + ", OrderType = " + Type.ToString() });
            NewOrder(Type,2,strPrice);
        }
        catch(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    /// <summary>
    /// Double-click order on an ask cell, sending side 2 when the double-click setting is "1".
    /// </summary>
    private void CellAsk_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        int Type = 2;
        try
        {
            if ((Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "")).ToString() != "1")
            {
                return;
            }
            DataGridCell tempGrid = sender as DataGridCell;
            if(tempGrid == null || tempGrid.Tag.ToString() == "" || tempGrid.Tag.ToString() == "  ")
            {
                return;
            }
            string strPrice = tempGrid.Tag.ToString();
            if (!(BoolStopGridVisibility && Global.BoolStopGridVisibilityBySymbol))
            {
                Type = 2;
            }
            else
            {
                Type = TWFlashOrderStop.Global.RODType;
            }
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[" + this.GetHashCode().ToString() + "] [Grid_MouseLeftButtonDown_Ask] strPrice = " + strPrice.ToString() + ", OrderType = " + Type.ToString() });
            NewOrder(Type,2,strPrice);
        }
        catch(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #endregion

    #region Grid_MouseLeftButtonDown_Price : COLOR 功能
    /// <summary>
    /// A click on a price cell copies its tag into tbk_limitprice. A null Tag throws, and the
    /// exception is logged.
    /// </summary>
    private void Grid_MouseLeftButtonDown_Price(object sender, MouseButtonEventArgs e)
    {
        try
        {
            Grid tempGrid = sender as Grid;
            if(tempGrid == null)
            {
                return;
            }
            tbk_limitprice.Text = tempGrid.Tag.ToString();
        }
        catch(Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #endregion

    #region ToLastPrice函數
    /// <summary>
    /// Re-centres the ladder on the last trade price. For TWF symbols with no trade, it falls back
    /// to ReferencePrice, then to yClosedPrice, and finally to long.MinValue. For example, trade 0,
    /// reference 0 and close 17000 give 17000. Non-TWF symbols keep tradingPrice even when it is
    /// not above 0.
    /// </summary>
    public void ToLastPrice()
    {
        try
        {
            if ((strSymbol == "") || (strSymbol == null))
            {
                return;
            }
            //顯示最新成交價,但如果是台指商品,要採用昨收盤
            nCenterPrice = tradingPrice;
            if (isTWFSymbol(strSymbol) && nCenterPrice <= 0)
            {
                nCenterPrice = ReferencePrice;
                if (nCenterPrice <= 0)
                {
                    nCenterPrice = yClosedPrice;
                }
                if (nCenterPrice <= 0)
                {
                    nCenterPrice = long.MinValue;
                }
            }
            // Rebuilds the ladder in this order: price rows, quantities, bid and ask volumes, and
            // then colours.
            UpdateListPriceUnit(nCenterPrice, this.strSymbol);
            UpdateListQty();
            UpdateBidAskList( strSymbol, AskPriceVolume, BidPriceVolume);
            UpdateListColor(false);
        }catch (Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #endregion

    #region Even Code
    /// <summary>
    /// Records the price under the pointer and a side read from the text colour: one colour sets 1,
    /// another sets 2, and any other sets 0. If there is no TextBlock or foreground, nRpSide keeps
    /// its previous value. A non-Viewbox first child throws, and the exception is logged.
    /// </summary>
    private void grid_report_sell_L_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            Grid grid = sender as Grid;
            if (grid.Tag == null)
            {
                return;
            }
            strRpWinPrice = grid.Tag.ToString();
            Viewbox box = grid.Children[0] as Viewbox;
            TextBlock txt = box.Child as TextBlock;
            if ((txt != null) && (txt.Foreground != null))
            {
                if (txt.Foreground.ToString() == "#FFD0492D")
                {
                    nRpSide = 1;
                }
                else if (txt.Foreground.ToString() == "#FF68AC4E")
                {
                    nRpSide = 2;
                }
                else
                {
                    nRpSide = 0;
                }
            }
        }
        catch (Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }

    //價格欄格按右鍵
    private void Grid_PreviewMouseRightButtonDown_Bid(object sender, MouseButtonEventArgs e)
    {
        // A right click on either quote column re-centres the ladder on the last price.
        ToLastPrice();
    }

    private void Grid_PreviewMouseRightButtonDown_Ask(object sender, MouseButtonEventArgs e)
    {
        ToLastPrice();
    }

    //禁止Move上下單
    private void grid_report_buy_L_MouseLeave(object sender, MouseEventArgs e)
    {
        e.Handled = true;
    }
    private void grid_report_sell_L_MouseLeave(object sender, MouseEventArgs e)
    {
        e.Handled = true;
    }
    private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
    {
        e.Handled = true;
    }
    /// <summary>
    /// Marking the bubbling mouse-up as handled keeps parent handlers that are not registered for
    /// handled events from acting on it.
    /// </summary>
    private void grid_report_buy_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            
            e.Handled = true;
        }
        catch (Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }

    /// <summary>
    /// Same as the buy side: the mouse-up is marked handled and nothing else happens.
    /// </summary>
    private void grid_report_sell_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            
            e.Handled = true;
        }
        catch (Exception ex)
        {
            Func.SystemLogger(Define.LogStatus.Other, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
        }
    }
    #endregion
    }
    #endregion
}
