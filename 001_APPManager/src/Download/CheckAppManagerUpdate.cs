/*
 * Checks whether a newer AppManager build exists and, depending on settings and what is already on
 * disk, downloads it or announces it. CheckAvailableAppManager moves the work to a thread-pool
 * thread, which reads the id, installed and pending versions from update.xml and starts an
 * AppManagerInfo query. Its completion handler compares the server version with the pending one
 * and chooses between a fresh download, handling an existing zip, or fetching the pending version.
 * Downloads run through AppManagerBinary on further pool threads. A finished download or disabled
 * auto-download ends in ShowUpdateAlert, which sends the UI changes to the main window's
 * dispatcher. The version fields are shared across these steps and are read after the calls that
 * set them.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework.Serializable;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using I4Framework;

namespace APPManager.Download
{
    class CheckAppManagerUpdate
    {
        public static CheckAppManagerUpdate self = null;

        /// <summary>
        /// Filled from update.xml together with the two version fields below: AppManagerKey,
        /// AppManagerCurrVer and AppManagerNewVer. They stay "" when the file is missing.
        /// </summary>
        public string app_manager_id = "";

        public string app_manager_ver = "";
        public string app_manager_new_ver = "";

        /// <summary>
        /// Latest version reported by the server. ShowUpdateAlert announces and records this value
        /// and checks it against alertAppid.
        /// </summary>
        public string app_manager_server_ver = "";

        public CheckAppManagerUpdate()
        {
        }

        public void CheckAvailableAppManager()
        {
            // Queued to the thread pool so that the file read and request setup do not block the
            // caller.
            ThreadPool.QueueUserWorkItem(DownloadAppManagerInfo);
        }

        private void DownloadAppManagerInfo(object state)
        {
            try
            {
                // Without update.xml nothing is requested and neither event handler runs.
                if (File.Exists(Prop.AppRootPath + "update.xml") == true)
                {
                    I4Framework.Serializable.Property<string, string> suinfo = Common.ReadUpdateXml();
                    app_manager_id = suinfo["AppManagerKey"];
                    app_manager_ver = suinfo["AppManagerCurrVer"];
                    app_manager_new_ver = suinfo["AppManagerNewVer"];

                    AppManagerInfo WS = new AppManagerInfo();
                    WS.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(appManagerInfo_OnCompletedEvent);
                    WS.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(appManagerInfo_OnFailedEvent);
                    WS.Download(app_manager_id);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                // With auto-download off ("0") the alert is shown at once and nothing is fetched.
                // That branch ignores the version arguments and announces app_manager_server_ver
                // as the caller left it.
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1").ToString() == "0")
                {
                    ShowUpdateAlert();
                }
                else
                {
                    // Stored in fields because the queued worker only receives the id as its
                    // state.
                    app_manager_server_ver = version;
                    app_manager_new_ver = curr_version;
                    ThreadPool.QueueUserWorkItem(DownloadAppManagerBinary, id);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void DownloadAppManagerBinary(object state)
        {
            try
            {
                string id = state.ToString();

                AppManagerBinary WS = new AppManagerBinary();
                WS.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(appManagerBinary_OnCompletedEvent);
                WS.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(appManagerBinary_OnFailedEvent);
                WS.Download(id, app_manager_server_ver, "AppManagerNewVer", app_manager_new_ver);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void appManagerInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "appManagerInfo_OnFailedEvent" });
        }

        void appManagerInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppManagerInfo saic = sender as AppManagerInfo;

                app_manager_server_ver = saic.version;

                // Example: server "2.0", pending "1.5", installed "1.5". If CompareVersion(server,
                // pending) returns true, a new download starts. Otherwise, when
                // Update\<id>.1.5.zip exists, DeleteZipFile is called because pending equals
                // installed. With no zip and pending different from installed, the pending version
                // is fetched.
                if (MainContent.CompareVersion(app_manager_server_ver, app_manager_new_ver))
                {
                    DownloadBinary(app_manager_id, app_manager_server_ver, app_manager_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + "Update\\" + app_manager_id + "." + app_manager_new_ver + ".zip") == true)
                {
                    if (app_manager_new_ver == app_manager_ver)
                    {
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + "Update", app_manager_id);
                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else if (app_manager_new_ver != app_manager_ver)
                {
                    // Fetches the pending version rather than the server version, passing the
                    // installed version as the last argument.
                    ThreadPool.QueueUserWorkItem(DownloadAppManagerBinary2, app_manager_id);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void DownloadAppManagerBinary2(object state)
        {
            try
            {
                string id = state.ToString();

                AppManagerBinary WS = new AppManagerBinary();
                WS.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(appManagerBinary_OnCompletedEvent);
                WS.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(appManagerBinary_OnFailedEvent);
                WS.Download(id, app_manager_new_ver, "AppManagerNewVer", app_manager_ver);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Failures are only logged; no retry or alert follows.
        /// </summary>
        void appManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "appManagerBinary_OnFailedEvent" });
        }

        void appManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        private void ShowUpdateAlert()
        {
            // The alert is skipped only when alertAppid already holds AppManager with exactly this
            // server version. This method does not itself write alertAppid, and a null
            // MainContent.self ends in the outer catch.
            try
            {
                // check duplicate
                if (!MainContent.alertAppid.ContainsKey("AppManager") ||
                    MainContent.alertAppid["AppManager"].ToString() != app_manager_server_ver)
                {
                    // BeginInvoke returns at once and the delegate runs on the UI thread. This is
                    // needed because this method is reached from thread-pool callbacks and changes
                    // WPF controls. Errors inside the delegate are logged there.
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title,
                                Func.GetResource("APPM.k915", null).ToString(), "", "AppManager", app_manager_server_ver, false, 0, 0, "", "", "", "", true);
                            MainContent.self.ChangeSystemTrayIcon(true);

                            // A disabled btn4 is enabled but kept collapsed, while btn3 becomes
                            // visible.
                            if (!MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = Visibility.Collapsed;
                            }
                            MainContent.self.btn3.Visibility = Visibility.Visible;

                            if (MenuBar.btn4 != null)
                            {
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            }

                            if (MenuBar2.self != null)
                            {
                                if (MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                    MenuBar2.self.btn4.ToolTip = null;
                                }
                            }

                            // Records the announced server version under AppManager in
                            // hash_update_system2.
                            MainContent.hash_update_system2["AppManager"] = app_manager_server_ver as object;

                            // Only when MainWindowPostfix is "4" are the two system-update menu
                            // items shown. The AppManager_Command topic is then published with 6,
                            // provided memberAPI exists.
                            if(MainContent.MainWindowPostfix == "4")
                            {
                                MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
                                MainContent.self.menu_systemUpdate.ToolTip = null;

                                MainContent.self.menu_systemUpdate_tc.Visibility = Visibility.Visible;
                                MainContent.self.menu_systemUpdate_tc.ToolTip = null;

                                if (MainContent.memberAPI != null)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "send topic AppManager_Command lParam=6" });

                                    // TOPIC PUBLISH AppManager_Command
                                    object objRet = "";
                                    MainContent.memberAPI.TopicPublish("AppManager_Command", 6, "", ref objRet);
                                }
                            }
                            Common.ShowUpdateButtonToolTip();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        };
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

    }
}
