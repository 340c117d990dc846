using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using Microsoft.Win32;
using Timer = System.Threading.Timer;

namespace APPManager
{
    /// <summary>
    /// MainContent's start: the constructor (pages, tray icon, status bar, member client), the
    /// core clients once the core is connected, the main and login windows, lock-on-idle and the
    /// close/logout paths.
    /// </summary>
    public partial class MainContent : UserControl
    {
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private static Timer lockTimer;
        private static bool coreStarted;
        /// <summary>The trading core's clock offset from the local clock, in seconds (the quote client's OnServerTimeDiff).</summary>
        private static int serverTimeDiff;

        /// <summary>
        /// Built after ComponentsReady (I4EventInitialize), which sets what the pages, the tray
        /// and the status bar read: the product line, version type, theme and layout settings.
        /// </summary>
        public MainContent()
        {
            InitializeComponent();
            self = this;
            CurrentUIThread = Thread.CurrentThread;
            sync = new DispatcherSynchronizationContext(Dispatcher);
            MenuBar.Visibility = NewAppManager == "1" ? Visibility.Visible : Visibility.Collapsed;
            menuBar2.Visibility = NewAppManager == "2" || MainWindowPostfix == "4" ? Visibility.Visible : Visibility.Collapsed;

            messageBoxContainer = new MessageBoxContainer();
            appStoreWin = new AppStoreWindow();
            if (Prop.MainWindow?.FindName("border_status") is Border border_status)
            {
                border_status.Child = new StatusBar();
            }
            else
            {
                new StatusBar();
            }
            // The status bar's clock: the core's time (the local clock and its offset) and the local time
            // (the dispatcher keeps the running timer).
            new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (s, e) =>
            {
                serverTimeData.ServerTime = DateTime.Now.AddSeconds(serverTimeDiff).ToString("HH:mm:ss");
                serverTimeData.LocalTime = DateTime.Now.ToString("HH:mm:ss");
            }, Dispatcher);

            // The pages every layout switches between (ShowPage, SystemSettingPage, the host windows).
            page1 = new AppList();
            page1_2 = new AppList2();
            page1_3 = new AppList3();
            new AppManagement();
            new AppManagement2();
            page3 = new SystemManager.TradeAccount();
            page3_2 = new SystemSettingPage();
            page4 = new QuoteAccountEX();
            page5 = new SystemManager.Setting();
            page6 = new SystemManager.Help();
            page8 = new ControllerSetting();
            page9 = new LayoutSetting();
            page10 = new SystemManager.TradeAccountGroup();
            page11 = new SystemManager.WorkSpace();
            new SystemManager.RiskSetting();
            commissionSetting = new SystemManager.CommissionSetting();
            marketConvertSetting = new MarketConvertSetting();
            spreadStraetgySetting = new SystemManager.SpreadStrategySetting();

            m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            string icon = Prop.AppDictionariesAPath + "Images\\AppLogo.ico";
            if (File.Exists(icon)) m_notifyIcon.Icon = new System.Drawing.Icon(icon);
            m_notifyIcon.Text = Common.login_window_title;
            m_notifyIcon.Visible = true;
            m_notifyIcon.MouseDoubleClick += m_notifyIcon_MouseDoubleClick;
            loginMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            CreateSystemTrayMenu2();
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate");
            Func.RegisterMessage(this, "LoadApp");
            Func.RegisterMessage(this, "CancelUpdateAll");

            PrepareMemberAPI();
        }

        /// <summary>The app management page of the layout: the favourites panel for the floating layout (postfix 4), else the installed list.</summary>
        private static UserControl page2_2 => MainWindowPostfix == "4" ? (UserControl)AppManagement2.self : AppManagement.self;

        /// <summary>A fresh member client with MainContent's handlers (again after the core is restarted).</summary>
        public void PrepareMemberAPI()
        {
            memberAPI_connected = false;
            if (memberAPI != null)
            {
                memberAPI.OnMemberStatus -= memberAPI_OnMemberStatus;
                memberAPI.OnCommandMsg -= memberAPI_OnCommandMsg;
                memberAPI.OnSetTopic -= memberAPI_OnSetTopic;
            }
            memberAPI = new TCMemberLoginAPILib.MemberLoginAPI();
            memberAPI.OnMemberStatus += memberAPI_OnMemberStatus;
            memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
            memberAPI.OnSetTopic += memberAPI_OnSetTopic;
        }

        /// <summary>
        /// The member client reached the core: the broker list domain is handed over, the quote,
        /// status and trade-account clients connect, the store's timers start and the login window
        /// (or the main window) shows.
        /// </summary>
        private static void AfterTCoreConnected()
        {
            Func.SystemLogger(Define.LogStatus.Debug, self, "[AfterTCoreConnected]");
            memberAPI_connected = true;
            TCore_ReConnect_count = 0;
            SendBrokerListUrlDomain();
            self.ConnectCoreClients();
            if (!coreStarted)
            {
                // The controllers, default layout and store timers once; a reconnect (logout) keeps them.
                coreStarted = true;
                self.UnzipControllerFiles();
                self.AddSystemSetting();
                self.GetDeaultLayoutAppList();
                self.SetUpdateTimer(timerStartTime, timerStartTime);
                self.SetGetAppIdListTimer(0, self.appIdListTimerStartTime);
            }
            Common.loginData.LoginEnable = true;
            Common.loginData.RegisterEnable = true;
            if (startWin != null && startWin.IsLoaded) startWin.Close();
            self.ShowMainWindow(showManager, -1, -1, -1, extern_login, Func.GetAppCommonProperty("AutoLogin", "0").ToString() == "1");
        }

        private void ConnectCoreClients()
        {
            string host = Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();
            if (QuoteAPI == null)
            {
                QuoteAPI = new GarviRex.LormeLinAPIEx();
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                QuoteAPI.OnGeneralQueryReturn += QuoteAPI_OnGeneralQueryReturn;
                QuoteAPI.OnServerTimeDiff += diff => serverTimeDiff = diff;
            }
            TCoreAPI.Quote.Connect(QuoteAPI);
            if (QuoteAdvAPI == null)
            {
                QuoteAdvAPI = new LormeLinAdvAPILib.QuoteAdvAPI();
                QuoteAdvAPI.OnStatusInfoUpdate += QuoteAdvAPI_OnStatusInfoUpdate;
            }
            quoteAdvAPI_connected = QuoteAdvAPI.Connect(host, TCSystemName) >= 0;
            // The connection list's rows refresh it (ConnectionWindow.self) as the trade status arrives.
            if (connWin == null) connWin = new SystemManager.ConnectionWindow();
            page3.TradeAccountAPIConnect();
        }

        /// <summary>
        /// Brings the program forward. Before a member has signed in this is the login window (the
        /// refusal code, if any, shows its message), placed at left/top when given, and it signs in
        /// at once with the command line's id (externLogin) or the remembered one (autoLogin).
        /// </summary>
        public void ShowMainWindow(bool activate = true, double left = -1, double top = -1, int msgCode = -1, bool externLogin = false, bool autoLogin = false)
        {
            try
            {
                if (login_id == "")
                {
                    if (loginWin == null || !loginWin.IsLoaded)
                    {
                        loginWin = Common.IsTW ? new TCoreLoginWindow5() : new TCoreLoginWindow4();
                    }
                    if (left >= 0 && top >= 0)
                    {
                        loginWin.WindowStartupLocation = WindowStartupLocation.Manual;
                        loginWin.Left = left;
                        loginWin.Top = top;
                    }
                    Common.loginData.ShowErrMsg = msgCode != -1 && Common.loginData.ErrMsg != "";
                    loginWin.Show();
                    if (activate) loginWin.Activate();
                    TCoreLoginWindow4 login = (TCoreLoginWindow4)loginWin;
                    if (externLogin)
                    {
                        extern_login = false;
                        Common.loginData.Id = extern_id;
                        Common.loginData.Pwd = extern_pwd;
                        Common.TradeBrokerID = extern_broker;
                        login.DoLogin(false, 0, true, false);
                    }
                    else if (autoLogin && Func.GetAppCommonProperty("MemberID", "").ToString() != "" && Func.GetAppCommonProperty("MemberPwd", "").ToString() != "")
                    {
                        Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();
                        Common.pwd_md5 = Func.GetAppCommonProperty("MemberPwd", "").ToString();
                        login.DoLogin(false, 0, true, false);
                    }
                    return;
                }
                if (loginWin != null && loginWin.IsLoaded) loginWin.Hide();
                if (DoNotShowMainWindow == "1") return;
                Window main = Application.Current.MainWindow;
                if (left >= 0 && top >= 0)
                {
                    main.Left = left;
                    main.Top = top;
                }
                main.Show();
                if (main.WindowState == WindowState.Minimized) main.WindowState = WindowState.Normal;
                if (activate) main.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Grays the main window while a modal dialog of the AppManager is open over it.</summary>
        public static void GrayWindow(bool gray)
        {
            Window main = Application.Current?.MainWindow;
            if (main == null) return;
            main.Dispatcher.BeginInvoke(new Action(() => main.Opacity = gray ? 0.5 : 1));
        }

        /// <summary>
        /// After a login: with LockWorkStation "1" the screen locks once no input has come for
        /// LockIdleTime minutes (the lock-screen password unlocks it).
        /// </summary>
        public void DoLock()
        {
            lockTimer?.Dispose();
            lockTimer = null;
            if (Func.GetAppCommonProperty("LockWorkStation", "0").ToString() != "1") return;
            if (!int.TryParse(Func.GetAppCommonProperty("LockIdleTime", "0").ToString(), out int minutes) || minutes <= 0) return;
            lockTimer = new Timer(state =>
            {
                LASTINPUTINFO info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
                if (!GetLastInputInfo(ref info)) return;
                if ((uint)Environment.TickCount - info.dwTime >= (uint)minutes * 60000)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (Prop.MainWindow.FindName("LockWindowBorder") is Border border && border.Visibility == Visibility.Visible) return;
                        LockScreen();
                    }));
                }
            }, null, 60000, 60000);
        }

        /// <summary>
        /// Closes the system: the apps and the trading core are ended (useCoreQuit asks the core to
        /// quit, bForceKillTCore kills it; killMCApp also ends the MultiCharts programs), the tray
        /// icon is removed and the program shut down. A close from the UI keeps the window's place.
        /// </summary>
        public void CloseSystem(bool closeFromUI = false, bool useCoreQuit = true, bool killMCApp = true, bool bForceKillTCore = false)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseSystem] closeFromUI=" + closeFromUI + " useCoreQuit=" + useCoreQuit + " bForceKillTCore=" + bForceKillTCore);
                IsShutingDown = true;
                lockTimer?.Dispose();
                updateTimer?.Dispose();
                if (closeFromUI && MainWindowPostfix == "4")
                {
                    SaveWindowSize();
                    SaveWindowPosition();
                }
                KillProcess("Apps", false, killMCApp, bForceKillTCore);
                KillProcess("TCore", useCoreQuit, killMCApp, bForceKillTCore);
                if (m_notifyIcon != null)
                {
                    m_notifyIcon.Visible = false;
                    m_notifyIcon.Dispose();
                }
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The main window's close: it hides to the tray while the system runs (closing goes through the close button or menu).</summary>
        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (IsShutingDown) return;
            e.Cancel = true;
            Application.Current.MainWindow.Hide();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            btn_closeSystem_Click(sender, e);
        }

        private void borderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 1) Application.Current.MainWindow.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message);
            }
        }

        /// <summary>
        /// Logs the member out (logout) or back in: the apps and the core are ended, the member
        /// client recreated, and the core connected again, which shows the login window.
        /// </summary>
        public void TCLogInOut(bool logout)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TCLogInOut] logout=" + logout);
                foreach (Window win in DialogWindow.list_all_dialogWindow.ToList()) win.Close();
                KillProcess("Apps", false);
                KillProcess("TCore", true);
                WaitTCoreExit();
                login_id = "";
                islogined = false;
                Application.Current.MainWindow.Hide();
                PrepareMemberAPI();
                ConnectTCore(true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Waits (up to 15 s) until no trading core process of this install runs.</summary>
        public static void WaitTCoreExit()
        {
            string folder = Path.GetDirectoryName(Common.GetTCoreExeFilepath()) ?? "";
            for (int i = 0; i < 75; i++)
            {
                bool running = Process.GetProcesses().Any(p =>
                {
                    try { return p.ProcessName.StartsWith("TCore") && p.MainModule.FileName.StartsWith(folder); }
                    catch (Exception) { return false; }
                });
                if (!running) return;
                Thread.Sleep(200);
            }
        }

        /// <summary>Whether a MultiCharts program started from the MC menu still runs (ReStartAppManager then keeps the system).</summary>
        public static bool CheckMCRunning(bool isAlert, bool isForce)
        {
            foreach (string info in list_mc_exe_path)
            {
                string exe = info.Split('|')[0];
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)).Length > 0) return true;
            }
            return false;
        }

        /// <summary>The start settings of the AppManager's layout and store (common properties and permanent data).</summary>
        private static void LoadProperties()
        {
            NewAppManager = Func.GetAppGlobalPermanentData("NewAppManager", NewAppManager);
            DoNotShowMainWindow = Func.GetAppCommonProperty("DoNotShowMainWindow", DoNotShowMainWindow).ToString();
            ShowApps = Func.GetAppCommonProperty("ShowApps", ShowApps).ToString();
            MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
            AppCategoryOrder = Func.GetAppGlobalPermanentData("AppCategoryOrder", "");
            AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0");
            AppItemOrder.Clear();
            AppItemOrder.AddRange(Func.GetAppPermanentData("AppItemOrder", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            timerStartTime = Common.GetSystemUpdateTimerTime();
            int.TryParse(Func.GetAppCommonProperty("SystemTrayMessageTimeout", "10000").ToString(), out SystemTrayMessageTimeout);
            History_DataPath = Func.GetAppCommonProperty("HistoryCachePath", Path.Combine(Path.GetDirectoryName(Common.GetTCoreExeFilepath()) ?? "", "HistoryData")).ToString();
            Common.login_window_title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString();
            string net46 = Func.GetAppGlobalPermanentData("AppManagerServer4.6", "").Trim();
            isServerNET46 = net46 != "";
            ServerURL = StoreServers()[0];
        }

        /// <summary>The app store servers (AppManagerServer, or AppManagerServer4.6 where set), comma separated.</summary>
        private static string[] StoreServers()
        {
            string servers = isServerNET46 ? Func.GetAppGlobalPermanentData("AppManagerServer4.6", "") : Func.GetAppGlobalPermanentData("AppManagerServer", "");
            string[] list = servers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            return list.Length > 0 ? list : new[] { "" };
        }

        /// <summary>The store server used from now on is the next in the list; its index is returned (the first again after the last).</summary>
        private static int SwitchAppStoreServerUrl()
        {
            string[] servers = StoreServers();
            int idx = (Array.IndexOf(servers, ServerURL) + 1) % servers.Length;
            ServerURL = servers[idx];
            Func.SystemLogger(Define.LogStatus.STATUS, null, "[SwitchAppStoreServerUrl] " + idx + " " + ServerURL);
            return idx;
        }

        /// <summary>The member's region (the first of REGIONS) and the culture store links are opened in.</summary>
        private static void GetRegion()
        {
            TACRegion = Func.GetAppGlobalPermanentData("REGIONS", "0").Split(',')[0];
            url_locale = (Prop.AppCulture ?? "").ToLower();
        }

        /// <summary>The proxy web requests go through: the system's, when one is set.</summary>
        private static void SetProxy()
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            Uri server = Uri.TryCreate(ServerURL, UriKind.Absolute, out Uri uri) ? uri : null;
            if (server == null || proxy.IsBypassed(server)) return;
            m_proxy = new WebProxy(proxy.GetProxy(server)) { Credentials = CredentialCache.DefaultCredentials };
        }

        /// <summary>A link opened through the redirect page (ReDirUrl) with the link as its argument.</summary>
        private static string GetUrl(string url)
        {
            string redirect = Func.GetAppGlobalPermanentData("ReDirUrl", "");
            return redirect == "" ? url : redirect + Uri.EscapeDataString(url);
        }
    }
}
