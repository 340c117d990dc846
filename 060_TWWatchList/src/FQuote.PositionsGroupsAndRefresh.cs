/*
 * Keeps the watch list grid in step with the selected group and with the selected account's
 * positions. Account callbacks collect the symbols held under each account into dict_position.
 * DoPositionDataUpdate then moves onto the dispatcher to add newly held symbols and remove ones no
 * longer held, but only while the position group is showing. Choosing a group in Group_combo
 * unsubscribes and clears the current rows, refills them from dict_position or from one section of
 * the list file, and saves the choice. UpdateQuoteData copies cached quote fields from Dic_symbol
 * into the bound quoteDatas rows, and unloading unregisters messages and empties every per-control
 * collection.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using System.Drawing.Imaging;
using System.Windows.Controls.Primitives;
using BraroVan;
using TCTradeWrapperAPILib;

namespace TWWatchList
{
    public partial class FQuote : UserControl
    {
        #region 持倉
        //持倉有變更
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // Two try blocks wrap the body, so a failure is logged and never reaches the trade
            // API's caller; only the inner one covers the position rebuild itself.
            try
            {
                // Only dataType 7 is handled, and its records are read as ADIPosition; callbacks
                // with any other type leave dict_position and the grid untouched.
                if (dataType == 7)
                {
                    try
                    {
                        // An empty account mask skips the rebuild entirely, so whatever list
                        // dict_position already holds for that key stays as it was.
                        if (!string.IsNullOrEmpty(AccMask))
                        {
                            // Gathers the distinct symbols held under this account; the Contains
                            // checks drop repeats, so a symbol held in several records, or both
                            // alone and as a spread leg, appears once.
                            List<string> list_spotname = new List<string>();

                            for (int i = 0; i < itemCount; i++)
                            {
                                // Each index from 0 to itemCount - 1 is read into a fresh
                                // ADIPosition; a return value other than 1 skips that record
                                // without stopping the loop.
                                ADIPosition adiPosition = new ADIPosition();
                                // GetAccountData fills the passed adiPosition object in place, so
                                // a new instance per index keeps one record's fields out of the
                                // next.
                                int nRet = TradeAPI.GetAccountData(dataType, i, AccMask, adiPosition);
                                if (nRet == 1)
                                {
                                    //現貨
                                    if (adiPosition.SecurityType.Equals("F") || adiPosition.SecurityType.Equals("O") || adiPosition.SecurityType.Equals("F2")) //Single Future 
                                    {
                                        // Single-leg types F, O and F2 contribute their Symbol; a
                                        // record with an empty Symbol adds nothing.
                                        if (!string.IsNullOrEmpty(adiPosition.Symbol))
                                        {
                                            if (!list_spotname.Contains(adiPosition.Symbol))
                                            {
                                                list_spotname.Add(adiPosition.Symbol);
                                            }
                                        }
                                    }
                                    //複式單
                                    else if (adiPosition.SecurityType.Equals("O2") || adiPosition.SecurityType.Equals("FO")) //Future Spread;Options Spread
                                    {
                                        // Spread types O2 and FO add each leg as its own entry, so
                                        // a spread with SymbolA "X" and SymbolB "Y" yields two
                                        // rows, X and Y, rather than one combined row; an empty
                                        // leg is skipped on its own.
                                        if (!string.IsNullOrEmpty(adiPosition.SymbolA))
                                        {
                                            if (!list_spotname.Contains(adiPosition.SymbolA))
                                            {
                                                list_spotname.Add(adiPosition.SymbolA);
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(adiPosition.SymbolB))
                                        {
                                            if (!list_spotname.Contains(adiPosition.SymbolB))
                                            {
                                                list_spotname.Add(adiPosition.SymbolB);
                                            }
                                        }
                                    }
                                }
                            }
                            // Alphabetical order here becomes the order in which rows are added
                            // when the position group is selected or refreshed.
                            list_spotname.Sort();
                            // The new list replaces the account's earlier entry instead of merging
                            // with it, so symbols no longer reported disappear; an update with
                            // itemCount 0 stores an empty list, which later removes every position
                            // row.
                            dict_position[AccMask] = list_spotname;
                            // DoPositionDataUpdate does nothing unless bUpdatePosition is true, so
                            // the flag must be set before the call for this update to reach the
                            // grid.
                            bUpdatePosition = true;
                            DoPositionDataUpdate();
                        }
                    }
                    catch (Exception e1)
                    {
                        // Logs errors from reading or storing positions; the outer handler below
                        // only catches what escapes outside this block.
                        Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }
        #endregion


        /// <summary>
        /// Unsubscribes every symbol in m_subSymbolList and then empties the collections behind the
        /// current grid; dict_position and Dict_SpotStatus survive this call, so account positions
        /// stay known across group changes.
        /// </summary>
        private void ListClear()
        {

            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ListClear] Begin" });
            // The unsubscribe loop has to run before m_subSymbolList is cleared below, since that
            // list is the only record here of what is subscribed.
            foreach (string symbol in m_subSymbolList)
            {
                DoUnSubSymbol(symbol);
            }

            quoteDatas.Clear();
            background_data.Clear();
            dictFirstTimeUpdateQuote.Clear();
            m_allSymbolList.Clear();
            m_allNameList.Clear();
            Dic_symbol.Clear();
            m_subSymbolList.Clear();
            dict_PositonSymbol.Clear();
        }

        //儲存Group_combo內容
        private void Group_combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Besides user selection, this handler is called directly by ReloadLoadGroup with null
            // sender and args, which it never reads.
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Group_combo_SelectionChanged] SelectedIndex=" + Group_combo.SelectedIndex.ToString() });

                // The same index selected again returns at once, so a direct call through
                // ReloadLoadGroup also does nothing unless the index differs from
                // prev_selectedIndex.
                if (prev_selectedIndex == Group_combo.SelectedIndex)
                    return;
                // The index is recorded before the null check, so a selection with no item still
                // updates prev_selectedIndex and the next real selection is compared against it.
                prev_selectedIndex = Group_combo.SelectedIndex;

                if (Group_combo.SelectedItem == null) return;

                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "ListClear from Group_combo_SelectionChanged" });
                // Rows and subscriptions from the previous group are dropped first, so every group
                // change starts from an empty grid and a fresh subscription list.
                ListClear();

                //目前正秀的清單
                string strGroup = Group_combo.SelectedItem.ToString();

                // The group name is sent for saving with "&" swapped for the full-width "＆", and
                // strGroupComboText keeps that swapped form for DoChangeCombo to match against
                // later.
                strGroupComboText = strGroup;
                strGroupComboText = strGroupComboText.Replace("&", "＆"); //xml存取會有問題，先暫時替換，存回來時再換回來
                Func.SendMessage(this, MessageType.Other, strGroupComboText, "DockTrader_WriteUserSetting");


                // Symbols tracked in Dict_SpotStatus are unsubscribed and the map emptied on each
                // group change, because ListClear leaves this map alone.
                if (Dict_SpotStatus.Count > 0)
                {
                    foreach (string key in Dict_SpotStatus.Keys)
                    {
                        DoUnSubSymbol(key);
                    }
                    Dict_SpotStatus.Clear();
                }


                // The position group is recognised only by matching the localized text of resource
                // TWWatchList.w01; it is filled from dict_position for SelectAccount and stays
                // empty until positions for that account have arrived.
                if (strGroup == Func.GetResource("TWWatchList.w01", null).ToString())  //庫存報價 
                {
                    if (dict_position.ContainsKey(SelectAccount))
                    {
                        var tempCashitem = dict_position[SelectAccount];

                        for (int i = 0; i < tempCashitem.Count(); i++)
                        {
                            addSymboltoList(tempCashitem[i]);

                        }
                    }
                }
                else  //自選報價
                {
                    // Any other group names a section of the list file at ListFilePath_utf8, and
                    // each key in that section is one entry of the group.
                    string section = strGroup;

                    //以"."做為區隔的key會有群組問題，先正規化為section後加上"."
                    if (!section.EndsWith(".")) section += ".";

                    //讀全部Key
                    string[] keys = Util.ReadKeys(section, ListFilePath_utf8);

                    // A missing or unreadable section gives null keys, which leaves the grid empty
                    // without error.
                    if (keys != null)
                    {
                        foreach (string alias in keys)
                        {
                            // A key with commas is rewritten as separate entries: the combined key
                            // is written with a null value, and each part is written with value
                            // "1" and added as its own row, so "A,B" becomes entries A and B in
                            // the file and two rows on screen.
                            if (alias.Contains(','))
                            {
                                //if alias in formula format 
                                Util.WriteString(section, alias, null, ListFilePath_utf8, "utf-8");
                                foreach (string s in alias.Split(','))
                                {
                                    Util.WriteString(section, s, "1", ListFilePath_utf8, "utf-8");
                                    addSymboltoList(s);
                                }
                            }
                            else
                            {
                                //if alias in symbol format 
                                addSymboltoList(alias);
                            }
                        }
                    }
                }
                // The remove button is enabled for every group except the one at index 0.
                if (Group_combo.SelectedIndex > 0)
                {
                    btnRemoveSettle.IsEnabled = true;
                }
                else
                {
                    btnRemoveSettle.IsEnabled = false;
                }
                // Index 0 also hides the search, find and add columns by giving them zero width;
                // other groups restore a 150-pixel search column and auto-sized find and add
                // columns.
                if (Group_combo.SelectedIndex == 0)
                {
                    col_search.Width = new GridLength(0);
                    col_find.Width = new GridLength(0);
                    col_add.Width = new GridLength(0);
                }
                else
                {
                    col_search.Width = new GridLength(150);
                    col_find.Width = new GridLength(1, GridUnitType.Auto);
                    col_add.Width = new GridLength(1, GridUnitType.Auto);
                }

                //存檔
                int nComboBoxIndex = Group_combo.SelectedIndex;
                // The selected index is saved under section TWWatchList in m_strFile, separately
                // from the group name sent through DockTrader_WriteUserSetting above.
                Util.WriteString("TWWatchList", "TWWatchList_ComboBoxIndex", nComboBoxIndex.ToString(), m_strFile, "utf-8");


            }
            catch (Exception e1)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds the current group by running the selection handler directly; the handler's
        /// early return means nothing happens when the selected index equals prev_selectedIndex.
        /// </summary>
        private void ReloadLoadGroup()
        {
            Group_combo_SelectionChanged(null, null);
        }

        /// <summary>
        /// Adjusts two context menu entries just before the grid's menu opens: the remove-from-list
        /// item and the freeze or release column item.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A grid without a context menu has nothing to adjust.
            if (myDataGrid.ContextMenu is null)
                return;
            ContextMenu menu = myDataGrid.ContextMenu;

            // The remove item, found by its localized header TWWatchList.k63, is hidden while the
            // position group is shown and shown for any other group; the break means only the
            // first matching item changes.
            if (Group_combo.SelectedItem.ToString().Equals(Func.GetResource("TWWatchList.w01", "庫存報價").ToString()))
            {
                for (int i = 0; i < menu.Items.Count; i++)
                {
                    MenuItem item = menu.Items.GetItemAt(i) as MenuItem;
                    if (item is not null && item.Header.ToString().Equals(Func.GetResource("TWWatchList.k63", "移除自選").ToString()))
                    {
                        item.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < menu.Items.Count; i++)
                {
                    MenuItem item = menu.Items.GetItemAt(i) as MenuItem;
                    if (item is not null && item.Header.ToString().Equals(Func.GetResource("TWWatchList.k63", "移除自選").ToString()))
                    {
                        item.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }

            // The freeze entry is relabelled only when the event comes from the DataGrid itself:
            // it reads Release with an unlock icon while any column is frozen, and Freeze with a
            // lock icon when none is.
            if (sender is DataGrid)
            {
                if (myDataGrid.FrozenColumnCount > 0)
                {
                    for (int i = 0; i < myDataGrid.ContextMenu.Items.Count; i++)
                    {
                        // Separators are skipped because the MenuItem casts in the next condition
                        // would throw on them.
                        if (!(myDataGrid.ContextMenu.Items[i] is Separator))
                        {
                            if (((MenuItem)myDataGrid.ContextMenu.Items[i]).Header == Func.GetResource("TWWatchList.ToolTip.k02", "Release Column") ||
                                ((MenuItem)myDataGrid.ContextMenu.Items[i]).Header == Func.GetResource("TWWatchList.ToolTip.k01", "Freeze Column"))
                            {
                                var item = ((MenuItem)myDataGrid.ContextMenu.Items[4]);
                                item.Header = Func.GetResource("TWWatchList.ToolTip.k02", "Release Column").ToString();

                                // A new 18 by 18 image is loaded from the app's Images folder each
                                // time the menu opens, so the icon always follows the current
                                // frozen state.
                                System.Windows.Controls.Image testmenuIcon = new System.Windows.Controls.Image();
                                testmenuIcon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", ImageFormat.Png, true);
                                testmenuIcon.Height = 18;
                                testmenuIcon.Width = 18;
                                item.Icon = testmenuIcon;
                            }
                        }
                    } //for
                }
                else
                {
                    for (int i = 0; i < myDataGrid.ContextMenu.Items.Count; i++)
                    {
                        if (!(myDataGrid.ContextMenu.Items[i] is Separator))
                        {
                            if (((MenuItem)myDataGrid.ContextMenu.Items[i]).Header == Func.GetResource("TWWatchList.ToolTip.k02", "Release Column") ||
                                ((MenuItem)myDataGrid.ContextMenu.Items[i]).Header == Func.GetResource("TWWatchList.ToolTip.k01", "Freeze Column"))
                            {
                                // With no frozen columns, the matched item gets the Freeze header
                                // and lock icon, so the next menu shows the action that freezes a
                                // column.
                                var item = ((MenuItem)myDataGrid.ContextMenu.Items[i]);
                                item.Header = Func.GetResource("TWWatchList.ToolTip.k01", "Freeze Column").ToString();

                                System.Windows.Controls.Image testmenuIcon = new System.Windows.Controls.Image();
                                testmenuIcon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                                testmenuIcon.Height = 18;
                                testmenuIcon.Width = 18;
                                item.Icon = testmenuIcon;
                            }
                        }
                    } //for
                }
            }
        }

        /// <summary>
        /// 顯示下單介面
        /// </summary>
        /// <param name="type">new = 1, amend = 2</param>
        /// <param name="symbol">組合代碼</param>
        /// <param name="symbolname">組合名稱</param>
        /// <param name="qty">數量</param>
        /// <param name="side">買I進 =1</param>
        public void ShowOrderBox(int type, string symbol, string symbolname, int qty, int side, string price, string strAcc, UserControl userControl = null)
        {
            try
            {
                // The order box is opened through MainOrderBoxControl with this control's layout
                // name m_sMyLayoutName added to the caller's arguments; any exception is logged
                // and not rethrown.
                BraroVan.MainOrderBoxControl.ShowOrderBox(type, symbol, symbolname, qty, side, price, strAcc, userControl, m_sMyLayoutName);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }
        #region 更新顯示資料在 UI 上
        /// <summary>
        /// Acts only when nConnectQuoteAPI is 1, bConnected is true, the control sits inside a
        /// Grid, and IsLoadedRunOnce is set; the selection is posted at ContextIdle, so it waits
        /// for higher-priority dispatcher work first.
        /// </summary>
        private void DoChangeCombo()
        {
            if (nConnectQuoteAPI == 1 && bConnected && Parent is not null && Parent is Grid)
            {
                if (IsLoadedRunOnce && !string.IsNullOrWhiteSpace(strGroupComboText))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            // The saved group is restored by exact text match; if no item matches,
                            // the selection is left as it is, and setting SelectedIndex raises
                            // Group_combo_SelectionChanged only when the index really changes.
                            for (int i = 0; i < Group_combo.Items.Count; i++)
                            {
                                if (Group_combo.Items[i] as string == strGroupComboText)
                                {
                                    Group_combo.SelectedIndex = i;
                                    break;
                                }
                            }

                        }
                        catch (Exception e1)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                        }
                    });
                }
                else if (IsLoadedRunOnce)
                {
                    // With no saved group text, the first group is selected if the combo has any
                    // items.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            if (Group_combo.Items.Count > 0)
                            {
                                Group_combo.SelectedIndex = 0;
                            }
                        }
                        catch (Exception e1)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                        }
                    });
                }
            }
        }

        //畫面上的庫存報價price更新(Thread/TCP)
        private void DoPositionDataUpdate()
        {
            // Runs only when the quote connection is up and bUpdatePosition is set; the work is
            // posted to the dispatcher because it reads Group_combo and changes grid lists that
            // belong to the UI thread.
            if (nConnectQuoteAPI == 1 && bConnected)
            {
                if (bUpdatePosition)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            // Rows change only while the position group is selected and the
                            // selected account has an entry; otherwise the newest positions are
                            // used the next time that group is chosen.
                            if (Group_combo.SelectedItem as string == Func.GetResource("TWWatchList.w01", null).ToString() &&  //"庫存報價"
                                SelectAccount != "" && dict_position.ContainsKey(SelectAccount))
                            {
                                var tempCashitem = dict_position[SelectAccount];

                                // Compares held symbols with current rows. For example, rows {A,
                                // B} and positions [B, C] add C here and remove A below, while B
                                // stays as it was.
                                for (int i = 0; i < tempCashitem.Count(); i++)
                                {
                                    if (!dict_PositonSymbol.ContainsKey(tempCashitem[i]))
                                    {
                                        addSymboltoList(tempCashitem[i]);
                                    }
                                }

                                // Removals are gathered into a reused list first, so
                                // dict_PositonSymbol is fully enumerated before any
                                // removeSymbolFromList call runs.
                                if (removeSymbolList is null)
                                {
                                    removeSymbolList = new List<string>();
                                }
                                else
                                {
                                    removeSymbolList.Clear();
                                }

                                foreach (string symbol in dict_PositonSymbol.Keys)
                                {
                                    if (!tempCashitem.Contains(symbol))
                                    {
                                        removeSymbolList.Add(symbol);
                                    }
                                }

                                foreach (string symbol in removeSymbolList)
                                {
                                    removeSymbolFromList(symbol);
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Disposes tm_UpdateGrid and clears the field before flushing, so this timer does not fire
        /// again and a new one is needed for the next batch.
        /// </summary>
        private void UpdateGrid(object state)
        {
            if (tm_UpdateGrid is not null)
            {
                tm_UpdateGrid.Dispose();
                tm_UpdateGrid = null;
            }
            // An empty symbol selects batch mode, which flushes every symbol queued in
            // list_UpdateSymbol.
            UpdateQuoteData("");
        }

        private void UpdateQuoteData(string symbol = "")
        {
            // Single-symbol mode copies every displayed field from Dic_symbol into each row with
            // that symbol; the symbol must be a key of Dic_symbol whenever a row exists for it, or
            // the indexer throws KeyNotFoundException.
            if (symbol != "")
            {
                for (int i = 0; i < quoteDatas.Count; i++)
                {
                    if (symbol == quoteDatas[i].Symbol)
                    {
                        quoteDatas[i].ReferencePrice = Dic_symbol[symbol].ReferencePrice;
                        quoteDatas[i].UpperLimitPrice = Dic_symbol[symbol].UpperLimitPrice;
                        quoteDatas[i].LowerLimitPrice = Dic_symbol[symbol].LowerLimitPrice;
                        quoteDatas[i].C2 = Dic_symbol[symbol].C2;
                        quoteDatas[i].C3 = Dic_symbol[symbol].C3;
                        quoteDatas[i].C4 = Dic_symbol[symbol].C4;
                        quoteDatas[i].C5 = Dic_symbol[symbol].C5;
                        quoteDatas[i].C6 = Dic_symbol[symbol].C6;
                        quoteDatas[i].C7 = Dic_symbol[symbol].C7;
                        quoteDatas[i].C8 = Dic_symbol[symbol].C8;
                        quoteDatas[i].C9 = Dic_symbol[symbol].C9;
                        quoteDatas[i].C10 = Dic_symbol[symbol].C10;
                        quoteDatas[i].SymbolCode = Dic_symbol[symbol].SymbolCode;
                        quoteDatas[i].BeginDate = Dic_symbol[symbol].BeginDate;
                        quoteDatas[i].EndDate = Dic_symbol[symbol].EndDate;
                        quoteDatas[i].K = Dic_symbol[symbol].K;

                        quoteDatas[i].Color_TradeQuantity = Dic_symbol[symbol].Color_TradeQuantity;
                        quoteDatas[i].Color_Change = Dic_symbol[symbol].Color_Change;
                        quoteDatas[i].Color_SimChange = Dic_symbol[symbol].Color_SimChange;
                        quoteDatas[i].Color_SimTrade = Dic_symbol[symbol].Color_SimTrade;

                        quoteDatas[i].Security_Type = Dic_symbol[symbol].Security_Type;
                        quoteDatas[i].Security = Dic_symbol[symbol].Security;
                        quoteDatas[i].Month = Dic_symbol[symbol].Month;
                        quoteDatas[i].Exchange = Dic_symbol[symbol].Exchange;

                        quoteDatas[i].BidVolume = Dic_symbol[symbol].BidVolume;
                        quoteDatas[i].AskVolume = Dic_symbol[symbol].AskVolume;
                        quoteDatas[i].WrkBuys = Dic_symbol[symbol].WrkBuys;
                        quoteDatas[i].WrkSells = Dic_symbol[symbol].WrkSells;
                        quoteDatas[i].BuyCount = Dic_symbol[symbol].BuyCount;
                        quoteDatas[i].SellCount = Dic_symbol[symbol].SellCount;
                        quoteDatas[i].SimPrice = Dic_symbol[symbol].SimPrice;
                        quoteDatas[i].SimVolume = Dic_symbol[symbol].SimVolume;
                        quoteDatas[i].SimChange = Dic_symbol[symbol].SimChange;

                        quoteDatas[i].OpeningPrice = Dic_symbol[symbol].OpeningPrice;
                        quoteDatas[i].HighPrice = Dic_symbol[symbol].HighPrice;
                        quoteDatas[i].LowPrice = Dic_symbol[symbol].LowPrice;
                        quoteDatas[i].SettlementPrice = Dic_symbol[symbol].SettlementPrice;
                        quoteDatas[i].YClosedPrice = Dic_symbol[symbol].YClosedPrice;
                        quoteDatas[i].YTradeVolume = Dic_symbol[symbol].YTradeVolume;
                        quoteDatas[i].OpenInterest = Dic_symbol[symbol].OpenInterest;
                        quoteDatas[i].YOpenInterest = Dic_symbol[symbol].YOpenInterest;

                        quoteDatas[i].Color_OpeningPrice = Dic_symbol[symbol].Color_OpeningPrice;
                        quoteDatas[i].Color_HighPrice = Dic_symbol[symbol].Color_HighPrice;
                        quoteDatas[i].Color_LowPrice = Dic_symbol[symbol].Color_LowPrice;
                        quoteDatas[i].Color_UpperLimitPrice = Dic_symbol[symbol].Color_UpperLimitPrice;
                        quoteDatas[i].Color_LowerLimitPrice = Dic_symbol[symbol].Color_LowerLimitPrice;
                        quoteDatas[i].Color_SettlementPrice = Dic_symbol[symbol].Color_SettlementPrice;
                        quoteDatas[i].Color_YClosedPrice = Dic_symbol[symbol].Color_YClosedPrice;

                        quoteDatas[i].SymbolStaus = Dic_symbol[symbol].SymbolStaus;
                        quoteDatas[i].GroupStaus = Dic_symbol[symbol].GroupStaus;
                        quoteDatas[i].Status = Dic_symbol[symbol].Status;
                    }
                }
            }
            else
            {
                // The lock on list_UpdateSymbol lasts through both the copy and the Clear, so code
                // locking the same list cannot queue a symbol between the two and lose it. Each
                // queued symbol scans all rows, so the cost grows as queued symbols times rows.
                lock (list_UpdateSymbol)
                {
                    foreach (string updatesymbol in list_UpdateSymbol)
                    {
                        for (int i = 0; i < quoteDatas.Count; i++)
                        {
                            if (updatesymbol == quoteDatas[i].Symbol)
                            {
                                quoteDatas[i].ReferencePrice = Dic_symbol[updatesymbol].ReferencePrice;
                                quoteDatas[i].UpperLimitPrice = Dic_symbol[updatesymbol].UpperLimitPrice;
                                quoteDatas[i].LowerLimitPrice = Dic_symbol[updatesymbol].LowerLimitPrice;
                                quoteDatas[i].C2 = Dic_symbol[updatesymbol].C2;
                                quoteDatas[i].C3 = Dic_symbol[updatesymbol].C3;
                                quoteDatas[i].C4 = Dic_symbol[updatesymbol].C4;
                                quoteDatas[i].C5 = Dic_symbol[updatesymbol].C5;
                                quoteDatas[i].C6 = Dic_symbol[updatesymbol].C6;
                                quoteDatas[i].C7 = Dic_symbol[updatesymbol].C7;
                                quoteDatas[i].C8 = Dic_symbol[updatesymbol].C8;
                                quoteDatas[i].C9 = Dic_symbol[updatesymbol].C9;
                                quoteDatas[i].C10 = Dic_symbol[updatesymbol].C10;
                                quoteDatas[i].SymbolCode = Dic_symbol[updatesymbol].SymbolCode;
                                quoteDatas[i].BeginDate = Dic_symbol[updatesymbol].BeginDate;
                                quoteDatas[i].EndDate = Dic_symbol[updatesymbol].EndDate;
                                quoteDatas[i].K = Dic_symbol[updatesymbol].K;

                                quoteDatas[i].Color_TradeQuantity = Dic_symbol[updatesymbol].Color_TradeQuantity;
                                quoteDatas[i].Color_Change = Dic_symbol[updatesymbol].Color_Change;
                                quoteDatas[i].Color_SimChange = Dic_symbol[updatesymbol].Color_SimChange;
                                quoteDatas[i].Color_SimTrade = Dic_symbol[updatesymbol].Color_SimTrade;

                                quoteDatas[i].Security_Type = Dic_symbol[updatesymbol].Security_Type;
                                quoteDatas[i].Security = Dic_symbol[updatesymbol].Security;
                                quoteDatas[i].Month = Dic_symbol[updatesymbol].Month;
                                quoteDatas[i].Exchange = Dic_symbol[updatesymbol].Exchange;

                                quoteDatas[i].BidVolume = Dic_symbol[updatesymbol].BidVolume;
                                quoteDatas[i].AskVolume = Dic_symbol[updatesymbol].AskVolume;
                                quoteDatas[i].WrkBuys = Dic_symbol[updatesymbol].WrkBuys;
                                quoteDatas[i].WrkSells = Dic_symbol[updatesymbol].WrkSells;
                                quoteDatas[i].BuyCount = Dic_symbol[updatesymbol].BuyCount;
                                quoteDatas[i].SellCount = Dic_symbol[updatesymbol].SellCount;
                                quoteDatas[i].SimPrice = Dic_symbol[updatesymbol].SimPrice;
                                quoteDatas[i].SimVolume = Dic_symbol[updatesymbol].SimVolume;
                                quoteDatas[i].SimChange = Dic_symbol[updatesymbol].SimChange;

                                quoteDatas[i].OpeningPrice = Dic_symbol[updatesymbol].OpeningPrice;
                                quoteDatas[i].HighPrice = Dic_symbol[updatesymbol].HighPrice;
                                quoteDatas[i].LowPrice = Dic_symbol[updatesymbol].LowPrice;
                                quoteDatas[i].SettlementPrice = Dic_symbol[updatesymbol].SettlementPrice;
                                quoteDatas[i].YClosedPrice = Dic_symbol[updatesymbol].YClosedPrice;
                                quoteDatas[i].YTradeVolume = Dic_symbol[updatesymbol].YTradeVolume;
                                quoteDatas[i].OpenInterest = Dic_symbol[updatesymbol].OpenInterest;
                                quoteDatas[i].YOpenInterest = Dic_symbol[updatesymbol].YOpenInterest;

                                quoteDatas[i].Color_OpeningPrice = Dic_symbol[updatesymbol].Color_OpeningPrice;
                                quoteDatas[i].Color_HighPrice = Dic_symbol[updatesymbol].Color_HighPrice;
                                quoteDatas[i].Color_LowPrice = Dic_symbol[updatesymbol].Color_LowPrice;
                                quoteDatas[i].Color_UpperLimitPrice = Dic_symbol[updatesymbol].Color_UpperLimitPrice;
                                quoteDatas[i].Color_LowerLimitPrice = Dic_symbol[updatesymbol].Color_LowerLimitPrice;
                                quoteDatas[i].Color_SettlementPrice = Dic_symbol[updatesymbol].Color_SettlementPrice;
                                quoteDatas[i].Color_YClosedPrice = Dic_symbol[updatesymbol].Color_YClosedPrice;

                                quoteDatas[i].SymbolStaus = Dic_symbol[updatesymbol].SymbolStaus;
                                quoteDatas[i].GroupStaus = Dic_symbol[updatesymbol].GroupStaus;
                                quoteDatas[i].Status = Dic_symbol[updatesymbol].Status;
                            }
                        }
                    }
                    // Every queued symbol is dropped after the pass, including any that had no
                    // matching row.
                    list_UpdateSymbol.Clear();
                }
            }
        }
        #endregion 更新顯示資料在 UI 上

        /// <summary>
        /// Cleans up only when Parent is null, meaning the control has been detached; an Unloaded
        /// event while a parent remains keeps subscriptions, messages and data as they are.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Parent is null)
                {
                    // Each message name registered for this control is unregistered so the
                    // framework stops delivering to it after removal.
                    Func.UnRegisterMessage(this, "Watchlist_ChangeColumnShowHide");
                    Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                    Func.UnRegisterMessage(this, "Watchlist_AddSymbol");
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    Func.UnRegisterMessage(this, "DockTrader_OpenFindSymbolResult");


                    // Unsubscribing is queued on the dispatcher ahead of the clears below, so the
                    // unload does not wait on the quote API.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            ListClear(); //清除相關資料
                        }
                        catch (Exception e1)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                        }

                    });

                    // Posted at the same priority as the ListClear delegate and so runs after it.
                    // It also empties the collections ListClear leaves alone, such as
                    // dict_position, Dict_SpotStatus and the RTD lists, removes MainGrid's
                    // children and forces a full collection.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            quoteDatas.Clear();
                            background_data.Clear();
                            symbolList.Clear();

                            Dic_symbol.Clear();
                            m_allNameList.Clear();
                            m_allSymbolList.Clear();
                            m_subSymbolList.Clear();
                            RTDHeader.Clear();
                            RTDList.Clear();
                            RTDT.Clear();
                            strikeprice.Clear();
                            Dict_Spotid.Clear();
                            Dict_SymboltoSpotid.Clear();
                            Dict_SpotStatus.Clear();
                            list_UpdateSymbol.Clear();

                            dictFirstTimeUpdateQuote.Clear();

                            dict_position.Clear();

                            dict_PositonSymbol.Clear();

                            MainGrid.Children.Clear();
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        }
                        catch (Exception e1)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                        }
                    });
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }

        /// <summary>
        /// Symbols that do not start with "TC.F" count as tradeable. For "TC.F" symbols, a ".HOT"
        /// or "999912" ending is tradeable; otherwise the last six characters must parse as a
        /// number strictly between 200000 and 300000, so "…202406" gives true and "…199912" gives
        /// false.
        /// </summary>
        public bool IsTradeableFuture(string symbol)
        {
            try
            {
                // A symbol shorter than four characters, or null, throws here and ends in the
                // catch below, which logs it and returns false.
                if (symbol.Substring(0, 4).Equals("TC.F"))
                {
                    if (symbol.Substring(symbol.Length - 4, 4).Equals(".HOT"))
                    {
                        return true;
                    }
                    else if (symbol.Substring(symbol.Length - 6, 6).Equals("999912"))
                    {
                        return true;
                    }
                    else if (symbol.Length < 6 || !int.TryParse(symbol.Substring(symbol.Length - 6, 6), out _) ||
                        long.Parse(symbol.Substring(symbol.Length - 6, 6)) >= 300000 || long.Parse(symbol.Substring(symbol.Length - 6, 6)) <= 200000)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e1)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
            // Reached only after an exception, so any input that cannot be checked counts as not
            // tradeable.
            return false;
        }
    }
}
