/*
 * Shows one application tile in the app list and keeps it in step with installs and updates. The
 * constructor reads the installed AppInfo.xml under MainContent.AppFilesPath to fill version,
 * executable and icon fields, then CheckVersion compares that version with the server's and raises
 * tray notices and update topics. Icons are taken from a local cache first and then refreshed on a
 * background thread, whose completion is marshalled back through the Dispatcher. DoUpdate opens a
 * DownloadingApp window; its failed and installed events reset the tile and ask for the next
 * queued update, while per-appId framework messages drive the progress bar.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using System.Threading;
using System.Diagnostics;
using System.Security.Principal;
using APPManager.Download;
using System.Xml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// AppListItem.xaml 的互動邏輯
    /// </summary>
    public partial class AppListItem : UserControl
    {
        /// <summary>
        /// Key for this tile: it builds every install path and image cache path, and it is the
        /// suffix of the progress message groups registered in the constructor.
        /// </summary>
        public string appId = "";
        public string appName = "";
        /// <summary>
        /// Installed version read from AppInfo.xml's APPVER. It stays empty when the app is not
        /// installed or its info failed to load, so CheckVersion then compares an empty string
        /// against the server version.
        /// </summary>
        public string appVersion = "";
        public string appNewVersion = "";
        /// <summary>
        /// Server status code for the app. CheckVersion shows the beta badge only when it is "06"
        /// or "08", and the code is passed on to the download window and the info page.
        /// </summary>
        public string statusCode;
        public string cate = "";
        public string appTimeStamp = "";
        public string ExeFileName = "";
        public string appWorkingPath = "";
        public string IconFileName = "";
        /// <summary>
        /// "1" makes CheckVersion publish the update command without a type field and record the
        /// app in hash_update_app_force. Any other value publishes with type 1.
        /// </summary>
        public string forceUpdate = "";
        /// <summary>
        /// Set once in the constructor from MainContent.UpdateBeta and the OnlyRelease property.
        /// </summary>
        public bool isReview ;
        public bool needUpdate;
        public System.Drawing.Image IconImage;
        /// <summary>
        /// True only when AppInfo.xml has TSR equal to "1". It is refreshed after each install and
        /// handed to the info page.
        /// </summary>
        public bool TSR;
        /// <summary>
        /// Set true once DoUpdate has shown the download window, and cleared by the failed and
        /// installed handlers.
        /// </summary>
        public bool isUpdateing;
        /// <summary>
        /// Set by CheckVersion when a newer version exists and cleared after a successful install,
        /// together with the arrow image swap.
        /// </summary>
        public bool hasNewVersion;
        /// <summary>
        /// Remembers the mode of the last DoUpdate call. In update mode (1) an empty installed
        /// version is handed to the download window; in install mode (0) the current appVersion is
        /// handed on.
        /// </summary>
        private int m_install_or_update = 1;//0=install, 1=update

        // Implement a property of type DragDropEffects
        // and call it dragDropEffect.
        [System.ComponentModel.DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect
        {
            // Stays at its default until the constructor loads installed info, which sets Copy, so
            // only installed apps act as Copy drag sources.
            get;
            set;
        }

        /// <summary>
        /// Builds the tile from server list data. It must run on the UI thread because it touches
        /// XAML elements and registers this control for the per-app progress messages handled in
        /// OnFrameworkMessageEx.
        /// </summary>
        public AppListItem(string appid, string appname, string appnewversion, string status_code, string cate,string force_update)
        {
            InitializeComponent();
            appId = appid; 
            // A locally known display name overrides the name supplied by the caller.
            if (MainContent.dict_appName.ContainsKey(appId))
            {
                appname = MainContent.dict_appName[appId];
            }
            appName = appname;
            appNewVersion = appnewversion;
            statusCode = status_code;
            this.cate = cate;
            forceUpdate = force_update;
            // Review builds are enabled when UpdateBeta is "2", or when it is "1" and OnlyRelease
            // is "0". For example, UpdateBeta "1" with OnlyRelease "1" leaves isReview false.
            if (MainContent.UpdateBeta == "2")
            {
                isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && (string)Func.GetAppCommonProperty("OnlyRelease", "1") == "0")
            {
                isReview = true;
            }
            else
            {
                isReview = false;
            }
            Func.SystemLogger(Define.LogStatus.DEBUG, null, "13 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0",false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0"));
           
            text.Text = appName;
            // Group names carry the appId so that several tiles can listen at once, and each one
            // reacts only to its own download and unzip progress.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);
            //檢查是否已安裝過
            if (System.IO.File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                // Tells the catch block whether the exception came before or after the installed
                // fields were filled.
                bool infoLoaded = false;
                try
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[AppListItem] GetAppInfoMap 1 " + appId);
                    // Returns null when the file cannot be parsed. That case is handled below by
                    // requesting a fresh download instead of deleting the folder.
                    I4Framework.Serializable.Property<string, string> app_info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml",this);
                    if (app_info != null)
                    {
                        appVersion = app_info["APPVER"];
                        if (app_info.ContainsKey("TIMESTAMP"))
                        {
                            appTimeStamp = app_info["TIMESTAMP"];
                        }
                        else
                        {
                            appTimeStamp = "";
                        }
                        if (app_info.ContainsKey("TSR"))
                        {
                            if (app_info["TSR"] == "1")
                            {
                                TSR = true;
                            }
                            else
                            {
                                TSR = false;
                            }
                        }
                        else
                        {
                            TSR = false;
                        }
                        // The executable and working directory are both APPDIR under the app
                        // folder. For example, APPDIR "bin" and APPEXE "a.exe" give AppFilesPath +
                        // id + "\bin\a.exe".
                        ExeFileName = MainContent.AppFilesPath + appid + "\\" + app_info["APPDIR"] + "\\" + app_info["APPEXE"];
                        appWorkingPath = MainContent.AppFilesPath + appid + "\\" + app_info["APPDIR"] + "\\";
                        IconFileName = MainContent.AppFilesPath + appid + "\\" + "AppImg.ico";
                        dragDropEffect = DragDropEffects.Copy;
                        infoLoaded = true;
                        // Version checking only happens for installed apps; tiles that are not
                        // installed never raise update notices from the constructor.
                        CheckVersion(appnewversion);
                        LoadExistImage();

                        favorite.Visibility = Visibility.Visible;
                        // The favorite flag is restored from the shared FavoriteApps list so the
                        // star matches what was saved earlier.
                        if (MainContent.FavoriteApps.Contains(appid))
                        {
                            isFavorite = true;
                            favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/favorite_checked.png", ImageFormat.Png);
                        }
                        else
                        {
                            favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/favorite.png", ImageFormat.Png);
                        }

                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[AppListItem] info is null -> ReDownloadErrorApp " + appId);
                        // An AppInfo.xml that exists but yields no map is treated as a broken
                        // install and queued for download again. The tile still shows the cached
                        // or downloaded icon.
                        MainContent.self.ReDownloadErrorApp(appId);
                        StartLoadImage();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    // A failure while reading the installed info removes the whole app folder and
                    // the tile falls back to the not-installed state. A later failure keeps it.
                    if (!infoLoaded)
                    {
                        Common.DeleteDirectory(MainContent.AppFilesPath + appid, this);//檔案有異常，刪除
                        appVersion = "";
                        appTimeStamp = "";
                        StartLoadImage();
                    }
                }
            }
            else//沒有安裝過
            {
                // Not installed: the version and timestamp stay empty, so later update calls and
                // the download window see a fresh install.
                appVersion = "";
                appTimeStamp = "";
                StartLoadImage();
            }
        }

        /// <summary>
        /// 比較已裝與最新版本查看是否需要更新
        /// </summary>
        public void CheckVersion(string appnewversion)
        {
            appNewVersion = appnewversion;
            // The true branch is taken when the server version is newer than the installed one.
            if (MainContent.CompareVersion(appVersion, appnewversion))//有新版
            {
                // The tray notice and the tray icon switch are raised before the update topic is
                // published, so the user sees the alert even if publishing fails.
                MainContent.self.ShowSystemTrayMessage(appName, (string)Func.GetResource("APPM.k917", "Update available, please update"), "", appId, appNewVersion, false, 0, 0,"","","", "", true);
                MainContent.self.ChangeSystemTrayIcon(true);

                JObject jobject = new JObject();
                jobject["appid"] = appId;
                jobject["ver"] = appNewVersion;
                object result = "";
                if (forceUpdate == "1")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic AppManager_Command " + jobject.ToString(Newtonsoft.Json.Formatting.None, null));
                    // Forced updates publish with 2 and no type field, and they are also recorded
                    // in hash_update_app_force so the forced version can be looked up by appId.
                    MainContent.memberAPI.TopicPublish(
                        "AppManager_Command",
                        2,
                        jobject.ToString(Newtonsoft.Json.Formatting.None, null),
                        ref result);
                     MainContent.self.hash_update_app_force[appId] = appNewVersion;

                }
                else
                {
                    jobject["type"] = 1;//1:未強制更新
                    MainContent.memberAPI.TopicPublish(
                        "AppManager_Command",
                        1,
                        jobject.ToString(Newtonsoft.Json.Formatting.None, null),
                        ref result);
                }
                // Both branches record the pending version in hash_update_app, whose count is
                // later sent as RefreshUpdateCount after installs.
                MainContent.self.hash_update_app[appId] = appNewVersion;
                hasNewVersion = true;
                image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/arrow2.png", ImageFormat.Png);
                if (statusCode == "06" || statusCode == "08")
                {
                    image_beta.Visibility = Visibility.Visible;
                }
                else
                {
                    image_beta.Visibility = Visibility.Collapsed;
                }

                // Broadcasts the update flag for this appId ("1" here, "0" in the else branch) so
                // other listeners can mark the app.
                var messages = new[] { "update", "1" };
                Func.SendMessage(this, Define.MessageType.MSG, messages, appId);
                // Refreshes the icon without the loading animation, because an installed tile
                // normally already shows its image.
                StartLoadImage(false);
            }
            else
            {
                // No newer version: the installed version is stored in alertAppid and any pending
                // entry for this app is dropped from hash_update_app.
                MainContent.alertAppid[appId] = appVersion;
                MainContent.self.ChangeSystemTrayIcon(false);

                if (MainContent.self.hash_update_app.ContainsKey(appId))
                {
                    MainContent.self.hash_update_app.Remove(appId);
                }

                var messages = new[] { "update", "0" };
                Func.SendMessage(this, Define.MessageType.MSG, messages, appId);
            }
        }

        /// <summary>
        /// Prefers the AppImg.png shipped in the installed app folder and returns without any
        /// download. Only when that file is missing does it fall back to the cached and downloaded
        /// image.
        /// </summary>
        public void LoadExistImage()
        {
            string path = MainContent.AppFilesPath + appId + "\\";

            if (File.Exists(path + "AppImg.png"))
            {
                image.Source = Func.GetImageFromFile(this, path + "AppImg.png", ImageFormat.Png);
                return;
            }

            StartLoadImage();
        }

        /// <summary>
        /// 先用已存的APP圖,並下載最新圖(showLoading 預設true)
        /// </summary>
        public void StartLoadImage(bool showLoading = true)
        {
            //若APP圖存在就使用
            string IconPath = MainContent.AppImagesPath + appId + ".png";
            if (System.IO.File.Exists(IconPath))
            {
                image.Source = Func.GetImageFromFile(this, IconPath, ImageFormat.Png);
            }
            // The loading animation appears only when no image has been set yet, including one set
            // earlier by LoadExistImage, and only if the caller asked for it.
            if (showLoading && image.Source == null)
            {
                DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
                DownloadInfoIndicator.Visibility = Visibility.Visible;
            }

            // The download runs on its own thread so the UI thread is not blocked. Its completion
            // handler switches back to the Dispatcher before touching any elements.
            Thread thd = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    AppImage appImg = new AppImage();
                    appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                    appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                    // Passes the appId, MainContent.isReviewVersion and -1 to AppImage.Download.
                    // Its completed and failed events then call back into this tile.
                    appImg.Download(appId,MainContent.isReviewVersion, -1);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
            thd.SetApartmentState(ApartmentState.MTA);
            thd.Start();
        }

        /// <summary>
        /// 下載AppImg.png 失敗
        /// </summary>
        private void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            // Failure only logs the reported data. The tile keeps whatever image it has, and the
            // loading indicator is not hidden here.
            try
            {
                I4EventArgs arg = e as I4EventArgs;
                // Non-I4EventArgs arguments carry no data to log and are ignored.
                if (arg == null)
                {
                    return;
                }

                Func.SystemLogger(Define.LogStatus.ERROR, this, arg.Data.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 下載AppImg.png 完成
        /// </summary>
        private void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            AppImage appImg;
            try
            {
                appImg = sender as AppImage;
                if (appImg == null)
                {
                    return;
                }

                // The AppImage stream is read inside the Dispatcher callback, because
                // System.Drawing and the WPF image source are both created there.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    try
                    {
                        // One stream feeds two images: a System.Drawing copy kept in IconImage and
                        // saved to the cache, and a WPF source built from the raw buffer for
                        // display.
                        IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);
                        image.Source = Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());
                        IconImage.Save(MainContent.AppImagesPath + appId + ".png", System.Drawing.Imaging.ImageFormat.Png);
                        // The indicator is hidden only after the save succeeds; an exception
                        // earlier in this block leaves it visible.
                        DownloadInfoIndicator.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// A click anywhere on the tile grid opens the app's info page unless a child handler
        /// marked the event handled.
        /// </summary>
        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoInfoPage();
        }

        /// <summary>
        /// 移到AppInfoPage 顯示app資訊畫面
        /// </summary>
        public void GoInfoPage()
        {
            try
            {
                // While the status text is visible the tile is waiting or downloading, so
                // navigation is blocked.
                if (text_status.Visibility == Visibility.Visible)
                    return;
                // AppInfoPage is a single shared page created on first use and reused for every
                // tile.
                if (AppInfoPage.self == null)
                {
                    AppInfoPage.self = new AppInfoPage();
                }
                // The page is reloaded only when it last showed a different app. Opening the same
                // app twice in a row keeps the data loaded the first time.
                if (AppInfoPage.self.appId != appId)
                {
                    AppInfoPage.self.appId = appId;
                    AppInfoPage.self.appName = appName;
                    if (image.Source == null)
                    {
                        AppInfoPage.self.image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/no_image.png", ImageFormat.Png);
                    }
                    else
                    {
                        AppInfoPage.self.image.Source = image.Source;
                    }
                    AppInfoPage.self.appVersion = appVersion;
                    AppInfoPage.self.appNewVersion = appNewVersion;
                    AppInfoPage.self.exeFileName = ExeFileName;
                    AppInfoPage.self.statusCode = statusCode;
                    AppInfoPage.self.TSR = TSR;
                    AppInfoPage.self.LoadAppInfo();
                }

                // MainWindowPostfix "4" hosts the page in the app store window; every other value
                // uses the main content area.
                if (MainContent.MainWindowPostfix == "4")
                {
                    MainContent.appStoreWin.Context.Content = AppInfoPage.self;
                }
                else
                {
                    MainContent.self.Context.Content = AppInfoPage.self;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 檢查是否有開啟若沒有則下載,開啟則提示強制關閉,關閉則啟動更新
        /// </summary>
        /// <param name="install_or_update">1為update;0為install全新安裝</param>
        public void DoUpdate(int install_or_update, bool showCancelButton = false, bool force_to_close = false)
        {
            try
            {
                m_install_or_update = install_or_update;
                //檢查執行中的process
                if (MainContent.ProcessRunning(ExeFileName, appId, appName,true, force_to_close,1))
                {
                    return;
                }
                // The tile is put into its busy look before the window opens: waiting text, no
                // highlight, and an arrow cursor. GoInfoPage refuses navigation while this text is
                // visible.
                text_status.Text = (string)Func.GetResource("APPM.k949", "Waiting");
                text_status.Visibility = Visibility.Visible;
                border_highlight.Visibility = Visibility.Collapsed;
                grid.Cursor = Cursors.Arrow;

                // The old version is handed over only for installs (0); updates (1) pass an empty
                // string.
                DownloadingApp downloadingApp = new DownloadingApp(appId, appName, m_install_or_update == 1 ? "" : appVersion, null, appTimeStamp, statusCode,cate,showCancelButton,true);
                
                try
                {
                    // The main window becomes the owner only when it is meant to be shown and has
                    // loaded. If reading it throws, the window is centred on screen instead.
                    if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        downloadingApp.Owner = Application.Current.MainWindow;
                }
                catch (Exception)
                {
                    downloadingApp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                downloadingApp.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                downloadingApp.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                downloadingApp.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                // Setting Topmost and then clearing it brings the window to the front once without
                // keeping it above other windows.
                downloadingApp.Topmost = true;
                downloadingApp.Show();
                downloadingApp.Topmost = false;
                isUpdateing = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reached when a download or install fails. It restores the idle tile and lets the update
        /// queue move on.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                isUpdateing = false;
                // The visual reset is posted to the Dispatcher because this event may be raised
                // off the UI thread.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    text_status.Visibility = Visibility.Collapsed;
                    border_highlight.Visibility = System.Windows.Visibility.Visible;
                    grid.Cursor = Cursors.Hand;
                    progress.Value = 0;
                    try
                    {
                        MainContent.GrayWindow(false);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // Progress 0 is both broadcast to this tile's download group and applied directly;
                // in UpdateDownloadProgressBarValue, 0 means hide the bar and restore the idle
                // look.
                Func.SendMessage(this, Define.MessageType.MSG, 0, "UpdateDownloadProgressBarValue" + appId);
                UpdateDownloadProgressBarValue(0);
                // Asks the shared update queue to continue with the next app, even though this one
                // failed.
                Func.SendMessage(this, Define.MessageType.MSG, null, "PleaseDoNextAppUpdate");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after a successful install. It restores the idle tile, clears the new-version marks
        /// and re-reads AppInfo.xml to refresh TSR.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[downloadingWindow_OnInstalledCompletedEvent] start");
                isUpdateing = false;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        text_status.Visibility = Visibility.Collapsed;
                        border_highlight.Visibility = System.Windows.Visibility.Visible;
                        grid.Cursor = Cursors.Hand;
                        progress.Value = 0;
                        hasNewVersion = false;
                        image_arrow.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/arrow.png", ImageFormat.Png);
                        image_beta.Visibility = Visibility.Collapsed;

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[AppListItem] GetAppInfoMap 2 " + appId);
                        // The freshly installed AppInfo.xml is read inside the Dispatcher
                        // callback, after the arrow and badge have already been reset.
                        I4Framework.Serializable.Property<string, string> app_info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml",this);

                        if (app_info != null)
                        {
                            // If a launch was waiting on this install, LoadApp is sent so the app
                            // starts; otherwise the grey overlay is removed.
                            if (MainContent.self.hash_waitToExec_app.ContainsKey(appId))
                            {
                                Func.SendMessage(this, Define.MessageType.MSG, appId, "LoadApp");
                            }
                            else
                            {
                                MainContent.GrayWindow(false);
                            }
                            Func.SendMessage(this, Define.MessageType.MSG, null, "PleaseDoNextAppUpdate");
                            // Sends the current size of hash_update_app so update counters can be
                            // refreshed.
                            Func.SendMessage(this, Define.MessageType.MSG, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");

                            // Drops any stored layout entry for this app once the install has
                            // finished.
                            if (MainContent.hash_layout_appid.ContainsKey(appId))
                            {
                                MainContent.hash_layout_appid.Remove(appId);
                            }

                            if (app_info.ContainsKey("TSR"))
                            {
                                if (app_info["TSR"] == "1")
                                {
                                    TSR = true;
                                }
                                else
                                {
                                    TSR = false;
                                }
                            }
                            else
                            {
                                TSR = false;
                            }

                            favorite.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[downloadingWindow_OnInstalledCompletedEvent] info is null -> ReDownloadErrorApp " + appId);
                            // A finished install whose AppInfo.xml cannot be read is queued for
                            // download again.
                            MainContent.self.ReDownloadErrorApp(appId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // Outside the Dispatcher callback the progress bar is reset the same way as in the
                // failed handler.
                Func.SendMessage(this, Define.MessageType.MSG, 0, "UpdateDownloadProgressBarValue" + appId);
                UpdateDownloadProgressBarValue(0);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking the icon launches the app instead of opening its info page.
        /// </summary>
        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Looks for AppInfo.xml under MainContent.appPath first and then under
                // MainContent.ExternalPath. If neither has it, the click is not handled here and
                // keeps bubbling.
                string appFile = MainContent.appPath + appId + "\\";
                if (!File.Exists(appFile + "AppInfo.xml"))
                {
                    //外部資料夾
                    appFile = MainContent.ExternalPath + appId + "\\";
                    if (!File.Exists(appFile + "AppInfo.xml"))
                    {
                        return;
                    }
                }
                I4Framework.Serializable.Property<string, string> app_info = AppInfo.GetAppInfoMap(appFile + "AppInfo.xml",this);
                if (app_info == null)
                {
                    return;
                }
                string exeFile = appFile + app_info["APPDIR"] + "\\" + app_info["APPEXE"];
                // This local appName shadows the field. The displayed name override applies in the
                // same way as in the constructor.
                string appName = app_info["APPNAME"];
                if (MainContent.dict_appName.ContainsKey(appId))
                {
                    appName = MainContent.dict_appName[appId];
                }
                // Missing CATE defaults to an empty category, and missing FORCE defaults to "0",
                // before both are passed to ExecuteApp.
                string cate = app_info.ContainsKey("CATE")
                            ? app_info["CATE"]
                            : "";
                string force_update = app_info.ContainsKey("FORCE")
                            ? app_info["FORCE"]
                            : "0";
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[image_MouseLeftButtonUp] ExecuteApp " + appId);
                MainContent.self.ExecuteApp(exeFile, appId, cate, "", appName, false, force_update, true);
                // Marked handled only after launching, so the tile's grid click handler does not
                // also open the info page.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 安裝或更新中-->顯示下載or解壓縮中
        /// </summary>
        private void UpdateDownloadProgressBarValue(double percent)
        {
            try
            {
                text_status.Text = (string)Func.GetResource("APPM.k947", "Downloading");
                text_status.Visibility = Visibility.Visible;
                border_highlight.Visibility = Visibility.Collapsed;
                grid.Cursor = Cursors.Arrow;
                progress.Visibility = Visibility.Visible;
                progress.Value = percent;

                // Zero is treated as the reset signal rather than a real 0% value; the bar is
                // shown and then hidden again in the same call.
                if (percent == 0)
                {
                    progress.Visibility = Visibility.Collapsed;
                    text_status.Visibility = Visibility.Collapsed;
                    border_highlight.Visibility = System.Windows.Visibility.Visible;
                    grid.Cursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新進度條
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Download progress fills the first half of the bar: a reported 80 becomes 40. The
                // value is parsed from MsgData.ToString(), so text that does not parse throws and
                // is logged by the catch.
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    double dl = double.Parse(MsgData.ToString()) / 2;
                    UpdateDownloadProgressBarValue(dl);
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    text_status.Text = (string)Func.GetResource("APPM.k948", "Downloading");
                    text_status.Visibility = Visibility.Visible;
                    border_highlight.Visibility = Visibility.Collapsed;
                    grid.Cursor = Cursors.Arrow;
                    progress.Visibility = Visibility.Visible;
                    // Unzip progress fills the second half: a reported 30 becomes 30 / 2 + 50 =
                    // 65, and 100 becomes 100.
                    double percent = double.Parse(MsgData.ToString()) / 2 + 50;
                    progress.Value = percent;

                    if (percent == 0)
                    {
                        progress.Visibility = Visibility.Collapsed;
                        text_status.Visibility = Visibility.Collapsed;
                        border_highlight.Visibility = System.Windows.Visibility.Visible;
                        grid.Cursor = Cursors.Hand;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Local favorite state, restored from MainContent.FavoriteApps in the constructor and
        /// flipped on each star click.
        /// </summary>
        bool isFavorite;

        private void favorite_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The flag is flipped first and the star image then follows it. AddToFavorite runs
                // even if loading the image threw.
                isFavorite = !isFavorite;
                if (isFavorite)
                {
                    favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/favorite_checked.png", ImageFormat.Png);
                    
                }
                else
                {
                    favorite.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/favorite.png", ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            AddToFavorite();
            e.Handled = true;//不然會執行AppListItem 點擊事件
        }

        /// <summary>
        /// Syncs the flag into MainContent.FavoriteApps and AppManagement2, then rewrites
        /// favorite_apps.txt from the whole list.
        /// </summary>
        private void AddToFavorite()
        {
            try
            {
                if (isFavorite)
                {
                    // The membership checks keep FavoriteApps free of duplicates and make removal
                    // of an absent id a no-op.
                    if (!MainContent.FavoriteApps.Contains(appId))
                    {
                        MainContent.FavoriteApps.Add(appId);
                    }

                    if (AppManagement2.self != null)
                    {
                        AppManagement2.self.AddItem(appId);
                    }
                }
                else
                {
                    if (MainContent.FavoriteApps.Contains(appId))
                    {
                        MainContent.FavoriteApps.Remove(appId);
                    }

                    if (AppManagement2.self != null)
                    {
                        Logger.Debug(this, ".......1 AppManagement2.self.RemoveItem " + appId);
                        AppManagement2.self.RemoveItem(appId);
                    }
                }

                //寫入檔案
                    StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
                    string s = "";
                    foreach (string i in MainContent.FavoriteApps)
                    {
                        // Names come from the tiles in AppList.self.stackPanel1. A favorite id
                        // with no tile there is left out of the file.
                        foreach(Object o in AppList.self.stackPanel1.Children)
                        {
                            AppListItem item = o as AppListItem;
                            if (item != null)
                            {
                                if (i == item.appId)
                                {
                                    if (s.Length > 0)
                                    {
                                        s += ",";
                                    }
                                    s += i + ";" + item.appName;
                                    // Stops at the first matching tile, so each favorite id is
                                    // written at most once.
                                    break;
                                }
                            }
                        }
                    }
                    sw.WriteLine(s);
                    sw.Close();

                Logger.Debug(this, ".........1 write favorite_apps.txt s=" + s);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
