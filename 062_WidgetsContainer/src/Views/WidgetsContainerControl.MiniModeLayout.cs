/*
 * Switches the host main window between a compact strip layout (MiniMode == 1) and the full
 * layout, and otherwise leaves the window alone. It first persists the mode and publishes an
 * event. It then moves shared controls between this control's panels and the main window's button
 * strip: the user info view, the top menu, the local-time text and the light indicator. It also
 * swaps every menu style between its "_No_Img" form and its plain form, and turns resize grips,
 * topmost and caption-button handlers on or off. Window size and position changes are queued on
 * the dispatcher at ContextIdle so they run after pending layout work. Entering mini mode saves
 * the normal geometry into the MainWindow_* fields, and leaving it reads them back, so a restore
 * reapplies whatever the last entry saved.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using WPF.MDI;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Prism.Events;
using Predefine.Domains;
using System.Windows.Markup;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;

using Path = System.IO.Path;
using Drawing = System.Drawing;
using CommonControl;
using System.Threading;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// 小工具整合容器使用者控制項
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// needChangePosition only affects the mini-mode branch: when false, the window is
        /// re-centred horizontally only if its Left is exactly 0; the restore branch always
        /// re-centres.
        /// </summary>
        private void ChangeMode(bool needChangePosition = true)
        {
            try
            {
                // A single-widget app skips everything, including persistence and the change-mode
                // event.
                if (bSingleWidgetApp)
                {
                    return;
                }

                CommonLogs.Debug(this, "[ChangeMode] start");
                // The title label may be absent, so every later use of it is null-checked.
                var title = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                StackPanel stackPanel_buttons = null;

                // The panel holding the logo image serves as the title-bar button strip; if the
                // logo is missing or its parent is not a StackPanel, the method only logs and
                // changes nothing.
                img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                if (img_logo != null)
                {
                    stackPanel_buttons = img_logo.Parent as StackPanel;
                }
                if (stackPanel_buttons != null)
                {
                    CommonLogs.Debug(this, "[ChangeMode] MiniMode=" + MiniMode.ToString());

                    // Only a non-child window persists the mode, both through the global
                    // permanent-data topic and in the user INI file; child windows still publish
                    // the change event below.
                    if (!(isChildWindow))
                    {
                        {
                            // The payload is compact JSON with Key and Value fields; the result
                            // returned by reference is not read afterwards.
                            JObject jo = new JObject();
                            jo["Key"] = "Master2_MiniMode";
                            jo["Value"] = this.MiniMode.ToString();
                            object result = null;
                            TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jo.ToString(Newtonsoft.Json.Formatting.None), ref result);
                        }
                        TCoreAPI.Util.WriteString(nameof(WidgetsContainerControl), "Master2_MiniMode", MiniMode.ToString(), UserSettingINI);
                    }

                    // The event is raised for both directions and before any layout change,
                    // carrying this control and its guid so subscribers can tell which container
                    // switched.
                    Puzzle.Predefine.Domains.EventPlatformArgs arg = new Puzzle.Predefine.Domains.EventPlatformArgs(this, this.guid);
                    this.changeModeByWidgetContainerEventPlatform.Publish(arg);

                    // Only the value 1 selects mini mode; any other value takes the restore
                    // branch.
                    if (MiniMode == 1)
                    {
                        if (UserInfoView.self != null)
                        {
                            UserInfoView.self.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            UserInfoView.self.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                            UserInfoView.self.text_memberID.FontSize = 12;
                            UserInfoView.self.text_expire.FontSize = 12;

                            System.Windows.Controls.StackPanel _stackPanel_buttons = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as System.Windows.Controls.StackPanel;
                            // Queued at Normal priority, this moves the user info view from the
                            // main window's named strip to the front of this control's strip; any
                            // exception inside is swallowed, so a failed move leaves the view
                            // where it was.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    _stackPanel_buttons.Children.Remove(UserInfoView.self);
                                    this.stackPanel_buttons.Children.Insert(0, UserInfoView.self);
                                }
                                catch { }
                            }));
                            // Gives the main window's named strip the same background as the
                            // logo's parent strip.
                            _stackPanel_buttons.Background = stackPanel_buttons.Background;
                        }
                        // Systems whose name starts with "mctrader" keep the window title visible
                        // in mini mode.
                        if (!TCSystemName.StartsWith("mctrader"))
                        {
                            if (title != null)
                            {
                                title.Visibility = Visibility.Collapsed;
                            }
                        }
                        // The restore branch detaches this Deactivated handler again.
                        Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;

                        // Setting false first makes the following true a real property change even
                        // when the window was already topmost, so it is raised again into the
                        // topmost band.
                        Application.Current.MainWindow.Topmost = false;
                        Application.Current.MainWindow.Topmost = true;
                        CommonLogs.Debug(this, "[ChangeMode] MainWindow.Topmost=" + Application.Current.MainWindow.Topmost.ToString());
                        // All eight edge and corner grips are disabled, together with NoResize
                        // below, so the strip cannot be resized; the restore branch re-enables the
                        // same eight grips.
                        if (ResizeLeft != null)
                        {
                            ResizeLeft.IsEnabled = false;
                        }
                        if (ResizeTop != null)
                        {
                            ResizeTop.IsEnabled = false;
                        }
                        if (ResizeRight != null)
                        {
                            ResizeRight.IsEnabled = false;
                        }
                        if (ResizeBottom != null)
                        {
                            ResizeBottom.IsEnabled = false;
                        }
                        if (ResizeTopLeft != null)
                        {
                            ResizeTopLeft.IsEnabled = false;
                        }
                        if (ResizeTopRight != null)
                        {
                            ResizeTopRight.IsEnabled = false;
                        }
                        if (ResizeBottomRight != null)
                        {
                            ResizeBottomRight.IsEnabled = false;
                        }
                        if (ResizeBottomLeft != null)
                        {
                            ResizeBottomLeft.IsEnabled = false;
                        }
                        I4Framework.Prop.MainWindow.ResizeMode = ResizeMode.NoResize;
                        // The pre-switch state is read from thisWindow, while the maximized check
                        // below reads Application.Current.MainWindow.
                        previous_windowState = thisWindow.WindowState;
                        if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                        {
                            // A maximized window is un-maximized after layout settles: it first
                            // gets the stored normal size, then WindowState is set to Normal.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    Application.Current.MainWindow.Height = I4Framework.Prop.WindowNormalHeight;
                                    Application.Current.MainWindow.Width = I4Framework.Prop.WindowNormalWidth;
                                    CommonLogs.Debug(this, "[ChangeMode] 1 MainWindow.Height=" + Application.Current.MainWindow.Height.ToString());
                                    CommonLogs.Debug(this, "[ChangeMode] 1 MainWindow.Width=" + Application.Current.MainWindow.Width.ToString());
                                    // The stored normal size is corrected after it has already
                                    // been applied, so the next check on the window itself catches
                                    // it: a stored height of 0 gives Height 0, which is below 100
                                    // and becomes 759 by 1440.
                                    if (I4Framework.Prop.WindowNormalHeight < 100)
                                    {
                                        I4Framework.Prop.WindowNormalHeight = 759;
                                        I4Framework.Prop.WindowNormalWidth = 1440;
                                    }
                                    if (Application.Current.MainWindow.Height < 100)
                                    {
                                        Application.Current.MainWindow.Height = 759;
                                        Application.Current.MainWindow.Width = 1440;
                                        CommonLogs.Debug(this, "[ChangeMode] 2 MainWindow.Height=" + Application.Current.MainWindow.Height.ToString());
                                        CommonLogs.Debug(this, "[ChangeMode] 2 MainWindow.Width=" + Application.Current.MainWindow.Width.ToString());
                                    }

                                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                                }
                                catch (Exception ex)
                                {
                                    CommonLogs.Error(this, ex);
                                }
                            }));
                        }

                        I4Framework.Prop.IsDoubleClickToMaximize = false; //修改有bug 不允許雙擊

                        // Negative top margins pull the strip and the logo up by 3 units in mini
                        // mode; the restore branch puts back margins of 0 and (3, 0, 2, 2).
                        stackPanel_buttons.Margin = new System.Windows.Thickness(0, -3, 0, 0);
                        var img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                        if (img_logo != null)
                        {
                            img_logo.Margin = new System.Windows.Thickness(3, -3, 2, 0);
                        }
                        var I4F_MainWindowMinimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                        var I4F_MainWindowMaximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                        if (I4F_MainWindowMaximize != null)
                        {
                            // With the switch at "1" (also the default when unset), the maximize
                            // button gets I4F_MainWindowMaximize_Click, which the restore branch
                            // removes; otherwise the button is hidden.
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1") == "1")
                            {
                                I4F_MainWindowMaximize.Click += I4F_MainWindowMaximize_Click;
                            }
                            else
                            {
                                I4F_MainWindowMaximize.Visibility = Visibility.Collapsed;
                            }
                        }
                        var I4F_MainWindowClose = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
                        var I4F_MainWindowMiniMode = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (I4F_MainWindowMiniMode != null)
                        {
                            // The mini-mode button is hidden in both cases; with the switch on,
                            // its click handler is also detached, and the restore branch
                            // re-attaches it.
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1") == "1")
                            {
                                I4F_MainWindowMiniMode.Visibility = Visibility.Collapsed;
                                I4F_MainWindowMiniMode.Click -= I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                I4F_MainWindowMiniMode.Visibility = Visibility.Collapsed;
                            }
                        }

                        // Page reload, default-page and save items are hidden, and the menu moves
                        // into the title strip at index 2, which requires the strip to hold at
                        // least two children; otherwise Insert throws and the outer catch ends the
                        // switch there.
                        this.item_reloadPage.Visibility = Visibility.Collapsed;
                        this.item_LoadDefaultPage.Visibility = Visibility.Collapsed;
                        this.item_savePage.Visibility = Visibility.Collapsed;
                        this.separator_arrange.Visibility = Visibility.Collapsed;
                        grid_menu.Children.Remove(PART_Menu);
                        stackPanel_buttons.Children.Insert(2, PART_Menu);
                        // DataContext is set explicitly so the moved menu keeps binding to
                        // viewModel instead of inheriting from its new parent.
                        PART_Menu.DataContext = viewModel;

                        // Both title icons are added here, while the restore branch calls only
                        // WindowTitleRemoveAppIcon.
                        WindowTitleAddAppIcon();
                        WindowTitleAddMCAppIcon();

                        this.line_minimode.Visibility = Visibility.Visible;

                        //按鈕
                        SetLayoutStyle();

                        // The save and auto-resize buttons are hidden; Master2_MenuStyle "1" also
                        // gives the four side buttons bottom margins stepping from 1 to 4.
                        this.btn_save.Visibility = Visibility.Collapsed;
                        this.btn_autoResize.Visibility = Visibility.Collapsed;
                        if (Master2_MenuStyle == "1")
                        {
                            btn_account.Margin = new System.Windows.Thickness(5, 0, 0, 1);
                            btn_tradeGroup.Margin = new System.Windows.Thickness(5, 0, 0, 2);
                            btn_message.Margin = new System.Windows.Thickness(5, 0, 0, 3);
                            btn_rtd.Margin = new System.Windows.Thickness(5, 0, 0, 4);
                        }


                        //子選單
                        #region mainMenu
                        {
                            // The four fixed menu items switch to the styles without images; the
                            // restore branch sets the matching styles with images.
                            menuItem_file.Style = this.style_Page_No_Img;
                            menuItem_apps.Style = this.style_Apps_No_Img;
                            menuItem_setting.Style = this.style_Setting_No_Img;
                            menuItem_help.Style = this.style_Help_No_Img;

                            if (Master2_MenuStyle == "1")
                            {
                                // Each item is converted only when its Tag already holds a Popup,
                                // and its popup then opens below the strip instead of to the
                                // right.
                                if (menuItem_file.Tag is Popup)
                                {
                                    ConvertMenuToPopup(menuItem_file).Placement = PlacementMode.Bottom;
                                }
                                if (menuItem_apps.Tag is Popup)
                                {
                                    ConvertMenuToPopup(menuItem_apps).Placement = PlacementMode.Bottom;
                                }
                                if (menuItem_setting.Tag is Popup)
                                {
                                    ConvertMenuToPopup(menuItem_setting).Placement = PlacementMode.Bottom;
                                }
                                if (menuItem_help.Tag is Popup)
                                {
                                    ConvertMenuToPopup(menuItem_help).Placement = PlacementMode.Bottom;
                                }
                            }

                            if (Master2_MenuStyle == "1")
                            {
                                // In menu style "1" the menu uses the mini-mode items panel and
                                // the function panel turns horizontal and right-aligned;
                                // UpdateLayout measures it at once before children are added.
                                PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel_MiniMode"] as ItemsPanelTemplate;
                                stackPanel_function.Orientation = Orientation.Horizontal;
                                stackPanel_function.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                                stackPanel_function.UpdateLayout();

                                // The time text and light indicator leave the main window's strip
                                // and are appended to the end of the function panel (Insert at
                                // Count), then rebound to viewModel because their parent changed.
                                var _stackPanel_buttons = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                                _stackPanel_buttons.Children.Remove(text_localTime);
                                _stackPanel_buttons.Children.Remove(border_light);
                                if (stackPanel_function != null)
                                {
                                    stackPanel_function.Children.Insert(stackPanel_function.Children.Count, text_localTime);
                                    stackPanel_function.Children.Insert(stackPanel_function.Children.Count, border_light);
                                    text_localTime.DataContext = viewModel;
                                    border_light.DataContext = viewModel;
                                }
                                text_localTime.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                border_light.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                text_localTime.Margin = new System.Windows.Thickness(10, 1, 5, 0);
                                border_light.Margin = new System.Windows.Thickness(0, 0, 10, 0);
                            }
                        }
                        // The opened-widget panel is hidden in mini mode and shown again on
                        // restore.
                        stackPanel_opendWidget.Visibility = Visibility.Collapsed;
                        // Top-level items are matched by header text against localized resources
                        // with built-in defaults, plus the literals "權分析" and "報價"; the first
                        // match sets the style, non-MenuItem entries are skipped and unmatched
                        // headers keep their style.
                        foreach (var menu in this.PART_Menu.Items)
                        {
                            var topMenu = menu as MenuItem;
                            if (topMenu != null)
                            {
                                if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Trade", "交易").ToString())
                                {
                                    topMenu.Style = this.style_Trade_No_Img;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Analysis", "分析").ToString() || topMenu.Header.ToString() == "權分析")
                                {
                                    topMenu.Style = this.style_Analysis_No_Img;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Chart", "图表").ToString())
                                {
                                    topMenu.Style = this.style_Chart_No_Img;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Strategy", "策略").ToString())
                                {
                                    topMenu.Style = this.style_Strategy_No_Img;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Edit", "设置").ToString())
                                {
                                    topMenu.Style = this.style_Setting_No_Img;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Quote", "行情").ToString() || topMenu.Header.ToString() == "報價")
                                {
                                    topMenu.Style = this.style_Quote_No_Img;
                                }

                                // As with the fixed items, a popup is placed below only when the
                                // item's Tag is already a Popup.
                                if (Master2_MenuStyle == "1")
                                {
                                    if (topMenu.Tag is Popup)
                                    {
                                        ConvertMenuToPopup(topMenu).Placement = PlacementMode.Bottom;
                                    }
                                }
                            }
                        }
                        #endregion


                        // The screen scale multiplies the Forms working-area coordinates below so
                        // they can be compared with, and assigned to, window positions.
                        double scale = Common.GetScreenScale2();

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                // Size is saved only while it exceeds the mini size, so a repeated
                                // entry does not overwrite it: a 700-high window with
                                // MiniMode_Height 40 saves 700, while a window already 40 high
                                // leaves the saved 700 in place.
                                this.MainWindow_MinHeight = Application.Current.MainWindow.MinHeight;
                                this.MainWindow_MinWidth = Application.Current.MainWindow.MinWidth;
                                if (Application.Current.MainWindow.Height > this.MiniMode_Height)
                                {
                                    this.MainWindow_Height = Application.Current.MainWindow.Height;
                                }
                                if (Application.Current.MainWindow.Width > this.MiniMode_Width)
                                {
                                    this.MainWindow_Width = Application.Current.MainWindow.Width;
                                }
                                // Top and Left are saved on every entry; the restore branch uses
                                // Left to pick the screen to centre on.
                                this.MainWindow_Top = System.Windows.Application.Current.MainWindow.Top;
                                this.MainWindow_Left = System.Windows.Application.Current.MainWindow.Left;
                                // The minimums are lowered before Height and Width are set,
                                // because WPF would otherwise keep the window at the old minimum
                                // size.
                                Application.Current.MainWindow.MinHeight = this.MiniMode_Height;
                                Application.Current.MainWindow.MinWidth = this.MiniMode_Width;
                                Application.Current.MainWindow.Height = this.MiniMode_Height;
                                if (!TCSystemName.StartsWith("mctrader"))
                                {
                                    //當工作列位於螢幕左右兩側邊時，改變工作列尺寸會造成桌面工作區可視範圍的減少，本程式所顯示的視窗，若始終高於工作列，就會被遮住一小部份
                                    //讓Screen物件連同工作列區一起計算進出化過的桌面工作區域範圍，要注意這個桌面工作區域範圍不是固定的，工作列變大或縮小都會影響
                                    double _left = 0;
                                    double _top = 0;
                                    double _width = 0;
                                    double _height = 0;
                                    // Only the top of the current screen bound is used, which
                                    // docks the strip to that screen's top edge.
                                    GetCurrentScreenBound(ref _left, ref _top, ref _width, ref _height);
                                    thisWindow.Top = _top;
                                }
                                Application.Current.MainWindow.Width = this.MiniMode_Width;

                                // ChangeMiniModeWindowWidth runs after the mini width is applied.
                                ChangeMiniModeWindowWidth();

                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Height=" + Application.Current.MainWindow.Height.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Width=" + Application.Current.MainWindow.Width.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Left=" + Application.Current.MainWindow.Left.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Top=" + Application.Current.MainWindow.Top.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] needChangePosition=" + needChangePosition.ToString());
                                // A negative Top, which places the window above the screen, is
                                // clamped to 0.
                                if (Application.Current.MainWindow.Top < 0)
                                {
                                    Application.Current.MainWindow.Top = 0;
                                    CommonLogs.Debug(this, "[ChangeMode] 6 MainWindow.Top=" + Application.Current.MainWindow.Top.ToString());
                                }
                                if (needChangePosition || Application.Current.MainWindow.Left == 0)
                                {
                                    // Screens are tested in order, and the first whose scaled
                                    // working area spans the saved Left wins; the window is
                                    // centred on it minus 350. With scale 1 and a 0–1920 area,
                                    // Left becomes 610; Rectangle coordinates are ints, so a width
                                    // of 1365 halves to 682. If no screen matches, Left stays as
                                    // it is.
                                    int count = System.Windows.Forms.Screen.AllScreens.Length;
                                    for (int i = 0; i < count; i++)
                                    {
                                        Drawing.Rectangle r = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                                        if (r.Left * scale <= MainWindow_Left && MainWindow_Left <= r.Right * scale)
                                        {
                                            //获取当前窗体所在哪个屏幕
                                            Application.Current.MainWindow.Left = r.Left * scale + (r.Right - r.Left) / 2 * scale - 350;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));
                        // Removing before adding keeps a single MouseMove subscription across
                        // repeated entries; the restore branch removes it.
                        Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;
                        Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;
                    }
                    else
                    {
                        // Restore puts the user info view back at the top alignment with font size
                        // 13, then queues its move back to the front of the main window's named
                        // strip; exceptions in the move are swallowed.
                        if (UserInfoView.self != null)
                        {
                            UserInfoView.self.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            UserInfoView.self.Margin = new System.Windows.Thickness(0, 2, 12, 0);
                            UserInfoView.self.text_memberID.FontSize = 13;
                            UserInfoView.self.text_expire.FontSize = 13;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    this.stackPanel_buttons.Children.Remove(UserInfoView.self);
                                    (I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel).Children.Insert(0, UserInfoView.self);
                                }
                                catch
                                { }
                            }));
                        }
                        // The title is shown again whatever the system name.
                        if (title != null)
                        {
                            title.Visibility = Visibility.Visible;
                        }
                        this.item_reloadPage.Visibility = Visibility.Visible;
                        this.item_LoadDefaultPage.Visibility = Visibility.Visible;
                        this.item_savePage.Visibility = Visibility.Visible;
                        this.separator_arrange.Visibility = Visibility.Visible;
                        // The menu goes back to index 0 of grid_menu and is rebound to viewModel
                        // for the same reason as on entry.
                        stackPanel_buttons.Children.Remove(PART_Menu);
                        grid_menu.Children.Insert(0, PART_Menu);
                        PART_Menu.DataContext = viewModel;

                        WindowTitleRemoveAppIcon();

                        this.line_minimode.Visibility = Visibility.Collapsed;

                        SetLayoutStyle();

                        // border_function is rebound to viewModel after SetLayoutStyle runs.
                        border_function.DataContext = viewModel;

                        //按鈕
                        this.btn_save.Visibility = Visibility.Visible;
                        this.btn_autoResize.Visibility = Visibility.Visible;
                        // The save and auto-resize buttons return, and the function panel is
                        // measured at once.
                        stackPanel_function.UpdateLayout();

                        //子選單
                        #region mainMenu
                        menuItem_file.Style = this.style_Page;
                        // The fixed items get back their styles with images.
                        menuItem_apps.Style = this.style_Apps;
                        menuItem_setting.Style = this.style_Setting;
                        menuItem_help.Style = this.style_Help;

                        if (Master2_MenuStyle == "1")
                        {
                            // Here the popups are converted without the Tag check and placed to
                            // the right; the apps popup's Opened handler is removed then added so
                            // it stays subscribed only once.
                            ConvertMenuToPopup(menuItem_file).Placement = PlacementMode.Right;
                            var puo = ConvertMenuToPopup(menuItem_apps);
                            puo.Opened -= P_Opened;
                            puo.Opened += P_Opened;
                            puo.Placement = PlacementMode.Right;
                            ConvertMenuToPopup(menuItem_setting).Placement = PlacementMode.Right;
                            ConvertMenuToPopup(menuItem_help).Placement = PlacementMode.Right;
                        }

                        if (Master2_MenuStyle == "1")
                        {
                            // The vertical items panel returns, and the time text and light go
                            // back to the main window's strip. Because each is inserted at index
                            // 0, border_light goes in first and text_localTime ends up first.
                            PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel"] as ItemsPanelTemplate;
                            stackPanel_function.Orientation = Orientation.Vertical;

                            text_localTime.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            border_light.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            text_localTime.Margin = new System.Windows.Thickness(5, 2, 5, 0);
                            border_light.Margin = new System.Windows.Thickness(0, 2, 10, 0);
                            stackPanel_opendWidget.Margin = new Thickness(20, 0, 0, 2);

                            stackPanel_function.Children.Remove(text_localTime);
                            stackPanel_function.Children.Remove(border_light);
                            var _stackPanel_buttons = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                            if (_stackPanel_buttons != null)
                            {
                                _stackPanel_buttons.Children.Insert(0, border_light);
                                _stackPanel_buttons.Children.Insert(0, text_localTime);
                                text_localTime.DataContext = viewModel;
                                border_light.DataContext = viewModel;
                            }
                        }
                        #endregion

                        stackPanel_opendWidget.Visibility = Visibility.Visible;
                        #region 主菜单通过
                        // The same header matching as on entry picks the full styles, and every
                        // top-level MenuItem's popup opens to the right without the Tag check.
                        foreach (var menu in this.PART_Menu.Items)
                        {
                            var topMenu = menu as MenuItem;
                            if (topMenu != null)
                            {
                                if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Trade", "交易").ToString())
                                {
                                    topMenu.Style = this.style_Trade;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Analysis", "分析").ToString() || topMenu.Header.ToString() == "權分析")
                                {
                                    topMenu.Style = this.style_Analysis;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Chart", "图表").ToString())
                                {
                                    topMenu.Style = this.style_Chart;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Strategy", "策略").ToString())
                                {
                                    topMenu.Style = this.style_Strategy;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Edit", "设置").ToString())
                                {
                                    topMenu.Style = this.style_Setting;
                                }
                                else if (topMenu.Header.ToString() == I4Framework.Func.GetResource<string>("WidgetsContainer.Menu.Lite.Quote", "行情").ToString() || topMenu.Header.ToString() == "報價")
                                {
                                    topMenu.Style = this.style_Quote;
                                }

                                if (Master2_MenuStyle == "1")
                                {
                                    ConvertMenuToPopup(topMenu).Placement = PlacementMode.Right;
                                }
                            }
                        }
                        #endregion
                        // Deactivated handling and topmost are dropped together.
                        Application.Current.MainWindow.Deactivated -= MainWindow_Deactivated;
                        Application.Current.MainWindow.Topmost = false;
                        CommonLogs.Debug(this, "[ChangeMode] MainWindow.Topmost=" + Application.Current.MainWindow.Topmost.ToString());
                        // The eight resize grips disabled on entry are re-enabled.
                        if (ResizeLeft != null)
                        {
                            ResizeLeft.IsEnabled = true;
                        }
                        if (ResizeTop != null)
                        {
                            ResizeTop.IsEnabled = true;
                        }
                        if (ResizeRight != null)
                        {
                            ResizeRight.IsEnabled = true;
                        }
                        if (ResizeBottom != null)
                        {
                            ResizeBottom.IsEnabled = true;
                        }
                        if (ResizeTopLeft != null)
                        {
                            ResizeTopLeft.IsEnabled = true;
                        }
                        if (ResizeTopRight != null)
                        {
                            ResizeTopRight.IsEnabled = true;
                        }
                        if (ResizeBottomRight != null)
                        {
                            ResizeBottomRight.IsEnabled = true;
                        }
                        if (ResizeBottomLeft != null)
                        {
                            ResizeBottomLeft.IsEnabled = true;
                        }

                        I4Framework.Prop.IsDoubleClickToMaximize = true;

                        // The caption buttons go back to top alignment, and the maximize button
                        // loses the click handler that mini mode attached.
                        stackPanel_buttons.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                        var img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                        if (img_logo != null)
                        {
                            img_logo.Margin = new System.Windows.Thickness(3, 0, 2, 2);
                        }
                        var I4F_MainWindowMinimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                        if (I4F_MainWindowMinimize != null)
                        {
                            I4F_MainWindowMinimize.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        }
                        var I4F_MainWindowMaximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                        if (I4F_MainWindowMaximize != null)
                        {
                            I4F_MainWindowMaximize.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            I4F_MainWindowMaximize.Click -= I4F_MainWindowMaximize_Click;
                        }
                        var I4F_MainWindowClose = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
                        if (I4F_MainWindowClose != null)
                        {
                            I4F_MainWindowClose.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        }
                        var I4F_MainWindowMiniMode = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (I4F_MainWindowMiniMode != null)
                        {
                            // With the switch on, the mini-mode button reappears and gets its
                            // click handler back; otherwise it stays hidden.
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1") == "1")
                            {
                                I4F_MainWindowMiniMode.Visibility = Visibility.Visible;
                                I4F_MainWindowMiniMode.Click += I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                I4F_MainWindowMiniMode.Visibility = Visibility.Collapsed;
                            }
                        }

                        double scale = Common.GetScreenScale2();
                        // The saved geometry is reapplied after pending layout work, the same way
                        // the entry branch saves it.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                // Manual sizing is needed so the explicit Height and Width set
                                // below are kept rather than recomputed from content.
                                System.Windows.Application.Current.MainWindow.SizeToContent = System.Windows.SizeToContent.Manual;

                                PART_MdiContainer.Visibility = Visibility.Visible;
                                Application.Current.MainWindow.MinHeight = this.MainWindow_MinHeight;
                                Application.Current.MainWindow.MinWidth = this.MainWindow_MinWidth;
                                Application.Current.MainWindow.Height = this.MainWindow_Height;
                                Application.Current.MainWindow.Width = this.MainWindow_Width;
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.MinHeight=" + Application.Current.MainWindow.MinHeight.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.MinWidth=" + Application.Current.MainWindow.MinWidth.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.Height=" + Application.Current.MainWindow.Height.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.Width=" + Application.Current.MainWindow.Width.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.ActualHeight=" + Application.Current.MainWindow.ActualHeight.ToString());
                                CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.ActualWidth=" + Application.Current.MainWindow.ActualWidth.ToString());
                                // Same fallback as on entry: a stored or saved height below 100
                                // becomes 759 by 1440.
                                if (I4Framework.Prop.WindowNormalHeight < 100)
                                {
                                    I4Framework.Prop.WindowNormalHeight = 759;
                                    I4Framework.Prop.WindowNormalWidth = 1440;
                                }
                                if (Application.Current.MainWindow.Height < 100)
                                {
                                    Application.Current.MainWindow.Height = 759;
                                    Application.Current.MainWindow.Width = 1440;
                                    CommonLogs.Debug(this, "[ChangeMode] 4 MainWindow.Height=" + Application.Current.MainWindow.Height.ToString());
                                    CommonLogs.Debug(this, "[ChangeMode] 4 MainWindow.Width=" + Application.Current.MainWindow.Width.ToString());
                                }

                                // Top is reset, then the window is centred on the first screen
                                // whose scaled working area spans the saved Left. With scale 1, a
                                // 1920 by 1040 area at the origin and a 1440 by 759 window, Top =
                                // 520 − 379.5 = 140.5 and Left = 960 − 720 = 240. With no match,
                                // Top stays 0.
                                Application.Current.MainWindow.Top = 0;

                                int count = System.Windows.Forms.Screen.AllScreens.Length;
                                for (int i = 0; i < count; i++)
                                {
                                    Drawing.Rectangle r = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                                    if (r.Left * scale <= MainWindow_Left && MainWindow_Left <= r.Right * scale)
                                    {
                                        //获取当前窗体所在哪个屏幕
                                        Application.Current.MainWindow.Top = r.Top * scale + (r.Bottom - r.Top) / 2 * scale - Application.Current.MainWindow.Height / 2;
                                        Application.Current.MainWindow.Left = r.Left * scale + (r.Right - r.Left) / 2 * scale - Application.Current.MainWindow.Width / 2;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                            finally
                            {
                                // Runs even when the geometry restore throws, so the MDI
                                // container's size-change handling is switched back on in every
                                // case.
                                if (!bSingleWidgetApp)
                                {
                                    if (PART_MdiContainer != null)
                                        PART_MdiContainer.EnableMdiContainerSizeChanged(true);
                                }
                            }
                        }));
                        // No MouseMove handling remains in the full layout.
                        Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;
                    }
                }
                else
                {
                    // Only this log line runs when the button strip could not be found.
                    CommonLogs.Debug(this, "[ChangeMode] stackPanel_buttons is null");
                }
            }
            catch (Exception ex)
            {
                // Any exception in the synchronous steps ends the switch at that point, leaving
                // the steps already done in place.
                CommonLogs.Error(this, ex);
            }
        }
    }
}
