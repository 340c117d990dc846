/*
 * Reacts to application-wide topic notifications and to permission data for the widgets container.
 * OnSetTopic matches the topic name exactly and, depending on it, rebuilds the installed-app menu
 * lists, records replay date, time, speed and data type, or updates global settings, the
 * connection light, the website menu header or the system-update indicator.
 * UpdateWidgetPermissionByPermanentData copies permanent-data flags into
 * _gobalSetting.WidgetPermission. UpdateMenuItemByWidgetPermission reads that dictionary to reveal
 * permitted widget menu items and to fix separator visibility. The dictionary must be filled first
 * for a permission change to show in the menus, and every UI change is queued on the Dispatcher at
 * ContextIdle priority.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using WidgetsContainer.ViewModels;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Handles one topic notification per call. Topics that match no branch are ignored. Some
        /// branches read only strParam and others also lParam.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            // Any exception thrown by a branch, such as a parse error or a split entry with too
            // few parts, is caught by the outer handler and logged. It ends only the current call.
            try
            {
                if (strTopic == "App_MarketConvertUpdate")
                {
                    // Publishes only when the event platform instance exists. The event args carry
                    // this control and its guid.
                    if (orderTypeMatrixUpdateEventPlatform != null)
                    {
                        // 發佈事件通知
                        EventPlatformArgs e = new EventPlatformArgs(this, guid);
                        orderTypeMatrixUpdateEventPlatform.Publish(e);
                    }
                }
                else if (strTopic == "App_InstalledMCAppList")
                {
                    // Logging happens before the once-only guard, so every repeated delivery still
                    // shows up in the log.
                    CommonLogs.Debug(this, "[OnSetTopic] App_InstalledMCAppList strParam=" + strParam);

                    //Topic被太多次，要把第一次保留下來
                    if (flag_App_InstalledMCAppList)
                    {
                        return;
                    }
                    // The flag is set before any parsing. If parsing then throws, later deliveries
                    // of this topic are still ignored and the list is never rebuilt.
                    flag_App_InstalledMCAppList = true;

                    // Each comma-separated entry must have the form exe|name|tag. An entry with
                    // fewer than three parts throws at arr_mc[2]; entries earlier in the string
                    // have already queued their dispatcher work by then.
                    List<string> list_appid = strParam.Split(',').ToList();
                    // When both menu lists already hold items, nothing is cleared or rebuilt.
                    if (list_menu_apps_mc.Count > 0 && list_menu_apps_mc2.Count > 0)
                    {
                        return;
                    }
                    list_menu_apps_mc.Clear();
                    list_menu_apps_mc2.Clear();
                    foreach (string appid in list_appid)
                    {
                        string[] arr_mc = appid.Split('|'); //EXE|APP Name|Guid
                        string exe = arr_mc[0];
                        string name = arr_mc[1];
                        string tag = arr_mc[2];
                        // The tag-to-name mapping is recorded for every entry, including entries
                        // whose executable does not exist.
                        dict_mc_exe_name[tag] = name;

                        // A menu item is built only for an executable found on disk. exe, name and
                        // tag are declared inside the loop body, so each queued delegate keeps its
                        // own entry's values.
                        if (System.IO.File.Exists(exe))
                        {
                            //必需要有等待 Dispatcher，不然  UI element[MenuItem] is inaccessible from a dispatcher other than the one on which it was created. 會發生
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                try
                                {
                                    bool flag_inlist = false;
                                    foreach (MenuItem mi in list_menu_apps_mc)
                                    {
                                        // A match on either tag form, "MC:"+exe or
                                        // "MC:"+tag+","+exe, counts as already present, so an
                                        // entry is never added twice to the same list.
                                        if (mi.Tag.ToString() == "MC:" + exe || mi.Tag.ToString() == "MC:" + tag + "," + exe)
                                        {
                                            flag_inlist = true;
                                            break;
                                        }
                                    }
                                    if (flag_inlist == false)
                                    {
                                        var mi = new MenuItem();
                                        mi.Header = name;
                                        mi.Tag = "MC:" + tag + "," + exe;
                                        // The executable's associated icon is turned into a WPF
                                        // BitmapSource through its HIcon handle and shown at
                                        // 16x16.
                                        var imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(Icon.ExtractAssociatedIcon(exe).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                        var image = new System.Windows.Controls.Image();
                                        image.Source = imageSource;
                                        image.Height = 16;
                                        image.Width = 16;
                                        mi.Icon = image;
                                        list_menu_apps_mc.Add(mi);
                                    }

                                    // The second list gets the same entries, with font size 13. It
                                    // has its own duplicate check, so the two lists are
                                    // deduplicated separately.
                                    flag_inlist = false;
                                    foreach (MenuItem mi in list_menu_apps_mc2)
                                    {
                                        if (mi.Tag.ToString() == "MC:" + exe || mi.Tag.ToString() == "MC:" + tag + "," + exe)
                                        {
                                            flag_inlist = true;
                                            break;
                                        }
                                    }
                                    if (flag_inlist == false)
                                    {
                                      var mi = new MenuItem();
                                      mi.FontSize = 13;
                                      mi.Header = name;
                                      mi.Tag = "MC:" + tag + "," + exe;
                                      var imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(Icon.ExtractAssociatedIcon(exe).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                      var image = new System.Windows.Controls.Image();
                                      image.Source = imageSource;
                                      image.Height = 16;
                                      image.Width = 16;
                                      mi.Icon = image;
                                      list_menu_apps_mc2.Add(mi);
                                      }
                                    // The title-bar icons and the mini-mode width are recomputed
                                    // after every queued entry, not once per topic.
                                    WindowTitleAddMCAppIcon();
                                    ChangeMiniModeWindowWidth();
                                }
                                catch (Exception ex)
                                {
                                    CommonLogs.Error(this, ex);
                                }
                            });
                        }
                    }
                }
                else if (strTopic == "App_InstalledAppidList")
                {
                    // Unlike the MC topic, this one has no once-only guard. Both lists are cleared
                    // and rebuilt on every delivery.
                    List<string> list_appid = strParam.Split(',').ToList();
                    list_menu_apps.Clear();
                    list_menu_apps2.Clear();
                    foreach (string appid in list_appid)
                    {
                        // The running application's own id is skipped, so it never appears in its
                        // own menu.
                        if (appid == I4Framework.Prop.AppID)
                        {
                            continue;
                        }
                        // Example: appid "X1" gives the folder <AppGlobalRootPath>AppFiles\X1 and
                        // the file AppFiles\X1\AppInfo.xml inside it.
                        string dir = I4Framework.Prop.AppGlobalRootPath + "AppFiles\\" + appid;
                        string appname = "";
                        string file = dir + "\\AppInfo.xml";
                        if (System.IO.File.Exists(file))
                        {
                            // Takes the first property element whose key attribute is "APPNAME".
                            // The name is the value of that element's last attribute, e.g.
                            // <property key="APPNAME" value="Quotes"/> gives "Quotes".
                            XElement root = XDocument.Load(file).Descendants("property").Where(e => (string)e.Attribute("key") == "APPNAME").FirstOrDefault();
                            if (root != null)
                            {
                                appname = root.LastAttribute.Value.ToString();
                            }
                        }
                        // An entry with no id, or with no name (the file is missing or lacks
                        // APPNAME), gets no menu item.
                        if (string.IsNullOrEmpty(appid) != true && string.IsNullOrEmpty(appname) != true)
                        {
                            //必需要有等待 Dispatcher，不然  UI element[MenuItem] is inaccessible from a dispatcher other than the one on which it was created. 會發生
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                try
                                {
                                    bool flag_inlist = false;
                                    foreach (MenuItem mi in list_menu_apps)
                                    {
                                        // Duplicates are recognised by the exact tag
                                        // "APPID:"+appid.
                                        if (mi.Tag.ToString() == "APPID:" + appid)
                                        {
                                            flag_inlist = true;
                                            break;
                                        }
                                    }
                                    if (flag_inlist == false)
                                    {
                                        var mi = new MenuItem();
                                        mi.Header = appname;
                                        mi.Tag = "APPID:" + appid;
                                        // AppImg.png in the app folder is optional. Without it the
                                        // item has no icon.
                                        string iconfile = dir + "\\AppImg.png";
                                        if (System.IO.File.Exists(iconfile))
                                        {
                                            var image = new System.Windows.Controls.Image();
                                            image.Source = (ImageSource)I4Framework.Func.GetImageFromFile(this, iconfile, System.Drawing.Imaging.ImageFormat.Png, true);
                                            image.Height = 16;
                                            image.Width = 16;
                                            mi.Icon = image;
                                        }
                                        list_menu_apps.Add(mi);
                                    }

                                    flag_inlist = false;
                                    foreach (MenuItem mi in list_menu_apps2)
                                    {
                                        if (mi.Tag.ToString() == "APPID:" + appid)
                                        {
                                            flag_inlist = true;
                                            break;
                                        }
                                    }
                                    if (flag_inlist == false)
                                    {
                                        var mi = new MenuItem();
                                        mi.FontSize = 13;
                                        mi.Header = appname;
                                        mi.Tag = "APPID:" + appid;
                                        string iconfile = dir + "\\AppImg.png";
                                        if (System.IO.File.Exists(iconfile))
                                        {
                                            var image = new System.Windows.Controls.Image();
                                            image.Source = (ImageSource)I4Framework.Func.GetImageFromFile(this, iconfile, System.Drawing.Imaging.ImageFormat.Png, true);
                                            image.Height = 16;
                                            image.Width = 16;
                                            mi.Icon = image;
                                        }
                                        list_menu_apps2.Add(mi);
                                    }

                                    // Like the MC branch, the title icons and the mini-mode width
                                    // are refreshed once per queued entry.
                                    WindowTitleAddAppIcon();
                                    ChangeMiniModeWindowWidth();
                                }
                                catch (Exception ex)
                                {
                                    CommonLogs.Error(this, ex);
                                }
                            });
                        }
                    }
                    // Each field is replaced by a new list sorted by tag text. The queued
                    // delegates read the field when they run, so they add to whichever list
                    // instance the field holds at that moment.
                    list_menu_apps = list_menu_apps.OrderBy(x => x.Tag.ToString()).ToList();
                    list_menu_apps2 = list_menu_apps2.OrderBy(x => x.Tag.ToString()).ToList();

                }
                else if (strTopic == "App_OnServerTimeDiff")
                {
                    //伺服器使用的時差
                    timeDiff = lParam;
                }
                else if (strTopic == "App_OnReplayDate")
                {
                    // An empty date is ignored. The debug log is written only when the value
                    // changes, so identical repeated pushes do not flood the log.
                    if (string.IsNullOrEmpty(strParam)) return;
                    if (log_ReplayDate != strParam)
                    {
                        log_ReplayDate = strParam;
                        CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayDate strParam=" + strParam);
                    }

                    replayDate = strParam;
                    if (!string.IsNullOrEmpty(replayDate))
                    {
                        viewModel.UpdateMenuDate(replayDate);

                        // The local date text is shown only in REPLAY quote mode. This branch
                        // never hides it.
                        if (_gobalSetting.QuoteType == QuoteTypeEnum.REPLAY)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                text_localDate.Visibility = Visibility.Visible;
                            });
                        }
                    }
                }
                else if (strTopic == "App_OnReplayTime")
                {
                    // An empty time is ignored before anything is stored.
                    if (string.IsNullOrEmpty(strParam)) return;
                    try
                    {
                        // Only the first five characters are compared for logging. For example,
                        // "09:30:15" and "09:30:42" both reduce to "09:30", so at most one log
                        // line is written per minute.
                        if (strParam.Length > 5)
                        {
                            if (log_ReplayTime != strParam.Substring(0, 5))
                            {
                                log_ReplayTime = strParam.Substring(0, 5);
                                CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayTime strParam=" + strParam);
                            }
                        }
                        else
                        {
                            if (log_ReplayTime != strParam)
                            {
                                log_ReplayTime = strParam;
                                CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayTime strParam=" + strParam);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Every time message resets replaySecond to 0 and adds one to replayTimeCount.
                    replaySecond = 0;
                    replayTime = strParam;
                    replayTimeCount = replayTimeCount + 1;
                    if (string.IsNullOrEmpty(replayTime)) return;

                    // Any running menuTimeTimer is disposed and the field set to null before the
                    // view model receives the replay time.
                    if (menuTimeTimer != null)
                    {
                        menuTimeTimer.Dispose();
                        menuTimeTimer = null;
                    }

                    viewModel.UpdateReplayMenuTime(replayTime);
                }
                else if (strTopic == "App_OnReplaySpeed")
                {
                    // An empty speed is ignored. A non-empty one is kept locally and in the global
                    // settings.
                    if (string.IsNullOrEmpty(strParam)) return;
                    if (log_ReplaySpeed != strParam)
                    {
                        log_ReplaySpeed = strParam;
                        CommonLogs.Debug(this, "[OnSetTopic] App_OnReplaySpeed strParam=" + strParam);
                    }
                    replaySpeed = strParam;
                    _gobalSetting.ReplaySpeed = replaySpeed;
                }
                else if (strTopic == "App_OnReplayDataType")
                {
                    // The data type is stored only in the global settings. Changes are logged once
                    // per distinct value.
                    if (string.IsNullOrEmpty(strParam)) return;
                    if (log_ReplayDataType != strParam)
                    {
                        log_ReplayDataType = strParam;
                        CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayDataType strParam=" + strParam);
                    }
                    _gobalSetting.ReplayDataType = strParam;
                }
                else if (strTopic == "App_ConnectionStatus")
                {
                    // The status text and lParam are passed unchanged to the view model, which
                    // sets the light color.
                    viewModel.SetLightColor(strParam, lParam);
                }
                else if (strTopic == "App_GreeksList")
                {
                    // Entries are separated by ';'. An entry starting with "DCoreGreeks" sets
                    // HasOG, and any other entry sets HasTG; for example "DCoreGreeksA;X" sets
                    // both.
                    string greeksList = strParam;
                    bool hasOG = false;
                    bool hasTG = false;
                    // With an empty list the global greeks settings keep their previous values.
                    if (string.IsNullOrEmpty(greeksList) != true)
                    {
                        foreach (string g in greeksList.Split(';'))
                        {
                            if (g.StartsWith("DCoreGreeks") == true)
                            {
                                hasOG = true;
                            }
                            else
                            {
                                hasTG = true;
                            }
                        }
                        _gobalSetting.GreeksList = greeksList;
                        _gobalSetting.HasOG = hasOG;
                        _gobalSetting.HasTG = hasTG;
                    }
                }
                else if (strTopic == "App_WebSiteTitle")
                {
                    // The header is set on the UI thread from the view model property, which holds
                    // the title set on the line above.
                    viewModel.WebSiteTitle = strParam;
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                    {
                        menuItem_WebSite.Header = viewModel.WebSiteTitle;
                    });
                }
                else if (strTopic == "AppManager_Command")
                {
                    // Command 6 shows the system-update indicator unconditionally. Commands 1 and
                    // 2 show it only when the JSON's "appid" equals this application's id. Any
                    // other command value does nothing.
                    if (lParam == 6)
                    {
                        viewModel.SystemUpdateVisibility = Visibility.Visible;
                    }
                    else if (lParam == 1 || lParam == 2)
                    {
                        // Invalid JSON throws here and is logged by the outer catch.
                        JObject joRoot = JObject.Parse(strParam);
                        if (joRoot != null && joRoot["appid"] != null && joRoot["appid"].ToString() == I4Framework.Prop.AppID)
                        {
                            viewModel.SystemUpdateVisibility = Visibility.Visible;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Every exception from the topic branches ends here, is logged, and is not
                // rethrown.
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// 根据接受到的权限数据更改样式中表的权限
        /// </summary>
        private void UpdateWidgetPermissionByPermanentData()
        {
            // Each flag is read with default "0". A missing flag therefore stores "0", which the
            // menu pass treats as not permitted.
            string QueryHoldLimit = I4Framework.Func.GetAppGlobalPermanentData("EnableQueryHoldLimit", "0", false);
            _gobalSetting.WidgetPermission["QueryHoldLimit"] = QueryHoldLimit;
            string QueryRiskPositionView = I4Framework.Func.GetAppGlobalPermanentData("EnableRiskPosition", "0", false);
            _gobalSetting.WidgetPermission["QueryRiskPositionView"] = QueryRiskPositionView;
            string QueryRiskView = I4Framework.Func.GetAppGlobalPermanentData("EnableQueryRisk", "0", false);
            _gobalSetting.WidgetPermission["QueryRiskView"] = QueryRiskView;
            string ExeAgreement = I4Framework.Func.GetAppGlobalPermanentData("EnableAutoExercise", "0", false);
            _gobalSetting.WidgetPermission["ExeAgreement"] = ExeAgreement;
            string QueryHistoryOrderView_1 = I4Framework.Func.GetAppGlobalPermanentData("EnableQueryHistoryOrder", "0", false);
            // Keys with a ",n" suffix follow the ControlName+","+startup-param form that the menu
            // pass looks up. For example, EnableQueryHistoryFilled becomes
            // "QueryHistoryOrderView,2".
            _gobalSetting.WidgetPermission["QueryHistoryOrderView,1"] = QueryHistoryOrderView_1;
            string QueryHistoryOrderView_2 = I4Framework.Func.GetAppGlobalPermanentData("EnableQueryHistoryFilled", "0", false);
            _gobalSetting.WidgetPermission["QueryHistoryOrderView,2"] = QueryHistoryOrderView_2;
            string QueryDeliver_0 = I4Framework.Func.GetAppGlobalPermanentData("EnableQueryStatement", "0", false);
            _gobalSetting.WidgetPermission["QueryDeliver,0"] = QueryDeliver_0;
            string QueryDeliver_1 = I4Framework.Func.GetAppGlobalPermanentData("EnableQueryDeliver", "0", false);
            _gobalSetting.WidgetPermission["QueryDeliver,1"] = QueryDeliver_1;
            string LockReport = I4Framework.Func.GetAppGlobalPermanentData("EnableLockReport","0",false);
            _gobalSetting.WidgetPermission["LockReport"] = LockReport;
        }

        /// <summary>
        /// Only ever reveals items; it never hides a widget menu item. The whole pass runs later on
        /// the UI thread at ContextIdle priority.
        /// </summary>
        private void UpdateMenuItemByWidgetPermission()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
            {
                try
                {
                    //子菜单的
                    foreach (MenuItem menu in list_widget_menu)
                    {
                        MenuItem parent = (MenuItem)menu;

                        if (parent != null)
                        {
                            if (parent != null && parent.Items.Count > 0)
                            {
                                foreach (var item in parent.Items)
                                {
                                    var child = item as MenuItem;
                                    // Only children that are still hidden and carry a MenuContext
                                    // tag are checked. Items that are already visible are left
                                    // alone.
                                    if (child != null && child.Visibility != Visibility.Visible)
                                    {
                                        var context = child.Tag as MenuContext;
                                        if (context != null)
                                        {
                                            string startupparam = "";
                                            // The child's header text maps to a startup parameter.
                                            // A null header makes ToString throw, which ends the
                                            // first pass and is logged.
                                            dict_StartUpParam.TryGetValue(child.Header.ToString(), out startupparam);
                                            if (!string.IsNullOrEmpty(startupparam))
                                            {
                                                // If a combined ControlName,param permission exists,
                                                // it decides. Otherwise the plain ControlName
                                                // permission applies. An item is permitted when the
                                                // value is neither "" nor "0".
                                                if (_gobalSetting.WidgetPermission.ContainsKey(context.ControlName + "," + startupparam))
                                                {
                                                    if (_gobalSetting.GetWidgetPermission(context.ControlName + "," + startupparam) != "" && _gobalSetting.GetWidgetPermission(context.ControlName + "," + startupparam) != "0")
                                                    {
                                                        string strNewChildWindow = "";
                                                        // dict_NewChildWindow is keyed by ControlName joined
                                                        // directly to the header text. A value of "2" keeps
                                                        // the item hidden even when it is permitted.
                                                        dict_NewChildWindow.TryGetValue(context.ControlName + child.Header.ToString(), out strNewChildWindow);
                                                        if (strNewChildWindow != "2")
                                                        {
                                                            child.Visibility = Visibility.Visible;
                                                            // Showing a child also shows its parent, so a
                                                            // permitted item is never left inside a hidden menu.
                                                            parent.Visibility = Visibility.Visible;
                                                            CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + context.ControlName + " " + child.Header?.ToString());
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The combined key is absent, so the permission
                                                    // falls back to the plain ControlName entry.
                                                    if (_gobalSetting.GetWidgetPermission(context.ControlName) != "" && _gobalSetting.GetWidgetPermission(context.ControlName) != "0")
                                                    {
                                                        string strNewChildWindow = "";
                                                        dict_NewChildWindow.TryGetValue(context.ControlName + child.Header.ToString(), out strNewChildWindow);
                                                        if (strNewChildWindow != "2")
                                                        {
                                                            child.Visibility = Visibility.Visible;
                                                            parent.Visibility = Visibility.Visible;
                                                            CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + context.ControlName + " " + child.Header?.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no startup parameter for this header, only
                                                // the plain ControlName permission is checked.
                                                if (_gobalSetting.GetWidgetPermission(context.ControlName) != "" && _gobalSetting.GetWidgetPermission(context.ControlName) != "0")
                                                {
                                                    string strNewChildWindow = "";
                                                    dict_NewChildWindow.TryGetValue(context.ControlName + child.Header.ToString(), out strNewChildWindow);
                                                    if (strNewChildWindow != "2")
                                                    {
                                                        child.Visibility = Visibility.Visible;
                                                        parent.Visibility = Visibility.Visible;
                                                        CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + context.ControlName + " " + child.Header?.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                              }
                            }
                        }

                    // This is a separate try, so a failure while fixing separators is swallowed
                    // silently and does not skip the TradeAccountGroup step below.
                    try
                    {
                        foreach (MenuItem menu in list_widget_menu)
                        {
                            if (menu != null)
                            {
                                // Collects the index of every separator among the menu's top-level
                                // items.
                                List<int> nSepIndices = new List<int>();
                                for (int i = 0; i < menu.Items.Count; i++)
                                {
                                    object x = menu.Items[i];
                                    if (x is Separator sep)
                                        nSepIndices.Add(i);
                                }
                                if (nSepIndices.Count > 1) //只有一个分割线就不需要处理了，否则tg的分割线被隐藏了
                                {
                                    // For each pair of neighbouring separators, the later one is
                                    // shown only if a visible MenuItem lies between them. The
                                    // first separator is never changed. Example: separators at 2,
                                    // 5 and 9 with items 3 and 4 hidden and item 7 visible give 5
                                    // collapsed and 9 visible.
                                    for (int j = 0; j < nSepIndices.Count; j++)
                                    {
                                        int n = nSepIndices[j];
                                        // The indices are distinct and ascending, so comparing
                                        // values here is the same as skipping the last position.
                                        if (n != nSepIndices.Last())
                                        {
                                            int nLast = nSepIndices[j + 1];
                                            bool bFound = false;
                                            for (int k = n + 1; k < nLast; k++)
                                            {
                                                var rhsItem = menu.Items[k] as MenuItem;
                                                if (rhsItem != null && rhsItem.Visibility == Visibility.Visible)
                                                {
                                                    bFound = true;
                                                    break;
                                                }
                                            }
                                            // The cast always succeeds, because nLast was recorded
                                            // only for items that are Separator.
                                            var rhsSep = menu.Items[nLast] as Separator;
                                            if (!bFound)
                                            {
                                                rhsSep.Visibility = Visibility.Collapsed;
                                            }
                                            else
                                            {
                                                rhsSep.Visibility = Visibility.Visible;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }catch(Exception)
                    {

                    }
                }
                catch (Exception e)
                {
                    CommonLogs.Error(this, e);
                }
                // Runs after both passes, even when the first pass failed. This step can show the
                // group-account menu item and the trade-group button but never hides them.
                if (_gobalSetting.GetWidgetPermission("TradeAccountGroup") == "1")
                {
                    menuItem_groupAcc.Visibility = Visibility.Visible;
                    CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + menuItem_groupAcc.Header?.ToString());
                    btn_tradeGroup.Visibility = Visibility.Visible; //當有開啟交易帳號群組權限時，可以打開交易帳號群組選單顯示於功能列
                }
            });
        }
    }
}
