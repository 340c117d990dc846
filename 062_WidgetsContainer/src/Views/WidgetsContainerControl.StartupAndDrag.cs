/*
 * Handles the widget container's startup, title-bar look and window dragging. On first load, the
 * handler seeds layout files, reads the command line to decide whether this process is a child
 * window, and if it is, ties its life to a parent process. It then picks the menu layout,
 * subscribes to quote topics and loads a layout or page. It also starts periodic timers and a
 * delayed silent-window step. State such as isChildWindow, MiniMode, workSpaceName and
 * m_silent_mode is set during parsing and read by the later steps, so the call order in the Loaded
 * handler matters. Dragging snaps the main window to nearby edges, and window positions are saved
 * after a 500 ms quiet period.
 */
using CommonServiceLocator;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using TCoreAPI;
using TCoreService;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : System.Windows.Controls.UserControl
    {
        private void GetWorkSpaceName()
        {
            try
            {
                CommonLogs.Debug(this, "[GetWorkSpaceName] start");
                // The whole command line is scanned, and only arguments starting with WINTYPE
                // switch this process into child-window handling; with none, isChildWindow keeps
                // its prior value and the main-app branch below runs.
                string[] args = Environment.GetCommandLineArgs();
                CommonLogs.Debug(this, "[GetWorkSpaceName] args=" + string.Join(" ", args));
                foreach (string arg in args)
                {
                    if (arg.StartsWith(WINTYPE))
                    {
                        // Setting this flag first lets the user info view be hidden at once and
                        // makes the later Loaded steps trim the menu and load the named layout
                        // instead of the last workspace.
                        isChildWindow = true;

                        CommonLogs.Debug(this, "1 isChildWindow=" + isChildWindow.ToString());
                        if (isChildWindow && UserInfoView.self != null)
                        {
                            UserInfoView.self.Visibility = Visibility.Collapsed;
                        }

                        CommonLogs.Debug(this, "[GetWorkSpaceName] isChildWindow=" + isChildWindow.ToString());

                        // A child window always starts out of mini mode, whatever the stored
                        // setting says.
                        MiniMode = 0;
                        // Only a comma-separated argument carries options, so Split(',')[1] always
                        // exists here; that second segment, with START_ARG removed, becomes the
                        // workspace name, and each segment is then tested against the known
                        // prefixes.
                        if (arg.Contains(","))
                        {
                            this.workSpaceName = arg.Split(',')[1].Replace(START_ARG, string.Empty);
                            foreach (string x in arg.Split(','))
                            {
                                if (x.StartsWith(START_REGIONTYPE))
                                {
                                    // An empty value after START_REGIONTYPE leaves
                                    // needStartRegionType unchanged, so only a non-empty region
                                    // type asks for one at start.
                                    start_regionType = x.Replace(START_REGIONTYPE, string.Empty);
                                    if (!string.IsNullOrEmpty(start_regionType))
                                    {
                                        needStartRegionType = true;
                                    }
                                }
                                else if (x.StartsWith(WINNAME))
                                {
                                    windowName = x.Replace(WINNAME, string.Empty);

                                    CommonLogs.Debug(this, "[GetWorkSpaceName] windowName=" + windowName);
                                }
                                else if (x.StartsWith(PAGENAME))
                                {
                                    // If the text after PAGENAME names an existing file, the full
                                    // path is kept; otherwise PAGE_FILE is stripped and the rest
                                    // is treated as a page name.
                                    string pageFileName = x.Substring(PAGENAME.Length);
                                    if (File.Exists(pageFileName))
                                    {
                                        pageName = pageFileName;
                                    }
                                    else
                                    {
                                        pageName = pageFileName.Replace(PAGE_FILE, string.Empty);
                                    }

                                    CommonLogs.Debug(this, "[GetWorkSpaceName] pageFileName=" + pageFileName + " pageName=" + pageName);
                                }
                                else if (x.StartsWith("PID=") && !bSingleWidgetApp)
                                {
                                    string pid = x.Replace("PID=", string.Empty);

                                    if (!string.IsNullOrEmpty(pid))
                                    {
                                        int value = 0;
                                        // A PID that does not parse as an int makes this process
                                        // kill itself below, because a child launched with a bad
                                        // parent id has nothing to follow.
                                        if (int.TryParse(pid, out value))
                                        {
                                            m_parent_pid = value;

                                            CommonLogs.Debug(this, "[GetWorkSpaceName] parent window pid=" + value.ToString());

                                            #region 父窗口程式若結束則此程式必須自動關閉
                                            try
                                            {
                                                // GetProcessById throws when no process has that id;
                                                // the error is only logged, and the null check below
                                                // then decides whether this process ends.
                                                parent_process = Process.GetProcessById(value);
                                            }
                                            catch (Exception ex)
                                            {
                                                CommonLogs.Error(this, ex);
                                            }
                                            if (parent_process != null)
                                            {
                                                try
                                                {
                                                    // Removing the handler before adding it keeps at
                                                    // most one subscription of Parent_process_Exited on
                                                    // this process object; EnableRaisingEvents must be
                                                    // true for Exited to fire at all.
                                                    parent_process.Exited -= Parent_process_Exited;
                                                    parent_process.EnableRaisingEvents = true;
                                                    parent_process.Exited += Parent_process_Exited;

                                                    CommonLogs.Debug(this, "[GetWorkSpaceName] parent process add Parent_process_Exited");
                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                }

                                                // Any earlier timer is disposed so only one liveness
                                                // check runs; the new one fires first after 10000 ms
                                                // and then every 600000 ms (ten minutes), as a
                                                // backup to the Exited event.
                                                if (timer_CheckParentProcessAlive != null)
                                                {
                                                    timer_CheckParentProcessAlive.Dispose();
                                                    timer_CheckParentProcessAlive = null;
                                                }
                                                CommonLogs.Debug(this, "[GetWorkSpaceName] timer_CheckParentProcessAlive start...");
                                                timer_CheckParentProcessAlive = new Timer(CheckParentProcessAlive, null, 10000, 600000);
                                            }
                                            else
                                            {
                                                CommonLogs.Debug(this, "[GetWorkSpaceName] parent process is null --> kill self process");
                                                // Killing ends the process at once, so the return
                                                // only matters if Kill does not stop this thread.
                                                Process.GetCurrentProcess().Kill();
                                                return;
                                            }
                                            #endregion
                                        }
                                        else
                                        {
                                            CommonLogs.Debug(this, "[GetWorkSpaceName] parent window id is invalid --> kill self process");
                                            Process.GetCurrentProcess().Kill();
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        // With no WINNAME segment, the window name falls back to the
                        // MdiContainerSettings stored under the workspace name, if any.
                        if (string.IsNullOrEmpty(windowName))
                        {
                            MdiContainerSettings m_MdiContainerSettings = ConfigStore.GetPublicConfig<MdiContainerSettings>(workSpaceName);
                            if (m_MdiContainerSettings != null)
                            {
                                windowName = m_MdiContainerSettings.WindowName;

                                CommonLogs.Debug(this, "[GetWorkSpaceName] windowName=" + windowName);
                            }
                        }

                        int processId = Process.GetCurrentProcess().Id;
                        // The message is a comma-separated list of KEY=value pairs on
                        // ProcessMessageTopic, telling listeners this child's PID, workspace id,
                        // region type, window name and silent mode; for example, PID 4321 and
                        // workspace abc give "CHILD_WIN_PID=4321,GUID=abc,...".
                        TopicPublish("CHILD_WIN_PID=" + processId + ",GUID=" + workSpaceName + ",StartRegionType=" + start_regionType + ",WINNAME=" + windowName + ",SILENTMODE=" + m_silent_mode);
                        // Only silent mode 1 also announces itself on SilentModePlatform, with a
                        // one-element tuple holding 1.
                        if (m_silent_mode == 1)
                        {
                            object data = System.Tuple.Create(1);
                            SilentModePlatform.Publish(data);
                            CommonLogs.Debug(this, "SilentModePlatform Publish 1");
                        }
                    }
                }

                // The main app resolves MiniMode from settings instead of forcing it to 0.
                if (!isChildWindow)
                {
                    try
                    {
                        MdiContainerSettings setting = ConfigStore.GetPublicConfig<MdiContainerSettings>("page_last");
                        // A stored page_last with zero width and zero height forces mini mode off,
                        // and writing 0 to the INI makes the read below return 0 as well.
                        if (setting != null && setting.Height == 0 && setting.Width == 0)
                        {
                            MiniMode = 0;

                            TCoreAPI.Util.WriteString("WidgetsContainerControl", "Master2_MiniMode", MiniMode.ToString(), UserSettingINI, "utf-8");
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonLogs.Error(this, ex);
                    }

                    if (TCSystemName.StartsWith("mctrader"))
                    {
                        int miniMode = 0;
                        // The INI value wins when it parses as an int; an empty or non-numeric
                        // value falls back to the app-wide stored value, which defaults to "1" for
                        // system names starting with "mctrader" and "0" otherwise.
                        if (int.TryParse(TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024), out miniMode))
                        {
                            MiniMode = miniMode;
                        }
                        else
                        {
                            int.TryParse(Func.GetAppGlobalPermanentData("Master2_MiniMode", "1", true), out MiniMode);
                        }

                        // For the mctrader systems the resolved value is published back through
                        // App_SetAppGlobalPermanentData as a compact JSON object with Key and
                        // Value.
                        var jparam = new JObject();
                        jparam["Key"] = "Master2_MiniMode";
                        jparam["Value"] = MiniMode.ToString();
                        object result = null;
                        ConnectChecker.QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, jparam.ToString(Formatting.None), ref result);
                    }
                    else
                    {
                        int miniMode = 0;
                        if (int.TryParse(TCoreAPI.Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024), out miniMode))
                        {
                            MiniMode = miniMode;
                        }
                        else
                        {
                            int.TryParse(Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true), out MiniMode);
                        }
                    }

                    // Mode 1 switches the window into mini mode right away; in any other mode, the
                    // mini-mode title button is shown and wired only when Master2_MiniModeSwitch
                    // is "1" (its default).
                    if (MiniMode == 1)
                    {
                        CommonLogs.Debug(this, "ChangeMode...1");
                        ChangeMode(false);
                    }
                    else
                    {
                        Button btn_miniMode = Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (btn_miniMode != null)
                        {
                            if (Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1", false) == "1")
                            {
                                btn_miniMode.Visibility = Visibility.Visible;
                                // This handler is added on every call that reaches here; the
                                // isInitialized guard in the Loaded handler keeps that to one
                                // call.
                                btn_miniMode.PreviewMouseLeftButtonUp += I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                btn_miniMode.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the rest of the parsing, so flags set before the failure
                // stay and later ones keep their defaults.
                CommonLogs.Error(this, ex);
            }
        }

        private void SetWindowTitle()
        {
            try
            {
                // The replay suffix is added only when the quote type is BYOTHER.
                if (_gobalSetting.QuoteType != QuoteTypeEnum.BYIB && _gobalSetting.QuoteType == QuoteTypeEnum.BYOTHER)
                {
                    System.Windows.Controls.Label mainTitle = Prop.MainWindow.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label;
                    String append = " (" + Func.GetResource("WidgetsContainer.Replay", "重播").ToString() + ")";
                    // The Contains check keeps the suffix from being appended twice when this runs
                    // again, and the window's own Title is kept equal to the label text.
                    if (!mainTitle.Content.ToString().Contains(append))
                    {
                        mainTitle.Content = mainTitle.Content?.ToString() + append;
                        Application.Current.MainWindow.Title = mainTitle.Content.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 用來檢查另一程式是否還在執行(使用Windows定時器調用)
        /// 若沒有執行則結束此程序
        /// </summary>
        /// <param name="state"></param>
        private void CheckParentProcessAlive(object state)
        {
            // A single-widget app has no parent to follow, so the check does nothing.
            if (bSingleWidgetApp)
            {
                return;
            }

            CommonLogs.Debug(this, "[CheckParentProcessAlive] start... m_parent_pid=" + m_parent_pid.ToString());

            #region 父窗口程式若結束則此程式必須自動關閉
            // A local is used here, so each tick looks the PID up again instead of trusting the
            // process object from startup.
            Process parent_process = null;
            // A PID of 0 means no parent was recorded, which also leads to self-termination below.
            if (m_parent_pid != 0)
            {
                try
                {
                    parent_process = Process.GetProcessById(m_parent_pid);
                    CommonLogs.Debug(this, "[CheckParentProcessAlive] parent process (" + m_parent_pid.ToString() + ") is alive");
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }

            // This runs on a thread-pool timer thread, so Kill ends the process without going
            // through the UI thread.
            if (parent_process == null)
            {
                CommonLogs.Debug(this, "[CheckParentProcessAlive] parent process is null --> kill self process");
                Process.GetCurrentProcess().Kill();
            }
            #endregion
        }

        private void TopicPublish(string strParam)
        {
            object result = null;
            // Publishes on ProcessMessageTopic with 0 as the second argument; the result out-value
            // is ignored.
            ConnectChecker.QuoteAPI.TopicPublish(ProcessMessageTopic, 0, strParam, ref result);
        }

        private void Parent_process_Exited(object sender, EventArgs e)
        {
            // Exited is raised off the UI thread; every exception is logged so the handler never
            // throws back into the process-event machinery.
            try
            {
                if (bSingleWidgetApp)
                {
                    return;
                }

                CommonLogs.Debug(this, "[Parent_process_Exited] start");

                // Only non-silent windows (mode 0) save their state before exiting; silent ones
                // are killed without saving.
                if (m_silent_mode == 0)
                {
                    // The last-workspace path is taken before SavePage runs, so SaveLayout2 gets
                    // the value as it was when the handler started.
                    string last_page_path = workSpaceName_last;
                    SavePage(true, "");

                    CommonLogs.Debug(this, "call SaveLayout2...........1");
                    SaveLayout2(last_page_path);
                }

                CommonLogs.Debug(this, "[Parent_process_Exited] kill self process");
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        public override void OnApplyTemplate()
        {
            // The title-bar buttons belong to the main window, not this control, so they are found
            // by name there and may be null; ChangeThemeColor must run after these lookups because
            // it restyles them.
            CloseButton = Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
            MaximizeButton = Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
            MinimizeButton = Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
            MinimodeButton = Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;

            ChangeThemeColor();
        }

        /// <summary>
        /// Prism外框改為白色
        /// </summary>
        private void ChangeThemeColor()
        {
            try
            {
                // The dark theme keeps the default styles, so nothing below runs for it.
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    return;
                }

                m_expireType = int.MinValue;

                // Each button present gets its white-style counterpart; FindResource throws on a
                // missing key, and the catch then skips every later step.
                if (CloseButton != null)
                {
                    CloseButton.Style = this.FindResource("CloseButtonStyle_white") as Style;
                }
                if (MaximizeButton != null)
                {
                    MaximizeButton.Style = this.FindResource("MaximizeButtonStyle_white") as Style;
                }
                if (MinimizeButton != null)
                {
                    MinimizeButton.Style = this.FindResource("MinimizeButtonStyle_white") as Style;
                }
                if (MinimodeButton != null)
                {
                    MinimodeButton.Style = this.FindResource("MinimodeButtonStyle_white") as Style;
                }

                System.Windows.Controls.Grid grid = Prop.MainWindow.FindName("BorderGrid") as System.Windows.Controls.Grid;
                if (grid != null)
                {
                    // The first child of BorderGrid is taken as the outer border and gets the grid
                    // border and menu background brushes.
                    System.Windows.Controls.Border border = grid.Children[0] as System.Windows.Controls.Border;
                    border.BorderBrush = Func.GetResource("DataGridBorder", null) as SolidColorBrush;
                    border.Background = Func.GetResource("MenuBG", null) as SolidColorBrush;
                }

                if (UserInfoView.self != null)
                {
                    // Member id and title text use the data-grid foreground so they stay readable
                    // against the lighter frame.
                    UserInfoView.self.text_memberID.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                }

                System.Windows.Controls.Label mainTitle = Prop.MainWindow.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label;
                if (mainTitle != null)
                {
                    mainTitle.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void WidgetsContainerControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonLogs.Debug(this, "[WidgetsContainerControl_Loaded] isInitialized=" + isInitialized.ToString());

                #region 只做一次的初始設定內容===開始

                // Loaded can be raised more than once for the same control, so the one-time setup
                // is guarded by isInitialized.
                if (!isInitialized)
                {
                    isInitialized = true;

                    // The window reference is kept for later handlers such as drag completion and
                    // position saving.
                    thisWindow = Window.GetWindow(this);
                    thisWindow.StateChanged += ThisWindow_StateChanged;

                    #region 建立Layout檔案
                    if (!isChildWindow)
                    {
                        // Layout files live in a WorkSpace folder next to the entry assembly; the
                        // folder is created if absent.
                        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        if (!Directory.Exists(fileInfo.Directory.FullName + "\\WorkSpace"))
                        {
                            Directory.CreateDirectory(fileInfo.Directory.FullName + "\\WorkSpace");
                        }

                        string ini_path = fileInfo.Directory.FullName + "\\WorkSpace\\Layout.ini";
                        // The defaults are copied only when the target is missing, so existing
                        // Layout.ini and page_last files are never overwritten.
                        if (!File.Exists(ini_path))
                        {
                            string default_path = fileInfo.Directory.FullName + "\\Layout_default.ini";
                            if (File.Exists(default_path))
                            {
                                File.Copy(default_path, ini_path);
                            }
                        }

                        ini_path = fileInfo.Directory.FullName + "\\WorkSpace\\page_last";
                        if (!File.Exists(ini_path))
                        {
                            string default_path = fileInfo.Directory.FullName + "\\page_default";
                            if (File.Exists(default_path))
                            {
                                File.Copy(default_path, ini_path);
                            }
                        }
                    }
                    #endregion

                    #region GetWorkSpaceName
                    // Parsing must come before SetStyle, InitializeMenu and SetLayoutStyle,
                    // because it sets isChildWindow and MiniMode, which decide the menu and layout
                    // chosen below.
                    GetWorkSpaceName();
                    InsertUserInfoViewToMainWindow();
                    #endregion

                    SetStyle();
                    InitializeMenu();
                    SetLayoutStyle();

                    // Both quote channels are hooked; the factory service may be null, in which
                    // case only the QuoteAPI topic handler and subscriptions are set.
                    _quoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
                    if (_quoteService != null)
                    {
                        _quoteService.OnSetTopic += OnSetTopic;
                        _quoteService.OnInitialized += QuoteService_OnInitialized;
                    }
                    ConnectChecker.QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
                    // ProcessMessageTopic is subscribed along with the app topics, so messages
                    // such as the child PID announcement reach this process too.
                    foreach (string topic in new[] { "App_Issue", "App_VipApp", "App_DCoreExpireAt", "App_WingModel", "App_COM", ProcessMessageTopic })
                        ConnectChecker.QuoteAPI.TopicSub(topic);
                    _symbolInfoService = ServiceLocator.Current.GetInstance<ISymbolInfoService>();

                    thisWindow.Closing += ThisWindow_Closing;
                    thisWindow.LocationChanged += ThisWindow_LocationChanged;
                    thisWindow.SizeChanged += ThisWindow_SizeChanged1;
                    System.Windows.Controls.Primitives.Thumb DragThumb = Prop.MainWindow.FindName("DragThumb") as Thumb;
                    if (DragThumb != null)
                    {
                        DragThumb.DragDelta += DragThumb_DragDelta;
                        DragThumb.DragCompleted += DragThumb_DragCompleted;
                    }

                    // The extra size handler is attached only for a single-widget app.
                    if (bSingleWidgetApp)
                    {
                        thisWindow.SizeChanged += ThisWindow_SizeChanged;
                    }

                    LoadFavoriteList();

                    #region EnableMultiWindow
                    // Master2_EnableMultiWindow set to "0" hides the whole File menu; any other
                    // value, including the default "1", leaves it shown.
                    if (Func.GetAppGlobalPermanentData("Master2_EnableMultiWindow", "1", false) == "0") //Disable MultiWindow
                    {
                        this.menuItem_file.Visibility = Visibility.Collapsed;
                    }
                    #endregion

                    #region ChildWindow
                    // Child and single-widget windows keep only the arrange and Exit entries of
                    // the File menu; untagged items and other tags are collapsed.
                    if (isChildWindow || bSingleWidgetApp)
                    {
                        foreach (var item in this.menuItem_file.Items)
                        {
                            Separator separator = item as Separator;
                            if (separator != null)
                            {
                                // The arrange separator is squeezed to zero height and the exit
                                // separator is left as is; every other separator is collapsed.
                                if (separator == separator_arrange)
                                {
                                    separator.Height = 0;
                                }
                                else if (separator == separator_exit)
                                {
                                    //Do nothing
                                }
                                else
                                {
                                    separator.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                MenuItem menuItem = item as MenuItem;
                                if (menuItem != null)
                                {
                                    if (menuItem.Tag == null)
                                    {
                                        menuItem.Visibility = Visibility.Collapsed;
                                    }
                                    else if (menuItem.Tag.ToString() != "ArrangeTiled"
                                        && menuItem.Tag.ToString() != "ArrangeHorizontal"
                                        && menuItem.Tag.ToString() != "ArrangeVertical"
                                        && menuItem.Tag.ToString() != "ArrangeCascade"
                                        && menuItem.Tag.ToString() != "Exit")
                                    {
                                        menuItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                        this.btn_message.Visibility = Visibility.Collapsed;
                        this.btn_rtd.Visibility = Visibility.Collapsed;

                        #region 指定Layout名稱與視窗的名稱
                        // A page name from the command line takes priority; without one, the
                        // workspace named on the command line is loaded as a layout.
                        if (!string.IsNullOrEmpty(pageName))
                        {
                            ShowLoadLayoutErrorMsg(LoadLayout(pageName, LoadLayoutType.Page));
                        }
                        else
                        {
                            ShowLoadLayoutErrorMsg(LoadLayout(workSpaceName, LoadLayoutType.Layout));
                        }

                        if (!string.IsNullOrEmpty(windowName))
                        {
                            (Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = windowName.Replace("_last", "");
                            Window.GetWindow(this).Title = windowName.Replace("_last", "");
                            SetWindowTitle();
                        }
                        #endregion
                    }
                    #endregion
                    #region MainApp
                    else
                    {
                        // The main app clears temp data and sets up workspace settings before
                        // loading the last saved layout.
                        ClearTempDataFile();

                        InitializeWorkSpaceSettings();

                        ShowLoadLayoutErrorMsg(LoadLayout(workSpaceName_last, LoadLayoutType.Layout));
                    }
                    #endregion

                    #region 開啟Widget事件
                    // Widget-open requests arrive through this event platform and go to
                    // OnOpenWidget; the order-type matrix platform is only fetched here.
                    openWidgetEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelEnum_WidgetOpen);
                    openWidgetEventPlatform.Subscribe(OnOpenWidget);
                    #endregion
                    orderTypeMatrixUpdateEventPlatform = WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelEnum_OrderTypeMatrixUpdate);

                    #region Loaded below
                    // The menu clock updates every 1000 ms from the start, and GCCollect runs at
                    // once and then every 3600000 ms (one hour).
                    menuTimeTimer = new Timer(UpdateMenuTime, null, 0, 1000);

                    gcTimer = new Timer(GCCollect, null, 0, 3600000);
                    #endregion

                    #region 預先開啟第一個頁面
                    // A first child widget page is opened before the delayed work starts.
                    StartNewChildWidget();
                    #endregion

                    #region 延遲啟動工作
                    // A background thread waits start_silent_window_delay_time ms (no wait when it
                    // is 0 or less) and then hands PrepareSilentWindow back to the UI thread
                    // through the dispatcher, so the silent window is prepared only in the main
                    // app and only after startup has settled.
                    new Thread(new ThreadStart(() =>
                    {
                        if (start_silent_window_delay_time > 0)
                        {
                            Thread.Sleep(start_silent_window_delay_time);
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (!isChildWindow)
                                {
                                    PrepareSilentWindow(0);
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        }));
                    })).Start();
                    #endregion

                    // A single-widget app hides the menu grid; in silent mode 2 it stops before
                    // auto-loading its widget.
                    if (bSingleWidgetApp)
                    {
                        this.grid_menu.Visibility = Visibility.Collapsed;

                        if (m_silent_mode == 2)
                        {
                            return;
                        }

                        ResolveAutoLoadWiget();
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                // The top of the working area of the screen that holds the main window is read, so
                // in mini mode the window snaps up to that edge when a drag ends.
                var workingArea = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle).WorkingArea.Top;
                if (MiniMode == 1)
                {
                    thisWindow.Top = workingArea;
                }
            }
            catch
            {
                //Do nothing
            }
        }

        /// <summary>
        /// 5百毫秒內沒有變更則存視窗位置到cfg檔內
        /// </summary>
        private void StartSaveWinPositionTimer()
        {
            // Debounce: every call restarts a one-shot 500 ms timer (period 0 means no repeat), so
            // the position is saved only after 500 ms without further moves; calls at 0, 200 and
            // 400 ms lead to one save at about 900 ms.
            if (saveTimer == null)
            {
                saveTimer = new Timer(SaveWinPosition, null, 500, 0);
            }
            else
            {
                saveTimer.Change(500, 0);
            }
        }

        private void SaveWinPosition(object state)
        {
            // Disposing and clearing the timer here makes the next StartSaveWinPositionTimer call
            // create a fresh one.
            if (saveTimer != null)
            {
                saveTimer.Dispose();
                saveTimer = null;
            }

            // The timer callback runs on a pool thread, so window properties are read on the UI
            // thread through the dispatcher.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
            double top0 = thisWindow.Top;
            double top1 = thisWindow.Top + thisWindow.ActualHeight;
            double left0 = thisWindow.Left;
            double left1 = thisWindow.Left + thisWindow.ActualWidth;
            // The value is stored under the current process id section, keyed by this control's
            // hash code, as "top,bottom,left,right"; Top 100, height 300, Left 50 and width 400
            // give "100,400,50,450".
            TCoreAPI.Util.WriteString(CurrentProcessId, this.GetHashCode().ToString(), top0 + "," + top1 + "," + left0 + "," + left1, win_position_file, "utf-8");
            }));
        }

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A maximized window is not moved by the thumb.
            if (Prop.MainWindow.WindowState != WindowState.Maximized)
            {
                double top0 = Prop.MainWindow.Top + e.VerticalChange;
                double left0 = Prop.MainWindow.Left + e.HorizontalChange;
                // When dragging up and to the left, a target of exactly (0,0) is skipped and the
                // window stays put for that step.
                if (e.HorizontalChange < 0 && e.VerticalChange < 0)
                {
                    if (top0 == 0 && left0 == 0)
                    {
                        return;
                    }
                }

                bool bResetAlignment = false;
                // A gap of more than 500 ms since the last delta counts as a new drag: the cached
                // alignment lists are cleared and the edge lookups are told to rebuild them;
                // shorter gaps reuse the cache.
                if (DateTime.Now.Subtract(drag_time).TotalMilliseconds > 500) //開始drag
                {
                    drag_time = DateTime.Now;

                    list_alignmentHeightList.Clear();
                    list_alignmentWidthList.Clear();

                    bResetAlignment = true;
                }
                else //drag中
                {
                    drag_time = DateTime.Now;
                }

                // The nearest horizontal lines for the top and bottom edges and the nearest
                // vertical lines for the left and right edges are looked up; double.MaxValue means
                // none was found, and any missing one disables snapping for this step.
                double top0Closet = GetDetachWindowHorizontalCloset(top0, bResetAlignment);
                double top1Closet = GetDetachWindowHorizontalCloset(top0 + Prop.MainWindow.ActualHeight, bResetAlignment);

                double left0Closet = GetDetachWindowVerticalCloset(left0, bResetAlignment);
                double left1Closet = GetDetachWindowVerticalCloset(left0 + Prop.MainWindow.ActualWidth, bResetAlignment);

                if (top0Closet != double.MaxValue && top1Closet != double.MaxValue && left0Closet != double.MaxValue && left1Closet != double.MaxValue)
                {
                    double y0 = Math.Abs(top0 - top0Closet);
                    double y1 = Math.Abs(top0 + Prop.MainWindow.ActualHeight - top1Closet);
                    double x0 = Math.Abs(left0 - left0Closet);
                    double x1 = Math.Abs(left0 + Prop.MainWindow.ActualWidth - left1Closet);

                    if (y0 < y1)
                    {
                        if (y0 < StickyDistance)
                        {
                            top0 = top0Closet;
                        }
                    }
                    else
                    {
                        if (y1 < StickyDistance)
                        {
                            // Snapping the bottom edge moves the top so that top plus height lands
                            // on the line.
                            top0 = top1Closet - Prop.MainWindow.ActualHeight;
                        }
                    }

                    if (x0 < x1)
                    {
                        if (x0 < StickyDistance)
                        {
                            left0 = left0Closet;
                        }
                    }
                    else
                    {
                        if (x1 < StickyDistance)
                        {
                            left0 = left1Closet - Prop.MainWindow.ActualWidth;
                        }
                    }
                }

                // The window is moved to the possibly snapped position even when no line was close
                // enough.
                Prop.MainWindow.Top = top0;
                Prop.MainWindow.Left = left0;
            }
        }

        private void SetLayoutStyle()
        {
            // The compact layout is used when Master2_MenuStyle is "0" or mini mode is on; the
            // full layout needs style "1" with MiniMode 0; any other combination leaves the layout
            // unchanged.
            if (Master2_MenuStyle == "0" || MiniMode == 1)
            {
                this.line_top.Visibility = Visibility.Collapsed;
                this.PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel_MiniMode"] as ItemsPanelTemplate;
                this.stackPanel_function.Orientation = Orientation.Horizontal;
                this.stackPanel_function.HorizontalAlignment = HorizontalAlignment.Right;
                this.stackPanel_function.UpdateLayout();
                this.main_grid.ColumnDefinitions[0].Width = new GridLength(0);
                this.stackPanel_buttons.Orientation = Orientation.Horizontal;
                this.stackPanel_buttons.HorizontalAlignment = HorizontalAlignment.Right;
                this.stackPanel_buttons.VerticalAlignment = VerticalAlignment.Center;
                this.stackPanel_buttons.Margin = new Thickness(5, 0, 5, 0);
                this.stackPanel_function.Orientation = Orientation.Horizontal;
                // In compact mode, grid_menu leaves the main grid and is handed to the MDI
                // container as its menu, and the first column shrinks to 0 width so nothing is
                // left behind.
                this.main_grid.Children.Remove(this.grid_menu);
                this.PART_MdiContainer.Menu = this.grid_menu;
                this.btn_save.Height = 17;
                this.btn_save.Margin = new Thickness(0, 0, 7, 2);
                this.btn_autoResize.Height = 15;
                this.btn_autoResize.Width = 15;
                this.btn_autoResize.Margin = new Thickness(0, 0, 0, 0);
                // Mini mode gives the account button a height of 17 instead of 18; all other sizes
                // match the non-mini compact style.
                if (MiniMode == 1)
                {
                    this.btn_account.Height = 17;
                    this.btn_account.Width = 18;
                    this.btn_account.Margin = new Thickness(5, 0, 0, 1);
                }
                else
                {
                    this.btn_account.Height = 18;
                    this.btn_account.Width = 18;
                    this.btn_account.Margin = new Thickness(5, 0, 0, 1);
                }
                this.btn_tradeGroup.Height = 17;
                this.btn_tradeGroup.Width = 18;
                this.btn_tradeGroup.Margin = new Thickness(5, 0, 0, 3);
                this.btn_message.Height = 18;
                this.btn_message.Width = 18;
                this.btn_message.Margin = new Thickness(5, 0, 0, 3);
                this.btn_rtd.Height = 16;
                this.btn_rtd.Width = 18;
                this.btn_rtd.Margin = new Thickness(5, 0, 0, 4);
                this.text_localTime.Margin = new Thickness(10, 0, 2, 0);
                this.text_localTime.VerticalAlignment = VerticalAlignment.Center;
                this.border_light.Margin = new Thickness(7, 0, 0, 0);
                this.border_light.VerticalAlignment = VerticalAlignment.Center;

                this.line_menu_buttons_1.Visibility = Visibility.Collapsed;
                this.line_menu_buttons_2.Visibility = Visibility.Visible;
            }
            else if (Master2_MenuStyle == "1" && MiniMode == 0)
            {
                this.line_top.Visibility = Visibility.Visible;
                this.PART_Menu.ItemsPanel = this.Resources["MyMenuItemsPanel"] as ItemsPanelTemplate;
                this.stackPanel_function.Orientation = Orientation.Vertical;
                this.stackPanel_function.HorizontalAlignment = HorizontalAlignment.Center;
                this.stackPanel_function.UpdateLayout();
                this.main_grid.ColumnDefinitions[0].Width = new GridLength(40);
                this.stackPanel_buttons.Orientation = Orientation.Vertical;
                this.stackPanel_buttons.HorizontalAlignment = HorizontalAlignment.Right;
                this.stackPanel_buttons.VerticalAlignment = VerticalAlignment.Bottom;
                this.stackPanel_buttons.Margin = new Thickness(0, 0, 0, 5);
                this.stackPanel_function.Orientation = Orientation.Vertical;
                // The full layout takes the menu back from the MDI container and re-adds grid_menu
                // only if it is absent, since adding an element the grid already holds would
                // throw.
                this.PART_MdiContainer.Menu = null;
                if (!main_grid.Children.Contains(this.grid_menu))
                {
                    main_grid.Children.Add(this.grid_menu);
                }
                this.btn_save.Height = 24;
                this.btn_save.Margin = new Thickness(0, 0, 2, 5);
                this.btn_autoResize.Height = 19;
                this.btn_autoResize.Width = 20;
                this.btn_autoResize.Margin = new Thickness(1, 2, 0, 5);
                this.btn_account.Height = 22;
                this.btn_account.Width = 22;
                this.btn_account.Margin = new Thickness(5, 1, 5, 5);
                this.btn_tradeGroup.Height = 22;
                this.btn_tradeGroup.Width = 22;
                this.btn_tradeGroup.Margin = new Thickness(6, 1, 5, 5);
                this.btn_message.Height = 22;
                this.btn_message.Width = 22;
                this.btn_message.Margin = new Thickness(3, 1, 5, 5);
                this.btn_rtd.Height = 22;
                this.btn_rtd.Width = 22;
                this.btn_rtd.Margin = new Thickness(3, 1, 5, 5);
                this.text_localTime.Margin = new Thickness(5, 2, 5, 0);
                this.text_localTime.VerticalAlignment = VerticalAlignment.Top;
                this.border_light.Margin = new Thickness(0, 2, 10, 0);
                this.border_light.VerticalAlignment = VerticalAlignment.Top;

                this.line_menu_buttons_1.Visibility = Visibility.Visible;
                this.line_menu_buttons_2.Visibility = Visibility.Collapsed;

                #region Add Style
                menuItem_file.Style = style_Page;
                menuItem_apps.Style = style_Apps;
                menuItem_setting.Style = style_Setting;
                menuItem_help.Style = style_Help;
                #endregion

                #region Top Menu Convert to Popup
                // Each top menu is turned into a popup; only the Apps popup gets an Opened
                // handler, removed first so it is attached at most once.
                ConvertMenuToPopup(menuItem_file);
                Popup popup_app = ConvertMenuToPopup(menuItem_apps);
                popup_app.Opened -= P_Opened;
                popup_app.Opened += P_Opened;

                ConvertMenuToPopup(menuItem_setting);
                ConvertMenuToPopup(menuItem_help);
                #endregion
            }
        }

        private void P_Opened(object sender, EventArgs e)
        {
            // The app menu items are refilled each time the Apps popup opens, so the list reflects
            // the state at that moment.
            AddAppMenuItems();
        }
    }
}
