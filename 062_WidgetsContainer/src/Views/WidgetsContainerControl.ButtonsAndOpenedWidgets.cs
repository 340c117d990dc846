/*
 * Handles the widget container's button and menu clicks, keeps the favourites menu and the
 * opened-widget strip in step with the MDI children, and refreshes timer-driven menu clocks and
 * the title-bar app icons. Favourites are keyed by a widget's RegionType text joined with the
 * start-up parameter that dict_StartUpParam holds for its title. When a favourite checkbox is
 * clicked, the matching menu item is added or removed, menuItemMap is updated, and then
 * SaveFavorite writes the list to UserSetting.ini and a CHANGE_FAVORITE topic is published. Opened
 * widgets are tracked as OpenedWidgetItem entries in stackPanel_opendWidget. ShowTopMdiChild and
 * TryGetMdiChild find the MdiChild that hosts a given view, either directly or through a
 * TempWidget's RealContent.
 */
using I4Framework;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TCoreAPI;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using ICommonLogs = Puzzle.Interfaces.Infrastructure.ICommonLogs;
using Image = System.Windows.Controls.Image;
using ScreenDrawingRectangle = System.Drawing.Rectangle;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        #region Click事件處理
        private void Child_win_item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int p_id = 0;
                // The menu item's Tag carries a process id as text; if it doesn't parse, the click
                // does nothing. A null Tag or a process that no longer exists raises an exception,
                // which is logged by the catch below.
                bool isOk = int.TryParse(item.Tag.ToString(), out p_id);
                if (isOk)
                {
                    var proc = Process.GetProcessById(p_id);
                    var ptr = proc.MainWindowHandle;
                    Win32.ShowWindow(ptr, 5);
                    Win32.SetForegroundWindow(ptr);
                }
            }
            catch (Exception exc)
            {
                CommonLogs.Error(this, exc);
            }
        }

        private void CreateChildWindow_Click(object sender, RoutedEventArgs e)
        {
            AddNewWindow addWindow = new AddNewWindow(0);
            // Topmost is turned off for every window while the modal dialog runs, then set back to
            // true afterwards whatever it was before.
            Common.SetAllWindowTopmostStatus(false);
            addWindow.ShowDialog();
            Common.SetAllWindowTopmostStatus(true);
            // DialogResult is true only when the dialog was confirmed; a cancelled dialog or an
            // empty name leaves everything unchanged.
            if (addWindow.DialogResult.HasValue && addWindow.DialogResult == true)
            {
                var input = addWindow.textBox_name.Text;
                if (!string.IsNullOrEmpty(input))
                {
                    // A waiting silent window is reused before any new process is started;
                    // WakeUpSilentWindow relies on this check because it reads index 0 of the
                    // list.
                    if (list_silent_window_pid.Count > 0)
                    {
                        WakeUpSilentWindow(input);
                    }
                    else
                    {
                        // The "N" format gives 32 hex digits with no hyphens. The id is recorded
                        // in childGuidHashSet before the process is started.
                        string guid = Guid.NewGuid().ToString("N");

                        childGuidHashSet.Add(guid);
                        StartChildProcess(guid, "", input);
                    }
                }
            }
        }
        private void PART_MdiContainer_Splitted(MdiChild arg1, MdiChild arg2)
        {
            // The new pane gets a clone of the source pane's MenuContext, so the two panes never
            // share one context object; if arg1 has no MenuContext, arg2 is left as it is.
            var menuContext = arg1.Tag as MenuContext;
            if (menuContext != null)
            {
                var menuContextClone = menuContext.GetClone();
                SetMdiChildProperty(arg2, new List<MenuContext> { menuContextClone }, "", useTitleContent: false);
                arg2.Height = arg1.Height;
                arg2.Width = arg1.Width;
            }
        }

        /// <summary>
        /// Rebuilds the whole FavoriteList value from the top-level entries of the widgets menu,
        /// keeping only those whose DataContext is a MenuContext. Each entry adds RegionType plus
        /// the start-up parameter looked up by its header. For example, region types A and B, where
        /// B's title maps to "1", give "A,B1". The value is written to the Framework section of
        /// WorkSpace\UserSetting.ini beside the entry assembly.
        /// </summary>
        private void SaveFavorite()
        {
            System.IO.FileInfo AppFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            var ConfigPath = AppFileInfo.Directory.FullName + "\\WorkSpace\\UserSetting.ini";
            string favorites = "";
            foreach (object item1 in widgets.Items)
            {
                MenuItem menu1 = item1 as MenuItem;
                if (menu1 != null)
                {
                    MenuContext menuContext1 = menu1.DataContext as MenuContext;
                    if (menuContext1 != null)
                    {
                        string widget_tile = menu1.Header.ToString();
                        string StartUpParam = "";
                        if (dict_StartUpParam.ContainsKey(widget_tile))
                        {
                            StartUpParam = dict_StartUpParam[widget_tile];
                        }

                        string RegionType = menuContext1.RegionType.ToString() + StartUpParam;
                        if (favorites.Length > 0)
                        {
                            favorites += ",";
                        }
                        favorites += RegionType;
                    }
                }
            }
            TCoreAPI.Util.WriteString("Framework", "FavoriteList", favorites, ConfigPath, "utf-8");
        }

        /// <summary>
        /// Adds a favourite only when dict_regionType_title knows the key RegionType +
        /// StartUpParam; that dictionary also supplies the header. The start-up parameter is looked
        /// up only for a non-empty title.
        /// </summary>
        private void AddToFavorites(MenuContext menuContext, string title)
        {
            try
            {
                string StartUpParam = "";

                if (!string.IsNullOrEmpty(title) && WidgetsContainerControl.dict_StartUpParam.ContainsKey(title))
                {
                    StartUpParam = WidgetsContainerControl.dict_StartUpParam[title];
                }

                if (WidgetsContainerControl.dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + StartUpParam))
                {
                    MenuItem menu1 = new MenuItem();
                    menu1.Header = WidgetsContainerControl.dict_regionType_title[menuContext.RegionType.ToString() + StartUpParam];
                    menu1.Tag = menuContext;
                    menu1.DataContext = menuContext;
                    menu1.PreviewMouseLeftButtonUp += OnClick;
                    menu1.IsChecked = true;
                    // Favourites sit directly above favoritesSeparator, so each new favourite is
                    // placed after the ones already there.
                    menu1.Style = Resources["WidgetsMenuItem_No_Star"] as Style;
                    widgets.Items.Insert(widgets.Items.IndexOf(favoritesSeparator), menu1);

                    // The item is recorded under the same key so that unchecking can find it and
                    // remove it from the menu again.
                    menuItemMap[menuContext.RegionType.ToString() + StartUpParam] = menu1;

                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        private void MenuContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        #endregion
        private void Btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Sends an empty payload on the MarketWidget_SetPopularWidget event channel.
            MdiContainer.EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MarketWidget_SetPopularWidget).Publish("");
        }

        /// <summary>
        /// Only the main window hands out silent windows; in a child window the call returns at
        /// once. The caller must make sure list_silent_window_pid is not empty.
        /// </summary>
        private void WakeUpSilentWindow(string page_name)
        {
            if (isChildWindow)
                return;
            CommonLogs.Debug(this, "[WakeUpSilentWindow] page_name=" + page_name);
            // Takes the oldest waiting pid and removes it before publishing, so the same silent
            // window is never woken twice.
            string PID = list_silent_window_pid[0];
            list_silent_window_pid.Remove(PID);
            if (!string.IsNullOrEmpty(page_name))
            {
                // The topic text is a comma-separated command, "WakeUpSilentWindow,PID=<pid>",
                // with the PAGENAME prefix and page name added when a name is given.
                TopicPublish("WakeUpSilentWindow,PID=" + PID + "," + PAGENAME + page_name);
            }
            else
            {
                TopicPublish("WakeUpSilentWindow,PID=" + PID);
            }

            PrepareSilentWindow();

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_icon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The help URL comes from the app-wide permanent data key "HelpSite1"; an empty
                // value opens nothing, and a failed launch is only logged.
                string url = I4Framework.Func.GetAppGlobalPermanentData("HelpSite1");
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }
            }
            catch (Exception exc)
            {
                CommonLogs.Error(this, exc);
            }
        }

        private void UpdateMenuTime(Object state)
        {
            // The state argument is ignored; timeDiff is passed on to the view model as it stands.
            viewModel.UpdateMenuTime(timeDiff);
        }
        /// <summary>
        /// Shows the replay clock. replayTime is parsed as HH:mm:ss and advanced by replaySecond ×
        /// speed seconds, capped at 59. For example, "09:00:00" at speed 2 with replaySecond 10
        /// shows "09:00:20"; with replaySecond 40 the 80 seconds are capped, giving "09:00:59".
        /// </summary>
        private void UpdateReplayMenuTime(Object state)
        {
            int speed;
            bool isOk = int.TryParse(replaySpeed, out speed);

            if (isOk)
            {
                string time = replayTime;
                string format = "HH:mm:ss";
                DateTime dt = DateTime.ParseExact(time, format, System.Globalization.CultureInfo.InvariantCulture);

                int sec = replaySecond * speed;
                if (sec > 59)
                {
                    sec = 59;
                }
                dt = dt.AddSeconds(sec);
                string time2 = dt.ToString("HH:mm:ss");

                viewModel.UpdateReplayMenuTime(time2);
            }
            else
            {
                // When replaySpeed is not a number, the raw replayTime is shown unchanged, and
                // only if it is not empty.
                if (!string.IsNullOrEmpty(replayTime))
                {
                    viewModel.UpdateReplayMenuTime(replayTime);
                }

            }
            // The counter advances on every call, on both branches, so the offset keeps growing
            // until replaySecond is reset elsewhere.
            replaySecond++;


        }
        private void GCCollect(Object state)
        {
            CommonLogs.Debug(this, "GC.Collect");
            // CompactOnce makes the next full blocking collection also compact the large object
            // heap, after which the runtime resets the setting to Default; it must therefore be
            // set before GC.Collect.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }
        public void UpdateOpenedWidgetItem(string MdiChildTitle, string RegionType, FrameworkElement widget, string WidgetTitle = "")
        {
            // Region types listed in ToolWindowRegionTypes never get an entry in the opened-widget
            // strip.
            if (ToolWindowRegionTypes.Contains(RegionType))
                return;
            string StartUpParam = "";
            if (MdiChildTitle != null)
            {
                if (dict_StartUpParam.ContainsKey(MdiChildTitle))
                {
                    StartUpParam = dict_StartUpParam[MdiChildTitle];
                }
            }

            // no stays 0 here and is passed to UpdateItem as given.
            int no = 0;

            try
            {
                OpenedWidgetItem openedWidget = null;

                // With no WidgetTitle, entries match on RegionType and StartUpParam alone; with a
                // title, widget_title must match too. The loop does not stop at a hit, so when
                // several entries match, the last one is used.
                foreach (object obj in stackPanel_opendWidget.Children)
                {
                    OpenedWidgetItem item = obj as OpenedWidgetItem;
                    if (item != null)
                    {
                        if(string.IsNullOrEmpty(WidgetTitle))
                        {
                            if (item.RegionType == RegionType && item.StartUpParam == StartUpParam)
                            {
                                openedWidget = item;
                            }
                        }
                        else
                        {
                            if (item.RegionType == RegionType && item.StartUpParam == StartUpParam && item.widget_title == WidgetTitle)
                            {
                                openedWidget = item;
                            }
                        }

                    }
                }
                // When no entry matches, a new one is created and appended to the end of the
                // strip; then either entry is refreshed with the widget and title.
                if (openedWidget == null)
                {
                    openedWidget = new OpenedWidgetItem(RegionType, WidgetTitle, MdiChildTitle);
                    stackPanel_opendWidget.Children.Add(openedWidget);
                }
                openedWidget.UpdateItem(widget, MdiChildTitle, no);
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        public void ShowTopMdiChild(FrameworkElement view, OpenedWidgetItem openedWidgetItem)
        {

            FrameworkElement contentFrameworkElement;
            try
            {
                // A view matches either when it is the same element or when it is a TempWidget
                // whose RealContent is that element.
                foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                {
                    contentFrameworkElement = mdiChild.Content as FrameworkElement;
                    // A child that has a FrameworkElement Content is checked only against that
                    // content; on a mismatch, continue moves on to the next child and its tab list
                    // is never searched.
                    if (contentFrameworkElement != null)
                    {
                        if (view != contentFrameworkElement)
                        {
                            if (!(view is TempWidget tempWidget) || tempWidget.RealContent != contentFrameworkElement)
                                continue;
                        }
                        mdiChild.Focus();
                        if (mdiChild.WindowState == WindowState.Minimized)
                        {
                            // The minimize button's click handler is called only when the child is
                            // minimized.
                            mdiChild.minimizeButton_Click(null, null);
                        }
                        // This break ends the whole search at the first single-content child that
                        // matches.
                        break;
                    }

                    // Children without Content are searched tab by tab; a match focuses the child
                    // and selects that tab. This break exits only the tab loop, so later children
                    // are still scanned.
                    foreach (FrameworkElement element in mdiChild.ItemsSource)
                    {
                        if (view != element)
                        {
                            if (!(view is TempWidget tempWidget) || tempWidget.RealContent != element)
                                continue;
                        }
                        mdiChild.Focus();
                        mdiChild.SelectWidgetTab(element);
                        if (mdiChild.WindowState == WindowState.Minimized)
                        {
                            mdiChild.minimizeButton_Click(null, null);
                        }
                        break;
                    }
                }
                // Exactly one strip entry, the one passed in, ends up highlighted, and all the
                // others are collapsed.
                foreach (OpenedWidgetItem item in stackPanel_opendWidget.Children)
                {
                    if (item != openedWidgetItem)
                    {
                        item.border_highlight.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        item.border_highlight.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }

        }
        /// <summary>
        /// Uses the same matching rules as ShowTopMdiChild but returns the first hit, whether it is
        /// single content or a tab. It returns false with a null result when nothing matches or
        /// when the search throws.
        /// </summary>
        public bool TryGetMdiChild(FrameworkElement view, out MdiChild outMdiChild)
        {
            FrameworkElement contentFrameworkElement;
            try
            {
                foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                {
                    contentFrameworkElement = mdiChild.Content as FrameworkElement;
                    if (contentFrameworkElement != null)
                    {
                        if (view != contentFrameworkElement)
                        {
                            if (!(view is TempWidget tempWidget) || tempWidget.RealContent != contentFrameworkElement)
                                continue;
                        }
                        outMdiChild = mdiChild;
                        return true;
                    }

                    foreach (FrameworkElement element in mdiChild.ItemsSource)
                    {
                        if (view != element)
                        {
                            if (!(view is TempWidget tempWidget) || tempWidget.RealContent != element)
                                continue;
                        }
                        outMdiChild = mdiChild;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }

            outMdiChild = null;
            return false;
        }
        /// <summary>
        /// Widens the workingArea_* fields to the bounding box of every screen's working area. The
        /// fields are only ever expanded here, so their starting values set the lower limit: a
        /// monitor whose left edge is at -1920 pulls workingArea_left down to -1920.
        /// </summary>
        private void GetAllWorkingArea()
        {
            try
            {
                int n = System.Windows.Forms.Screen.AllScreens.Length;
                for (int i = 0; i < n; i++)
                {
                    var item = System.Windows.Forms.Screen.AllScreens[i];
                    ScreenDrawingRectangle area = item.WorkingArea;
                    if (area.Left < workingArea_left)
                    {
                        workingArea_left = area.Left;
                    }

                    if (area.Right > workingArea_right)
                    {
                        workingArea_right = area.Right;
                    }

                    if (area.Top < workingArea_top)
                    {
                        workingArea_top = area.Top;
                    }

                    if (area.Bottom > workingArea_bottom)
                    {
                        workingArea_bottom = area.Bottom;
                    }

                }

                // A negative top means some screen lies above the primary one. The flag is set
                // here but never cleared.
                if (workingArea_top < 0)
                {
                    multiScreenVertical = true;
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }
        /// <summary>
        /// Picks the first screen, in AllScreens order, whose horizontal range holds
        /// thisWindow.Left, with both ends included. A Left that lies exactly on a shared edge
        /// therefore matches the earlier screen, and screens stacked vertically are told apart by
        /// nothing but order. If no screen matches, the ref values keep what the caller passed in.
        /// </summary>
        private void GetCurrentScreenBound(ref double _left, ref double _top, ref double _right, ref double _bottom)
        {
            try
            {
                int n = System.Windows.Forms.Screen.AllScreens.Length;
                for (int i = 0; i < n; i++)
                {
                    var item = System.Windows.Forms.Screen.AllScreens[i];
                    ScreenDrawingRectangle area = item.WorkingArea;
                    if (area.Left <= thisWindow.Left && thisWindow.Left <= area.Right)
                    {
                        _left = area.Left;
                        _right = area.Right;
                        _top = area.Top;
                        _bottom = area.Bottom;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }
        private void btn_rtd_Click(object sender, RoutedEventArgs e)
        {
            btn_rtd.ContextMenu.IsOpen = true;
        }

        private void btn_message_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                // Nothing is published when no quote service is set; otherwise the system-message
                // window request goes out with argument 0.
                _quoteService.TopicPublish("App_ShowSystemMessageWindow", 0);
            }
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // The main window saves with true and a child window with false.
            if (!isChildWindow)
                SavePage(true);
            else
                SavePage(false);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing DialogMdiChild dismisses whichever child the MDI container is showing as a
            // dialog.
            PART_MdiContainer.DialogMdiChild = null;
        }

        private void btn_help_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.ContextMenu != null)
            {
                btn.ContextMenu.IsOpen = true;
            }
        }
        private void checkBox_isFavorite_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check1 = sender as CheckBox;
            // The checkbox Tag holds the widget title, which selects the start-up parameter;
            // DataContext supplies the MenuContext, and the key is built from both.
            string title = check1.Tag.ToString();
            string StartUpParam = "";
            if (dict_StartUpParam.ContainsKey(title))
            {
                StartUpParam = dict_StartUpParam[title];
            }
            MenuContext menuContext = check1.DataContext as MenuContext;
            if (check1.IsChecked == true)
            {
                AddToFavorites(menuContext, title);
            }
            else
            {
                // Unchecking removes the favourite's menu item through menuItemMap, if it is
                // there, and drops the map entry.
                if (menuItemMap.ContainsKey(menuContext.RegionType.ToString() + StartUpParam))
                {
                    widgets.Items.Remove(menuItemMap[menuContext.RegionType.ToString() + StartUpParam]);
                    menuItemMap.Remove(menuContext.RegionType.ToString() + StartUpParam);
                }

                // Then every submenu entry one level below the top menu that has the same key is
                // unchecked, both the MenuItem and the checkbox named checkBox_isFavorite in its
                // template, so the source menus show the removal. Deeper levels are not visited.
                foreach (object item in widgets.Items)
                {
                    MenuItem menu1 = item as MenuItem;

                    if (menu1 != null)
                    {
                        if (menu1.Items.Count > 0)
                        {
                            foreach (object item1 in menu1.Items)
                            {
                                MenuItem menu2 = item1 as MenuItem;
                                if (menu2 != null)
                                {
                                    MenuContext menuContext1 = menu2.DataContext as MenuContext;
                                    if (menuContext1 != null)
                                    {
                                        string widget_tile = menu2.Header.ToString();
                                        string StartUpParam1 = "";
                                        if (dict_StartUpParam.ContainsKey(widget_tile))
                                        {
                                            StartUpParam1 = dict_StartUpParam[widget_tile];
                                        }
                                        if (menuContext1.RegionType.ToString() + StartUpParam1 == menuContext.RegionType.ToString() + StartUpParam)
                                        {
                                            menu2.IsChecked = false;
                                            CheckBox checkBox = menu2.Template.FindName("checkBox_isFavorite", menu2) as CheckBox;
                                            if (checkBox != null)
                                            {
                                                checkBox.IsChecked = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // The separator is shown only while at least one favourite is recorded in menuItemMap.
            if (menuItemMap.Count > 0)
            {
                favoritesSeparator.Visibility = Visibility.Visible;
            }
            else
            {
                favoritesSeparator.Visibility = Visibility.Collapsed;
            }

            // Saving reads the menu after it has been changed, so it must come after the add or
            // remove; the topic tells others that the favourites changed.
            SaveFavorite();
            TopicPublish(CHANGE_FAVORITE);

        }
        private void btn_autoResize_Click(object sender, RoutedEventArgs e)
        {
            // The button state is copied into the container first, and the field then mirrors the
            // container's value.
            PART_MdiContainer.IsAutoResize = btn_autoResize.IsChecked.Value;
            IsAutoResize = PART_MdiContainer.IsAutoResize;
        }

        private void WindowTitleAddAppIcon()
        {
            StackPanel stackPanel_title = null;

            // img_logo is made hit-test invisible even when mini mode is off. Its parent
            // StackPanel is the title-bar area that receives the icons.
            img_logo = Prop.MainWindow.FindName("img_logo") as Image;
            if (img_logo != null)
            {
                img_logo.IsHitTestVisible = false;
                stackPanel_title = img_logo.Parent as StackPanel;
            }
            // Icons are added only when MiniMode is not 0 and the logo has a StackPanel parent.
            if (MiniMode == 0)
            {
                return;
            }

            if (stackPanel_title == null)
            {
                return;
            }

            this.stackPanel_app.Children.Clear();
            stackPanel_app.Margin = new Thickness(5, 0, 0, 0);
            stackPanel_app.Orientation = Orientation.Horizontal;
            // The list is replaced by a copy sorted on the Tag text, so the order stays sorted for
            // later calls too.
            list_menu_apps = list_menu_apps.OrderBy(x => x.Tag.ToString()).ToList();
            foreach (var obj in list_menu_apps)
            {
                MenuItem menuItem = obj as MenuItem;
                // Only items tagged "APPID:<id>" get an icon; the image is AppImg.png in
                // AppFiles\<id> under AppGlobalRootPath.
                if (menuItem != null && menuItem.Tag != null && menuItem.Tag.ToString().StartsWith("APPID:"))
                {
                    Image img_app = new Image();
                    img_app.Margin = new Thickness(5, 0, 5, 0);
                    img_app.Tag = menuItem.Tag;
                    img_app.ToolTip = menuItem.Header.ToString();
                    img_app.MouseLeftButtonDown += Img_app_MouseLeftButtonDown;
                    img_app.Cursor = Cursors.Hand;

                    string appID = menuItem.Tag.ToString().Replace("APPID:", "");
                    string appFilePath = Prop.AppGlobalRootPath + "AppFiles\\" + appID;
                    string AppImgPath = appFilePath + "\\AppImg.png";
                    // Without the image file, the Image is still added but with no source and no
                    // fixed size.
                    if (File.Exists(AppImgPath))
                    {
                        img_app.Source = I4Framework.Func.GetImageFromFile(this, AppImgPath, System.Drawing.Imaging.ImageFormat.Png);
                        img_app.Height = 18;
                        img_app.Width = 18;
                    }
                    stackPanel_app.Children.Add(img_app);
                    // Each icon has two handlers: MouseLeftButtonDown goes to
                    // Img_app_MouseLeftButtonDown and PreviewMouseLeftButtonUp goes to OnClick.
                    img_app.PreviewMouseLeftButtonUp += OnClick;
                }

            }

            // The panel is cleared and filled again on each call but attached to the title only
            // once.
            if (!stackPanel_title.Children.Contains(stackPanel_app))
            {
                stackPanel_title.Children.Add(stackPanel_app);
            }
        }

        private void WindowTitleAddMCAppIcon()
        {
            try
            {
                // Runs only for system names starting with "mctrader"; otherwise it does the same
                // checks as WindowTitleAddAppIcon.
                if (!TCSystemName.StartsWith("mctrader"))
                    return;
                StackPanel stackPanel_title = null;

                img_logo = Prop.MainWindow.FindName("img_logo") as Image;
                if (img_logo != null)
                {
                    img_logo.IsHitTestVisible = false;
                    stackPanel_title = img_logo.Parent as StackPanel;
                }
                if (MiniMode == 0)
                {
                    return;
                }

                if (stackPanel_title == null)
                {
                    return;
                }

                this.stackPanel_app_mc.Children.Clear();
                stackPanel_app_mc.Margin = new Thickness(5, 0, 0, 0);
                stackPanel_app_mc.Orientation = Orientation.Horizontal;
                foreach (var obj in list_menu_apps_mc)
                {
                    MenuItem menuItem = obj as MenuItem;
                    if (menuItem != null && menuItem.Tag != null && menuItem.Tag.ToString().StartsWith("MC:"))
                    {
                        Image img_app = new Image();
                        img_app.Margin = new Thickness(5, 0, 5, 0);
                        img_app.Tag = menuItem.Tag;
                        img_app.ToolTip = menuItem.Header.ToString();
                        img_app.MouseLeftButtonDown += Img_app_MouseLeftButtonDown;
                        img_app.Cursor = Cursors.Hand;

                        // After the "MC:" prefix is removed, the tag is split on commas and the
                        // second field is taken as the executable path; "MC:abc,def" gives "def".
                        // A tag without a comma throws, and the exception is logged by the catch.
                        string exePath = menuItem.Tag.ToString().Replace("MC:", "").Split(',')[1];
                        if (File.Exists(exePath))
                        {
                            // The icon is taken from the executable's associated Windows icon and
                            // converted to a WPF ImageSource. Unlike the APPID icons, an entry
                            // with no file is left out completely.
                            ImageSource icon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.ExtractAssociatedIcon(exePath).Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                            img_app.Source = icon;
                            img_app.Height = 18;
                            img_app.Width = 18;
                            stackPanel_app_mc.Children.Add(img_app);
                            img_app.PreviewMouseLeftButtonUp += OnClick;
                        }
                    }
                }

                if (!stackPanel_title.Children.Contains(stackPanel_app_mc))
                {
                    stackPanel_title.Children.Add(stackPanel_app_mc);
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        private void WindowTitleRemoveAppIcon()
        {
            // Both icon panels are emptied but stay attached to the title bar, so the add methods
            // can fill them again.
            stackPanel_app.Children.Clear();
            stackPanel_app_mc.Children.Clear();
        }

        private void btn_mini_mode_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_mini_mode_Click]");

            // MiniMode toggles between 0 and 1; any other value is left as it is.
            if (MiniMode == 0)
            {
                MiniMode = 1;
            }
            else if (MiniMode == 1)
            {
                MiniMode = 0;
            }
            // Size-change handling in the MDI container is switched off before the mode change,
            // but only for a multi-widget app whose window is in the Normal state.
            if (!bSingleWidgetApp && PART_MdiContainer != null && thisWindow.WindowState == WindowState.Normal)
                PART_MdiContainer.EnableMdiContainerSizeChanged(false);

            CommonLogs.Debug(this, "ChangeMode...2");
            ChangeMode(true);
        }
    }
}
