/*
 * A user control that builds a menu of help and support entries and then reacts to clicks on them.
 * The constructor reads global settings and checks for files, then shows or collapses each entry,
 * applies dark-theme colours and wires the click handlers. The handlers open web pages, document
 * windows and dialogs, start an external remote-support executable, download that executable, and
 * run a token-login request before opening a browser. The remote-desktop handlers share the
 * isDownloading flag and the data object, whose Ratio drives the bound progress bar.
 * UserControl_Loaded fills in version, server and account text each time the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using I4Framework;
using TCoreAPI;
using Microsoft.Win32;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 幫助
    /// </summary>
    public partial class Help : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance, set in the constructor. Other
        /// code can reach the live control through it without holding a reference.
        /// </summary>
        public static Help self = null;

        /// <summary>
        /// DataContext of progress_bar. Client_DownloadProgressChanged sets its Ratio to a 0–100
        /// percentage while a download runs, and Client_DownloadFileCompleted resets it to 0.
        /// </summary>
        public AppListItemData data = new AppListItemData();
        /// <summary>
        /// Guards against starting a second download. It is set to true after DownloadFileAsync
        /// starts and cleared in the completion handler. It is also cleared in several catch
        /// blocks, so a failed click does not leave it stuck at true.
        /// </summary>
        bool isDownloading = false;
        /// <summary>
        /// Window read by browser_LoadCompleted to copy the page title and by browser_MessageHook
        /// to close it.
        /// </summary>
        private Window WebWin;

        /// <summary>
        /// The constructor decides the visibility of each entry in sequence. A later check can
        /// override an earlier one for the same border and line pair, so reordering these blocks
        /// changes which entries appear.
        /// </summary>
        public Help()
        {
            InitializeComponent();
            // Set only after InitializeComponent, so anyone who reads self already sees the named
            // XAML elements.
            Help.self = this;

            // When UseLocalLogin is "1", the whole stackPanel_items block is hidden.
            if (Common.UseLocalLogin == "1") {
                this.stackPanel_items.Visibility = System.Windows.Visibility.Collapsed;
            }

            //不顯示說明
            if (Func.GetAppGlobalPermanentData("DisableWebSite", "0") == "1")
                this.border_website.Visibility = System.Windows.Visibility.Collapsed;

            //不顯示手冊
            if (Func.GetAppGlobalPermanentData("DisableManual", "0") == "1")
            {
                this.border_manual.Visibility = System.Windows.Visibility.Collapsed;
                this.line_manual.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Binding the progress bar here means later Ratio updates from the download handlers
            // show without any further wiring.
            this.progress_bar.DataContext = this.data;

            //是否不顯示左側訊息
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager=="2" || MainContent.MainWindowPostfix=="4") {
                this.groupBox.Visibility = System.Windows.Visibility.Collapsed;
                this.scrollViewer.Margin = new Thickness(0);
            }

            //沒有設定 Url 的話就不做後面的檢查
            if (Func.GetAppGlobalPermanentData("OnlineServiceUrl", "").ToString() == "") {
                border_onlineService.Visibility = System.Windows.Visibility.Collapsed;
                line_online.Visibility = System.Windows.Visibility.Collapsed;
            } else {
                border_onlineService.Visibility = System.Windows.Visibility.Visible;
                line_online.Visibility = System.Windows.Visibility.Visible;
            }

            //這兩個版本可以使用模擬交易成績查詢
            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission) {
                string SIMPerformanceCenterUrl = Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "").ToString();
                string GetTokenUrl = Func.GetAppGlobalPermanentData("GetTokenUrl", "").ToString();
                string TokenLoginUrl = Func.GetAppGlobalPermanentData("TokenLoginUrl", "").ToString();
                if (SIMPerformanceCenterUrl == "" || GetTokenUrl == "" || TokenLoginUrl == "") {
                    border_SIMPerformanceCenter.Visibility = System.Windows.Visibility.Collapsed;
                    line_history.Visibility = System.Windows.Visibility.Collapsed;
                } else {
                    border_SIMPerformanceCenter.Visibility = System.Windows.Visibility.Visible;
                    line_history.Visibility = System.Windows.Visibility.Visible;
                }
            } else {
                border_SIMPerformanceCenter.Visibility = System.Windows.Visibility.Collapsed;
                line_history.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The school entry appears only in these two layouts and only when SchoolUrl is set.
            // In every other layout it is collapsed.
            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                if (Func.GetAppGlobalPermanentData("SchoolUrl", "").ToString() == "") {
                    border_school.Visibility = System.Windows.Visibility.Collapsed;
                    line_school.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    border_school.Visibility = System.Windows.Visibility.Visible;
                    line_school.Visibility = System.Windows.Visibility.Visible;
                }
            } else {
                border_school.Visibility = System.Windows.Visibility.Collapsed;
                line_school.Visibility = System.Windows.Visibility.Collapsed;
            }

            //不顯示學院
            if (Func.GetAppGlobalPermanentData("DisableSchool", "0") == "1")
            {
                border_school.Visibility = System.Windows.Visibility.Collapsed;
                line_school.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Resource strings hold a literal backslash-n. Replacing it with CRLF turns each one
            // into a real line break in the TextBlock.
            this.text1.Text = Func.GetResource("SM.k301").ToString().Replace("\\n", "\r\n");
            this.text4.Text = Func.GetResource("SM.k303").ToString().Replace("\\n", "\r\n");
            this.text5.Text = Func.GetResource("SM.k304").ToString().Replace("\\n", "\r\n");

            // Each menu entry is a grid or text element whose MouseLeftButtonUp starts the action.
            // A click therefore fires on button release, not on press.
            this.grid1.MouseLeftButtonUp += new MouseButtonEventHandler(grid1_MouseLeftButtonUp);
            this.grid2.MouseLeftButtonUp += new MouseButtonEventHandler(grid2_MouseLeftButtonUp);
            this.grid3.MouseLeftButtonUp += new MouseButtonEventHandler(grid3_MouseLeftButtonUp);
            this.grid4.MouseLeftButtonUp += new MouseButtonEventHandler(grid4_MouseLeftButtonUp);
            this.grid_remoteDesktop.MouseLeftButtonUp += new MouseButtonEventHandler(grid_remoteDesktop_MouseLeftButtonUp);
            this.grid_onlineService.MouseLeftButtonUp += new MouseButtonEventHandler(grid_onlineService_MouseLeftButtonUp);
            this.grid_SIMPerformanceCenter.MouseLeftButtonUp += new MouseButtonEventHandler(grid_SIMPerformanceCenter_MouseLeftButtonUp);
            this.grid_school.MouseLeftButtonUp +=new MouseButtonEventHandler(grid_school_MouseLeftButtonUp);
            this.grid_packlog.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_packlog_MouseLeftButtonUp);

            this.grid_MCDRM.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_MCDRM_MouseLeftButtonUp);
            this.grid_tradeRiskNotify.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_tradeRiskNotify_MouseLeftButtonUp);
            this.grid_privacyTerms.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_privacyTerms_MouseLeftButtonUp);
            this.grid_userServicesAgreement.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_userServicesAgreement_MouseLeftButtonUp);
            this.grid_CommissionStandards.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_CommissionStandards_MouseLeftButtonUp);
            
            this.btn_showTCore.Click += new RoutedEventHandler(btn_showTCore_Click);
            this.btn_showDebugInfo.Click += new RoutedEventHandler(btn_showDebugInfo_Click);
            this.grid_exportSetting.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_exportSetting_MouseLeftButtonUp);
            this.grid_importSetting.MouseLeftButtonUp += new MouseButtonEventHandler(Grid_importSetting_MouseLeftButtonUp);

            this.text2.MouseLeftButtonUp += new MouseButtonEventHandler(text2_MouseLeftButtonUp);
            this.text2_1.MouseLeftButtonUp += new MouseButtonEventHandler(text2_1_MouseLeftButtonUp);

            // Called before the JALRELOR block below, which can set remote-desktop visibility
            // again. The final state is whatever the last block decides.
            ShowRemoteDesktopItem();

            var LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");


            // The MCDRM entry is only ever made visible here, and only when at least one of the
            // mc_root32 and mc_root64 paths is non-empty. The JALRELOR block below can hide it
            // again.
            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission) {
                if (Common.mc_root32 != "" || Common.mc_root64 != "") {
                    border_MCDRM.Visibility = System.Windows.Visibility.Visible;
                    line_MCDRM.Visibility = System.Windows.Visibility.Visible;
                }
            }


            //隱藏 回報錯誤
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || 
                Common.version_type == Common.VersionType.JALRELOR) {

                border_errorReport.Visibility = System.Windows.Visibility.Collapsed;
                line_errorReport.Visibility = System.Windows.Visibility.Collapsed;

                //外部連線工具
                if (File.Exists(Prop.AppRootPath + "QuickHelp\\QuickHelp.exe")) {
                    border_remoteDesktop.Visibility = System.Windows.Visibility.Visible;
                    line_remoteDesktop.Visibility = System.Windows.Visibility.Visible;
                } else {
                    border_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                    line_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                }

                border_MCDRM.Visibility = System.Windows.Visibility.Collapsed;
                line_MCDRM.Visibility = System.Windows.Visibility.Collapsed;

                if (Func.GetAppGlobalPermanentData("ErrorReportMailBox", "",false) != "") {
                    border_errorReport.Visibility = System.Windows.Visibility.Visible;
                    line_errorReport.Visibility = System.Windows.Visibility.Visible;
                }
            }
            
            //不顯示 外線連線功能
            if (Func.GetAppGlobalPermanentData("ShowRemoteDesktop", "1") != "1") {
                border_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                line_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
            }
            //不顯示 回報異常
            if (Func.GetAppGlobalPermanentData("DisableErrorReport", "0") == "1") {
                border_errorReport.Visibility = System.Windows.Visibility.Collapsed;
                line_errorReport.Visibility = System.Windows.Visibility.Collapsed;
            }
            //顯示交易風險說明書
            var tradeRiskNotify = Func.GetAppCommonProperty("ShowTradeRiskNotify", "0").ToString();
            if (tradeRiskNotify == "1" || tradeRiskNotify == "2") {
                border_tradeRiskNotify.Visibility = System.Windows.Visibility.Visible;
                line_tradeRiskNotify.Visibility = System.Windows.Visibility.Visible;
            } else {
                border_tradeRiskNotify.Visibility = System.Windows.Visibility.Collapsed;
                line_tradeRiskNotify.Visibility = System.Windows.Visibility.Collapsed;
            }
            //顯示隱私條款
            if (Func.GetAppGlobalPermanentData("DoNotShowPrivacyTermsWindow", "0") != "1")
            {
                string _termsPath = Prop.AppRootPath + "PrivacyTerms_" + Prop.AppCulture + ".txt";
                if (!File.Exists(_termsPath))
                {
                    _termsPath = Prop.AppRootPath + "Files\\PrivacyTerms_" + Prop.AppCulture + ".txt";
                }
                if (File.Exists(_termsPath))
                {
                    line_privacyTerms.Visibility = System.Windows.Visibility.Visible;
                    border_privacyTerms.Visibility = System.Windows.Visibility.Visible;
                }
            }

            //顯示用戶服務協議
            if (File.Exists(Prop.AppRootPath + "UserServicesAgreement_" + Prop.AppCulture + ".txt"))
            {
                line_userServicesAgreement.Visibility = System.Windows.Visibility.Visible;
                border_userServicesAgreement.Visibility = System.Windows.Visibility.Visible;
            }

            //交易費用標準
            if (!string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("CommissionStandardsUrl","")))
            {
                border_CommissionStandards.Visibility = System.Windows.Visibility.Visible;
                line_CommissionStandards.Visibility = System.Windows.Visibility.Visible;
            }

            
            // With the Dark extended resources, the descriptive texts get a light grey brush and
            // the menu item labels get white so they stay readable.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.text1.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text2.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text2_1.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text2_2.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text3.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text4.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text5.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text_net_ver.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                this.text_item1.Foreground = Brushes.White;
                this.text_item2.Foreground = Brushes.White;
                this.text_item3.Foreground = Brushes.White;
                this.text_item4.Foreground = Brushes.White;
                this.text_remoteDesktop.Foreground = Brushes.White;
                this.text_onlineService.Foreground = Brushes.White;
                this.text_SIMPerformanceCenter.Foreground = Brushes.White;
                this.text_school.Foreground = Brushes.White;
                this.text_MCDRM.Foreground = Brushes.White;
                this.text_tradeRiskNotify.Foreground = Brushes.White;
                this.text_packlog.Foreground = Brushes.White;
                this.text_privacyTerms.Foreground = Brushes.White;
                this.text_userServicesAgreement.Foreground = Brushes.White;
                this.text_CommissionStandards.Foreground = Brushes.White;
                this.text_exportSetting.Foreground = Brushes.White;
                this.text_importSetting.Foreground = Brushes.White;
            }

            // Each label falls back to the given default text when its resource key is missing.
            this.text_userServicesAgreement.Text = Func.GetResource("MemberTermsWindow.Title2", "用户服务协议").ToString();
            this.text_CommissionStandards.Text = Func.GetResource("APPM.CommissionStandards", "交易佣金收取标准").ToString();
            this.text_exportSetting.Text = Func.GetResource("APPM.ExportSetting", "导出设定").ToString();
            this.text_importSetting.Text = Func.GetResource("APPM.ImportSetting", "导入设定").ToString();
        }

        /// <summary>
        /// Delegates the whole import to WidgetsContainer.Common; this control adds no logic of its
        /// own.
        /// </summary>
        private void Grid_importSetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            WidgetsContainer.Common.ImportAllSetting();
        }

        /// <summary>
        /// Passes null to ExportAllSetting and leaves every export choice to that method.
        /// </summary>
        private void Grid_exportSetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            WidgetsContainer.Common.ExportAllSetting(null);
        }

        private void Grid_CommissionStandards_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var url = Func.GetAppGlobalPermanentData("CommissionStandardsUrl", "");
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    if (!url.ToLower().StartsWith("ex:"))
                    {
                        url = "ex:" + url;
                    }
                    MainContent.self.ShowWebPage(Application.Current.MainWindow, url, false, true);
                }
            }
            catch (Exception ex)
            {
                // If ShowWebPage throws, the error is logged and Process.Start is tried with the
                // fixed iexplore name and the URL, already prefixed at this point.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                Process.Start("iexplore", url);
            }
        }

        /// <summary>
        /// Opens the agreement window without blocking (Show, not ShowDialog), centred on screen
        /// and listed in the taskbar. Each click creates a new window.
        /// </summary>
        private void Grid_userServicesAgreement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //MemberTermsWindow
                MemberTermsWindow memberTermsWindow = new MemberTermsWindow(1);
                memberTermsWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                memberTermsWindow.ShowInTaskbar = true;
                memberTermsWindow.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "APPManager.MainContent", new string[] { ex.Message + global::System.Environment.NewLine + ex.StackTrace });
            }
            return;
        }

        /// <summary>
        /// Same pattern as the agreement entry: a new non-modal window per click, with construction
        /// or show failures only logged.
        /// </summary>
        private void Grid_privacyTerms_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //PrivacyTermsWindow
                PrivacyTermsWindow privacyTermsWindow = new PrivacyTermsWindow(1);
                privacyTermsWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                privacyTermsWindow.ShowInTaskbar = true;
                privacyTermsWindow.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Delegates log packing to Common.PackLog with an empty string and false. Any result or
        /// error handling lives in that method.
        /// </summary>
        private void Grid_packlog_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Common.PackLog("", false);
        }

        /// <summary>
        /// ShowDialog makes this modal, so the click handler does not return until the risk
        /// disclosure window closes.
        /// </summary>
        private void Grid_tradeRiskNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                var riskDisclosureWindow = new RiskDisclosureWindow(1);
                riskDisclosureWindow.WindowStartupLocation= WindowStartupLocation.CenterScreen;
                riskDisclosureWindow.ShowInTaskbar = true;
                riskDisclosureWindow.ShowDialog();
            } catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Resolves and launches the remote-support executable. Returns true once the process has
        /// been started, without waiting for its window. Returns false when the resolved file does
        /// not exist or when an exception is caught. grid_remoteDesktop_MouseLeftButtonUp relies on
        /// that false to fall back to downloading.
        /// </summary>
        private Boolean StartRemoteDesktop()
        {
            try
            {
                string SelectedExeName = Func.GetAppGlobalPermanentData("RemoteDesktopTool", "");
                Logger.Debug(this, "[StartRemoteDesktop] RemoteDesktopTool=" + SelectedExeName);

                string sourcePath = "";
                // With no RemoteDesktopTool configured, the culture-specific file in the
                // TeamViewer subfolder is preferred. For culture en-US that is
                // TeamViewer\TeamViewerQS_en-US.exe, and the generic TeamViewerQS.exe is the
                // fallback. A configured name is taken relative to the application root.
                if (string.IsNullOrEmpty(SelectedExeName))
                {
                    sourcePath = Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe";
                    if (!File.Exists(sourcePath))
                    {
                        sourcePath = Prop.AppRootPath + "TeamViewer\\TeamViewerQS.exe";
                    }
                }
                else
                {
                    sourcePath = Prop.AppRootPath + SelectedExeName;
                }

                //改為使用 QuickHelp
                if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                    Common.version_type == Common.VersionType.JALRELOR) {
                    sourcePath = Prop.AppRootPath + "QuickHelp\\QuickHelp.exe";
                }

                Logger.Debug(this, "[StartRemoteDesktop] file=" + sourcePath);
                if (File.Exists(sourcePath)) {
                    // The working directory is set to the executable's own folder, so files it
                    // loads by relative path are found next to it.
                    ProcessStartInfo startInfo = new ProcessStartInfo(sourcePath);
                    System.IO.FileInfo fi = new System.IO.FileInfo(sourcePath);
                    startInfo.WorkingDirectory = fi.DirectoryName;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    // The runas verb is set only when Common reports the Administrator role and
                    // the OS major version is 6 or higher.
                    if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6) {
                        startInfo.Verb = "runas";
                    }
                    // A loading dialog is shown before the process starts and closed later from
                    // the UI thread. It is owned by the main window only when that window is
                    // loaded; in layout "4" it is also centred on screen.
                    var loadingDialog = new DialogWindow(4, false, Func.GetResource("APPM.k012", "Remote Desktop").ToString(), "", true);
                    try {
                        if (Application.Current.MainWindow.IsLoaded) {
                            loadingDialog.Owner = Application.Current.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4") {
                            loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    } catch (Exception) {
                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    loadingDialog.Show();
                    loadingDialog.Activate();

                    // If Process.Start returns null, the branch below restores the main window's
                    // grey state and closes the loading dialog straight away.
                    var eprocess = Process.Start(startInfo);
                    eprocess.EnableRaisingEvents = true;
                    if (eprocess == null) 
                    {
                        MainContent.GrayWindow(false);
                        if (loadingDialog != null) {
                            loadingDialog.Close();
                            loadingDialog = null;
                        }
                    }

                    // A worker thread polls every 100 ms for the new process's main window handle,
                    // re-reading the process by id each time. Any exception, such as the process
                    // having exited, ends the loop. When the loop ends, the loading dialog is
                    // closed and the main window restored.
                    IntPtr hwnd = IntPtr.Zero;
                    System.Threading.Thread th = new System.Threading.Thread(delegate()
                    {
                        try
                        {
                            hwnd = eprocess.MainWindowHandle;
                            while (hwnd == IntPtr.Zero)
                            {
                                try
                                {
                                    System.Threading.Thread.Sleep(100);
                                    eprocess.Refresh();
                                    eprocess = Process.GetProcessById(eprocess.Id);
                                    hwnd = eprocess.MainWindowHandle;
                                }
                                catch (Exception) {
                                    break;
                                }
                            }

                            // Window objects must be touched on the dispatcher thread, so closing
                            // the dialog and restoring the window are posted back with BeginInvoke
                            // rather than done on the worker thread.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                try
                                {
                                    MainContent.GrayWindow(false);
                                    return;
                                }
                                catch (Exception) {
                                    return;
                                }
                                finally {
                                    if (loadingDialog != null) {
                                        loadingDialog.Close();
                                        loadingDialog = null;
                                    }
                                }
                            }));
                            return;
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        finally
                        {
                            // The finally block posts the same cleanup a second time, so it also
                            // runs when the outer try throws. When both posts run, the first sets
                            // the captured loadingDialog to null, so the second only repeats
                            // GrayWindow(false).
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                MainContent.GrayWindow(false);
                                if (loadingDialog != null) {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }
                                return;
                            }));
                        }
                    });
                    th.SetApartmentState(System.Threading.ApartmentState.MTA);
                    th.Start();

                    // True means only that the process was started. The loading dialog is still
                    // open at this point and closes asynchronously.
                    return true;
                }
                else
                {
                    Logger.Debug(this, "[StartRemoteDesktop] NO file=" + sourcePath);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return false;
        }

        /// <summary>
        /// Opens the registration info window without blocking. It is owned by MainContent.helpWin
        /// when that exists, otherwise by the application's main window.
        /// </summary>
        private void Grid_MCDRM_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MCRegisterInfo mcRegisterInfo = new MCRegisterInfo();
                if (MainContent.helpWin != null)
                {
                    mcRegisterInfo.Owner = MainContent.helpWin;
                   
                }
                else
                {
                    mcRegisterInfo.Owner = Application.Current.MainWindow;
                }
                mcRegisterInfo.Show();
                mcRegisterInfo.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        /// <summary>
        /// Opens SchoolUrl through Process.Start with a ProcessStartInfo, which on .NET Framework
        /// uses the shell to pick the handler for the URL. An empty setting does nothing.
        /// </summary>
        public void grid_school_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var url = Func.GetAppGlobalPermanentData("SchoolUrl", "").ToString();
                if (url != "")
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        /// <summary>
        /// With a GetTokenUrl configured, this finds an account for the broker in
        /// MainContent.sim_broker. It sends that account's id to the token URL, hashes the password
        /// with the returned text, and opens TokenLoginUrl with the hash and the target page as
        /// query parameters. Without a GetTokenUrl, SIMPerformanceCenterUrl is opened directly.
        /// </summary>
        private void grid_SIMPerformanceCenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try {
                // Every URL here uses the [QUERYADDRESS] placeholder, so nothing runs until
                // MainContent.QueryAddress is known. Until then the click is only logged.
                if (MainContent.QueryAddress == "") {
                    Func.SystemLogger(Define.LogStatus.APP, this, new string[] { "尚未取得 QueryAddress" });
                    return;
                }
                string url = Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "").Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                string TokenHandlerUrl = Func.GetAppGlobalPermanentData("GetTokenUrl", "").Replace("[QUERYADDRESS]", MainContent.QueryAddress);

                if (TokenHandlerUrl != "") {
                    string inventorID = "";
                    string password = "";
                    // The logged-in connections are searched first, and the first match ends the
                    // search. The broker is SelectBrokerID, or BrokerID when that is empty. A
                    // comma-separated list is cut to its first item, so "B01,B02" compares as
                    // "B01". A list starting with a comma (index 0) is left whole.
                    foreach (ConnectionData cData in ConnectionWindow.connDatas_login) {
                        string broker = cData.SelectBrokerID;
                        if (string.IsNullOrEmpty(cData.SelectBrokerID))
                            broker = cData.BrokerID;
                        if (broker.IndexOf(",") > 0)
                            broker = broker.Split(',')[0];
                        if (broker == MainContent.sim_broker) {
                            inventorID = cData.InventorID;
                            // The stored password string can carry extra fields. The part before
                            // separator_PIN is kept first, and then the trimmed part before
                            // separator_Quote. Example: "pw" + separator_PIN + "1234" yields "pw".
                            // The other segments are read but not used in what is sent.
                            string pwd = MainContent.TradeAccountAPI.GetAccountPassword(broker, cData.InventorID);
                            if (pwd.IndexOf(Common.separator_PIN) >= 0) {
                                string[] pwdArr = pwd.Split(new[] { Common.separator_PIN }, StringSplitOptions.None);
                                string pin_code = pwdArr[1];
                                pwd = pwdArr[0];
                            }
                            if (pwd.IndexOf(Common.separator_Quote) >= 0) {
                                string[] pwdArr = pwd.Split(new[] { Common.separator_Quote }, StringSplitOptions.None);
                                String pwdStr = "";
                                pwdStr = pwdArr[0].Trim();
                                string op_funcs = pwdArr[1];
                                if (pwdArr.Length > 2) {
                                    string tag = pwdArr[2];
                                }
                                password = pwdStr;
                                break;
                            }
                            password = pwd;
                            break;
                        }
                    }
                    // Only when no logged-in connection matched is the full connection list
                    // searched with the same broker and password rules. If neither list matches,
                    // inventorID and password stay empty strings and the request is still sent.
                    if (inventorID == "") {
                        foreach (ConnectionData cData in ConnectionWindow.connDatas) {
                            string broker = cData.SelectBrokerID;
                            if (string.IsNullOrEmpty(cData.SelectBrokerID))
                                broker = cData.BrokerID;
                            if (broker.IndexOf(",") > 0)
                                broker = broker.Split(',')[0];
                            if (broker == MainContent.sim_broker) {
                                inventorID = cData.InventorID;
                                string pwd = MainContent.TradeAccountAPI.GetAccountPassword(broker, cData.InventorID);
                                if (pwd.IndexOf(Common.separator_PIN) >= 0) {
                                    string[] pwdArr = pwd.Split(new[] { Common.separator_PIN }, StringSplitOptions.None);
                                    string pin_code = pwdArr[1];
                                    pwd = pwdArr[0];
                                }
                                if (pwd.IndexOf(Common.separator_Quote) >= 0) {
                                    string[] pwdArr = pwd.Split(new[] { Common.separator_Quote }, StringSplitOptions.None);
                                    String pwdStr = "";
                                    pwdStr = pwdArr[0].Trim();
                                    string op_funcs = pwdArr[1];
                                    if (pwdArr.Length > 2) {
                                        string tag = pwdArr[2];
                                    }
                                    password = pwdStr;
                                    break;
                                }
                                password = pwd;
                                break;
                            }
                        }
                    }

                    // The same "l=<id>" string goes both in the query string and as the
                    // form-encoded POST body. The request uses HTTP 1.0 with keep-alive and
                    // auto-redirect off, and uses MainContent.m_proxy when one is set.
                    string postData = "l=" + inventorID;
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(TokenHandlerUrl + "?" + postData);
                    //proxy
                    if (MainContent.m_proxy != null)
                        req.Proxy = MainContent.m_proxy;
                    req.Method = "GET";
                    byte[] data = Encoding.UTF8.GetBytes(postData);
                    req.Method = "POST";
                    req.ProtocolVersion = HttpVersion.Version10;
                    req.ContentType = "application/x-www-form-urlencoded";
                    //PostData.Length is the length of your query string
                    req.KeepAlive = false;
                    req.ContentLength = data.Length;
                    req.AllowAutoRedirect = false;
                    Stream outstream = req.GetRequestStream();
                    outstream.Write(data, 0, data.Length);
                    outstream.Close();
                    // 取得網頁
                    string page = "";
                    // The whole response body is read as UTF-8 into page. A non-empty page is
                    // needed for the login step below.
                    HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                    using (Stream responseStream = res.GetResponseStream()) {
                        if (responseStream == null)
                            responseStream.Close();
                        else {
                            Encoding responseEncoding = Encoding.GetEncoding("utf-8");
                            StreamReader streamReader = new StreamReader(responseStream, responseEncoding);
                            String responsePageCode = streamReader.ReadToEnd();
                            streamReader.Close();
                            responseStream.Close();
                            if (responsePageCode != null) {
                                page = responsePageCode;
                            }
                        }
                    }
                    if (res != null)
                        res.Close();
                    if (req != null)
                        req.Abort();
                    if (page != "") {
                        // 建立檢查碼
                        string k = Common.CreateMD5Hash(Common.CreateMD5Hash(password) + page);
                        string re_dir = Uri.EscapeDataString(url);
                        string getData = "k=" + k + "&re_dir=" + re_dir;
                        string TokenLoginUrl = Func.GetAppGlobalPermanentData("TokenLoginUrl", "").Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                        if (TokenLoginUrl != "") {
                            Process.Start(new ProcessStartInfo(TokenLoginUrl + "?" + getData));
                        }
                    }
                }
                else if (url != "") {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        /// <summary>
        /// When TCSystemName starts with "MCTrader", the URL is shown through ShowWebPage inside
        /// the window hosting this control, and it is not checked for empty. Other systems open a
        /// non-empty URL through the shell.
        /// </summary>
        public void grid_onlineService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                string url = Func.GetAppGlobalPermanentData("OnlineServiceUrl", "").ToString();
                if (MainContent.TCSystemName.StartsWith("MCTrader")) {
                    //開新視窗顯示
                    Window win = (Window)Window.GetWindow(this);
                    MainContent.self.ShowWebPage(win , url, true, true);
                } else
                    if (url != "")
                        System.Diagnostics.Process.Start(new ProcessStartInfo(url));
            } catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        /// <summary>
        /// For JALRELOR builds, this only launches QuickHelp when its folder and executable both
        /// exist; there is no download fallback. Other builds resolve the same path as
        /// StartRemoteDesktop. When the file is missing or StartRemoteDesktop returns false, they
        /// download it instead.
        /// </summary>
        public void grid_remoteDesktop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Boolean isNeedDownloadOnline = false;
                if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                    Common.version_type == Common.VersionType.JALRELOR) { 
                        if (Directory.Exists(Prop.AppRootPath + "QuickHelp") && File.Exists(Prop.AppRootPath + "QuickHelp\\QuickHelp.exe")) {
                            StartRemoteDesktop();
                        } 
                } else {
                    string SelectedExeName = Func.GetAppGlobalPermanentData("RemoteDesktopTool", "");
                    Logger.Debug(this, "[grid_remoteDesktop_MouseLeftButtonUp] RemoteDesktopTool=" + SelectedExeName);
                    string sourcePath = "";
                    if (string.IsNullOrEmpty(SelectedExeName)) {
                        sourcePath = Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe";
                        if (!File.Exists(sourcePath)) {
                            sourcePath = Prop.AppRootPath + "TeamViewer\\TeamViewerQS.exe";
                        }
                    } else {
                        sourcePath = Prop.AppRootPath + SelectedExeName;
                    }
                    Logger.Debug(this, "[grid_remoteDesktop_MouseLeftButtonUp] file=" + sourcePath);
                    if (File.Exists(sourcePath)) {
                        if (!StartRemoteDesktop())
                            isNeedDownloadOnline = true;
                    } else
                        isNeedDownloadOnline = true;

                    // The download is skipped while one is already running, and also when no
                    // TeamViewerUrl_<culture> value is configured.
                    if (isNeedDownloadOnline) {
                        //防止重複下載
                        if (isDownloading)
                            return;

                        using (WebClient client = new WebClient()) {

                            string TeamViewerUrl = Func.GetAppGlobalPermanentData("TeamViewerUrl_" + Prop.AppCulture, "");

                            if (TeamViewerUrl == "")
                                return;

                            //自動下載檔案
                            if (string.IsNullOrEmpty(SelectedExeName)) {
                                sourcePath = Prop.AppRootPath + "TeamViewerQS_" + Prop.AppCulture + ".exe";
                                if (File.Exists(sourcePath)) {
                                    File.Delete(sourcePath);
                                }
                            } else {
                                sourcePath = Prop.AppRootPath + SelectedExeName;
                                if (File.Exists(sourcePath)) {
                                    File.Delete(sourcePath);
                                }
                            }

                            // Progress and completion are handled by the two Client_ handlers.
                            // isDownloading is set only after DownloadFileAsync returns, so a
                            // failure while starting the download leaves it false.
                            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                            client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                            client.DownloadFileAsync(new Uri(TeamViewerUrl), sourcePath);
                            isDownloading = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                isDownloading = false;
            }
        }

        /// <summary>
        /// Runs when the download finishes. It clears the download state and moves the default tool
        /// into the TeamViewer subfolder. It then updates the menu label and either shows the MCgo
        /// setup choice or launches the tool through StartRemoteDesktop.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                isDownloading = false;
                data.Ratio = 0;
                string sourcePath1 = "";
                string sourcePath2 = "";
                string SelectedExeName = Func.GetAppGlobalPermanentData("RemoteDesktopTool", "");

                // Default tool example for culture en-US: the root file TeamViewerQS_en-US.exe is
                // the source and TeamViewer\TeamViewerQS_en-US.exe is the target. For a configured
                // tool name both paths are equal, so nothing is moved.
                if (string.IsNullOrEmpty(SelectedExeName))
                {
                    sourcePath1 = Prop.AppRootPath + "TeamViewerQS_" + Prop.AppCulture + ".exe";
                    sourcePath2 = Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe";
                }
                else
                {
                    sourcePath1 = Prop.AppRootPath + SelectedExeName;
                    sourcePath2 = Prop.AppRootPath + SelectedExeName;
                }

                Func.SystemLogger(Define.LogStatus.APP, this, new string[] { "[Client_DownloadFileCompleted] source="+ sourcePath1 });
                // The subfolder is created if needed. The copy overwrites any existing target, and
                // then the downloaded root file is deleted.
                if (File.Exists(sourcePath1) && sourcePath1 != sourcePath2) {
                    if (!Directory.Exists(Prop.AppRootPath + "TeamViewer"))
                    {
                        Directory.CreateDirectory(Prop.AppRootPath + "TeamViewer");
                    }

                    File.Copy(sourcePath1, sourcePath2, true);
                    File.Delete(sourcePath1);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.APP, this, new string[] { "[Client_DownloadFileCompleted] source not exist" });
                }

                // Now that the file exists in the subfolder, ShowRemoteDesktopItem switches the
                // label from the install text to the plain remote-desktop text.
                ShowRemoteDesktopItem();

                //MC 版本可支援 teamviewer 與 mcgo 模式
                if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                {
                    if (Common.install_teamviewer_enable_mcgo && MainContent.MainWindowPostfix == "4")
                    {
                        Common.install_teamviewer_enable_mcgo = false;
                        var dialog = new DialogWindow(52, true, "", "", true);
                        try
                        {                            
                            // If helpWin is null or reading IsLoaded throws, the catch centres the
                            // dialog, lists it in the taskbar and builds its title from the
                            // login-window title resource plus the culture postfix.
                            if (MainContent.helpWin.IsLoaded)
                            {
                                dialog.Owner = MainContent.helpWin;
                            }
                        }
                        catch (Exception)
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dialog.ShowInTaskbar = true;
                            dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "")).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        }
                        dialog.ShowDialog();
                        // Only an explicit true result continues. It hides helpWin, then creates
                        // the MCgo settings window or reloads a still-loaded one. The window is
                        // then shown, activated and moved onto the current screen.
                        if (dialog.DialogResult.HasValue)
                        {
                            if(dialog.DialogResult.GetValueOrDefault())
                            {
                                    MainContent.helpWin.Hide();
                                    if (MainContent.mcgoWin == null || !MainContent.mcgoWin.IsLoaded)
                                    {
                                        MainContent.mcgoWin = new MCgoSettingWindow();
                                    } else {
                                        //re-show
                                        MainContent.mcgoWin.Reload();
                                    }
                                    MainContent.mcgoWin.Show();
                                    MainContent.mcgoWin.Activate();
                                    Common.ShowWindowInCurrentScreen(MainContent.mcgoWin);
                            }

                        }
                    }
                    else
                    {
                        StartRemoteDesktop(); //原本 TeamViewer 處理方式。
                    }
                }
                else
                {
                    StartRemoteDesktop(); //原本 TeamViewer 處理方式。
                }
                

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Converts bytes received into a percentage rounded to two decimals, midpoints away from
        /// zero. Example: 512000 of 2048000 bytes gives 25. 1 of 3 gives 33.333… and is stored as
        /// 33.33.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            double receive = (double)e.BytesReceived;
            double total = (double)e.TotalBytesToReceive;
            double perc = (double)receive / (double)total * 100d;
            double roundPerc = Math.Round(perc, 2, MidpointRounding.AwayFromZero);
            data.Ratio = roundPerc;
        }

        /// <summary>
        /// Updates only the remote-desktop entry. When ShowRemoteDesktop is "1" and the configured
        /// tool file does not exist, the label depends on the default tool in the TeamViewer
        /// subfolder: the launch text if it is present, otherwise the install text. If it is absent
        /// and no download URL is configured, the entry is collapsed. When the configured file
        /// exists, nothing changes.
        /// </summary>
        private void ShowRemoteDesktopItem()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("ShowRemoteDesktop", "1") == "1")
                {
                    string SelectedExeName = Func.GetAppGlobalPermanentData("RemoteDesktopTool", "");
                    // With an empty RemoteDesktopTool, the path is the root folder itself, and
                    // File.Exists returns false for a directory, so the default-tool branch runs.
                    if (!File.Exists(Prop.AppRootPath + SelectedExeName))
                    {
                        if (File.Exists(Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe"))
                        {
                            this.text_remoteDesktop.Text = Func.GetResource("APPM.k012", "Remote Desktop Help").ToString();
                        }
                        else
                        {
                            //讀取不到 Url 的時候隱藏
                            if (Func.GetAppGlobalPermanentData("TeamViewerUrl_" + Prop.AppCulture, "") == "")
                            {
                                border_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                                line_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                                this.text_remoteDesktop.Text = Func.GetResource("APPM.k014", "Install Remote Desktop Help").ToString();
                        }
                    }
                }
                else
                {
                    border_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                    line_remoteDesktop.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void text2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void text2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Writes one APP log line per entry of MainContent.alertAppid, as the key and the value's
        /// ToString separated by a space.
        /// </summary>
        private void btn_showDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (string key in MainContent.alertAppid.Keys)
                {
                    Func.SystemLogger(Define.LogStatus.APP, this, new string[] { key + " " + MainContent.alertAppid[key].ToString() });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Acts only when the modifier state is exactly Control. Ctrl+Shift or a plain click does
        /// nothing. It then calls memberAPI.DoSomething with the arguments shown and ignores the
        /// result.
        /// </summary>
        private void btn_showTCore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    object result = null;
                    MainContent.memberAPI.DoSomething(32, 1, "", ref result);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A non-empty LoginWindowKey other than "Algo" opens the in-app change-password dialog. An
        /// empty key or "Algo" opens the ChangePwdUrl page through ShowWebPage instead, with no
        /// "ex:" prefix added.
        /// </summary>
        private void grid4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                if (LoginWindowKey != "Algo" && LoginWindowKey != "")
                {
                    try {
                        MainContent.GrayWindow(true);
                        // The main window is greyed while the modal dialog is open. The account
                        // label is the broker id, a dash and the login id. For example,
                        // TradeBrokerID B1 with login_id u1 gives B1-u1. When loginType is not 0,
                        // Common.id is used instead of login_id.
                        DialogWindow_ChangePassword dwc = new DialogWindow_ChangePassword(1, false);// 1:MainWindow, 0:LoginWindow
                        if (Common.loginType == 0) {
                            dwc.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                        } else {
                            dwc.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                        }
                        dwc.Title = Func.GetResource("APPM.k1910", "Change Password").ToString();//修改密碼
                        dwc.ShowDialog();
                        // The grey state is cleared only when the dialog reports a result.
                        if (dwc.DialogResult.HasValue) {
                            MainContent.GrayWindow(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + global::System.Environment.NewLine + ex.StackTrace });
                    }
                }
                else{
                    MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("ChangePwdUrl", ""), true, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies the loaded document's title to WebWin through dynamic binding. Any failure, such
        /// as the document not exposing a Title, is logged rather than thrown.
        /// </summary>
        void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                var browser = sender as WebBrowser;
                if (browser != null)
                {
                    dynamic doc = browser.Document;
                    this.WebWin.Title = doc.Title;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes WebWin when the message id is 130. Every message still returns zero and leaves
        /// handled untouched, so normal processing continues.
        /// </summary>
        IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr zero = IntPtr.Zero;
            switch (msg)
            {
                case 130:
                    this.WebWin.Close();
                    break;
            }
            return zero;
        }

        /// <summary>
        /// In layout "4" the error report window is owned by a loaded helpWin, falling back to the
        /// main window, and centred on screen. Other layouts use the main window as owner. If
        /// assigning the owner throws, the window is only centred.
        /// </summary>
        private void grid3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow_ErrorReport ewin = new DialogWindow_ErrorReport(0, "", "");
                try {
                    if (MainContent.MainWindowPostfix == "4") {
                        if (MainContent.helpWin != null && MainContent.helpWin.IsLoaded) {
                            ewin.Owner = MainContent.helpWin;
                        } else {
                            ewin.Owner = Application.Current.MainWindow;
                        }
                        ewin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    } else {
                        ewin.Owner = Application.Current.MainWindow;
                    }
                } catch (Exception) {
                    ewin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                ewin.Show();
                ewin.Activate();
               
            }  catch (Exception ex)   {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
             }
            
        }

        /// <summary>
        /// HelpSite2 falls back to the HelpSite app property. The value is first treated as a path
        /// under the application root. For example, manual.pdf opens AppRootPath\manual.pdf through
        /// the shell if it exists. Otherwise it is shown as a web page with the "ex:" prefix added
        /// when missing.
        /// </summary>
        public void grid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string url = Func.GetAppGlobalPermanentData("HelpSite2", Func.GetAppProperty("HelpSite", "").ToString()).ToString();
            try
            {
                String file_path = Prop.AppRootPath + url;
                Func.SystemLogger(Define.LogStatus.APP, this, new string[] { "[grid2_MouseLeftButtonUp] url=" + url });
                Func.SystemLogger(Define.LogStatus.APP, this, new string[] { "[grid2_MouseLeftButtonUp] file_path=" + file_path });
                if (File.Exists(file_path))
                {
                    Func.SystemLogger(Define.LogStatus.APP, this, new string[] { "[grid2_MouseLeftButtonUp] 檔案不存在!! " + file_path });

                    Process.Start(file_path);
                }
                else
                {
                    if (!url.ToLower().StartsWith("ex:"))
                    {
                        url = "ex:" + url;
                    }
                    MainContent.self.ShowWebPage(Application.Current.MainWindow, url, false, true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                Process.Start("iexplore", url);
            }
        }

        /// <summary>
        /// HelpSite1 falls back to the WebSite app property and always goes to ShowWebPage with the
        /// "ex:" prefix ensured. If that call throws, Process.Start is tried with the iexplore name
        /// and the URL.
        /// </summary>
        public void grid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string url = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString()).ToString();
            try
            {
                if (!url.ToLower().StartsWith("ex:"))
                {
                    url = "ex:" + url;
                }
                MainContent.self.ShowWebPage(Application.Current.MainWindow, url, false, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                Process.Start("iexplore", url);
            }
        }

        /// <summary>
        /// Runs each time the control is loaded, so the tooltips, version texts and account text
        /// reflect the current MainContent and Common state rather than values from construction
        /// time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // isBeta becomes "0" when UpdateBeta is "2", or when UpdateBeta is "1" and
                // OnlyRelease is "0". Every other combination gives "1". For example, UpdateBeta
                // "1" with the default OnlyRelease "1" gives "1".
                string isBeta = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    isBeta = "0";
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    isBeta = "0";
                }
                else
                {
                    isBeta = "1";
                }

                // Only the "0" case shows the store server address in text2's tooltip. The "
                // (4.6)" suffix is added when AppManagerServer4.6 is configured and isServerNET46
                // is set. The region line is always present.
                if (isBeta == "0")
                {
                    if (Func.GetAppGlobalPermanentData("AppManagerServer4.6", "").Trim() != "")
                    {
                        text2.ToolTip = "Server: " + MainContent.AppStore_URL + (MainContent.isServerNET46 ? " (4.6)" : "") +
                            Environment.NewLine + "Region: " + MainContent.region;
                    }
                    else
                    {
                        text2.ToolTip = "Server: " + MainContent.AppStore_URL +
                            Environment.NewLine + "Region: " + MainContent.region;
                    }
                }
                else
                {
                    text2.ToolTip = "Region: " + MainContent.region;
                }

                var update_xml_path = Prop.AppRootPath + "update.xml";
                string AppManagerKey = string.Empty;
                string AppManagerCurrVer = string.Empty;
                string TCoreKey = string.Empty;
                string TCoreCurrVer = string.Empty;
                // Version keys and current versions come from Common.ReadUpdateXml only when
                // update.xml exists. Otherwise the four strings stay empty and the labels below
                // show nothing after their prefixes.
                if (File.Exists(update_xml_path))
                {
                    var version_info = Common.ReadUpdateXml();
                    AppManagerKey = version_info["AppManagerKey"];
                    AppManagerCurrVer = version_info["AppManagerCurrVer"];
                    TCoreKey = version_info["TCoreKey"];
                    TCoreCurrVer = version_info["TCoreCurrVer"];
                    //TC 版本也需要處理
                    try
                    {
                        // Update notes found in manager_update_info under the manager key are
                        // appended to text2's tooltip after a blank line. Notes under the core key
                        // become text2_1's tooltip, which is first reset to empty. Any failure
                        // while adding notes is ignored.
                        if (MainContent.manager_update_info.ContainsKey(AppManagerKey) &&
                            MainContent.manager_update_info[AppManagerKey].Trim() != "")
                        {
                            text2.ToolTip += Environment.NewLine;
                            text2.ToolTip += Environment.NewLine;
                            text2.ToolTip += MainContent.manager_update_info[AppManagerKey];
                        }

                        text2_1.ToolTip = "";
                        if (MainContent.manager_update_info.ContainsKey(TCoreKey) &&
                            MainContent.manager_update_info[TCoreKey].Trim() != "")
                        {
                            if (text2_1.ToolTip.ToString().Trim() != "")
                                text2_1.ToolTip += Environment.NewLine;
                            text2_1.ToolTip += MainContent.manager_update_info[TCoreKey];
                        }
                    }
                    catch (Exception)
                    {
                    }   
                }

                // The .NET line shows both values, for example ".Net Framework: 4.8 (528040)".
                text_net_ver.Text = ".Net Framework: " + Common.netVersion + " (" + Common.netRelease + ")";
                text2.Text = Common.login_window_title + ": " + AppManagerCurrVer;
                text2_1.Text = "Core: " + TCoreCurrVer;

                // The CEF line is made visible only when MainContent.CEFVersion is non-empty.
                // Otherwise its XAML visibility is left as it is.
                if (MainContent.CEFVersion != "") {
                    text2_2.Text = "CEF: " + MainContent.CEFVersion;
                    text2_2.Visibility = System.Windows.Visibility.Visible;
                }

                //帳號顯示星號
                String maskLoginID = Func.GetAppGlobalPermanentData("MaskLoginID", "0",false);
                if (Common.loginType == 0) {
                    if (maskLoginID == "1") {
                        this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + TCoreAPI.Util.MaskID(MainContent.login_id);
                    } else {
                        this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + MainContent.login_id;
                    }
                } else {
                    if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader) {
                        if (maskLoginID == "1") {
                            decimal val;
                            if (Common.loginData.Id.StartsWith("+886") || decimal.TryParse(Common.loginData.Id, out val)) {
                                this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + TCoreAPI.Util.MaskID(Common.loginData.Id);
                            } else {
                                this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + Common.id;
                            }
                        } else {
                            this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + Common.id;
                        }
                    } else {
                        if (maskLoginID == "1") {
                            this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + TCoreAPI.Util.MaskID(Common.id);
                        } else {
                            this.text3.Text = Func.GetResource("SM.k302").ToString().Replace("\\n", "\r\n") + Common.id;
                        }
                    }
                }

                // The star image marks the "0" state. Hidden, rather than Collapsed, keeps its
                // layout space in the "1" state.
                if (isBeta == "0")
                {
                    this.img_star.Visibility = System.Windows.Visibility.Visible;
                }
                else if (isBeta == "1")
                {
                    this.img_star.Visibility = System.Windows.Visibility.Hidden;
                }

                // Both timers are rescheduled with a due time of 1000 and their stored periods, so
                // each next fires about a second after the control loads. A null timer is skipped.
                if (MainContent.updateTimer != null)
                    MainContent.updateTimer.Change(1000, MainContent.timerStartTime);
                if (MainContent.self.appIdListTimer != null)
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
