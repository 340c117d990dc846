/*
 * Shows margin rows from the shared Common.marginData collection in a DataGrid, through a
 * ListCollectionView sorted by ShowAccount and filtered by a predicate that SetFilter installs.
 * Framework messages registered in the constructor arrive in OnFrameworkMessageEx, which refreshes
 * the view, toggles buttons, shows the loading overlay or opens failure dialogs; a reload click
 * starts a one-shot timeout that either that message path or the timer callback ends. A popup
 * filter edits committed account and currency lists directly, keeps temp copies for Cancel, and
 * applies on OK by refreshing the view. Column visibility, display order and frozen count are
 * saved to app common properties as comma-separated strings and restored on Loaded. Clicking a
 * base-currency row expands a detail list of the same account's other-currency margin entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using I4Framework.Utilities;
using System.Windows.Interop;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using CommonControl;
using System.Threading;
using System.Drawing.Imaging;

namespace Order
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Points at the most recently constructed instance; the constructor and
        /// RestoreColumnSetting reach the grid through it, so they act on this instance only while
        /// it is the latest one created.
        /// </summary>
        public static UserControl1 self = null;
        /// <summary>
        /// Wraps Common.marginData without copying it; rows appear unfiltered until
        /// UserControl_Loaded calls SetFilter, and every later Refresh re-runs both the sort and
        /// the predicate.
        /// </summary>
        ListCollectionView view = null;
        /// <summary>
        /// One-shot reload timeout. Non-null means a reload is pending; ReloadTimeOut or the
        /// OrderManager_MarginReloadOK message disposes it and sets it back to null, whichever
        /// comes first.
        /// </summary>
        Timer reloadTimer = null;
        /// <summary>
        /// Set as the grid's DataContext in the constructor; nothing else in this class reads it.
        /// </summary>
        ColumnHeaderToolTipData dolumnHeaderToolTipData = null;
        /// <summary>
        /// Read once in the constructor; the value "1" hides the settlement button for the life of
        /// the control.
        /// </summary>
        private String OrderManager_Jalrelor = "0";
        /// <summary>
        /// Row under the pointer when the left button went down. PreviewMouseLeftButtonDown fills
        /// it before MouseLeftButtonUp reads it, and it stays null when the press lands outside any
        /// row.
        /// </summary>
        DataGridRow rowobj = null;
        /// <summary>
        /// Display index of the column last right-clicked, or -1. Freezing sets FrozenColumnCount
        /// to this value plus one, so a right-click on display index 2 freezes three columns.
        /// </summary>
        int frozenColumnIndex = -1;

        /// <summary>
        /// Committed account filter, holding "BrokerID-Account" keys. The predicate reads it live;
        /// an empty list places no account restriction.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Snapshot of the account filter taken when the popup opens, so Cancel can restore it; OK
        /// empties it.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Committed currency filter, matched against CurrencyToClient; an empty list places no
        /// currency restriction.
        /// </summary>
        private List<string> list_filter_currency = new List<string>();
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// Either "account" or "currency", set by the last filter icon clicked; it chooses which
        /// list the popup checkboxes, OK, select-all and Cancel act on.
        /// </summary>
        private string filter_type = "";

        public UserControl1()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so code that reaches the grid through self sees
            // the named elements already created.
            self = this;

            OrderManager_Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
            if (OrderManager_Jalrelor == "1") btn_settlement.Visibility = Visibility.Hidden;

            dolumnHeaderToolTipData = new ColumnHeaderToolTipData();
            myDataGrid.DataContext = dolumnHeaderToolTipData;

            btn_reload.Click += btn_reload_Click;
            btn_clearFilter.Click += btn_clearFilter_Click;
            btn_dump.Click += btn_dump_Click;
            btn_settlement.Click += btn_settlement_Click;

            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged; //欄位拖曳
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;             //滑鼠右鍵點擊
            // Restores the count item_Click saved; the default "0" freezes nothing. int.Parse
            // throws on a non-numeric stored value, and the constructor has no try block around
            // it.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_MarginFrozenColumn", "0").ToString());

            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            // The preview handler tunnels and runs before the bubbling up handler, which is what
            // lets MouseLeftButtonUp use rowobj.
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;

            // Built over the shared collection itself, so rows other code adds to
            // Common.marginData show here once the view refreshes.
            view = new ListCollectionView(Common.marginData);
            view.SortDescriptions.Add(new SortDescription("ShowAccount", ListSortDirection.Ascending));
            myDataGrid.ItemsSource = view;

            // Each group name registered here is matched by exact string in OnFrameworkMessageEx;
            // a group missing from this list never reaches that method.
            Func.RegisterMessage(this, "OrderManager_SetAccountFilter", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshMarginData", false);
            Func.RegisterMessage(this, "OrderManager_MarginReloadOK", false);
            Func.RegisterMessage(this, "OrderManager_ShowLoadingMargin", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryMarginFailMsgWindow", false);
            Func.RegisterMessage(this, "OrderManager_UpdateMarginColumnHeaderTooltip", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);

            floatingFilter.Placement = PlacementMode.Center;

            if (Common.AppExtendedResources == "Dark")
            { border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush; }

            // Puts the account and currency headers into their unfiltered styles before any filter
            // exists.
            ResetFilterStyle();

            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1") as SolidColorBrush;
            }
            // Applied whatever the theme, unlike the brushes above, which are set only for the
            // Dark theme.
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder") as SolidColorBrush;

            // Two passes per column. Risk and reference-risk headers get a style chosen by
            // Common.MarginLevelCal ("1" selects style 1, anything else style 2). Then any text or
            // template column whose header is null, empty or "NULLCOL" is collapsed, so
            // placeholder columns never show.
            foreach (var col in self.myDataGrid.Columns)
            {
                var column = col as DataGridTextColumn;
                if (column != null && column.Header != null)
                {
                    // Headers are matched by their localized resource text, so the match only
                    // holds while the header and the resource come from the same language
                    // resources.
                    if (column.Header.ToString() == Func.GetResource("Margin.k27", "").ToString())
                    {
                        if (Common.MarginLevelCal == "1")
                            column.HeaderStyle = self.Resources["RiskColumnHeaderStyle1"] as Style;
                        else
                            column.HeaderStyle = self.Resources["RiskColumnHeaderStyle2"] as Style;
                    }

                    if (column.Header.ToString() == Func.GetResource("Margin.k37", "").ToString())
                    {
                        if (Common.MarginLevelCal == "1")
                            column.HeaderStyle = self.Resources["RefRiskColumnHeaderStyle1"] as Style;
                        else
                            column.HeaderStyle = self.Resources["RefRiskColumnHeaderStyle2"] as Style;
                    }
                }

                if (column != null)
                {
                    if (column.Header == null)
                        column.Visibility = System.Windows.Visibility.Collapsed;
                    else if (column.Header.ToString() == "" || column.Header.ToString() == "NULLCOL")
                        column.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Template columns follow the same hiding rule as text columns; other column types
                // are left as declared.
                var column0 = col as DataGridTemplateColumn;
                if (column0 != null)
                {
                    if (column0.Header == null)
                        column0.Visibility = System.Windows.Visibility.Collapsed;
                    else if (column0.Header.ToString() == "" || column0.Header.ToString() == "NULLCOL")
                        column0.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

        }

        /// <summary>
        /// Restores the unfiltered header styles: the account header at column index 1, and the
        /// first text column whose header equals resource Margin.k28. The Dark theme uses the
        /// "_white" style variants. Column index 1 must be the account column for this to style the
        /// right header.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                var style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark") style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                myDataGrid.Columns[1].HeaderStyle = style;
                foreach (var col in myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null && column.Header != null && column.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                    {
                        style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark") style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                        column.HeaderStyle = style;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests at the press point; the result is read on button release to decide which
            // row's details to toggle.
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// Nothing found or a header clears the selection and disables settlement. A cell sets
        /// settlement from the account's BrokerType and, for base-currency rows only, toggles a
        /// details area listing the same account's other-currency entries.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
                    obj = VisualTreeHelper.GetParent(obj);

                if (obj == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;
                }

                if (obj is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;
                }

                if (obj is DataGridCell)
                {
                    //顯示交易與部位報表
                    var view = myDataGrid.SelectedItem as MarginData;
                    if (view != null)
                    {
                        // Every key that matches overwrites the button state, so the last match in
                        // dictionary order decides; with no matching key the button keeps whatever
                        // state it had before.
                        foreach(var key in Common.accountMap.Keys.ToList())
                        {
                            // The trailing "-" in the prefix test keeps "B1-A1" from matching a
                            // key such as "B1-A12-x", while still matching sub-keys of "B1-A1".
                            if(key == view.BrokerID + "-" + view.Account || key.StartsWith(view.BrokerID + "-" + view.Account + "-"))
                            {
                                var acc = Common.accountMap[key];
                                var brokerType = acc.GetStringItem("BrokerType");
                                if (brokerType == "1")
                                    btn_settlement.IsEnabled = true;
                                else
                                    btn_settlement.IsEnabled = false;
                            }
                        }

                        //非幣別列不秀
                        if (view.CurrencyToClient != Common.BaseCurrencyString)
                            return;

                        // Without a recorded row there is no row object to expand, even though a
                        // selected item exists.
                        if (rowobj == null)
                            return;

                        // Collapsing only hides the details and resets the icon; DetailData keeps
                        // its entries until the next expand clears it.
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                            view.ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/expand.png", ImageFormat.Png);
                        }
                        else
                        {
                            // The detail list is rebuilt on every expand so it reflects current
                            // margin data. Keys for this broker-account whose client currency is
                            // not the base currency become detail rows.
                            view.DetailData.Clear();

                            //撈幣別各部位資金, add Currency to Detail
                            foreach (var key in Common.dict_marginData.Keys.ToList()) 
                            {
                                // For base currency "USD" and account B1-A1, a key starting
                                // "B1-A1-JPY-" is added while one starting "B1-A1-USD-" is
                                // skipped; keys of other accounts fail the first prefix test.
                                if (key.StartsWith(view.BrokerID + "-" + view.Account + "-") && !key.StartsWith(view.BrokerID + "-" + view.Account + "-" + Common.BaseCurrencyString + "-"))
                                {
                                    view.DetailData.Add(Common.dict_marginData[key]);
                                }
                            }

                            // With no other-currency entries the row stays collapsed and keeps the
                            // expand icon, so a click on such a row changes nothing visible.
                            if(view.DetailData.Count > 0)
                            {
                                rowobj.DetailsVisibility = Visibility.Visible;
                                view.ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/collapse.png", ImageFormat.Png);
                            }
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Empties both committed lists and both snapshots, restores unfiltered header styles, then
        /// reuses the OK handler with null arguments to close the popup, hide the clear button
        /// (both lists are now empty) and refresh the view.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();
                ResetFilterStyle();
                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_settlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //記帳(單筆&合計)
                var view = myDataGrid.SelectedItem as MarginData;
                if (view != null)
                {
                    // The payload pairs BrokerID with LoginID, not Account, joined by "-", and
                    // goes to the I4_ShowSettlement group.
                    Func.SendMessage(this, Define.MessageType.JsonString, view.BrokerID + "-" + view.LoginID, "I4_ShowSettlement");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Saves on each drag. UserControl_Loaded detaches this handler while restoring, because
        /// the restore itself changes DisplayIndex.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }


        private void btn_dump_Click(object sender, RoutedEventArgs e)
        {
            // Calls the trade API held by ToggleButtons with the fixed values below; info is
            // passed by ref, so the call may write back into it, but the value is not read
            // afterwards.
            TCTradeWrapperAPILib.CTCTradeAPIEx ss = ToggleButtons.TradeAPI;
            int msg_type = 31;
            int action = 0;
            string userno = "";
            object info = "";
            ss.DoSomething(msg_type, action, userno, ref info);
        }

        /// <summary>
        /// Sends ReloadMarginData, disables the button with a reloading caption, and arms a
        /// 10-second timeout. The success path, OrderManager_MarginReloadOK, cancels the timer and
        /// restores the button; otherwise ReloadTimeOut shows a failure dialog.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //重新取得資金
                Func.SendMessage(this, Define.MessageType.Command, "", "ReloadMarginData");
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("Margin.k29", "Reloading...").ToString();

                // Due time 10000 ms and period 0 make the timer fire once, on a thread-pool
                // thread. The null check keeps a second timer from being created while one is
                // still pending.
                if (reloadTimer == null) reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no controls itself; it disposes the timer,
        /// logs, and hands the UI work to ShowQueryFaileMessageWindow, which uses the dispatcher.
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
                // The logged value is written as the same 10000 used as the timer's due time;
                // changing one leaves the other unchanged.
                Func.SystemLogger(Define.LogStatus.ERROR, this, "重新查詢資金超過 " + 10000 + " ms -> 顯示查詢逾時");
                ShowQueryFaileMessageWindow(7);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Queues work on the UI dispatcher, so it can be called from the timer thread. ShowDialog
        /// blocks inside that work, so the reload button and loading overlay are reset only after
        /// the user closes the dialog.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    var window = new DialogWindow(msg_type, true);
                    window.Owner = Application.Current.MainWindow;
                    window.ShowDialog();

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            ));
        }

        /// <summary>
        /// Asks the framework to change the component: the dictionary names component OM_UC2 and
        /// group OM_MainGrid, sent with the ChangeComponent group.
        /// </summary>
        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<string, string> group_data = new Dictionary<string, string>();
                group_data["CName"] = "OM_UC2";
                group_data["GName"] = "OM_MainGrid";
                Func.SendMessage(this, Define.MessageType.Object, group_data, "ChangeComponent");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The clicked checkbox's Tag is a group ID. Toggle buttons in UserControl3 with the same
        /// Tag take its checked state, then ToggleButtons shows or hides report and position data
        /// for that group. "IsChecked == true" treats an indeterminate (null) state as unchecked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkbox = sender as CheckBox;
                var groupID = checkbox.Tag.ToString();

                //連動分群選單 checkbox
                if (UserControl3.self != null)
                {
                    // The foreach casts each child to ToggleButton; a child of another type
                    // throws, and the catch logs it, skipping the ShowReportData and
                    // ShowPositionData calls.
                    foreach (ToggleButton item in UserControl3.self.wrapPanel.Children)
                    {
                        if (groupID == item.Tag.ToString())
                        {
                            item.IsChecked = checkbox.IsChecked; //根據分群名稱對應選單連動check
                        }
                    }
                }
                //選單增減, add columns
                ToggleButtons.self.ShowReportData(checkbox.IsChecked == true, groupID);
                ToggleButtons.self.ShowPositionData(checkbox.IsChecked == true, groupID);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tag holds comma-separated column indexes to show; the token "0" also shows stackPanel.
        /// For Tag "0,2,5", stackPanel and columns 0, 2 and 5 are visible and all others collapsed.
        /// Then the context menu is attached, saved settings are restored, and the filter predicate
        /// is installed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //from XAML's Tag, which to enable
            try
            {
                if (Tag != null)
                {
                    var tags = Tag.ToString();
                    var t_arr = tags.Split(',');

                    // Contains on the split array matches whole tokens exactly, so " 2" with a
                    // leading space does not match "2".
                    if (t_arr.Contains("0")) stackPanel.Visibility = System.Windows.Visibility.Visible;
                    else stackPanel.Visibility = System.Windows.Visibility.Collapsed;

                    for (int i = 0; i < myDataGrid.Columns.Count; i++)
                    {
                        if (t_arr.Contains(i.ToString()))
                            myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Visible;
                        else
                            myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                myDataGrid.ContextMenu = CreateContentMenu();
                myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

                // Detached during the restore so the DisplayIndex changes it makes do not trigger
                // SaveColumnSetting and overwrite the saved order with a half-restored one.
                myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                RestoreColumnSetting();
                myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                // Installs the predicate; until this runs the view shows every row of
                // Common.marginData.
                SetFilter("");
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Installs the view's predicate, refreshes, and clears the selection. A row passes only
        /// when it is MarginData, its "BrokerID-Account" is in the account list (if that list is
        /// non-empty), its CurrencyToClient is in the currency list (if non-empty), and its account
        /// is listed for the current ToggleButtons.groupID. If that group has no entry, every row
        /// is hidden.
        /// </summary>
        private void SetFilter(string account = "")
        {
            try
            {
                if (view != null)
                {
                    // The lambda reads the lists and ToggleButtons.groupID each time it runs, so
                    // later changes take effect on the next Refresh without reinstalling the
                    // predicate.
                    view.Filter = item =>
                    {
                        var data = item as MarginData;
                        if (data != null)
                        {
                            //1.check broker, account filter
                            if (list_filter_brokerAcc.Count > 0)
                            {
                                if (!list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account))
                                    return false;
                            }
                                
                            //2.check currency filter
                            if(list_filter_currency.Count > 0)
                            {
                                if (!list_filter_currency.Contains(data.CurrencyToClient))
                                    return false;
                            }
                                
                            //ExtensionGroupMgrWindow 群組設定
                            if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                            {
                                if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    };
                    // The selected row may now be filtered out, so the selection is cleared and
                    // settlement disabled to match.
                    view.Refresh();
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Dispatches on the group name. Group.ToString() and the int.Parse below throw on null or
        /// bad input; the outer catch logs and drops the message.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ShowQueryMarginFailMsgWindow")
                {
                    // MsgData must be a number in text form; it is passed to the dialog unchanged.
                    int msg_type = int.Parse(MsgData.ToString());
                    ShowQueryFaileMessageWindow(msg_type);
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingMargin")
                {
                    border_loading.Visibility = Visibility.Visible;
                    var source_path = Prop.AppDictionariesRPath;
                    // The siteoforigin pack URI resolves against the application's launch
                    // location, so the GIF must sit under Prop.AppDictionariesRPath there.
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + source_path + "Images/loading.gif";
                }
                else if (Group.ToString() == "OrderManager_MarginReloadOK") //重新取得資金 Request 結果
                {
                    // Cancels the pending timeout so a reload that succeeded in time does not also
                    // show the timeout dialog.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_SetAccountFilter")
                {
                    //依帳號, or 清除
                    if (MsgData == null)
                    {
                        SetFilter("");
                    }
                    else
                    {
                        var account = MsgData.ToString();
                        SetFilter(account);
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshData")
                {
                    // Refreshes, resets the selection, then SetFilter installs the predicate again
                    // and refreshes a second time.
                    if (view != null)
                        view.Refresh();
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    SetFilter("");

                }
                else if (Group.ToString() == "OrderManager_RefreshMarginData")
                {
                    // Re-runs sort and filter over the current data without reinstalling the
                    // predicate.
                    if (view != null) view.Refresh();
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_UpdateMarginColumnHeaderTooltip")
                {
                    UpdateColumnHeaderTooltip();
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_reload.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a comma-terminated string of the AccountType values of the current group's
        /// accounts found in accountMap, then restyles the net-liquidity and dynamic column
        /// headers: style 1 if the string contains "S", otherwise style 2. With types "F" and "S"
        /// the string is "F,S," and style 1 is chosen; with no group entry it stays empty and style
        /// 2 is chosen.
        /// </summary>
        private void UpdateColumnHeaderTooltip()
        {
            try
            {
                string acctTypes = "";
                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                {
                    //取出分群的所有帳號  
                    List<string> group_accs = Common.dict_groupID_showAcc[ToggleButtons.groupID];
                    foreach (string key in group_accs)
                    {
                        if (Common.accountMap.ContainsKey(key))
                        {
                            var acc = Common.accountMap[key];
                            // Duplicates are checked by substring, so a type already present as
                            // the tail of a longer type (say "S" after "FS") is not appended
                            // again.
                            if (acctTypes.IndexOf(acc.AccountType + ",") < 0)
                            {
                                acctTypes += acc.AccountType + ",";
                            }
                        }
                    }
                }

                foreach (var col in self.myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        if (column.Header.ToString() == Func.GetResource("Margin.k35", "").ToString())
                        {
                            // IndexOf("S") matches any type text containing the letter S, not only
                            // a type equal to "S".
                            if (acctTypes.IndexOf("S") >= 0)
                                column.HeaderStyle = self.Resources["NetLiquidityValueColumnHeaderStyle1"] as Style;
                            else
                                column.HeaderStyle = self.Resources["NetLiquidityValueColumnHeaderStyle2"] as Style;
                        }

                        else if (column.Header.ToString() == Func.GetResource("Margin.k14", "").ToString())
                        {
                            if (acctTypes.IndexOf("S") >= 0)
                                column.HeaderStyle = self.Resources["DynamicColumnHeaderStyle1"] as Style;
                            else
                                column.HeaderStyle = self.Resources["DynamicColumnHeaderStyle2"] as Style;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Relabels the first menu item before the menu shows: "Release Column" with the unlock
        /// icon while columns are frozen, "Freeze Column" with the lock icon otherwise. This
        /// matches what item_Click case "1" will do, and relies on Items[0] being the freeze item
        /// from CreateContentMenu.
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
                        var item = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();

                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", ImageFormat.Png);
                        image.Height = 18;
                        image.Width = 18;
                        item.Icon = image;
                    }
                    else
                    {
                        var item = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();

                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", ImageFormat.Png);
                        image.Height = 18;
                        image.Width = 18;
                        item.Icon = image;

                    }
                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the grid menu. item_Click switches on each item's Tag: "1" freeze, "3" export,
        /// "2" column settings, "log" print log. The freeze item must stay first, because
        /// ContextMenuOpening rewrites Items[0]. The separator is not a MenuItem and raises no
        /// click.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cm = new ContextMenu();
            try
            {
                MenuItem mItem = new MenuItem();
                // Starts with the freeze label and lock icon; ContextMenuOpening replaces both
                // each time the menu opens.
                mItem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                mItem.Tag = "1";
                mItem.FontSize = 14;

                mItem.Click += item_Click;
                Image img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", ImageFormat.Png);
                img.Height = 18;
                img.Width = 18;
                mItem.Icon = img;
                cm.Items.Add(mItem);

                MenuItem mItem4 = new MenuItem();
                mItem4.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                mItem4.Tag = "3";
                mItem4.FontSize = 14;
                mItem4.Click += item_Click;
                img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", ImageFormat.Png);
                img.Height = 18;
                img.Width = 18;
                mItem4.Icon = img;
                cm.Items.Add(mItem4);

                cm.Items.Add(new Separator());

                MenuItem mItem2 = new MenuItem();
                mItem2.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                mItem2.Tag = "2";
                mItem2.FontSize = 14;
                mItem2.Click += item_Click;
                img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", ImageFormat.Png);
                img.Height = 18;
                img.Width = 18;
                mItem2.Icon = img;
                cm.Items.Add(mItem2);

                MenuItem mItem3 = new MenuItem();
                mItem3.Header = Func.GetResource("Margin.k00", "Print log").ToString();
                mItem3.Tag = "log";
                mItem3.FontSize = 14;
                mItem3.Click += item_Click;
                cm.Items.Add(mItem3);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Returned even when building fails partway, then holding only the items added before
            // the failure.
            return cm;
        }

        /// <summary>
        /// Records which column was right-clicked, from its header or one of its cells, for a later
        /// Freeze. A click outside both leaves the previous index unchanged.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
                    obj = VisualTreeHelper.GetParent(obj);

                if (obj == null)
                    return;

                if (obj is DataGridColumnHeader)
                {
                    var column = (DataGridColumnHeader)obj;
                    // DisplayIndex, not the position in Columns, because FrozenColumnCount counts
                    // columns in display order.
                    frozenColumnIndex = column.DisplayIndex;
                }
                else if (obj is DataGridCell)
                {
                    var cell = (DataGridCell)obj;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the command named by the menu item's Tag. Case "1" toggles freezing: with nothing
        /// frozen and display index 3 last right-clicked, the count becomes 4 and "4" is saved;
        /// with columns frozen, the index is reset to -1 and the count becomes 0.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                switch (menuItem.Tag.ToString())
                {
                    case "1": //固定欄位
                        // Resetting the stored index also means a following Freeze with no new
                        // right-click freezes nothing (-1 + 1 = 0).
                        if (myDataGrid.FrozenColumnCount > 0)
                            frozenColumnIndex = -1;
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("OrderManager_MarginFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        break;
                    case "2": //「大小位置」
                        {
                            // The pointer position relative to the menu item, converted to screen
                            // coordinates, anchors the settings window.
                            Point p = Mouse.GetPosition(menuItem);
                            Point p1 = menuItem.PointToScreen(p);
                            ShowSettingWindow(p1);
                        }
                        break;
                    case "3": //「匯出Excel」
                        {
                            // Exports the grid as it stands, with the localized name from resource
                            // TradeReport.k621.
                            Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k621", "Margin").ToString(), 0);
                        }
                        break;

                    case "log":
                        Common.PrintLog();
                        break;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow modally, placed 70 left of and 100 above the given point;
        /// ShowDialog blocks until it closes.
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
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the checked states in the static ColumnSettingWindow.colDatas to text columns by
        /// matching header text, then saves. Template columns are not touched here. A text column
        /// with an empty header is matched to the entry named by resource Quote.k19.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                //調整欄位Visibility
                foreach (var col in myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        // The first matching entry wins for each column, since both branches
                        // break.
                        foreach (var data in ColumnSettingWindow.colDatas)
                        {
                            if (column.Header.ToString() == data.Name)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "....[測試]+data" + data.Name);
                                column.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (column.Header.ToString() == "" && data.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "....[測試]+data" + data.Name);
                                column.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }

                        }
                    }
                }
                // Persists the result so the next RestoreColumnSetting reproduces it.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves two parallel comma lists in Columns order: visibility flags (1 or 0) and
        /// DisplayIndex. With three columns where the second is hidden and dragged to the front, it
        /// saves "1,0,1" and "1,0,2". Only text and template columns are written, and restore
        /// indexes by Columns position, so positions line up only while every column is one of
        /// these two types.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                var visible_list = new List<int>();
                var displayIndex_list = new List<int>();
                foreach (var col in myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null)
                    {
                        visible_list.Add((column.Visibility == Visibility.Visible ? 1 : 0));
                        displayIndex_list.Add(column.DisplayIndex);
                    }
                    else
                    {
                        var column2 = col as DataGridTemplateColumn;
                        if (column2 != null)
                        {
                            visible_list.Add((column2.Visibility == Visibility.Visible ? 1 : 0));
                            displayIndex_list.Add(column2.DisplayIndex);
                        }
                    }
                }

                Func.SetAppCommonProperty("OrderManager_MarginColumnVisibleNew", string.Join(",", visible_list.ToArray()));
                Func.SetAppCommonProperty("OrderManager_MarginColumnIndexNew", string.Join(",", displayIndex_list.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores visibility and order from the two saved lists. Columns added since the save are
        /// padded as hidden and given the trailing display positions, visibility is applied to each
        /// column except index 0, the display-index list is inverted and applied, and placeholder
        /// columns are hidden again at the end.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                var sss1 = Func.GetAppCommonProperty("OrderManager_MarginColumnVisibleNew", "").ToString();
                var sss2 = Func.GetAppCommonProperty("OrderManager_MarginColumnIndexNew", "").ToString();
                if (sss1 != "")
                {
                    var m_arr = sss1.Split(',');
                    var m_list = new List<string>(m_arr);
                    if (m_list.Count < myDataGrid.Columns.Count)
                    {
                        // Runs Columns.Count minus the saved length times. With 5 saved entries
                        // and 7 columns, it adds two "0" flags and appends ",5,6" to the order
                        // string, so the new columns go last.
                        for (int i = 1; i <= myDataGrid.Columns.Count - m_arr.Length; i++)
                        {
                            m_list.Add("0");
                            sss2 = sss2 + "," + (m_arr.Length - 1 + i).ToString();
                        }
                    }

                    foreach (var col in myDataGrid.Columns)
                    {
                        var column = col as DataGridTextColumn;
                        if (column != null)
                        {
                            var index = myDataGrid.Columns.IndexOf(column);
                            // Column 0 always keeps its XAML or Tag visibility, whatever the saved
                            // flag says.
                            if (index == 0) continue;
                            if (m_list.Count > index)
                            {
                                if (m_list[index] == "0")
                                {
                                    column.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    column.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            var column2 = col as DataGridTemplateColumn;
                            if (column2 != null)
                            {
                                var index = myDataGrid.Columns.IndexOf(column2);
                                if (index == 0) continue;
                                if (m_list.Count > index)
                                    column2.Visibility = m_list[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }

                        }
                    }
                }

                if (sss2 != "")
                {
                    // Inverts the saved list so i_list[position] holds the column index. Saved
                    // "2,0,1" (column 0 at position 2, column 1 at 0, column 2 at 1) becomes
                    // [1,2,0]. The saved values must be a permutation of 0..n-1; a value of n or
                    // more throws, and the catch skips the remaining steps, including the final
                    // hide pass.
                    var i_arr = sss2.Split(',');
                    var i_list = new int[i_arr.Length];

                    for (int i = 0; i < i_arr.Length; i++)
                        i_list[int.Parse(i_arr[i])] = i;

                    // Positions are assigned from 0 upward. Setting one column's DisplayIndex
                    // shifts only the columns between its old and new positions, which are all
                    // still unplaced, so every column ends at its target.
                    for (int i = 0; i < i_list.Length; i++)
                    {
                        // Skips saved column indexes that exceed the current column count.
                        if (myDataGrid.Columns.Count - 1 < i_list[i]) continue;
                        myDataGrid.Columns[i_list[i]].DisplayIndex = i;
                    }
                }

                // Runs after the restore so a saved visible flag cannot bring back a column whose
                // header is null, empty or "NULLCOL".
                foreach (var col in self.myDataGrid.Columns)
                {
                    var column = col as DataGridTextColumn;
                    if (column != null && (column.Header == null || column.Header.ToString() == "" || column.Header.ToString() == "NULLCOL"))
                    {
                        column.Visibility = System.Windows.Visibility.Collapsed;
                        continue;
                    }

                    var column2 = col as DataGridTemplateColumn;
                    if (column2 != null && (column2.Header == null || column2.Header.ToString() == "" || column2.Header.ToString() == "NULLCOL"))
                    {
                        column2.Visibility = System.Windows.Visibility.Collapsed;
                        continue;
                    }

                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the filter popup under the clicked icon, whose Tag names the filter type. The
        /// popup list is rebuilt on every click from the committed values and the values present in
        /// the current group's rows. e.Handled stops the press from bubbling on to parent elements'
        /// handlers.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var img = sender as Image;
                ///清除Filter選項
                floatingFilter.PlacementTarget = img;
                // Cleared before the Tag check, so an icon with no Tag, or an unknown one, leaves
                // an empty list.
                stackPanel_product.Children.Clear();

                if (img.Tag != null)
                {
                    var prev_filter_type = filter_type;
                    filter_type = img.Tag.ToString();
                    if (filter_type == "account")
                    {
                        // Sorting the committed list in place changes only its order; the
                        // predicate checks membership, so filtering is unaffected.
                        list_filter_brokerAcc.Sort();
                        var list_choice = new List<string>();
                        // Values already in the filter are listed first, checked. Other values
                        // from the current group follow, unchecked and sorted, with duplicates
                        // removed through a local list.
                        foreach (var key in list_filter_brokerAcc)
                        {
                            //已在filter處理
                            StackPanel s0 = new StackPanel();
                            s0.Orientation = Orientation.Horizontal;
                            CheckBox box = new CheckBox();
                            box.Tag = key;
                            box.IsChecked = true;
                            box.VerticalAlignment = VerticalAlignment.Center;
                            box.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                            // The label swaps the broker ID for the broker name and rejoins the
                            // remaining segments with "-", so "B1-A1" shows as the name of B1
                            // followed by "-A1". The Tag keeps the raw key, and filtering compares
                            // raw keys.
                            var ssss = key.Split('-');

                            if (ssss.Length > 1)
                            {
                                //AFD-Brokerage
                                var brokerID = ssss[0];
                                var broker = TCoreAPI.Util.GetBrokerName(brokerID); //brokerageBSN
                                var bbb = broker;

                                for (int i = 1; i < ssss.Length; i++)
                                    bbb = bbb + "-" + ssss[i];
                                tb.Text = bbb;
                            }
                            else
                            {
                                tb.Text = key;
                            }
                            box.Content = tb;

                            if (Common.AppExtendedResources == "Dark") box.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;

                            s0.Children.Add(box);
                            stackPanel_product.Children.Add(s0);
                        }

                        foreach (var data in Common.marginData)
                        {
                            var acc = data.BrokerID + "-" + data.Account;
                            if (list_filter_brokerAcc.Contains(acc))
                                continue;

                            // Only accounts listed for the current group are offered; with no
                            // entry for the group, no unchecked choices are added at all.
                            if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                            {
                                if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(acc))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            // Many margin rows share one account, so each key is added once.
                            if (list_choice.Contains(acc) == false)
                                list_choice.Add(acc);
                        }

                        list_choice.Sort();
                        foreach (var key in list_choice)
                        {
                            StackPanel s0 = new StackPanel();
                            s0.Orientation = Orientation.Horizontal;
                            CheckBox box = new CheckBox();
                            box.Tag = key;
                            box.VerticalAlignment = VerticalAlignment.Center;
                            box.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                            var ssss = key.Split('-');

                            if (ssss.Length > 1)
                            {
                                //AFD-Brokerage
                                var brokerID = ssss[0];
                                var broker = TCoreAPI.Util.GetBrokerName(brokerID); //brokerageBSN
                                var bbb = broker;

                                for (int i = 1; i < ssss.Length; i++)
                                    bbb = bbb + "-" + ssss[i];
                                tb.Text = bbb;
                            }
                            else
                            {
                                tb.Text = key;
                            }
                            box.Content = tb;

                            if (Common.AppExtendedResources == "Dark") box.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;

                            s0.Children.Add(box);
                            stackPanel_product.Children.Add(s0);
                        }

                        // The snapshot for Cancel is taken when the popup opens or switches
                        // filter type. The temp list is cleared before copying.
                        if (floatingFilter.IsOpen == false || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            // Relabels the select-all box for the account list.
                            checkBox_filterAll.Content = Func.GetResource("Margin.k01", "").ToString();

                            //copy setting to temp
                            list_filter_brokerAcc_temp.Clear();
                            foreach (var val in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(val);
                            }
                        }

                    }
                    else if (filter_type == "currency")
                    {
                        // Mirrors the account branch, but labels show the raw currency code and no
                        // broker name lookup is done.
                        list_filter_currency.Sort();
                        var list_choice = new List<string>();
                        foreach (var currency in list_filter_currency)
                        {
                            StackPanel s0 = new StackPanel();
                            s0.Orientation = Orientation.Horizontal;
                            CheckBox box = new CheckBox();
                            box.Tag = currency;
                            box.IsChecked = true;
                            box.VerticalAlignment = VerticalAlignment.Center;
                            box.Click += checkBox_Click;
                            box.Content = currency;
                            if (Common.AppExtendedResources == "Dark") box.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            s0.Children.Add(box);
                            stackPanel_product.Children.Add(s0);
                        }

                        // Currencies are offered only from rows of accounts in the current group,
                        // each code once.
                        foreach (var data in Common.marginData)
                        {
                            var currency = data.CurrencyToClient;

                            if (list_filter_currency.Contains(currency))
                                continue;

                            if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                            {
                                if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            if (list_choice.Contains(currency) == false)
                                list_choice.Add(currency);
                        }

                        list_choice.Sort();
                        foreach (var currency in list_choice)
                        {
                            StackPanel s0 = new StackPanel();
                            s0.Orientation = Orientation.Horizontal;
                            CheckBox box = new CheckBox();
                            box.Tag = currency;
                            box.VerticalAlignment = VerticalAlignment.Center;
                            box.Click += checkBox_Click;
                            box.Content = currency;
                            if (Common.AppExtendedResources == "Dark") box.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            s0.Children.Add(box);
                            stackPanel_product.Children.Add(s0);
                        }

                        if (floatingFilter.IsOpen == false || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            // Reuses the currency column header text as the select-all label.
                            checkBox_filterAll.Content = Func.GetResource("Margin.k28", "").ToString();

                            //copy setting to temp
                            list_filter_currency_temp.Clear();
                            foreach (var val in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(val);
                            }
                        }
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Edits the committed list at once as each box toggles; Cancel undoes this from the
        /// snapshot. Select-all is then checked only when every listed box is checked. Each popup
        /// row must be a StackPanel whose first child is a CheckBox.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var box = sender as CheckBox;
                if (box.Tag != null)
                {
                    if (filter_type == "account")
                    {
                        var val = box.Tag.ToString();
                        if (box.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(val)) list_filter_brokerAcc.Add(val);
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(val)) list_filter_brokerAcc.Remove(val);
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        var val = box.Tag.ToString();
                        if (box.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(val)) list_filter_currency.Add(val);
                        }
                        else
                        {
                            if (list_filter_currency.Contains(val)) list_filter_currency.Remove(val);
                        }
                    }

                    //全部打勾 or 清除單選
                    bool all_check = true;
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cbox = sp.Children[0] as CheckBox;
                        // Only an explicit false counts as unchecked; an indeterminate (null) box
                        // still leaves all_check true.
                        if (cbox.IsChecked == false)
                        {
                            all_check = false;
                            break;
                        }
                    }

                    if (all_check)
                        checkBox_filterAll.IsChecked = true;
                    else
                        checkBox_filterAll.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the popup, drops the active type's snapshot, and sets its header to the filtered
        /// style if its list is non-empty, otherwise the plain style. The Dark theme uses the
        /// "_white" style only when that resource exists. The clear button shows while either list
        /// is non-empty, and the view is refreshed.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //add filter
                floatingFilter.IsOpen = false;

                if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        var style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            var style0 = this.Resources["ShowAccountColumnHeaderStyle2_white"];
                            if (style0 != null) style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        myDataGrid.Columns[1].HeaderStyle = style;
                    }
                    else
                    {
                        var style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            var style0 = this.Resources["ShowAccountColumnHeaderStyle_white"];
                            if (style0 != null) style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[1].HeaderStyle = style;
                    }

                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var col in myDataGrid.Columns)
                        {
                            var column = col as DataGridTextColumn;
                            // Only the first text column whose header equals resource Margin.k28
                            // is restyled, then the loop breaks.
                            if (column != null && column.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                var style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark") 
                                {
                                    var style0 = this.Resources["CurrencyColumnHeaderStyle2_white"];
                                    if (style0 != null) style = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                }
                                    
                                column.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var col in myDataGrid.Columns)
                        {
                            var column = col as DataGridTextColumn;
                            if (column != null && column.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                var style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark") 
                                {
                                    var style0 = this.Resources["CurrencyColumnHeaderStyle_white"];
                                    if (style0 != null) style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }
                                
                                column.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                }

                // Checks both lists, so the clear button reflects both filters, not only the type
                // just edited.
                if (list_filter_currency.Count == 0 && list_filter_brokerAcc.Count == 0)
                    btn_clearFilter.Visibility = System.Windows.Visibility.Collapsed;
                else
                    btn_clearFilter.Visibility = System.Windows.Visibility.Visible;

                // Applies the new lists through the live predicate. Unlike SetFilter, the
                // selection is left as it is.
                if (view != null) view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checked adds every listed value to the active list and checks its box. Unchecked empties
        /// the whole active list and unchecks all boxes; since the predicate treats an empty list
        /// as no restriction, this lifts that filter rather than hiding every row.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cbox = sp.Children[0] as CheckBox;
                        if (cbox != null)
                        {
                            cbox.IsChecked = true;
                            var data = cbox.Tag.ToString();
                            if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(data)) list_filter_brokerAcc.Add(data);
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(data)) list_filter_currency.Add(data);
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }

                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cbox = sp.Children[0] as CheckBox;
                        if (cbox != null)
                            cbox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }

        /// <summary>
        /// Copies the snapshot back into the active list and closes the popup. Headers and the view
        /// are not touched here: the view picks up the lists only when refreshed, so a refresh
        /// message that arrives while the popup is open shows the unconfirmed edits until the next
        /// refresh.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //recover back
                if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (var val in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(val);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (var val in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(val);
                    }
                }

                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
