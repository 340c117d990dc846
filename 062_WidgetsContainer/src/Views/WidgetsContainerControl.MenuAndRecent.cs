/*
 * Builds the container's menus and handles the File menu's page, recent-file and workspace
 * entries. InitializeMenu runs once to fill the File menu from the Pages folder, apply feature
 * flags to the settings items, and move the widget menus from the menu manager into PART_Menu. It
 * also fills the title, start-up parameter and MenuContext dictionaries that other parts of the
 * control read. GetRecent rebuilds the two recent submenus from UserSetting.ini each time the File
 * menu opens or receives a drop, and SaveRecent keeps those lists in most-recent-first order.
 * Clicking a page opens it either in this container or in a separate child process, depending on
 * mode and existing state.
 */
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TCoreAPI;
using Window = System.Windows.Window;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : System.Windows.Controls.UserControl
    {
        #region 生命週期

        /// <summary>
        /// Must run after the XAML fields (menuItem_file, separator_arrange, PART_Menu, the styles)
        /// exist, because every step writes into them. Page entries, feature-flagged settings items
        /// and the File menu event hooks are added only in a main window (isChildWindow false). The
        /// widget menus, the dictionaries and menuContextMap are filled in both cases.
        /// </summary>
        private void InitializeMenu()
        {
            if (isChildWindow == false)
            {
                // Insertion point for the page entries. If separator_arrange sits at index 5, the
                // new separator goes to 5 and sepPos becomes 6, so pages land at 6, 7, and so on,
                // all ahead of the arrange separator. If the separator is missing (-1), nothing is
                // inserted, but the page names are still collected for the tooltip.
                int sepPos = menuItem_file.Items.IndexOf(separator_arrange);
                Separator sep_layout = new Separator();
                try
                {
                    // Pages are read from a "Pages" folder directly under the application root.
                    // Any failure while listing or reading files is caught below and logged, and
                    // the rest of the menu setup still runs.
                    string path_folder = Prop.AppRootPath + "Pages";

                    if (System.IO.Directory.Exists(path_folder))
                    {
                        string[] files = System.IO.Directory.GetFiles(path_folder);
                        {
                            if (files.Length > 0)
                            {
                                if (sepPos >= 0)
                                {
                                    // The separator is inserted before any page items so it groups
                                    // them. It is collapsed at the end when no usable page is
                                    // found.
                                    menuItem_file.Items.Insert(sepPos++, sep_layout);
                                }

                                var pages = new List<string>();

                                foreach (string file in files)
                                {
                                    FileInfo fileInfo = new FileInfo(file);

                                    // Empty files are skipped. A folder that holds only
                                    // zero-length files therefore counts as having no pages.
                                    if (fileInfo.Length == 0)
                                    {
                                        continue;
                                    }

                                    string name = fileInfo.Name;

                                    // The PAGE_FILE prefix is stripped for display only. The Tag
                                    // keeps the full path, which MenuItem_page_Click uses to
                                    // locate the file.
                                    if (name.StartsWith(PAGE_FILE))
                                    {
                                        name = name.Replace(PAGE_FILE, "");
                                    }

                                    var item = new MenuItem { Header = name, Tag = fileInfo.FullName };

                                    // The handler is hooked to PreviewMouseLeftButtonUp rather
                                    // than Click, matching how the widget menu items are rewired
                                    // below.
                                    item.PreviewMouseLeftButtonUp += MenuItem_page_Click;

                                    if (sepPos >= 0)
                                    {
                                        menuItem_file.Items.Insert(sepPos++, item);
                                    }

                                    // The collected names feed the restore item's tooltip and
                                    // decide whether that item stays visible.
                                    pages.Add(name);
                                }

                                var item_DefaultPage = new MenuItem();

                                item_DefaultPage.Header =
                                    new StackPanel()
                                    {
                                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                                        Children =
                                        {
                                            new TextBlock()
                                            {
                                                Text = Func.GetResource(
                                                    "WidgetsContainer.Menu.File.RestoreDefaultPage", "恢复预设").ToString()
                                            }
                                        }
                                    };

                                // The icon and its tooltip are added only when at least one page
                                // exists. The tooltip lists every page name, joined by "、" and
                                // placed after the localized prefix.
                                if (pages.Count > 0)
                                {
                                    var img_restartDefaultPgae = new System.Windows.Shapes.Path();
                                    img_restartDefaultPgae.Data = Geometry.Parse("M86,14.33333c-39.49552,0 -71.66667,32.17115 -71.66667,71.66667c0,39.49552 32.17115,71.66667 71.66667,71.66667c39.49552,0 71.66667,-32.17115 71.66667,-71.66667c0,-39.49552 -32.17115,-71.66667 -71.66667,-71.66667zM86,28.66667c31.74921,0 57.33333,25.58412 57.33333,57.33333c0,31.74921 -25.58412,57.33333 -57.33333,57.33333c-31.74921,0 -57.33333,-25.58412 -57.33333,-57.33333c0,-31.74921 25.58412,-57.33333 57.33333,-57.33333zM78.83333,50.16667v14.33333h14.33333v-14.33333zM78.83333,78.83333v43h14.33333v-43z");
                                    img_restartDefaultPgae.Fill = Brushes.DarkOrange;

                                    var viewBox_img_setting = new Viewbox();
                                    viewBox_img_setting.Height = 15;
                                    viewBox_img_setting.Stretch = System.Windows.Media.Stretch.Uniform;
                                    viewBox_img_setting.StretchDirection = System.Windows.Controls.StretchDirection.DownOnly;
                                    viewBox_img_setting.Child = img_restartDefaultPgae;

                                    // The transparent background makes the whole grid, not just
                                    // the painted path, respond to the mouse, so the tooltip
                                    // appears anywhere over the icon area.
                                    var grid_tip = new Grid()
                                    {
                                        Children = { viewBox_img_setting },
                                        Background = Brushes.Transparent,
                                        ToolTip = Func.GetResource(
                                            "WidgetsContainer.Menu.File.RestoreDefaultPage.ToolTip", "恢复预设窗口: ").ToString() +
                                            String.Join("、", pages),
                                        Margin = new Thickness(5, 0, 0, 1),
                                    };
                                    ((StackPanel)item_DefaultPage.Header).Children.Add(grid_tip);
                                }

                                item_DefaultPage.PreviewMouseLeftButtonUp += MenuItem_restoreDefaultPage_Click_from_MiniMode;

                                // The string Tag gives this entry an identity other code can test,
                                // because its Header is a StackPanel rather than text.
                                item_DefaultPage.Tag = "RestoreDefaultPage";

                                if (sepPos >= 0)
                                {
                                    menuItem_file.Items.Insert(sepPos++, item_DefaultPage);
                                }

                                // The restore entry is still inserted when no pages exist; it is
                                // only collapsed together with its separator.
                                if (pages.Count == 0)
                                {
                                    sep_layout.Visibility = System.Windows.Visibility.Collapsed;
                                    item_DefaultPage.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }

                // All three events call GetRecent, so the recent submenus are rebuilt from disk
                // each time the File menu opens or something is dropped on it.
                menuItem_file.PreviewDrop += File_PreviewDrop;

                menuItem_file.Drop += File_Drop;

                menuItem_file.SubmenuOpened += File_SubmenuOpened;
            }

            // The help menu is hidden in child windows. The settings items below are shown only in
            // the main window.
            if (isChildWindow == true)
            {
                menuItem_help.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (isChildWindow == false)
            {
                // MiniMode 1 selects the image-less style variants here and for each widget
                // category further down.
                menuItem_setting.Visibility = System.Windows.Visibility.Visible;
                if (MiniMode == 1)
                    menuItem_setting.Style = style_Setting_No_Img;
                else
                    menuItem_setting.Style = style_Setting;

                // The trade account group menu and its button are revealed only when this widget
                // permission is exactly "1".
                if (_gobalSetting.GetWidgetPermission("TradeAccountGroup") == "1")
                {
                    menuItem_groupAcc.Visibility = System.Windows.Visibility.Visible;
                    btn_tradeGroup.Visibility = System.Windows.Visibility.Visible;
                }

                // Each flag falls back to "1" when no value is stored, so these items show by
                // default.
                if (Func.GetAppGlobalPermanentData<string>("EnableRiskSetting", "1", false) == "1")
                    menuItem_riskSetting.Visibility = System.Windows.Visibility.Visible;

                if (Func.GetAppGlobalPermanentData<string>("InvestGroupSetting", "1", false) == "1")
                    menuItem_investGroup.Visibility = System.Windows.Visibility.Visible;


                if (Func.GetAppGlobalPermanentData<string>("EnableMarketConvertSetting", "1", false) == "1")
                    menuItem_marketConvert.Visibility = System.Windows.Visibility.Visible;

                if (Func.GetAppGlobalPermanentData<string>("EnableChasingSetting", "1", false) == "1")
                    menuItem_chasingSetting.Visibility = System.Windows.Visibility.Visible;

                // The commission flag falls back to "0", so this item stays hidden unless the flag
                // is explicitly set to "1".
                if (Func.GetAppGlobalPermanentData<string>("EnableCommissionSetting", "0", false) == "1")
                    menuItem_commissionSetting.Visibility = System.Windows.Visibility.Visible;

                if (Func.GetAppGlobalPermanentData<string>("EnableSpreadStrategySetting", "1", false) == "1")
                    menuItem_spreadStrategySetting.Visibility = System.Windows.Visibility.Visible;

            }

            // The menu manager builds the top-level widget menus and wires OnClick as their
            // handler. The result is cast to List<MenuItem> for the loops below.
            List<MenuItem> list_widgetsMenu = menuManagerFactory.FetchMenuManager().MakeMenu(new RoutedEventHandler(OnClick), WidgetsContainerModule.LanguageSupport) as List<MenuItem>;

            // widgets is only a temporary holder. Its items, including favoritesSeparator, are
            // moved into PART_Menu at the end of this method.
            widgets = new MenuItem();

            widgets.Items.Add(favoritesSeparator);
            favoritesSeparator.Visibility = System.Windows.Visibility.Collapsed;

            widgets.Header = Func.GetResource("WidgetsContainer.Menu.Widgets", "WIDGETS").ToString();

            foreach (MenuItem item in list_widgetsMenu)
            {
                this.list_widget_menu.Add(item);
                CommonLogs.Debug(this, "[InitializeMenu] " + "list_widget_menu.Add " + item.Header?.ToString());


                foreach (object child_baseMenu in item.Items)
                {
                    var item_child_baseMenu = child_baseMenu as MenuItem; //工具
                    if (item_child_baseMenu != null)
                    {
                        // Each child item's Click handler is replaced by a
                        // PreviewMouseLeftButtonUp handler, so OnClick fires on left-button
                        // release and is not also run through Click.
                        item_child_baseMenu.Click -= OnClick;
                        item_child_baseMenu.PreviewMouseLeftButtonUp += OnClick;

                        // The FlashOrderBoxLite permission decides which region type counts as the
                        // flash order box. When it is "1", the child whose RegionType name is
                        // FlashOrderBoxLite is kept; otherwise the FlashOrderBoxView child is
                        // kept. If several children match, the last one wins.
                        if (_gobalSetting.WidgetPermission.ContainsKey("FlashOrderBoxLite") && _gobalSetting.WidgetPermission["FlashOrderBoxLite"] == "1")
                        {
                            if (item_child_baseMenu.Tag is MenuContext tag_context
                                && tag_context.RegionType.Name == "FlashOrderBoxLite")
                                this.menuItem_flashOrderBox = item_child_baseMenu;
                        }
                        else
                        {
                            if (item_child_baseMenu.Tag is MenuContext tag_context
                                && tag_context.RegionType.Name == "FlashOrderBoxView")
                                this.menuItem_flashOrderBox = item_child_baseMenu;
                        }
                    }
                }

            }

            // Collects every control name the menus can open. A top-level item with no Tag is a
            // category whose children carry the contexts, while a tagged top-level item is itself
            // a widget entry.
            foreach (var item in list_widget_menu)
            {
                if (item.Tag == null)
                {
                    foreach (object child_baseMenu in item.Items)
                    {
                        var item_child_baseMenu = child_baseMenu as MenuItem;
                        if (item_child_baseMenu != null)
                        {
                            MenuContext context = item_child_baseMenu.Tag as MenuContext;
                            if (context != null) { 
                                this.list_all_region_type.Add(context.ControlName);
                                CommonLogs.Debug(this, "[InitializeMenu] " + "1 list_all_region_type.Add " + context.ControlName);
                            }
                        }
                    }
                }
                else
                {
                    MenuContext context = item.Tag as MenuContext;
                    if (context != null)
                    {
                        this.list_all_region_type.Add(context.ControlName);
                        CommonLogs.Debug(this, "[InitializeMenu] " + "2 list_all_region_type.Add " + context.ControlName);
                    }
                }

                // The category's child items receive the "WidgetsMenuItem_No_Star" style from this
                // control's resources.
                item.ItemContainerStyle = Resources["WidgetsMenuItem_No_Star"] as Style;

                widgets.Items.Add(item);

                {
                    // widget_menu.txt is looked up in the culture folder first and falls back to
                    // the application root. It is read once per top-level item, so the
                    // dictionaries are ready before that item's children are checked below.
                    string iconFileName_widget_menu = Prop.AppCulturePath + "widget_menu.txt";
                    if (!File.Exists(iconFileName_widget_menu))
                    {
                        iconFileName_widget_menu = Prop.AppRootPath + "widget_menu.txt";
                    }
                    if (File.Exists(iconFileName_widget_menu))
                    {
                        using (StreamReader reader = new StreamReader(iconFileName_widget_menu))
                        {
                            string data = null;
                            while ((data = reader.ReadLine()) != null)
                            {
                                // Blank lines are skipped, as are lines starting with "//" or "[".
                                // The StartsWith checks test the untrimmed line.
                                if (data.Trim() != "" && !data.StartsWith("//") && !data.StartsWith("["))
                                {
                                    // Columns are RegionType, Title, and optionally NewChildWindow
                                    // and StartUpParam. Lines with fewer than two fields are
                                    // ignored, and missing optional fields become empty strings.
                                    string[] str = data.Trim().Split(',');
                                    if (str.Length > 1)
                                    {
                                        string RegionType = str[0];
                                        string Title = str[1];
                                        string NewChildWindow = "";
                                        string StartUpParam = "";
                                        if (str.Length > 2)
                                        {
                                            NewChildWindow = str[2];
                                        }
                                        if (str.Length > 3)
                                        {
                                            StartUpParam = str[3];
                                        }
                                        // For a line such as "Quote,MyQuote,2,abc",
                                        // dict_StartUpParam["MyQuote"] becomes "abc" and
                                        // dict_NewChildWindow["QuoteMyQuote"] becomes "2". The
                                        // start-up parameter is keyed by title alone, so a later
                                        // line with the same title overwrites it.
                                        dict_StartUpParam[Title] = StartUpParam;
                                        dict_NewChildWindow[RegionType + Title] = NewChildWindow;
                                    }
                                }
                            }
                            reader.Dispose();
                        }
                    }
                
                    // Applies the file settings to each widget entry of the current category,
                    // matching entries by their header text.
                    foreach (object child_subMenu in item.Items)
                    {
                        var item_child_subMenu = child_subMenu as MenuItem;

                        if (item_child_subMenu != null)
                        {
                            var context = item_child_subMenu.Tag as MenuContext;
                            if (context != null)
                            {
                                string key = item_child_subMenu.Header.ToString();
                                string NewChildWindow = "";
                                // The key is the context's ControlName joined to the header, so
                                // the file's first column must equal ControlName for a match. A
                                // NewChildWindow value of "2" hides the entry.
                                if (dict_NewChildWindow.TryGetValue(context.ControlName + key, out NewChildWindow) && NewChildWindow == "2"){
                                    item_child_subMenu.Visibility = System.Windows.Visibility.Collapsed;
                                    CommonLogs.Debug(this, "[InitializeMenu] " + "2:hidden " + context.ControlName);
                                }

                                // The parameter is looked up by header text alone and stays empty
                                // when the title is not listed.
                                string StartUpParam = "";
                                if (dict_StartUpParam.ContainsKey(key))
                                {
                                    StartUpParam = dict_StartUpParam[key];
                                }

                                // Entries with a start-up parameter are keyed by the region type's
                                // string form plus that parameter. One region type opened with
                                // different parameters therefore keeps a separate title for each
                                // parameter.
                                if (string.IsNullOrEmpty(StartUpParam))
                                {
                                    dict_regionType_title[context.RegionType.ToString()] = item_child_subMenu.Header.ToString();
                                }
                                else
                                {
                                    dict_regionType_title[context.RegionType.ToString() + StartUpParam] = item_child_subMenu.Header.ToString();
                                }

                                // Keyed by region type only, so when several entries share a
                                // region type, the last one processed wins.
                                dict_regionType_menuContext[context.RegionType.ToString()] = context;

                                
                            }
                        }
                    }
                }
            }
            // Iterating in reverse and always inserting at index 1 keeps the original order. For
            // widgets A, B, C and an existing first item X, inserting C, then B, then A gives X,
            // A, B, C. Each item is removed from widgets first because it cannot have two parents.
            foreach (var item in widgets.Items.Cast<object>().ToList().Reverse<object>())
            {
                widgets.Items.Remove(item);
                PART_Menu.Items.Insert(1, item);
                MenuItem item_baseMenu = item as MenuItem;
                if (item_baseMenu != null)
                {
                    // Categories are recognized by comparing the header with localized resource
                    // text, so a header that does not match any of these strings keeps its default
                    // style.
                    if (item_baseMenu.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Chart", "图表").ToString())
                    {
                        if (MiniMode == 1)
                            item_baseMenu.Style = style_Chart_No_Img;
                        else
                        {
                            item_baseMenu.Style = style_Chart;
                            // When Master2_MenuStyle is "1", the category's submenu is converted
                            // to a popup, but only in normal (non-mini) mode.
                            if (Master2_MenuStyle == "1")
                                ConvertMenuToPopup(item_baseMenu);
                        }
                    }
                    else if (item_baseMenu.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Strategy", "策略").ToString())
                    {
                        if (MiniMode == 1)
                            item_baseMenu.Style = style_Strategy_No_Img;
                        else
                        {
                            item_baseMenu.Style = style_Strategy;
                            if (Master2_MenuStyle == "1")
                                ConvertMenuToPopup(item_baseMenu);
                        }
                    }
                    else if (item_baseMenu.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Trade", "交易").ToString())
                    {
                        if (MiniMode == 1)
                            item_baseMenu.Style = style_Trade_No_Img;
                        else
                        {
                            item_baseMenu.Style = style_Trade;
                            if (Master2_MenuStyle == "1")
                                ConvertMenuToPopup(item_baseMenu);
                        }
                    }
                    else if (item_baseMenu.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Analysis", "分析").ToString()
                        || item_baseMenu.Header.ToString() == "權分析")
                    {
                        // Besides the localized text, this branch and the Quote branch below also
                        // accept one fixed literal header each.
                        if (MiniMode == 1)
                            item_baseMenu.Style = style_Analysis_No_Img;
                        else
                        {
                            item_baseMenu.Style = style_Analysis;
                            if (Master2_MenuStyle == "1")
                                ConvertMenuToPopup(item_baseMenu);
                        }
                    }
                    else if (item_baseMenu.Header.ToString() == Func.GetResource("WidgetsContainer.Menu.Lite.Quote", "行情").ToString()
                        || item_baseMenu.Header.ToString() == "報價")
                    {
                        if (MiniMode == 1)
                            item_baseMenu.Style = style_Quote_No_Img;
                        else
                        {
                            item_baseMenu.Style = style_Quote;
                            if (Master2_MenuStyle == "1")
                                ConvertMenuToPopup(item_baseMenu);
                        }
                    }
                }
            }

            // The AppStore entry and its separator are added only when no start region type is
            // set. Creation errors are logged and do not stop the rest of the setup.
            if (String.IsNullOrEmpty(start_regionType))
            {
                menuItem_apps.Items.Add(new Separator());
                try
                {
                    MenuItem mi_appstore = new MenuItem();
                    mi_appstore.Tag = "AppStore";
                    mi_appstore.Header = Func.GetResource("WidgetsContainer.Menu.AppStore", "AppStore").ToString();
                    mi_appstore.PreviewMouseLeftButtonUp += Item_appstore_Click;
                    mi_appstore.Icon = Resources["border_appstore"] as Border;
                    menuItem_apps.Items.Add(mi_appstore);
                }
                catch (Exception x)
                {
                    CommonLogs.Error(this, x);
                }

                menuItem_apps.SubmenuOpened += Item_apps_SubmenuOpened;
            }

            // Every MenuContext the manager knows is indexed by RegionType, and its property
            // changes are routed to MenuContext_PropertyChanged.
            List<MenuContext> menuContexts = menuManagerFactory.FetchMenuManager().GetAllMenuContext().ToList();

            foreach (var context in menuContexts)
            {
                menuContextMap.Add(context.RegionType, context);

                context.PropertyChanged += MenuContext_PropertyChanged;
            }


        }

        #endregion

        #region 選單 Interface
        private void CommissionSetting_Click(object sender, RoutedEventArgs e)
        {
            // The settings window is requested through a published topic rather than opened here.
            // Nothing happens when no quote service is available.
            if (_quoteService != null) _quoteService.TopicPublish("App_ShowCommissionSettingWindow", 0, ""); 
        }

        private void SpreadStrategySetting_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as CommissionSetting_Click, using the spread strategy topic.
            if (_quoteService != null) _quoteService.TopicPublish("App_ShowSpreadStrategySettingWindow", 0, "");
        }
        #endregion

        #region 原 檔案 recentFiles  

        /// <summary>
        /// 點擊開啓畫面檔案，在主視窗內開啓第一個
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MenuItem_page_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the full path set in InitializeMenu. Nothing happens if that file no
            // longer exists.
            MenuItem item = sender as MenuItem;
            if (item.Tag != null)
            {
                string path = item.Tag.ToString();
                if(System.IO.File.Exists(path))
                {
                    string fileName = new FileInfo(path).Name;

                    // If a page with the same file name already exists in the WorkSpace folder
                    // next to the entry assembly, the page is opened in a separate process instead
                    // of in this container.
                    FileInfo fiEntry = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string filePath = fiEntry.Directory.FullName + "\\WorkSpace\\" + fileName;
                    if (File.Exists(filePath))
                    {
                        // An idle silent window is reused when one is recorded. Otherwise a new
                        // child process starts with a fresh Guid, which is recorded in
                        // childGuidHashSet before the launch.
                        if (list_silent_window_pid.Count > 0)
                        {
                            WakeUpSilentWindow(fileName);
                        }
                        else
                        {
                            string tmp_Guid = Guid.NewGuid().ToString("N");
                            childGuidHashSet.Add(tmp_Guid);
                            StartChildProcess(tmp_Guid, fileName, fileName);
                        }
                    }
                    else
                    {
                        // Without a WorkSpace copy, the page is opened from its full path in the
                        // Pages folder.
                        OpenDefinedPage(item.Tag.ToString());
                    }
                }
            }
        }

        #endregion

        #region 操作檔案左側才有的,右側是取得多少筆.
        /// <summary>
        /// Opening the File submenu always rebuilds the recent lists, so entries whose files were
        /// removed from disk disappear.
        /// </summary>
        private void File_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            GetRecent();
        }

        private void File_Drop(object sender, System.Windows.DragEventArgs e)
        {
            GetRecent();
        }

        private void File_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            GetRecent();
        }

        /// <summary>
        /// Rebuilds both recent submenus from the WorkSpace folder next to the entry assembly. Any
        /// exception is logged and the submenus keep whatever had been added so far.
        /// </summary>
        private void GetRecent()
        {
            try
            {
                FileInfo fiEntry = new FileInfo(Assembly.GetEntryAssembly().Location);
                string dir = fiEntry.Directory.FullName + "\\WorkSpace\\";
                string setPath = dir + "UserSetting.ini";

                if (item_recentFiles != null)
                {
                    item_recentFiles.Items.Clear();
                    var count = 0;
                    // The stored list is comma-separated bare names. Each is turned into a file
                    // name by adding PAGE_FILE in front.
                    string files = Util.ReadString("Framework", "RecentFiles", "", setPath);
                    if (!string.IsNullOrEmpty(files))
                    {
                        foreach (var str in files.Split(','))
                        {
                            // At most 20 entries are shown. The count rises only for entries that
                            // pass the filter, so skipped names do not use up slots.
                            if (count >= 20) break;

                            string fileName = str;
                            string n = PAGE_FILE + fileName;
                            // An entry is listed only if its prefixed name is not "page_last",
                            // does not end in "_last", and the file exists in WorkSpace. The
                            // Header shows the bare name and the Tag carries the prefixed file
                            // name.
                            if (n != "page_last" && !n.EndsWith("_last") && File.Exists(dir + n))
                            {
                                MenuItem item = new MenuItem();
                                item.PreviewMouseLeftButtonUp += Item_recentPage_Click;
                                item.Header = fileName;
                                item.Tag = n;
                                item_recentFiles.Items.Add(item);
                                count++;
                            }
                        }
                    }

                    // A disabled "None" item keeps the submenu from being empty. The same is done
                    // for workspaces below.
                    if (item_recentFiles.Items.Count == 0)
                    {
                        MenuItem item = new MenuItem();
                        item.Header = Func.GetResource("WidgetsContainer.Menu.File.None", "None").ToString();
                        item.IsEnabled = false;
                        item_recentFiles.Items.Add(item);
                    }
                }

                if (item_recentWorkspaces != null)
                {
                    item_recentWorkspaces.Items.Clear();
                    string layouts = Util.ReadString("Framework", "RecentWorkspaces", "", setPath);

                    string fileName = dir + "Layout.ini";
                    // A recent workspace is listed only if Layout.ini still has a section of that
                    // name, so deleted layouts drop out. Unlike recent files, this list has no
                    // display cap.
                    string[] sections = Util.ReadSections(fileName);

                    if (!string.IsNullOrEmpty(layouts))
                    {
                        foreach (var str in layouts.Split(','))
                        {
                            if (str != "last" && sections.Contains(str))
                            {
                                string layout = str;
                                MenuItem item = new MenuItem();
                                item.PreviewMouseLeftButtonUp += Item_recentLayout_Click;
                                item.Header = layout;
                                item.Tag = layout;

                                item_recentWorkspaces.Items.Add(item);
                            }
                        }
                    }

                    if (item_recentWorkspaces.Items.Count == 0)
                    {
                        MenuItem item = new MenuItem();
                        item.Header = Func.GetResource("WidgetsContainer.Menu.File.None", "None").ToString();
                        item.IsEnabled = false;
                        item_recentWorkspaces.Items.Add(item);
                    }
                }
            }
            catch (Exception x)
            {
                CommonLogs.Error(this, x);
            }
        }

        /// <summary>
        /// Type 0 updates RecentWorkspaces and type 1 updates RecentFiles; any other type does
        /// nothing. The name "last" is never recorded.
        /// </summary>
        private void SaveRecent(int type, string name)
        {
            FileInfo fiEntry = new FileInfo(Assembly.GetEntryAssembly().Location);
            string setPath = fiEntry.Directory.FullName + "\\WorkSpace\\" + "UserSetting.ini";

            if (type == 0)
            {
                //workspce
                if (name != "last")
                {
                    string layouts = Util.ReadString("Framework", "RecentWorkspaces", "", setPath);

                    if (!string.IsNullOrEmpty(layouts))
                    {
                        // Most-recent-first update. With "a,b,c", saving "b" gives "b,a,c"; saving
                        // "d" gives "d,a,b,c". The list is then trimmed to ten entries.
                        var list = layouts.Split(',').ToList();
                        if (list.Contains(name)) list.Remove(name);
                        list.Insert(0, name);
                        while (list.Count > 10) list.Remove(list.Last());
                        layouts = string.Join(",", list);
                    }
                    else
                    {
                        layouts = name;
                    }
                    Util.WriteString("Framework", "RecentWorkspaces", layouts, setPath);
                }

            }
            else if (type == 1)
            {
                //file
                if (name != "last")
                {
                    var files = Util.ReadString("Framework", "RecentFiles", "", setPath);

                    if (!string.IsNullOrEmpty(files))
                    {
                        // The same most-recent-first update and ten-entry limit, applied to recent
                        // files.
                        var list = files.Split(',').ToList();
                        if (list.Contains(name)) list.Remove(name);
                        list.Insert(0, name);
                        while (list.Count > 10) list.Remove(list.Last());
                        files = string.Join(",", list);

                    }
                    else
                    {
                        files = name;
                    }
                    Util.WriteString("Framework", "RecentFiles", files, setPath);
                }

            }
        }
        #endregion
        #region 迷你模式下的左側 檔案 -最近版面
        private void Item_recentPage_Click_from_MiniMode(object sender, RoutedEventArgs e)
        {
            // The Tag serves as both the page name and the window title passed to the child
            // process.
            string fileName = (sender as MenuItem).Tag.ToString();

            // Reuses an idle silent window when one is recorded; otherwise starts a new child
            // process under a freshly recorded Guid.
            if (list_silent_window_pid.Count > 0)
            {
                WakeUpSilentWindow(fileName);
            }
            else
            {
                string tmp_Guid = Guid.NewGuid().ToString("N");
                childGuidHashSet.Add(tmp_Guid);
                StartChildProcess(tmp_Guid, fileName, fileName);
            }
        }
        #endregion

        #region 檔案 -最近工作區
        private void Item_recentPage_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the prefixed file name used to load the page, and the Header holds the
            // bare name used as the title or for waking a window.
            MenuItem item = sender as MenuItem;
            string path = item.Tag.ToString();
            string fileName = item.Header.ToString();
            // In mini mode, or when this container already shows MDI children, the page opens in
            // another process so the current content stays untouched.
            if (MiniMode == 1 || this.PART_MdiContainer.Children.Count > 0)
            {
                if (list_silent_window_pid.Count > 0)
                {
                    WakeUpSilentWindow(fileName);
                }
                else
                {
                    string tmp_Guid = Guid.NewGuid().ToString("N");
                    childGuidHashSet.Add(tmp_Guid);
                    StartChildProcess(tmp_Guid, path, fileName);
                }
                return;
            }

            // Only an empty, non-mini container loads the page in place, and any failure returned
            // by LoadLayout is reported to the user.
            ShowLoadLayoutErrorMsg( LoadLayout(path, LoadLayoutType.Page));
            
        }
        #endregion

        #region 檔案-最近版面設定檔
        private void Item_recentLayout_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is the Layout.ini section name saved by GetRecent.
            string path = (sender as MenuItem).Tag.ToString();
            LoadLayout(path, LoadLayoutType.Layout);
        }
        #endregion

        #region 檔案menu的item click
        /// <summary>
        /// Dispatches File and arrange menu commands by their string Tag. Items without a string
        /// Tag, or with an unlisted tag, do nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item?.Tag != null)
            {
                string tag = item.Tag as string;
                if (tag != null)
                {
                    switch (tag)
                    {
                        case "NewPage":
                            CreateChildWindow_Click(null,null);
                            break;

                        case "OpenFile":
                            OpenPage();
                            break;

                        case "ReloadPage":
                            if (!string.IsNullOrEmpty(pageName))
                            {
                                OpenPage(pageName, true);
                            }
                            break;

                        case "LoadDefaultPage":
                            LoadDefaultPage();
                            break;

                        case "ClearPage":
                            {
                                // Closing a child removes it from Children, so the loop runs over
                                // a copy to avoid changing the collection while enumerating it.
                                var list = this.PART_MdiContainer.Children.ToList();
                                // 複製Children列表，避免操作Children造成錯誤
                                foreach (MdiChild child in list)
                                {
                                    child.closeButton_Click(null, null);
                                }
                                break;
                            }

                        case "SavePage":
                            SavePage();
                            break;

                        case "SaveAllPages":
                            SaveAllPage();
                            break;

                        case "Workspaces":
                            LoadLayout_Click(null, null);
                            break;

                        case "SaveWorkspace":
                            // The workspace layout is saved only if saving all pages succeeds.
                            if (SaveAllPage())
                            {
                                SaveLayout_Click(null, null);
                            }
                            break;

                        case "Restore":
                            RestoreLayout();
                            break;

                        case "Exit":
                            Application.Current.MainWindow.Close();
                            break;

                        // Each arrange tag selects an MdiLayout; "ArrangeTiled" maps to
                        // ArrangeIcons.
                        case "ArrangeTiled":
                            this.PART_MdiContainer.MdiLayout = MdiLayout.ArrangeIcons;
                            break;

                        case "ArrangeHorizontal":
                            this.PART_MdiContainer.MdiLayout = MdiLayout.TileHorizontal;
                            break;

                        case "ArrangeVertical":
                            this.PART_MdiContainer.MdiLayout = MdiLayout.TileVertical;
                            break;

                        case "ArrangeCascade":
                            this.PART_MdiContainer.MdiLayout = MdiLayout.Cascade;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 以預設Page覆蓋最後關閉的Page後讀取
        /// </summary>
        public void LoadDefaultPage()
        {
            CommonLogs.Debug(this, "[LoadDefaultPage]");
            try
            {
                // page_default is read from the entry assembly's folder, while page_last lives in
                // its WorkSpace subfolder.
                FileInfo fiEntry = new FileInfo(Assembly.GetEntryAssembly().Location);
                string path = fiEntry.Directory.FullName + "\\WorkSpace\\page_last";
                string path2 = fiEntry.Directory.FullName + "\\page_default";
                
                if (File.Exists(path2))
                {

                    // The overwrite flag replaces an existing page_last. If page_default is
                    // absent, the current page_last is opened unchanged.
                    File.Copy(path2, path, true);
                }

                // Loading "last" after the copy opens the default layout. Errors from the copy or
                // the open are logged.
                OpenPage("last", true);
            }
            catch (Exception x)
            {
                CommonLogs.Error(this, x);
            }
        }

        #endregion

    }
}
