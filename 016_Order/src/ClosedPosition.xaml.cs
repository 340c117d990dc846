/*
 * Shows a closed-position summary grid over a sorted, filtered view of a shared collection, and
 * keeps its column layout between sessions. Clicking a row either expands it inline with the
 * matching detail records or sends the row to a separate detail window. The control reacts to
 * framework messages whose group names it registers in the constructor, including refresh, filter
 * change, reload results, view detach/reattach and button enabling. The reload button sends a
 * request and starts a 10-second one-shot timer. A reload-OK message, a failure message or the
 * timeout then ends the wait. Column visibility, order and frozen count are read on first load and
 * written back whenever they change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using I4Framework;
using I4Framework.Utilities;
using Order;

namespace Order
{
    /// <summary>
    /// ClosedPosition.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPosition : UserControl
    {
        /// <summary>
        /// View over Common.closedPositionSummary, sorted by AccountName then Symbol and filtered
        /// by SetFilter. It is kept in a field so the CreateView message can reattach the same
        /// view, with its sort and filter, after DeleteView detached it.
        /// </summary>
        private ListCollectionView view = null;
        /// <summary>
        /// Loaded can be raised more than once, so the one-time setup in ClosedPosition_Loaded is
        /// guarded by this flag.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Suffix for the show-detail message group, used when ToggleButtons.groupID is empty. It
        /// is set to the host window's hash code the first time the detail image is clicked.
        /// </summary>
        public string winID = "";
        public ClosedPositionDetailWindow detail_win = null;
        /// <summary>
        /// 0 makes a cell click toggle the row's inline details. Any other value sends the row to a
        /// detail window instead. Image_MouseLeftButtonDown switches it to 1.
        /// </summary>
        public int showDetailType = 0;
        /// <summary>
        /// One-shot reload timer. It is disposed and set to null by the timeout itself and by every
        /// reload-result message, so at most one is pending at a time.
        /// </summary>
        System.Threading.Timer reloadTimer = null;
        /// <summary>
        /// Row under the pointer when the left button went down. It is captured in the preview
        /// handler so the mouse-up handler toggles that row's details.
        /// </summary>
        DataGridRow rowobj = null;
        /// <summary>
        /// Display index of the column last right-clicked. The freeze menu item freezes every
        /// column up to and including it, and the default -1 yields a frozen count of 0.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Text of the form "brokerID-account" taken from a not-supported message. It is placed in
        /// front of the failure dialog text.
        /// </summary>
        private string query_fail_broker_acc = "";
        public ClosedPosition()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ClosedPosition_Loaded);
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

            // The stored count defaults to "0". int.Parse throws on non-numeric text, which would
            // end the constructor at this point.
            int groupFreezeIndex = int.Parse(Func.GetAppCommonProperty("OrderManager_ClosedPositionFrozenColumn", "0").ToString());
            myDataGrid.FrozenColumnCount = groupFreezeIndex;
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(myDataGrid_PreviewMouseLeftButtonDown);
            myDataGrid.SelectedCellsChanged += myDataGrid_SelectedCellsChanged;

            btn_reload.Click += new RoutedEventHandler(btn_reload_Click);

            view = new ListCollectionView(Common.closedPositionSummary);
            // DeferRefresh makes both sort descriptions take effect in a single refresh when the
            // block ends, instead of one refresh per added description.
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Add(new SortDescription("AccountName", ListSortDirection.Ascending));
                view.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
            }
            myDataGrid.ItemsSource = view;

            // These group names are exactly the ones OnFrameworkMessageEx compares against.
            Func.RegisterMessage(this, "OrderManager_RefreshClosedPositionData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_ClosedPositionData_DeleteView", false);
            Func.RegisterMessage(this, "OrderManager_ClosedPositionData_CreateView", false);
            Func.RegisterMessage(this, "OrderManager_ShowLoadingClosedPosition", false);
            Func.RegisterMessage(this, "OrderManager_ClosedPositionReloadOK", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryClosedPositionFailMsgWindow", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow", false);

            // Text and template columns whose header is null, empty or "NULLCOL" are hidden. Other
            // column types are left as they are. RestoreColumnSetting repeats this rule so stored
            // settings cannot reveal these columns.
            foreach (var col in myDataGrid.Columns)
            {
                var col2 = col as DataGridTextColumn;

                if (col2 != null)
                {
                    if (col2.Header == null) { col2.Visibility = Visibility.Collapsed; continue; }
                    if (col2.Header.ToString() == "" || col2.Header.ToString() == "NULLCOL") { col2.Visibility = Visibility.Collapsed; continue; }
                }

                DataGridTemplateColumn col3 = col as DataGridTemplateColumn;
                if (col3 != null)
                {
                    if (col3.Header == null) { col3.Visibility = Visibility.Collapsed; continue; }
                    if (col3.Header.ToString() == "" || col3.Header.ToString() == "NULLCOL") { col3.Visibility = Visibility.Collapsed; continue; }
                }
            }

            // In the dark theme the loading overlay takes the MainPageBG brush. The as-cast gives
            // null if that resource is not a SolidColorBrush.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG", null) as System.Windows.Media.SolidColorBrush;
            }
        }

        /// <summary>
        /// Sends the reload request, disables the button and shows the "Reloading..." text. The
        /// button comes back when a ReloadOK message arrives, when a failure dialog closes, or
        /// after the timeout dialog closes.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, Define.MessageType.Normal, msgData: "", msgGroup: "ReloadClosedPositionData");
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();
                // Due time 10000 ms with period 0 means the callback fires once. The null check
                // keeps repeated clicks from starting a second timer while one is pending.
                if (reloadTimer == null) reloadTimer = new System.Threading.Timer(ReloadTimeOut, null, 10000, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callbacks run on a thread-pool thread, not the UI thread, so the dialog is shown
        /// through ShowQueryFaileMessageWindow, which posts to the dispatcher. The timer is
        /// disposed first so a later click can start a new one.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }                
                // Empties the shared list of in-progress closed-position queries before the
                // timeout dialog is shown.
                ToggleButtons.list_doingQueryClosedPosition.Clear();
                Func.SystemLogger(Define.LogStatus.Info, this, "重新查詢平倉明細超過 10000 ms -> 顯示查詢逾時");
                ShowQueryFaileMessageWindow(11);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Posts to the dispatcher because it is called from the timer thread as well as from
        /// message handlers. It shows a modal DialogWindow of the given type, owned by the main
        /// window. After the dialog closes, it restores the reload button and hides the loading
        /// overlay.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new ThreadStart(() =>
            {
                try
                {
                    DialogWindow window = new DialogWindow(msg_type, true, "", "");
                    window.Owner = System.Windows.Application.Current.MainWindow;

                    // The account prefix is split at the first '-'. For example, "12-A-B" gives
                    // broker "12" and account "A-B", and if "12" maps to name N the text becomes
                    // "N-A-B " followed by the dialog text. IndexOf > 0 rejects a leading dash, so
                    // "-AB", or text with no dash, is prefixed unchanged.
                    if (query_fail_broker_acc != "")
                    {
                        string broker_id = "";
                        string account = "";
                        if (query_fail_broker_acc.IndexOf('-') > 0)
                        {
                            int split_index = query_fail_broker_acc.IndexOf('-');
                            broker_id = query_fail_broker_acc.Substring(0, split_index);
                            account = query_fail_broker_acc.Substring(split_index + 1);
                            if (Common.dict_broker_id_name.ContainsKey(broker_id))
                            {
                                broker_id = Common.dict_broker_id_name[broker_id];
                                window.text1.Text = broker_id + "-" + account + " " + window.text1.Text;
                            }
                            else
                            {
                                window.text1.Text = query_fail_broker_acc + " " + window.text1.Text;
                            }
                        }
                        else
                        {
                            window.text1.Text = query_fail_broker_acc + " " + window.text1.Text;
                        }
                    }

                    // ShowDialog blocks until the user closes the dialog, so the button and
                    // overlay stay in their loading state until then.
                    window.ShowDialog();

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #region myDataGrid
        /// <summary>
        /// Every selection change sends the ClearClosedPositionDetail action, so a listening detail
        /// view drops what it showed for the previous row.
        /// </summary>
        private void myDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.Action, msgData: null, msgGroup: "OrderManager_ClearClosedPositionDetail");
        }

        /// <summary>
        /// The mouse-up handler reads this row and does nothing when it is null.
        /// </summary>
        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// A click on neither, or on a header, clears the selection. A click on a cell with a
        /// selected ClosedPositionData toggles the inline details or forwards the row, depending on
        /// showDetailType.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while (dep != null && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    dep = VisualTreeHelper.GetParent(dep);

                // Clicks outside any cell or header, such as on empty grid space, end with nothing
                // selected.
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }


                if (dep is DataGridCell)
                {
                    ClosedPositionData data = myDataGrid.SelectedItem as ClosedPositionData;

                    if (data != null)
                    {
                        if (rowobj == null) return;
                        
                        if (showDetailType == 0)
                        {
                            // A second click on an expanded row collapses it without touching its
                            // DetailData.
                            if (rowobj.DetailsVisibility == Visibility.Visible)
                            {
                                rowobj.DetailsVisibility = Visibility.Collapsed;
                            }
                            else
                            {
                                rowobj.DetailsVisibility = Visibility.Visible;
                                // DetailData is cleared before it is refilled, so expanding the
                                // same row again does not add the records twice.
                                data.DetailData.Clear();
                                // A background thread scans the detail records for entries with
                                // the same BrokerID, Account and Symbol as the summary row. Each
                                // match is posted to the dispatcher at ContextIdle, so DetailData
                                // is only changed on the UI thread.
                                new System.Threading.Thread(() =>
                                {
                                    try
                                    {
                                        // ToList iterates a copy of the shared collection rather
                                        // than the collection itself.
                                        foreach (var data_detail in Common.closedPositionDatas.ToList())
                                        {
                                            if (data_detail.BrokerID == data.BrokerID && data_detail.Account == data.Account && data_detail.Symbol == data.Symbol)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                                new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        data.DetailData.Add(data_detail);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }).Start();

                                // ContextIdle runs after higher-priority dispatcher work such as
                                // layout, so the details content exists by then. GetDataGrid
                                // returns the first DataGrid found below myDataGrid, and that grid
                                // gets the detail context menu.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    var dataGrid = GetDataGrid(this.myDataGrid);
                                    if (dataGrid != null) dataGrid.ContextMenu = CreateDetailContentMenu();
                                }));
                            }
                        }
                        else
                        {
                            // The message group is suffixed with the group ID if one is set,
                            // otherwise with winID. When both are empty, nothing is sent.
                            if (ToggleButtons.groupID != "")
                                Func.SendMessage(this, Define.MessageType.Action, data, msgGroup: "OrderManager_ShowClosedPositionDetail" + ToggleButtons.groupID);
                            else if(winID != "") 
                                Func.SendMessage(this, Define.MessageType.Action, data, msgGroup: "OrderManager_ShowClosedPositionDetail" + winID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Records the display index of the column right-clicked, through either its header or one
        /// of its cells, so the Freeze menu item knows how far to freeze.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while (dep != null && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    dep = VisualTreeHelper.GetParent(dep);

                if (dep == null) return;

                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    var currentColumnHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    frozenColumnIndex = currentColumnHeader.DisplayIndex;
                    return;
                }
                else if (dep is DataGridCell)
                {
                    var currentCell = dep as DataGridCell;
                    frozenColumnIndex = currentCell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Any column reorder is saved right away. ClosedPosition_Loaded unhooks this handler while
        /// it restores the saved order, so the restore does not save a half-applied order.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }
        #endregion
        #region 物件事件...
        /// <summary>
        /// On the first load only, this applies the stored symbol filter, applies column visibility
        /// from Tag, attaches the context menu and restores the saved column layout. Every load,
        /// including the first, refreshes the view.
        /// </summary>
        private void ClosedPosition_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    string setting = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();

                    if (setting == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        // The comma list is not trimmed, so "A, B" keeps the leading space on "
                        // B".
                        var list_symbol = setting.Split(',').ToList();
                        SetFilter(list_symbol);
                    }

                    try
                    {
                        // Tag is a comma list of column positions. For example, "0,2" shows
                        // columns 0 and 2 and hides the rest. The match is by exact string, so
                        // "02" does not select column 2. RestoreColumnSetting runs afterwards and
                        // can override this for text columns.
                        if (this.Tag != null)
                        {
                            var strTag = this.Tag.ToString();
                            var arrTag = strTag.Split(',');
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                if (arrTag.Contains(i.ToString()))
                                    myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                else
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                            }
                        }


                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
                        // The handler is removed before the restore and added back after it.
                        // Without this, each DisplayIndex assignment would save the layout while
                        // it is only partly restored.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }


                }

                if (view != null) view.Refresh();


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Posts the filter assignment to the dispatcher, and assigning Filter refreshes the view.
        /// The predicate reads ToggleButtons.groupID and productType each time it runs, so later
        /// changes to them apply on the next refresh. The symbol list is fixed when the filter is
        /// built.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new ThreadStart(delegate ()
                {
                    try
                    {
                        view.Filter = new Predicate<object>((item) =>
                        {
                            var p = item as ClosedPositionData;
                            if (p != null)
                            {
                                // A row is hidden unless the current group has an entry and that
                                // entry contains the row's "BrokerID-Account" key.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(p.BrokerID + "-" + p.Account))
                                    {
                                        // productType 0 shows every account-matched row. 1 shows
                                        // symbols containing "TC.S." and 2 shows those containing
                                        // "TC.F.". Values outside 0–4 fall through and hide the
                                        // row.
                                        if (ToggleButtons.productType == 0)
                                        {
                                            return true;
                                        }
                                        else if (ToggleButtons.productType == 1 && p.Symbol.Contains("TC.S."))
                                        {
                                            return true;
                                        }
                                        else if (ToggleButtons.productType == 2 && p.Symbol.Contains("TC.F."))
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            // With no symbol list, only productType 3 shows
                                            // anything: symbols containing "TC.O." or "TC.F.".
                                            // Type 4 shows nothing.
                                            if (list_symbol == null || list_symbol.Count == 0)
                                            {
                                                if (ToggleButtons.productType == 3 && (p.Symbol.Contains("TC.O.") || p.Symbol.Contains("TC.F.")))
                                                {
                                                    return true;
                                                }
                                            }
                                            else
                                            {
                                                // The symbol's first four and first three
                                                // dot-separated parts are matched against the list.
                                                // For example, "TC.F.A.B.C" gives "TC.F.A.B" and
                                                // "TC.F.A". A symbol with fewer than four parts is
                                                // hidden.
                                                var arr = p.Symbol.Split('.');
                                                if (arr.Length >= 4)
                                                {
                                                    string symbol1 = string.Format("{0}.{1}.{2}.{3}", arr[0], arr[1], arr[2], arr[3]);
                                                    string symbol2 = string.Format("{0}.{1}.{2}", arr[0], arr[1], arr[2]);

                                                    // Type 3 keeps every symbol containing "TC.O." plus
                                                    // listed symbols. Type 4 keeps only listed symbols.
                                                    if (ToggleButtons.productType == 3)
                                                    {
                                                        if ((p.Symbol.Contains("TC.O.") || list_symbol.Contains(symbol1)) || list_symbol.Contains(symbol2))
                                                        {
                                                            return true;
                                                        }
                                                    }
                                                    else if (ToggleButtons.productType == 4)
                                                    {
                                                        if (list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))
                                                        {
                                                            return true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// The menu has Freeze (Tag 1), CSV export (Tag 3), a separator, then Column Setting (Tag
        /// 2), and subitem_Click switches on the Tag. Freeze must stay at index 0 because
        /// myDataGrid_ContextMenuOpening rewrites Items[0].
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu result = new ContextMenu();

            try
            {
                MenuItem subitem;


                subitem = new MenuItem();
                subitem.Header = Func.GetResource("TradeReport.k60", "").ToString(); //固定欄位
                subitem.Tag = 1;
                subitem.FontSize = 14;
                subitem.Click += new RoutedEventHandler(subitem_Click);
                System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                icon.Height = 18;
                icon.Width = 18;
                subitem.Icon = icon;
                result.Items.Add(subitem);


                subitem = new MenuItem();
                subitem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString(); //匯出為CSV
                subitem.Tag = 3;
                subitem.FontSize = 14;
                subitem.Click += new RoutedEventHandler(subitem_Click);
                icon = new System.Windows.Controls.Image();
                icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                icon.Height = 18;
                icon.Width = 18;
                subitem.Icon = icon;
                result.Items.Add(subitem);

                result.Items.Add(new Separator());


                subitem = new MenuItem();
                subitem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                subitem.Tag = 2;
                subitem.FontSize = 14;
                subitem.Click += new RoutedEventHandler(subitem_Click);
                icon = new System.Windows.Controls.Image();
                icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                icon.Height = 18;
                icon.Width = 18;
                subitem.Icon = icon;
                result.Items.Add(subitem);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }
        /// <summary>
        /// Parses the Tag of the clicked menu item to choose the action.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                switch (int.Parse(item.Tag.ToString()))
                {
                    case 1: //固定欄位
                        // Acts as a toggle. If columns are already frozen, the index is reset so
                        // the count becomes 0. Otherwise columns 0 through the right-clicked
                        // display index are frozen, so a right-click on display index 2 freezes 3
                        // columns. The new count is stored and broadcast.
                        if (myDataGrid.FrozenColumnCount > 0) frozenColumnIndex = -1;
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("OrderManager_ClosedPositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false, null);
                        Func.SendMessage(this, Define.MessageType.Action, msgData: myDataGrid.FrozenColumnCount, msgGroup: "OrderManager_ClosedPositionFrozenColumn");
                        break;
                    case 2: //欄位設定
                        // Converts the mouse position to screen coordinates so the settings window
                        // opens near the menu item.
                        var wpfPoint = Mouse.GetPosition(item);
                        var screenPoint = item.PointToScreen(wpfPoint);
                        ShowSettingWindow(screenPoint);
                        break;
                    case 3: //匯出CSV
                        Common.ExportCsv(myDataGrid, Func.GetResource("OrderManagerPage.k10", "Closed Positions").ToString(), 3);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Detail DataGird
        /// <summary>
        /// Builds the context menu for the grid inside expanded row details. Its single export item
        /// is handled by Detail_ManuItem_Click, which does not read the Tag.
        /// </summary>
        public ContextMenu CreateDetailContentMenu()
        {
            ContextMenu result = new ContextMenu();

            try
            {
                MenuItem subitem;

                subitem = new MenuItem();
                subitem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString(); //匯出為CSV
                subitem.Tag = 3;
                subitem.FontSize = 14;
                subitem.Click += new RoutedEventHandler(Detail_ManuItem_Click);
                System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                icon.Height = 18;
                icon.Width = 18;
                subitem.Icon = icon;
                result.Items.Add(subitem);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Exports the first nested grid under myDataGrid. When no row is expanded and no nested
        /// grid exists, only an info line is logged.
        /// </summary>
        private void Detail_ManuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Detail_DataGrid = GetDataGrid(this.myDataGrid);
                if (Detail_DataGrid != null)
                {
                    Common.ExportCsv(Detail_DataGrid, Func.GetResource("OrderManagerPage.k101", "Closed Positions Detail").ToString(), 5);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Info, this, "Detail_DataGrid = null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search over visual children that returns the first DataGrid below dep, not
        /// dep itself. It returns null if there is none.
        /// </summary>
        private static DataGrid GetDataGrid(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject ele = VisualTreeHelper.GetChild(dep, i);
                if (ele != null && ele is DataGrid)
                    return ele as DataGrid;
                DataGrid grid = GetDataGrid(ele);
                if (grid != null)
                    return grid;
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Places the settings window 100 above and 70 to the left of the given screen point and
        /// shows it modally, passing this control to it.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                var win = new ColumnSettingWindow(this);
                win.Top = point.Y - 100;
                win.Left = point.X - 70;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Before the menu opens, the first item's label and icon are rewritten to match the
        /// current state: "Release Column" with an unlock icon while columns are frozen, and
        /// "Freeze Column" with a lock icon otherwise.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                var dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        var subItem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        subItem.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString(); //解鎖
                        System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                        icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        icon.Height = 18;
                        icon.Width = 18;
                        subItem.Icon = icon;
                    }
                    else
                    {
                        var subItem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        subItem.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString(); //固定欄位
                        System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                        icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        icon.Height = 18;
                        icon.Width = 18;
                        subItem.Icon = icon;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Copies the check states in ColumnSettingWindow.colDatas onto text columns whose header
        /// text equals an entry name, stopping at the first match. A column with an empty header
        /// takes the entry named by resource Quote.k19. Template columns are not changed. The
        /// result is then saved.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var col in myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        foreach (var colSet in ColumnSettingWindow.colDatas)
                        {
                            if (column.Header.ToString() == colSet.Name)
                            {
                                column.Visibility = colSet.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (column.Header.ToString() == "" && colSet.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                column.Visibility = colSet.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Stores visibility (1/0) and DisplayIndex of text and template columns in collection
        /// order, as two comma lists. For example, three columns with the second hidden and moved
        /// to the front give "1,0,1" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                var collVisible = new List<int>();
                var collIndex = new List<int>();
                foreach (var col in myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null)
                    {
                        collVisible.Add(column.Visibility == Visibility.Visible ? 1 : 0);
                        collIndex.Add(column.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn column2 = col as DataGridTemplateColumn;
                        if (column2 != null)
                        {
                            collVisible.Add(column2.Visibility == Visibility.Visible ? 1 : 0);
                            collIndex.Add(column2.DisplayIndex);
                        }
                    }
                }
                Func.SetAppCommonProperty("OrderManager_ClosedPositionColumnVisible", string.Join(",", collVisible.ToArray()), false, null);
                Func.SetAppCommonProperty("OrderManager_ClosedPositionColumnIndex", string.Join(",", collIndex.ToArray()), false, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reapplies the stored visibility and order. Visibility is applied only to text columns,
        /// by collection position. Afterwards, headerless and "NULLCOL" columns are hidden again
        /// whatever was stored.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                var settingsVisible = Func.GetAppCommonProperty("OrderManager_ClosedPositionColumnVisible", "").ToString();
                var settingsIndex = Func.GetAppCommonProperty("OrderManager_ClosedPositionColumnIndex", "").ToString();

                if (settingsVisible != "")
                {
                    var arrVisible = settingsVisible.Split(',');
                    var listVisible = new List<string>(arrVisible);

                    // If fewer entries are stored than there are columns, the extra columns are
                    // hidden and their indexes are appended. For example, 5 stored entries and 7
                    // columns add two "0" entries and ",5,6".
                    if (listVisible.Count < myDataGrid.Columns.Count)
                    {
                        for (int k = 1; k <= myDataGrid.Columns.Count - arrVisible.Length; k++)
                        {
                            listVisible.Add("0");
                            settingsIndex = settingsIndex + "," + (arrVisible.Length - 1 + k).ToString();
                        }
                    }

                    foreach (var col in myDataGrid.Columns)
                    {
                        var column = col as DataGridTextColumn;
                        if (column != null)
                        {
                            int index = myDataGrid.Columns.IndexOf(column);
                            if(listVisible.Count > index)
                            {
                                if (listVisible[index] == "0")
                                {
                                    column.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    column.Visibility = Visibility.Visible;
                                }
                            }                            
                        }
                    }
                }

                if (settingsIndex != "")
                {
                    var arrIndex = settingsIndex.Split(',');
                    var arrIndexInt = new int[arrIndex.Length];
                    // Inverts the stored list so that arrIndexInt[displayIndex] = columnIndex. A
                    // value that is not numeric or falls outside the list length throws, and the
                    // outer catch logs it, which skips the rest of the restore.
                    for (int j = 0; j < arrIndex.Length; j++)
                        arrIndexInt[int.Parse(arrIndex[j])] = j;

                    // Assigns display positions in ascending order. For example, stored "2,0,1"
                    // gives [1,2,0], so column 1 goes to position 0, column 2 to position 1 and
                    // column 0 to position 2. Column indexes beyond the current column count are
                    // skipped.
                    for (int i = 0; i < arrIndexInt.Length; i++)
                    {
                        if (myDataGrid.Columns.Count > arrIndexInt[i])
                            myDataGrid.Columns[arrIndexInt[i]].DisplayIndex = i;
                    }
                }


                foreach (var col in myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null && (column.Header == null || column.Header.ToString() == "" || column.Header.ToString() == "NULLCOL"))
                    {
                        column.Visibility = Visibility.Collapsed;
                    }

                    var column2 = col as DataGridTemplateColumn;
                    // Template column headers are trimmed of spaces before being compared with
                    // "NULLCOL".
                    if (column2 != null && (column2.Header == null || column2.Header.ToString() == "" || column2.Header.ToString().Trim(' ') == "NULLCOL"))
                    {
                        column2.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles registered framework messages by comparing the group name. A null Group or null
        /// MsgData throws where it is dereferenced, and the catch logs it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // MsgData is "type,brokerID-account", for example "5,12-ABC", or a bare type
                // number. Only the first two parts are used. A non-numeric type shows no dialog,
                // and the pending timer is stopped either way.
                if (Group.ToString() == "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow")
                {
                    query_fail_broker_acc = "";
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    string[] m = MsgData.ToString().Split(',');
                    int msg_type = 0;
                    if(m.Length > 1)
                    {
                        query_fail_broker_acc = m[1];
                        if (int.TryParse(m[0], out msg_type)) ShowQueryFaileMessageWindow(msg_type);
                    }
                    else
                    {
                        if (int.TryParse(MsgData.ToString(), out msg_type)) ShowQueryFaileMessageWindow(msg_type);
                    }
                        
                }
                else if (Group.ToString() == "OrderManager_ShowQueryClosedPositionFailMsgWindow")
                {
                    // Stops the pending timeout so only this failure dialog appears, then shows
                    // the dialog for the numeric type.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    int msg_type = 0;
                    if (int.TryParse(MsgData.ToString(), out msg_type)) ShowQueryFaileMessageWindow(msg_type);                    
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingClosedPosition")
                {
                    // Shows the loading overlay with an animated GIF loaded from the application's
                    // dictionary folder through a siteoforigin pack URI.
                    border_loading.Visibility = Visibility.Visible;
                    string AppDictionariesRPath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + "Images/loading.gif";
                }
                else if (Group.ToString() == "OrderManager_ClosedPositionReloadOK")
                {
                    // Disposing the timer keeps the timeout dialog from appearing after a reload
                    // has already succeeded.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_ClosedPositionData_DeleteView")
                {
                    // Detaches the grid from the view. CreateView reattaches the same view only
                    // when the grid is currently detached.
                    myDataGrid.ItemsSource = null;
                }
                else if (Group.ToString() == "OrderManager_ClosedPositionData_CreateView")
                {
                    if (myDataGrid.ItemsSource == null)
                    {
                        myDataGrid.ItemsSource = view;
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshClosedPositionData" || Group.ToString() == "OrderManager_RefreshData")
                {
                    // When this control belongs to a group, only a message whose data equals that
                    // group ID refreshes it, and empty data is ignored. Without a group, every
                    // refresh message refreshes it.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "") return;
                        string groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID) return;
                    }

                    if (view != null) view.Refresh();
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // Uses the same parsing as ClosedPosition_Loaded: empty text clears the symbol
                    // list, and anything else is split on commas.
                    var setting = MsgData.ToString();

                    if (setting == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        var list_symbol = setting.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // Only the reload button follows the trade-button enable and disable messages.
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_reload.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the detail window, or reuses it, owned by the host window. It sets winID from the
        /// host window if unset and switches showDetailType to 1, so later cell clicks send rows to
        /// the window instead of expanding them. It collapses the current row's details, and
        /// Handled stops the press from routing further.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ClosedPositionData data = myDataGrid.SelectedItem as ClosedPositionData;
                if (data != null)
                {
                    if (detail_win == null)
                    {
                        detail_win = new ClosedPositionDetailWindow();
                        detail_win.Owner = Window.GetWindow(this);
                    }
                    if (winID == "") winID = Window.GetWindow(this).GetHashCode().ToString();
                    detail_win.parent = this;
                    showDetailType = 1;
                    detail_win.Show();
                    rowobj.DetailsVisibility = Visibility.Collapsed;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }            
        }
    }
}
