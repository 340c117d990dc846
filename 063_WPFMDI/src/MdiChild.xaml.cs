/*
 * Hosts one tabbed child window of a WPF multiple-document interface and keeps its trading-account
 * menu and account combo box in step with the order service. The static constructor registers the
 * dependency properties and routed events and sets the shared brushes, colours and paths. Each
 * instance constructor picks theme brushes and menu height, wires its lifecycle events and
 * commands, then subscribes to the order service's account updates and runs one update at once.
 * OnAccountUpdate rebuilds the account data under a lock, then queues a UI-thread rebuild of the
 * filter menu and combo box. It also restores a previously chosen account and moves filter keys
 * between the live and offline lists as accounts disappear and return.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace WPF.MDI
{
    /// <summary>
    /// A multiple-document-interface child window
    /// </summary>
    public partial class MdiChild : Control, IMdiWindow
    {
        #region Fields

        /// <summary>
        /// Region types this child belongs under; starts empty and is filled from outside the
        /// constructor.
        /// </summary>
        public List<Type> ParentRegionTypeList { get; set; } = new List<Type>();

        public string MdiChildGroupId { get; set; } = "";

        /// <summary>
        /// Custom header text per tab content element, keyed by the element itself, so an element
        /// counts only once.
        /// </summary>
        public Dictionary<FrameworkElement, string> dict_customHeader { get; set; } = new Dictionary<FrameworkElement, string>();

        public Dictionary<FrameworkElement, TabItemColorStatus> dict_tabItemColorStatus { get; set; } = new Dictionary<FrameworkElement, TabItemColorStatus>();

        /// <summary>
        /// (-1, -1) is the same starting value the Position dependency property gets as its
        /// default.
        /// </summary>
        private Point minimizedPosition = new Point(-1, -1);

        private HashSet<MdiChild> coResizableChildren = new HashSet<MdiChild>();
        private List<MdiChild> dragStartLeftSticky = new List<MdiChild>();
        private List<MdiChild> dragStartTopSticky = new List<MdiChild>();
        private List<MdiChild> dragStartRightSticky = new List<MdiChild>();
        private List<MdiChild> dragStartBottomSticky = new List<MdiChild>();

        private string widgetTitle = "";
        private readonly Guid guid = Guid.NewGuid();
        /// <summary>
        /// Lock object kept per instance, so it serializes access within one child only and not
        /// across children.
        /// </summary>
        private readonly object subscribedHashSetLockObject = new object();
        public int GroupID = -1;
        /// <summary>
        /// Read once when each instance is created, with "0" as the default. The constructor maps
        /// "0" to a 23-pixel menu bar and "1" to none; any other value leaves MenuBarHeight
        /// unchanged.
        /// </summary>
        private string Master2_MenuStyle = Func.GetAppGlobalPermanentData("Master2_MenuStyle", "0");
        /// <summary>
        /// Filled in by the constructor with the entry assembly's folder followed by
        /// "\UserSetting.ini".
        /// </summary>
        private string UserSettingINI = "";
        /// <summary>
        /// Region type names compared as plain strings, so a match must be exact in spelling and
        /// case.
        /// </summary>
        private string[] ToolWindowRegionTypes = new string[] { "SymbolPicker", "SymbolPicker2", "SpreadEditor" };
        /// <summary>
        /// Checkable menu items built by OnAccountUpdate, one per distinct account display name.
        /// They are read back on the UI thread to keep which names were checked across a rebuild.
        /// </summary>
        private List<MenuItem> list_account_menuItem = new List<MenuItem>();
        /// <summary>
        /// Complete account list from the last OnAccountUpdate call; the list is replaced, not
        /// merged, on each update.
        /// </summary>
        private List<TradingAccount> list_all_tradingAccount = new List<TradingAccount>();
        /// <summary>
        /// Accounts grouped by DisplayName. Menu and combo entries use only the first account in
        /// each group, so accounts that share a display name show up as one entry.
        /// </summary>
        private Dictionary<string, List<TradingAccount>> dict_show_acc = new Dictionary<string, List<TradingAccount>>();
        /// <summary>
        /// Active filter keys, each written as "BrokerId-AccountId". Code that changes this list or
        /// the offline list locks on this list.
        /// </summary>
        private List<string> list_filter_broker_acc = new List<string>();
        /// <summary>
        /// Filter keys whose account was missing from the latest account fetch. When such an
        /// account shows up again, OnAccountUpdate moves its key back into the active filter list
        /// and checks its menu item.
        /// </summary>
        private List<string> list_filter_broker_acc_offline = new List<string>();
        public bool isTabSingleLine = true;
        private bool ori_drag_enable = true;
        private Point ori_mdichild_position = new Point(0, 0);
        /// <summary>
        /// The next two maps hold account keys ("BrokerId-AccountId") keyed by an object's
        /// GetHashCode value: this child's hash in dict_mdi_account, the source widget's hash in
        /// dict_widget_account.
        /// </summary>
        private Dictionary<int, bool> dict_mdi_lockAccount = new Dictionary<int, bool>();
        private Dictionary<int, string> dict_mdi_account = new Dictionary<int, string>();
        private Dictionary<int, string> dict_widget_account = new Dictionary<int, string>();
        private List<FrameworkElement> list_select_view = new List<FrameworkElement>();
        /// <summary>
        /// -1 means no index has been recorded yet.
        /// </summary>
        private int last_selectedIndex = -1;
        private int old_SelectedIndex = -1;
        private bool needRestoreMdiChild = true;
        private List<double> list_alignmentHeightList = new List<double>();
        private List<double> list_alignmentWidthList = new List<double>();
        /// <summary>
        /// NaN in both coordinates means no offset has been stored.
        /// </summary>
        public Point jump_out_maximized_offset = new Point(double.NaN, double.NaN);
        private List<Border> previewBoxes = new List<Border>();
        #endregion

        /// <summary>
        /// Static constructors
        /// </summary>
        static MdiChild()
        {
            // Overriding the default style key makes WPF look up the theme style written for
            // MdiChild instead of the one for Control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MdiChild), new FrameworkPropertyMetadata(typeof(MdiChild)));

            // The as-cast leaves the brush null if the "DataGridFG" resource is missing or is not
            // a SolidColorBrush; account menu items built later use this brush as their
            // foreground.
            brush_menuItem = Func.GetResource("DataGridFG", null) as SolidColorBrush;
            brush_menuItem_red = new BrushConverter().ConvertFromString("#FF503E") as System.Windows.Media.SolidColorBrush;

            default_tabItem_fg = Colors.White;
            default_tabItem_bg = (Color)ColorConverter.ConvertFromString("#3F3F46");
            default_tabItem_unselected_bg = (Color)ColorConverter.ConvertFromString("#666666");

            // Read once for the whole type, because the static constructor runs only once per
            // application domain.
            browserMode = Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0");

            // Snap distance in device-independent pixels, shared by every child.
            StickyDistance = 15;
            
            // Each registration below belongs to the type, not to an instance. Those registered
            // with a callback (Focused, MinimizeBox, MaximizeBox, CloseBox, WindowState, Position,
            // TitleContent, MaskContent) run it on every value change; the rest only store values.
            ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(MdiChild));

            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<FrameworkElement>), typeof(MdiChild));

            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MdiChild));

            IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(MdiChild));

            ShowIconProperty = DependencyProperty.Register("ShowIcon", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true));

            IsMaskProperty = DependencyProperty.Register("IsMask", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsMaskSearchProperty = DependencyProperty.Register("IsMaskSearch", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsGroupingProperty = DependencyProperty.Register("IsGrouping", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsGrouping2Property = DependencyProperty.Register("IsGrouping2", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsLockAccountProperty = DependencyProperty.Register("IsLockAccount", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsEnableSelectAccountProperty = DependencyProperty.Register("IsEnableSelectAccount", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsDragMoveingProperty = DependencyProperty.Register("IsDragMoveing", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            IsDragMoveingTabProperty = DependencyProperty.Register("IsDragMoveingTab", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            IsDragOverProperty = DependencyProperty.Register("IsDragOver", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            IsDragOverDockAsDocumentProperty = DependencyProperty.Register("IsDragOverDockAsDocument", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

            ResizableProperty = DependencyProperty.Register("Resizable", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true));

            CanSplitProperty = DependencyProperty.Register("CanSplit", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true));

            IsMouseCaptureProperty = DependencyProperty.Register("IsMouseCapture", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            FocusedProperty = DependencyProperty.Register("Focused", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false, FocusedValueChanged));

            MinimizeBoxProperty = DependencyProperty.Register("MinimizeBox", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true, MinimizeBoxValueChanged));

            MaximizeBoxProperty = DependencyProperty.Register("MaximizeBox", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true, MaximizeBoxValueChanged));

            CloseBoxProperty = DependencyProperty.Register("CloseBox", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(true, CloseBoxValueChanged));

            // New children start in the Normal window state; any later change runs
            // WindowStateValueChanged.
            WindowStateProperty = DependencyProperty.Register("WindowState", typeof(WindowState), typeof(MdiChild), new UIPropertyMetadata(WindowState.Normal, WindowStateValueChanged));

            // Position defaults to (-1, -1), and PositionValueChanged runs on every change,
            // including the first real placement.
            PositionProperty = DependencyProperty.Register("Position", typeof(Point), typeof(MdiChild), new UIPropertyMetadata(new Point(-1, -1), PositionValueChanged));

            // TitleContent and MaskContent share one change callback, so any logic there must
            // handle both properties.
            TitleContentProperty = DependencyProperty.Register("TitleContent", typeof(Object), typeof(MdiChild), new PropertyMetadata(AppendContentValueChanged));

            MaskContentProperty = DependencyProperty.Register("MaskContent", typeof(Object), typeof(MdiChild), new PropertyMetadata(AppendContentValueChanged));

            CancelMaskCommandProperty = DependencyProperty.Register("CancelMaskCommand", typeof(ICommand), typeof(MdiChild));

            TopmostCommandProperty = DependencyProperty.Register("TopmostCommand", typeof(ICommand), typeof(MdiChild));

            TopmostProperty = DependencyProperty.Register("Topmost", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            AutoHideTitleCommandProperty = DependencyProperty.Register("AutoHideTitleCommand", typeof(ICommand), typeof(MdiChild));

            AutoHideTitleProperty = DependencyProperty.Register("AutoHideTitle", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsChildWindowProperty = DependencyProperty.Register("IsChildWindow", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            GroupingProperty = DependencyProperty.Register("Grouping", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsGroupingSelectedProperty = DependencyProperty.Register("IsGroupingSelected", typeof(bool), typeof(MdiChild), new UIPropertyMetadata(false));

            IsGroupingSelectedCommandProperty = DependencyProperty.Register("IsGroupingSelectedCommand", typeof(ICommand), typeof(MdiChild));

            // Both routed events bubble, so handlers on ancestor elements such as the container
            // also receive them.
            ClosingEvent = EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble, typeof(ClosingEventArgs), typeof(MdiChild));

            ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventArgs), typeof(MdiChild));

            // Saved window state, keyed by an integer, shared by all children.
            dict_mdi_winState = new Dictionary<int, WindowState>();
            // Read once. Any non-empty value makes every constructor set bSingleWidgetApp, which
            // removes the menu bar.
            AutoLoadWiget = Func.GetAppCommonProperty("AutoLoadWiget", "").ToString();
            bSingleWidgetApp = false;
            sendProfileDataPlatform = null;

            startPointInMidChild_X = 0;
            startPointInMidChild_Y = 0;

            drag_content = null;
            drawing_image = null;
            drawing_image_arrow = null;

            ori_mdiContainer = null;

            lastPosition = new Point(-1, -1);
            // Offset in pixels; the name suggests a cascade step between successive windows, but
            // its use does not appear here.
            positionShift = 25;
            list_all_detachWindow = new List<DetachWindow>();

            // These are the dark-theme defaults. Each instance constructor reassigns them from the
            // current theme, so the last child created decides the brushes that all children
            // share.
            brush_focus = new BrushConverter().ConvertFromString("#ffffff") as System.Windows.Media.SolidColorBrush;
            brush_no_focus = new BrushConverter().ConvertFromString("#686868") as System.Windows.Media.SolidColorBrush;

            // The current process id stored as text, taken once per application domain.
            pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            // Prop.AppRootPath is joined by plain string concatenation, so it must already end
            // with a path separator.
            win_position_file = Prop.AppRootPath + "DetachWindowList.ini";
            prev_drag_win = "";

            ori_MinWidth = 0;
            ori_MinHeight = 0;

            workingArea_left = 0;
            workingArea_right = 0;
            workingArea_top = 0;
            workingArea_bottom = 0;
            list_workingArea_h = new List<double>();
            list_workingArea_v = new List<double>();
        }

        /// <summary>
        /// doDrag is stored for later drag handling. The constructor's order matters: the brushes
        /// and menu height come first, then ItemsSource and the event handlers, and the order
        /// service subscription comes last, so that OnAccountUpdate finds the instance set up.
        /// </summary>
        public MdiChild(bool doDrag = false)
        {
            // Only the exact value "Dark" picks the light-on-dark brushes; any other value, empty
            // included, picks black and gray.
            var colorValue = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

            if (colorValue == "Dark")
            {
                brush_focus = new BrushConverter().ConvertFromString("#ffffff") as System.Windows.Media.SolidColorBrush;
                brush_no_focus = new BrushConverter().ConvertFromString("#686868") as System.Windows.Media.SolidColorBrush;
            }
            else
            {
                brush_focus = Brushes.Black;
                brush_no_focus = Brushes.Gray;
            }
            
            // Uses the entry assembly's folder, not the working directory, so the INI path holds
            // no matter where the app is started from.
            FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
            UserSettingINI = fi.Directory.FullName + @"\UserSetting.ini";

            // AutoLoadWiget is shared, so this only ever sets the shared flag to true and never
            // back to false.
            if (!string.IsNullOrEmpty(AutoLoadWiget))
            {
                bSingleWidgetApp = true;
            }

            if (!bSingleWidgetApp)
            {
                if (Master2_MenuStyle == "0") MenuBarHeight = 23;
                else if (Master2_MenuStyle == "1") MenuBarHeight = 0;
            }
            else
            {
                MenuBarHeight = 0;
            }

            // The collection is created here and its change handler attached before any tab can be
            // added, so the first addition already runs ItemsSource_CollectionChanged.
            ItemsSource = new ObservableCollection<FrameworkElement>();
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;

            // Keeps the child itself out of keyboard focus and tab order; focus goes to its
            // content instead.
            Focusable = IsTabStop = false;
            this.doDrag = doDrag;

            Loaded += MdiChild_Loaded;
            Unloaded += MdiChild_Unloaded;
            GotFocus += MdiChild_GotFocus;
            LostFocus += MdiChild_LostFocus;
            KeyDown += MdiChild_KeyDown;
            Closed += MdiChild_Closed;
            RequestBringIntoView += MdiChild_RequestBringIntoView;

            CancelMaskCommand = new RelayCommand(CancelMaskCommandExecute);
            TopmostCommand = new RelayCommand(TopmostCommandExecute);
            AutoHideTitleCommand = new RelayCommand(AutoHideTitleCommandExecute);
            IsGroupingSelectedCommand = new RelayCommand(IsGroupingSelectedCommandExecute);

            // Runs before the order service lookup, so the event platform is in place before the
            // first account update calls SendChangeAccountEvent or SendFilterAccountEvent.
            InitializeEventPlatform();

            // Resolves the factory through the common service locator; without a registered
            // IOrderServiceFactory the constructor throws here.
            IOrderServiceFactory orderServiceFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
            _orderService = orderServiceFactory.FetchOrderService();
            // When no order service comes back, no subscription is made and the account lists stay
            // empty.
            if (_orderService != null)
            {
                _orderService.OnAccountUpdate += OnAccountUpdate;
                // Called once at once, so a new child fills its account menu and combo box without
                // waiting for the first service event.
                OnAccountUpdate();
            }

            // These start values are set after the first OnAccountUpdate. Its UI delegate is
            // queued, not waited on, so it normally reads IsLockAccount as false when it runs.
            IsEnableSelectAccount = true;
            IsLockAccount = false;
        }

        /// <summary>
        /// Rebuilds the account state in four steps. First it saves the checked menu names on the
        /// UI thread and waits for that to finish. Then it refetches and groups the accounts,
        /// queues an asynchronous UI rebuild of the menu and combo box, and prunes the filter keys
        /// of accounts that are gone. Any exception is logged and not rethrown.
        /// </summary>
        private void OnAccountUpdate()
        {
            List<string> list_checked_item;
            try
            {
                // Serializes concurrent updates for this instance; the grouping dictionary is
                // rebuilt inside the lock.
                lock (dict_show_acc)
                {
                    //記錄原先有被選取的營業員帳號
                    list_checked_item = new List<string>();
                    // The UI thread reads the check states, and Wait blocks until they are copied,
                    // so the Clear calls below cannot empty list_account_menuItem before it has
                    // been read.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            foreach (MenuItem menu in list_account_menuItem)
                            {
                                if (menu.IsChecked)
                                {
                                    // Tag holds the display name, so names and not menu objects
                                    // survive the rebuild.
                                    list_checked_item.Add(menu.Tag.ToString());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }).Wait();
                    //清除資料
                    list_account_menuItem.Clear();
                    list_all_tradingAccount.Clear();
                    dict_show_acc.Clear();

                    // Fetches a fresh list from the service on every update, which drops accounts
                    // that no longer exist.
                    list_all_tradingAccount = _orderService.GetTradingAccount().ToList();

                    //依照顯示名稱分群營業員
                    foreach (TradingAccount trade in list_all_tradingAccount)
                    {
                        // Example: accounts A and B both named "X" and account C named "Y" give
                        // {"X": [A, B], "Y": [C]}.
                        if (!dict_show_acc.ContainsKey(trade.DisplayName))
                        {
                            dict_show_acc[trade.DisplayName] = new List<TradingAccount>();
                        }
                        dict_show_acc[trade.DisplayName].Add(trade);
                    }

                    // Queued with no Wait, so the pruning below runs on the calling thread and may
                    // finish before this UI rebuild reads the filter lists.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        try
                        {
                            //區域更新
                            if (menuItem_filterAccount != null)
                            {
                                // Copies the items with ToList first, because Remove would
                                // otherwise change the collection during iteration. Only checkable
                                // items, the account entries, are removed; fixed entries in the
                                // menu stay.
                                foreach (var item in menuItem_filterAccount.Items.Cast<Object>().ToList())
                                {
                                    MenuItem menu = item as MenuItem;
                                    if (menu != null)
                                    {
                                        if (menu.IsCheckable)
                                        {
                                            menuItem_filterAccount.Items.Remove(item);
                                        }
                                    }
                                }
                            }
                            //區域更新
                            if (comboBox_account != null)
                            {
                                // Combo entries with a null Tag are fixed entries and are kept;
                                // only entries tagged with a TradingAccount are rebuilt.
                                foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                                {
                                    if (item.Tag != null)
                                    {
                                        comboBox_account.Items.Remove(item);
                                    }
                                }
                            }

                            bool doFilterChange = false;

                            //營業員清單更新
                            List<string> list_keys = dict_show_acc.Keys.ToList();
                            // Sorting the names gives the menu and combo box the same stable
                            // ordinal order on every rebuild.
                            list_keys.Sort();
                            foreach (string display_name in list_keys)
                            {
                                //工具選單
                                MenuItem menu = new MenuItem();
                                menu.Click += AccountItem_Click;
                                menu.IsCheckable = true;
                                // Keeps the menu open after a click, so several accounts can be
                                // checked in a row.
                                menu.StaysOpenOnClick = true;
                                menu.FontSize = 13;
                                TextBlock txtbk = new TextBlock();
                                txtbk.Text = display_name;
                                menu.Header = txtbk;
                                menu.Tag = display_name;

                                //強制更新要重新畫圖
                                menu.Foreground = MdiChild.brush_menuItem;

                                list_account_menuItem.Add(menu);
                                //恢復原先被選取的營業員帳號
                                string key = dict_show_acc[display_name][0].BrokerId + "-" + dict_show_acc[display_name][0].AccountId;
                                // A name is re-checked if it was checked before the rebuild or if
                                // its key is still in the active filter.
                                if (list_checked_item.Contains(display_name) || (list_filter_broker_acc.Contains(key)))
                                {
                                    menu.IsChecked = true;
                                }
                                lock (list_filter_broker_acc)
                                {
                                    // A key in the offline list means this account was filtered
                                    // before it disappeared. Moving it back to the active list and
                                    // setting doFilterChange makes the filter event fire once
                                    // after the loop.
                                    if (list_filter_broker_acc_offline.Contains(key))
                                    {
                                        doFilterChange = true;
                                        list_filter_broker_acc.Add(key);
                                        list_filter_broker_acc_offline.Remove(key);
                                        menu.IsChecked = true;
                                    }
                                }

                                if (menuItem_filterAccount != null) menuItem_filterAccount.Items.Add(menu);

                                //綜覽更新
                                //盤中交易更新
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = display_name;
                                TradingAccount trade = dict_show_acc[display_name][0];
                                item.Tag = trade;
                                item.PreviewMouseDown += CbItem_PreviewMouseDown;
                                // With no class type info, every tagged account is shown.
                                if (m_classTypeInfo != null)
                                {
                                    // An account is shown when its OrderExchange equals the
                                    // exchange code or, as a colon-separated list, contains it,
                                    // and it also supports the symbol type. For example,
                                    // OrderExchange "A:B" with code "B" passes the exchange check.
                                    if ((trade.OrderExchange == m_classTypeInfo.ExchangeInfo.Code ||
                                        trade.OrderExchange.Split(':').Contains(m_classTypeInfo.ExchangeInfo.Code)) &&
                                        trade.SymbolTypeHashSet.Contains(m_classTypeInfo.SymbolType))
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    item.Visibility = Visibility.Visible;
                                }

                                if (comboBox_account != null) comboBox_account.Items.Add(item);
                            }

                            //選擇lock的營業員帳號
                            if (comboBox_account != null)
                            {
                                // Selection order with the lock on: first the account saved for
                                // this child, then the one saved for the source widget. With the
                                // lock off the two are tried in reverse order. If neither is
                                // found, the first visible account is used.
                                bool hasSet = false;

                                //lock 過
                                if (IsLockAccount)
                                {
                                    string bkspid_accid;
                                    //1.先lock過去的
                                    if (!hasSet && dict_mdi_account.TryGetValue(GetHashCode(), out bkspid_accid))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount setTa = item.Tag as TradingAccount;
                                                if (setTa != null && setTa.BrokerId + "-" + setTa.AccountId == bkspid_accid)
                                                {
                                                    hasSet = true;
                                                    comboBox_account.SelectedItem = item;

                                                    // Each successful selection raises the
                                                    // change-account event at once and stops the search.
                                                    SendChangeAccountEvent();

                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    //2.lock widget
                                    string bkspid_accid2;
                                    // Skipped when no source widget is set or no account was
                                    // stored under its hash code.
                                    if (!hasSet && m_fromWidget != null && dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out bkspid_accid2))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount setTa = item.Tag as TradingAccount;
                                                if (setTa != null && setTa.BrokerId + "-" + setTa.AccountId == bkspid_accid2)
                                                {
                                                    hasSet = true;
                                                    comboBox_account.SelectedItem = item;

                                                    SendChangeAccountEvent();

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //lock widget
                                    string bkspid_accid2;
                                    if (!hasSet && m_fromWidget != null && dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out bkspid_accid2))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount setTa = item.Tag as TradingAccount;
                                                if (setTa != null && setTa.BrokerId + "-" + setTa.AccountId == bkspid_accid2)
                                                {
                                                    hasSet = true;
                                                    comboBox_account.SelectedItem = item;

                                                    SendChangeAccountEvent();

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    //lock 過
                                    string bkspid_accid;
                                    if (!hasSet && dict_mdi_account.TryGetValue(GetHashCode(), out bkspid_accid))
                                    {
                                        foreach (ComboBoxItem item in comboBox_account.Items)
                                        {
                                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                                            {
                                                TradingAccount setTa = item.Tag as TradingAccount;
                                                if (setTa != null && setTa.BrokerId + "-" + setTa.AccountId == bkspid_accid)
                                                {
                                                    hasSet = true;
                                                    comboBox_account.SelectedItem = item;

                                                    SendChangeAccountEvent();

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                //3.都沒有，選第一個
                                if (!hasSet)
                                {
                                    foreach (ComboBoxItem item in comboBox_account.Items)
                                    {
                                        if (item.Tag != null && item.Visibility == Visibility.Visible)
                                        {
                                            comboBox_account.SelectedItem = item;

                                            SendChangeAccountEvent();

                                            break;
                                        }
                                    }
                                }
                            }


                            // Raised once for all the offline keys restored in the loop above.
                            if (doFilterChange) SendFilterAccountEvent();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });

                    //刪除已經不存在的filter內容
                    List<string> list_keys2 = new List<string>();
                    // Builds the set of live keys. Type1 accounts add one key for each sub-account
                    // and not their own key, so a filter on the parent key of a Type1 account
                    // would be pruned below.
                    foreach (TradingAccount trade in list_all_tradingAccount)
                    {
                        if (trade.AccountGroupType == AccountGroupType.Type1)
                        {
                            foreach (SubAccount sub in trade.SubAccounts)
                            {
                                string key = sub.BrokerId + "-" + sub.AccountId;
                                list_keys2.Add(key);
                            }
                        }
                        else
                        {
                            string key = trade.BrokerId + "-" + trade.AccountId;
                            list_keys2.Add(key);
                        }
                    }
                    //刪除
                    bool doFilterChange2 = false;
                    lock (list_filter_broker_acc)
                    {
                        // Iterates over a copy so keys can be removed from the live list inside
                        // the loop. Each missing key is added to the offline list once, which lets
                        // a later update restore it.
                        foreach (string key in list_filter_broker_acc.ToList())
                        {
                            if (!list_keys2.Contains(key))
                            {
                                if (!list_filter_broker_acc_offline.Contains(key)) list_filter_broker_acc_offline.Add(key);
                                doFilterChange2 = true;
                                list_filter_broker_acc.Remove(key);
                            }
                        }
                    }
                    // Raised after the lock is released, and only if at least one key was moved
                    // offline.
                    if (doFilterChange2) SendFilterAccountEvent();

                    //另外做顯示營業員內容
                    ShowTitleAccounts();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Preview handler on each account combo item. It sends the user-selection event only while
        /// b_click_ComboBox_account is true, so selections made by code in OnAccountUpdate do not
        /// raise it.
        /// </summary>
        private void CbItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (b_click_ComboBox_account)
            {
                SendSelectAccountByUserEvent();
            }
        }
    }
}
