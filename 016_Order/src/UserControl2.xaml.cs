/*
 * Shows order reports in myDataGrid, bound to the reportDatas collection that SetFilter fills from
 * the shared Common.list_all_report by list type, product type, account group and the symbol and
 * account filters. Framework messages registered in the constructor and in RegisterUC arrive at
 * OnFrameworkMessageEx, and several refresh paths unbind the grid, swap in a new collection and
 * refill it through the Dispatcher. RegisterUC parses the control's Tag once to choose single or
 * group report mode, the starting list type and which columns and buttons show. Column order,
 * visibility and frozen count are saved to app properties and broadcast, so other instances
 * restore the same layout. Row clicks load filled-order details on a worker thread, and buttons
 * cancel orders, replace them at market or change their price and quantity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using System.Threading;
using TCoreAPI;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Order
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Set to true only by TradeAPI_OnCommandMsg, when a command message of type 2 arrives with
        /// code 1.
        /// </summary>
        private bool isConnected = false;

        private ListCollectionView view = null;

        public List<string> group_list = new List<string>();
        /// <summary>
        /// Code of the list category being shown, taken from the Tag in RegisterUC or from a radio
        /// button's Tag. SetFilter compares it with "0" to "9" to decide whether a report
        /// qualifies. SaveColumnSetting and RestoreColumnSetting use "2" to choose a separate set
        /// of column-layout keys.
        /// </summary>
        private string listType = null;

        /// <summary>
        /// Last visibility seen by UserControl2_IsVisibleChanged, so that only a real change from
        /// hidden to visible calls RegisterUC.
        /// </summary>
        bool isVisible = false;
        private bool havdSendReady = false;

        /// <summary>
        /// Parsed from the first field of the Tag in RegisterUC. It chooses Common.reportMap or
        /// Common.groupReportMap when details are expanded, which create/delete/loading message
        /// names get registered, and which of Update_pc or UpdateGroup_pc does any work.
        /// </summary>
        private int reportType = 0; //0:單子1:群組單子

        /// <summary>
        /// When this list is non-empty, SetFilter removes every report whose Symbol is not in it,
        /// before any other rule is checked.
        /// </summary>
        public List<string> list_extra_symbol_filter = new List<string>();
        /// <summary>
        /// When true, SetFilter also keeps only symbols in Common.list_filter_position_symbol, if
        /// that list is non-empty. The OrderManager_FilterPositionSymbol message then prunes that
        /// list and rebuilds the grid.
        /// </summary>
        public bool enablePositionFilter = false;

        /// <summary>
        /// Re-entrancy flag for SetFilter. It is true while the outermost call is draining the
        /// three request queues.
        /// </summary>
        bool isfilter = false;
        /// <summary>
        /// These three queues run in parallel. Each SetFilter call enqueues one entry in each
        /// queue, and each pass of the drain loop dequeues one from each, so their lengths must
        /// stay equal.
        /// </summary>
        Queue<ReportData> ReportDataQueue = new Queue<ReportData>();
        Queue<List<string>> listsymbolQueue = new Queue<List<string>>();
        Queue<bool> isExecutionReportQueue = new Queue<bool>();

        /// <summary>
        /// One-shot timer made by StartRefreshTimer. RefreshView disposes it and sets it back to
        /// null, so the next start creates a fresh one.
        /// </summary>
        Timer refreshTimer = null;

        /// <summary>
        /// The collection bound to the grid. Several handlers replace it with a new instance while
        /// ItemsSource is null and rebind once SetFilter has filled it, so any code still holding
        /// an old reference no longer sees grid changes.
        /// </summary>
        ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();

        /// <summary>
        /// Row under the cursor at the last left-button press. It is captured in
        /// myDataGrid_PreviewMouseLeftButtonDown and toggled in myDataGrid_MouseLeftButtonUp.
        /// </summary>
        DataGridRow rowobj = null;

        /// <summary>
        /// These maps are static and shared by every instance. They map a spread Symbol to its two
        /// legs, are filled while the product filter popup scans reports, and are read to label
        /// spread entries.
        /// </summary>
        static Dictionary<string, string> dict_symbolA = new Dictionary<string, string>();
        static Dictionary<string, string> dict_symbolB = new Dictionary<string, string>();
        /// <summary>
        /// Static map from ReportID to SpreadType, filled during the product popup scan only for
        /// spread types other than "" and "0". The first value seen for an ID is kept.
        /// </summary>
        static Dictionary<string, string> dict_spreadType = new Dictionary<string, string>();

        /// <summary>
        /// Guards RegisterUC, which both Loaded and the first show call. Whichever comes first does
        /// the setup.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// Display index of the column last right-clicked, on either its header or a cell. The
        /// freeze menu item freezes columns up to and including it, and -1 makes the frozen count
        /// 0.
        /// </summary>
        private int frozenColumnIndex = -1;

        /// <summary>
        /// Keys of the form "SpreadType,Symbol". When the list is non-empty, SetFilter shows only
        /// reports whose key is listed. The _temp copy is a snapshot taken when the popup opens,
        /// and Cancel restores it.
        /// </summary>
        private List<string> list_filter_symbol = new List<string>();
        private List<string> list_filter_symbol_temp = new List<string>();
        /// <summary>
        /// Keys of the form "BrokerID-Account", handled the same way as the product filter and its
        /// snapshot.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Either "product" or "account": the Tag of the header icon that last opened the popup.
        /// The checkbox, OK and Cancel handlers act on the matching list.
        /// </summary>
        private string filter_type = "";

        public UserControl2()
        {
           
            InitializeComponent();

            // Adds this instance to the shared Common.list_uc2 list.
            Common.list_uc2.Add(this);

            // Runs before the ColumnDisplayIndexChanged handler is attached further down, so
            // applying the stored column info here is not saved and broadcast as if the user had
            // reordered columns.
            Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_ReportColumnIndex", this);

            btn_group.Click += new RoutedEventHandler(btn_group_Click);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);

            // All five radio buttons share one handler, which reads the new list type from the Tag
            // of the button that was checked.
            radioBtn0.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn1.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn2.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn3.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn4.Checked += new RoutedEventHandler(radioBtn_Checked);

            btn_allcancel.Click += new RoutedEventHandler(btn_allcancel_Click);

            btn_test.Click +=new RoutedEventHandler(btn_test_Click);
            btn_test2.Click += new RoutedEventHandler(btn_test2_Click);

            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);

            myDataGrid.ItemsSource = reportDatas;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);

            // Each registered name is delivered to OnFrameworkMessageEx, which branches on the
            // Group string. Names that depend on the report type are registered later, in
            // RegisterUC.
            Func.RegisterMessage(this, "OrderManager_RefreshReportData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshReportData_Now", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeProductType", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_ReportFreezeColumn", false);
            Func.RegisterMessage(this, "OrderManager_ReportColumnIndex", false);
            Func.RegisterMessage(this, "OrderManager_BindingReportData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeDisplayIndex", false);
            Func.RegisterMessage(this, "OrderManager_FilterPositionSymbol", false);
            Func.RegisterMessage(this, "OrderManager_UpdateExtraSymbolFilter", false);
            Func.RegisterMessage(this, "OrderManager_ChangeToMarket", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);

            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

            // The frozen column count is shared through an app property. int.Parse throws if the
            // stored value is not an integer, and the constructor has no try block around it.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ReportFrozenColumn", "0").ToString());

            myDataGrid.MouseDoubleClick += new MouseButtonEventHandler(myDataGrid_MouseDoubleClick);
            myDataGrid.SelectionChanged += new SelectionChangedEventHandler(myDataGrid_SelectionChanged);
            myDataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(myDataGrid_PreviewMouseLeftButtonDown);

            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);

            // Centers the filter popup on its PlacementTarget, which
            // image_filter_MouseLeftButtonDown sets to the header icon that was clicked.
            floatingFilter.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;

            // Starts all filter-capable headers in their unfiltered style. btn_filter_ok_Click
            // switches them to the "2" style while a filter is active.
            ResetFilterStyle();

            // Under the Dark theme, the filter popup, the select-all box and the loading overlay
            // take their brushes from the theme resources.
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG", null) as System.Windows.Media.SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as System.Windows.Media.SolidColorBrush;
                border_loading.Background = Func.GetResource("MainPageBG", null) as System.Windows.Media.SolidColorBrush;
            }

            border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as System.Windows.Media.SolidColorBrush;
        }

        /// <summary>
        /// Resets the product header (Columns[2]), the account header (Columns[1]) and the column
        /// whose header text equals resource "PositionReport.k42" to their normal styles, using the
        /// "_white" variant under the Dark theme. These positions index Columns, not DisplayIndex,
        /// so reordering columns on screen does not change which column gets which style.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                Style defaultStyle = this.Resources["ProductColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                    defaultStyle = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                myDataGrid.Columns[2].HeaderStyle = defaultStyle;

                defaultStyle = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                    defaultStyle = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                myDataGrid.Columns[1].HeaderStyle = defaultStyle;

                // Only the first text column whose header matches gets the currency style, because
                // the loop breaks after it.
                foreach (var item in myDataGrid.Columns)
                {
                    DataGridTextColumn col = item as DataGridTextColumn;
                    if (col != null && col.Header != null && col.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                    {
                        defaultStyle = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            defaultStyle = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                        col.HeaderStyle = defaultStyle;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// When a report is selected, hides the change price/quantity controls on every other
        /// report, so only the selected row can keep them open. Clearing the selection leaves all
        /// rows as they are.
        /// </summary>
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ReportData data = myDataGrid.SelectedItem as ReportData;
                if (data != null)
                {
                    foreach (var item in reportDatas)
                    {
                        if (data != item)
                        {
                            item.ChangePriceQtyVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Walks up from the clicked element to a cell or a column header. A click on neither, or
        /// on a header, clears the selection. A click on a cell of a report with filled quantity
        /// toggles the details of the row captured at mouse-down, and opening the details reloads
        /// that report's filled orders.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Since the selection occurs after the event, we'd loss selection info on a right-click.
                // So, we bypass that by getting the source element right away
                DependencyObject src = (DependencyObject)e.OriginalSource;

                // Keep iterating over the visual tree until we get a cell
                while (src != null && !(src is DataGridCell) && !(src is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    src = VisualTreeHelper.GetParent(src);

                // If the post-loop reference is null (e.g., we clicked in the header),
                // then don't do anything at all.
                if (src == null)
                {
                    myDataGrid.SelectedIndex = -1;                   
                    return;
                }

                // Check if we're on the headers
                if (src is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;                    
                    return;
                }

                // Now, we know it should be a cell, so cast it
                if (src is DataGridCell)
                {
                    // By mouse-up, the press has already updated SelectedItem, so this is the row
                    // that was clicked.
                    ReportData rdata = myDataGrid.SelectedItem as ReportData;
                    if (rdata != null)
                    {
                        // A report with no filled quantity has no fills to list, so its details
                        // are never opened.
                        if (rdata.CumQty <= 0)
                            return;

                        // rowobj stays null when the press did not land on a row. In that case
                        // nothing toggles.
                        if (rowobj == null)
                            return;
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                            return;
                        }
                        else
                        {
                            rowobj.DetailsVisibility = Visibility.Visible;

                            // Single mode (reportType 0) reads Common.reportMap, and group mode
                            // reads Common.groupReportMap. If the ID is in neither map, the
                            // details open but are not reloaded.
                            if (reportType == 0 ? Common.reportMap.ContainsKey(rdata.ReportID) : Common.groupReportMap.ContainsKey(rdata.ReportID))
                            {
                                TCTradeWrapperAPILib.RPTExecutionReport report = reportType == 0 ? Common.reportMap[rdata.ReportID] : Common.groupReportMap[rdata.ReportID];

                                // The fill count is read on the UI thread before the worker
                                // starts. The worker then asks for exactly that many fills.
                                int count = report.FilledOrdersCount;
                                Func.SystemLogger(Define.LogStatus.INFO, this, "ReportID=" + report.ReportID + " FilledOrdersCount=" + count);
                                // Cleared before the worker starts, so reopening the details does
                                // not add the same fills a second time.
                                rdata.DetailData.Clear();

                                // A worker thread fetches each fill from the trade API so the UI
                                // thread is not blocked. Each finished detail row is posted back
                                // through the Dispatcher.
                                new Thread(() =>
                                {
                                    try
                                    {
                                        for (int i = 0; i < count; i++)
                                        {
                                            TCTradeWrapperAPILib.RptFilledOrder obj_filledOrder = new TCTradeWrapperAPILib.RptFilledOrder();

                                            string rID = report.GetFilledOrderReportID(i);

                                            // Fills obj_filledOrder for the fill's report ID. Only
                                            // a return value of 1 produces a detail row; any other
                                            // value skips that fill.
                                            int ret = ToggleButtons.TradeAPI.GetReportData(0, rID, obj_filledOrder);

                                            if (ret == 1)
                                            {
                                                string transactDate = "";
                                                string transactTime = "";
                                                // A report date of 0 shows "-" as the date and takes
                                                // the time from the parent report's TransactTime.
                                                // The other branch uses the fill's own TransactTime.
                                                if (report.TransactDate == 0)
                                                {
                                                    try
                                                    {
                                                        transactDate = "-";
                                                        // TransactTime is packed as HHMMSS. For example,
                                                        // 93015 gives 93015/10000%100 = 9, 93015/100%100 =
                                                        // 30 and 93015%100 = 15, so "09:30:15". The result
                                                        // is parsed as UTC and shown as local time.
                                                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                                                        transactTime = DateTime.SpecifyKind(DateTime.Parse(transactTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // If the packed time does not parse, the time is
                                                        // left empty and the date stays "-".
                                                        transactTime = "";
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        // An eight-digit yyyyMMdd value is split into
                                                        // yyyy/MM/dd so that DateTime.Parse can read it
                                                        // together with the time.
                                                        transactDate = report.TransactDate.ToString();
                                                        if (transactDate.Length >= 8)
                                                            transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                                                        transactTime = string.Format("{0:00}:{1:00}:{2:00}", obj_filledOrder.TransactTime / 10000 % 100, obj_filledOrder.TransactTime / 100 % 100, obj_filledOrder.TransactTime % 100);
                                                        // The date and time are parsed together as UTC and
                                                        // converted to local time as a pair, so the shown
                                                        // local date can differ from the stored date near
                                                        // midnight.
                                                        DateTime dt = DateTime.Parse(transactDate + " " + transactTime);
                                                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                                        transactDate = dt.ToLocalTime().ToString("yyyy/MM/dd");
                                                        transactTime = dt.ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // If parsing fails, the time is left empty while
                                                        // transactDate keeps whatever string it had reached.
                                                        transactTime = "";
                                                    }
                                                }
                                               

                                                // Only order types 5 and 6 carry the report's
                                                // trailing amount. Every other order type leaves the
                                                // field empty.
                                                string trailingAmount = "";
                                                if (report.OrderType == 5 || report.OrderType == 6)
                                                {
                                                    if (trailingAmount != "")
                                                        trailingAmount += ",";
                                                    trailingAmount += report.TrailingAmount;
                                                }
                                                int slicedType = 0;
                                                // A missing or non-numeric SlicedType item gives 0,
                                                // because int.TryParse sets its out value to 0 when
                                                // it fails.
                                                int.TryParse(report.GetItemData("SlicedType"), out slicedType);
                                                string SpreadType = report.GetItemData("SpreadType");
                                                // An empty SpreadType becomes "0", the same value
                                                // that SetFilter and the product popup treat as no
                                                // spread.
                                                if (SpreadType == "")
                                                    SpreadType = "0";
                                                Util.InstrumentInfo ii = Util.GetInstrumentInfo(obj_filledOrder.Symbol);
                                                int newStep = -1;
                                                decimal tickSize = 0;
                                                string displayPrice = "";
                                                // When the tick size parses, its decimal places set
                                                // the display precision plus one. For example, tick
                                                // "0.05" gives newStep 4-1-1 = 2, so the price is
                                                // shown with 3 decimals. A MatchedPrice of
                                                // long.MinValue means no price and is shown as
                                                // empty.
                                                if (decimal.TryParse(ii.TickSize, out tickSize))
                                                {
                                                    string know = tickSize.ToString();

                                                    if (know.IndexOf('.') > 0)
                                                        newStep = know.Length - know.IndexOf('.') - 1;
                                                    else
                                                        newStep = 0;
                                                    displayPrice = obj_filledOrder.MatchedPrice == long.MinValue ? "" : Util.ConvertToDisplay2(obj_filledOrder.Symbol, obj_filledOrder.MatchedPrice, true, newStep + 1);
                                                }
                                                else
                                                {
                                                    // Without a parseable tick size, the price goes
                                                    // through the default ConvertToDisplay formatting.
                                                    displayPrice = obj_filledOrder.MatchedPrice == long.MinValue ? "" : Util.ConvertToDisplay(obj_filledOrder.Symbol, obj_filledOrder.MatchedPrice);
                                                }
                                                string setPriAdj = Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;

                                                // The detail row is a ReportData that mixes fill
                                                // fields (ID, side, matched quantity and price,
                                                // symbol) with parent-report fields (broker,
                                                // account, order type, time in force, error code).
                                                // Strike price and call/put are filled only for
                                                // symbols containing "TC.O.".
                                                ReportData reportDetail = new ReportData(transactDate, transactTime, report.BrokerID, report.Account, obj_filledOrder.ReportID, TCoreAPI.Util.GetProductShowName(obj_filledOrder.Symbol), obj_filledOrder.Side.ToString(), obj_filledOrder.PositionEffect, "", 0, obj_filledOrder.MatchedQty, "", "",
                                                    displayPrice, "", "", obj_filledOrder.UserKey1, report.OrderType, report.TimeInForce, obj_filledOrder.OrderID, trailingAmount,
                                                    obj_filledOrder.GetItemData("ItsOdSeq"), report.ExecType, 0,
                                                    obj_filledOrder.Symbol.Contains("TC.O.") ? (obj_filledOrder.StrikePrice < 0 ? "" : Util.ConvertToDisplay(obj_filledOrder.Symbol, report.StrikePrice)) : "",
                                                    obj_filledOrder.Symbol.Contains("TC.O.") ? (obj_filledOrder.CallPut.ToString()) : "", obj_filledOrder.Symbol, obj_filledOrder.SymbolA, obj_filledOrder.SymbolB,
                                                    "", report.TouchCondition, 0, report.ErrorCode, slicedType, report.Strategy, report.UserKey1, SpreadType, setPriAdj);

                                                // DetailData is shown by the grid, so it is changed
                                                // on the UI thread. Posts at the same priority run
                                                // in the order they were queued, so the fills appear
                                                // in loop order.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        rdata.DetailData.Add(reportDetail);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                    }
                                                }));
                                            }
                                            
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }).Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Captures the row under the cursor at the press, before the click changes the selection,
        /// so that myDataGrid_MouseLeftButtonUp knows which row's details to toggle.
        /// </summary>
        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rowobj = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        private void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Opens the modal EditOrderWindow for the selected report, only when its change button is
        /// enabled and some quantity is still open. The window is owned by the window that contains
        /// this control. Button_Click calls it.
        /// </summary>
        private void ShowChangeQtyPriceWindow()
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    ReportData rdata = myDataGrid.SelectedItem as ReportData;
                    if (rdata != null)
                    {
                        if (rdata.ChangeBtnEnable && rdata.LeavesQty > 0)
                        {
                            EditOrderWindow win = new EditOrderWindow(rdata);
                            win.Owner = Window.GetWindow(this);
                            win.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Saves the layout and broadcasts OrderManager_ChangeDisplayIndex only when the save
        /// succeeded. SaveColumnSetting returns false when two columns report the same display
        /// index, and then neither the save nor the broadcast happens.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                bool result = SaveColumnSetting();
                if (result)
                    Func.SendMessage(this, Define.MessageType.NonRecordableForward, null, "OrderManager_ChangeDisplayIndex");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Records the display index of the right-clicked header, or of the right-clicked cell's
        /// column, for the freeze menu item. A right-click outside both leaves frozenColumnIndex as
        /// it was.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Since the selection occurs after the event, we'd loss selection info on a right-click.
                // So, we bypass that by getting the source element right away
                DependencyObject src = (DependencyObject)e.OriginalSource;

                // Keep iterating over the visual tree until we get a cell
                while (src != null && !(src is DataGridCell) && !(src is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    src = VisualTreeHelper.GetParent(src);

                // If the post-loop reference is null (e.g., we clicked in the header),
                // then don't do anything at all.
                if (src == null)
                    return;

                // Check if we're on the headers
                if (src as System.Windows.Controls.Primitives.DataGridColumnHeader != null)
                {
                    System.Windows.Controls.Primitives.DataGridColumnHeader cellInfo = src as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    frozenColumnIndex = cellInfo.DisplayIndex;

                    return;
                }

                // Now, we know it should be a cell, so cast it
                if (src as DataGridCell != null)
                {
                    DataGridCell cellInfo = src as DataGridCell;
                    frozenColumnIndex = cellInfo.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Forwards OrderManager_ChangeAccount with a fixed account string as its data.
        /// </summary>
        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, Define.MessageType.NonRecordableForward, "1999_2-0000325", "OrderManager_ChangeAccount");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Opens an OrderReport for a fixed string inside a new non-modal window owned by the main
        /// window.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrderReport win = new OrderReport("1999_2-0001266");
                Window rrr = new Window();
                rrr.Owner = Application.Current.MainWindow;
                rrr.Content = win;
                rrr.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Acts only on changes of visibility. Going from hidden to visible calls RegisterUC, which
        /// does its work once; going to hidden only records the state.
        /// </summary>
        void UserControl2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (!isVisible && (bool)e.NewValue == true)
                {
                    isVisible = true;
                    RegisterUC();
                    if (!havdSendReady)
                    {
                        havdSendReady = true;
                    }
                }
                else if (isVisible && (bool)e.NewValue == false)
                {
                    isVisible = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// The Loaded event also calls RegisterUC. isFirstLoad turns whichever call comes second
        /// into a no-op.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RegisterUC();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Runs once, at the first Loaded or show, and configures the control from its Tag. Its
        /// parsed report type decides which messages this instance hears, so it must run before
        /// those messages can arrive here.
        /// </summary>
        private void RegisterUC()
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    if (view != null)    
                        view.GroupDescriptions.Clear();

                    // With no Tag, the default "0,0:1,1,0" gives reportType 0 and listType "0".
                    // The second part "1,1,0" keeps cancel-all, shows the type panel and hides the
                    // group button; because the panel is visible, radioBtn0 then sets the list
                    // type.
                    string strTag = "";
                    if (this.Tag != null)
                    {
                        strTag = this.Tag.ToString();
                    }
                    else
                    {
                        strTag = "0,0:1,1,0";
                    }
                    // The Tag has colon-separated parts: "reportType,listType", then button and
                    // panel flags, then optional per-column flags. int.Parse throws on a
                    // non-numeric report type. isFirstLoad is already false by then, so the setup
                    // is not retried.
                    string[] arrTag = strTag.Split(':');
                    string[] arrReportType = arrTag[0].Split(',');
                    reportType = int.Parse(arrReportType[0]);
                    listType = arrReportType[1];

                    // Single and group views register different create/delete/loading names, so
                    // each responds only to the load cycle for its own report map.
                    if (reportType == 0)
                    {
                        Func.RegisterMessage(this, "OrderManager_CreateView", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteView", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReport", false);
                    }
                    else if (reportType == 1)
                    {
                        Func.RegisterMessage(this, "OrderManager_CreateViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReportGroup", false);
                    }

                    // TargetSymbolList is a comma-separated symbol list. An empty value passes
                    // null, meaning no symbol list is used for product types 3 and 4.
                    string listFilter = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (listFilter == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        List<string> list_symbol = listFilter.Split(',').ToList<string>();
                        SetFilter(list_symbol);
                    }
                    // The third part holds one flag per Columns position. "0" collapses that
                    // column, positions past the column count are ignored, and a "0" at position 0
                    // also hides the cancel-all button.
                    if (arrTag.Count() > 2)
                    {
                        string[] tags = arrTag[2].Split(',');
                        for (int i = 0; i < tags.Count(); i++)
                        {
                            if (tags[i] == "0")
                            {
                                if (i < myDataGrid.Columns.Count)
                                    myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                                if (i == 0)
                                    btn_allcancel.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }
                    // With commas, the second part is a list of flags: cancel-all button, type
                    // panel ("1" shows it, "0" hides it) and group button. A single "0" with no
                    // comma collapses row 1 of myGrid instead.
                    if (arrTag.Count() > 1)
                    {
                        if (arrTag[1].IndexOf(',') >= 0)
                        {
                            string[] tags = arrTag[1].Split(',');
                            if (tags.Count() == 0)
                                return;
                            if (tags[0] == "0")
                                btn_allcancel.Visibility = System.Windows.Visibility.Collapsed;

                            if (tags.Count() >= 2)
                            {
                                if (tags[1] == "1")
                                    statkPanel_type.Visibility = System.Windows.Visibility.Visible;
                                if (tags[1] == "0")
                                    statkPanel_type.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            if (tags.Count() >= 3)
                            {
                                if (tags[2] == "0")
                                {
                                    btn_group.Visibility = System.Windows.Visibility.Collapsed;
                                    txt_group.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            if (arrTag[1] == "0")
                            {
                                myGrid.RowDefinitions[1].Height = new GridLength(0);
                            }
                        }
                    }
                    // When the type panel is shown, the first radio button's Tag overrides the
                    // list type from the Tag, and the filter runs again with it.
                    if (this.statkPanel_type.Visibility == System.Windows.Visibility.Visible)
                    {
                        radioBtn0.IsChecked = true;
                        listType = radioBtn0.Tag.ToString();
                        SetFilter(null);
                    }

                    // The menu is built once here. myDataGrid_ContextMenuOpening then relabels its
                    // first item each time it opens.
                    this.myDataGrid.ContextMenu = CreateContentMenu();
                    this.myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);

                    // Restoring the saved layout must not count as a user reorder; RestoreColumnSetting
                    // detaches the handler around it itself.
                    RestoreColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Sets the connection flag on command messages of type 2 with code 1. Every other type and
        /// code is ignored.
        /// </summary>
        void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 1:

                            isConnected = true;

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Switches the list type, clears the selection, unbinds the grid and swaps in an empty
        /// collection. The worker thread only posts the refill, which runs on the UI thread at
        /// ContextIdle. Because isExecutionReport is false, matching reports are appended in
        /// list_all_report order.
        /// </summary>
        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton btn = sender as RadioButton;
                listType = btn.Tag.ToString();

                myDataGrid.SelectedIndex = -1;

                myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                reportDatas = new ObservableCollection<ReportData>();
                new Thread(() =>
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        SetFilter(null, false);
                        myDataGrid.ItemsSource = reportDatas;
                    }));
                }).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows, keeps or removes reports in reportDatas. _reporData rechecks a single report;
        /// null rechecks a copy of Common.list_all_report taken under its lock. _list_symbol
        /// supplies prefixes for product types 3 and 4. _isExecutionReport puts newly shown reports
        /// at the top (true) or appends them (false).
        /// </summary>
        public void SetFilter(List<string> _list_symbol = null, bool _isExecutionReport = true, ReportData _reporData = null)
        {
            ReportDataQueue.Enqueue(_reporData);
            listsymbolQueue.Enqueue(_list_symbol);
            isExecutionReportQueue.Enqueue(_isExecutionReport);

            // Only the outermost call drains the queues. isfilter is cleared only after every
            // queued request is processed (or one throws), so a nested call never runs a second
            // loop over reportDatas.
            if (!isfilter)
            {
                isfilter = true;
                try
                {
                while (ReportDataQueue.Count != 0)
                {
                    ReportData _reportData = ReportDataQueue.Dequeue();
                    List<string> list_symbol = listsymbolQueue.Dequeue();
                    bool isExecutionReport = isExecutionReportQueue.Dequeue();
                    {
                        // Works on a local list, so the shared report list is locked only for as
                        // long as the copy takes.
                        List<ReportData> list_RportData = new List<ReportData>();
                        if (_reportData != null)
                        {
                            list_RportData.Add(_reportData);
                        }
                        else
                        {
                            lock (Common.list_all_report)
                            {
                                list_RportData = Common.list_all_report.ToList<ReportData>();
                            }
                        }
                        foreach (ReportData rdata in list_RportData)
                        {
                            // isShowReport holds only the list-type rule. The symbol, account,
                            // group and product rules below are checked separately, and every rule
                            // must pass for a report to appear.
                            bool isShowReport = false;

                            // List types: "0" shows all; "1" needs ExecType in list_execType1 and
                            // open quantity; "2" needs fills; "3", "4", "7", "8" and "9" need
                            // ExecType in the matching ToggleButtons list; "5" needs ExecType 3 to
                            // 7 and fills; "6" needs BtnEnable. Any other code shows nothing.
                            if (listType == "0")
                            {
                                isShowReport = true;
                            }
                            else if (listType == "1" && ToggleButtons.list_execType1.Contains(rdata.ExecType) && rdata.LeavesQty > 0)
                            {
                                isShowReport = true;
                            }
                            else if (listType == "2" && rdata.CumQty > 0)
                            {
                                isShowReport = true;
                            }
                            else if (listType == "3" && ToggleButtons.list_execType3.Contains(rdata.ExecType))
                            {
                                isShowReport = true;
                            }
                            else if (listType == "4" && ToggleButtons.list_execType4.Contains(rdata.ExecType))
                            {
                                isShowReport = true;
                            }
                            else if (listType == "5" && (rdata.ExecType == 3 || rdata.ExecType == 4 || rdata.ExecType == 5 || rdata.ExecType == 6 || rdata.ExecType == 7) && rdata.CumQty > 0)
                            {
                                isShowReport = true;
                            }
                            else if (listType == "6" && rdata.BtnEnable)
                            {
                                //Can edit
                                isShowReport = true;
                            }
                            else if (listType == "7" && ToggleButtons.list_execType7.Contains(rdata.ExecType))
                            {
                                isShowReport = true;
                            }
                            else if (listType == "8" && ToggleButtons.list_execType8.Contains(rdata.ExecType))
                            {
                                isShowReport = true;
                            }
                            else if (listType == "9" && ToggleButtons.list_execType9.Contains(rdata.ExecType))
                            {
                                isShowReport = true;
                            }

                            // The position, extra-symbol, product and account filters remove a
                            // report outright and skip to the next one, whatever the list type
                            // says.
                            if (enablePositionFilter)
                            {
                                if (Common.list_filter_position_symbol.Count > 0)
                                {
                                    if (!Common.list_filter_position_symbol.Contains(rdata.Symbol))
                                    {
                                        if (reportDatas.Contains(rdata))
                                            reportDatas.Remove(rdata);
                                        continue;
                                    }
                                }
                            }

                            if (list_extra_symbol_filter.Count > 0)
                            {
                                if (!list_extra_symbol_filter.Contains(rdata.Symbol))
                                {
                                    if (reportDatas.Contains(rdata))
                                        reportDatas.Remove(rdata);
                                    continue;
                                }
                            }

                            if (list_filter_symbol.Count > 0)
                            {
                                // The key is SpreadType + "," + Symbol, the same format used by
                                // the product popup's checkbox Tags, so a checked entry matches
                                // its reports exactly.
                                if (!list_filter_symbol.Contains(rdata.SpreadType + ","+ rdata.Symbol))
                                {
                                    if (reportDatas.Contains(rdata))
                                        reportDatas.Remove(rdata);
                                    continue;
                                }
                            }

                            if (list_filter_brokerAcc.Count > 0)
                            {
                                // The key is BrokerID + "-" + Account, matching the account
                                // popup's checkbox Tags.
                                if (!list_filter_brokerAcc.Contains(rdata.BrokerID + "-" + rdata.Account))
                                {
                                    if (reportDatas.Contains(rdata))
                                        reportDatas.Remove(rdata);
                                    continue;
                                }
                            }

                            // A report with a negative ExecType is always removed.
                            if (rdata.ExecType < 0)
                            {
                                if (reportDatas.Contains(rdata))
                                    reportDatas.Remove(rdata);
                            }
                            else
                            {
                                // A report is shown only if its "BrokerID-Account" belongs to the
                                // account set of the current ToggleButtons.groupID. If that group
                                // has no entry, every report is removed.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(rdata.BrokerID + "-" + rdata.Account))
                                    {
                                        // Product type 0 accepts any symbol, 1 accepts symbols
                                        // containing "TC.S.", and 2 accepts symbols containing
                                        // "TC.F.", "TC.F2." or "TC.FO.". A type 1 or 2 report
                                        // whose symbol does not match falls through to the later
                                        // branches, which remove it.
                                        if (ToggleButtons.productType == 0) // all
                                        {
                                            if (isShowReport)
                                            {
                                                if (!reportDatas.Contains(rdata))
                                                {
                                                    // A report already in the list keeps its place. A
                                                    // new one goes to the top for execution-report
                                                    // updates or to the end for full rebuilds.
                                                    if (isExecutionReport)
                                                        reportDatas.Insert(0, rdata);
                                                    else
                                                        reportDatas.Add(rdata);
                                                }
                                            }                                                
                                            else
                                            {
                                                if (reportDatas.Contains(rdata))
                                                    reportDatas.Remove(rdata);
                                            }
                                        }
                                        else if (ToggleButtons.productType == 1 && rdata.Symbol.Contains("TC.S.")) // stock
                                        {
                                            if (isShowReport)
                                            {
                                                if (!reportDatas.Contains(rdata))
                                                {
                                                    if (isExecutionReport)
                                                        reportDatas.Insert(0, rdata);
                                                    else
                                                        reportDatas.Add(rdata);
                                                }
                                            }                                                
                                            else
                                            {
                                                if (reportDatas.Contains(rdata))
                                                    reportDatas.Remove(rdata);
                                            }
                                        }
                                        else if (ToggleButtons.productType == 2 && (rdata.Symbol.Contains("TC.F.") || rdata.Symbol.Contains("TC.F2.") || rdata.Symbol.Contains("TC.FO."))) // futures
                                        {
                                            if (isShowReport)
                                            {
                                                if (!reportDatas.Contains(rdata))
                                                {
                                                    if (isExecutionReport)
                                                        reportDatas.Insert(0, rdata);
                                                    else
                                                        reportDatas.Add(rdata);
                                                }
                                            }
                                                
                                            else
                                            {
                                                if (reportDatas.Contains(rdata))
                                                    reportDatas.Remove(rdata);
                                            }
                                        }
                                        else if (list_symbol == null || list_symbol.Count == 0)
                                        {
                                            // With no symbol list, product type 3 accepts symbols
                                            // containing any of the six listed prefixes. Any other
                                            // product type reaching this point is removed.
                                            if (ToggleButtons.productType == 3 && (rdata.Symbol.Contains("TC.O.") || rdata.Symbol.Contains("TC.F.") || rdata.Symbol.Contains("TC.S.") || rdata.Symbol.Contains("TC.F2.") || rdata.Symbol.Contains("TC.O2.") || rdata.Symbol.Contains("TC.FO.")))
                                            {
                                                if (isShowReport)
                                                {
                                                    if (!reportDatas.Contains(rdata))
                                                    {
                                                        if (isExecutionReport)
                                                            reportDatas.Insert(0, rdata);
                                                        else
                                                            reportDatas.Add(rdata);
                                                    }
                                                }
                                                    
                                                else
                                                {
                                                    if (reportDatas.Contains(rdata))
                                                        reportDatas.Remove(rdata);
                                                }
                                            }
                                            else
                                            {
                                                if (reportDatas.Contains(rdata))
                                                    reportDatas.Remove(rdata);
                                            }
                                        }
                                        else
                                        {
                                            // With a symbol list, a symbol is matched by its first
                                            // four and first three dot-separated parts. For
                                            // example, "TC.F.A.B.C" gives "TC.F.A.B" and "TC.F.A".
                                            // Symbols with fewer than four parts are removed.
                                            string[] no = rdata.Symbol.Split('.');
                                            if (no.Length < 4)
                                            {
                                                if (reportDatas.Contains(rdata))
                                                    reportDatas.Remove(rdata);
                                                continue;
                                            }
                                            string symbol1 = string.Format("{0}.{1}.{2}.{3}", no[0], no[1], no[2], no[3]);
                                            string symbol2 = string.Format("{0}.{1}.{2}", no[0], no[1], no[2]);
                                            // Type 3 accepts option and spread prefixes or a
                                            // prefix match in the symbol list. Type 4 accepts only
                                            // prefix matches. Every other product type is removed.
                                            if (ToggleButtons.productType == 3) // options
                                            {
                                                if (rdata.Symbol.Contains("TC.O.") || rdata.Symbol.Contains("TC.O2.") || rdata.Symbol.Contains("TC.FO.") || list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))
                                                {
                                                    if (isShowReport)
                                                    {
                                                        if (!reportDatas.Contains(rdata))
                                                        {
                                                            if (isExecutionReport)
                                                                reportDatas.Insert(0, rdata);
                                                            else
                                                                reportDatas.Add(rdata);
                                                        }
                                                    }
                                                        
                                                    else
                                                    {
                                                        if (reportDatas.Contains(rdata))
                                                            reportDatas.Remove(rdata);
                                                    }
                                                }
                                                else
                                                {
                                                    if (reportDatas.Contains(rdata))
                                                        reportDatas.Remove(rdata);
                                                }
                                            }
                                            else if (ToggleButtons.productType == 4)
                                            {
                                                if (list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))
                                                {

                                                    if (isShowReport)
                                                    {
                                                        if (!reportDatas.Contains(rdata))
                                                        {
                                                            if (isExecutionReport)
                                                                reportDatas.Insert(0, rdata);
                                                            else
                                                                reportDatas.Add(rdata);
                                                        }
                                                    }
                                                        
                                                    else
                                                    {
                                                        if (reportDatas.Contains(rdata))
                                                            reportDatas.Remove(rdata);
                                                    }
                                                }
                                                else
                                                {
                                                    if (reportDatas.Contains(rdata))
                                                        reportDatas.Remove(rdata);
                                                }
                                            }
                                            else
                                            {
                                                if (reportDatas.Contains(rdata))
                                                    reportDatas.Remove(rdata);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The report's account is not in the current group's
                                        // account set.
                                        if (reportDatas.Contains(rdata))
                                            reportDatas.Remove(rdata);
                                    }
                                }
                                else
                                {
                                    // The current groupID has no entry in
                                    // Common.dict_groupID_showAcc.
                                    if (reportDatas.Contains(rdata))
                                        reportDatas.Remove(rdata);
                                }
                            }
                        }
                    }
                }
                }
                finally
                {
                    // Cleared after all queued requests are drained, or when one throws, so later
                    // calls drain the queues again.
                    isfilter = false;
                }
            }
            
            
        }

        /// <summary>
        /// Branches on Group.ToString(). An exception in any branch, such as a parse failure or a
        /// null MsgData, is logged and ends the handling of that message.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Drops from the shared position-symbol list every symbol that has no row marked
                // IsShow in UserControl4.self's grid, then rebuilds. It iterates over a copy, so
                // removing items during the loop is allowed.
                if (Group.ToString() == "OrderManager_FilterPositionSymbol")
                {
                    if (enablePositionFilter)
                    {
                        foreach (string symbol in Common.list_filter_position_symbol.ToList<string>())
                        {
                            bool isshow = false;
                            foreach (PositionData item in UserControl4.self.myDataGrid.Items)
                            {
                                if (item.Symbol == symbol && item.IsShow)
                                {
                                    isshow = true;
                                    break;
                                }
                            }
                            if (!isshow)
                            {
                                Common.list_filter_position_symbol.Remove(symbol);
                            }
                        }

                        // The grid shows nothing from the moment it is unbound until the posted
                        // refill runs and rebinds it with the refilled collection.
                        myDataGrid.ItemsSource = null;
                        reportDatas.Clear();
                        reportDatas = new ObservableCollection<ReportData>();
                        new Thread(() =>
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                SetFilter(null, false);
                                myDataGrid.ItemsSource = reportDatas;
                            }));
                        }).Start();
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingReport" || Group.ToString() == "OrderManager_ShowLoadingReportGroup")
                {
                    // Shows the loading overlay with a gif under AppDictionariesRPath. The
                    // matching CreateView message hides it.
                    border_loading.Visibility = Visibility.Visible;

                    string str_filepath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + str_filepath + "Images/loading.gif";
                }
                else if (Group.ToString() == "OrderManager_DeleteView" || Group.ToString() == "OrderManager_DeleteViewGroup")
                {
                    // Unbinds the grid. CreateView rebinds it only when ItemsSource is still null.
                    myDataGrid.ItemsSource = null;
                }
                else if (Group.ToString() == "OrderManager_CreateView" || Group.ToString() == "OrderManager_CreateViewGroup")
                {
                    // Refilters with TargetSymbolList without clearing reportDatas, so rows
                    // already present stay in place and only missing ones are appended or removed.
                    string listFilter = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (listFilter == "")
                    {
                        SetFilter(null, false);
                    }
                    else
                    {
                        List<string> list_symbol = listFilter.Split(',').ToList<string>();
                        SetFilter(list_symbol, false);
                    }
                    if (myDataGrid.ItemsSource == null)
                        myDataGrid.ItemsSource = reportDatas;
                    border_loading.Visibility = Visibility.Collapsed;
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "end view start"});
                }
                else if (Group.ToString() == "OrderManager_ChangeDisplayIndex")
                {
                    // Another panel changed its column order. Restoring here with the handler
                    // detached (RestoreColumnSetting does it) stops this panel from re-saving and
                    // re-broadcasting, which would echo back and forth.
                    RestoreColumnSetting();
                }
                else if (Group.ToString() == "OrderManager_BindingReportData")
                {

                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is a comma-separated symbol list, and an empty string means none.
                    // Newly matching reports are inserted at the top.
                    string listFilter = MsgData.ToString();
                    if (listFilter == "")
                    {
                        SetFilter(null, true);
                    }
                    else
                    {
                        List<string> list_symbol = listFilter.Split(',').ToList<string>();
                        SetFilter(list_symbol, true);
                    }

                }
                else if (Group.ToString() == "OrderManager_RefreshReportDataByGroupType")
                {
                    // MsgData is a comma-separated list of list types. The view refilters only if
                    // its own listType is in it, after committing any cell edit in progress.
                    string[] arrGrpTypes = MsgData.ToString().Split(',');
                    if (arrGrpTypes.Contains(listType))
                    {
                        myDataGrid.CommitEdit();                        
                        SetFilter(null, true);
                    }
                }                
                else if(Group.ToString() == "OrderManager_RefreshReportData" || Group.ToString() == "OrderManager_RefreshReportData_Now" || Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_UpdateExtraSymbolFilter")
                {

                    // When a group is set, a refresh applies only if MsgData names that same
                    // group, and a null or empty MsgData is ignored. With no group set, every
                    // refresh applies.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                            return;
                        string target_groupID = MsgData.ToString();                        
                        if (target_groupID != ToggleButtons.groupID)
                            return;                
                    }

                    myDataGrid.ItemsSource = null;
                    reportDatas.Clear();
                    reportDatas = new ObservableCollection<ReportData>();
                    new Thread(() =>
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            SetFilter(null, false);
                            myDataGrid.ItemsSource = reportDatas;
                        }));
                    }).Start();
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // Sets the static product type shared through ToggleButtons. No refilter
                    // happens in this branch.
                    int productType = int.Parse(MsgData.ToString());
                    ToggleButtons.productType = productType;
                }
                else if (Group.ToString() == "OrderManager_ReportFreezeColumn")
                {
                    // Applies the frozen count broadcast by subitem_Click in another instance.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ReportColumnIndex")
                {
                    // The detach/reattach pattern of RestoreColumnSetting, so that applying the
                    // shared column info is not treated as a user reorder.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_ReportColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // These two messages enable and disable the cancel-all button.
                    btn_allcancel.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_allcancel.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Collects each distinct ReportID among the grid's items whose BtnEnable is true. Sliced
        /// orders (SlicedType &gt; 0) go to the front of the list handed to Parallel.ForEach, and
        /// the rest follow.
        /// </summary>
        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> list_reportID = new List<string>();
                List<string> list_swing = new List<string>();
                foreach (ReportData item in myDataGrid.Items)
                {
                    if (item.BtnEnable == true)
                    {
                        // Several rows can share a ReportID, and each ID is cancelled only once.
                        if (list_reportID.Contains(item.ReportID))
                        {
                            continue;
                        }

                        if (item.SlicedType > 0)
                            list_reportID.Insert(0, item.ReportID);
                        else
                            list_reportID.Add(item.ReportID);
                    }
                }

                // Cancels are issued concurrently. When the API returns an error, CancelReport
                // shows its modal dialog through the Dispatcher on the UI thread.
                Parallel.ForEach(list_reportID, (reportID) =>
                {
                    CancelReport(reportID);
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The button's Tag carries the ReportID to cancel. A button without a Tag does nothing.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string rID = btn.Tag.ToString();
                    CancelReport(rID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Replaces a single-mode report that still has open quantity with ReplaceExecType 6. Only
        /// Common.reportMap is searched, so group reports are not found here.
        /// </summary>
        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string rID = btn.Tag.ToString();
                    if (Common.reportMap.ContainsKey(rID))
                    {
                        TCTradeWrapperAPILib.RPTExecutionReport originalReport = Common.reportMap[rID];

                        if (originalReport.LeavesQty > 0)
                        {
                            TCTradeWrapperAPILib.NOPReplaceOrder replaceNOP = new TCTradeWrapperAPILib.NOPReplaceOrder();
                            replaceNOP.ReplaceExecType = 6;
                            replaceNOP.ReportID = originalReport.ReportID;
                            int timeInForce = 0; //ROD
                            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[btn_market_Click] brokerid=" + originalReport.BrokerID + " account=" + originalReport.Account + " symbol=" + originalReport.Symbol + " GetOrderTypeMatrix start..." });
                            string orderTypeStr = ToggleButtons.TradeAPI.GetOrderTypeMatrix(originalReport.BrokerID, originalReport.Account, originalReport.Symbol, 0);
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[btn_market_Click] brokerid=" + originalReport.BrokerID + " account=" + originalReport.Account + " symbol=" + originalReport.Symbol + " GetOrderTypeMatrix=" + orderTypeStr });
                            // The order-type matrix has the form "TYPE:TIF,TIF;TYPE:...". For
                            // example, "LIMIT:ROD;MARKET:IOC,FOK" maps MARKET to IOC and FOK,
                            // giving TimeInForce 2. Empty entries are skipped; an entry without
                            // ':' throws, and no replace is sent.
                            string[] listOrderType = orderTypeStr.Split(';');
                            foreach (string item in listOrderType)
                            {
                                if (item == "")
                                    continue;
                                string[] orderTypeInfo = item.Split(':');
                                List<string> tifList = orderTypeInfo[1].Split(',').ToList<string>();
                                dict[orderTypeInfo[0]] = tifList;
                            }

                            // The first of ROD, IOC or FOK listed for MARKET sets 1, 2 or 3; if
                            // MARKET lists none of them, the value stays 0. With no MARKET entry
                            // at all, the value is 2.
                            if (dict.ContainsKey("MARKET"))
                            {
                                List<string> list_tif = dict["MARKET"];
                                if (list_tif.Contains("ROD")) timeInForce = 1;
                                else if (list_tif.Contains("IOC")) timeInForce = 2;
                                else if (list_tif.Contains("FOK")) timeInForce = 3;
                            }
                            else
                            {
                                timeInForce = 2;
                            }

                            replaceNOP.TimeInForce = timeInForce;
                            int ret = ToggleButtons.TradeAPI.ReplaceOrder(replaceNOP);
                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, new string[] { "ReplaceOrder ReportID=" + replaceNOP.ReportID + " ReplaceExecType=" + replaceNOP.ReplaceExecType + " TimeInForce=" + replaceNOP.TimeInForce + " ret=" + ret });
                            // A negative return is turned into text by Util.GetNewOrderErrorMsg,
                            // logged, and shown in a modal dialog with only an OK button.
                            if (ret < 0)
                            {
                                string msg = Util.GetNewOrderErrorMsg(ret);
                                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "ReplaceOrder error message = " + msg + " ReportID = " + replaceNOP.ReportID });

                                TCoreAPI.DialogWindow jj = new TCoreAPI.DialogWindow(false);
                                jj.Owner = Application.Current.MainWindow;
                                jj.txtBlock1.Text = msg;
                                jj.btn_no.Visibility = Visibility.Collapsed;
                                jj.btn_ok.Margin = new Thickness(0);
                                jj.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reuses the existing SetGroupWindow.self if there is one, pointing it at this report
        /// control and clearing its position parent. Otherwise it creates a new one with argument
        /// 1, owned by Prop.MainWindow. Either way the window is shown modally.
        /// </summary>
        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SetGroupWindow.self != null)
                {
                    SetGroupWindow.self.parent_report = this;
                    SetGroupWindow.self.parent_position = null;
                    SetGroupWindow.self.ShowDialog();
                }
                else
                {
                    SetGroupWindow win = new SetGroupWindow(1);
                    win.Owner = Prop.MainWindow;
                    win.parent_report = this;
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region"Function"

        /// <summary>
        /// Cancels through ToggleButtons.TradeAPI when it is set. Otherwise it forwards the
        /// ReportID as "Order.UserControl2.CancelReport"; ret then stays 0 and no dialog appears.
        /// </summary>
        private void CancelReport(string reportID)
        {
            try
            {
                int ret = 0;
                if (ToggleButtons.TradeAPI != null)
                {
                    ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CancelReport] reportID=" + reportID + " return=" + ret });
                }
                else if (ToggleButtons.TradeAPI != null)
                {
                    ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[CancelReport] reportID=" + reportID + " return=" + ret });
                }
                else
                {
                    Func.SendMessage(this, Define.MessageType.NonRecordableForward, reportID, "Order.UserControl2.CancelReport");
                }

                // A negative code looks up resource "OrderError.k" + ret; for example, -3 gives
                // "OrderError.k-3". A dialog appears only if that resource is non-empty, and it is
                // posted to the Dispatcher because cancel-all calls this method from worker
                // threads.
                if (ret < 0)
                {
                    string msg = Func.GetResource("OrderError.k" + ret, "").ToString();
                    if (msg != "")
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            TCoreAPI.DialogWindow jj = new TCoreAPI.DialogWindow(false);
                            jj.Owner = Application.Current.MainWindow;
                            jj.txtBlock1.Text = msg;
                            jj.btn_no.Visibility = Visibility.Collapsed;
                            jj.btn_ok.Margin = new Thickness(0);
                            jj.ShowDialog();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// Builds three items whose Tags 1, 3 and 2 choose the action in subitem_Click. The freeze
        /// item must stay at index 0, because myDataGrid_ContextMenuOpening relabels Items[0]. If a
        /// step throws, the menu built so far is returned.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();

            try
            {
                MenuItem freezeItem = new MenuItem();
                freezeItem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                freezeItem.Tag = 1;
                freezeItem.FontSize = 14;
                freezeItem.Click += new RoutedEventHandler(subitem_Click);
                Image imgFreeze = new Image();
                imgFreeze.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                imgFreeze.Height = 18;
                imgFreeze.Width = 18;
                freezeItem.Icon = imgFreeze;
                menu.Items.Add(freezeItem);

                MenuItem exportItem = new MenuItem();
                exportItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                // Tag 3 runs the CSV export in subitem_Click, even though its header resource key
                // is TradeReport.k62.
                exportItem.Tag = 3;
                exportItem.FontSize = 14;
                exportItem.Click += new RoutedEventHandler(subitem_Click);
                Image img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img.Height = 18;
                img.Width = 18;
                exportItem.Icon = img;
                menu.Items.Add(exportItem);
                menu.Items.Add(new Separator());

                MenuItem mItem = new MenuItem();
                mItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                mItem.Tag = 2;
                mItem.FontSize = 14;
                mItem.Click += new RoutedEventHandler(subitem_Click);
                Image img2 = new Image();
                img2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img2.Height = 18;
                img2.Width = 18;
                mItem.Icon = img2;
                menu.Items.Add(mItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return menu;
        }

        /// <summary>
        /// The menu item's Tag, parsed as an integer, picks the action: 1 toggles freezing, 2 opens
        /// column settings and 3 exports CSV.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subitem = sender as MenuItem;
                switch (int.Parse(subitem.Tag.ToString()))
                {
                    case 1://Lock
                        // If columns are already frozen, the index is reset to -1 so the count
                        // becomes 0 (unfreeze). Otherwise columns are frozen up to the last
                        // right-clicked one; right-clicking display index 2 gives
                        // FrozenColumnCount 3. The count is stored and broadcast to the other
                        // instances.
                        if (myDataGrid.FrozenColumnCount > 0)
                            frozenColumnIndex = -1;
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("OrderManager_ReportFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false, null);
                        Func.SendMessage(this, Define.MessageType.NonRecordableForward, myDataGrid.FrozenColumnCount, "OrderManager_ReportFreezeColumn");
                        break;
                    case 2://Column Setting
                        // Converts the mouse position to screen coordinates so the settings window
                        // opens near the menu.
                        Point p5 = Mouse.GetPosition(subitem);
                        Point p6 = subitem.PointToScreen(p5);
                        ShowSettingWindow(p6);
                        break;
                    case 3://export csv
                        // Exports the grid through Common.ExportCsv, titled with resource
                        // TradeReport.k622.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k622", "Report").ToString(), 1);                        
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow modally for this control, placed 70 pixels left of and 100
        /// pixels above the given screen point.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.Top = point.Y - 100;
                window.Left = point.X - 70;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the static ColumnSettingWindow.colDatas to this grid by matching header text to
        /// each entry's Name. Columns without a match keep their visibility. It then saves the
        /// layout without broadcasting it.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dcol = col as DataGridTextColumn;
                    if (dcol != null && dcol.Header != null)
                    {
                        foreach (var uc3col in ColumnSettingWindow.colDatas)
                        {
                            if (dcol.Header.ToString() == uc3col.Name)
                            {
                                dcol.Visibility = uc3col.Check ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                break;
                            }

                            // A text column with an empty header matches the entry named by
                            // resource Quote.k19.
                            if (dcol.Header.ToString() == "" && uc3col.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                dcol.Visibility = uc3col.Check ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                break;
                            }
                        }

                    }
                    else
                    {
                        DataGridTemplateColumn tDCol = col as DataGridTemplateColumn;
                        if (tDCol != null && tDCol.Header != null)
                        {
                            foreach (var uc3col in ColumnSettingWindow.colDatas)
                            {
                                if (tDCol.Header.ToString() == uc3col.Name)
                                {
                                    tDCol.Visibility = uc3col.Check ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                    break;
                                }
                            }
                        }                        
                    }
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Saves two comma lists in Columns order, one entry per text or template column: a
        /// visibility flag (1 only for Visible) and the DisplayIndex. For example, three columns
        /// with the second hidden and the first two swapped give "1,0,1" and "1,0,2". Other column
        /// types are skipped.
        /// </summary>
        private bool SaveColumnSetting()
        {
            try
            {
                List<int> list_visible = new List<int>();
                List<int> list_displayIndex = new List<int>();

                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dcol = col as DataGridTextColumn;
                    if (dcol != null)
                    {
                        list_visible.Add(dcol.Visibility.ToString() == "Visible" ? 1 : 0);
                        // A repeated display index makes the method return false before anything
                        // is written.
                        if (list_displayIndex.Contains(dcol.DisplayIndex))
                            return false;
                        else
                            list_displayIndex.Add(dcol.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn tDCol = col as DataGridTemplateColumn;
                        if (tDCol != null)
                        {
                            list_visible.Add(tDCol.Visibility.ToString() == "Visible" ? 1 : 0);
                            if (list_displayIndex.Contains(tDCol.DisplayIndex))
                                return false;
                            else
                                list_displayIndex.Add(tDCol.DisplayIndex);
                        }
                    }                    
                }

                // List type "2" stores its layout under the Cum keys. Every other list type shares
                // the New keys.
                if (listType == "2")
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleCum", string.Join(",", list_visible.ToArray()), false, null);
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexCum", string.Join(",", list_displayIndex.ToArray()), false, null);                    
                }
                else
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleNew", string.Join(",", list_visible.ToArray()), false, null);
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexNew", string.Join(",", list_displayIndex.ToArray()), false, null);
                }
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return true;
        }

        /// <summary>
        /// Applies the stored visibility and order for the current list type. The handler is
        /// detached first so the restore is not saved and broadcast as a user change; it is
        /// reattached after the try block, even if the restore throws.
        /// </summary>
        private void RestoreColumnSetting()
        {
            myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

            try
            {
                string visibleCol = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleNew", "").ToString();
                string indexCol = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexNew", "").ToString();

                if (listType == "2")
                {//cumexec
                    visibleCol = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleCum", "").ToString();
                    indexCol = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexCum", "").ToString();
                }

                if (visibleCol != "")
                {
                    var t1 = visibleCol.Split(',');
                    var t2 = new List<string>(t1);

                    // If the stored layout lists fewer columns than the grid has, the extra
                    // columns are hidden and placed at the end. For example, 3 stored flags and 5
                    // columns add "0","0" and display indexes 3 and 4. This padding happens only
                    // when visibility data exists.
                    if (t2.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - t1.Length; i++)
                        {
                            t2.Add("0");

                            indexCol += "," + (t1.Length - 1 + i);
                        }
                    }

                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn dcol = col as DataGridTextColumn;
                        if (dcol != null)
                        {
                            var q = myDataGrid.Columns.IndexOf(dcol);

                            // A column whose position is beyond the stored list keeps its current
                            // visibility.
                            if (t2.Count > q)
                            {
                                if (t2[q] == "0")
                                    dcol.Visibility = System.Windows.Visibility.Collapsed;
                                else
                                    dcol.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn tDCol = col as DataGridTemplateColumn;
                            if (tDCol != null)
                            {
                                var q = myDataGrid.Columns.IndexOf(tDCol);

                                if (t2.Count > q)
                                    tDCol.Visibility = t2[q] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }

                if (indexCol != "")
                {
                    // The stored list gives the display index of each column in Columns order, and
                    // ss inverts it so that ss[display] = column. For example, "2,0,1" gives ss =
                    // [1,2,0], so column 1 is shown first. An index outside the grid throws and is
                    // logged, which can leave the order partly applied.
                    var t = indexCol.Split(',');

                    var ss = new int[t.Length];
                    for (int i = 0; i < t.Length; ++i)
                        ss[int.Parse(t[i])] = i;

                    for (int i = 0; i < ss.Length; i++)
                    {
                        myDataGrid.Columns[ss[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // Reattached here, outside the try block, so a failed restore still leaves layout
            // saving connected.
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
        }
        #endregion
        /// <summary>
        /// Relabels the first menu item as release or freeze, with a matching icon, according to
        /// whether any columns are currently frozen.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid reportListView = sender as DataGrid;

                //調整移動與釋放移動文字
                if (reportListView != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem item = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image imgUnfreeze = new Image();
                        imgUnfreeze.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        imgUnfreeze.Height = 18;
                        imgUnfreeze.Width = 18;
                        item.Icon = imgUnfreeze;
                    }
                    else
                    {
                        MenuItem item = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image imgFreeze = new Image();
                        imgFreeze.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        imgFreeze.Height = 18;
                        imgFreeze.Width = 18;
                        item.Icon = imgFreeze;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Marks a double-click on the button as handled so it goes no further.
        /// </summary>
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A row button opens the edit window for the selected report.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ShowChangeQtyPriceWindow();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Submits an inline price/quantity change for the report whose ReportID is in the button's
        /// Tag, searched in reportDatas, but only while the button is visible. Afterwards the
        /// inline editor is hidden whether or not a request was sent.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                ReportData rdata = null;
                if (btn.Visibility == Visibility.Visible)
                {
                    string reportID = btn.Tag.ToString();                    
                    foreach (ReportData item in reportDatas)
                    {
                        if (item.ReportID == reportID)
                        {
                            rdata = item;
                            break;
                        }
                    }
                }

                if (rdata != null)
                {
                    // kind 0 means price only, 1 quantity only, 2 both, and -1 nothing changed (no
                    // request). Order type 1 checks quantity, 2 the order price, 3 and 7 the stop
                    // price, and 4 and 8 both prices; any other type stays -1.
                    int kind = -1;
                    // For example, LeavesQty 5 and OrderQty_Change 3 give orgQty 2, which is
                    // passed along with the kind.
                    int orgQty = rdata.LeavesQty - rdata.OrderQty_Change;
                    long orgPrice = 0;
                    long orgStopPrice = 0;
                    switch (rdata.OrderType)
                    {
                        case 1:
                            if (rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 1;
                            break;
                        case 2:
                            // The edited display prices are converted to trade units through
                            // Util.ConvertToTrade before they are sent.
                            orgPrice = Util.ConvertToTrade(rdata.Symbol, rdata.OrderPrice_Change);                            
                            if (rdata.OrderPrice != rdata.OrderPrice_Change && rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 2;
                            else if (rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 1;
                            else if (rdata.OrderPrice != rdata.OrderPrice_Change)
                                kind = 0;
                            break;
                        case 3:
                        case 7:
                            orgStopPrice = Util.ConvertToTrade(rdata.Symbol, rdata.StopPrice_Change);
                            if (rdata.StopPrice != rdata.StopPrice_Change && rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 2;
                            else if (rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 1;
                            else if (rdata.StopPrice != rdata.StopPrice_Change)
                                kind = 0;
                            break;
                        case 4:
                        case 8:
                            orgPrice = Util.ConvertToTrade(rdata.Symbol, rdata.OrderPrice_Change);
                            orgStopPrice = Util.ConvertToTrade(rdata.Symbol, rdata.StopPrice_Change);
                            if ((rdata.OrderPrice != rdata.OrderPrice_Change || rdata.StopPrice != rdata.StopPrice_Change) && rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 2;
                            else if (rdata.LeavesQty != rdata.OrderQty_Change)
                                kind = 1;
                            else if (rdata.OrderPrice != rdata.OrderPrice_Change || rdata.StopPrice != rdata.StopPrice_Change)
                                kind = 0;
                            break;
                    }

                    if (kind >= 0)
                        EditOrderWindow.ChangeOrderPriceVolume(kind, rdata.ReportID, orgQty, orgPrice, orgStopPrice);
                    rdata.ChangePriceQtyVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills the filter popup for the clicked header icon. Checked boxes show the current
        /// filter keys, and unchecked boxes offer the other keys found in reports. The snapshot for
        /// Cancel is taken only when the popup opens or switches type. The click is marked handled
        /// when it completes.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;

                floatingFilter.PlacementTarget = img;

                stackPanel_product.Children.Clear();
                if (img.Tag != null)
                {
                    var prev_filter_type = filter_type;
                    filter_type = img.Tag.ToString();

                    if (filter_type == "product")
                    {
                        // Sorting the filter list first makes the checked entries appear in order,
                        // ahead of the separately sorted unchecked ones.
                        list_filter_symbol.Sort();
                        // A local list collects keys that appear in reports but are not in the
                        // filter. The temp list holds the snapshot of the filter for Cancel.
                        var list_choice = new List<string>();

                        foreach (string item in list_filter_symbol)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;

                            // Splits the "SpreadType,Symbol" key into the spread type and the
                            // symbol.
                            string[] arrKey = item.Split(',');
                            string st = arrKey[0];
                            string key1 = arrKey[1];

                            CheckBox checkBox = new CheckBox();
                            checkBox.FontSize = 14;
                            checkBox.Tag = item;
                            checkBox.IsChecked = true;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += new RoutedEventHandler(checkBox_Click);

                            string txt = "";
                            // Symbols starting with TC.F2, TC.O2 or TC.FO are labelled with a
                            // spread-type resource followed by the names of the two legs. Other
                            // symbols use the product's show name.
                            if (key1.StartsWith("TC.F2") || key1.StartsWith("TC.O2") || key1.StartsWith("TC.FO"))
                            {
                                string strType = "";
                                string[] arrKey2 = key1.Split('.');
                                if (arrKey2.Length >= 3)
                                {
                                    string strAbcd = arrKey2[2];
                                    // The label first tries "TCoreAPI.SpreadType.k{type}.{third
                                    // symbol part}" and then "TCoreAPI.SpreadType.k{type}". If
                                    // both are empty, the label shows only the legs.
                                    strType = Func.GetResource("TCoreAPI.SpreadType.k" + st + "." + strAbcd, "").ToString();
                                }
                                if (strType == "")
                                    strType = Func.GetResource("TCoreAPI.SpreadType.k" + st, "").ToString();
                                // A checked key was offered earlier as an unchecked choice, and
                                // the scan below records a key's legs when it is offered, so the
                                // leg maps already hold this symbol.
                                string txtA = Util.GetProductShowName(dict_symbolA[key1]);
                                string txtB = Util.GetProductShowName(dict_symbolB[key1]);
                                txt = (strType == "" ? "" : (strType + " ")) + txtA + " " + txtB;
                            }
                            else
                            {
                                string PRIADJ = "";
                                PRIADJ = Util.GetInstrumentInfo(key1).SetPRIADJ;
                                txt = Util.GetProductShowName(key1);
                            }
                            
                            checkBox.Content = txt;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }

                        
                        // Scans every report for keys that are not in the filter and belong to
                        // accounts in the current group. Each key is added once, and its legs and
                        // any real spread type are recorded along the way.
                        foreach (ReportData data in Common.list_all_report)
                        {
                            if (list_filter_symbol.Contains(data.SpreadType + "," + data.Symbol))
                                continue;
                                
                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                continue;
                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                continue;

                            if (!list_choice.Contains(data.SpreadType + "," + data.Symbol))
                            {
                                list_choice.Add(data.SpreadType + "," + data.Symbol);
                                dict_symbolA[data.Symbol] = data.SymbolA;
                                dict_symbolB[data.Symbol] = data.SymbolB;
                            }
                            if(data.SpreadType != "" && data.SpreadType != "0")
                            {
                                if (!dict_spreadType.ContainsKey(data.ReportID))
                                    dict_spreadType[data.ReportID] = data.SpreadType;
                            }
                        }

                        // Logs the current filter keys and then the offered choices.
                        Func.SystemLogger(Define.LogStatus.INFO, this, "list_filter_symbol.Count.........." + list_filter_symbol.Count);
                        foreach (string item in list_filter_symbol)
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "list_filter_symbol.........." + item);
                        }
                        
                        list_choice.Sort();
                        Func.SystemLogger(Define.LogStatus.INFO, this, "list_filter_symbol.Count.........." + list_choice.Count);
                        foreach (string item in list_choice)
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "list_filter_symbol_temp.........." + item);
                        }

                        foreach (string item in list_choice)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;

                            string[] arrKey = item.Split(',');
                            string st = arrKey[0];
                            string key1 = arrKey[1];

                            CheckBox checkBox = new CheckBox();
                            checkBox.FontSize = 14;
                            checkBox.Tag = item;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += new RoutedEventHandler(checkBox_Click);
                            string txt = "";
                            if (key1.StartsWith("TC.F2") || key1.StartsWith("TC.O2") || key1.StartsWith("TC.FO"))
                            {
                                string strType = "";
                                string[] arrKey2 = key1.Split('.');
                                if (arrKey2.Length >= 3)
                                {
                                    string strAbcd = arrKey2[2];
                                    strType = Func.GetResource("TCoreAPI.SpreadType.k" + st + "." + strAbcd, "").ToString();
                                }
                                if (strType == "")
                                    strType = Func.GetResource("TCoreAPI.SpreadType.k" + st, "").ToString();
                                string txtA = Util.GetProductShowName(dict_symbolA[key1]);
                                string txtB = Util.GetProductShowName(dict_symbolB[key1]);
                                txt = (strType == "" ? "" : (strType + " ")) + txtA + " " + txtB;
                            }
                            else
                            {
                                string PRIADJ = "";
                                PRIADJ = Util.GetInstrumentInfo(key1).SetPRIADJ;
                                txt = Util.GetProductShowName(key1);
                            }

                            checkBox.Content = txt;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }

                        if (!floatingFilter.IsOpen || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            // The select-all label comes from PositionReport.k04 in product mode
                            // and from PositionReport.k03 in account mode.
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();

                            // This snapshot is taken on opening or on a switch of filter type, so
                            // clicking the same header icon again keeps the original state for Cancel.
                            list_filter_symbol_temp.Clear();
                            foreach (string item in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(item);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        // Account choices come from reportDatas, the rows currently held for the
                        // grid, not from all reports, so an account with no displayed rows is not
                        // offered.
                        list_filter_brokerAcc.Sort();
                        var list_choice = new List<string>();

                        foreach (string item in list_filter_brokerAcc)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;

                            CheckBox checkBox = new CheckBox();
                            checkBox.FontSize = 14;
                            checkBox.Tag = item;
                            checkBox.IsChecked = true;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += new RoutedEventHandler(checkBox_Click);

                            TextBlock txt1 = new TextBlock();
                            // A "BrokerID-Account" key is shown as the broker's name followed by
                            // the remaining parts, rejoined with '-'. A key without '-' is shown
                            // as it is.
                            string[] arrKey = item.Split('-');
                            if (arrKey.Length > 1)
                            {
                                string brokerID = arrKey[0];
                                string brokerName = Util.GetBrokerName(brokerID);
                                string brokerAcc = brokerName;
                                for (int i = 1; i < arrKey.Length; i++ )
                                    brokerAcc += "-" + arrKey[i];
                                txt1.Text = brokerAcc;
                            }
                            else
                            {
                                txt1.Text = item;
                            }
                            checkBox.Content = txt1;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }

                        foreach (ReportData data in reportDatas)
                        {
                            string brokerAcc = data.BrokerID + "-" + data.Account;
                            if (list_filter_brokerAcc.Contains(brokerAcc))
                                continue;

                            if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                continue;
                            if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(brokerAcc))
                                continue;
                            
                            if (!list_choice.Contains(brokerAcc))
                                list_choice.Add(brokerAcc);
                        }

                        list_choice.Sort();

                        foreach (string item in list_choice)
                        {
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;

                            CheckBox checkBox = new CheckBox();
                            checkBox.FontSize = 14;
                            checkBox.Tag = item;
                            checkBox.VerticalAlignment = VerticalAlignment.Center;
                            checkBox.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock txt1 = new TextBlock();
                            string[] arrKey = item.Split('-');
                            if (arrKey.Length > 1)
                            {
                                string brokerID = arrKey[0];
                                string brokerName = Util.GetBrokerName(brokerID);
                                string brokerAcc = brokerName;
                                for (int i = 1; i < arrKey.Length; i++)
                                    brokerAcc += "-" + arrKey[i];
                                txt1.Text = brokerAcc;
                            }
                            else
                            {
                                txt1.Text = item;
                            }
                            checkBox.Content = txt1;
                            if (Common.AppExtendedResources == "Dark")
                                checkBox.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;

                            stackPanel.Children.Add(checkBox);
                            stackPanel_product.Children.Add(stackPanel);
                        }

                        if (!floatingFilter.IsOpen || prev_filter_type != filter_type)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string item in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(item);
                            }
                        }
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Adds or removes the clicked key from the active filter list at once. OK then rebuilds
        /// the grid, and Cancel restores the snapshot. Afterwards the select-all box is checked
        /// only if every checkbox in the popup is checked.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    if (filter_type == "product")
                    {
                        string key1 = cb.Tag.ToString();

                        if ((bool)cb.IsChecked)
                        {
                            if (!list_filter_symbol.Contains(key1))
                                list_filter_symbol.Add(key1);                           
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(key1))
                                list_filter_symbol.Remove(key1);                           
                        }
                    }
                    else if (filter_type == "account")
                    {
                        string brokerAcc = cb.Tag.ToString();

                        if ((bool)cb.IsChecked)
                        {
                            if (!list_filter_brokerAcc.Contains(brokerAcc))
                                list_filter_brokerAcc.Add(brokerAcc);                          
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(brokerAcc))
                                list_filter_brokerAcc.Remove(brokerAcc);                           
                        }
                    }
                    var all_checked = true;
                    foreach (StackPanel stackPanel in stackPanel_product.Children)
                    {
                        // Relies on the layout built in image_filter_MouseLeftButtonDown, where
                        // each row's first child is its CheckBox.
                        CheckBox cb2 = stackPanel.Children[0] as CheckBox;
                        if (cb2.IsChecked == false)
                        {
                            all_checked = false;
                            break;
                        }
                    }
                    if (all_checked)
                        checkBox_filterAll.IsChecked = true;
                    else
                        checkBox_filterAll.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes the popup and drops the snapshot. The header shows the "2" style while its filter
        /// list is non-empty, and the grid is then rebuilt with the new filter.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;

                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();

                    if (list_filter_symbol.Count > 0) //有篩選
                    {
                        Style defaultStyle = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            defaultStyle = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        // The product header is Columns[2] and the account header is Columns[1],
                        // the same positions used by ResetFilterStyle.
                        myDataGrid.Columns[2].HeaderStyle = defaultStyle;
                    }
                    else
                    {
                        Style defaultStyle = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            defaultStyle = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        myDataGrid.Columns[2].HeaderStyle = defaultStyle;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();

                    if (list_filter_brokerAcc.Count > 0) //有篩選
                    {
                        Style defaultStyle = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            defaultStyle = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        myDataGrid.Columns[1].HeaderStyle = defaultStyle;
                    }
                    else
                    {
                        Style defaultStyle = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                            defaultStyle = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        myDataGrid.Columns[1].HeaderStyle = defaultStyle;
                    }
                }

                myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                reportDatas = new ObservableCollection<ReportData>();
                new Thread(() =>
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        SetFilter(null, false);
                        myDataGrid.ItemsSource = reportDatas;
                    }));
                }).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Checking select-all checks every box and adds every key. Unchecking clears the whole
        /// list and unchecks every box, and an empty list means no filter, so every report shows
        /// again after OK.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel stackPanel in stackPanel_product.Children)
                    {
                        CheckBox cb = stackPanel.Children[0] as CheckBox;
                        if (cb != null)
                        {
                            cb.IsChecked = true;
                            string key1 = cb.Tag.ToString();
                            if (filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(key1))
                                    list_filter_symbol.Add(key1);
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(key1))
                                    list_filter_brokerAcc.Add(key1);
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    foreach (StackPanel stackPanel in stackPanel_product.Children)
                    {
                        CheckBox cb = stackPanel.Children[0] as CheckBox;
                        if (cb != null)
                            cb.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Re-applies the filter of a single-order view after a report of it changed in place
        /// (its status may move it in or out of the list); called off the UI thread.
        /// </summary>
        public void Update_pc()
        {
            // Refilters all reports with isExecutionReport true, so reports that newly qualify are
            // inserted at the top. It posts at the Dispatcher's default priority.
            if (reportType == 0) Dispatcher.BeginInvoke(new Action(() => SetFilter(null, true)));
        }

        /// <summary>Update_pc for a group order view.</summary>
        public void UpdateGroup_pc()
        {
            // Does the same, but only for a view in group mode.
            if (reportType == 1) Dispatcher.BeginInvoke(new Action(() => SetFilter(null, true)));
        }

        /// <summary>
        /// Starts a one-shot timer that fires after dueTime milliseconds; a period of 0 means it
        /// does not repeat. A call made while a timer is pending does nothing, so a burst of calls
        /// leads to a single refresh.
        /// </summary>
        void StartRefreshTimer(int dueTime = 100)
        {
            try
            {
                if (refreshTimer == null)
                    refreshTimer = new Timer(new TimerCallback(RefreshView), null, dueTime, 0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The timer is cleared before filtering, so a start made
        /// during the filter schedules another run.
        /// </summary>
        private void RefreshView(object state)
        {
            try
            {
                if(refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }
                
                SetFilter(null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Restores the active list from the snapshot taken when the popup opened and closes the
        /// popup. No refilter or header restyle happens, because the grid never applied the
        /// unconfirmed changes.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (string item in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(item);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string item in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(item);
                    }
                }
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sorts reports newest first: descending by Date, then by Time, then by ReportID, because
        /// each comparison is made as item2 against item1.
        /// </summary>
        public class CustomerSorter : System.Collections.IComparer
        {
            public Int32 Compare(object x, object y)
            {
                ReportData item1 = x as ReportData;
                ReportData item2 = y as ReportData;

                int dateCompare = item2.Date.CompareTo(item1.Date);
                int timeCompare = item2.Time.CompareTo(item1.Time);
                int reportID = item2.ReportID.CompareTo(item1.ReportID);
                if (dateCompare == 0)
                {
                    if (timeCompare == 0)
                        return reportID;
                    else
                        return timeCompare;
                }
                else
                {
                    return dateCompare;
                }
            }
        }
        
    }
}
