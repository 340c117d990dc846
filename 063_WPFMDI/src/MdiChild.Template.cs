/*
 * Declares the dependency properties, routed events and fields that the other parts of MdiChild
 * share, and joins the control template's named parts to their handlers each time a template is
 * applied. OnApplyTemplate looks each part up by name and skips any that is missing or of another
 * type. Resize thumbs get a common start handler, one or two edge handlers and a common completion
 * handler. Static fields hold state common to every window, while instance fields track one
 * window's tabs, drag state and event channels. Tab dragging packs a tab into a DataObject under
 * string keys, and TabItem_Drop and SplitTab read it back by those keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace WPF.MDI
{
    /// <summary>
    /// The declarations of MdiChild that its other pieces use (dependency properties, shared and
    /// per-window state, the parts of its control template in MdiChild.xaml) and the template's
    /// joining to the handlers those pieces define.
    /// </summary>
    public partial class MdiChild
    {
        #region Dependency properties (registered in the static constructor)

        /// <summary>
        /// Each field needs its own registration before its wrapper below is used; a field left
        /// null makes GetValue throw.
        /// </summary>
        public static readonly DependencyProperty ContentProperty, ItemsSourceProperty, TitleProperty, IconProperty, ShowIconProperty,
            IsMaskProperty, IsMaskSearchProperty, IsGroupingProperty, IsGrouping2Property, IsLockAccountProperty, IsEnableSelectAccountProperty,
            IsDragMoveingProperty, IsDragMoveingTabProperty, IsDragOverProperty, IsDragOverDockAsDocumentProperty, ResizableProperty,
            CanSplitProperty, IsMouseCaptureProperty, FocusedProperty, MinimizeBoxProperty, MaximizeBoxProperty, CloseBoxProperty,
            WindowStateProperty, PositionProperty, TitleContentProperty, MaskContentProperty, CancelMaskCommandProperty,
            TopmostCommandProperty, TopmostProperty, AutoHideTitleCommandProperty, AutoHideTitleProperty, IsChildWindowProperty,
            GroupingProperty, IsGroupingSelectedProperty, IsGroupingSelectedCommandProperty;

        /// <summary>
        /// Routed events, so handlers attached on ancestors can observe any window's closing, as
        /// the routing strategy chosen at registration allows.
        /// </summary>
        public static readonly RoutedEvent ClosingEvent, ClosedEvent;

        /// <summary>
        /// The CLR wrappers go through GetValue and SetValue only, so values set by bindings,
        /// styles or animations are what the wrapper returns; logic put into a setter would be
        /// skipped on those paths.
        /// </summary>
        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        /// <summary>
        /// Tab contents in tab order. SplitTab uses one index to address the matching entry here,
        /// in the MenuContext list held in Tag and in RegionTypeList, so all three must stay
        /// parallel.
        /// </summary>
        public ObservableCollection<FrameworkElement> ItemsSource { get { return (ObservableCollection<FrameworkElement>)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public ImageSource Icon { get { return (ImageSource)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public bool ShowIcon { get { return (bool)GetValue(ShowIconProperty); } set { SetValue(ShowIconProperty, value); } }
        public bool IsMask { get { return (bool)GetValue(IsMaskProperty); } set { SetValue(IsMaskProperty, value); } }
        public bool IsMaskSearch { get { return (bool)GetValue(IsMaskSearchProperty); } set { SetValue(IsMaskSearchProperty, value); } }
        public bool IsGrouping { get { return (bool)GetValue(IsGroupingProperty); } set { SetValue(IsGroupingProperty, value); } }
        public bool IsGrouping2 { get { return (bool)GetValue(IsGrouping2Property); } set { SetValue(IsGrouping2Property, value); } }
        public bool IsLockAccount { get { return (bool)GetValue(IsLockAccountProperty); } set { SetValue(IsLockAccountProperty, value); } }
        public bool IsEnableSelectAccount { get { return (bool)GetValue(IsEnableSelectAccountProperty); } set { SetValue(IsEnableSelectAccountProperty, value); } }
        public bool IsDragMoveing { get { return (bool)GetValue(IsDragMoveingProperty); } set { SetValue(IsDragMoveingProperty, value); } }
        /// <summary>
        /// Set true by TabItem_PreviewMouseMove once the pointer passes the drag threshold; cleared
        /// when a drag starts, when the button is released, or when the pointer leaves with the
        /// button up.
        /// </summary>
        public bool IsDragMoveingTab { get { return (bool)GetValue(IsDragMoveingTabProperty); } set { SetValue(IsDragMoveingTabProperty, value); } }
        public bool IsDragOver { get { return (bool)GetValue(IsDragOverProperty); } set { SetValue(IsDragOverProperty, value); } }
        public bool IsDragOverDockAsDocument { get { return (bool)GetValue(IsDragOverDockAsDocumentProperty); } set { SetValue(IsDragOverDockAsDocumentProperty, value); } }
        public bool Resizable { get { return (bool)GetValue(ResizableProperty); } set { SetValue(ResizableProperty, value); } }
        public bool CanSplit { get { return (bool)GetValue(CanSplitProperty); } set { SetValue(CanSplitProperty, value); } }
        public bool IsMouseCapture { get { return (bool)GetValue(IsMouseCaptureProperty); } set { SetValue(IsMouseCaptureProperty, value); } }
        public bool Focused { get { return (bool)GetValue(FocusedProperty); } set { SetValue(FocusedProperty, value); } }
        public bool MinimizeBox { get { return (bool)GetValue(MinimizeBoxProperty); } set { SetValue(MinimizeBoxProperty, value); } }
        public bool MaximizeBox { get { return (bool)GetValue(MaximizeBoxProperty); } set { SetValue(MaximizeBoxProperty, value); } }
        public bool CloseBox { get { return (bool)GetValue(CloseBoxProperty); } set { SetValue(CloseBoxProperty, value); } }
        public WindowState WindowState { get { return (WindowState)GetValue(WindowStateProperty); } set { SetValue(WindowStateProperty, value); } }
        public Point Position { get { return (Point)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }
        public object TitleContent { get { return GetValue(TitleContentProperty); } set { SetValue(TitleContentProperty, value); } }
        public object MaskContent { get { return GetValue(MaskContentProperty); } set { SetValue(MaskContentProperty, value); } }
        public ICommand CancelMaskCommand { get { return (ICommand)GetValue(CancelMaskCommandProperty); } set { SetValue(CancelMaskCommandProperty, value); } }
        public ICommand TopmostCommand { get { return (ICommand)GetValue(TopmostCommandProperty); } set { SetValue(TopmostCommandProperty, value); } }
        /// <summary>
        /// Toggled by TopmostCommandExecute, which then applies it through SetTopmost.
        /// </summary>
        public bool Topmost { get { return (bool)GetValue(TopmostProperty); } set { SetValue(TopmostProperty, value); } }
        public ICommand AutoHideTitleCommand { get { return (ICommand)GetValue(AutoHideTitleCommandProperty); } set { SetValue(AutoHideTitleCommandProperty, value); } }
        public bool AutoHideTitle { get { return (bool)GetValue(AutoHideTitleProperty); } set { SetValue(AutoHideTitleProperty, value); } }
        public bool IsChildWindow { get { return (bool)GetValue(IsChildWindowProperty); } set { SetValue(IsChildWindowProperty, value); } }
        public bool Grouping { get { return (bool)GetValue(GroupingProperty); } set { SetValue(GroupingProperty, value); } }
        public bool IsGroupingSelected { get { return (bool)GetValue(IsGroupingSelectedProperty); } set { SetValue(IsGroupingSelectedProperty, value); } }
        public ICommand IsGroupingSelectedCommand { get { return (ICommand)GetValue(IsGroupingSelectedCommandProperty); } set { SetValue(IsGroupingSelectedCommandProperty, value); } }

        /// <summary>
        /// Subscribing through this event or through AddHandler on the same element is equivalent,
        /// since both use the routed-event store.
        /// </summary>
        public event RoutedEventHandler Closing { add { AddHandler(ClosingEvent, value); } remove { RemoveHandler(ClosingEvent, value); } }
        public event RoutedEventHandler Closed { add { AddHandler(ClosedEvent, value); } remove { RemoveHandler(ClosedEvent, value); } }

        #endregion

        #region State shared by every window (set in the static constructor)

        /// <summary>
        /// Static, so every window shares these brush instances, and a change to one affects each
        /// element that uses it.
        /// </summary>
        public static SolidColorBrush brush_menuItem, brush_menuItem_red;
        private static Color default_tabItem_fg, default_tabItem_bg, default_tabItem_unselected_bg;
        private static string browserMode, AutoLoadWiget, pid, win_position_file, prev_drag_win;
        public static double StickyDistance;
        private static Dictionary<int, WindowState> dict_mdi_winState;
        public static bool bSingleWidgetApp;
        private static IEventPlatform sendProfileDataPlatform;
        /// <summary>
        /// Being static, these hold the start of only one drag at a time across all windows.
        /// </summary>
        private static double startPointInMidChild_X, startPointInMidChild_Y;
        private static UserControl drag_content;
        private static System.Drawing.Image drawing_image, drawing_image_arrow;
        public static MdiContainer ori_mdiContainer;
        public static Point lastPosition;
        public static double positionShift;
        public static List<DetachWindow> list_all_detachWindow;
        private static Brush brush_focus, brush_no_focus;
        private static double ori_MinWidth, ori_MinHeight;
        /// <summary>
        /// Per window, not static; it starts at -1, the index selectors use for no selection.
        /// </summary>
        private int ori_selectedInedx = -1;
        private static double workingArea_left, workingArea_right, workingArea_top, workingArea_bottom;
        private static List<double> list_workingArea_h, list_workingArea_v;

        #endregion

        #region Per-window state

        private const int MinimizedWidth = 180;
        public double MenuBarHeight;
        private bool doDrag, doSizeToContent, is_from_btn_add, b_click_ComboBox_account, jump_out_maximized_mode, AdornerDragMoveMode;
        private bool? _canResizeGroupSameSide;
        private IOrderService _orderService;
        private TradingAccount m_tradingAcc;
        private ClassTypeInfo m_classTypeInfo;
        private FrameworkElement m_fromWidget;
        private IEventPlatform eventPlatform, addWidgetToMdiPlatform, closeMdiChildByWidgetContainerPlatform, changeModeByWidgetContainerPlatform,
            addWidgetToMdiEventPlatform, closeWidgetByMdiEventPlatform, setMdiChildFocusEventPlatform, closeMdiChildByMdiEventPlatform,
            updateOpenedWidgetItemByMdiPlatform, showProductSelectorWindowEventPlatform;
        private bool isDetach;
        public DetachWindow detach_win;
        /// <summary>
        /// Recorded on tab mouse-down; the move handler counts a drag only for this same tab and
        /// measures the distance from tabDragStart in this window's coordinates.
        /// </summary>
        private TabItem obj_tabitem;
        private DataObject dragData;
        private Point tabDragStart;
        private bool need_show_Header_selectedTitle;
        public ContentControl titleContentControl;
        private Visibility ori_visibility_maximizeButton = Visibility.Visible, ori_visibility_minimizeButton = Visibility.Visible, ori_visibility_closeButton = Visibility.Visible;

        /// <summary>The container the window sits in, and the one it was first shown in.</summary>
        public MdiContainer Container { get; set; }
        public MdiContainer OriContainer { get; set; }
        /// <summary>
        /// A plain wrapper over isDetach, not a dependency property, so it cannot be bound or
        /// styled and raises no change notification.
        /// </summary>
        public bool IsDetach { get { return isDetach; } set { isDetach = value; } }
        /// <summary>A window made ready in advance (a silent flash order box) that is not yet shown.</summary>
        public bool IsPrepare { get; set; }
        public bool IsFitScreenHeight { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>Grouped windows share a group id (see the group button).</summary>
        public bool IsGroupMdiChild { get { return !string.IsNullOrEmpty(MdiChildGroupId); } }
        public int GroupColorIndex { get; set; }
        /// <summary>The region type of each tab, in tab order, and the selected tab's.</summary>
        public List<Type> RegionTypeList { get; set; } = new List<Type>();
        /// <summary>
        /// Dragged tabs carry this value as their region type, not the type at the tab's own index
        /// in RegionTypeList.
        /// </summary>
        public Type SelectedRegionType { get; set; }
        /// <summary>
        /// A window accepts a dropped tab whose region type is outside its RegionTypeList only when
        /// both windows have the same non-empty group; a null or empty group never matches.
        /// </summary>
        public string RegionTypeGroup { get; set; }
        /// <summary>
        /// Sent with a dragged tab as an empty string when null, and read back from the drag data
        /// into a split window.
        /// </summary>
        public string StartUpParam { get; set; }
        public string WidgetTitle { get { return widgetTitle; } set { widgetTitle = value; } }
        public bool LockWindowSizeOnce { get; set; }
        public Rect originalDimension, maximizedDimension;
        public WindowState previousWindowState, NonMaximizedState = WindowState.Normal;
        public event Action<WindowState, WindowState> WindowStateChanged;
        public FrameworkElement AddGroupingContainerFrameworkElement { get; set; }
        public event Action RemovedFromContainer;
        public event Action AddedToContainer;
        /// <summary>
        /// OnApplyTemplate overwrites the backing field with the template's close button, so a
        /// button set here before the template is applied is replaced.
        /// </summary>
        public Button CloseButton { get { return closeButton; } set { closeButton = value; } }

        /// <summary>Edges of the window in its container.</summary>
        public double Left { get { return Position.X; } }
        public double Top { get { return Position.Y; } }
        /// <summary>
        /// Width is NaN while it is left to layout, so the rendered ActualWidth is used instead;
        /// e.g. Position.X 100 with Width NaN and ActualWidth 300 gives Right 400.
        /// </summary>
        public double Right { get { return Position.X + (double.IsNaN(Width) ? ActualWidth : Width); } }
        public double Bottom { get { return Position.Y + (double.IsNaN(Height) ? ActualHeight : Height); } }

        #endregion

        #region Template parts

        public TabControl PART_TabControl;
        private FrameworkElement PART_DockAsDocument;
        private Thumb dragThumb;
        private Grid grid_account;
        private ComboBox comboBox_account;
        private CheckBox checkBox_filterAccount;
        private TextBlock textBlock_accounts;
        public Button settingButton, attachButton, detachButton, minimizeButton, maximizeButton, maximizeButton_for_detachWindow, closeButton;
        public ToggleButton groupButton;
        public MenuItem menuItem_filterAccount, menuItem_detach, menuItem_detachTopmost, menuItem_attach, menuItem_grouping, menuItem_ungrouping,
            menuItem_topmost, menuitem_autoHideTitle;

        /// <summary>
        /// Runs each time a template is applied and fetches every part again. A part may be null
        /// when the template lacks it or has it under another type, so each use below is guarded.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_TabControl = GetTemplateChild("PART_TabControl") as TabControl;
            PART_DockAsDocument = GetTemplateChild("PART_DockAsDocument") as FrameworkElement;
            dragThumb = GetTemplateChild("dragThumb") as Thumb;
            grid_account = GetTemplateChild("grid_account") as Grid;
            comboBox_account = GetTemplateChild("comboBox_account") as ComboBox;
            checkBox_filterAccount = GetTemplateChild("checkBox_filterAccount") as CheckBox;
            textBlock_accounts = GetTemplateChild("textBlock_accounts") as TextBlock;
            settingButton = GetTemplateChild("settingButton") as Button;
            attachButton = GetTemplateChild("attachButton") as Button;
            detachButton = GetTemplateChild("detachButton") as Button;
            minimizeButton = GetTemplateChild("minimizeButton") as Button;
            maximizeButton = GetTemplateChild("maximizeButton") as Button;
            maximizeButton_for_detachWindow = GetTemplateChild("maximizeButton_for_detachWindow") as Button;
            closeButton = GetTemplateChild("closeButton") as Button;
            groupButton = GetTemplateChild("GroupButton") as ToggleButton;

            // The fixed items of the settings menu live in the button's context menu.
            ContextMenu settingMenu = settingButton?.ContextMenu;
            if (settingMenu != null)
            {
                // Searches only the direct MenuItem children of the context menu by Name;
                // separators and nested items are passed over, and a name not found gives null.
                Func<string, MenuItem> item = name => settingMenu.Items.OfType<MenuItem>().FirstOrDefault(m => m.Name == name);
                menuItem_filterAccount = item("menuItem_filterAccount");
                menuItem_detach = item("menuItem_detach");
                menuItem_detachTopmost = item("menuItem_detachTopmost");
                menuItem_attach = item("menuItem_attach");
                menuItem_grouping = item("menuItem_grouping");
                menuItem_ungrouping = item("menuItem_ungrouping");
                menuItem_topmost = item("menuItem_topmost");
                menuitem_autoHideTitle = item("menuitem_autoHideTitle");
                // The first child of the filter submenu is treated as its clear-filter entry; if
                // that slot holds anything but a MenuItem, nothing is hooked.
                if (menuItem_filterAccount?.Items.Count > 0 && menuItem_filterAccount.Items[0] is MenuItem clearFilter)
                    clearFilter.Click += MenuItem_clearFilter_Click;
            }

            if (PART_TabControl != null)
            {
                PART_TabControl.SelectionChanged += PART_TabControl_SelectionChanged;
            }
            if (dragThumb != null)
            {
                dragThumb.DragStarted += dragThumb_DragStarted;
                dragThumb.DragDelta += dragThumb_DragDelta;
                dragThumb.DragCompleted += dragThumb_DragCompleted;
            }
            if (comboBox_account != null)
            {
                comboBox_account.SelectionChanged += ComboBox_account_SelectionChanged;
                comboBox_account.PreviewMouseDown += ComboBox_account_PreviewMouseDown;
            }
            if (checkBox_filterAccount != null)
            {
                checkBox_filterAccount.Checked += CheckBox_filterAccount_Checked;
                checkBox_filterAccount.Unchecked += CheckBox_filterAccount_Unchecked;
            }
            if (groupButton != null)
            {
                groupButton.Checked += GroupButton_Checked;
                groupButton.Unchecked += GroupButton_Unchecked;
                groupButton.IsVisibleChanged += GroupButton_IsVisibleChanged;
            }
            if (settingButton != null) settingButton.Click += SettingButton_Click;
            if (attachButton != null) attachButton.Click += AttachButton_Click;
            if (detachButton != null) detachButton.Click += DetachButton_Click;
            if (minimizeButton != null) minimizeButton.Click += minimizeButton_Click;
            if (maximizeButton != null) maximizeButton.Click += maximizeButton_Click;
            if (maximizeButton_for_detachWindow != null) maximizeButton_for_detachWindow.Click += MaximizeButton_for_detachWindow_Click;
            if (closeButton != null) closeButton.Click += closeButton_Click;
            HookPart<UIElement>("grid_lock_account", p => p.MouseLeftButtonDown += Grid_lock_account_MouseLeftButtonDown);
            HookPart<UIElement>("border_grouping", p => p.MouseLeftButtonUp += Border_grouping_MouseLeftButtonUp);
            HookPart<UIElement>("border_search", p => p.MouseLeftButtonUp += Border_search_MouseLeftButtonUp);
            // PreviewMouseDown tunnels and so still runs when a child inside the border marks the
            // click handled; MouseLeftButtonDown bubbles and is missed in that case.
            HookPart<UIElement>("BaseBorder", p => { p.PreviewMouseDown += BaseBorder_PreviewMouseDown; p.MouseLeftButtonDown += BaseBorder_MouseLeftButtonDown; });
            HookPart<ButtonBase>("btn_grouping_ok", p => p.Click += Btn_grouping_ok_Click);
            HookPart<ButtonBase>("btn_grouping_cancel", p => p.Click += Btn_grouping_cancel_Click);
            HookPart<UIElement>("Header_selectedTitle", p => p.MouseLeftButtonDown += TabItemMouseDoubleClick);

            // Each edge resizes on its own; a corner moves both of its edges.
            HookResize("ResizeLeft", ResizeLeft_DragStarted, ResizeLeft_DragDelta);
            HookResize("ResizeTop", ResizeTop_DragStarted, ResizeTop_DragDelta);
            HookResize("ResizeRight", ResizeRight_DragStarted, ResizeRight_DragDelta);
            HookResize("ResizeBottom", ResizeBottom_DragStarted, ResizeBottom_DragDelta);
            // For a corner, both start handlers run on DragStarted after Thumb_DragStarted, in the
            // order they were added, and both delta handlers get the same drag offsets.
            HookResize("ResizeTopLeft", ResizeTop_DragStarted, ResizeTop_DragDelta, ResizeLeft_DragStarted, ResizeLeft_DragDelta);
            HookResize("ResizeTopRight", ResizeTop_DragStarted, ResizeTop_DragDelta, ResizeRight_DragStarted, ResizeRight_DragDelta);
            HookResize("ResizeBottomRight", ResizeBottom_DragStarted, ResizeBottom_DragDelta, ResizeRight_DragStarted, ResizeRight_DragDelta);
            HookResize("ResizeBottomLeft", ResizeBottom_DragStarted, ResizeBottom_DragDelta, ResizeLeft_DragStarted, ResizeLeft_DragDelta);
            // ResizeTop and ResizeBottom are looked up again as Control to add double-click
            // handling; these hooks work whether or not the part is a Thumb.
            HookPart<Control>("ResizeTop", p => p.MouseDoubleClick += ResizeTop_MouseDoubleClick);
            HookPart<Control>("ResizeBottom", p => p.MouseDoubleClick += ResizeBottom_MouseDoubleClick);

            // A grouping container assigned before the template existed is added only now, once
            // the template's parts are available.
            if (AddGroupingContainerFrameworkElement != null)
            {
                AddGroupingContainer(AddGroupingContainerFrameworkElement);
            }
            // Sizing to content waits until this point, so it runs with the template's parts in
            // place.
            if (doSizeToContent)
            {
                SizeToContent();
            }
        }

        /// <summary>
        /// Subscribes only when a part of that name and type exists; the class constraint lets the
        /// as cast be used.
        /// </summary>
        private void HookPart<T>(string name, Action<T> hook) where T : class
        {
            T part = GetTemplateChild(name) as T;
            if (part != null) hook(part);
        }

        /// <summary>
        /// Thumb_DragStarted is added first, so it runs before the edge handlers on every resize
        /// start; Resize_DragCompleted closes every resize.
        /// </summary>
        private void HookResize(string name, DragStartedEventHandler started1, DragDeltaEventHandler delta1,
            DragStartedEventHandler started2 = null, DragDeltaEventHandler delta2 = null)
        {
            Thumb thumb = GetTemplateChild(name) as Thumb;
            if (thumb == null) return;
            thumb.DragStarted += Thumb_DragStarted;
            thumb.DragStarted += started1;
            thumb.DragDelta += delta1;
            if (started2 != null) thumb.DragStarted += started2;
            if (delta2 != null) thumb.DragDelta += delta2;
            thumb.DragCompleted += Resize_DragCompleted;
        }

        #endregion

        #region Handlers and commands the constructor joins

        private void MdiChild_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape leaves a mask the same way its cancel command does.
            if (e.Key == Key.Escape && IsMask)
            {
                CancelMaskCommandExecute();
                // Marked handled so the Escape press travels no further up the element tree.
                e.Handled = true;
            }
        }

        private void MdiChild_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // A window is placed by its Position; the container's scroll viewer must not jump to it.
            e.Handled = true;
        }

        private void CancelMaskCommandExecute()
        {
            CloseMask(true);
        }

        /// <summary>
        /// The property is flipped first, because SetTopmost reads the new value.
        /// </summary>
        private void TopmostCommandExecute()
        {
            Topmost = !Topmost;
            SetTopmost();
        }

        private void AutoHideTitleCommandExecute()
        {
            // The order differs by branch so that ShowHideTitleBar always runs while AutoHideTitle
            // is true: on turning it off the bar is shown before the flag clears, and on turning
            // it on the flag is set before the bar is hidden.
            if (AutoHideTitle)
            {
                ShowHideTitleBar(true);
                AutoHideTitle = false;
            }
            else
            {
                AutoHideTitle = true;
                ShowHideTitleBar(false);
            }
        }

        private void IsGroupingSelectedCommandExecute()
        {
            IsGroupingSelected = !IsGroupingSelected;
        }

        /// <summary>
        /// Paired with OnMouseLeave: entering asks for the title bar and leaving asks it to hide,
        /// with ShowHideTitleBar deciding what each request does.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ShowHideTitleBar(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ShowHideTitleBar(false);
        }

        /// <summary>A topmost window stays above the others: its detached window, or its place in the container.</summary>
        private void SetTopmost()
        {
            // Only a detached window with a DetachWindow gets a window-level topmost flag. Any
            // window that has a container is also brought to the front within it.
            if (isDetach && detach_win != null)
            {
                detach_win.Topmost = Topmost;
            }
            Container?.BringToFront(this);
        }

        /// <summary>
        /// The title bar names the selected tab when the window holds more than one.
        /// </summary>
        private void SetItemHeaderVisibility()
        {
            // A null source, or one with zero or one tab, collapses the selected-tab title and its
            // separator instead; if no template is applied yet, nothing is collapsed.
            need_show_Header_selectedTitle = ItemsSource != null && ItemsSource.Count > 1;
            if (need_show_Header_selectedTitle)
            {
                ShowSelectedTitle();
            }
            else if (Template != null)
            {
                // Names are resolved within this control's template, with this window as the
                // templated parent.
                if (Template.FindName("Header_selectedTitle", this) is UIElement title) title.Visibility = Visibility.Collapsed;
                if (Template.FindName("Header_separator", this) is UIElement separator) separator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shares DetachWindow's implementation so both window kinds use the same search.
        /// </summary>
        private static double FindCloset(SortedSet<double> set, double number)
        {
            return DetachWindow.FindCloset(set, number);
        }

        #endregion

        #region Tab dragging

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            obj_tabitem = sender as TabItem;
            tabDragStart = e.GetPosition(this);
        }

        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moving without the left button, or over a tab other than the one pressed, cancels a
            // pending tab drag.
            if (e.LeftButton != MouseButtonState.Pressed || obj_tabitem != sender)
            {
                IsDragMoveingTab = false;
                return;
            }
            Vector moved = e.GetPosition(this) - tabDragStart;
            // Either axis passing its system drag threshold is enough to mark the tab as dragging.
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                IsDragMoveingTab = true;
            }
        }

        /// <summary>
        /// A tab dragged far enough is carried as a DataObject, under the keys the split reads, and
        /// dropped on another window's tab.
        /// </summary>
        private void TabItem_MouseMove(object sender, MouseEventArgs e)
        {
            TabItem tab = sender as TabItem;
            if (!IsDragMoveingTab || tab == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // Cleared before any check, so one threshold crossing starts at most one drag attempt.
            IsDragMoveingTab = false;
            // A tab whose content is not a UserControl with a Tag, or a window whose Tag is not a
            // MenuContext list, cannot be dragged.
            if (!(tab.Content is UserControl content) || content.Tag == null || !(Tag is List<MenuContext> contexts))
            {
                return;
            }
            int index = ItemsSource.IndexOf(content);
            dragData = new DataObject();
            dragData.SetData("TabItem", tab);
            dragData.SetData("TabItem_Title", content.Tag.ToString());
            dragData.SetData("TabItem_Content", content);
            // An index of -1 (content not found in ItemsSource) falls back to the first menu
            // context.
            dragData.SetData("TabItem_MenuContext", contexts[index < 0 ? 0 : index]);
            // These keys are shared with TabItem_Drop and SplitTab and must match there. A null
            // group or start-up parameter is sent as an empty string.
            dragData.SetData("TabItem_RegionType", SelectedRegionType);
            dragData.SetData("TabItem_RegionTypeGroup", RegionTypeGroup ?? "");
            dragData.SetData("TabItem_StartUpParam", StartUpParam ?? "");
            // DoDragDrop blocks until the tab is dropped or the drag is cancelled.
            DragDrop.DoDragDrop(tab, dragData, DragDropEffects.Move);
        }

        private void TabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                IsDragMoveingTab = false;
            }
        }

        /// <summary>A tab of another window dropped here moves into this window, if the two take the same widgets.</summary>
        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            DataObject data = e.Data as DataObject;
            TabItem fromTab = data?.GetData("TabItem") as TabItem;
            // Finds the source window by going from the dragged tab to its TabControl and then to
            // that control's templated parent; a tab hosted anywhere else gives null.
            MdiChild from = (ItemsControl.ItemsControlFromItemContainer(fromTab) as TabControl)?.TemplatedParent as MdiChild;
            // Drops from this window, or from a window with a single tab, are ignored, so no
            // window is emptied by a drag.
            if (from == null || from == this || from.ItemsSource.Count < 2)
            {
                return;
            }
            Type regionType = data.GetData("TabItem_RegionType") as Type;
            string group = data.GetData("TabItem_RegionTypeGroup") as string;
            // E.g. a tab of type X dropped here is accepted when RegionTypeList holds X; otherwise
            // both windows need the same non-empty group.
            if (RegionTypeList.Contains(regionType) || (!string.IsNullOrEmpty(RegionTypeGroup) && RegionTypeGroup == group))
            {
                OnDockAsDocument2(data, from);
                // Handled only when accepted, so a rejected drop keeps routing to ancestors.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the tab the data carries out of this window into a new window beside it, in the
        /// same container. The last tab stays.
        /// </summary>
        public MdiChild SplitTab(DataObject data, bool doDrag)
        {
            FrameworkElement element = data?.GetData("TabItem_Content") as FrameworkElement;
            int index = element == null ? -1 : ItemsSource.IndexOf(element);
            List<MenuContext> contexts = Tag as List<MenuContext>;
            // Returns null without splitting when the tab is not found, only one tab remains, or
            // the window has no menu contexts or no container.
            if (index < 0 || ItemsSource.Count < 2 || contexts == null || Container == null)
            {
                return null;
            }
            // The context is read before the removals; then the same index removes the tab's entry
            // from all three parallel lists.
            MenuContext context = contexts[index];
            contexts.RemoveAt(index);
            RegionTypeList.RemoveAt(index);
            ItemsSource.Remove(element);

            // The new window takes this window's rendered size, size limits and titles, but its
            // StartUpParam comes from the drag data.
            MdiChild child = new MdiChild(doDrag)
            {
                Title = Title,
                WidgetTitle = WidgetTitle,
                Width = ActualWidth,
                Height = ActualHeight,
                MinWidth = MinWidth,
                MinHeight = MinHeight,
                StartUpParam = data.GetData("TabItem_StartUpParam") as string,
                IsChildWindow = IsChildWindow,
            };
            // A tab's custom header and colour status follow its element: copied into the new
            // window's dictionaries and removed from this window's.
            if (dict_customHeader.TryGetValue(element, out string header))
            {
                child.dict_customHeader[element] = header;
                dict_customHeader.Remove(element);
            }
            if (dict_tabItemColorStatus.TryGetValue(element, out TabItemColorStatus color))
            {
                child.dict_tabItemColorStatus[element] = color;
                dict_tabItemColorStatus.Remove(element);
            }
            // Content is added before the window joins the container. The new window is offset by
            // positionShift on both axes; e.g. a source at (100, 50) with a shift of 20 puts it at
            // (120, 70).
            child.AddContent(element, context);
            Container.Children.Add(child);
            child.Position = new Point(Position.X + positionShift, Position.Y + positionShift);
            // The new window takes focus, and the caller gets it back for further placement or
            // dragging.
            child.Focus();
            return child;
        }

        #endregion
    }
}
