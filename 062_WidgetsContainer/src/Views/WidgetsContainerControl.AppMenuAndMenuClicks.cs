/*
 * Handles the container's menus. RestoreLayout copies default layout files next to the entry
 * assembly into its WorkSpace folder and reloads the layout. AddAppMenuItems rebuilds the apps
 * submenu from two item lists each time it opens. Most settings handlers publish a topic through
 * the quote service. OnClick decides what a clicked Image or MenuItem does from its Tag: "APPID:"
 * and "MC:" tags launch external apps, and a MenuContext focuses an existing MDI child, starts a
 * child process or opens new widget windows. It stores the clicked title and startup parameter in
 * fields and tracks opened views in dict_RegionTypeView.
 */
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Prism.Events;
using Prism.Ioc;
using Puzzle.Predefine;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using WPF.MDI;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using System.Diagnostics;
using System.Windows.Markup;


namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        #region Function
        void RestoreLayout()
        {
            CommonLogs.Debug(this, "[RestoreLayout]");
            try
            {
                // Paths are built from the entry assembly's directory, so they do not depend on
                // the process's current working directory.
                FileInfo fileinfo_EntryAssembly = new FileInfo(Assembly.GetEntryAssembly().Location);
                // Child windows are closed before any file is copied, so they stay closed if a
                // later step throws; the catch below only logs.
                CloseAllChildWindow();
                string target = fileinfo_EntryAssembly.Directory.FullName + @"\WorkSpace\Layout.ini";
                string source = fileinfo_EntryAssembly.Directory.FullName + @"\Layout_default.ini";
                // When a default file is missing, the existing workspace file is left as it is and
                // is what gets reloaded; overwrite is true, so an existing target is replaced.
                if (File.Exists(source))
                {
                    File.Copy(source, target, true);
                }
                target = fileinfo_EntryAssembly.Directory.FullName + @"\WorkSpace\page_last";
                source = fileinfo_EntryAssembly.Directory.FullName + @"\page_default";
                if (File.Exists(source))
                {
                    File.Copy(source, target, true);
                }
                // Reloads from the files just copied. A missing WorkSpace directory makes
                // File.Copy throw before this line, which ends in the catch.
                LoadLayout(workSpaceName_last, LoadLayoutType.Layout);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The submenu content is in one of two places: a StackPanel inside a Popup's Border held
        /// in menuItem_apps.Tag, or menuItem_apps.Items itself. Each branch clears the old entries
        /// and then inserts fresh ones.
        /// </summary>
        private void AddAppMenuItems()
        {
            try
            {
                StackPanel stackpanel_target = null;
                Popup popup = menuItem_apps.Tag as Popup;
                if (popup != null)
                {
                    stackpanel_target = (popup.Child as Border).Child as StackPanel;
                }
                if (stackpanel_target != null)
                {
                    // The children are copied with ToList before the loop because removing from
                    // the live collection while enumerating it would throw. Only the item tagged
                    // "AppStore" survives.
                    foreach (var item in stackpanel_target.Children.Cast<object>().ToList())
                    {
                        if (item is MenuItem)
                        {
                            if ((item as MenuItem).Tag.ToString() != "AppStore")
                            {
                                ((item) as MenuItem).PreviewMouseLeftButtonUp -= OnClick;
                                stackpanel_target.Children.Remove(item as MenuItem);
                            }
                        }
                        else if (item is System.Windows.Shapes.Line)
                        {
                            // Every Line is removed, so the divider lines added on an earlier
                            // opening do not pile up.
                            stackpanel_target.Children.Remove(item as System.Windows.Shapes.Line);
                        }
                    }
                }
                else
                {
                    foreach (var item in menuItem_apps.Items.Cast<object>().ToList())
                    {
                        if (item is MenuItem)
                        {
                            if ((item as MenuItem).Tag.ToString() != "AppStore")
                            {
                                ((item as MenuItem)).PreviewMouseLeftButtonUp -= OnClick;
                                menuItem_apps.Items.Remove(item);
                            }
                        }
                        else if (item is Separator)
                        {
                            menuItem_apps.Items.Remove(item as Separator);
                        }
                    }
                }
                if (stackpanel_target != null)
                {
                    // Each list is reversed and then inserted at index 0, which puts its items
                    // back in their original order above a new divider. For example, with
                    // list_menu_apps [X,Y] and list_menu_apps_mc [A,B], the result is X, Y, line,
                    // A, B, line, then the kept AppStore item.
                    List<MenuItem> list_temp = list_menu_apps_mc.ToList();
                    list_temp.Reverse();
                    if (list_temp.Count > 0)
                    {
                        var line = new System.Windows.Shapes.Line();
                        line.X1 = 0;
                        line.X2 = 100;
                        line.Stretch = Stretch.Fill;
                        // If the resource is not a SolidColorBrush, the as-cast gives null and the
                        // line is drawn with no stroke.
                        line.Stroke = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
                        line.Margin = new Thickness(0, 1, 0, 1);
                        stackpanel_target.Children.Insert(0, line);
                        foreach (var item in list_temp)
                        {
                            item.PreviewMouseLeftButtonUp += OnClick;
                            stackpanel_target.Children.Insert(0, item);
                        }
                    }
                    // This block is inserted after the first one, so these items end up at the
                    // top, above the other list's items.
                    list_temp = list_menu_apps.ToList();
                    list_temp.Reverse();
                    if (list_temp.Count > 0)
                    {
                        var line = new System.Windows.Shapes.Line();
                        line.X1 = 0;
                        line.X2 = 100;
                        line.Stretch = Stretch.Fill;
                        line.Stroke = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
                        line.Margin = new Thickness(0, 1, 0, 1);
                        stackpanel_target.Children.Insert(0, line);
                        foreach (var item in list_temp)
                        {
                            item.PreviewMouseLeftButtonUp += OnClick;
                            stackpanel_target.Children.Insert(0, item);
                        }
                    }
                }
                else
                {
                    // Same ordering as the Popup branch, with a Separator in place of a Line.
                    List<MenuItem> list_temp = list_menu_apps_mc.ToList();
                    list_temp.Reverse();
                    if (list_temp.Count > 0)
                    {
                        menuItem_apps.Items.Insert(0, new Separator());
                        foreach (var item in list_temp)
                        {
                            item.PreviewMouseLeftButtonUp += OnClick;
                            menuItem_apps.Items.Insert(0, item);
                        }
                    }
                    list_temp = list_menu_apps.ToList();
                    list_temp.Reverse();
                    if (list_temp.Count > 0)
                    {
                        menuItem_apps.Items.Insert(0, new Separator());
                        foreach (var item in list_temp)
                        {
                            item.PreviewMouseLeftButtonUp += OnClick;
                            menuItem_apps.Items.Insert(0, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The menu is rebuilt on every opening, so changes to either item list show up the next
        /// time it opens.
        /// </summary>
        private void Item_apps_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            AddAppMenuItems();
        }

        /// <summary>
        /// The setting handlers below publish a topic name with 0 and an empty string; when
        /// _quoteService is null, the click does nothing.
        /// </summary>
        private void ChasingSetting_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowChasingSettingWindow", 0, "");
        }

        private void SystemSetting_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowSystemSettingWindow", 0, "");
        }

        private void GreeksSetting_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowGreeksSettingWindow", 0, "");
        }

        private void CertificateManager_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowCertificateManagerWindow", 0, "");
        }

        private void MarketConvert_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowMarketConvertSettingWindow", 0, "");
        }

        private void TradePreference_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowTradePreferenceWindow", 0, "");
        }

        private void InvestGroup_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowInvestGroupSettingWindow", 0, "");
        }

        private void SliceSetting_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
        }

        private void RiskSetting_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowRiskSettingWindow", 0, "");
        }

        private void GeneralSetting_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowGeneralSettingWindow", 0, "");
        }

        private void QuoteConn_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowQuoteConnectionWindow", 0, "");
        }

        private void GroupAcc_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowGroupAccountWindow", 0, "");
        }

        private void TradeConn_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowTradeAccountWindow", 0, "");
        }

        private void ExportSetting_Click(object sender, RoutedEventArgs e)
        {
            // Export and import call Common directly instead of publishing a topic. Export passes
            // the framework's AppID.
            Common.ExportAllSetting(I4Framework.Prop.AppID);
        }

        private void ImportSetting_Click(object sender, RoutedEventArgs e)
        {
            Common.ImportAllSetting();
        }

        private void Item_appstore_Click(object sender, RoutedEventArgs e)
        {
            _quoteService?.TopicPublish("App_ShowAppStore", 0, "");
        }


        private void SetStyle()
        {
            // Resolves the style manager from the module container and appends its dictionary to
            // the application-wide merged dictionaries. Each call appends another dictionary, and
            // in WPF lookup the last added one wins.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(WidgetsContainerModule.ContainerProvider.Resolve<IStyleManager>().GetResourceDictionary());
        }

        /// <summary>
        /// Returns at once for a single-widget app. Otherwise it queues the opening on the
        /// dispatcher at the given priority, ApplicationIdle by default.
        /// </summary>
        private void OpenTempFlashOrderBox(bool isDetach = false, DispatcherPriority priority = DispatcherPriority.ApplicationIdle)
        {
            CommonLogs.Debug(this, "[OpenTempFlashOrderBox] isDetach=" + isDetach.ToString());
            if (bSingleWidgetApp == true)
            {
                CommonLogs.Debug(this, "[OpenTempFlashOrderBox] bSingleWidgetApp=" + bSingleWidgetApp.ToString());
                return;
            }
            if (menuItem_flashOrderBox != null)
            {
                // 呼叫OnClick時, menuItem_flashOrderBox.Tag 還不是 MenuContext
                this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                {
                    MenuContext menuContext = (menuItem_flashOrderBox.Tag as MenuContext);
                    // isDetach is passed through. The two flags before it are false and true here,
                    // and true and false in the call from OnClick.
                    AddMdiChildToMdiContainer(menuContext, menuContext.RegionType.ToString(), null, WindowState.Normal, null, false, true, isDetach);
                }));
            }
            else
            {
                CommonLogs.Debug(this, "[OpenTempFlashOrderBox] menuItem_flashOrderBox is null");
            }
            return;
        }
        #endregion

        #region mthods
        /// <summary>
        /// Returns a suffix such as " spent(ms):1500" when time1 was 1.5 seconds ago. It uses local
        /// DateTime.Now, so a change to the system clock skews the value.
        /// </summary>
        private string CalcTimeSpent(DateTime time1)
        {
            DateTime endtime = DateTime.Now;
            return " spent(ms):" + endtime.Subtract(time1).TotalMilliseconds.ToString();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Both fields are reset on every click so a previous click's values cannot leak; an
            // Image click leaves them empty.
            click_menuItem_title = "";
            click_menuItem_startUpParam = "";
            
            // Split(':')[1] takes only the text between the first and second colons, so
            // "APPID:a:b" passes "a".
            if (sender is System.Windows.Controls.Image)//5705 Menu
            {
                if ((sender as System.Windows.Controls.Image).Tag.ToString().StartsWith("APPID:"))
                {
                    string appid = (sender as System.Windows.Controls.Image).Tag.ToString().Split(':')[1];
                    MssageSender.ExecI4App(appid);
                }
                else
                {
                    if ((sender as System.Windows.Controls.Image).Tag.ToString().StartsWith("MC:"))
                    {
                        // The text after "MC:" is cut at its first comma. For Tag "MC:k,x",
                        // tag_value is "k", and the message is dict_mc_exe_name["k"] + ",k". A key
                        // missing from the dictionary throws KeyNotFoundException.
                        string tag_value = (sender as System.Windows.Controls.Image).Tag.ToString().Substring(3);
                        tag_value = tag_value.Split(',')[0];
                        string execname = dict_mc_exe_name[tag_value];
                        MssageSender.ExecMCApp(execname + "," + tag_value);
                    }
                }
            }
            else
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    // The header text is the key for both dict_StartUpParam and, combined with
                    // ControlName, dict_NewChildWindow, so renaming a menu header changes which
                    // entries match.
                    click_menuItem_title = menuItem.Header.ToString();//記錄使用者OnClick過的Menu的Title文字
                    if (dict_StartUpParam.ContainsKey(click_menuItem_title))
                    {
                        click_menuItem_startUpParam = dict_StartUpParam[click_menuItem_title];//記錄使用者OnClick秀出的View的StartUpParam
                    }
                    if (menuItem.Tag.ToString().StartsWith("APPID:"))
                    {
                        string appid = menuItem.Tag.ToString().Split(':')[1];
                        MssageSender.ExecI4App(appid);
                    }
                    else
                    {
                        if (menuItem.Tag.ToString().StartsWith("MC:"))
                        {
                            string tag_value = menuItem.Tag.ToString().Substring(3);
                            // Unlike the Image path, the app name sent here is the menu header,
                            // not a dict_mc_exe_name lookup.
                            string app_name = menuItem.Header.ToString();
                            tag_value = tag_value.Split(',')[0];
                            MssageSender.ExecMCApp(app_name + "," + tag_value);
                        }
                        else
                        {
                            MenuContext menuContext = menuItem.Tag as MenuContext;
                            if (menuContext != null)
                            {
                                Trace.WriteLine("[OnClick] menuContext.GetHashCode=" + menuContext.GetHashCode());
                                string regionType = menuContext.RegionType.ToString();
                                // Views are keyed by region type plus startup parameter. Region
                                // "R" with parameter "P" gives "RP", and with no parameter the key
                                // is just "R". The list is created empty on first use.
                                if (!dict_RegionTypeView.ContainsKey(regionType + click_menuItem_startUpParam))
                                {
                                    dict_RegionTypeView[regionType + click_menuItem_startUpParam] = new List<FrameworkElement>();
                                }

                                // A single-instance widget is focused instead of reopened. In
                                // MiniMode 1 only the detached windows are searched, and only
                                // their first MdiChild's first MenuContext is compared. When
                                // nothing matches, the code falls through and opens a new window.
                                if (menuContext.SingleInstance)
                                {
                                    if (MiniMode == 1)
                                    {
                                        foreach (var window in PART_MdiContainer.list_detach_window)
                                        {
                                            if (window != null && (window as DetachWindow).IsLoaded == true && window.container != null && window.container.Children.Count > 0)
                                            {
                                                var mdiChild = window.container.Children[0];
                                                if (mdiChild != null)
                                                {
                                                    List<MenuContext> list_temp = (mdiChild as MdiChild).Tag as List<MenuContext>;
                                                    if (list_temp != null && list_temp[0].RegionType.ToString() == regionType)
                                                    {
                                                        window.Activate();
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In the normal mode, any recorded view under this key
                                        // causes a return, even when no MDI child matches in the
                                        // loop below, so nothing new opens in that case.
                                        if (dict_RegionTypeView[regionType + click_menuItem_startUpParam].Count > 0)
                                        {
                                            foreach (var item in PART_MdiContainer.Children)
                                            {
                                                List<MenuContext> list_temp = (item as MdiChild).Tag as List<MenuContext>;
                                                if (list_temp!=null && list_temp[0].RegionType.ToString() == regionType)
                                                {
                                                    item.Focus();
                                                    break;
                                                }
                                            }
                                            return;
                                        }
                                    }
                                }
                                #region 啟動子進程
                                string new_window = "";
                                string startup = click_menuItem_startUpParam;
                                string title = click_menuItem_title;
                                // A "1" looked up by ControlName plus title sends the click to a
                                // new child process instead of a local window.
                                if (dict_NewChildWindow.ContainsKey(menuContext.ControlName + title))
                                {
                                    new_window = dict_NewChildWindow[menuContext.ControlName + title];
                                }
                                //MiniMode 是子進程使用到時才設定為TRUE, 但 new_window=1 是紀錄在 MenuConfig 內, 只要有開啟子進程就記錄個編號
                                if (new_window == "1" && MiniMode != 1 && string.IsNullOrEmpty(start_regionType))
                                {
                                    string guidString = Guid.NewGuid().ToString("N");
                                    childGuidHashSet.Add(guidString);
                                    StartChildProcess(guidString, "", "", menuContext.RegionType.ToString(), 0);
                                    return;
                                }
                                #endregion

                                #region 指定Title與StartUpParam給啟動後的各Window, 不是啟動子進程
                                OpenWidgetEventPlatformArgs openWidgetArg = null;
                                // An argument object is created only for a non-empty startup
                                // parameter; otherwise null reaches AddMdiChildToMdiContainer.
                                if (!string.IsNullOrEmpty(startup))
                                {
                                    openWidgetArg = new OpenWidgetEventPlatformArgs(null, Guid.Empty);
                                    openWidgetArg.StartUpParam = startup;
                                }
                                #endregion
                                // Non-single-instance widgets with a ResolveAction go here. Every
                                // view returned by ResolveAction(1) is added to one MdiChild,
                                // which is created on the first view, so an empty list creates no
                                // window.
                                if (menuContext.ResolveAction != null && !menuContext.SingleInstance)
                                {
                                    //同個regionType(WidgetFrameworkElement)只創一個Window, 如果需要不同StartUpParam的Widget, 則需要自已指定SingleInstance=TRUE, 一步步建立
                                    List<FrameworkElement> list_view = menuContext.ResolveAction.Invoke(1);
                                    MdiChild mdiChildAdd = null;
                                    #region 開啟各Region的WidgetFrameworkElement, 此區塊類似TabControl,可切換不同Widget視窗, 而非分割視窗
                                    for (int i = 0; i < list_view.Count; i++)//同一個MenuItem,如果是MdiContainer類型,會建立好幾個Widget
                                    {
                                        FrameworkElement element = list_view[i];
                                        // SetMdiChildProperty receives a new list holding only
                                        // this MenuContext. The SingleInstance checks above
                                        // compare list_temp[0], which is the first entry of such a
                                        // Tag.
                                        if (mdiChildAdd == null)
                                        {
                                            mdiChildAdd = new MdiChild();
                                            mdiChildAdd.IsChildWindow = isChildWindow;
                                            mdiChildAdd.Closing += MdiChild_Closing;
                                            mdiChildAdd.Loaded += MdiChild_Loaded;
                                            var list_menuContext = new List<MenuContext>();
                                            list_menuContext.Add(menuContext);
                                            SetMdiChildProperty(mdiChildAdd, list_menuContext, startup, true, true);
                                            Common.GetScreenScale();
                                            if (menuContext.MinWidth > 0)
                                            {
                                                mdiChildAdd.MinWidth = menuContext.MinWidth;
                                            }
                                            if (menuContext.MinHeight > 0)
                                            {
                                                mdiChildAdd.MinHeight = menuContext.MinHeight;
                                            }
                                            mdiChildAdd.MinWidth = 100;
                                            mdiChildAdd.MinHeight = 100;
                                            PART_MdiContainer.Children.Add(mdiChildAdd);
                                        }
                                        // A view that already has a Tag keeps it. Otherwise the
                                        // title is looked up by region type plus startup parameter
                                        // first and then by region type alone, and it stays null
                                        // if neither matches.
                                        if (element.Tag == null)
                                        {
                                            if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + startup))
                                            {
                                                element.Tag = dict_regionType_title[menuContext.RegionType.ToString() + startup];
                                            }
                                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                                            {
                                                element.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                                            }
                                        }
                                        mdiChildAdd.AddContent(element, menuContext);
                                        // The Contains check stops the same element from being
                                        // recorded twice if ResolveAction returns an element
                                        // already tracked.
                                        if (!dict_RegionTypeView[regionType + click_menuItem_startUpParam].Contains(element))
                                            dict_RegionTypeView[regionType + click_menuItem_startUpParam].Add(element);
                                        UpdateOpenedWidgetItem(mdiChildAdd.Title, regionType, element, "");
                                    }
                                    #endregion
                                }
                                else
                                {
                                    //同個regionType(WidgetFrameworkElement)可以不同StartUpParam各自不同Window, 因SingleInstance==TRUE, 則一個regionType只建立一個Window, 此類Window再用StartUpParam各自去開(像是Trader與AccAnalysis這類有子帳號概念的功能, 但都是同一個WidgetFrameworkElement)
                                    AddMdiChildToMdiContainer(menuContext, regionType, openWidgetArg, WindowState.Normal, null, true, false, false);
                                }
                                // The popups are closed at ContextIdle, after the current click
                                // has been handled, not in the middle of it.
                                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    foreach (var popup in list_popup)
                                    {
                                        popup.IsOpen = false;
                                    }
                                }));
                            }
                        }
                    }

                }

            }
            // This line is reached only when no branch above returned, so the early returns for
            // focusing, activating or starting a child process leave e.Handled unchanged.
            if (Master2_MenuStyle == "1")
            {
                //不讓click事件, 再到PART_MdiContainer的方法
                e.Handled = true;
            }
        }
        #endregion
    }
}
