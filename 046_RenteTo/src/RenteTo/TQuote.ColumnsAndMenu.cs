/*
 * Keeps four grids (dataGrid_Call, dataGrid_Put, dataGrid_Price, dataGrid_Com) in step and saves
 * their layout. On first load it wraps shared mCommon collections in sortable ListCollectionViews
 * and applies a layout chosen by Tag. It then restores saved column settings before hooking the
 * reorder events, and gives three grids a context menu. Reordering the Call or Put columns copies
 * the order to the other grid, mirrored when ColumnSymmetry is "1". Column visibility, order, font
 * size and sync flags go to app common properties at idle priority. Menu actions scale bar values,
 * change strike sort and scroll the price grid to the ATM row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using BraroVan;
using SoftwareArchitects.Windows.Controls;
using I4Framework;
using TCoreAPI;
using System.Data;
using System.Diagnostics;
using System.Reflection;

namespace RenteTo
{
    /// <summary>
    /// TQuote
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Copies the current Put column order onto the Call grid and then saves all column
        /// settings; any failure, including a column that is not a DataGridTextColumn, is caught
        /// and logged.
        /// </summary>
        private void SetColumnOrderFromPut()
        {
            try
            {
                
                // Display indexes are gathered in Columns order as a comma list, then split again
                // below; an empty string means the Put grid has no columns and nothing changes.
                String index = "";
                foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Put.Columns)
                {
                    if(index.Length > 0) { 
                        index += ",";
                    }
                    index += col.DisplayIndex.ToString(); 
                }
                if (!string.IsNullOrEmpty(index))
                {
                    var dispindex = index.Split(',');
                    var num = new int[dispindex.Length];
                    for (var i = 0; i < dispindex.Length; i++)
                    {
                        // Inverts the mapping so num[display position] = column index; for example
                        // display indexes [0,2,1] give num = [0,2,1], because column 1 shows at
                        // position 2 and column 2 at position 1.
                        num[int.Parse(dispindex[i])] = i;
                    }

                    // With symmetry on, both the Call column index and the display position are
                    // taken from the far end, so Call shows the Put order reversed; otherwise only
                    // the column index is reversed and positions are assigned in the same order.
                    if (ColumnSymmetry == "1")
                    {
                        for (var i = 0; i < num.Length; i++)
                        {
                            // For num = [0,2,1] this sets Call column 2 to position 2, then column
                            // 0 to position 1, then column 1 to position 0, in that sequence; the
                            // Call grid needs at least as many columns as Put, or the index throws
                            // and is logged.
                            dataGrid_Call.Columns[num.Length - 1 - num[i]].DisplayIndex = num.Length - 1 - i;
                        }
                    }
                    else
                    {
                        for (var i = 0; i < num.Length; i++)
                        {
                            dataGrid_Call.Columns[num.Length - 1 - num[i]].DisplayIndex = i;
                        }
                    }
                    // Persists the new order of both grids once all DisplayIndex assignments are
                    // done.
                    SaveColumnSetting();
                }
               
               
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of SetColumnOrderFromPut in the other direction: the Call grid's current order is
        /// inverted into num and written onto the Put grid, then all settings are saved.
        /// </summary>
        private void SetColumnOrderFromCall()
        {
            try
            {

                String index = "";
                foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Call.Columns)
                {
                    if (index.Length > 0)
                    {
                        index += ",";
                    }
                    index += col.DisplayIndex.ToString();
                }
                if (!string.IsNullOrEmpty(index))
                {
                    var dispindex = index.Split(',');
                    var num = new int[dispindex.Length];
                    for (var i = 0; i < dispindex.Length; i++)
                    {
                        // num[display position] = Call column index, built the same way as in
                        // SetColumnOrderFromPut.
                        num[int.Parse(dispindex[i])] = i;
                    }

                    if (ColumnSymmetry == "1")
                    {
                        for (var i = 0; i < num.Length; i++)
                        {
                            // Symmetric mode: Put column (n-1-num[i]) gets display position
                            // (n-1-i), reversing both column index and position.
                            dataGrid_Put.Columns[num.Length - 1 - num[i]].DisplayIndex = num.Length - 1 - i;
                        }
                    }
                    else
                    {
                        for (var i = 0; i < num.Length; i++)
                        {
                            // Non-symmetric mode keeps the position i but still takes the Put
                            // column from the reversed index.
                            dataGrid_Put.Columns[num.Length - 1 - num[i]].DisplayIndex = i;
                        }
                    }
                    SaveColumnSetting();
                }


            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The Com grid has no partner grid, so a reorder there only saves settings, and only when
        /// the grid has at least one column.
        /// </summary>
        private void SetColumnOrderFromCom()
        {
            try
            {

                String index = "";
                foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Com.Columns)
                {
                    if (index.Length > 0)
                    {
                        index += ",";
                    }
                    index += col.DisplayIndex.ToString();
                }
                if (!string.IsNullOrEmpty(index))
                {
                    SaveColumnSetting();
                }


            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on every Loaded event; scroll viewers are resolved and joined to scrollGroup each
        /// time, while binding and layout setup below run only once.
        /// </summary>
        private void TQuote_Loaded(object sender,  RoutedEventArgs e)
        {
            try
            {

                // Each viewer is looked up only while it is still null, so a grid whose template
                // has not produced a ScrollViewer yet is tried again on the next load.
                if(_scrollViewer_Call == null)
                    _scrollViewer_Call = GetScrollViewer(dataGrid_Call);
                if (_scrollViewer_Price == null)
                    _scrollViewer_Price = GetScrollViewer(dataGrid_Price);
                if (_scrollViewer_Put == null)
                    _scrollViewer_Put = GetScrollViewer(dataGrid_Put);
                if (_scrollViewer_Com == null)
                    _scrollViewer_Com = GetScrollViewer(dataGrid_Com);

                // Adding every available viewer to the same scrollGroup makes the four grids
                // scroll together through ScrollSynchronizer.
                if (_scrollViewer_Call != null)
                {
                    ScrollSynchronizer.SetScrollGroup(_scrollViewer_Call, scrollGroup);
                }

                if (_scrollViewer_Price != null)
                {
                    ScrollSynchronizer.SetScrollGroup(_scrollViewer_Price, scrollGroup);
                }

                if (_scrollViewer_Put != null)
                {
                    ScrollSynchronizer.SetScrollGroup(_scrollViewer_Put, scrollGroup);
                }

                if (_scrollViewer_Com != null)
                {
                    ScrollSynchronizer.SetScrollGroup(_scrollViewer_Com, scrollGroup);
                }

                // WPF can raise Loaded more than once for the same control; isLoaded makes the
                // view, sort, Tag layout and event setup happen a single time.
                if (isLoaded)
                    return;
                isLoaded = true;

                // Sort type "1" means ascending and "2" descending; any other stored value leaves
                // all four views unsorted.
                var strike_price_sort_type = I4Framework.Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();

                globalUserControl.mCommon.BarValueShowHide = I4Framework.Func.GetAppCommonProperty("TQuoteBarValueShowHide", "1").ToString();
                globalUserControl.mCommon.UpdateChangeColor = I4Framework.Func.GetAppCommonProperty("TQuoteUpdateChangeColor", "0").ToString();

                // Each grid gets its own ListCollectionView over a shared mCommon collection, so
                // sort descriptions apply per grid while the underlying rows stay shared; all four
                // DataContexts point at mCommon.enddata.
                view1 = new ListCollectionView(globalUserControl.mCommon.priceDatas);
                dataGrid_Price.ItemsSource = view1;
                dataGrid_Price.DataContext = globalUserControl.mCommon.enddata;

                view2 = new ListCollectionView(globalUserControl.mCommon.optionDatasCall);
                dataGrid_Call.ItemsSource = view2;
                dataGrid_Call.DataContext = globalUserControl.mCommon.enddata;

                view3 = new ListCollectionView(globalUserControl.mCommon.optionDatasPut);
                dataGrid_Put.ItemsSource = view3;
                dataGrid_Put.DataContext = globalUserControl.mCommon.enddata;

                view4 = new ListCollectionView(globalUserControl.mCommon.optionDatasCom);
                dataGrid_Com.ItemsSource = view4;
                dataGrid_Com.DataContext = globalUserControl.mCommon.enddata;

                globalUserControl.mCommon.enddata.ScrollViewGroup = nLocalGroupCount.ToString();
                // The price grid sorts on Price and the option grids on StrikePrice in the same
                // direction so their rows line up row by row.
                if (strike_price_sort_type == "1")
                {
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                    view4.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                }
                else if (strike_price_sort_type == "2")
                {
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                    view4.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                }
                globalUserControl.mCommon.BarValuePropertyName = I4Framework.Func.GetAppCommonProperty("RenteTo_BarValuePropertyName", "").ToString();
                globalUserControl.mCommon.BarValueShowHide = I4Framework.Func.GetAppCommonProperty("TQuoteBarValueShowHide", "1").ToString();
                globalUserControl.mCommon.UpdateChangeColor = I4Framework.Func.GetAppCommonProperty("TQuoteUpdateChangeColor", "0").ToString();

                // Tag picks a layout: "-1" hides price columns 0, 1, 5 and 6 and narrows the
                // middle grid column to 115; "0" only sets noDisableCheckBox; "1" sets
                // noDisableCheckBox, hides columns 0, 2, 4 and 6, blanks two headers and widens
                // the column to 130. A null or other Tag keeps the XAML layout.
                if (Tag != null)
                {
                    if (Tag.ToString() == "-1")
                    {
                        dataGrid_Price.Columns[0].Visibility = System.Windows.Visibility.Collapsed;
                        dataGrid_Price.Columns[1].Visibility = System.Windows.Visibility.Collapsed;
                        dataGrid_Price.Columns[5].Visibility = System.Windows.Visibility.Collapsed;
                        dataGrid_Price.Columns[6].Visibility = System.Windows.Visibility.Collapsed;
                        // Star width lets column 3 take all width left over by the remaining
                        // visible columns.
                        dataGrid_Price.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);

                        this.myGrid.ColumnDefinitions[1].Width = new GridLength(115);
                    }
                    else if (Tag.ToString() == "0")
                    {
                        noDisableCheckBox = true;
                    }
                    else if (Tag.ToString() == "1")
                    {
                        noDisableCheckBox = true;
                        dataGrid_Price.Columns[0].Visibility = System.Windows.Visibility.Collapsed;
                        dataGrid_Price.Columns[2].Visibility = System.Windows.Visibility.Collapsed;
                        dataGrid_Price.Columns[4].Visibility = System.Windows.Visibility.Collapsed;
                        dataGrid_Price.Columns[6].Visibility = System.Windows.Visibility.Collapsed;

                        dataGrid_Price.Columns[1].Header = "";
                        dataGrid_Price.Columns[5].Header = "";

                        dataGrid_Price.Columns[1].Width = new DataGridLength(35);
                        dataGrid_Price.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        dataGrid_Price.Columns[5].Width = new DataGridLength(35);

                        this.myGrid.ColumnDefinitions[1].Width = new GridLength(130);
                    }
                }

                
                // Saved settings are restored before the ColumnDisplayIndexChanged handlers are
                // attached, so the DisplayIndex changes made while restoring do not reach those
                // handlers.
                RestoreColumnSetting();

                this.dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);

                this.dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);

                this.dataGrid_Com.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);

                // Each grid gets a separate ContextMenu instance from CreateContextMenu;
                // dataGrid_Com is given none here.
                dataGrid_Call.ContextMenu = CreateContextMenu();
                dataGrid_Put.ContextMenu = CreateContextMenu();

                dataGrid_Price.ContextMenu = CreateContextMenu();

                // In symmetric mode the Put side starts scrolled to its right end.
                if (ColumnSymmetry == "1")
                {
                    scrollViewer_Put.ScrollToRightEnd();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a menu with one "Go ATM" item whose Tag "2" routes item_Click to JumpToATM; the
        /// header comes from the resource RenteTo.k0501 with "Go ATM" as fallback. If building
        /// fails the error is logged and the menu is returned without the item.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu ctxmenu = new ContextMenu();
            try
            {


                MenuItem item0 = new MenuItem();
                item0.Header = I4Framework.Func.GetResource("RenteTo.k0501", "Go ATM").ToString();
                item0.Tag = "2";
                item0.FontSize = 14;
                item0.Click += item_Click;
                ctxmenu.Items.Add(item0);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ctxmenu;
        }

        private void JumpToATM()
        {
            // Queued at ApplicationIdle, which runs after pending layout and render work, so the
            // rows to scroll to are in place.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
            {
                try
                {
                    var atm_price = 0M;

                    // ATMPriceType 0 uses only the underlying price; any other type prefers
                    // target_price and falls back to target_price_future. A zero result sends
                    // control to the middle-row branch below.
                    if (globalUserControl.mCommon.ATMPriceType == 0)
                    {
                        if (globalUserControl.mCommon.target_price_underlying != 0)
                        {
                            atm_price = globalUserControl.mCommon.target_price_underlying;
                        }
                        
                    }
                    else
                    {
                        if (globalUserControl.mCommon.target_price != 0)
                        {
                            atm_price = globalUserControl.mCommon.target_price;
                        }
                        else if (globalUserControl.mCommon.target_price_future != 0)
                        {
                            atm_price = globalUserControl.mCommon.target_price_future;
                        }
                    }

                    if (atm_price != 0)
                    {
                        // Scans adjacent pairs of list_price, which the bracket test expects in
                        // ascending order, and centres the exact match or the lower strike of the
                        // pair that encloses the price. Example: list [100,105,110] with price 107
                        // stops at i=1 and centres 105.
                        for (var i = 0; i < (globalUserControl.mCommon.list_price.Count - 1); i++)
                        {
                            var v1 = globalUserControl.mCommon.list_price[i];
                            var v2 = globalUserControl.mCommon.list_price[i + 1];
                            // The loop stops at the next-to-last entry, so a price equal to the
                            // last strike, below the first or above the last matches nothing and
                            // the grid does not scroll.
                            if (v1 == atm_price)
                            {
                                var data = globalUserControl.mCommon.dict_priceDatas[v1];
                                System.Windows.Controls.ItemsControlExtensions.ScrollToCenterOfView(dataGrid_Price, data);
                                break;
                            }
                            else if (v1 < atm_price && v2 > atm_price)
                            {
                                var data = globalUserControl.mCommon.dict_priceDatas[v1];
                                // isScrollIntoView is set only when the price falls between
                                // strikes, not on an exact match.
                                globalUserControl.mCommon.isScrollIntoView = true;
                                System.Windows.Controls.ItemsControlExtensions.ScrollToCenterOfView(dataGrid_Price, data);
                                break;
                            }
                        }
                    }
                    else
                    {
                        PriceData temp_price = null;
                        
                            // Without an ATM price the middle strike is used: Count 5 gives index
                            // 2 and Count 4 gives index 2. An empty list throws here and is
                            // logged.
                            var target_key = globalUserControl.mCommon.list_price[globalUserControl.mCommon.list_price.Count / 2];
                            temp_price = globalUserControl.mCommon.dict_priceDatas[target_key];
                        
                        // This branch scrolls globalUserControl.TQuoteControl.dataGrid_Price,
                        // while the branches above scroll this control's dataGrid_Price.
                        ItemsControlExtensions.ScrollToCenterOfView(globalUserControl.TQuoteControl.dataGrid_Price, temp_price);
                        ItemsControlExtensions.ScrollToCenterOfView(globalUserControl.TQuoteControl.dataGrid_Price, temp_price);
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Dispatches a clicked menu item by its string Tag; items without a Tag, or with an
        /// unknown one, do nothing. Actions that use temp_option_data do nothing while it is null.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                if (item != null && item.Tag != null)
                {
                    var action = item.Tag.ToString();

                    switch (action)
                    {
                            // The symbol is added through I4_AddSymbol only when there is one, but
                            // I4_ExecApp is sent even with an empty symbol, as the bare prefix.
                            case "Flash":
                            var symbol = "";
                            if(temp_option_data != null)
                            {
                                symbol = temp_option_data.Symbol;
                            }

                            if (symbol != "")
                            {
                                var obj = new TCoreAPI.DataObject();
                                obj.Symbol = symbol;

                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Flash, obj, "I4_AddSymbol");
                            }

                            I4Framework.Func.SendMessage(Application.Current, I4Framework.Define.MessageType.Flash, "A00026?" + symbol, "I4_ExecApp");
                            break;
                        case "1":
                            ShowSettingWindow();
                            break;
                        case "2":
                            JumpToATM();
                            break;
                        case "3":
                            // The order box opens only while UseLastFiveOrderBox is not "1".
                            if (temp_option_data != null && I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() != "1")
                            {
                                globalUserControl.mCommon.ShowOrderBox3(2, temp_option_data.Symbol, temp_option_data.SecurityName, 1, 1, "", null);
                            }
                            break;
                        case "4":
                            if (temp_option_data != null)
                            {
                                Common.ShowTechWindow(temp_option_data.Symbol, temp_option_data.SecurityName, true, globalUserControl.m_sMyLayoutName);
                            }
                            break;
                        case "5":
                            break;
                        case "6":
                            if (temp_option_data != null)
                            {
                                AddDeleteOrder(temp_option_data, "1", "Add");
                            }
                            break;
                        case "7":
                            if (temp_option_data != null)
                            {
                                // The item's Header serves as the list name: it is the section
                                // written to the profile file at ListFilePath, with the symbol as
                                // key and "1" as value, and the first field of the "header,symbol"
                                // message.
                                var symbols = item.Header.ToString() + "," + temp_option_data.Symbol;
                                WritePrivateProfileString(item.Header.ToString(), temp_option_data.Symbol, "1", ListFilePath);
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Watchlist, symbols, "Watchlist_AddSymbol");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Takes a snapshot of each grid's per-column visibility (1 visible, 0 otherwise) and
        /// DisplayIndex in Columns order, on the calling thread, and writes it later at idle
        /// priority. A grid with display indexes 0,2,1 and its middle column hidden is stored as
        /// order "0,2,1" and visibility "1,0,1".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                  List<int> visible_call = new List<int>();
                    List<int> order_call = new List<int>();
                    foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Call.Columns)
                    {
                        visible_call.Add(((col.Visibility == System.Windows.Visibility.Visible) ? 1 : 0));
                        order_call.Add(col.DisplayIndex);
                    }

                    List<int> visible_put = new List<int>();
                    List<int> order_put = new List<int>();
                    foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Put.Columns)
                    {
                        visible_put.Add(((col.Visibility == System.Windows.Visibility.Visible) ? 1 : 0));
                        order_put.Add(col.DisplayIndex);
                    }
                
                    List<int> visible_com = new List<int>();
                    List<int> order_com = new List<int>();
                    foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Com.Columns)
                    {
                        visible_com.Add(((col.Visibility == System.Windows.Visibility.Visible) ? 1 : 0));
                        order_com.Add(col.DisplayIndex);
                    }
                
                    // Only the Call grid's font size is stored, as the size for all grids.
                    var fontsize = dataGrid_Call.FontSize.ToString();
                // The lists are new on each call, so the deferred write sees this snapshot;
                // ColumnSync and ColumnSymmetry, however, are read from the fields only when the
                // write runs.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                {
                    try
                    {
                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnVisibleCall", string.Join(",", visible_call.ToArray()));
                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnVisiblePut", string.Join(",", visible_put.ToArray()));
                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnVisibleCom", string.Join(",", visible_com.ToArray()));

                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnOrderCall", string.Join(",", order_call.ToArray()));
                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnOrderPut", string.Join(",", order_put.ToArray()));
                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnOrderCom", string.Join(",", order_com.ToArray()));

                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnFontSize", fontsize);

                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnSync", ColumnSync);
                        I4Framework.Func.SetAppCommonProperty("RenteTo_ColumnSymmetry", ColumnSymmetry);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns the property named by BarValuePropertyName into a signed BarValue on every call
        /// and put row, then gives every row the shared largest magnitude as MaxBarValue. The name
        /// is saved first, and max_barValue is reset to 0 so a failure part-way leaves it at 0.
        /// </summary>
        private void ChangeBarValue()
        {
            try
            {
                globalUserControl.mCommon.max_barValue = 0;
                I4Framework.Func.SetAppCommonProperty("RenteTo_BarValuePropertyName", globalUserControl.mCommon.BarValuePropertyName);

                double abs_max_value_call = 0;
                double abs_max_value_put = 0;

                // The work is done under lockerUpdateGrid.
                lock (lockerUpdateGrid)
                {
                    foreach (var value in globalUserControl.mCommon.dict_optionDatas_call_tempkeep.Values)
                    {
                        // Reads the property by reflection; a name with no matching property gives
                        // null and the following ToString throws, which is caught and logged.
                        var temp_value = value.GetType().GetProperty(globalUserControl.mCommon.BarValuePropertyName).GetValue(value, null);

                        // Arrow and percent marks are stripped before parsing, and a down arrow
                        // makes the number negative: "▼1.25%" becomes -1.25. Parsing uses the
                        // current culture.
                        var value_str = temp_value.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                        var value_d = (double)0;
                        if (double.TryParse(value_str, out value_d))
                        {
                            if (temp_value.ToString().Contains("▼"))
                            {
                                value_d = -value_d;
                            }
                            value.BarValue = value_d;
                        }
                        else
                        {
                            // TryParse leaves value_d at 0 when it fails, so an unparsable text
                            // adds nothing to the maximum.
                            value.BarValue = 0;
                        }

                        if (abs_max_value_call < Math.Abs(value_d))
                        {
                            abs_max_value_call = Math.Abs(value_d);
                        }
                    }


                    foreach (var value in globalUserControl.mCommon.dict_optionDatas_put_tempkeep.Values)
                    {
                        var temp_value = value.GetType().GetProperty(globalUserControl.mCommon.BarValuePropertyName).GetValue(value, null);

                        var value_str = temp_value.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                        var value_d = (double)0;
                        if (double.TryParse(value_str, out value_d))
                        {
                            if (temp_value.ToString().Contains("▼"))
                            {
                                value_d = -value_d;
                            }
                            value.BarValue = value_d;
                        }
                        else
                        {
                            value.BarValue = 0;
                        }

                        if (abs_max_value_put < Math.Abs(value_d))
                        {
                            abs_max_value_put = Math.Abs(value_d);
                        }
                    }

                    // One scale for both sides: call values -1.25 and 3 with put value 2 give 3
                    // for every row.
                    globalUserControl.mCommon.max_barValue = Math.Max(abs_max_value_call, abs_max_value_put);

                    // The scale is written to dict_optionDatas_call and dict_optionDatas_put,
                    // while the values above were read from the tempkeep dictionaries.
                    foreach (var value in globalUserControl.mCommon.dict_optionDatas_call.Values)
                    {
                        value.MaxBarValue = globalUserControl.mCommon.max_barValue;
                    }
                    foreach (var value in globalUserControl.mCommon.dict_optionDatas_put.Values)
                    {
                        value.MaxBarValue = globalUserControl.mCommon.max_barValue;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the chosen direction and rebuilds all four views' sort keys; any value other than
        /// "1" or "2" leaves sorting as it is but still saves column settings.
        /// </summary>
        private void ChangeStrikePriceSort(string sort_type)
        {
            try
            {
                if (sort_type == "1")
                {
                    I4Framework.Func.SetAppCommonProperty("StrikePriceSortType", "1");

                    // Clearing first leaves each view with one sort key instead of adding a second
                    // one after the old key.
                    view1.SortDescriptions.Clear();
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
                    view2.SortDescriptions.Clear();
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                    view3.SortDescriptions.Clear();
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                    view4.SortDescriptions.Clear();
                    view4.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));

                }
                else if (sort_type == "2")
                {
                    I4Framework.Func.SetAppCommonProperty("StrikePriceSortType", "2");

                    view1.SortDescriptions.Clear();
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
                    view2.SortDescriptions.Clear();
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                    view3.SortDescriptions.Clear();
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                    view4.SortDescriptions.Clear();
                    view4.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the Call and Put checkboxes in setting_win.colDatas to matching columns by
        /// header text; a column with no matching entry keeps its visibility. Then the Call order
        /// is copied to Put and the scrollbars are updated.
        /// </summary>
        private void ChangeColumnShowHide(string ColumnSync, string ColumnSymmetry)
        {
            try
            {
                var visible_col_count_call = 0;
                foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Call.Columns)
                {
                    foreach (var coldata in setting_win.colDatas)
                    {
                        if(col.Header.ToString() == coldata.Name)
                        {
                            if(coldata.Call == true)
                            {
                                visible_col_count_call++;
                            }
                            col.Visibility = ((coldata.Call == true) ? Visibility.Visible : Visibility.Collapsed);
                            break;
                        }
                    }
                }

                var visible_col_count_put = 0;
                foreach (System.Windows.Controls.DataGridTextColumn col in dataGrid_Put.Columns)
                {
                    foreach (var coldata in setting_win.colDatas)
                    {
                        if (col.Header.ToString() == coldata.Name)
                        {
                            if (coldata.Put == true)
                            {
                                visible_col_count_put++;
                            }
                            col.Visibility = ((coldata.Put == true) ? Visibility.Visible : Visibility.Collapsed);
                            break;
                        }
                    }
                }

                // Copying the Call order onto Put also saves the new visibility through
                // SaveColumnSetting.
                SetColumnOrderFromCall();
                SetScrollBarVisibility();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
