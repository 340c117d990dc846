/*
 * Coordinates one main window process and its child window processes through published topics, and
 * runs the layout save and load dialogs and a periodic expiry check for the user info panel.
 * QuoteAPI_OnSetTopic is the hub: it handles the App_* topics itself and then reads command
 * strings on ProcessMessageTopic. Each command is acted on by the main process or by child
 * processes, chosen by isChildWindow. The main process starts children through StartChildProcess
 * and learns their PIDs from CHILD_WIN_PID messages, keeping them in dict_child_window_name and
 * list_silent_window_pid. Child_process_Exited prepares a replacement silent window, and
 * SaveLayout2 records which processes belong to a named layout in WorkSpace\Layout.ini.
 */
using I4Framework;
using Microsoft.Win32;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TCoreAPI;
using TCoreService;
using Util = TCoreAPI.Util;
using WPF.MDI;
using WidgetsContainer.ViewModels;
using System.Windows.Threading;
using System.Net.NetworkInformation;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Publishes the given count on HISTORYCACHE_STATUS with lParam 3, from the main process
        /// only; a child process sends nothing. The count is boxed into a local object because
        /// TopicPublish takes its value by ref. The publish runs on a newly started thread, so the
        /// caller does not wait for it.
        /// </summary>
        private void SendTotalWindowCountToTCore(int count)
        {
            if (!isChildWindow)
            {
                new System.Threading.Thread(() => {
                    object value = count;
                    ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 3, "", ref value);
                    CommonLogs.Debug(this, "[SendTotalWindowCountToTCore] TopicPublish HISTORYCACHE_STATUS 3 " + count.ToString());
                }).Start();
            }
        }

        /// <summary>
        /// Publishes HISTORYCACHE_STATUS with lParam 4 and an empty string value, from main and
        /// child processes alike. The log line is written at once on the caller's thread, and the
        /// publish follows on its own thread.
        /// </summary>
        private void SendLoadOKToTCore()
        {
            CommonLogs.Debug(this, "APP_LOAD_END");
            new System.Threading.Thread(() => {
                // The 50 ms pause happens on the worker thread, so the publish lands just after
                // the caller returns without blocking the caller.
                System.Threading.Thread.Sleep(50);
                object value = "";
                ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 4, "", ref value);
                CommonLogs.Debug(this, "[SendLoadOKToTCore] TopicPublish HISTORYCACHE_STATUS 4");
            }).Start();
        }

        /// <summary>
        /// Runs once per MdiChild: the handler removes itself first, so a child that is unloaded
        /// and loaded again is not refocused or re-maximized.
        /// </summary>
        private void MdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            MdiChild mdiChild = sender as MdiChild;
            mdiChild.Loaded -= MdiChild_Loaded;
            // A child held in either flash order box list keeps the focus where it is; every other
            // child takes focus when it loads.
            if (!list_flashOrderBox.Contains(mdiChild) && !list_flashOrderBox_detach.Contains(mdiChild))
            {
                mdiChild.Focus();
            }
            // With needStartRegionType set, a new child is maximized unless the first MenuContext
            // in its Tag is a tool window or its RegionType text contains "SymbolPicker". Example:
            // a child whose first context has RegionType containing "SymbolPicker" keeps its own
            // size.
            if (needStartRegionType)
            {
                var needMax = true;
                if(mdiChild.Tag != null)
                {
                    // A null Tag, or a Tag of another type (which the as cast turns into null),
                    // leaves needMax true, so the child is maximized.
                    List<MenuContext> menuContexts = mdiChild.Tag as List<MenuContext>;
                    if(menuContexts != null)
                    {
                        if(menuContexts[0].IsToolWindow)
                        {
                            needMax = false;
                        }
                        else if(menuContexts[0].RegionType.ToString().Contains("SymbolPicker"))
                        {
                            needMax = false;
                        }
                    }
                }
                if(needMax)
                    mdiChild.maximizeButton_Click(null, null);
            }
        }

        private void SaveLayout_Click(object sender, RoutedEventArgs e)
        {  
            try
            {     
                // Mode 1 of LayoutSettingWindow is the save dialog here; LoadLayout_Click opens
                // mode 2. The field keeps the last dialog so its viewModel can be read once
                // ShowDialog returns.
                layoutSettingWin = new LayoutSettingWindow(1);                
                layoutSettingWin.Owner = Window.GetWindow(this);
                // Topmost status is turned off for all windows while the modal dialog is open and
                // turned back on after it closes. This happens whatever the dialog result.
                Common.SetAllWindowTopmostStatus(false);
                layoutSettingWin.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);
                if (layoutSettingWin.DialogResult != null)
                {
                    if (layoutSettingWin.DialogResult == true)
                    {
                        string key = "";
                        // The key comes from the selected layout's Tag. When nothing is selected,
                        // or the Tag text is empty, the save falls back to workSpaceName_last.
                        if (layoutSettingWin.viewModel.SelectLayout != null)
                        {
                            key = layoutSettingWin.viewModel.SelectLayout.Tag.ToString();
                        }
                        if (string.IsNullOrEmpty(key))
                        {
                            key = workSpaceName_last;
                        }
                        // AllWorkSpace gains a key only if it is not already there, so saving over
                        // an existing layout does not duplicate the entry.
                        if (!workSpaceSettings.AllWorkSpace.Contains(key))
                        {
                            workSpaceSettings.AllWorkSpace.Add(key);
                        }
                        CommonLogs.Debug(this, "call SaveLayout2...........3");
                        SaveLayout2(key);
                        // Only the main process publishes "SaveLayout_" followed by the key; a
                        // child saving its own layout sends nothing.
                        if (!isChildWindow)
                        {
                            TopicPublish("SaveLayout_" + key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog or the save is logged and swallowed, and the topmost
                // restore above is skipped if the failure happens before it.
                CommonLogs.Error(this, ex);
            }
        }

        private void LoadLayout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                layoutSettingWin = new LayoutSettingWindow(2);
                layoutSettingWin.Owner = Window.GetWindow(this);
                Common.SetAllWindowTopmostStatus(false);
                layoutSettingWin.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);
                if (layoutSettingWin.DialogResult != null)
                {
                    if (layoutSettingWin.DialogResult == true)
                    {                        
                        // Child windows are told to close before the key is checked. A confirmed
                        // dialog with no selected layout therefore still closes the children and
                        // loads nothing.
                        CloseAllChildWindow();

                        var key = "";
                        if (layoutSettingWin.viewModel.SelectLayout != null)
                        {
                            key = layoutSettingWin.viewModel.SelectLayout.Tag.ToString();
                        }
                        if (!string.IsNullOrEmpty(key))
                        {
                            // LoadLayout's result goes straight to ShowLoadLayoutErrorMsg, which
                            // decides whether anything is shown.
                            ShowLoadLayoutErrorMsg(LoadLayout(key, LoadLayoutType.Layout));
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
        /// Starts a hidden child with no page, window name or region type. It passes silent mode 1
        /// normally and 2 in a single-widget app, and the child receives that value in its
        /// SILENTMODE argument.
        /// </summary>
        private void StartChildProcessSilent()
        {
            if (!bSingleWidgetApp)
            {
                StartChildProcess("", "", "", "", 1);
            }
            else
            {
                StartChildProcess("", "", "", "", 2);
            }
        }

        /// <summary>
        /// Builds one argument string of comma-separated KEY=value pairs after "?WINTYPE=CHILD" and
        /// hands it to MssageSender.StartChildWindow. StartArg is always empty, and
        /// layoutSettingFileName does not reach the string.
        /// </summary>
        private void StartChildProcess(string layoutSettingFileName, string pageFileName, string window_name, string regionType = "", int silentMode = 0)
        {
            try
            {
                CommonLogs.Debug(this, "[StartChildProcess] pageFileName=" + pageFileName + " window_name=" + window_name + " regionType=" + regionType + " silentMode=" + silentMode.ToString());
                var start_arg = @"";
                var app_id = Prop.AppID;
                // When only a region type is given, the window name is looked up in
                // dict_regionType_title. An unknown region type leaves the name empty.
                if (!string.IsNullOrEmpty(regionType) && string.IsNullOrEmpty(window_name))
                {
                    var title = "";
                    if(dict_regionType_title.TryGetValue(regionType, out title))
                    {
                        window_name = title;
                    }                    
                }
                if (!string.IsNullOrEmpty(window_name))
                {
                    // Every "_last" and every space is removed from the name. Example: "My
                    // Page_last" becomes "MyPage".
                    window_name = window_name.Replace("_last", "").Replace(" ", "");
                }                
                // Values are inserted as they are, so the receiver must split on ',' and '='.
                // Example: regionType "R", window "W", page "P", silentMode 0 gives
                // "<appid>?WINTYPE=CHILD,StartArg=,StartRegionType=R,WINNAME=W,PAGENAME=P,SILENTMODE=0".
                MssageSender.StartChildWindow(app_id + "?WINTYPE=CHILD" + ",StartArg=" + start_arg + ",StartRegionType=" + regionType + "," + "WINNAME=" + window_name + "," + "PAGENAME=" + pageFileName + "," + "SILENTMODE=" + silentMode.ToString());                
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// The first call creates a timer that runs SetExpireAlert after 1 s and then every 60 s.
        /// Later calls reset the same timer to that schedule instead of adding another, so each new
        /// expiry value is checked about a second after it arrives.
        /// </summary>
        public void StartExpireTimer()
        {
            if (timer_Expire == null)
            {
                timer_Expire = new System.Threading.Timer(SetExpireAlert, null, 1000, 60000);
            }
            else
            {
                timer_Expire.Change(1000, 60000);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer. View-model values are set directly, and
        /// control visibility changes go through Dispatcher.BeginInvoke.
        /// </summary>
        private void SetExpireAlert(Object state)
        {
            try
            {
                CommonLogs.Debug(this, "[SetExpireAlert] start DCoreExpireAt_API=" + DCoreExpireAt_API + " DCoreExpireAt_PD=" + DCoreExpireAt_PD + " IsApiUser=" + IsApiUser.ToString());
                // Nothing happens only when both expiry strings are empty or "False". If either
                // one has a value, the check goes on.
                if (string.IsNullOrEmpty(DCoreExpireAt_API) || DCoreExpireAt_API == "False")
                {
                    if (string.IsNullOrEmpty(DCoreExpireAt_PD) || DCoreExpireAt_PD == "False")
                    {
                        return;
                    }
                }
                var date_api = DateTime.Now;
                // A value that does not parse in yyyyMMddHHmmss form becomes a far-future
                // fallback, so the other source wins the comparison below. Example: API value
                // "False" with a valid PD value shows the PD date.
                if (!DateTime.TryParseExact(DCoreExpireAt_API, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date_api))
                {
                    date_api = DateTime.ParseExact("99991231000000", "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                }
                var date_pd = DateTime.Now;
                if (!DateTime.TryParseExact(DCoreExpireAt_PD, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date_pd))
                {
                    date_pd = DateTime.ParseExact("99991231000000", "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                }
                var date_show = DateTime.Now;
                // The earlier of the two dates is shown, and a tie goes to the API date. IsAPIDate
                // records which source was chosen.
                if (date_api <= date_pd)
                {
                    if (UserInfoView.self != null)
                        UserInfoView.self.viewModel.IsAPIDate = true;
                    // TryParseExact with DateTimeStyles.None yields DateTimeKind.Unspecified, and
                    // ToLocalTime treats that as UTC. The parsed string is therefore taken as UTC
                    // and shifted into local time.
                    date_show = date_api.ToLocalTime();
                    
                    // Only API users get the API label updated. The lambda runs at ContextIdle on
                    // the UI thread and reads IsAPIDate at that time, not at queue time.
                    if (IsApiUser)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() => {
                            if (UserInfoView.self.viewModel.IsAPIDate)
                            {
                                UserInfoView.self.text_api.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                UserInfoView.self.text_api.Visibility = Visibility.Hidden;
                            }
                        }));
                    }
                }
                else
                {
                    if (UserInfoView.self != null)
                        UserInfoView.self.viewModel.IsAPIDate = false;
                    date_show = date_pd.ToLocalTime();
                }
                if (UserInfoView.self != null)
                    UserInfoView.self.viewModel.DCoreExpireAt = date_show.ToString("yyyy/MM/dd");

                // Fractional days from now to the shown date. expireType is -1 when days <= 0, 0
                // when days are under 7, and 1 otherwise. Example: 3.5 gives 0, -0.2 gives -1, and
                // 10 gives 1.
                double days = (date_show - DateTime.Now).TotalDays;
                CommonLogs.Debug(this, "[SetExpireAlert] days=" + days.ToString());
                int expireType = 1;
                if (days <= 0)
                {
                    expireType = -1;
                }
                else if (days < 7)
                {
                    expireType = 0;
                }
                CommonLogs.Debug(this, "[SetExpireAlert] days=" + days.ToString() + " expireType=" + expireType.ToString());
                if (UserInfoView.self != null)
                {
                    // The status is updated when the date came from the PD source, or from the API
                    // source for an API user. An API date for a non-API user leaves the status as
                    // it was.
                    if((UserInfoView.self.viewModel.IsAPIDate && IsApiUser) ||( !UserInfoView.self.viewModel.IsAPIDate))
                    {
                        // m_expireType keeps the last category applied, so the brushes, text and
                        // visibility change only when the category changes. A minute tick with the
                        // same category does nothing more.
                        if (m_expireType != expireType)
                        {
                            m_expireType = expireType;
                            if (m_expireType == -1)
                            {
                                UserInfoView.self.viewModel.DCoreExpireAt_BG = brush_expire2;
                                UserInfoView.self.viewModel.DCoreExpireAt_FG = System.Windows.Media.Brushes.White;
                                UserInfoView.self.viewModel.DCoreExpireAt_Status = expire_string2;
                                CommonLogs.Debug(this, "[SetExpireAlert] DCoreExpireAt_Status=" + UserInfoView.self.viewModel.DCoreExpireAt_Status);
                            }
                            else if (m_expireType == 0)
                            {
                                UserInfoView.self.viewModel.DCoreExpireAt_BG = brush_expire1;
                                UserInfoView.self.viewModel.DCoreExpireAt_FG = System.Windows.Media.Brushes.White;
                                UserInfoView.self.viewModel.DCoreExpireAt_Status = expire_string1;
                                CommonLogs.Debug(this, "[SetExpireAlert] DCoreExpireAt_Status=" + UserInfoView.self.viewModel.DCoreExpireAt_Status);
                            }
                            else
                            {
                                UserInfoView.self.viewModel.DCoreExpireAt_BG = System.Windows.Media.Brushes.Transparent;
                                // In the normal state the foreground returns to the DataGridFG
                                // resource unless the extended-resources setting is "Dark". With
                                // "Dark", the foreground keeps whatever it had before.
                                if (Func.GetAppCommonProperty(PrvCommCfgName.AppExtendedResources, "").ToString() != "Dark")
                                {
                                    UserInfoView.self.viewModel.DCoreExpireAt_FG = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                                }
                                UserInfoView.self.viewModel.DCoreExpireAt_Status = "";
                                CommonLogs.Debug(this, "[SetExpireAlert] DCoreExpireAt_Status=" + UserInfoView.self.viewModel.DCoreExpireAt_Status);
                            }
                            // The status text is made visible for the expired and near-expiry
                            // states and hidden otherwise. This is done through the dispatcher
                            // because this method runs on the timer thread.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() => {
                                if (m_expireType == -1 || m_expireType == 0)
                                {
                                    UserInfoView.self.text_status.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    UserInfoView.self.text_status.Visibility = Visibility.Hidden;
                                }
                            }));
                        }
                    }
                    else
                    {
                        CommonLogs.Debug(this, "[SetExpireAlert] UserInfoView.self is null");
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// App_* topics are handled first, and all but App_Issue return inside their own branch.
        /// Every other topic must equal ProcessMessageTopic and carry a command string. Work that
        /// touches windows is sent through Dispatcher.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string obj, ref object pvParam)
        {
            try
            {
                if (strTopic == "App_Issue")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic);
                    viewModel.ErrorReportListUpdateVisibility = System.Windows.Visibility.Visible;
                }
                else if (strTopic == "App_VipApp")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    GetVipApp2(obj);
                    return;
                }
                else if (strTopic == "App_DCoreExpireAt")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    // The PD expiry string comes from obj, and the timer is started or reset so
                    // the new value is checked about a second later.
                    DCoreExpireAt_PD = (string)obj;
                    StartExpireTimer();
                    return;
                }
                else if (strTopic == "App_WingModel")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    // WingModel becomes 1 only when obj is exactly "1"; any other value sets it to
                    // 0.
                    if (obj.ToString() == "1")
                    {
                        _gobalSetting.WingModel = 1;
                    }
                    else
                    {
                        _gobalSetting.WingModel = 0;
                    }
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] set WingModel=" + _gobalSetting.WingModel.ToString());
                    return;
                }
                else if (strTopic == "App_COM")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    if (obj != null)
                    {
                        var val = obj.ToString();
                        // obj is read as comma-separated key=value tokens, and IsApiUser becomes
                        // true as soon as any value equals one of the three listed names. Example:
                        // "A=x,B=ZMQ" sets it on the second token. This branch never sets it back
                        // to false.
                        var com_IsApiUser = new string[] { "ZMQ", "ICEAPI", "ExcelLib" };
                        foreach (var token in val.Split(','))
                        {
                            var keyVal = token.Split('=');
                            if (keyVal.Length > 1 && com_IsApiUser.Contains(keyVal[1]))
                            {
                                IsApiUser = true;
                                break;
                            }
                        }
                        Logger.Debug(this, "IsApiUser=" + IsApiUser.ToString());
                        if (IsApiUser)
                        {
                            StartExpireTimer();
                        }
                    }
                    return;
                }
                 // Past this point only ProcessMessageTopic messages are handled. Several branches
                 // below test prefixes with StartsWith, and the first match wins, so the order of
                 // the branches decides which handler gets a message.
                 if (strTopic != ProcessMessageTopic)
                {
                    return;
                }
                CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] " + obj.ToString());
                if (obj == null)
                {
                    return;
                }
                var str = obj.ToString();
                // A CLOSE_WINDOW message ends child processes at once through Environment.Exit(0).
                // The main process receives the same message and ignores it.
                if (str == CLOSE_WINDOW)
                {
                    if (isChildWindow)
                    {
                        Environment.Exit(0);
                    }
                }
                else if (str.StartsWith(SAVE_LAYOUT_FROM_CHILD))
                {
                    // SAVE_LAYOUT_FROM_CHILD is for the main process only. Dispatcher.Invoke runs
                    // the work synchronously on the UI thread, because it opens a modal dialog.
                    if (isChildWindow)
                    {
                        return;
                    }
                    if (!isChildWindow)
                    {
                        this.Dispatcher.Invoke(delegate ()
                        {
                            try
                            {
                                // The main window is restored from minimized and brought to the
                                // front before the save dialog. The dialog opens only when
                                // SaveAllPage returns true.
                                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                                {
                                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                                }
                                ShowTopMainWindow();
                                if(SaveAllPage())
                                {
                                    SaveLayout_Click(null, null);
                                }                           
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        });
                    }
                }
                else if (str.StartsWith(SAVE_LAYOUT_AND_CLOSE))
                {
                    // Save-and-close is handled only by child processes that are not single-widget
                    // apps.
                    if (!isChildWindow)
                    {
                        return;
                    }
                    if (bSingleWidgetApp)
                    {
                        return;
                    }
                    // The layout name is the text after the first underscore, up to the next one.
                    // Example: "X_Work_1" gives "Work".
                    var layout_name = str.Split('_')[1];
                    // The page is saved before the layout entry, so Layout.ini points at a page
                    // that has just been written.
                    SavePage(true, "");
                    CommonLogs.Debug(this, "call SaveLayout2...........5");
                    SaveLayout2(layout_name);

                    // Only a child with a page name ends itself. The parent-exit handler is
                    // removed first, and then the process is killed without normal shutdown. A
                    // child with no page name keeps running.
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        if (parent_process != null)
                        {
                            parent_process.Exited -= Parent_process_Exited;
                        }
                        CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] kill self process");
                        Process.GetCurrentProcess().Kill();
                    }
                }
                else if (str.StartsWith(SAVE_LAYOUT))
                {
                    // Plain SAVE_LAYOUT is handled only by child processes, and each one writes
                    // its own PID entry through SaveLayout2.
                    if (!isChildWindow)
                    {
                        return;
                    }
                    var layout_name = str.Split('_')[1];

                    CommonLogs.Debug(this, "call SaveLayout2...........4");
                    SaveLayout2(layout_name);
                }
                else if (str.StartsWith(SAVE_PAGE))
                {
                    // SAVE_PAGE reaches every child, but only the child whose PID matches saves.
                    // Example: "<SAVE_PAGE>PageA,PID=1234" makes only process 1234 save PageA, and
                    // a message missing either part is ignored.
                    if (!isChildWindow)
                    {
                        return;
                    }
                    var tokens = str.Split(',');
                    var page_name = "";
                    var pid = "";
                    foreach (var token in tokens)
                    {
                        if (token.StartsWith(SAVE_PAGE))
                        {
                            page_name = token.Replace(SAVE_PAGE, string.Empty);
                        }
                        else if (token.StartsWith("PID="))
                        {
                            pid = token.Replace("PID=", string.Empty);
                        }
                    }
                    if (!string.IsNullOrEmpty(page_name) && !string.IsNullOrEmpty(pid))
                    {
                        var curPid = Process.GetCurrentProcess().Id;
                        if (curPid.ToString() == pid)
                        {
                            DoSavePage(page_name);
                        }
                    }
                }
                else if (str.StartsWith(CHANGE_NAME))
                {
                    // CHANGE_NAME is handled only by the main process. It maps the child's PID to
                    // its new name in dict_child_window_name, replacing any earlier name. Woken
                    // children send this message.
                    if (isChildWindow)
                    {
                        return;
                    }
                    var tokens = str.Split(',');
                    var change_name = "";
                    var pid = "";
                    foreach (var token in tokens)
                    {
                        if (token.StartsWith(CHANGE_NAME))
                        {
                            change_name = token.Replace(CHANGE_NAME, string.Empty);
                        }
                        else if (token.StartsWith("PID="))
                        {
                            pid = token.Replace("PID=", string.Empty);
                        }
                    }
                    if (!string.IsNullOrEmpty(change_name) && !string.IsNullOrEmpty(pid))
                    {
                        dict_child_window_name[pid] = change_name;
                    }
                }
                else if (str == CHANGE_FAVORITE)
                {
                    // Every process that receives CHANGE_FAVORITE reloads its favorite list at
                    // ContextIdle on the UI thread.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                    {
                        LoadFavoriteList();
                    }));
                }
                else if (str.StartsWith(WAKE_UP_SILENT_WINDOW))
                {
                    // WAKE_UP_SILENT_WINDOW is handled only by children. PID= and the page prefix
                    // are matched with StartsWith, while SYMBOL= and ACCOUNT= are matched with
                    // Contains anywhere in a token.
                    if (!isChildWindow)
                    {
                        return;
                    }
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " message=" + str);

                    var tokens = str.Split(',');
                    var pid = "";
                    var page_name = "";
                    var symbol = "";
                    var account = "";
                    foreach (var token in tokens)
                    {
                        if (token.StartsWith("PID="))
                        {
                            pid = token.Replace("PID=", "");
                        }
                        else if (token.StartsWith(PAGENAME))
                        {
                            page_name = token.Replace(PAGENAME, "");
                        }
                        else if (token.Contains("SYMBOL="))
                        {
                            symbol = token.Replace("SYMBOL=", "");
                        }
                        else if (token.Contains("ACCOUNT="))
                        {
                            account = token.Replace("ACCOUNT=", "");
                        }
                    }
                    // The symbol and account are written to UserSettingINI under the AutoLoadWiget
                    // section before the PID check. Every child with a non-empty AutoLoadWiget and
                    // a symbol in the message writes them, not only the one being woken.
                    if (!string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(AutoLoadWiget))
                    {
                        Util.WriteString(AutoLoadWiget, "StartSymbol", symbol, UserSettingINI, "utf-8");
                        Util.WriteString(AutoLoadWiget, "StartAccount", account, UserSettingINI, "utf-8");
                    }

                    var cur_pid = Process.GetCurrentProcess().Id;
                    // Only the child whose PID matches wakes. It leaves silent mode, restores its
                    // saved size, resolves the auto-load widget and shows itself in the taskbar
                    // and in front.
                    if (cur_pid.ToString() == pid)
                    {
                        m_silent_mode = 0;
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            try
                            {
                                RestoreWindowSizeFromUserSetting();
                                ResolveAutoLoadWiget();
                                I4Framework.Prop.MainWindow.ShowActivated = true;
                                I4Framework.Prop.MainWindow.ShowInTaskbar = true;
                                ShowTopMainWindow();

                                if (!string.IsNullOrEmpty(page_name))
                                {
                                    // The main process is told the new name with this child's PID,
                                    // which keeps dict_child_window_name current.
                                    TopicPublish(CHANGE_NAME + page_name + "," + "PID=" + Process.GetCurrentProcess().Id.ToString());

                                    // An existing file path gives the window name from its file
                                    // name, with PAGE_FILE removed. Otherwise the raw text is used
                                    // as the name, and PAGE_FILE is put in front of it to look up
                                    // the file.
                                    if (System.IO.File.Exists(page_name))
                                    {
                                        System.IO.FileInfo fileWithoutPage = new System.IO.FileInfo(page_name);
                                        pageName = fileWithoutPage.Name.Replace(PAGE_FILE, "");
                                        windowName = pageName;
                                        CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] WAKE_UP_SILENT_WINDOW 1 windowName=" + windowName);
                                    }
                                    else
                                    {
                                        pageName = page_name;
                                        windowName = page_name;
                                        CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] WAKE_UP_SILENT_WINDOW 2 windowName=" + windowName);
                                        if (!page_name.StartsWith(PAGE_FILE))
                                        {
                                            page_name = PAGE_FILE + page_name;
                                        }
                                    }
                                    // The page opens from the path when that file exists.
                                    // Otherwise it opens by pageName only if the file exists in
                                    // the WorkSpace folder beside the entry assembly, and if
                                    // neither exists no page is opened.
                                    if (System.IO.File.Exists(page_name))
                                    {
                                        OpenPage(page_name, false);
                                    }
                                    else
                                    {
                                        System.IO.FileInfo fi = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                                        if (System.IO.File.Exists(fi.Directory.FullName + "\\WorkSpace\\" + page_name))
                                        {
                                            OpenPage(pageName, false);
                                        }
                                    }

                                    (Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = windowName;
                                    // The title label and the window title both take windowName,
                                    // and SetWindowTitle runs after them.
                                    Window.GetWindow(this).Title = windowName;

                                    SetWindowTitle();
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));

                        // On its own thread the child publishes 0 to SilentModePlatform and waits
                        // one second. It then shows the window again on the UI thread and
                        // pre-creates Prepare_FlashOrderBox_Count pairs of temporary flash order
                        // boxes. Wait() blocks only this worker thread until that dispatcher work
                        // finishes.
                        new System.Threading.Thread(() => {

                            var am = Tuple.Create<int>(0);
                            SilentModePlatform.Publish(am);
                            CommonLogs.Debug(this, "SilentModePlatform Publish " + am.Item1.ToString());
                            for (var i = 0; i < 1; i++)
                            {
                                System.Threading.Thread.Sleep(1000);
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                                {
                                    try
                                    {
                                        I4Framework.Prop.MainWindow.ShowActivated = true;
                                        I4Framework.Prop.MainWindow.ShowInTaskbar = true;
                                        ShowTopMainWindow();

                                        for (var j = 0; j < Prepare_FlashOrderBox_Count; j++)
                                        {
                                            OpenTempFlashOrderBox(false, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                            OpenTempFlashOrderBox(true, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogs.Error(this, ex);
                                    }
                                })).Wait();
                            }

                        }).Start();

                        // Common properties are reloaded after waking. A single-widget app
                        // prepares its next silent window here, while other setups leave that to
                        // the main process when a child exits.
                        Func.ReloadAppCommonProperty();
                        if (bSingleWidgetApp)
                        {
                            PrepareSilentWindow(1);
                        }
                    }
                    return;
                }
                else if (str.Contains("CHILD_WIN_PID="))
                {
                    // CHILD_WIN_PID is handled only by the main process. WINNAME and SILENT_MODE
                    // are compared without their '=', and a token without '=' is skipped.
                    if (isChildWindow)
                    {
                        return;
                    }

                    var tokens = str.Split(',');
                    var pid_val = "";
                    var window_name_val = "";
                    int silent_mode_val = 0;
                    foreach (var token in tokens)
                    {
                        var keyVal = token.Split('=');
                        if (keyVal.Length > 1)
                        {
                            if (keyVal[0] == "CHILD_WIN_PID")
                            {
                                pid_val = keyVal[1];
                            }
                            else if (keyVal[0] == WINNAME.Replace("=", ""))
                            {
                                window_name_val = keyVal[1];
                            }
                            else if (keyVal[0] == SILENT_MODE.Replace("=", ""))
                            {
                                int.TryParse(keyVal[1], out silent_mode_val);
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(pid_val))
                    {
                        // The PID's window name is stored, or overwritten, even when it is empty.
                        // A child that reported silent mode 1 is also listed as silent, which
                        // keeps it out of saved layouts.
                        dict_child_window_name[pid_val] = window_name_val;
                        if (silent_mode_val == 1)
                        {
                            list_silent_window_pid.Add(pid_val);
                        }
                        int pid_int;
                        if (int.TryParse(pid_val, out pid_int))
                        {
                            var child_process = Process.GetProcessById(pid_int);
                            if (child_process != null)
                            {
                                // EnableRaisingEvents must be true for Process.Exited to fire. The
                                // handler is removed before it is added so this Process object
                                // never holds it twice.
                                child_process.Exited -= Child_process_Exited;
                                child_process.EnableRaisingEvents = true;
                                child_process.Exited += Child_process_Exited;
                                CommonLogs.Debug(this, "[ReceiveProcessMessage] add Child_process_Exited");
                            }
                            else
                            {
                                CommonLogs.Debug(this, "[ReceiveProcessMessage] child process is null");
                            }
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
        /// Runs when a registered child exits, on a thread-pool thread because no
        /// SynchronizingObject is set. The PID leaves the silent list, and outside single-widget
        /// mode one replacement silent window is prepared.
        /// </summary>
        private void Child_process_Exited(object sender, EventArgs e)
        {
            var child_process = sender as Process;            
            list_silent_window_pid.Remove(child_process.Id.ToString());
            if (!bSingleWidgetApp)
            {
                PrepareSilentWindow(1);
            }
        }

        /// <summary>
        /// Brings this process's window forward in two ways: a queued dispatcher call to
        /// Func.ShowMainWindow and Focus, and an immediate Win32 show and foreground on the
        /// process's main window handle. A zero handle means no main window yet, so only the
        /// dispatcher route runs.
        /// </summary>
        private void ShowTopMainWindow()
        {
            try
            {
                CommonLogs.Debug(this, "[ShowTopMainWindow] start");
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        Func.ShowMainWindow(false);
                        CommonLogs.Debug(this, "[ShowTopMainWindow] ShowMainWindow");
                        I4Framework.Prop.MainWindow.Focus();
                    }
                    catch (Exception ex)
                    {
                        CommonLogs.Error(this, ex);
                    }
                }));
                var hMainWindow = Process.GetCurrentProcess().MainWindowHandle;
                if (hMainWindow != IntPtr.Zero)
                {
                    // A synthetic key event goes first, because Windows limits SetForegroundWindow
                    // for processes that did not receive the last input.
                    keybd_event(0, 0, 0, 0);
                    Win32.ShowWindow(hMainWindow, Win32.SW_SHOW);
                    CommonLogs.Debug(this, "[ShowTopMainWindow] ShowWindow");
                    Win32.SetForegroundWindow(hMainWindow);
                    CommonLogs.Debug(this, "[ShowTopMainWindow] SetForegroundWindow");
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Records a layout in WorkSpace\Layout.ini beside the entry assembly, under a section
        /// named after the layout. A child writes its own entry, keyed by CurrentProcessId with
        /// pageName as the value. The main process rewrites the section with a "main" page and a
        /// "child" list of PIDs. Nothing is written when pageName is empty.
        /// </summary>
        public void SaveLayout2(string layout_name)
        {
            try
            {
                CommonLogs.Debug(this, "[SaveLayout2] layout_name=" + layout_name + " pageName=" + pageName);
                if (!string.IsNullOrEmpty(pageName))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    var borderMain_iniFile = fi.Directory.FullName + "\\WorkSpace\\Layout.ini";
                    if (isChildWindow)
                    {
                        Util.WriteString(layout_name, CurrentProcessId, pageName, borderMain_iniFile, "utf-8");
                        CommonLogs.Debug(this, "[SaveLayout2] save OK");
                    }
                    else
                    {
                        // The section is first written with a null key and null value, before the
                        // new "main" and "child" entries.
                        Util.WriteString(layout_name, null, null, borderMain_iniFile, "utf-8");
                        Util.WriteString(layout_name, "main", pageName, borderMain_iniFile, "utf-8");
                        var list_pid = new List<int>();
                        // WMI supplies each process's executable path, which is joined to
                        // Process.GetProcesses by PID. WMI's ProcessId arrives as a boxed uint, so
                        // it is unboxed to uint first and then converted to int.
                        using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (var results = searcher.Get())
                        {
                            var query = from p in Process.GetProcesses()
                                        join mo in results.Cast<System.Management.ManagementObject>()
                                        on p.Id equals (int)(uint)mo["ProcessId"]
                                        select new
                                        {
                                            Process = p,
                                            Path = (string)mo["ExecutablePath"],
                                            CommandLine = (string)mo["CommandLine"],
                                        };
                            foreach (var item in query)
                            {
                                // Each process is checked inside its own try, so one process that
                                // cannot be read is logged and skipped instead of ending the scan.
                                try
                                {
                                    // A process counts as a child when its path starts with this
                                    // executable's folder and its name equals the executable's
                                    // file name without the extension. Example: "App.exe" matches
                                    // processes named "App".
                                    if (item.Path != null && item.Path.StartsWith(fi.Directory.FullName) && item.Process.ProcessName == fi.Name.Replace(fi.Extension, ""))
                                    {
                                        if (item.Process.Id.ToString() != CurrentProcessId)
                                        {
                                            // The current process and silent children are left
                                            // out. Example: siblings 1200 and 1300, with 1300
                                            // silent, give "child=1200".
                                            if (!list_silent_window_pid.Contains(item.Process.Id.ToString()))
                                            {
                                                list_pid.Add(item.Process.Id);
                                                CommonLogs.Debug(this, "[SaveLayout2] list_pid add " + item.Process.Id.ToString());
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

                        if (list_pid.Count > 0)
                        {
                            var list_pid_str = string.Join(",", list_pid);
                            if (!string.IsNullOrEmpty(list_pid_str))
                            {
                                Util.WriteString(layout_name, "child", list_pid_str, borderMain_iniFile, "utf-8");
                            }
                        }
                        else
                        {
                            // With no matching children, "child" is still written as an empty
                            // value, so the key always exists for the main process.
                            Util.WriteString(layout_name, "child", "", borderMain_iniFile, "utf-8");
                        }
                    }                    
                }
                else
                {
                    CommonLogs.Debug(this, "[SaveLayout2] pageName is empty");
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Each opened-window list item keeps a child PID in its Tag. Clicking it shows that
        /// process's main window and brings it to the front. A non-numeric Tag does nothing, and a
        /// PID that no longer exists throws, which is logged.
        /// </summary>
        private void Win_item_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var win_item = sender as OpenedWindowListItem;
                
                int pid_int;
                if (int.TryParse(win_item.Tag.ToString(), out pid_int))
                {
                    var child_process = Process.GetProcessById(pid_int);
                    var hMainWindow = child_process.MainWindowHandle;                    
                    Win32.ShowWindow(hMainWindow, Win32.SW_SHOW);
                    Win32.SetForegroundWindow(hMainWindow);
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Publishes CLOSE_WINDOW, which makes every child process exit in its topic handler while
        /// the main process ignores it. The method returns without waiting for the children to
        /// exit.
        /// </summary>
        public void CloseAllChildWindow()
        {
            try
            {
                TopicPublish(CLOSE_WINDOW);
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
    }
}
