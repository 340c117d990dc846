/*
 * Runs one app update in a small progress dialog as a chain of three downloads: app info, then the
 * app image, then the app binary. Each stage is started by the completion event of the stage
 * before it, and the info and binary stages run on their own STA threads. Progress and network
 * errors arrive as framework messages grouped by app id. If the binary stage fails and a non-empty
 * "<install folder>.bak.zip" exists, the install folder is deleted and the backup is extracted
 * with 7z; a result dialog may then be shown before the window closes. Cancel state, the update
 * queue, the pending-update table and the app list controls are shared through MainContent and are
 * changed from several of these handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Net;
using System.Management;
using I4Framework;
using CefSharp;
using System.Drawing;
using TCoreAPI;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using static I4Framework.Define;
using I4Framework.Serializable;
using System.Collections.Concurrent;

namespace APPManager.Download
{
    /// <summary>
    /// DownloadingApp.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadingApp : Window
    {
        /// <summary>
        /// Keys this dialog's app everywhere: the install folder path, the progress message group
        /// names, the update queue and the matching of list items in every layout.
        /// </summary>
        public string appId = "";

        public string appName = "";
        /// <summary>
        /// newAppVersion is derived in appInfo_OnCompletedEvent: it is downloadAppVersion when that
        /// was given, otherwise oldAppVersion or the server's version, depending on the status
        /// code.
        /// </summary>
        public string oldAppVersion = "";
        public string downloadAppVersion = "";
        public string newAppVersion = "";
        /// <summary>
        /// Starts as the constructor value and is replaced by the server's code only when no
        /// download version was given; it is passed on to AppBinary and to UpdateAppInfo.
        /// </summary>
        public string statusCode = "";
        public string timeStamp = "";
        public UserControl BackContent = null;
        /// <summary>
        /// Set from the downloaded image stream before the binary stage starts, then handed to the
        /// binary download and to UpdateAppInfo when a backup is restored.
        /// </summary>
        public System.Drawing.Image IconImage = null;
        public bool isInstalled = false;
        /// <summary>
        /// Backup archive paths are built from this by trimming trailing backslashes and appending
        /// ".bak.zip", so a value of "Apps\A01\" gives "Apps\A01.bak.zip" next to the folder.
        /// </summary>
        public string appInstallPath = "";
        public string exeFileName = "";
        public string appRemoveExe = "";
        public string appDIR = "";
        /// <summary>
        /// Filled from the server's app info; when it arrives empty, the binary thread falls back
        /// to appBinaryEncoding and then to the AppBinaryEncoding property.
        /// </summary>
        public string zipEncodeName = "";
        /// <summary>
        /// Read from the local AppInfo.xml in StartDownload; it stays null when that file gives no
        /// map, and the binary stage then uses the property default instead.
        /// </summary>
        public System.Text.Encoding appBinaryEncoding = null;
        public Frame BackFrame = null;
        public string cate = "";
        public bool isExternalApp = false;
        /// <summary>
        /// Set by CancelDownloadApp and cleared by every constructor; no method of this class reads
        /// it when deciding what to do next.
        /// </summary>
        public static bool cancelDownload = false;
        /// <summary>
        /// Per-dialog cancel mark, checked before the binary thread starts and before any backup
        /// restore, so a cancelled update stops the chain and never rolls back.
        /// </summary>
        private bool isCancelled = false;
        /// <summary>
        /// Chosen once in the constructor and passed unchanged to all three download stages.
        /// </summary>
        bool isReview = false;
        bool needUnzipFile = true; //true:解壓縮 (update用) false:不解壓縮 (update before login用)
        bool updateBeforeLogin = false; //是否為update before login 若為true則不需使用者連按兩次登入按鈕開啟mainwindow
        public string sid = "";
        /// <summary>
        /// The three stage objects are kept in fields so CancelDownloadApp can abort whichever
        /// requests exist; each stays null until its stage has been created.
        /// </summary>
        private AppInfo appInfo;
        private AppImage appImg;
        private AppBinary appBinary;

        /// <summary>
        /// Only stores the arguments, prepares the UI and registers for messages; no download
        /// starts until Window_Loaded calls StartDownload. An empty downloadVersion lets the
        /// server's info decide the target version.
        /// </summary>
        public DownloadingApp(string appid, string appname, string oldVersion,string downloadVersion, string timestamp, string status_code, string appcate = "", bool showCancelButton = false,bool needUnzipFile = true, bool update_before_login = false)
        {
            InitializeComponent();
            Func.SystemLogger(LogStatus.Debug, this, "[DownloadingApp] appid=" + appid + " appname=" + appname + " oldVersion="+oldVersion);
            // The static cancel flag is shared by every instance, so each new dialog clears
            // it. Each dialog decides on its own cancel through its own isCancelled flag.
            DownloadingApp.cancelDownload = false;
            this.appId = appid;
            this.appName = appname;
            this.oldAppVersion = oldVersion;
            this.downloadAppVersion = downloadVersion;
            this.cate = appcate;
            this.timeStamp = timestamp;
            this.statusCode = status_code;
            this.needUnzipFile = needUnzipFile;
            this.updateBeforeLogin = update_before_login;

            // Before login the cancel buttons are hidden, so the dialog can only end through a
            // stage result or a web error.
            if (this.updateBeforeLogin)
            {
                this.grid_buttons.Visibility = Visibility.Collapsed;
            }

            // For example UpdateBeta "2" gives true, UpdateBeta "1" with OnlyRelease "0" gives
            // true, and UpdateBeta "1" with OnlyRelease "1", or any other value, gives false.
            if (MainContent.UpdateBeta == "2") //新版RTM user
            {
                this.isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0") //beta user
            {
                this.isReview = true;
            }
            else //一般user
            {
                this.isReview = false;
            }

            Func.SystemLogger(LogStatus.Debug, null, "6 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0"));

            // AppFilesPath is joined to the id without a separator, so it must already end with a
            // path separator for this to name a subfolder.
            this.appInstallPath = MainContent.AppFilesPath + appId;

            this.txt_name.Text = appname;
            this.txt_info.Text = Func.GetResource("APPM.k908", "App Downloading...").ToString();

            string c = Prop.AppDictionariesRPath;

            // The Dark theme gets the second loading animation; every other theme name gets the
            // first.
            if (MainContent.AppExtendedResources != "Dark")
            {
                this.DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + c + "Images/loading.gif";
            }
            else
            {
                this.DownloadBainaryIndicator.GifSource = "pack://siteoforigin:,,,/" + c + "Images/loading2.gif";
            }

            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            // Group names carry the app id so progress sent for another app never moves this bar;
            // CloseWindow unregisters these same three names, so both lists must change together.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
            Func.RegisterMessage(this, "WebException");

            // Under the Dark theme the border brush follows window activation, switched by the two
            // handlers below.
            if (MainContent.AppExtendedResources == "Dark")
            {
                Activated += new EventHandler(DialogWindow_Activated);
                Deactivated += new EventHandler(DialogWindow_Deactivated);

                this.border.BorderThickness = new Thickness(1, 1, 1, 1);
                this.text_precent.Foreground = new BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.Brush;

            }

            // The TW build shows a taller bar with the numeric percentage that
            // OnFrameworkMessageEx writes.
            if (Common.version_type == Common.VersionType.TW)
            {
                this.progress.Height = 17;
                this.text_precent.Visibility = Visibility.Visible;
            }
        }

        void DialogWindow_Deactivated(object sender, EventArgs e)
        {
            this.border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        void DialogWindow_Activated(object sender, EventArgs e)
        {
            this.border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }
        
        /// <summary>
        /// Refreshes category and encoding from the local AppInfo.xml, then starts the info stage
        /// on a new thread and returns at once; every later result comes back through the appInfo
        /// events.
        /// </summary>
        public void StartDownload()
        {
            try
            {
                Property<string, string> obj = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + this.appId + "\\AppInfo.xml", this);

                if (obj != null)
                {
                    // An empty CATE keeps the category that was passed to the constructor.
                    if (obj["CATE"] != "")
                    {
                        this.cate = obj["CATE"];
                    }

                    // A ZIPENCODE entry in the local file wins over the application-wide
                    // AppBinaryEncoding property.
                    string encodeName = obj.ContainsKey("ZIPENCODE") ? obj["ZIPENCODE"] : Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();

                    // Example: "utf8" becomes "UTF8" and then "UTF-8"; "UTF-8" is left alone
                    // because it already has a hyphen.
                    if (encodeName.ToUpper().StartsWith("UTF") && encodeName.IndexOf("-") < 0) //系統語系是UTF-8，但encodeName是UTF8，要修正(加上-)
                    {
                        encodeName = encodeName.ToUpper().Replace("UTF", "UTF-");
                    }
                    // An unknown encoding name makes GetEncoding throw here, before the thread
                    // below exists, so the outer catch only logs and no stage is started at all.
                    this.appBinaryEncoding = System.Text.Encoding.GetEncoding(encodeName); //DB 查無資料則預設為 UTF-8
                }

                // Runs the info request off the UI thread. An exception inside this thread is only
                // logged; no failure event is raised and the window is not closed from here.
                Thread infoThread = new Thread(() =>
                {
                    try
                    {
                        appInfo = new AppInfo();
                        appInfo.OnCompletedEvent += new AppInfo.DownloadCompletedDelegate(appInfo_OnCompletedEvent);
                        appInfo.OnFailedEvent += new AppInfo.DownloadFailedDelegate(appInfo_OnFailedEvent);
                        
                        int miliseconds = -1;
                        if (this.updateBeforeLogin) //若updateBeforeLogin則10秒為timeout
                        { 
                            miliseconds = 10000;
                        }
                        // Besides the timeout, only the app id and the review flag are sent; the
                        // stage reports back only through the two handlers subscribed above.
                        appInfo.Download(appId, this.isReview,miliseconds);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
                    }
                });
                infoThread.SetApartmentState(ApartmentState.STA);
                infoThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Grays the main window first; GrayWindow(false) is called later on cancel, on a web error
        /// and after the result dialog in the two binary-thread failure paths.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.GrayWindow(true);

            StartDownload();
        }

        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelDownloadApp();
        }

        /// <summary>
        /// Returns true once all steps ran and false if any of them threw. Both cancel flags are
        /// set before any request is aborted, so handlers fired by an abort already see
        /// isCancelled.
        /// </summary>
        public bool CancelDownloadApp()
        {
            Func.SystemLogger(LogStatus.Debug, this, "[CancelDownloadApp] 取消更新 appid=" + this.appId);

            try
            {
                DownloadingApp.cancelDownload = true;
                this.isCancelled = true;

                // Broadcasts CancelUpdateAll to other listeners of the framework message system.
                Func.SendMessage(this, MessageType.Cancel, null, "CancelUpdateAll");

                // Each stage is aborted only if it was created and has a live request; stages not
                // yet started are skipped.
                if (appInfo != null && appInfo.webReq != null)
                {
                    appInfo.webReq.AbortDownloading();
                }

                if (appImg != null && appImg.webReq != null)
                {
                    appImg.webReq.AbortDownloading();
                }

                if (appBinary != null && appBinary.webReq != null)
                {
                    appBinary.webReq.AbortDownloading();
                }

                // The main window is ungrayed here because the stage failure handlers will not run
                // for a cancelled chain.
                MainContent.GrayWindow(false);
                CloseWindow();
                return true;
            }
            catch (Exception ex)
			{
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
                return false;
			}
        }

        /// <summary>
        /// Info stage failure: raises this dialog's failure event, closes the window, and before
        /// login also drops the app from the update queue so the queue can still drain.
        /// </summary>
        private void appInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Debug, this, "[appInfo_OnFailedEvent]");

            try
            {
                this.OnFailedEvent(this, null);
                CloseWindow();

                if (this.updateBeforeLogin) { //若update before login 則將appId從更新队列移除
                    if (MainContent.update_queue.Contains(appId)) {
                        MainContent.update_queue.Remove(appId);
                    }
                }               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Info stage success: records the service id and server zip encoding, decides the target
        /// version, then starts the image stage with the same review flag and timeout rule.
        /// </summary>
        private void appInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppInfo info = sender as AppInfo;
                if(info == null)
                    return;
                
                Func.SystemLogger(LogStatus.Debug, this, "[appInfo_OnCompletedEvent] appId=" + appId + " appVersion=" + info.appVersion + " statusCode=" + info.statusCode);

                this.sid = info.serviceid;
                this.zipEncodeName = info.zipEncodeName; //取得zip編碼名稱 (utf8或big5)

                // Example: no download version, old "1.0", server appVersion "1.1"; code "06"
                // gives newAppVersion "1.1", while any code besides 06, 08 and 12 keeps "1.0".
                // With download version "2.0" the result is "2.0" and the constructor's status
                // code stays.
                if (string.IsNullOrEmpty(this.downloadAppVersion))
                {
                    this.newAppVersion = oldAppVersion;
                    this.statusCode = info.statusCode;

                    if (this.statusCode == "06" || this.statusCode == "08" || this.statusCode == "12")
                    {
                        this.newAppVersion = info.appVersion;
                    }
                }
                else
                {
                    this.newAppVersion = this.downloadAppVersion;
                }

                // The image stage is created in the calling thread of this handler rather than on
                // a new thread.
                appImg = new AppImage();
                appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);

                int miliseconds = -1;
                if (this.updateBeforeLogin) //若updateBeforeLogin則10秒為timeout
                {
                    miliseconds = 10000;
                }
                appImg.Download(appId, this.isReview, miliseconds);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Image stage failure handling matches the info stage: raise the failure event, close, and
        /// free the update queue slot before login.
        /// </summary>
        private void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Debug, this, "[appImg_OnFailedEvent]");

            try
            {
                this.OnFailedEvent(this, null);
                CloseWindow();

                if (this.updateBeforeLogin) { //若update before login 則將appId從更新队列移除
                    if (MainContent.update_queue.Contains(appId)) {
                        MainContent.update_queue.Remove(appId);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Image stage success: builds the icon, stops if the user cancelled, then runs the binary
        /// download on a new STA thread whose failures lead to a backup restore and a result
        /// dialog.
        /// </summary>
        private void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppImage img = sender as AppImage;
                if (img == null)
                    return;

                // Decoded before the cancel check; an unreadable image throws here, outside the
                // inner try, so only the outermost catch logs it and no restore or dialog follows.
                IconImage = System.Drawing.Image.FromStream(img.ImageMemStream);
                try
                {
                    // A cancel between stages ends the chain here without closing, since
                    // CancelDownloadApp has already closed the window.
                    if (isCancelled)
                    {
                        return;
                    }

                    Thread binaryThread = new Thread(() =>
                    {
                        try
                        {
                            // Assigned inside the thread, so a cancel that happens before this
                            // line finds appBinary null and has nothing to abort.
                            appBinary = new AppBinary();
                            appBinary.appCate = this.cate;
                            appBinary.statusCode = this.statusCode;
                            appBinary.OnDownloadCompletedEvent += new AppBinary.DownloadCompletedDelegate(appBinary_OnCompletedEvent);
                            appBinary.OnInstalledCompletedEvent += new AppBinary.InstalledCompletedDelegate(appBinary_OnInstalledCompletedEvent);
                            appBinary.OnFailedEvent += new AppBinary.DownloadFailedDelegate(appBinary_OnFailedEvent);

                            // With an empty encoding name the local or default encoding name is
                            // used, so the binary download still starts.
                            if (zipEncodeName == "")
                            {
                                zipEncodeName = appBinaryEncoding != null ? appBinaryEncoding.WebName : Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();
                            }
                            // If the fallbacks still yield an empty name, Download is never called
                            // and no event follows, so the dialog stays open.
                            if (zipEncodeName != "")
                            { //若檔名編碼不為空則使用檔名編碼取得 Encoding

                                // Same "UTF8" to "UTF-8" correction as in StartDownload, applied
                                // to the encoding that names the zip entries.
                                if (zipEncodeName.ToUpper().StartsWith("UTF") && zipEncodeName.IndexOf("-") < 0) //系統語系是UTF-8，但encodeName是UTF8，要修正(加上-)
                                {
                                    zipEncodeName = zipEncodeName.ToUpper().Replace("UTF", "UTF-");
                                }

                                int miliseconds = -1;
                                if (this.updateBeforeLogin) //若updateBeforeLogin則10秒為timeout
                                {
                                    miliseconds = 10000;
                                }
                                // GetEncoding throws for an unknown name; that lands in the catch
                                // below and leads to the restore path. Note that newAppVersion is
                                // passed before oldAppVersion.
                                appBinary.Download(appId, appName, newAppVersion,oldAppVersion, timeStamp, IconImage, "UPD", "", this.sid, isReview, Encoding.GetEncoding(zipEncodeName), this.needUnzipFile, miliseconds);
                            }
                        }
                        catch (Exception exx)
                        {
                            try
                            {
                                Func.SystemLogger(LogStatus.Error, this, exx.Message + Environment.NewLine + exx.StackTrace); // Exception process

                                if (this.isCancelled == false)
                                {
                                    // FileInfo can be built for a missing file; Length is only
                                    // read after File.Exists passes, thanks to the short-circuit
                                    // &&.
                                    FileInfo finfo2 = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");
                                    if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && finfo2.Length > 0)
                                    {
                                        // This code runs on the binary thread, so the text and
                                        // list label changes are marshalled to the UI thread and
                                        // are not awaited.
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                                        {
                                            this.txt_info.Text = Func.GetResource("APPM.k913").ToString();
                                            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                            {
                                                // Only AppManagement rows with this app id get the
                                                // restoring label; rows for other apps are
                                                // untouched.
                                                foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                                {
                                                    if (item != null && item.appId == this.appId)
                                                    {
                                                        item.btn_cancel.Content = Func.GetResource("APPM.k961", "Restoring").ToString();
                                                    }
                                                }
                                            }

                                        });

                                        Func.SystemLogger(LogStatus.Debug, this, "[appImg_OnCompletedEvent] 1 App更新失敗回復備份，先移除App " + this.appId);
                                        // The half-updated folder is removed first so the
                                        // extracted backup is not mixed with files from the new
                                        // version.
                                        if (Directory.Exists(appInstallPath))
                                        {
                                            Common.DeleteDirectory(appInstallPath, this);
                                        }
                                        Func.SystemLogger(LogStatus.Debug, this, "[appImg_OnCompletedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip");
                                        // * 使用 * 7z克服中文亂碼問題，並且可以設定 Process 不顯示畫面
                                        string unpackDirectory = appInstallPath;
                                        string zipToUnpack = appInstallPath.TrimEnd('\\') + ".bak.zip";
                                        string sevenZipPath = Prop.AppRootPath + "7z\\7z.exe";
                                        // Without 7z.exe nothing is extracted and AppInfo.xml is
                                        // not rewritten, although the install folder has already
                                        // been deleted.
                                        if (File.Exists(sevenZipPath))
                                        {
                                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                                            p.StartInfo.FileName = sevenZipPath;
                                            // 7z "x" extracts with full paths into the -o folder,
                                            // and -y answers yes to every prompt. Example: x
                                            // "Apps\A01.bak.zip" -o"Apps\A01" -y -bsp1. Quotes are
                                            // stripped from both paths so neither can close the
                                            // quoting early.
                                            p.StartInfo.Arguments = "x \"" + StripQuotes(zipToUnpack) + "\" -o\"" + StripQuotes(unpackDirectory) + "\" -y -bsp1"; // -bsp1 >stdout >stderr
                                            p.StartInfo.UseShellExecute = false; // 是否使用作業系統 shell 啟動
                                            // Both output streams are redirected and read asynchronously.
                                            // WaitForExit is then called with no timeout, so this
                                            // thread stays blocked until 7z exits.
                                            p.StartInfo.RedirectStandardOutput = true;
                                            p.StartInfo.RedirectStandardError = true;
                                            p.StartInfo.CreateNoWindow = true; // 不顯示程式視窗  
                                            p.Start();
                                            p.BeginOutputReadLine();
                                            p.BeginErrorReadLine();
                                            // * 工作完畢 * //
                                            p.WaitForExit();
                                            // After extraction AppInfo.xml is rewritten so the
                                            // restored app is recorded at its old version.
                                            string appinfoPath = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                                            if (this.oldAppVersion == "") { //若找不到舊的版本則用新版本覆寫
                                                this.oldAppVersion = this.newAppVersion;
                                            }
                                            // The empty argument and the remaining values are
                                            // passed through unchanged from this dialog's fields.
                                            AppBinary.UpdateAppInfo(appinfoPath, this.appId, this.appName, this.oldAppVersion, this.cate, this.timeStamp, "", this.statusCode, this.sid, this.IconImage);
                                        }
                                    }
                                }
                            }
                            catch (Exception exxx)
                            {
                                Func.SystemLogger(LogStatus.Error, this, exxx.Message + Environment.NewLine + exxx.StackTrace);
                            }
                            finally
                            {
                                // Runs on every exit from the catch, restored or not. Before login
                                // no dialog is shown and the window is not closed here.
                                if (updateBeforeLogin == false)
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                                    {
                                        // ShowDialog blocks this dispatcher callback until the
                                        // user closes the result dialog; only then is the main
                                        // window ungrayed and this window closed.
                                        DialogWindow d = new DialogWindow(29, true, appName, "", true);
                                        try
                                        {
                                            // If reading MainWindow throws, for example when there
                                            // is none, the catch instead centres the dialog, shows
                                            // it in the taskbar and gives it the login window
                                            // title.
                                            if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) //若無mainwindow則設為startupcenterscreen
                                            {
                                                d.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainContent.MainWindowPostfix == "4")
                                            {
                                                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            d.ShowInTaskbar = true;
                                            // The title is the login window title resource, with
                                            // App.Name as its fallback, followed by the
                                            // culture-specific postfix.
                                            d.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                        }
                                        d.ShowDialog();
                                        MainContent.GrayWindow(false);
                                        if (!updateBeforeLogin)
                                        {
                                            CloseWindow();
                                        }
                                    });
                                }
                            }
                        }
                    });
                    // The thread is started without being joined, so this handler returns while
                    // the binary download is still running.
                    binaryThread.SetApartmentState(ApartmentState.STA);
                    binaryThread.Start();
                }
                catch (Exception ex111)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex111.Message + Environment.NewLine + ex111.StackTrace); // Exception process

                    try
                    {
                        // The same conditions as the thread's catch apply: not cancelled, and a
                        // non-empty backup zip next to the install folder.
                        if (this.isCancelled == false)
                        {
                            FileInfo finfo2 = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");
                            if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && finfo2.Length > 0)
                            {
                                this.Dispatcher.BeginInvoke(
  System.Windows.Threading.DispatcherPriority.Normal,
  (ThreadStart)delegate()
  {
      this.txt_info.Text = Func.GetResource("APPM.k913").ToString();
      if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
      {
          foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
          {
              if (item != null && item.appId == this.appId)
              {
                  item.btn_cancel.Content = Func.GetResource("APPM.k961", "Restoring").ToString();
              }
          }
      }
  });

                                Func.SystemLogger(LogStatus.Debug, this, "[appImg_OnCompletedEvent] 2 App更新失敗回復備份，先移除App " + this.appId);
                                // The install folder is deleted before extraction, exactly as on
                                // the thread path.
                                if (Directory.Exists(appInstallPath))
                                {
                                    Common.DeleteDirectory(appInstallPath, this);
                                }
                                Func.SystemLogger(LogStatus.Debug, this, "[appImg_OnCompletedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip");
                                // * 使用 * 7z克服中文亂碼問題，並且可以設定 Process 不顯示畫面
                                string unpackDirectory = appInstallPath;
                                string zipToUnpack = appInstallPath.TrimEnd('\\') + ".bak.zip";
                                string sevenZipPath = Prop.AppRootPath + "7z\\7z.exe";
                                // A missing 7z.exe skips both the extraction and the AppInfo.xml
                                // rewrite.
                                if (File.Exists(sevenZipPath))
                                {
                                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                                    p.StartInfo.FileName = sevenZipPath;
                                    p.StartInfo.Arguments = "x \"" + StripQuotes(zipToUnpack) + "\" -o\"" + StripQuotes(unpackDirectory) + "\" -y -bsp1"; // -bsp1 >stdout >stderr
                                    p.StartInfo.UseShellExecute = false; // 是否使用作業系統 shell 啟動
                                    p.StartInfo.RedirectStandardOutput = true;
                                    p.StartInfo.RedirectStandardError = true;
                                    p.StartInfo.CreateNoWindow = true; // 不顯示程式視窗  
                                    p.Start();
                                    p.BeginOutputReadLine();
                                    p.BeginErrorReadLine();
                                    // * 工作完畢 * //
                                    p.WaitForExit();
                                    string appinfoPath = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                                    // With no known old version, the new version is recorded for
                                    // the restored app.
                                    if (this.oldAppVersion == "")
                                    { //若找不到舊的版本則用新版本覆寫
                                        this.oldAppVersion = this.newAppVersion;
                                    }
                                    AppBinary.UpdateAppInfo(appinfoPath, this.appId, this.appName, this.oldAppVersion, this.cate, this.timeStamp, "", this.statusCode, this.sid, this.IconImage);
                                }
                            }
                        }
                    }
                    catch (Exception ex11111)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex11111.Message + Environment.NewLine + ex11111.StackTrace);
                    }
                    finally
                    {
                        // Before login this path neither shows the dialog nor closes the window.
                        if (updateBeforeLogin == false)
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                            {
                                DialogWindow d = new DialogWindow(29, true, appName, "", true);
                                try
                                {
                                    if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) //若無mainwindow則設為startupcenterscreen
                                    {
                                        d.Owner = Application.Current.MainWindow;
                                    }
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    d.ShowInTaskbar = true;
                                    d.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                                }
                                d.ShowDialog();
                                MainContent.GrayWindow(false);
                                if (!updateBeforeLogin)
                                {
                                    CloseWindow();
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Binary stage failure. When the update was not cancelled and a non-empty backup exists,
        /// one of three outcomes follows the delete attempt: the delete failed, the delete worked
        /// but AppInfo.xml had not existed, or the delete worked and the backup is restored. The
        /// failure event and close run after all of this.
        /// </summary>
        private void appBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.Debug, this, "[appBinary_OnFailedEvent]");
            try
            {
                if (this.isCancelled == false)
                {
                    FileInfo finfo2 = new FileInfo(appInstallPath.TrimEnd('\\') + ".bak.zip");
                    if (File.Exists(appInstallPath.TrimEnd('\\') + ".bak.zip") && finfo2.Length > 0)
                    {
                        this.Dispatcher.BeginInvoke(
      System.Windows.Threading.DispatcherPriority.Normal,
      (ThreadStart)delegate()
      {
          this.txt_info.Text = Func.GetResource("APPM.k913").ToString();
          if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
          {
              foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
              {
                  if (item != null && item.appId == this.appId)
                  {
                      item.btn_cancel.Content = Func.GetResource("APPM.k961", "Restoring").ToString();
                  }
              }
          }
      });

                        Func.SystemLogger(LogStatus.Debug, this, "[appBinary_OnFailedEvent] 3 App更新失敗回復備份，先移除App " + this.appId);
                        // Checked before deletion because AppInfo.xml lies inside the install
                        // folder and the delete would remove it.
                        bool appInfoExisted = File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml");
                        // If the install folder is already gone, none of the three outcomes runs
                        // and no restore takes place.
                        if (Directory.Exists(appInstallPath))
                        {
                            // When the folder could not be deleted, the app is shown as not
                            // installed instead of still downloading.
                            if (Common.DeleteDirectory(appInstallPath, this) == false) //若沒刪除成功則需將downloadinged的畫面改為update的畫面
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[appBinary_OnFailedEvent] 移除App失敗，將App顯示為未安裝 " + this.appId);

                                // Removing the id from the pending-update table stops the app from
                                // being treated as waiting for an update.
                                if (MainContent.self.hash_update_app.ContainsKey(this.appId))
                                {
                                    MainContent.self.hash_update_app.Remove(this.appId);
                                }

                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                    (ThreadStart)delegate()
                                    {
                                        // Layout "1": the small row is switched to show only the
                                        // install button and the big tile is taken out of
                                        // AppList2. ToList takes a copy so Remove does not change
                                        // the collection being looped over.
                                        if (MainContent.NewAppManager == "1")
                                        {
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                            {
                                                if (item != null && item.appId == this.appId)
                                                {
                                                    item.btn_install.Visibility = Visibility.Visible;
                                                    item.btn_update.Visibility = Visibility.Collapsed;
                                                    item.btn_delete.Visibility = Visibility.Collapsed;
                                                    item.btn_cancel.Visibility = Visibility.Collapsed;
                                                    break;
                                                }
                                            }
                                            foreach (AppListItemBig big in AppList2.self.wrapPanel.Children.Cast<AppListItemBig>().ToList())
                                            {
                                                if (big != null && big.appId == this.appId)
                                                {
                                                    AppList2.self.wrapPanel.Children.Remove(big);
                                                    break;
                                                }
                                            }
                                        }
                                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                        {
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                            {
                                                if (item != null && item.appId == this.appId)
                                                {
                                                    AppManagement.self.stackPanel.Children.Remove(item);
                                                    break;
                                                }
                                            }
                                            foreach (AppListItemBig2 big in MainContent.list_appListItemBig2)
                                            {
                                                if (big != null && big.appId == this.appId)
                                                {
                                                    big.btn_install.Visibility = Visibility.Visible;
                                                    big.btn_execute.Visibility = Visibility.Collapsed;
                                                    big.btn_comingSoon.Visibility = Visibility.Collapsed;
                                                    break;
                                                }
                                            }
                                        }
                                    });
                            }
                            else if (!appInfoExisted) //若刪除成功且AppInfo不存在
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[appBinary_OnFailedEvent] 刪除失敗且info檔案不存在");

                                if (MainContent.self.hash_update_app.ContainsKey(this.appId))
                                {
                                    MainContent.self.hash_update_app.Remove(this.appId);
                                }

                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                    (ThreadStart)delegate()
                                    {
                                        if (MainContent.NewAppManager == "1")
                                        {
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                            {
                                                if (item != null && item.appId == this.appId)
                                                {
                                                    item.btn_install.Visibility = Visibility.Visible;
                                                    item.btn_update.Visibility = Visibility.Collapsed;
                                                    item.btn_delete.Visibility = Visibility.Collapsed;
                                                    item.btn_cancel.Visibility = Visibility.Collapsed;
                                                    break;
                                                }
                                            }
                                            foreach (AppListItemBig big in AppList2.self.wrapPanel.Children.Cast<AppListItemBig>().ToList())
                                            {
                                                if (big != null && big.appId == this.appId)
                                                {
                                                    AppList2.self.wrapPanel.Children.Remove(big);
                                                    break;
                                                }
                                            }
                                        }
                                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                        {
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children.Cast<AppListItemSmall>().ToList())
                                            {
                                                if (item != null && item.appId == this.appId)
                                                {
                                                    AppManagement.self.stackPanel.Children.Remove(item);
                                                    break;
                                                }
                                            }
                                            foreach (AppListItemBig2 big in MainContent.list_appListItemBig2)
                                            {
                                                if (big != null && big.appId == this.appId)
                                                {
                                                    big.btn_install.Visibility = Visibility.Visible;
                                                    big.btn_execute.Visibility = Visibility.Collapsed;
                                                    big.btn_comingSoon.Visibility = Visibility.Collapsed;
                                                    break;
                                                }
                                            }
                                        }
                                    });
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[appBinary_OnFailedEvent] 回復備份目錄 " + appInstallPath.TrimEnd('\\') + ".bak.zip");

                                // * 使用 * 7z克服中文亂碼問題，並且可以設定 Process 不顯示畫面
                                string unpackDirectory = appInstallPath;
                                string zipToUnpack = appInstallPath.TrimEnd('\\') + ".bak.zip";
                                string sevenZipPath = Prop.AppRootPath + "7z\\7z.exe";
                                // As in the other paths, a missing 7z.exe means neither the
                                // extraction nor the AppInfo.xml rewrite happens.
                                if (File.Exists(sevenZipPath))
                                {
                                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                                    p.StartInfo.FileName = sevenZipPath;
                                    p.StartInfo.Arguments = "x \"" + StripQuotes(zipToUnpack) + "\" -o\"" + StripQuotes(unpackDirectory) + "\" -y -bsp1"; // -bsp1 >stdout >stderr
                                    p.StartInfo.UseShellExecute = false; // 是否使用作業系統 shell 啟動
                                    p.StartInfo.RedirectStandardOutput = true;
                                    p.StartInfo.RedirectStandardError = true;
                                    p.StartInfo.CreateNoWindow = true; // 不顯示程式視窗  
                                    p.Start();
                                    p.BeginOutputReadLine();
                                    p.BeginErrorReadLine();
                                    // * 工作完畢 * //
                                    p.WaitForExit();
                                    string appinfoPath = MainContent.AppFilesPath + appId + "\\AppInfo.xml";
                                    // An empty old version is replaced by the new one before
                                    // AppInfo.xml is written.
                                    if (this.oldAppVersion == "")
                                    { //若找不到舊的版本則用新版本覆寫
                                        this.oldAppVersion = this.newAppVersion;
                                    }
                                    AppBinary.UpdateAppInfo(appinfoPath, this.appId, this.appName, this.oldAppVersion, this.cate, this.timeStamp, "", this.statusCode, this.sid, this.IconImage);
                                }
                            }
                        }
                    }
                }         
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
            finally
            {                 
                // This finally runs even after a cancel. Unlike the binary-thread paths it neither
                // ungrays the main window nor closes inside the dialog callback; the two lines
                // after it do that.
                if (updateBeforeLogin == false)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                    {
                        DialogWindow d = new DialogWindow(29, true, appName, "", true);
                        try
                        {
                            if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) //若無mainwindow則設為startupcenterscreen
                            {
                                d.Owner = Application.Current.MainWindow;
                            }
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            d.ShowInTaskbar = true;
                            d.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        }
                        d.ShowDialog();
                    }); 
                }                
            }

            // Raised outside any try on the thread that reported the failure, after the dialog has
            // only been queued and not yet shown.
            OnFailedEvent(this, null);
            CloseWindow();
        }

        /// <summary>
        /// Download finished and installing follows: the UI update is queued on the dispatcher, but
        /// OnDownloadCompletedEvent is raised at once on the calling thread, before that UI update
        /// has run.
        /// </summary>
        private void appBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            (ThreadStart)delegate()
            {
                try
                {
                    // Cancel is disabled from this point, so CancelDownloadApp can no longer be
                    // triggered by this button while installing.
                    this.btn_cancel.IsEnabled = false;
                    this.txt_name.Text = appName;
                    this.txt_info.Text = Func.GetResource("APPM.k909").ToString();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
                }
            });
            OnDownloadCompletedEvent(this, null);
        }

        /// <summary>
        /// Install finished. In order it sends the update and version messages for the app, clears
        /// its pending-update entry, resets the tray icon, frees its update queue slot before
        /// login, raises OnInstalledCompletedEvent, queues the list refresh and then closes the
        /// window.
        /// </summary>
        private void appBinary_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                string[] msgData; //update = 0
                msgData = new string[] { "update", "0" };
                // Both messages use the app id as their group; the payload pairs a key with a
                // value.
                Func.SendMessage(this, MessageType.Object, msgData, this.appId);

                msgData = new string[] { "version", this.newAppVersion };
                Func.SendMessage(this, MessageType.Object, msgData, this.appId);

                if (MainContent.self.hash_update_app.ContainsKey(this.appId))
                {
                    MainContent.self.hash_update_app.Remove(this.appId);
                }

                // Called with false right after the pending entry is removed; this runs on the
                // install thread, not through the dispatcher.
                MainContent.self.ChangeSystemTrayIcon(false);

                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)delegate()
                    {
                        // exeFileName is copied inside the dispatcher callback, so it is not yet
                        // set when OnInstalledCompletedEvent is raised below.
                        AppBinary app = sender as AppBinary;

                        if (app != null)
                        {
                            this.exeFileName = app.exeFileName;
                        }
                    });

                if (updateBeforeLogin)
                { //若updateBeforeLogin則從更新队列將appid移除
                    if (MainContent.update_queue.Contains(appId)) {
                        MainContent.update_queue.Remove(appId);
                    }
                }

                // Subscribers are called on the thread that reported the install, before the list
                // rows show the new version.
                this.OnInstalledCompletedEvent(this, null);

                this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                        // Each layout keeps its own controls, so only the list
                                        // that belongs to the active layout gets the new version,
                                        // and the loops stop at the first matching id.
                                        if (MainContent.NewAppManager == "1")
                                        {
                                            foreach (AppListItemBig item in MainContent.list_appListItemBig)
                                            {
                                                if (item.appId == this.appId)
                                                {
                                                    item.appVersion = this.newAppVersion;
                                                    item.appNewVersion =this.newAppVersion;
                                                    break;
                                                }
                                            }
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                            {
                                                if (item.appId == this.appId)
                                                {
                                                    item.appVersion = this.newAppVersion;
                                                    item.appNewVersion = this.newAppVersion;
                                                    break;
                                                }
                                            }
                                        }
                                        else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                        {
                                            foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                                            {
                                                if (item.appId == this.appId)
                                                {
                                                    item.appVersion = this.newAppVersion;
                                                    item.appNewVersion = this.newAppVersion;
                                                    break;
                                                }
                                            }
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                            {
                                                if (item.appId == this.appId)
                                                {
                                                    item.appVersion = this.newAppVersion;
                                                    item.appNewVersion = this.newAppVersion;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other layouts use AppList; children that are not
                                            // AppListItem are skipped by the as-cast.
                                            foreach (var app in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem item = app as AppListItem;
                                                if (item != null && item.appId == this.appId)
                                                {
                                                    item.appVersion = this.newAppVersion;
                                                    item.appNewVersion = this.newAppVersion;
                                                    break;
                                                }
                                            }
                                        }

                                        // Tray messages with code "0" for this app and exactly
                                        // this new version are removed; ToList keeps the loop
                                        // valid while children are removed.
                                        foreach (var obj in MainContent.messageBoxContainer.msg_stackPanel.Children.Cast<SystemTrayMessageBox>().ToList())
                                        {
                                            if (obj.msgCode == "0" && obj.appid == this.appId && obj.ver == this.newAppVersion)
                                            {
                                                MainContent.messageBoxContainer.msg_stackPanel.Children.Remove(obj);
                                            }
                                        }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
                            }
                        });
                try
                {
                    // CloseWindow and this callback are queued at the same Normal priority, so the
                    // close runs before the default layout check.
                    CloseWindow();
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                if (Common.version_type == Common.VersionType.TW || MainContent.DoNotShowMainWindow == "1")
                                {
                                    // This fires once, after the last queued update: the
                                    // first-load flag is still set and the update queue is empty.
                                    // The flag is cleared before loading, so later completions
                                    // skip it.
                                    if (MainContent.isFirstLoadDefaultAppLayout && MainContent.update_queue.Count <= 0)
                                    {
                                        if (MainContent.self.hash_update_app.ContainsKey(appId))
                                        {
                                            MainContent.self.hash_update_app.Remove(appId);
                                        }

                                        MainContent.isFirstLoadDefaultAppLayout = false; //防止 call LoadDefaultAppLayout 兩次

                                        // An empty login_id skips the layout load, but the
                                        // first-load flag has already been cleared.
                                        if (MainContent.login_id != "") //只自動安裝及更新歸戶、非匿名 user 的應用程式
                                        {
                                            MainContent.self.LoadDefaultAppLayout();

                                            Func.SystemLogger(LogStatus.Debug, this, "LoadDefaultAppLayout...........1");
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
                            }
                        });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
                    try
                    {
                        string unpackDirectory = appInstallPath;
                        string zipToUnpack = appInstallPath.TrimEnd('\\') + ".bak.zip";
                        string sevenZipPath = Prop.AppRootPath + "7z\\7z.exe";
                        if (File.Exists(sevenZipPath))
                        {
                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                            p.StartInfo.FileName = sevenZipPath;
                            p.StartInfo.Arguments = "x \"" + StripQuotes(zipToUnpack) + "\" -o\"" + StripQuotes(unpackDirectory) + "\" -y -bsp1"; // -bsp1 >stdout >stderr
                            p.StartInfo.UseShellExecute = false; // 是否使用作業系統 shell 啟動
                            p.StartInfo.RedirectStandardOutput = true;
                            p.StartInfo.RedirectStandardError = true;
                            p.StartInfo.CreateNoWindow = true; // 不顯示程式視窗  
                            p.Start();
                            p.BeginOutputReadLine();
                            p.BeginErrorReadLine();
                            // * 工作完畢 * //
                            p.WaitForExit();
                        }
                    }
                    catch (Exception ex2)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex2.Message + Environment.NewLine + ex2.StackTrace); // Exception process
                    }
                    OnFailedEvent(this, null);
                    CloseWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Handles the three groups registered in the constructor. The download uses the first half
        /// of the bar and the unzip the second: download 80 gives 40, unzip 80 gives 90, and
        /// anything above the bar's Maximum is clamped.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
            {
                //3.0.13.19 下載占進度條50 %
                double progressvalue = double.Parse(MsgData.ToString()) / 2;
                if (progressvalue > this.progress.Maximum)
                {
                    progressvalue = this.progress.Maximum;
                }
                this.progress.Value = progressvalue;
                // "f2" keeps two decimals, so 40 is written as "40.00 %".
                this.text_precent.Text = progressvalue.ToString("f2") + " %";
            }

            if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
            {
                //3.0.13.19 解壓縮佔進度條50 %
                double progressvalue = double.Parse(MsgData.ToString()) / 2 + 50; //若為解壓縮 則加上 50
                if (progressvalue > this.progress.Maximum)
                {
                    progressvalue = this.progress.Maximum;
                }
                this.progress.Value = progressvalue;
                this.text_precent.Text = progressvalue.ToString("f2") + " %";
            }

            // This group has no app id, so one WebException message closes every open dialog of
            // this kind. The localized text is preferred, and the exception's own message is used
            // only when the resource is empty.
            if (Group.ToString() == "WebException")
            {
                if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                {
                    String msg = Func.GetResource("APPM.k944", "").ToString();
                    WebException ex = MsgData as WebException;
                    if (msg == "") {
                        msg = ex.Message;
                    }
                    MainContent.self.ShowSystemTrayMessage(Common.login_window_title, msg);
                } 
                MainContent.GrayWindow(false);
                CloseWindow();
            }
        }

        /// <summary>
        /// Loads the picture, converts it to a 96-pixel square icon with MakeIcon and writes that
        /// icon to iconfile; errors are logged instead of thrown.
        /// </summary>
        public void PictureToIcon(String picturefile, String iconfile, int iconsize)
        {
            try
            {
                System.Drawing.Image img = System.Drawing.Image.FromFile(picturefile, true);
                System.Drawing.Bitmap objB = new System.Drawing.Bitmap(iconsize, iconsize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                System.Drawing.Icon ico = MakeIcon(img, 96, true);
                FileStream outStream = File.Create(iconfile);
                ico.Save(outStream);
                outStream.Close();
                ico.Dispose();
                objB.Dispose();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); // Exception process
            }
        }

        /// <summary>
        /// Draws the image centred on a transparent size-by-size canvas, keeping its aspect ratio
        /// when asked. Example, size 96: a 200×100 image gives ratio 2, drawn 96×48 at y 24; a
        /// 100×200 image gives ratio 0.5, drawn 48×96 at x 24.
        /// </summary>
        private System.Drawing.Icon MakeIcon(System.Drawing.Image img, int size, bool keepAspectRatio)
        {
            // Create canvas to draw on
            Bitmap square = new Bitmap(size, size);
            Graphics g = Graphics.FromImage(square);

            // Re-calculate destination size and position
            int xpos, ypos, wdth, hgth;
            if (keepAspectRatio && img.Height != img.Width)
            {
                float ratio = (float)img.Width / (float)img.Height;

                if (ratio > 1) // wider than tall
                {
                    wdth = size;
                    hgth = (int)(size / ratio);
                    xpos = 0;
                    ypos = (size - hgth) / 2;
                }
                else
                {
                    wdth = (int)(size * ratio);
                    hgth = size;
                    ypos = 0;
                    xpos = (size - wdth) / 2;
                }
            }
            else { xpos = ypos = 0; wdth = hgth = size; }

            // Draw onto enlarged and transparent square
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // Pixels the image does not cover stay transparent, because a new Bitmap starts with
            // all pixels transparent.
            g.DrawImage(img, xpos, ypos, wdth, hgth);
            g.Flush();

            // Return as icon
            return System.Drawing.Icon.FromHandle(square.GetHicon());
        }

        /// <summary>
        /// Returns "" for null and removes every double quote, so a"b becomes ab; the 7z arguments
        /// use it to keep paths inside their quotes.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? "" : value.Replace("\"", "");
        }

        /// <summary>
        /// Usable from any thread: both the unregistering and Close are queued on the dispatcher,
        /// so nothing happens until the UI thread runs that callback.
        /// </summary>
        private void CloseWindow()
        {
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)delegate()
                {
                    // These are the same three group names the constructor registered, so no more
                    // messages reach a closed window.
                    Func.UnRegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
                    Func.UnRegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
                    Func.UnRegisterMessage(this, "WebException");
                    Close();
                });

        }


        #region Events  +=+=+=+=+=+

        /// <summary>
        /// All three events are raised with this dialog as sender and null arguments, on whichever
        /// thread reported the stage result.
        /// </summary>
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);

        public event DownloadCompletedDelegate OnDownloadCompletedEvent;

        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);

        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender, EventArgs e);

        public event DownloadFailedDelegate OnFailedEvent;

        #endregion
    }
}
