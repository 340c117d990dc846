/*
 * Checks the server for a newer TCore build, downloads it in the background and announces it
 * through the tray and the update buttons. CheckAvailableTC reads the TCore id and versions from
 * update.xml on a worker thread and requests the server info. TCInfo_OnCompletedEvent compares the
 * versions and either starts an AppManagerBinary download, deletes a zip that is already
 * installed, or raises the alert. The four string fields pass the id and versions between these
 * worker-thread callbacks. ShowUpdateAlert marshals its UI changes to the MainContent dispatcher,
 * and which menus change depends on the NewAppManager and MainWindowPostfix settings.
 */
using System;
using I4Framework.Serializable;
using I4Framework;
using static I4Framework.Define;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Windows;

namespace APPManager.Download
{
    class CheckTCoreUpdate
    {
        public static CheckTCoreUpdate self;
        /// <summary>
        /// TCoreKey value from update.xml; the server lookup key and the prefix of the zip file in
        /// the Update folder.
        /// </summary>
        public string tcore_id = "";
        public string tcore_ver = "";
        /// <summary>
        /// Pending new version recorded in update.xml, compared against both the server and the
        /// installed version.
        /// </summary>
        public string tcore_new_ver = "";
        /// <summary>
        /// Latest version reported by the server; shown in the alert and used to avoid alerting
        /// twice for one version.
        /// </summary>
        public string tcore_server_ver = "";

        public void CheckAvailableTC()
        {
            // Runs the check off the caller's thread; results come back only through the handlers
            // attached below.
            Thread thrd = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // No update.xml means no versions to compare, so the check stops without any
                    // callback.
                    if (!File.Exists(Prop.AppRootPath + "update.xml"))
                    {
                        return;
                    }

                    Property<string, string> update_xml = Common.ReadUpdateXml();

                    // No defaults are supplied for these keys; any exception from reading them
                    // ends the check in the catch below.
                    this.tcore_id = update_xml["TCoreKey"];
                    this.tcore_ver = update_xml["TCoreCurrVer"];
                    this.tcore_new_ver = update_xml["TCoreNewVer"];

                    AppManagerInfo appInfo = new AppManagerInfo();
                    appInfo.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(this.TCInfo_OnCompletedEvent);
                    appInfo.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(this.TCInfo_OnFailedEvent);
                    appInfo.Download(this.tcore_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
            // Apartment state must be set before the thread starts.
            thrd.SetApartmentState(ApartmentState.MTA);
            thrd.Start();
        }

        /// <summary>
        /// Downloads the given server version, or only alerts when automatic download is switched
        /// off, leaving the version fields untouched.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                //AutoDownloadSystemUpdate
                //180808. permanent data도 동일하게 추가
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1") == "0")
                {
                    // Only an explicit "0" lands here, since the setting defaults to "1".
                    ShowUpdateAlert();
                }
                else
                {
                    this.tcore_server_ver = version;
                    this.tcore_new_ver = curr_version;
                    Thread thrd = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            AppManagerBinary appbinary = new AppManagerBinary();
                            appbinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(TCBinary_OnCompletedEvent);
                            appbinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(this.TCBinary_OnFailedEvent);
                            // Hands over the version to fetch, the update.xml key naming TCore's
                            // new version, and the version recorded as new so far.
                            appbinary.Download(id, this.tcore_server_ver, "TCoreNewVer", this.tcore_new_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                    thrd.SetApartmentState(ApartmentState.MTA);
                    thrd.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Failure is only logged; no retry and no user message follow.
        /// </summary>
        private void TCInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "TCInfo_OnFailedEvent" });
        }

        /// <summary>
        /// Chooses the next step from server, recorded new and installed versions. Example: with
        /// server 5.1, new 5.0 and installed 4.9, if CompareVersion returns false and
        /// Update\&lt;id&gt;.5.0.zip exists, the alert is raised because 5.0 is not yet installed.
        /// With installed 5.0 the zip is deleted instead. With no zip and new different from
        /// installed, 5.0 is fetched.
        /// </summary>
        private void TCInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppManagerInfo appInfo = sender as AppManagerInfo;

                // Set before any branch, because DownloadBinary and ShowUpdateAlert both read it.
                this.tcore_server_ver = appInfo.version;

                if (MainContent.CompareVersion(this.tcore_server_ver, this.tcore_new_ver))
                {
                    // server 버전의 binary가 실상 UpdateXml[new] 버전보다 높기 때문에 
                    DownloadBinary(this.tcore_id, this.tcore_server_ver, this.tcore_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + @"Update\" + this.tcore_id + "." + this.tcore_new_ver + ".zip"))
                {
                    // 2018.09.02 현재 버전과 동일한지 체크후 파일 존재하면 삭제
                    if (this.tcore_new_ver == this.tcore_ver)
                    {
                        // That zip matches the installed version, so the files for this id are
                        // removed rather than announced.
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + @"Update", this.tcore_id);
                    }
                    else
                    {
                        ShowUpdateAlert();
                    }
                }
                else if (this.tcore_new_ver != this.tcore_ver)
                {
                    // binary 가 다운로드 되기만 하면, 즉 그 파일만 존재하면 다음 시점에 update할 수 있으니까
                    Thread thrd = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            AppManagerBinary appbinary = new AppManagerBinary();
                            appbinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(TCBinary_OnCompletedEvent);
                            appbinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(this.TCBinary_OnFailedEvent);
                            // This branch downloads without consulting AutoDownloadSystemUpdate,
                            // fetching the recorded new version against the installed one.
                            appbinary.Download(this.tcore_id, this.tcore_new_ver, "TCoreNewVer", this.tcore_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                    thrd.SetApartmentState(ApartmentState.MTA);
                    thrd.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void TCBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "TCBinary_OnFailedEvent" });
        }

        /// <summary>
        /// Completion of the binary download only triggers the alert.
        /// </summary>
        private void TCBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        /// <summary>
        /// Announces the TCore update using the display name from the TCoreName setting, which
        /// defaults to "TCore".
        /// </summary>
        private void ShowUpdateAlert()
        {
            try
            {
                // Skips everything when alertAppid already holds this server version under
                // "TCore", so each version is announced once.
                if (!MainContent.alertAppid.ContainsKey("TCore") || MainContent.alertAppid["TCore"].ToString() != this.tcore_server_ver)
                {
                    // UI controls belong to the dispatcher thread while callers are worker
                    // threads; BeginInvoke queues the block and returns immediately.
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            string tcore_name = Func.GetAppGlobalPermanentData("TCoreName", "TCore");

                            //TCoreに状態を知らせるため
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, tcore_name + " "
                                    + Func.GetResource("APPM.k915"), "", "TCore", this.tcore_server_ver);

                            MainContent.self.ChangeSystemTrayIcon(true);
                            // A disabled btn4 is re-enabled but collapsed, and btn3 is shown in
                            // its place.
                            if (MainContent.self.btn4.IsEnabled == false)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            MainContent.self.btn3.Visibility = Visibility.Visible;
                            // 2017.11.03 menubar.xaml 버전
                            if (MainContent.NewAppManager == "1" && MenuBar.btn4 != null)
                            {
                                // Layout "1" uses the older menu bar and stops here, so
                                // hash_update_system2 is not updated and no topic is sent. If
                                // NewAppManager is "1" but MenuBar.btn4 is null, the next branch
                                // can still run when the postfix is "4".
                                MenuBar.btn4.Visibility = Visibility.Visible;
                            }
                            else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                // 2018.08.09
                                if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                                {
                                    MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                    MenuBar2.self.btn4.ToolTip = null;
                                }

                                // Stores the pending TCore version for the update UI.
                                MainContent.hash_update_system2["TCore"] = this.tcore_server_ver;
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
                                    MainContent.self.menu_systemUpdate.ToolTip = null;

                                    MainContent.self.menu_systemUpdate_tc.Visibility = Visibility.Visible;
                                    MainContent.self.menu_systemUpdate_tc.ToolTip = null;

                                    //notify
                                    if (MainContent.memberAPI != null)
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "send topic AppManager_Command lParam=" + (int)EnumDfine.AppManager_Command.AppManager_Show_APPM_Icon });
                                        // Tells topic subscribers to show the icon; sent only for
                                        // window variant "4" when memberAPI exists.
                                        MainContent.memberAPI.TopicPublish("AppManager_Command", (int)EnumDfine.AppManager_Command.AppManager_Show_APPM_Icon);
                                    }
                                }
                                // Called last, only in the MenuBar2 and postfix "4" layouts, after
                                // buttons have their final visibility.
                                Common.ShowUpdateButtonToolTip();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
