/*
 * Part of the main control's static logic. It restores and resizes the main window within the
 * stored working-area bounds and saves the size when a resize drag ends. It connects to the TCore
 * service on a background STA thread, waiting up to 90 seconds for the update-check flag. On
 * success it hands off to AfterTCoreConnected; on failure it retries or ends the process. Once
 * connected it finds the TCore process and reacts to its exit by showing a crash alert and ending
 * the Apps process. Other helpers restart the manager through a launcher, publish broker and
 * pass-code settings through memberAPI, and resolve Common.version_type from stored settings.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using TCoreAPI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using TCoreAPILib;
using System.Windows.Threading;
using CefSharp;
using System.Windows.Media;
using System.Security.Principal;
using Microsoft.Win32;
namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Runs only when the stored FullScreen value is "0". X and Y are restored separately. Each
        /// is kept if the window fits inside the Common working-area bounds; otherwise it is
        /// clamped to the nearer edge. For example, with left=0, right=1920, ActualWidth=800 and a
        /// saved x=1500, the right edge would be 2300 &gt; 1920, so x becomes 1920-800=1120.
        /// </summary>
        private static void RestoreWindowPosition()
        {
            try
            {
                // Any failure, including a stored position that double.Parse rejects, falls
                // through to the catch and only logs, leaving the window where it is.
                if (Func.GetAppPermanentData<string>("FullScreen", "0") == "0")
                {
                    double x = double.Parse(Func.GetAppPermanentData("WindowPositionX", "-1").ToString());
                    double y = double.Parse(Func.GetAppPermanentData("WindowPositionY", "-1").ToString());
                    Func.SystemLogger(Define.LogStatus.Debug, "MainContent", "[RestoreWindowPosition] x=" + x.ToString() + " y=" + y.ToString() + " workingArea_left=" + Common.workingArea_left.ToString() + " workingArea_right=" + Common.workingArea_right.ToString());
                    // The defaults of -1 mean nothing was ever saved. A genuinely saved position
                    // of exactly (-1,-1) would also be treated as unsaved.
                    if (x == -1 && y == -1) // 從來沒存過位置資訊, 用既有寬度設定位置在畫面中央
                    {
                        // Vertically it is placed 200 pixels above the primary screen's centre
                        // rather than truly centred, since the height is not used. Horizontally it
                        // is centred using Width.
                        Prop.MainWindow.Top = (SystemParameters.PrimaryScreenHeight / 2) - 200;
                        Prop.MainWindow.Left = (SystemParameters.PrimaryScreenWidth / 2) - (Prop.MainWindow.Width / 2);
                        Prop.MainWindow.BorderThickness = new Thickness(1);
                        Prop.MainWindow.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#575757") as System.Windows.Media.SolidColorBrush;
                    }
                    else
                    {
                        if (x >= Common.workingArea_left && (x + Application.Current.MainWindow.ActualWidth) <= Common.workingArea_right)
                        {
                            Application.Current.MainWindow.Left = x;
                            Func.SystemLogger(Define.LogStatus.Debug, "MainContent", "[RestoreWindowPosition] 1 x=" + x.ToString());
                        }
                        else
                        {
                            // The left edge is checked first. A window wider than the whole
                            // working area is therefore pinned to the left edge, not the right.
                            if (x < Common.workingArea_left)
                                x = Common.workingArea_left;
                            else if ((x + Application.Current.MainWindow.ActualWidth) > Common.workingArea_right)
                                x = Common.workingArea_right - Application.Current.MainWindow.ActualWidth;
                            Application.Current.MainWindow.Left = x;
                            Func.SystemLogger(Define.LogStatus.Debug, "MainContent", "[RestoreWindowPosition] 2 x=" + x.ToString());
                        }
                        // Same clamping as for x, using top/bottom and ActualHeight; the top edge
                        // wins when the window is taller than the area.
                        if (y >= Common.workingArea_top && (y + Application.Current.MainWindow.ActualHeight) <= Common.workingArea_bottom)
                        {
                            Application.Current.MainWindow.Top = y;
                            Func.SystemLogger(Define.LogStatus.Debug, "MainContent", "[RestoreWindowPosition] 1 y=" + y.ToString());
                        }
                        else
                        {
                            if (y < Common.workingArea_top)
                                y = Common.workingArea_top;
                            else if ((y + Application.Current.MainWindow.ActualHeight) > Common.workingArea_bottom)
                                y = Common.workingArea_bottom - Application.Current.MainWindow.ActualHeight;
                            Application.Current.MainWindow.Top = y;
                            Func.SystemLogger(Define.LogStatus.Debug, "MainContent", "[RestoreWindowPosition] 2 y=" + y.ToString());
                        }
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }

        }

        /// <summary>
        /// Saves the size once, when the resize gesture ends, not on every DragDelta step.
        /// </summary>
        private static void thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            SaveWindowSize();
        }

        /// <summary>
        /// Resizes the main window from a Thumb whose Tag holds the edge letters. "L" and "R" are
        /// checked independently, so a Tag containing both applies both adjustments in the same
        /// step. The width is always clamped to MinWidth..MaxWidth.
        /// </summary>
        private static void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            try
            {
                var thumb = (System.Windows.Controls.Primitives.Thumb)sender;

                // A Thumb with no Tag string leaves alignment null, so Contains throws and the
                // catch just logs, with no resize.
                string alignment = (string)thumb.Tag;
                // Using the alignment Property to determine which direction the adorned element will grow/shrink in
                // The Thumb's positioning determines where the width/height changes will occur
                if (alignment.Contains("L")) // Left -- Width and Horizontal Position will change as we are not anchored to the left
                {
                    double previousWidth = Application.Current.MainWindow.Width;
                    // Dragging the left edge leftwards gives a negative HorizontalChange, which
                    // widens the window. For example, ActualWidth 800 with a change of -50 gives
                    // 850 before clamping.
                    double newWidth = Math.Min(Math.Max(Application.Current.MainWindow.MinWidth,
                      Application.Current.MainWindow.ActualWidth - e.HorizontalChange), Application.Current.MainWindow.MaxWidth);
                    // Left moves by the width difference, so the right edge stays put: 800→850
                    // shifts Left by -50. If clamping stops the growth, the difference is 0 and
                    // the window does not creep.
                    Application.Current.MainWindow.Left += previousWidth - newWidth;
                    Application.Current.MainWindow.Width = newWidth;
                }
                if (alignment.Contains("R")) // Right -- We are anchored left so only width will change
                {
                    Application.Current.MainWindow.Width = Math.Min(Math.Max(Application.Current.MainWindow.MinWidth,
                      Application.Current.MainWindow.ActualWidth + e.HorizontalChange),
                      Application.Current.MainWindow.MaxWidth);
                }

                // Make sure nothing else, like a Canvas, tries to interpret the Drag as a move operation
                e.Handled = true;
            }
            catch (Exception ex) { Func.SystemLogger(ex); }
        }

        /// <summary>
        /// Handles the OS clock-change event by broadcasting a "SystemTimeChanged" topic through
        /// memberAPI with code 0, an empty string and a null argument, so other components can
        /// react to host time correction.
        /// </summary>
        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, "MainContent", "[SystemEvents_TimeChanged] send topic SystemTimeChanged");

                object arg = null;
                memberAPI.TopicPublish("SystemTimeChanged", 0, "", ref arg); //主機校時時報
            }
            catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
        }

        /// <summary>
        /// Restarts the whole manager. It kills the Apps and TCore processes, launches a new copy,
        /// then kills the current process, so nothing after Process.Start effectively runs except
        /// the mouse-hook release. With bForceKillTCore set, that value is passed on to the TCore
        /// KillProcess call.
        /// </summary>
        public static void ReStartAppManager(bool bForceKillTCore = false)
        {
            try
            {                
                Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[ReStartAppManager]");
                
                // No restart happens while a user is logged in and CheckMCRunning(false, false)
                // reports true.
                if (login_id != "" && CheckMCRunning(false, false))
                {                    
                    return;
                }

                if (Common.UseLocalLogin != "1") // 遠端登入, 顯示與券商主機連接中的視窗
                {
                    // The pre-load dialog is shown non-modally. A ShowDialog call would block this
                    // thread and the later steps, including ConnectTCore in the new instance flow.
                    DialogWindow viewShow = new DialogWindow((int)DialogWindow.WINDOW_MODE.PreLoad, false);
                    // Setting Owner can throw, for example when the main window was never shown.
                    // The catch then falls back to centring on the screen.
                    try
                    {
                        if (DoNotShowMainWindow != "1")
                        {
                            viewShow.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            viewShow.WindowStartupLocation = WindowStartupLocation.CenterScreen; // 40windows 把視窗設定為主視解析度置中, 但單懸浮視窗 不處理
                        }

                    }
                    catch (Exception)
                    {
                        viewShow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    viewShow.Show(); //Modal 使得背後的 ConnectTCore 無法執行
                    viewShow.Activate();
                }

                // The tray icon is hidden before the process is killed, because a hard kill leaves
                // no chance for normal cleanup to remove it.
                if (m_notifyIcon != null) m_notifyIcon.Visible = false;
                KillProcess("Apps", false);
                KillProcess("TCore", false, true, bForceKillTCore);

                var startInfo = new ProcessStartInfo();
                string platform_launcher_path = Prop.AppRootPath + "Launcher.exe";
                // Prefers Launcher.exe next to the app root. Without it, the app's own executable
                // is started directly.
                if (File.Exists(platform_launcher_path))
                    startInfo.FileName = platform_launcher_path;
                else
                    startInfo.FileName = Application.ResourceAssembly.Location;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                // Layout app ids take priority over extern_args. For ids {"A1","B2"}, the
                // arguments become "run A1,B2". The str != "" check still skips a list whose ids
                // join to an empty string.
                if (list_default_layout_appid.Count > 0)// 有用佈局檔執行, 就不再用extern_args
                {
                    string str = string.Join(",", list_default_layout_appid);
                    if (str != "") { startInfo.Arguments = "run " + str; Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "args = " + startInfo.Arguments); }
                }
                else {
                    if (extern_args != "") { startInfo.Arguments = extern_args; Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "args = " + startInfo.Arguments); }
                }
                Process.Start(startInfo);

                try
                {
                    // The global mouse hook is released before the kill, since Kill skips
                    // finalizers and disposal.
                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0") == "1") MouseHook.UnSetMouseHook();
                }
                catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
                Process.GetCurrentProcess().Kill();

            }
            catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
        }

        /// <summary>
        /// Locates the running TCore process that belongs to this installation. Its name must start
        /// with "TCore" and its executable path must lie under the folder that holds the configured
        /// TCore exe. The first match is stored in tcore_process and hooked for exit notification.
        /// </summary>
        private static void FindTCoreProcess()
        {
            try
            {
                // Common.GetTCoreExeFilepath returns a file path, so Parent gives the folder that
                // contains the exe.
                DirectoryInfo di = new DirectoryInfo(Common.GetTCoreExeFilepath());
                string tcore_path = di.Parent.FullName;
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    try
                    {
                        // MainModule throws for processes this user cannot inspect. The inner
                        // catch skips those and keeps scanning instead of aborting the search.
                        if (p.ProcessName.StartsWith("TCore") && p.MainModule.FileName.StartsWith(tcore_path))
                        {
                            tcore_process = p;
                            // Without EnableRaisingEvents the Exited handler would never fire.
                            tcore_process.EnableRaisingEvents = true;
                            tcore_process.Exited += tcore_process_Exited;
                            break;
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
        }

        /// <summary>
        /// Runs when the watched TCore process ends. Exited is raised off the UI thread, so the
        /// alert is marshalled to the Dispatcher. The handler is detached and the field cleared
        /// first, so a second notification for the same process does nothing.
        /// </summary>
        private static void tcore_process_Exited(object sender, EventArgs e)
        {
            try
            {
                if (tcore_process != null)
                {
                    Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[tcore_process_Exited] TCore.exe exited ExitCode=" + tcore_process.ExitCode);
                    // ExitCode is copied before tcore_process is set to null, because the rest of
                    // the method uses only the copy.
                    int exitCode = tcore_process.ExitCode;
                    tcore_process.EnableRaisingEvents = false;
                    tcore_process.Exited -= tcore_process_Exited;
                    tcore_process = null;
                    // exitCode = 259 不會結束 Apps
                    // 其他 會結束 Apps
                    bool bKillApps = true;
                    // The net effect is that only exit code 259 keeps the Apps process alive.
                    // Every other code, including 0, ends Apps.
                    if (exitCode != 1 && exitCode == 259)
                    {
                        bKillApps = false;
                    }
                    switch (exitCode)
                    {
                        case 0:  // Apps or TCore 手動關閉
                        case 259:// TCore.exe 結束程式時的 return code
                            break;
                        default:
                            // Codes 0, 259 and -1 show no alert. Any other code, for example 1 or
                            // -1073741819, shows the crash/order alert.
                            if (exitCode != -1)
                            {
                                // Wait blocks this background thread until the alert code on the
                                // UI thread has run, so KillProcess for Apps happens only
                                // afterwards.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        ShowCrashOrderAlertMessage();
                                    }
                                    catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
                                })).Wait();
                            }
                            break;
                    }
                    if (bKillApps)
                    {
                        KillProcess("Apps", false);
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
        }

        private static void SendBrokerListUrlDomain()
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData<string>("BrokerListUrl", "");
                // Strips the scheme, keeps the host part, then re-adds the original scheme. An
                // empty URL gives an empty domain.
                string domain = url.Replace("http://", "").Replace("https://", "").Split('/')[0];
                if (url.StartsWith("http://"))
                    domain = "http://" + domain;
                else if (url.StartsWith("https://"))
                    domain = "https://" + domain;

                // A pass code containing "|" and longer than 24 characters is decoded in place via
                // Common.DecodePassCode before it is sent. Shorter ones are sent unchanged.
                if (Common.pass_code.Contains("|") && Common.pass_code.Length > 24)
                {
                    Common.DecodePassCode();
                }

                memberAPI.SetGeneralService("AppManager_PassCode", Common.pass_code);

                // JALRELOR, or an enabled communication or dynamic password, forces "local"
                // regardless of the configured URL.
                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");
                    Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[SetGeneralService] AppManager_BrokerListDomain = local");
                }
                else if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", "local");// 使用 地端
                    Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[SetGeneralService] AppManager_BrokerListDomain = local");
                }
                else
                {
                    memberAPI.SetGeneralService("AppManager_BrokerListDomain", domain);
                    Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[SetGeneralService] AppManager_BrokerListDomain = " + domain);
                }

                // BrokerMode defaults to "0" when the common property is absent.
                string BrokerMode = Func.GetAppCommonProperty<string>("BrokerMode", "0");
                memberAPI.SetGeneralService("BrokerMode", BrokerMode);
            }
            catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
        }

        /// <summary>
        /// Returns immediately. The connection work runs on a new STA thread, and the outcome is
        /// handled back on the control's Dispatcher. A failed attempt (ret &lt;= 0) calls
        /// ConnectTCore again, which starts a fresh thread. After three counted failures, Apps and
        /// TCore are killed and the process ends. The isShowAppManager value is stored in
        /// showManager for use after connecting.
        /// </summary>
        public static void ConnectTCore(bool isShowAppManager = true)
        {
            Thread thr = new Thread(() =>
            {
                try
                {
                    // Login and registration are disabled for the duration of the connection
                    // attempt.
                    Common.loginData.LoginEnable = false;
                    Common.loginData.RegisterEnable = false;
                    Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] TCore Connect Start");
                    string strIP = Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();
                    // In a SIM session the system name gets a "_SIM" suffix only once, so
                    // reconnect attempts do not stack suffixes.
                    if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM")) TCSystemName = TCSystemName + "_SIM";
                    Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] memberAPI.Connect TCSystemName=" + TCSystemName);
                    int ret = memberAPI.Connect(strIP, TCSystemName);

                    Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] TCore Connect Return = " + ret);


                    // Polls once per second for at most 90 seconds, then continues even if the
                    // flag never turns true.
                    if (!flag_CheckUpdate_1) // flag_CheckUpdate_1 最多等 90 秒
                    {
                        int i = 0;
                        Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] wait for flag_CheckUpdate_1 to be true");
                        while (!flag_CheckUpdate_1)
                        {
                            if (i >= 90) // （秒）
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] waitting flag_CheckUpdate_1 too long...");
                                break;
                            }
                            else
                            {
                                Thread.Sleep(1000);
                                i++;
                            }
                        }
                    }



                    // The TCore process is looked up after Connect, when it should be running, so
                    // its exit can be watched.
                    FindTCoreProcess();

                    TCoreLoginTime = 0;
                    // If the property does not parse, TryParse leaves 0. Negative values are also
                    // forced to 0.
                    bool b = int.TryParse(Func.GetAppCommonProperty<string>("TCoreLoginTime", "0"), out TCoreLoginTime);
                    if (TCoreLoginTime < 0) TCoreLoginTime = 0;
                    showManager = isShowAppManager;
                    Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] DoSomething 120421 start");
                    object arg = new object();
                    if (MainContent.memberAPI != null)
                    {
                        MainContent.memberAPI.DoSomething((int)TCoreAPILib.TCoreAPI.DO_ACTION.OBBERA_DLL, 120421, "", ref arg);
                    }
                    Func.SystemLogger(Define.LogStatus.Debug, self, "[ConnectTCore] DoSomething 120421 end");

                    self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        try
                        {
                            // The checks run in order. Because -2, -4 and -5 are caught before the
                            // general ret <= 0 branch, they only kill TCore, with no message box.
                            // -3 and 0x2E4 (740, shown as ERROR_ELEVATION_REQUIRED) end this
                            // process outright.
                            if (ret == -3)
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, self, "TCore Unavailable (" + ret + ")");
                                System.Windows.MessageBox.Show(Func.GetResource("APPM.k960", "Can not connect to TCore").ToString());
                                KillProcess("TCore", false);
                                try
                                {
                                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0") == "1") MouseHook.UnSetMouseHook();
                                }
                                catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
                                Process.GetCurrentProcess().Kill();
                            }
                            else if (ret == -4 || ret == -5 || ret == -2)
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, self, "TCore API Connect Timeout (" + ret + ")");
                                KillProcess("TCore", false);
                            }
                            else if (ret <= 0)
                            {
                                System.Windows.MessageBox.Show("TCore API Connect Fail (" + ret + ")");
                                Func.SystemLogger(Define.LogStatus.Debug, self, "TCore API Connect Fail (" + ret + ")");
                                KillProcess("TCore", false);
                            }
                            else if (ret == 0x2E4)
                            {
                                System.Windows.MessageBox.Show("ERROR_ELEVATION_REQUIRED (" + ret + ")");
                                Func.SystemLogger(Define.LogStatus.Debug, self, "ERROR_ELEVATION_REQUIRED (" + ret + ")");
                                KillProcess("TCore", false);
                                try
                                {
                                    if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0") == "1") MouseHook.UnSetMouseHook();
                                }
                                catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
                                Process.GetCurrentProcess().Kill();
                            }

                            // Only reached for results that did not end the process: positive
                            // values and the retry-able failures.
                            windowSate = ret;

                            if (ret <= 0)
                            {
                                TCore_ReConnect_count++;
                                // Three counted failures in total, e.g. returns -4, -4, -4.
                                // Shutdown happens only if both KillProcess calls report true.
                                // Otherwise nothing further is done and no retry is started.
                                if (TCore_ReConnect_count >= 3) // 重複計數3次
                                {
                                    if (KillProcess("Apps", false) && KillProcess("TCore", false))
                                    {
                                        Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "TCore API 重連次數到達 " + TCore_ReConnect_count + " 次，關閉系統");
                                        KillProcess("TCore", false);
                                        try
                                        {
                                            if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0") == "1") MouseHook.UnSetMouseHook();
                                        }
                                        catch (Exception ex) { Func.SystemLogger(ex, Application.Current); }
                                        Process.GetCurrentProcess().Kill();
                                    }
                                }
                                else
                                {
                                    ConnectTCore();
                                }
                            }
                            else
                            {
                                AfterTCoreConnected();
                            }
                        }
                        catch (Exception ex) { Func.SystemLogger(ex); }
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(ex);
                    try
                    {
                        if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0") == "1") MouseHook.UnSetMouseHook();
                    }
                    catch (Exception ex1) { Func.SystemLogger(ex1, Application.Current); }
                    Process.GetCurrentProcess().Kill();
                }
            });

            // STA is needed because the thread may create COM or WPF objects.
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
        }

        /// <summary>
        /// Resolves Common.version_type. An explicit "VersionType" setting wins. Otherwise the
        /// value is inferred from TCSystemName, the current version type, LoginWindowKey,
        /// NewAppManager, MainWindowPostfix and the stored TCSystemName prefix. Two final
        /// overrides, Common.IsTW and then the system-name/IsTC4 check, run after either path, so
        /// the second one takes precedence.
        /// </summary>
        private static void GetVersionType()
        {
            try
            {
                string vt = Func.GetAppGlobalPermanentData<string>("VersionType", "");
                if (vt == "")
                {
                    if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    {
                        Common.version_type = Common.VersionType.MCTrader;
                    }
                    else
                    {
                        string loginWindowKey = Func.GetAppGlobalPermanentData<string>("LoginWindowKey", "");
                        if (loginWindowKey == "Algo")
                        {
                            Common.version_type = Common.VersionType.Other;
                        }
                        else if (loginWindowKey == "SolviTec")
                        {
                            Common.version_type = Common.VersionType.SolviTec;
                        }
                        else if (loginWindowKey != "")
                        {
                            if (NewAppManager == "2")
                                Common.version_type = Common.VersionType.MCTrader;
                            else
                                Common.version_type = Common.VersionType.AlgoStarsOEM;
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            Common.version_type = Common.VersionType.AlgoStars;
                        }
                        else if (Func.GetAppGlobalPermanentData<string>("TCSystemName", "").StartsWith("TOUCAN"))
                        {
                            Common.version_type = Common.VersionType.Other;
                        }
                        else
                        {
                            Common.version_type = Common.VersionType.SolviTec;
                        }
                    }
                }
                else
                {
                    // The match is case-insensitive: "AlgoOEM" and "algooem" both map to
                    // AlgoStarsOEM. Unrecognised text maps to Other.
                    switch (vt.ToLower())
                    {
                        case "algo": Common.version_type = Common.VersionType.AlgoStars; break;
                        case "mctrader": Common.version_type = Common.VersionType.MCTrader; break;
                        case "solvitec": Common.version_type = Common.VersionType.SolviTec; break;
                        case "algooem": Common.version_type = Common.VersionType.AlgoStarsOEM; break;
                        case "tw": Common.version_type = Common.VersionType.TW; break;
                        case "jalrelor": Common.version_type = Common.VersionType.JALRELOR; break;
                        case "": Common.version_type = Common.VersionType.AlgoStarsOEM; break;
                        default:
                            Common.version_type = Common.VersionType.Other;
                            break;
                    }
                }
                // These overrides apply even to an explicit VersionType setting. For example,
                // "algo" with Common.IsTC4 true ends as JALRELOR.
                if (Common.IsTW) Common.version_type = Common.VersionType.TW;
                if (TCSystemName.ToLower().Contains("tcvoltrader") || Common.IsTC4) Common.version_type = Common.VersionType.JALRELOR;
                Func.SystemLogger(Define.LogStatus.Debug, null, "[GetVersionType] version_type=" + Common.version_type);
            }
            catch (Exception ex) { Func.SystemLogger(ex); }
        }
    }
}
