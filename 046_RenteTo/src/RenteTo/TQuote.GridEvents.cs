/*
 * Handles mouse and selection events for four grids that show the same rows side by side: the
 * call, put, price and combination grids of this quote control. A click or double-click on a cell
 * sends an I4_ChangeSymbol message built from the selected row, and for the combination grid it
 * also carries a side and a price derived from the call and put rows. Double-clicking a column
 * header or the call/put border opens a column setting window, and a click on the header at
 * display index 3 calls JumpToATM. A right-click records the row under the pointer in the shared
 * field temp_option_data. Changes to the selected row and to column order in one grid are copied
 * to the others, with handlers detached during the copy so the copies do not start more copies.
 * Every handler walks up the visual tree from the event source to find the cell or header, and
 * logs any exception instead of letting it escape.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SO = BraroVan;
using TC = TCoreAPI;

namespace RenteTo
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Double-click on the call grid. A column header opens the setting window. A cell sends
        /// ChangeSymbol for the selected row, with a price read from the clicked cell or, failing
        /// that, from CalcMidPrice. PutDataGrid_MouseDoubleClick repeats this logic against
        /// dataGrid_Put, so a change to one usually belongs in both.
        /// </summary>
        private void CallDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // OriginalSource is the innermost element that was hit, such as text inside a
                // cell, not the cell itself, so the loop below climbs from it.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                bool isColumnHeader = false;

                // The climb stops at the first cell or column header. It ends at null when the
                // click landed on neither, for example on a scrollbar, and then neither branch
                // below runs.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }
                if (dep != null && dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    // A header double-click only opens the settings. isColumnHeader then keeps the
                    // symbol branch from running for the same click.
                    ShowSettingWindow();
                    isColumnHeader = true;
                }
                if (!isColumnHeader && dep != null)
                {
                    bool use_bidask = false;
                    int index = dataGrid_Call.SelectedIndex;
                    double tempDouble;
                    // The price comes from the clicked cell's column via CurrentCell, while the
                    // symbol comes from the selected row via SelectedIndex and SelectedItem.
                    DataGridCellInfo cellObj  = dataGrid_Call.CurrentCell;
                    string price = "";
                    OptionData od = null;
                    // Only a column whose header text contains 价 is read as a price. Clicking any
                    // other column sets use_bidask, so the price comes from CalcMidPrice instead.
                    if (dataGrid_Call.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
                    {
                        DataGridBoundColumn col = cellObj.Column as DataGridBoundColumn;
                        if (col != null)
                        {
                            // A temporary FrameworkElement gets the row item as its DataContext
                            // and the column's own binding on Tag. The value is then read exactly
                            // as the column's binding yields it, without touching the cell's
                            // visuals.
                            FrameworkElement fe = new FrameworkElement();
                            fe.DataContext = cellObj.Item;
                            System.Windows.Data.BindingOperations.SetBinding(fe, FrameworkElement.TagProperty, col.Binding);
                            price = fe.Tag.ToString();
                            // The bound text must parse as a double. For example, "12.5" is kept
                            // as it is, while blank or non-numeric text is cleared to "", which
                            // switches to use_bidask below.
                            if (!double.TryParse(price, out tempDouble))
                            {
                                price = "";
                            }
                        }

                        if (string.IsNullOrWhiteSpace(price))
                            use_bidask = true;
                    }
                    else
                        use_bidask = true;

                    // The row is taken only when the grid has a selection. When use_bidask is set,
                    // CalcMidPrice receives the row's symbol, bid, ask and trading price, and its
                    // string replaces any price read so far.
                    if (index >= 0)
                    {
                        od = dataGrid_Call.SelectedItem as OptionData;
                        if (use_bidask)
                        {
                            price = CalcMidPrice(od.Symbol, od.Bid, od.Ask, od.TradingPrice);
                        }
                    }
                    // The message carries the row's symbol and security name, the chosen price,
                    // and in StrParam this control's layout name.
                    TC.DataObject DO = new TC.DataObject();
                    Guard.NotNull(od, "od");
                    DO.Symbol = od.Symbol;
                    DO.SecurityName = od.SecurityName;
                    DO.Price = price;
                    DO.StrParam = this.globalUserControl.m_sMyLayoutName;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ChangeSymbol, DO, "I4_ChangeSymbol");
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to the system log with its message and stack trace and
                // then swallowed, so the UI event ends normally.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Put-grid twin of CallDataGrid_MouseDoubleClick. It uses the same header test, the same
        /// price lookup and the same message, but reads dataGrid_Put.
        /// </summary>
        private void PutDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                bool isColumnHeader = false;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep != null && dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    ShowSettingWindow();
                    isColumnHeader = true;
                }
                if (!isColumnHeader && dep != null)
                {
                    bool use_bidask = false;
                    int index = dataGrid_Put.SelectedIndex;
                    double tempDouble;
                    DataGridCellInfo cellObj = dataGrid_Put.CurrentCell;
                    string price = "";
                    OptionData od = null;
                    // Same 价 header test as the call grid. Columns without it fall back to
                    // CalcMidPrice.
                    if (dataGrid_Put.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
                    {
                        DataGridBoundColumn col = cellObj.Column as DataGridBoundColumn;
                        if (col != null)
                        {
                            FrameworkElement fe = new FrameworkElement();
                            fe.DataContext = cellObj.Item;
                            // The column's binding is evaluated against the row item on a
                            // throwaway element, as in the call handler.
                            System.Windows.Data.BindingOperations.SetBinding(fe, FrameworkElement.TagProperty, col.Binding);
                            price = fe.Tag.ToString();
                            if (!double.TryParse(price, out tempDouble))
                            {
                                price = "";
                            }
                        }

                        if (string.IsNullOrWhiteSpace(price))
                            use_bidask = true;
                    }
                    else
                        use_bidask = true;

                    if (index >= 0)
                    {
                        od = dataGrid_Put.SelectedItem as OptionData;
                        if (use_bidask)
                        {
                            price = CalcMidPrice(od.Symbol, od.Bid, od.Ask, od.TradingPrice);
                        }
                    }
                    TC.DataObject DO = new TC.DataObject();
                    Guard.NotNull(od, "od");
                    DO.Symbol = od.Symbol;
                    DO.SecurityName = od.SecurityName;
                    DO.Price = price;
                    DO.StrParam = this.globalUserControl.m_sMyLayoutName;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ChangeSymbol, DO, "I4_ChangeSymbol");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resizing is handled later at ApplicationIdle priority, so ActualWidth is read after
        /// layout has settled rather than mid-resize.
        /// </summary>
        private void TQuote_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // width_old holds the last width seen for scrollViewer_Call, and
                    // SetScrollBarVisibility runs only when that width changes. For example, 800
                    // to 800 with a new height is skipped, while 800 to 760 updates width_old and
                    // reruns it.
                    if (!width_old.Equals(scrollViewer_Call.ActualWidth))
                    {
                        width_old = scrollViewer_Call.ActualWidth;
                        SetScrollBarVisibility();
                    }
                }
                catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

                return;
            }));
        }

        /// <summary>
        /// A right-button release on the price grid only clears temp_option_data, so a right-click
        /// there never leaves a row recorded.
        /// </summary>
        private void dataGrid_Price_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

        }
        /// <summary>
        /// A header click whose header sits at display index 3 calls JumpToATM. DisplayIndex is the
        /// position after any user reordering, so the test follows whichever column is shown
        /// fourth, not a fixed column.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                // A null result means the click hit neither a cell nor a header.
                if (dep == null)
                {
                    return;
                }
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    if ((dep as System.Windows.Controls.Primitives.DataGridColumnHeader).DisplayIndex == 3)
                        JumpToATM();
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Left-button release on the price grid, with the same header test as columnHeader_Click:
        /// the header at display index 3 calls JumpToATM, and all other targets are ignored.
        /// </summary>
        private void dataGrid_Price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    if ((dep as System.Windows.Controls.Primitives.DataGridColumnHeader).DisplayIndex == 3)
                        JumpToATM();
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// Right-button release on the put grid records the clicked row's OptionData in
        /// temp_option_data. The field is cleared first, so a click on a header or on empty space
        /// leaves it null.
        /// </summary>
        private void dataGrid_Put_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridCell)
                {
                    // From the cell, the climb continues up to its DataGridRow container to learn
                    // which row was clicked, because a right-click does not rely on the selection.
                    while (dep != null && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        // FindRowIndex turns the row container into an index into the grid's
                        // Items. That index picks the data item under the pointer.
                        int index = FindRowIndex(row);
                        OptionData od = dataGrid_Put.Items[index] as OptionData;
                        // The as-cast keeps only items that are OptionData; any other item leaves
                        // temp_option_data null.
                        if (od != null)
                        {
                            temp_option_data = od;
                        }
                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

        }
        /// <summary>
        /// Call-grid version of the right-click handler. It clears temp_option_data first, then
        /// stores the OptionData of the row under the pointer.
        /// </summary>
        private void dataGrid_Call_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }
                // Only a cell hit leads to a row. A header hit leaves temp_option_data cleared.
                if (dep is DataGridCell)
                {
                    while (dep != null && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        int index = FindRowIndex(row);
                        OptionData od = dataGrid_Call.Items[index] as OptionData;
                        if (od != null)
                        {
                            temp_option_data = od;
                        }
                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

        }
        /// <summary>
        /// Combination-grid version of the right-click handler. Items here are read with an as-cast
        /// to OptionData, so temp_option_data is set only when the row item is an OptionData.
        /// </summary>
        private void dataGrid_Com_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridCell)
                {
                    while (dep != null && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        int index = FindRowIndex(row);
                        // An item that is not an OptionData yields null here, and temp_option_data
                        // stays cleared.
                        OptionData od = dataGrid_Com.Items[index] as OptionData;
                        if (od != null)
                        {
                            temp_option_data = od;
                        }
                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

        }
        /// <summary>
        /// Finds the DataGrid that owns the row container, then asks that grid's
        /// ItemContainerGenerator for the row's item index. IndexFromContainer returns -1 when the
        /// row is not a container that generator produced.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }

        /// <summary>
        /// A single left click on a put cell sends ChangeSymbol for the selected row with only
        /// symbol, security name and layout name; no price is set, unlike the double-click path.
        /// </summary>
        private void dataGrid_Put_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                // The target must be a cell and the grid must have a selected row. Header clicks
                // and clicks with no selection send nothing.
                if (dep != null && dep is DataGridCell && dataGrid_Put.SelectedIndex >= 0)
                {
                    OptionData od = dataGrid_Put.SelectedItem as OptionData;
                    if (od != null)
                    {
                        TC.DataObject DO = new TC.DataObject();
                        DO.Symbol = od.Symbol;
                        DO.SecurityName = od.SecurityName;
                        DO.StrParam = this.globalUserControl.m_sMyLayoutName;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ChangeSymbol, DO, "I4_ChangeSymbol");
                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

        }
        /// <summary>
        /// Call-grid twin of the put left-click handler. It sends symbol, name and layout name
        /// only.
        /// </summary>
        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep != null && dep is DataGridCell && dataGrid_Call.SelectedIndex >= 0)
                {
                    OptionData od = dataGrid_Call.SelectedItem as OptionData;
                    if (od != null)
                    {
                        TC.DataObject DO = new TC.DataObject();
                        DO.Symbol = od.Symbol;
                        DO.SecurityName = od.SecurityName;
                        DO.StrParam = this.globalUserControl.m_sMyLayoutName;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ChangeSymbol, DO, "I4_ChangeSymbol");
                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }

        }
        /// <summary>
        /// A left click on a combination cell sends a ChangeSymbol message built from the selected
        /// CombineData row, the current option selector combo boxes, and the call and put rows that
        /// share its index.
        /// </summary>
        private void dataGrid_Com_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep != null && dep is DataGridCell && dataGrid_Com.SelectedIndex >= 0)
                {
                    CombineData cod = dataGrid_Com.SelectedItem as CombineData;
                    // profit stays 0 until it is derived below. It is what ends up as the message
                    // price.
                    decimal profit = 0;
                    if (cod != null)
                    {
                        string callput = "1";
                        string month = "";
                        // securityname joins exchange, product and month with dots. A non-empty
                        // group and group2 are each appended in turn, so selector values A, B, C,
                        // G and H give "A.B.C.G.H".
                        string securityname = globalUserControl.OptionSelectorControl.combobox_exchange.Text + "." + globalUserControl.OptionSelectorControl.combobox_product.Text + "." + globalUserControl.OptionSelectorControl.combobox_month.Text;
                        // month takes the group text when one is chosen and the month combo text
                        // otherwise.
                        if (globalUserControl.OptionSelectorControl.combobox_group.Text != "")
                        {
                            month = globalUserControl.OptionSelectorControl.combobox_group.Text;
                            securityname = securityname + "." + globalUserControl.OptionSelectorControl.combobox_group.Text;
                        }
                        else
                        {
                            month = globalUserControl.OptionSelectorControl.combobox_month.Text;
                        }
                        if (globalUserControl.OptionSelectorControl.combobox_group2.Text != "")
                        {
                            securityname = securityname + "." + globalUserControl.OptionSelectorControl.combobox_group2.Text;
                        }

                        // profit is the call row's TradingPrice minus the put row's, with an empty
                        // price counted as 0, then made non-negative. For example, "3.5" and "1.2"
                        // give 2.3, and "" and "1.2" give -1.2, which becomes 1.2. This needs the
                        // call and put grids to be on the same row, which the selection handlers
                        // below maintain.
                        profit = (((dataGrid_Call.SelectedItem as OptionData).TradingPrice == "" ? 0 : decimal.Parse((dataGrid_Call.SelectedItem as OptionData).TradingPrice)) -
                            ((dataGrid_Put.SelectedItem as OptionData).TradingPrice == "" ? 0 : decimal.Parse((dataGrid_Put.SelectedItem as OptionData).TradingPrice)));
                        profit = profit < 0 ? profit * -1 : profit;

                        // The side is chosen by comparing the clicked column's header with
                        // localized resource strings. Headers matching k0253 or k0254 give side
                        // "1", and headers matching k0255 or k0256 give side "2". Any other column
                        // returns here without sending a message.
                        if (dataGrid_Com.CurrentColumn.Header.ToString() == I4Framework.Func.GetResource("RenteTo.k0253", "損益(買進)").ToString() ||
                            dataGrid_Com.CurrentColumn.Header.ToString() == I4Framework.Func.GetResource("RenteTo.k0254", "買進").ToString())
                        {
                            callput = "1";
                        }
                        else if (dataGrid_Com.CurrentColumn.Header.ToString() == I4Framework.Func.GetResource("RenteTo.k0255", "賣出").ToString() ||
                                dataGrid_Com.CurrentColumn.Header.ToString() == I4Framework.Func.GetResource("RenteTo.k0256", "損益(賣出)").ToString())
                        {
                            callput = "2";
                        }
                        else
                        {
                            return;
                        }
                        // SecurityType is fixed at "100" and CallPut at "1". StrikePrice comes
                        // from the combination row, and Price is the absolute call-minus-put
                        // difference.
                        TC.DataObject DO = new TC.DataObject();
                        DO.Symbol = cod.Symbol;
                        DO.SecurityType = "100";
                        DO.SecurityName = securityname;
                        DO.Month = month;
                        DO.StrikePrice = cod.StrikePrice.ToString();
                        DO.Side = callput;
                        DO.CallPut = "1";
                        DO.Price = profit.ToString();
                        DO.StrParam = this.globalUserControl.m_sMyLayoutName;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ChangeSymbol, DO, "I4_ChangeSymbol");

                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// A double-click on the call/put border opens the column setting window. ClickCount tells
        /// it apart from the single clicks that also arrive here.
        /// </summary>
        private void border_CallPut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    ShowSettingWindow();
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// When the user moves a put column, SetColumnOrderFromPut copies the new order to the
        /// other grids. All three reorder handlers are detached around the call, so the
        /// DisplayIndex changes it makes do not fire them and start another round of copying.
        /// Removing a freshly created delegate works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        private void dataGrid_Put_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                dataGrid_Com.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);
                SetColumnOrderFromPut();
                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                dataGrid_Com.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Call-grid version of the column-order sync. It detaches the three handlers, runs
        /// SetColumnOrderFromCall, then reattaches them.
        /// </summary>
        private void dataGrid_Call_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                dataGrid_Com.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);
                SetColumnOrderFromCall();
                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                dataGrid_Com.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Combination-grid version of the column-order sync. It detaches the three handlers, runs
        /// SetColumnOrderFromCom, then reattaches them.
        /// </summary>
        private void dataGrid_Com_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                dataGrid_Com.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);
                SetColumnOrderFromCom();
                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                dataGrid_Com.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Com_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Copies the put grid's selected index to the price, call and combination grids, so every
        /// grid shows the same row. All four selection handlers are detached while the indexes are
        /// set and reattached after, so these assignments do not run the other handlers in turn.
        /// </summary>
        private void dataGrid_Put_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                dataGrid_Com.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Com_SelectedCellsChanged);

                int index = dataGrid_Put.SelectedIndex;
                // A cleared selection (-1) is not copied, so the other grids keep their current
                // row.
                if (index >= 0)
                {
                    dataGrid_Price.SelectedIndex = index;
                    dataGrid_Call.SelectedIndex = index;
                    dataGrid_Com.SelectedIndex = index;
                }
                dataGrid_Price.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                dataGrid_Com.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Com_SelectedCellsChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Call-grid version of the selection sync. It detaches all four handlers, copies a
        /// non-negative index to the other three grids, then reattaches them.
        /// </summary>
        private void dataGrid_Call_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                dataGrid_Com.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Com_SelectedCellsChanged);

                int index = dataGrid_Call.SelectedIndex;
                if (index >= 0)
                {
                    dataGrid_Price.SelectedIndex = index;
                    dataGrid_Put.SelectedIndex = index;
                    dataGrid_Com.SelectedIndex = index;
                }

                dataGrid_Price.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                dataGrid_Com.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Com_SelectedCellsChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Combination-grid version of the selection sync. Keeping its index equal to the call and
        /// put grids is what lets the combination click handler read matching rows.
        /// </summary>
        private void dataGrid_Com_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                dataGrid_Com.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Com_SelectedCellsChanged);

                int index = dataGrid_Com.SelectedIndex;
                if (index >= 0)
                {
                    dataGrid_Price.SelectedIndex = index;
                    dataGrid_Call.SelectedIndex = index;
                    dataGrid_Put.SelectedIndex = index;
                }

                dataGrid_Price.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                dataGrid_Com.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Com_SelectedCellsChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Price-grid selection is copied to the other three grids without detaching any handlers.
        /// Setting their indexes can therefore run their own selection handlers, which copy the
        /// same index onward with handlers detached.
        /// </summary>
        private void dataGrid_Price_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                int index = dataGrid_Price.SelectedIndex;
                if (index >= 0)
                {
                    dataGrid_Com.SelectedIndex = index;
                    dataGrid_Call.SelectedIndex = index;
                    dataGrid_Put.SelectedIndex = index;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column setting window modally. The window is created on first use with this
        /// control and globalUserControl, kept in setting_win, and shown again on later calls;
        /// ShowDialog returns only when it closes.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                if (this.setting_win == null)
                {
                    this.setting_win = new ColumnSettingWindow(this, this.globalUserControl);
                }
                this.setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
    }
}
