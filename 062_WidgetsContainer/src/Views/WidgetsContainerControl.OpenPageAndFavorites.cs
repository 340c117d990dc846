/*
 * Opens layout pages, rebuilds the favorites menu and sets up single-widget startup for the
 * widgets container control. OpenPage takes either a layout picked in a dialog or a file path. It
 * then loads the page into this control's MDI area, wakes a silent window, or starts a child
 * process tagged with a new GUID recorded in childGuidHashSet. LoadFavoriteList clears every
 * favorite mark, trims the menu items above the favorites separator, and re-marks favorites from a
 * comma-separated list in WorkSpace\UserSetting.ini. The other two methods act only when
 * bSingleWidgetApp is set: one hosts a single maximized detached widget, the other restores window
 * size from UserSetting.ini beside the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using TCoreAPI;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using I4Framework;
using Puzzle.Predefine;
using System.Diagnostics;
namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Paths that do not exist are ignored without any message; an existing path reaches
        /// OpenPage's named-file branch, because a file that exists cannot have an empty name.
        /// </summary>
        void OpenDefinedPage(string file)
        {
            if (File.Exists(file))
            {
                OpenPage(file);
            }
        }
        /// <summary>
        /// An empty name asks the user to choose a layout in a dialog; a non-empty name is treated
        /// as a page file or layout name. isReloadPage only matters for a non-empty name, where it
        /// loads straight into this container and skips the child-process checks.
        /// </summary>
        private void OpenPage(string name = "", bool isReloadPage = false)
        {
            CommonLogs.Debug(this, "[OpenPage] name=" + name);

            if (string.IsNullOrEmpty(name))
            {
                pageSettingWin = new LayoutSettingWindow(3);
                pageSettingWin.Owner = Window.GetWindow(this);
                // Topmost is switched off for every window while the modal dialog is open and
                // switched back on afterwards, so the dialog is not covered by topmost windows.
                Common.SetAllWindowTopmostStatus(false);
                pageSettingWin.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);
                // DialogResult is a nullable bool, so both null and false count as a cancel and
                // nothing is opened.
                if (pageSettingWin.DialogResult != null && (bool)pageSettingWin.DialogResult)
                {
                    // Tag holds the page file name relative to the WorkSpace folder, as used
                    // below; an empty display name in text_name stops the open entirely.
                    string pageFileName = pageSettingWin.viewModel.SelectLayout.Tag.ToString();
                    string page_name = pageSettingWin.viewModel.SelectLayout.text_name.Text;
                    CommonLogs.Debug(this, "[OpenPage] pageFileName=" + pageFileName + " page_name=" + page_name);

                    if (!string.IsNullOrEmpty(page_name))
                    {
                        // The loop breaks on the first child that is not IsPrepare, so iChildCount
                        // is only ever 0 or 1 and acts as a flag for a real page already being
                        // open.
                        int iChildCount = 0;
                        foreach (MdiChild mc in PART_MdiContainer.Children)
                        {
                            if (!mc.IsPrepare)
                            {
                                iChildCount++;
                                break;
                            }
                        }
                        CommonLogs.Debug(this, "[OpenPage] MiniMode=" + MiniMode.ToString() + " Children Count=" + iChildCount);

                        // When in system-tray mini mode or already hosting a page, the new page
                        // opens outside this container: an existing silent window is reused if
                        // there is one, otherwise a child process is started.
                        if (MiniMode == (int)Common.Mini_Mode.Show_SystemTray || iChildCount > 0)
                        {
                            CommonLogs.Debug(this, "[OpenPage] list_silent_window_pid.Count=" + list_silent_window_pid.Count.ToString());
                            if (list_silent_window_pid.Count > 0)
                            {
                                WakeUpSilentWindow(page_name);
                            }
                            else
                            {
                                // "N" gives 32 hex digits with no hyphens; the GUID is added to
                                // the set before the process starts.
                                string guid = Guid.NewGuid().ToString("N");
                                childGuidHashSet.Add(guid);
                                StartChildProcess(guid, pageFileName, page_name);
                            }
                        }
                        else
                        {
                            // The page would otherwise load into this container, unless its file
                            // sets a non-empty StartRegionType. Such pages still go to a child
                            // process, and the return skips LoadLayout.
                            try
                            {
                                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                                string workspacePath = fileInfo.Directory.FullName + "\\WorkSpace\\";

                                if (File.Exists(workspacePath + pageFileName))
                                {
                                    string fileData = "";
                                    using (StreamReader sr = new StreamReader(workspacePath + pageFileName))
                                    {
                                        fileData = sr.ReadToEnd();
                                        sr.Dispose();
                                    }

                                    if (!string.IsNullOrEmpty(fileData))
                                    {
                                        // JSON that is not an object makes pageSettingObj null, so
                                        // the index throws; the catch logs it and execution falls
                                        // through to LoadLayout.
                                        JObject pageSettingObj = JsonConvert.DeserializeObject(fileData) as JObject;
                                        if (pageSettingObj["StartRegionType"] != null && !string.IsNullOrEmpty(pageSettingObj["StartRegionType"].ToString()))
                                        {
                                            string guid = Guid.NewGuid().ToString("N");
                                            childGuidHashSet.Add(guid);
                                            StartChildProcess(guid, pageFileName, page_name);
                                            return;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Read and parse errors are only logged, and the page is then
                                // loaded into this container as a fallback.
                                CommonLogs.Error(this, ex);
                            }

                            // LoadLayout's result is passed to ShowLoadLayoutErrorMsg to report a
                            // failed load; the reload path below skips this message.
                            ShowLoadLayoutErrorMsg(LoadLayout(pageFileName, LoadLayoutType.Page));
                        }
                    }
                }
            }
            else
            {
                if (isReloadPage)
                {
                    LoadLayout(name, LoadLayoutType.Page);
                }
                else
                {
                    int iChildCount = 0;
                    foreach (MdiChild mc in PART_MdiContainer.Children)
                    {
                        if (!mc.IsPrepare)
                        {
                            iChildCount++;
                            break;
                        }
                    }

                    // Same decision as in the dialog branch, but here a name that is not an
                    // existing file falls back to loading in this container.
                    if (iChildCount > 0 || MiniMode == (int)Common.Mini_Mode.Show_SystemTray)
                    {
                        if (list_silent_window_pid.Count > 0)
                        {
                            WakeUpSilentWindow(name);
                        }
                        else
                        {
                            // The GUID is recorded even when the file does not exist and no child
                            // process is started.
                            string guid = Guid.NewGuid().ToString("N");
                            childGuidHashSet.Add(guid);
                            if (File.Exists(name))
                            {
                                FileInfo fileInfo = new FileInfo(name);
                                // The child's page name is the file name with every occurrence of
                                // PAGE_FILE removed, not only a trailing one.
                                StartChildProcess(guid, name, fileInfo.Name.Replace(PAGE_FILE, ""));
                            }
                            else
                            {
                                ShowLoadLayoutErrorMsg(LoadLayout(name, LoadLayoutType.Page));
                            }
                        }
                    }
                    else
                    {
                        ShowLoadLayoutErrorMsg(LoadLayout(name, LoadLayoutType.Page));
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the favorites in three steps: clear all marks, drop the items above
        /// favoritesSeparator, and re-mark from the saved list. Any exception stops the rebuild
        /// partway and is only logged.
        /// </summary>
        private void LoadFavoriteList()
        {
            CommonLogs.Debug(this, "[LoadFavoriteList] start");

            try
            {
                //清除最愛
                foreach (var item in widgets.Items)
                {
                    // Items that have sub-items are groups, and only their direct children are
                    // cleared. Both IsChecked and the template's checkbox are reset, and FindName
                    // returns null when the template has no such element, hence the null checks.
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        if (menuItem.Items.Count > 0)
                        {
                            foreach (var item2 in menuItem.Items)
                            {
                                MenuItem menuItem2 = item2 as MenuItem;
                                if (menuItem2 != null)
                                {
                                    menuItem2.IsChecked = false;
                                    CheckBox checkBox = menuItem2.Template.FindName("checkBox_isFavorite", menuItem2) as CheckBox;
                                    if (checkBox != null) checkBox.IsChecked = false;
                                    CommonLogs.Debug(this, "[LoadFavoriteList] " + menuItem2.Header + " 取消最愛");
                                }
                            }
                        }
                        else
                        {
                            menuItem.IsChecked = false;
                            CheckBox checkBox = menuItem.Template.FindName("checkBox_isFavorite", menuItem) as CheckBox;
                            if (checkBox != null) checkBox.IsChecked = false;
                            CommonLogs.Debug(this, "[LoadFavoriteList] " + menuItem.Header + " 取消最愛");
                        }
                    }
                }

                //清空菜單最愛記錄
                foreach (var item in menuContextMap.Keys)
                {
                    // Only a property on the stored object changes, not the dictionary entry, so
                    // enumerating Keys stays valid.
                    if (menuContextMap.TryGetValue(item, out MenuContext menu) && menuContextMap[item] != null)
                    {
                        menuContextMap[item].IsFavorite = false;
                    }
                }

                int favSepIdx = -1;
                int itemsCount = 0;
                //分隔線前的功能與分隔線後的功能分開載入
                favSepIdx = widgets.Items.IndexOf(favoritesSeparator);
                itemsCount = widgets.Items.Count;
                // Index 0 is removed favSepIdx times, for example 3 times when the separator sits
                // at index 3, leaving it at the top. A missing separator gives -1 and nothing is
                // removed.
                for (int i = 0; i < itemsCount; i++)
                {
                    if (i < favSepIdx)
                    {
                        widgets.Items.RemoveAt(0);
                    }
                }

                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                string path = fileInfo.Directory.FullName + "\\WorkSpace\\UserSetting.ini";
                if (File.Exists(path))
                {
                    // Reads the FavoriteList entry of the Framework section, defaulting to empty.
                    // An empty string splits into one empty name, which normally matches nothing.
                    string favoriteList = Util.ReadString("Framework", "FavoriteList", "", path, "utf-8", 10240);
                    CommonLogs.Debug(this, "LoadLayout FavoriteList=" + favoriteList);

                    string[] names = favoriteList.Split(',');
                    foreach (var name in names)
                    {
                        // A name first matches a menuContextMap key by its FullName; the first
                        // match with a non-null context is flagged as favorite and the search
                        // stops.
                        foreach (var item2 in menuContextMap.Keys)
                        {
                            if (name == item2.FullName)
                            {
                                if (!menuContextMap.TryGetValue(item2, out MenuContext menu) || menuContextMap[item2] == null)
                                {
                                    break;
                                }
                                menuContextMap[item2].IsFavorite = true;
                                break;
                            }
                        }

                        // A snapshot is taken so that widgets.Items can change while favorites are
                        // being added without breaking enumeration.
                        List<object> childrenItems = widgets.Items.Cast<object>().ToList();
                        foreach (var item in childrenItems)
                        {
                            MenuItem menuItem = item as MenuItem;
                            if (menuItem != null && menuItem.Items.Count > 0)
                            {
                                foreach (var item2 in menuItem.Items)
                                {
                                    MenuItem menuItem2 = item2 as MenuItem;
                                    if (menuItem2 != null)
                                    {
                                        MenuContext dataMenu = menuItem2.DataContext as MenuContext;
                                        if (dataMenu != null)
                                        {
                                            string headerText = menuItem2.Header.ToString();
                                            string startupParam = "";
                                            // The saved key is RegionType text followed by the
                                            // header's startup parameter, if one exists. For
                                            // example, a RegionType "A" with parameter "B" is
                                            // saved as "AB".
                                            if (dict_StartUpParam.ContainsKey(headerText))
                                            {
                                                startupParam = dict_StartUpParam[headerText];
                                            }

                                            if (name == dataMenu.RegionType.ToString() + startupParam)
                                            {
                                                AddToFavorites(dataMenu, headerText);
                                                menuItem2.IsChecked = true;
                                                CheckBox checkBox = menuItem2.Template.FindName("checkBox_isFavorite", menuItem2) as CheckBox;
                                                // A missing checkbox still leaves the favorite added
                                                // and the item checked. Each break leaves only the
                                                // current group, so a match in another group is
                                                // added again.
                                                if (checkBox == null) break;
                                                checkBox.IsChecked = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // The separator is shown only when menuItemMap has entries after the rebuild.
                if (menuItemMap.Count > 0)
                {
                    favoritesSeparator.Visibility = Visibility.Visible;
                }
                else
                {
                    favoritesSeparator.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Only in a single-widget app: the first key in dict_regionType_menuContext containing
        /// AutoLoadWiget gets its view hosted in a detached, maximized MdiChild that takes the main
        /// window's title.
        /// </summary>
        private void ResolveAutoLoadWiget()
        {
            try
            {
                if (!bSingleWidgetApp) return;

                CommonLogs.Debug(this, "[ResolveAutoLoadWiget] start AutoLoadWiget=" + AutoLoadWiget);

                foreach (string item in dict_regionType_menuContext.Keys)
                {
                    if (item.Contains(AutoLoadWiget))
                    {
                        MenuContext menu = dict_regionType_menuContext[item];

                        MdiChild child = new MdiChild();
                        child.IsDetach = true;
                        child.IsChildWindow = false;
                        child.Container = PART_MdiContainer;
                        PART_MdiContainer.IsDetach = true;
                        // The view is resolved from the Prism container by RegionType; `as` yields
                        // null if the result is not a FrameworkElement.
                        FrameworkElement view = WidgetsContainerModule.ContainerProvider.Resolve(menu.RegionType) as FrameworkElement;
                        child.AddContent(view, menu);
                        List<MenuContext> menuList = new List<MenuContext>();
                        menuList.Add(menu);
                        SetMdiChildProperty(child, menuList, "", true, true);

                        child.WindowState = System.Windows.WindowState.Maximized;
                        child.Title = Prop.MainWindow.Title;
                        // Position and border are set after the child joins the container, placing
                        // it at the origin with no border.
                        PART_MdiContainer.Children.Add(child);
                        child.Position = new Point(0, 0);
                        child.BorderThickness = new Thickness(0);
                        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        // This UserSetting.ini sits beside the executable, not in the WorkSpace
                        // folder used by LoadFavoriteList.
                        string path = fileInfo.Directory.FullName + "\\UserSetting.ini";
                        string Topmost = Util.ReadString("WidgetsContainerControl", "Topmost", "", path);
                        // A stored Topmost value wins; menu.Topmost applies only when none is
                        // stored. Only "1" means topmost.
                        if (string.IsNullOrEmpty(Topmost) && menu.Topmost) Topmost = "1";
                        child.Topmost = Topmost == "1" ? true : false;
                        (Prop.MainWindow.FindName("mainGrid") as Grid).RowDefinitions[0].Height = new GridLength(0);
                        // The line above collapses the main grid's first row to zero height. Only
                        // the first matching widget is loaded.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Restores size only in a single-widget app; read or parse errors are logged, and any
        /// settings not yet applied keep their current values.
        /// </summary>
        private void RestoreWindowSizeFromUserSetting()
        {
            try
            {
                if (bSingleWidgetApp)
                {
                    FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string path = fileInfo.Directory.FullName + "\\UserSetting.ini";
                    // The double.MinValue default is a sentinel: it either fails TryParse or is
                    // negative, so the checks below reject it and the window keeps its size.
                    string width = Util.ReadString("WidgetsContainerControl", "Width", double.MinValue.ToString(), path);
                    string height = Util.ReadString("WidgetsContainerControl", "Height", double.MinValue.ToString(), path);
                    string WindowMaxmize = Util.ReadString("WidgetsContainerControl", "WindowMaxmize", "-1", path);
                    // Only "1" maximizes; the "-1" default and any other value leave the window
                    // state unchanged.
                    if (WindowMaxmize == "1")
                    {
                        thisWindow.WindowState = System.Windows.WindowState.Maximized;
                    }

                    if (double.TryParse(width, out double d_width))
                    {
                        // Zero, negative or sentinel widths are ignored, so only a positive stored
                        // size is applied.
                        if (d_width > 0 && d_width != double.MinValue)
                        {
                            thisWindow.Width = d_width;
                        }
                    }

                    if (double.TryParse(height, out double d_height))
                    {
                        if (d_height > 0 && d_height != double.MinValue)
                        {
                            thisWindow.Height = d_height;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
    }
}
