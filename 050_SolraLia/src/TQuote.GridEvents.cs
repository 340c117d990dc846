/*
 * Handles the mouse, scroll, selection and column-reorder events of an option quote control built
 * from three side-by-side DataGrids: calls, the price column and puts. Horizontal scrolling of the
 * call grid is mirrored onto the put grid, and column reordering in either grid is mirrored onto
 * the other. Both follow the ColumnSync and ColumnSymmetry settings that TQuote_Loaded reads once
 * from app properties. Selection is kept in at most one grid. Left-clicking a call or put cell
 * sends an I4_ChangeSymbol message, and right-clicking one stores the row in temp_option_data and
 * SelectedSymbol. TQuote_Loaded also binds the grids to the shared collections in
 * globalUserControl.mCommon and builds their context menus.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;
using I4Framework;
using SoftwareArchitects.Windows.Controls;

namespace SolraLia
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl, IDisposable
    {
        #region [UI 事件]

        // Call DataGrid ScrollChanged
        private void scrollViewer_Call_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Any vertical change copies the scrolled viewer's ScrollableHeight and offset
                // into DGscrollBar. This runs before the ColumnSync checks, so the separate bar
                // tracks the call grid even when horizontal mirroring is off.
                if (!e.VerticalChange.Equals(0))
                {
                    DGscrollBar.Maximum = ((ScrollViewer)e.OriginalSource).ScrollableHeight;
                    DGscrollBar.Value = e.VerticalOffset;
                }
                // ColumnSync "0" turns off horizontal mirroring completely. Any other value lets
                // it continue.
                if (this.ColumnSync == "0")
                {
                    return;
                }
                if (e.HorizontalChange.Equals(0)) //若沒有水平捲動則不去執行下行
                {
                    return;
                }
                // The flag is false while an earlier mirrored scroll is still pending. Horizontal
                // changes that arrive in that window are dropped instead of being mirrored again.
                if (!this.enableScrollSync)
                {
                    return;
                }
                //先關掉同步捲動，避免scrollViewer_Put捲動時再反過來同步
                this.enableScrollSync = false;
                // In the symmetric layout the put grid's columns run in reverse, so its offset is
                // mirrored as put ScrollableWidth minus the call offset. With both widths at 300,
                // a call offset of 100 gives a put offset of 200, and a call offset of 0 gives 300
                // (the put grid's right end).
                if (ColumnSymmetry == "1")
                {
                    if (ColumnSync == "1")
                    {
                        // When the call grid reaches its right end, the put grid is sent straight
                        // to its left end. This keeps the two ends lined up even when the two
                        // grids' scrollable widths differ and the subtraction would not give 0.
                        if (scrollViewer_Call.ScrollableWidth.Equals(e.HorizontalOffset))
                        {
                            scrollViewer_Put.ScrollToLeftEnd();
                        }
                        else
                        {
                            scrollViewer_Put.ScrollToHorizontalOffset(
                                scrollViewer_Put.ScrollableWidth - e.HorizontalOffset);
                        }
                    }
                    else
                    {
                        // ColumnSync values other than "0" and "1" use the plain mirrored formula
                        // without snapping at the ends.
                        scrollViewer_Put.ScrollToHorizontalOffset(scrollViewer_Put.ScrollableWidth - e.HorizontalOffset);
                    }
                }
                else if (ColumnSync == "1")
                {
                    // Non-symmetric layout with ColumnSync "1": offsets are copied directly, and
                    // the call grid's right end is snapped to the put grid's right end.
                    if (scrollViewer_Call.ScrollableWidth.Equals(e.HorizontalOffset))
                    {
                        scrollViewer_Put.ScrollToRightEnd();
                    }
                    else
                    {
                        scrollViewer_Put.ScrollToHorizontalOffset(e.HorizontalOffset);
                    }
                }
                else
                {
                    // Non-symmetric layout with any other ColumnSync value: the offset is copied
                    // with no end handling.
                    scrollViewer_Put.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                //重新打開同步捲動
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        this.enableScrollSync = true;
                    }
                    catch (Exception e1)
                    {
                        // Runs later on the dispatcher, outside the outer try, so it needs its own
                        // catch.
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                            , this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                // Like every handler here, this logs the message and stack trace through
                // SystemLogger and swallows the exception, so a failure in one UI event does not
                // reach the dispatcher.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Price DataGrid MouseRightButtonUp
        private void dataGrid_Price_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A right-click on the price grid clears any row remembered from an earlier
                // right-click on the call or put grid.
                temp_option_data = null;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Price DataGrid ColumnHeader Click
        void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header. It ends at null when the click landed elsewhere, for example on a
                // scroll bar.
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                {
                    return;
                }

                // Only the header whose current DisplayIndex is 3 (the fourth visible column)
                // triggers JumpToATM. Cells and other headers do nothing. DisplayIndex is the
                // on-screen position, not the column's place in Columns.
                if (obj is DataGridColumnHeader)
                {
                    if ((obj as DataGridColumnHeader).DisplayIndex == 3)
                    {
                        JumpToATM();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Price DataGrid MouseLeftButtonUp
        private void dataGrid_Price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the same hit test and header rule as columnHeader_Click, here on
                // left-button release over the price grid.
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                {
                    return;
                }

                if (obj is DataGridColumnHeader)
                {
                    if ((obj as DataGridColumnHeader).DisplayIndex == 3)
                    {
                        JumpToATM();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Put DataGrid MouseRightButtonUp
        private void dataGrid_Put_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared first, so a right-click that misses every data row leaves no row
                // remembered.
                temp_option_data = null;

                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                {
                    return;
                }

                if (obj is DataGridCell)
                {
                    // From the cell, keeps climbing to the row that contains it.
                    while (obj != null && !(obj is DataGridRow))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }
                    DataGridRow dataGridRow = obj as DataGridRow;
                    if (dataGridRow != null)
                    {
                        // The container index is an index into Items. Items follows the sorted
                        // ListCollectionView bound in TQuote_Loaded, so the index picks the row as
                        // displayed.
                        int rowIndex = FindRowIndex(dataGridRow);
                        OptionData data = dataGrid_Put.Items[rowIndex] as OptionData;
                        if (data != null)
                        {
                            // Stores both the row and its symbol for use after the right-click,
                            // such as by the context menu.
                            temp_option_data = data;
                            SelectedSymbol = data.Symbol;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Call DataGrid MouseRightButtonUp
        private void dataGrid_Call_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same right-click logic as the put grid, here applied to dataGrid_Call.
                temp_option_data = null;

                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                {
                    return;
                }

                if (obj is DataGridCell)
                {
                    while (obj != null && !(obj is DataGridRow))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }
                    DataGridRow dataGridRow = obj as DataGridRow;
                    if (dataGridRow != null)
                    {
                        int rowIndex = FindRowIndex(dataGridRow);
                        OptionData data = dataGrid_Call.Items[rowIndex] as OptionData;
                        if (data != null)
                        {
                            temp_option_data = data;
                            SelectedSymbol = data.Symbol;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private int FindRowIndex(DataGridRow row)
        {
            // Finds the DataGrid that generated the row. IndexFromContainer then gives the row's
            // position in that grid's Items.
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        // Put DataGrid MouseLeftButtonUp
        private void dataGrid_Put_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;
                    obj = VisualTreeHelper.GetParent(obj);
                }

                // Acts only on a cell click while the grid has a selection. It reads SelectedItem
                // rather than the clicked row, relying on the left click having already selected
                // it.
                if (obj != null && obj is DataGridCell && dataGrid_Put.SelectedIndex >= 0)
                {
                    OptionData data = dataGrid_Put.SelectedItem as OptionData;
                    if (data != null)
                    {
                        // Carries the symbol, the security name and this layout's name in
                        // StrParam. The object is sent as an OrderReport message named
                        // I4_ChangeSymbol, then logged at info level.
                        TCoreAPI.DataObject dataObj = new TCoreAPI.DataObject();
                        dataObj.Symbol = data.Symbol;
                        dataObj.SecurityName = data.SecurityName;
                        dataObj.StrParam = globalUserControl.m_sMyLayoutName;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.OrderReport, dataObj, "I4_ChangeSymbol");
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.info
                            , this, new string[] { "[dataGrid_Put_MouseLeftButtonUp] I4_ChangeSymbol " + dataObj.Symbol });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Call DataGrid MouseLeftButtonUp
        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null)
                {
                    if (obj is DataGridCell || obj is DataGridColumnHeader)
                        break;
                    obj = VisualTreeHelper.GetParent(obj);
                }

                // Same as the put grid's left-click handler, here reading dataGrid_Call's selected
                // row.
                if (obj != null && obj is DataGridCell && dataGrid_Call.SelectedIndex >= 0)
                {
                    OptionData data = dataGrid_Call.SelectedItem as OptionData;
                    if (data != null)
                    {
                        TCoreAPI.DataObject dataObj = new TCoreAPI.DataObject();
                        dataObj.Symbol = data.Symbol;
                        dataObj.SecurityName = data.SecurityName;
                        dataObj.StrParam = globalUserControl.m_sMyLayoutName;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.OrderReport, dataObj, "I4_ChangeSymbol");
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.info
                            , this, new string[] { "[dataGrid_Call_MouseLeftButtonUp] I4_ChangeSymbol " + dataObj.Symbol });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // CALL/PUT Border DoubleClick
        private void border_CallPut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the second click of a double-click opens the setting window; single clicks
                // are ignored.
                if (e.ClickCount == 2)
                {
                    ShowSettingWindow();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // CALL/PUT DataGrid ColumnDisplayIndexChanged
        private void dataGrid_Put_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Both reorder handlers are detached first. Otherwise the DisplayIndex changes
                // that SetColumnOrderFromPut makes on the call grid would fire
                // dataGrid_Call_ColumnDisplayIndexChanged, which would reorder the put grid again
                // in a loop. SetColumnOrderFromPut catches its own exceptions, so the handlers
                // below are re-attached even when it fails.
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);

                SetColumnOrderFromPut();

                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Counterpart of dataGrid_Put_ColumnDisplayIndexChanged: it mirrors the call grid's new
        /// order onto the put grid with both handlers detached.
        /// </summary>
        private void dataGrid_Call_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);

                SetColumnOrderFromCall();

                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // Put DataGrid SelectedCellsChanged
        private void dataGrid_Put_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // All three selection handlers are detached, so clearing the other grids'
                // selection below does not re-enter their handlers.
                dataGrid_Price.SelectedCellsChanged -= dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged -= dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged -= dataGrid_Put_SelectedCellsChanged;

                int idx = dataGrid_Put.SelectedIndex;

                // Symbol and clearing only happen when the put grid actually has an OptionData
                // selected. A change that empties the selection leaves the other grids alone.
                if (dataGrid_Put != null && (OptionData)dataGrid_Put.SelectedItem != null)
                {
                    SelectedSymbol = ((OptionData)dataGrid_Put.SelectedItem).Symbol;

                    if (idx >= 0)
                    {
                        // Keeps selection exclusive: a put row selection clears the price and call
                        // grids.
                        dataGrid_Price.SelectedIndex = -1;
                        dataGrid_Call.SelectedIndex = -1;
                    }
                }

                dataGrid_Price.SelectedCellsChanged += dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged += dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged += dataGrid_Put_SelectedCellsChanged;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void dataGrid_Call_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // Counterpart of the put handler: a call row selection sets SelectedSymbol and
                // clears the price and put grids.
                dataGrid_Price.SelectedCellsChanged -= dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged -= dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged -= dataGrid_Put_SelectedCellsChanged;

                int idx = dataGrid_Call.SelectedIndex;

                if (dataGrid_Call != null && (OptionData)dataGrid_Call.SelectedItem != null)
                {
                    SelectedSymbol = ((OptionData)dataGrid_Call.SelectedItem).Symbol;

                    if (idx >= 0)
                    {
                        dataGrid_Price.SelectedIndex = -1;
                        dataGrid_Put.SelectedIndex = -1;
                    }
                }

                dataGrid_Price.SelectedCellsChanged += dataGrid_Price_SelectedCellsChanged;
                dataGrid_Call.SelectedCellsChanged += dataGrid_Call_SelectedCellsChanged;
                dataGrid_Put.SelectedCellsChanged += dataGrid_Put_SelectedCellsChanged;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void dataGrid_Price_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // The price grid never keeps a selection; any attempt to select in it is undone at
                // once.
                dataGrid_Price.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void TQuote_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire more than once. The viewers are looked up only while still null,
                // and all three join the same scrollGroup each time, before the isLoaded check.
                if (_scrollViewer_Call == null)
                {
                    _scrollViewer_Call = GetScrollViewer(dataGrid_Call);
                }
                if (_scrollViewer_Price == null)
                {
                    _scrollViewer_Price = GetScrollViewer(dataGrid_Price);
                }
                if (_scrollViewer_Put == null)
                {
                    _scrollViewer_Put = GetScrollViewer(dataGrid_Put);
                }
                if (_scrollViewer_Call != null)
                {
                    // ScrollSynchronizer keeps viewers that share a scroll group at the same
                    // offset. This is how the three grids move together.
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

                // Everything below runs once per control instance, even if Loaded fires again.
                if (isLoaded)
                {
                    return;
                }
                isLoaded = true;

                string sortType = "";
                if (globalUserControl != null)
                {
                    // isOBOPTIONS selects the _OB-suffixed property keys. Unset properties default
                    // to ColumnSync "1", ColumnSymmetry "1", sort type "1", bar values shown "1",
                    // change colour "0" and bar property TradeVolume.
                    if (globalUserControl.isOBOPTIONS)
                    {
                        ColumnSync = I4Framework.Func.GetAppCommonProperty("ColumnSync_OB", "1").ToString();
                        ColumnSymmetry = I4Framework.Func.GetAppCommonProperty("ColumnSymmetry_OB", "1").ToString();
                        sortType = I4Framework.Func.GetAppCommonProperty("StrikePriceSortType_OB", "1").ToString();
                        globalUserControl.mCommon.BarValueShowHide = I4Framework.Func.GetAppCommonProperty("TQuoteBarValueShowHide_OB", "1").ToString();
                        globalUserControl.mCommon.UpdateChangeColor = I4Framework.Func.GetAppCommonProperty("TQuoteUpdateChangeColor_OB", "0").ToString();
                        globalUserControl.mCommon.BarValuePropertyName = I4Framework.Func.GetAppCommonProperty("SolraLia_BarValuePropertyName_OB", "TradeVolume").ToString();
                    }
                    else
                    {
                        ColumnSync = I4Framework.Func.GetAppCommonProperty("ColumnSync", "1").ToString();
                        ColumnSymmetry = I4Framework.Func.GetAppCommonProperty("ColumnSymmetry", "1").ToString();
                        sortType = I4Framework.Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();
                        globalUserControl.mCommon.BarValueShowHide = I4Framework.Func.GetAppCommonProperty("TQuoteBarValueShowHide", "1").ToString();
                        globalUserControl.mCommon.UpdateChangeColor = I4Framework.Func.GetAppCommonProperty("TQuoteUpdateChangeColor", "0").ToString();
                        globalUserControl.mCommon.BarValuePropertyName = I4Framework.Func.GetAppCommonProperty("SolraLia_BarValuePropertyName", "TradeVolume").ToString();
                    }
                }

                // The settings block above is skipped when globalUserControl is null. The bindings
                // below dereference it, so the guard checks it here first.
                Guard.NotNull<UserControl1>(globalUserControl, "globalUserControl");

                // Each shared list gets its own ListCollectionView, so sorting rearranges what the
                // grid displays without reordering the underlying list. All three grids use
                // enddata as DataContext for their bindings.
                view1 = new ListCollectionView((IList)globalUserControl.mCommon.priceDatas);
                dataGrid_Price.ItemsSource = view1;
                dataGrid_Price.DataContext = globalUserControl.mCommon.enddata;

                view2 = new ListCollectionView((IList)globalUserControl.mCommon.optionDatasCall);
                dataGrid_Call.ItemsSource = view2;
                dataGrid_Call.DataContext = globalUserControl.mCommon.enddata;

                view3 = new ListCollectionView((IList)globalUserControl.mCommon.optionDatasPut);
                dataGrid_Put.ItemsSource = view3;
                dataGrid_Put.DataContext = globalUserControl.mCommon.enddata;

                globalUserControl.mCommon.enddata.ScrollViewGroup = nLocalGroupCount.ToString();
                // Sets the bar's initial range from the named put viewer; later vertical scrolling
                // updates it in scrollViewer_Call_ScrollChanged.
                DGscrollBar.Maximum = scrollViewer_Put.ScrollableHeight;

                // "1" sorts ascending and "2" descending. Any other value leaves the views in list
                // order. The price grid sorts by Price and the option grids by StrikePrice, so all
                // three run in the same direction.
                if (sortType == "1")
                {
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                }
                else if (sortType == "2")
                {
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                }

                // Tag picks a layout. "-1" hides price columns 0, 1, 5 and 6, makes column 3
                // star-sized and sets the middle grid column to 115. "0" only sets
                // noDisableCheckBox. "1" sets noDisableCheckBox and keeps columns 1, 3 and 5,
                // giving 1 and 5 blank headers and 35 px width, with the middle column at 130. A
                // null or other Tag changes nothing. Indices refer to Columns order, not display
                // order.
                if (this.Tag != null)
                {
                    if (this.Tag.ToString() == "-1")
                    {
                        dataGrid_Price.Columns[0].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[1].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[5].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[6].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        myGrid.ColumnDefinitions[1].Width = new GridLength(115);
                    }
                    else if (this.Tag.ToString() == "0")
                    {
                        noDisableCheckBox = true;
                    }
                    else if (this.Tag.ToString() == "1")
                    {
                        noDisableCheckBox = true;
                        dataGrid_Price.Columns[0].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[2].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[4].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[6].Visibility = Visibility.Collapsed;
                        dataGrid_Price.Columns[1].Header = "";
                        dataGrid_Price.Columns[5].Header = "";
                        dataGrid_Price.Columns[1].Width = new DataGridLength(35);
                        dataGrid_Price.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        dataGrid_Price.Columns[5].Width = new DataGridLength(35);
                        myGrid.ColumnDefinitions[1].Width = new GridLength(130);
                    }
                }

                RestoreColumnSetting();

                // Attached only after RestoreColumnSetting, so display-index changes made while
                // restoring do not trigger mirroring or a save.
                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);

                // Each grid gets its own menu instance from CreateContextMenu rather than sharing
                // one.
                dataGrid_Call.ContextMenu = CreateContextMenu();
                dataGrid_Put.ContextMenu = CreateContextMenu();
                dataGrid_Price.ContextMenu = CreateContextMenu();

                // Only the call and put grids fill the watch-list submenu when their menu opens.
                dataGrid_Call.ContextMenuOpening += new ContextMenuEventHandler(DataGrid_Call_ContextMenuOpening);
                dataGrid_Put.ContextMenuOpening += new ContextMenuEventHandler(DataGrid_Put_ContextMenuOpening);

                // With symmetric columns the put grid starts at its right end, which matches the
                // call grid at offset 0 under the mirrored scroll formula.
                if (ColumnSymmetry == "1")
                {
                    scrollViewer_Put.ScrollToRightEnd();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void DataGrid_Put_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            MenuItem addWatchItem = null;
            string[] sections;

            // Finds the menu item by comparing its header with the localised "add watchlist"
            // resource text. CreateContextMenu must label the item with the same resource. Without
            // a match, the menu opens unchanged.
            foreach (object obj in dataGrid_Put.ContextMenu.Items)
            {
                MenuItem item = obj as MenuItem;
                if (item != null && item.Header.ToString() == I4Framework.Func.GetResource("OptionTQuote.k0510", "add watchlist").ToString())
                {
                    addWatchItem = item;
                    break;
                }
            }

            if (addWatchItem == null)
            {
                return;
            }

            // Prefers the UTF-8 watch-list file and falls back to the older file name when it does
            // not exist.
            ListFilePath = I4Framework.Prop.AppUsersRootPath + "TWWatchList_utf8.ini";
            if (!File.Exists(ListFilePath))
            {
                ListFilePath = I4Framework.Prop.AppUsersRootPath + "TWWatchList.ini";
            }

            // The submenu is rebuilt from the file's section names on every opening, so edits to
            // the file appear the next time. If ReadSections returns null, the previous items
            // stay.
            sections = TCoreAPI.Util.ReadSections(ListFilePath);
            if (sections != null)
            {
                addWatchItem.Items.Clear();
                foreach (string section in sections)
                {
                    // Listing stops at the first empty section name; any names after it are not
                    // shown.
                    if (section.Length == 0)
                    {
                        break;
                    }
                    MenuItem menuItem = new MenuItem();
                    // Trailing dots are trimmed. Underscores are doubled in Header because WPF
                    // treats a single underscore as an access-key marker, while Tag keeps the real
                    // name for item_addWatch_Click. "Tech_A." shows as "Tech_A" and has Tag
                    // "Tech_A".
                    menuItem.Header = section.TrimEnd(new char[] { '.' }).Replace("_", "__");
                    menuItem.Tag = section.TrimEnd(new char[] { '.' });
                    menuItem.FontSize = 14;
                    menuItem.Click += new RoutedEventHandler(item_addWatch_Click);
                    addWatchItem.Items.Add(menuItem);
                }
            }
        }
        #endregion

        #region [方法]

        private void ShowSettingWindow()
        {
            try
            {
                // The window is created once and reused. Owner is reassigned on every call, and
                // ShowDialog blocks until the window closes.
                if (this.setting_win == null)
                {
                    this.setting_win = new ColumnSettingWindow(this, this.globalUserControl);
                }
                var win = Window.GetWindow(this);
                this.setting_win.Owner = win;
                this.setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void SetColumnOrderFromPut()
        {
            try
            {
                // Builds a comma list of each put column's DisplayIndex in Columns order. Put
                // columns 0, 1 and 2 with DisplayIndex 2, 0 and 1 give "2,0,1".
                string columnIndex = "";
                foreach (DataGridTextColumn c in dataGrid_Put.Columns)
                {
                    if (columnIndex.Length > 0)
                    {
                        columnIndex += ",";
                    }
                    columnIndex += c.DisplayIndex.ToString();
                }
                // The list is empty only when the put grid has no columns; then nothing is
                // mirrored or saved.
                if (columnIndex != "")
                {
                    string[] indexs = columnIndex.Split(new Char[] { ',' });
                    int[] newIndex = new int[indexs.Length];
                    for (int i = 0; i < indexs.Length; i++)
                    {
                        // Inverts the mapping so that newIndex[slot] is the column shown in that
                        // slot. "2,0,1" gives newIndex[2]=0, newIndex[0]=1 and newIndex[1]=2, so
                        // newIndex is [1,2,0]. DisplayIndex values are a permutation of 0..n-1, so
                        // every slot is filled.
                        newIndex[int.Parse(indexs[i])] = i;
                    }

                    if (ColumnSync == "1")
                    {
                        if (ColumnSymmetry == "1")
                        {
                            // Call column n-1-k is treated as the counterpart of put column k, and
                            // the call display order is the put order reversed. With n=3 and
                            // newIndex [1,2,0]: call column 1 goes to slot 2, call column 0 to
                            // slot 1 and call column 2 to slot 0.
                            for (int i = 0; i < newIndex.Length; i++)
                            {
                                dataGrid_Call.Columns[newIndex.Length - 1 - newIndex[i]].DisplayIndex = newIndex.Length - 1 - i;
                            }
                        }
                        else
                        {
                            // Non-symmetric: each counterpart call column takes the same slot i as
                            // its put column.
                            for (int i = 0; i < newIndex.Length; i++)
                            {
                                dataGrid_Call.Columns[newIndex.Length - 1 - newIndex[i]].DisplayIndex = i;
                            }
                        }
                    }
                    // 重新設定視窗後，啟動Thread去把資料存檔
                    this.SaveSettongQueue.Enqueue("SaveSetting");

                    // The save request is queued before the worker is started or resumed, so it is
                    // waiting when the worker runs. It is queued even when ColumnSync is not "1",
                    // so the reordered grid's own layout is still handed to Worker_SaveSetting.
                    // The worker is created on first use and resumed on later changes.
                    if (worker_SaveSetting == null)
                    {
                        worker_SaveSetting = new Worker_SaveSetting(this);
                        worker_SaveSetting.Start();
                    }
                    else
                    {
                        worker_SaveSetting.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void SetColumnOrderFromCall()
        {
            try
            {
                // Builds the call grid's DisplayIndex list in Columns order, the same way
                // SetColumnOrderFromPut does for the put grid.
                string columnIndex = "";
                foreach (DataGridTextColumn c in dataGrid_Call.Columns)
                {
                    if (columnIndex.Length > 0)
                    {
                        columnIndex += ",";
                    }
                    columnIndex += c.DisplayIndex.ToString();
                }
                if (columnIndex != "")
                {
                    string[] indexs = columnIndex.Split(new Char[] { ',' });
                    int[] newIndex = new int[indexs.Length];
                    for (int i = 0; i < indexs.Length; i++)
                    {
                        // Inverts the list so that newIndex[slot] is the call column shown in that
                        // slot.
                        newIndex[int.Parse(indexs[i])] = i;
                    }

                    if (ColumnSync == "1")
                     {
                         if (ColumnSymmetry == "1")
                         {
                             // Put column n-1-k is the counterpart of call column k. The put
                             // display order becomes the call order reversed, or the same slots
                             // when ColumnSymmetry is not "1".
                             for (int i = 0; i < newIndex.Length; i++)
                             {
                                 dataGrid_Put.Columns[newIndex.Length - 1 - newIndex[i]].DisplayIndex = newIndex.Length - 1 - i;
                             }
                         }
                         else
                         {
                             for (int i = 0; i < newIndex.Length; i++)
                             {
                                 dataGrid_Put.Columns[newIndex.Length - 1 - newIndex[i]].DisplayIndex = i;
                             }
                         }
                     }
                    // Queues a save and starts or resumes the save worker, as
                    // SetColumnOrderFromPut does.
                    this.SaveSettongQueue.Enqueue("SaveSetting");

                    if (worker_SaveSetting == null)
                    {
                        worker_SaveSetting = new Worker_SaveSetting(this);
                        worker_SaveSetting.Start();
                    }
                    else
                    {
                        worker_SaveSetting.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.error
                    , this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
    }
}
