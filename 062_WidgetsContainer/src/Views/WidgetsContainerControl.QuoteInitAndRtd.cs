/*
 * Builds this container's menu popups and logo menu, runs the quote-service startup sequence,
 * pre-launches silent child processes, opens a requested widget in a child window, and turns RTD
 * on or off. ConvertMenuToPopup moves a menu item's children into a cached Popup and registers it
 * in list_popup. MenuItem_left_Click then toggles that popup and closes the others in the list.
 * QuoteService_OnInitialized subscribes and publishes its topics, loads the stored RTDStatus into
 * rtd_status, and then calls SetRTDToTCore before SetRTDStatus, since both read that field.
 * SetRTDToTCore publishes the RTD state and writes Excel throttle values under every numeric
 * Office key; SetRTDStatus then updates the RTD button and menu checks on the dispatcher.
 */
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Returns null unless Master2_MenuStyle is exactly "1". Otherwise it turns the item's
        /// submenu into a Popup only once and caches the popup in Tag. Any exception is logged, and
        /// the method returns null.
        /// </summary>
        private Popup ConvertMenuToPopup(MenuItem menuItem)
        {
            try
            {
                if (Master2_MenuStyle != "1")
                {
                    return null;
                }

                // The `is` test already rules out null. A second call for the same item returns
                // here, so the click handlers are attached and the children are moved only on the
                // first conversion.
                if (menuItem.Tag != null && menuItem.Tag is Popup)
                {
                    return (Popup)menuItem.Tag;
                }

                // The popup opens to the right of the menu item, shifted one pixel to the left.
                Popup popup = new Popup();
                popup.PlacementTarget = menuItem;
                popup.Placement = PlacementMode.Right;
                popup.HorizontalOffset = -1;

                Border border = new Border();
                border.Style = Resources["PopupBorderStyle"] as Style;
                popup.Child = border;

                StackPanel stackPanel = new StackPanel();
                border.Child = stackPanel;

                // MenuItem_left_Click reads the popup back from Tag. Because StaysOpen is false, a
                // click outside the popup closes it.
                menuItem.Tag = popup;
                menuItem.PreviewMouseLeftButtonUp += MenuItem_left_Click;
                popup.PreviewMouseUp += popup_PreviewMouseUp;
                popup.StaysOpen = false;

                // The items are copied with ToList first, because the loop removes them from
                // menuItem.Items and a live collection cannot be changed while it is enumerated.
                // Each element leaves the menu before it is added to the StackPanel, since a WPF
                // element can have only one logical parent.
                foreach (var item in menuItem.Items.Cast<object>().ToList())
                {
                    menuItem.Items.Remove(item);

                    // Submenu items get a fixed font size and foreground. Separators are replaced
                    // by a Line. Any other item type is removed and not re-added.
                    if (item is MenuItem)
                    {
                        MenuItem tempMenuItem = item as MenuItem;
                        tempMenuItem.FontSize = 13;
                        tempMenuItem.Foreground = new BrushConverter().ConvertFromString("#AAAAAA") as SolidColorBrush;
                        stackPanel.Children.Add(tempMenuItem);
                    }
                    else if (item is Separator)
                    {
                        // Both Y coordinates stay 0, so the line is horizontal. Stretch.Fill
                        // widens the 0 to 100 span to the panel's width, with one pixel of margin
                        // above and below.
                        Line line = new Line();
                        line.X1 = 0;
                        line.X2 = 100;
                        line.Stretch = Stretch.Fill;
                        line.Stroke = Func.GetResource("DataGridBorder") as SolidColorBrush;
                        line.Margin = new Thickness(0,1,0,1);
                        stackPanel.Children.Add(line);
                    }
                }
                // Registering the popup in list_popup is what lets MenuItem_left_Click close it
                // when another popup opens.
                list_popup.Add(popup);
                return popup;
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
            return null;
        }

        /// <summary>
        /// Toggles the clicked item's popup. When it opens, every other popup in list_popup is
        /// closed, so at most one of them stays open. Items whose Tag is not a Popup are ignored.
        /// </summary>
        private void MenuItem_left_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = (sender as MenuItem).Tag as Popup;
            if (popup != null)
            {
                popup.IsOpen = !popup.IsOpen;

                if (popup.IsOpen)
                {
                    foreach (Popup _popup in list_popup)
                    {
                        if (_popup != popup)
                        {
                            _popup.IsOpen = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marking the press as handled stops it from routing further after the logo's context menu
        /// is opened.
        /// </summary>
        private void Img_logo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            img_logo.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Opens the context menu again when the left button is released.
        /// </summary>
        private void Img_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            img_logo.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Child windows skip the saved-symbol subscription. Each App_* topic is subscribed further
        /// up than the Get or Check request that is published for it below. Any exception stops the
        /// remaining steps and is logged.
        /// </summary>
        private void QuoteService_OnInitialized()
            {
            CommonLogs.Debug(this, "[QuoteService_OnInitialized] start");
            try {
                if (!isChildWindow)
                {
                    _quoteService.SubSavedQuoteSymbols();
                }


                // Identifies this control instance to the profile data by its class name and hash
                // code.
                SendProfileData(1, nameof(WidgetsContainerControl), this.GetHashCode(), "");


                //取最新的Greeks參數, from TC,和啓動時.
                _quoteService.TopicSub("App_GreeksList");
                // The Greeks list request is published right after its subscription, unlike the
                // other requests, which are grouped further down.
                _quoteService.TopicPublish("App_GetGreeksList", 0, "");

                //取server時間差
                _quoteService.TopicSub("App_OnServerTimeDiff");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_OnServerTimeDiff");

                //取紀錄檔日期
                _quoteService.TopicSub("App_OnReplayDate");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_OnReplayDate");

                //取紀錄檔回放時間
                _quoteService.TopicSub("App_OnReplayTime");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_OnReplayTime");

                //取紀錄檔回放速度
                _quoteService.TopicSub("App_OnReplaySpeed");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_OnReplaySpeed");

                //取資料檔模式
                _quoteService.TopicSub("App_OnReplayDataType");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_OnReplayDataType");

                //取連線狀態
                _quoteService.TopicSub("App_ConnectionStatus");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_ConnectionStatus");

                //取得已安裝主程式列表
                _quoteService.TopicSub("App_InstalledAppidList");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_InstalledAppidList");

                //TCVolTrader不需要MC
                //TC獨立行情才有MC
                if (!TCSystemName.StartsWith("tcvoltrader") && !TCSystemName.StartsWith("tc4") && !TCSystemName.StartsWith("jalrelor"))
                {
                    // This is skipped when TCSystemName starts with tcvoltrader, tc4 or jalrelor.
                    // StartsWith is case-sensitive, so only lower-case names match these prefixes.
                    _quoteService.TopicSub("App_InstalledMCAppList");
                    CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_InstalledMCAppList");
                }
                //市場轉碼的狀態
                _quoteService.TopicSub("App_MarketConvertUpdate");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_MarketConvertUpdate");

                //取交易所網站Title
                _quoteService.TopicSub("App_WebSiteTitle");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_WebSiteTitle");

                //取外部操作AppManager的命令.
                _quoteService.TopicSub("AppManager_Command");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub AppManager_Command");

                //QuoteType
                _quoteService.TopicSub("App_QuoteType");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicSub App_QuoteType");

                //送出
                _quoteService.TopicPublish("App_GetServerTimeDiff", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetServerTimeDiff");

                _quoteService.TopicPublish("App_GetReplayDate", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetReplayDate");

                _quoteService.TopicPublish("App_GetReplayTime", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetReplayTime");

                _quoteService.TopicPublish("App_GetReplaySpeed", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetReplaySpeed");

                _quoteService.TopicPublish("App_CheckConnectionStatus", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_CheckConnectionStatus");

                _quoteService.TopicPublish("App_GetInstalledAppidList", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetInstalledAppidList");

                //TCVolTrader不需要MC
                if (!TCSystemName.StartsWith("tcvoltrader"))
                {
                    // This request is skipped only for tcvoltrader, so tc4 and jalrelor still send
                    // it even though they did not subscribe to the reply topic above.
                    _quoteService.TopicPublish("App_GetInstalledMCAppList", 0, "");
                    CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetInstalledMCAppList");
                }

                _quoteService.TopicPublish("App_GetWebSiteTitle", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetWebSiteTitle");

                _quoteService.TopicPublish("App_CheckSystemUpdate", 0, "");//啟動主程式時檢查可否更新
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_CheckSystemUpdate");

                // This is the only request here that carries a parameter, Prop.AppID. The others
                // send 0 and an empty string.
                _quoteService.TopicPublish("App_CheckAppUpdate", 0, Prop.AppID);//啟動主程式時檢查可否更新
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_CheckAppUpdate");

                _quoteService.TopicPublish("App_GetReplayDataType", 0, "");
                CommonLogs.Debug(this, "[QuoteService_OnInitialized] TopicPublish App_GetReplayDataType");

                                
                // The stored RTDStatus defaults to "0", and only the exact value "1" enables RTD.
                // Both branches set rtd_status before calling SetRTDToTCore with no argument, so
                // the throttle interval comes from the stored setting. SetRTDStatus is called
                // afterwards so the UI reflects the same state.
                if (Func.GetAppGlobalPermanentData("RTDStatus", "0", true) == "1")
                {
                    rtd_status = true;
                    SetRTDToTCore();
                    SetRTDStatus();
                }
                else
                {
                    rtd_status = false;
                    SetRTDToTCore();
                    SetRTDStatus();
                }
            }
            catch (Exception ex) {
                CommonLogs.Error(this, ex);
            }
        }
        
        /// <summary>
        /// A Prepare_Window_Count of 0 turns this off entirely. Each StartChildProcessSilent call
        /// runs on its own new thread, so the caller never waits for a process to start.
        /// </summary>
        private void PrepareSilentWindow(int _count=0)
        {
            if (Prepare_Window_Count == 0)
            {
                return;
            }

            // Single-widget mode starts Prepare_Window_Count processes when _count is 0, or _count
            // processes otherwise. It does not compare against list_silent_window_pid, and it runs
            // even in child windows because it is checked before isChildWindow.
            if (bSingleWidgetApp)
            {                
                //準備好兩個程序，避免操作時等待新行情視窗準備時間
                if (_count == 0)
                {
                    for (int i = 0; i < Prepare_Window_Count; i++)
                    {
                        new System.Threading.Thread(() =>
                        {
                            StartChildProcessSilent();
                        }).Start();
                    }
                }
                else
                {
                    for (int i = 0; i < _count; i++)
                    {
                        new System.Threading.Thread(() =>
                        {
                            StartChildProcessSilent();
                        }).Start();
                    }
                }
                
                return;
            }
            if (isChildWindow)
            {
                return;
            }
            // The first call from a main window starts the full Prepare_Window_Count and clears
            // isFirstTimePrepare. Later calls top up to one less than that count. For example,
            // with Prepare_Window_Count 3 and 1 recorded pid, (3 - 1) - 1 = 1 process is started;
            // a result of 0 or less starts nothing.
            if (_count == 0)
            {
                int count = 0;
                if(isFirstTimePrepare)
                {
                    isFirstTimePrepare = false;
                    count = Prepare_Window_Count;
                }
                else
                {
                    count = (Prepare_Window_Count - 1) - list_silent_window_pid.Count;
                }
                CommonLogs.Debug(this, "[PrepareSilentWindow] count=" + count);
                //準備好兩個程序，避免操作時等待新行情視窗準備時間
                for (int i = 0; i < count; i++)
                {
                    new System.Threading.Thread(() =>
                    {
                        StartChildProcessSilent();
                    }).Start();
                }
            }
            else
            {
                // An explicit _count is skipped only when the pid list already holds
                // Prepare_Window_Count or more. Otherwise exactly _count processes start without
                // any cap. For example, with a count of 2, one pid and _count 3, three processes
                // start.
                if (list_silent_window_pid.Count >= Prepare_Window_Count)
                {
                    return;
                }
                CommonLogs.Debug(this, "[PrepareSilentWindow] count=" + _count);
                for (int i = 0; i < _count; i++)
                {
                    new System.Threading.Thread(() =>
                    {
                        StartChildProcessSilent();
                    }).Start();
                }
            }

        }

        /// <summary>
        /// Nothing happens unless err_flag is true. The dialog is modal, owned by the main window,
        /// and has only one button. Its text comes from a resource key with a built-in fallback.
        /// </summary>
        private void ShowLoadLayoutErrorMsg(bool err_flag)
        {
            try
            {
                if (err_flag)
                {
                    TCoreAPI.DialogWindow alertWin = new TCoreAPI.DialogWindow(false);
                    alertWin.btn_no.Visibility = Visibility.Collapsed;
                    alertWin.Owner = Application.Current.MainWindow;
                    alertWin.txtBlock1.Text = (Func.GetResource("WidgetsContainer.Menu.File.Msg1", "版面开启發生非预期错误，请重新设置并储存版面。")).ToString();
                    
                    // Every window is set non-topmost while the dialog is shown, then set topmost
                    // again afterwards, whatever its earlier state was.
                    Common.SetAllWindowTopmostStatus(false);
                    alertWin.ShowDialog();
                    Common.SetAllWindowTopmostStatus(true);

                }

            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Runs only in a child window that has a start_regionType. It searches the two-level
        /// widgets menu for a second-level item whose MenuContext RegionType string equals
        /// start_regionType. It then reduces the widgets menu to that single item, hides
        /// menuItem_apps, and, when needStartRegionType is set, opens that region maximized.
        /// </summary>
        private void StartNewChildWidget()
        {
            try
            {
                if(isChildWindow && !string.IsNullOrEmpty(start_regionType))
                {
                    MenuItem newWidget = null;

                    if (widgets != null)
                    {
                        foreach (var _items in widgets.Items)
                        {
                            MenuItem _item = _items as MenuItem;
                            if (_item != null)
                            {
                                foreach (var _item2 in _item.Items)
                                {
                                    MenuItem _item3 = _item2 as MenuItem;
                                    if (_item3 != null)
                                    {
                                        MenuContext menuContext = _item3.Tag as MenuContext;
                                        if (menuContext != null)
                                        {
                                            if (menuContext.RegionType.ToString() == start_regionType)
                                            {
                                                newWidget = _item3;
                                                _item.Items.Remove(_item3);
                                                // The item is removed just before break, so the
                                                // changed collection is not enumerated again. The
                                                // break ends only the inner loop, and the outer loop
                                                // goes on checking the other groups.
                                                break;
                                            }
                                        }                                     
                                    }
                                }
                            }                                                        
                        }
                        // When nothing matches, the widgets menu keeps all of its items.
                        if (newWidget != null)
                        {
                            widgets.Items.Clear();
                            widgets.Items.Add(newWidget);
                        }
                    }

                    if(menuItem_apps != null)
                    {
                        menuItem_apps.Visibility = Visibility.Collapsed;
                    }

                    if (needStartRegionType)
                    {
                        CommonLogs.Debug(this, "start_regionType=" + start_regionType);
                        CommonLogs.Debug(this, "dict_regionType_menuContext.count=" + dict_regionType_menuContext.Count);
                        // A region type that is missing from dict_regionType_menuContext opens no
                        // window and raises no error.
                        if (dict_regionType_menuContext.ContainsKey(start_regionType))
                        {
                            MenuContext menuContext = dict_regionType_menuContext[start_regionType];

                            AddMdiChildToMdiContainer(menuContext, start_regionType, null, WindowState.Maximized, null, false, false, false);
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
        /// When _quoteService is set, publishes RTDEnable with "1" or "0". Only a main window also
        /// persists RTDStatus, by sending a compact JSON object with Key and Value to
        /// App_SetAppGlobalPermanentData. It returns true only if at least one Office subkey name
        /// parses as a number. It returns false if the Office key is missing, no name parses, or an
        /// exception occurs.
        /// </summary>
        private bool SetRTDToTCore(int rtdThrottleInterval = -1)
        {
            CommonLogs.Debug(this, "[SetRTDToTCore] rtdThrottleInterval=" + rtdThrottleInterval + " rtd_status=" + rtd_status);
            bool flag = false;
            try
            {
                RegistryKey registryKey1;
                RegistryKey registryKey2;
                if(rtd_status)
                {
                    if (_quoteService != null)
                    {
                        _quoteService.TopicPublish("RTDEnable", 1, "1");
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[SetRTDToTCore] send topic RTDEnable strParam=1");
                        
                        if(!isChildWindow)
                        {
                            JObject jObject = new JObject();
                            jObject["Key"] = "RTDStatus";
                            jObject["Value"] = "1";
                            object outparam = null;
                            TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jObject.ToString(Newtonsoft.Json.Formatting.None), ref outparam);
                        }
                    }
                }
                else
                {
                    if (_quoteService != null)
                    {
                        _quoteService.TopicPublish("RTDEnable", 1, "0");
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[SetRTDToTCore] send topic RTDEnable strParam=0");
                        if (!isChildWindow)
                        {
                            JObject jObject = new JObject();
                            jObject["Key"] = "RTDStatus";
                            jObject["Value"] = "0";
                            object outparam = null;
                            TCoreService.ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jObject.ToString(Newtonsoft.Json.Formatting.None), ref outparam);
                        }
                    }
                }
                    
                registryKey1 = Registry.CurrentUser;
                registryKey2 = registryKey1.OpenSubKey("Software\\Microsoft\\Office", true);
                if (registryKey2 != null)
                {                    
                    // Only subkey names that parse as doubles, such as "12.0", are used. Each one
                    // is treated as a version whose Excel\Options key receives the throttle value.
                    foreach (string subKeyName in registryKey2.GetSubKeyNames())
                    {
                        double result = 0;
                        if (double.TryParse(subKeyName, out result))
                        {
                            // Name holds the full path, beginning with HKEY_CURRENT_USER, which is
                            // the root form that Registry.SetValue expects. For example, it
                            // becomes
                            // HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Excel\Options.
                            string name = registryKey2.OpenSubKey(subKeyName).Name + "\\Excel\\Options";
                            if (rtd_status)
                            {
                                // A negative argument, including the default of -1, means the
                                // stored RTDThrottleInterval is read, defaulting to "500" and
                                // falling back to 500 if it is not an integer. Any other argument,
                                // including 0, is written as is; for example, SetRTDToTCore(1000)
                                // writes 1000 under every version key.
                                int interval = 500;
                                if (rtdThrottleInterval < 0)
                                {
                                    if (!int.TryParse(Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", true), out interval))
                                    {
                                        interval = 500;
                                    }
                                }
                                else
                                {
                                    interval = rtdThrottleInterval;
                                }
                                Registry.SetValue(name, "RTDThrottleInterval", interval, RegistryValueKind.DWord);
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[SetRTDToTCore] " + name + " " + "RTDThrottleInterval=" + interval + " (ms)");
                                flag = true;
                            }
                            else
                            {                                
                                // When RTD is off, no registry value is changed, but a numeric
                                // version key still makes the method return true.
                                flag = true;
                            }
                            
                        }
                    }
                    registryKey2.Close();
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
            return flag;
        }

        /// <summary>
        /// The work is queued on the dispatcher at ContextIdle, so callers on any thread return at
        /// once. The queued code reads rtd_status and the stored interval when it runs, not when it
        /// is queued.
        /// </summary>
        private void SetRTDStatus()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (rtd_status)
                    {
                        btn_rtd.Style = this.Resources["ImageRTDStyle_on2"] as Style;
                        menuItem_rtd_disable.IsChecked = false;
                        menuItem_rtd_500.IsChecked = false;
                        menuItem_rtd_1000.IsChecked = false;
                        menuItem_rtd_3000.IsChecked = false;

                        // The checked menu item follows the stored interval, not any argument that
                        // was passed to SetRTDToTCore. A value other than 500, 1000 or 3000 leaves
                        // every interval item unchecked.
                        string rtdThrottle = Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", true);
                        int rtdThrottleInterval = 500;
                        if (!int.TryParse(rtdThrottle, out rtdThrottleInterval))
                        {
                            rtdThrottleInterval = 500;
                        }

                        if (rtdThrottleInterval == 500)
                        {
                            menuItem_rtd_500.IsChecked = true;
                        }
                        else if (rtdThrottleInterval == 1000)
                        {
                            menuItem_rtd_1000.IsChecked = true;
                        }
                        else if (rtdThrottleInterval == 3000)
                        {
                            menuItem_rtd_3000.IsChecked = true;
                        }
                    }
                    else
                    {
                        // Only the exact value "Dark" selects the dark off style; any other value,
                        // including an empty one, selects the white variant.
                        if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                        {
                            btn_rtd.Style = this.Resources["ImageRTDStyle_off2"] as Style;
                        }
                        else
                        {
                            btn_rtd.Style = this.Resources["ImageRTDStyle_off2_white"] as Style;
                        }
                        
                        // When RTD is off, the disable item is the only checked entry.
                        menuItem_rtd_disable.IsChecked = true;
                        menuItem_rtd_500.IsChecked = false;
                        menuItem_rtd_1000.IsChecked = false;
                        menuItem_rtd_3000.IsChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }));
        }
    }   
}
