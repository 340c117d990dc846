/*
 * Checks whether a newer permanent-data package exists on the server, downloads it in the
 * background and then alerts the user through the tray and the menu buttons.
 * CheckAvailablePermanentData reads update.xml on a worker thread and asks AppManagerInfo for the
 * server version. permanentDataInfo_OnCompletedEvent then compares that version with the versions
 * recorded in update.xml and either starts an AppManagerBinary download, deletes a stale zip, or
 * raises the alert. The four string fields carry the package id and versions between these
 * callbacks, which run on worker threads. ShowUpdateAlert hands all UI work to the MainContent
 * dispatcher.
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
    class CheckPermanentDataUpdate
    {
        public static CheckPermanentDataUpdate self;
        /// <summary>
        /// Built from the AppManagerKey value plus ".PermanentData"; it is the lookup key for both
        /// the info and binary downloads, and the prefix of the zip name in the Update folder.
        /// </summary>
        public string permanent_data_id = "";
        /// <summary>
        /// Installed version, or "0.0.0" when update.xml has no PermanentDataCurrVer entry.
        /// </summary>
        public string permanent_data_ver = "";
        /// <summary>
        /// Version update.xml records as the pending new version; it is compared with the server
        /// version and with the installed version.
        /// </summary>
        public string permanent_data_new_ver = "";
        /// <summary>
        /// Latest version reported by the server; the alert shows it and also keys repeat
        /// suppression on it.
        /// </summary>
        public string permanent_data_server_ver = "";

        public void CheckAvailablePermanentData()
        {
            // The file read and the info request run off the caller's thread, so the caller
            // returns at once and learns the outcome only through the handlers attached below.
            Thread thrd = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Without update.xml there is nothing to compare, so the check ends silently
                    // and no handler fires.
                    if (!File.Exists(Prop.AppRootPath + "update.xml"))
                    {
                        return;
                    }

                    Property<string, string> update_xml = Common.ReadUpdateXml();

                    this.permanent_data_id = update_xml["AppManagerKey"] + ".PermanentData";

                    // Missing version keys fall back to "0.0.0" so the later comparisons always
                    // have a value to work with.
                    if (!update_xml.ContainsKey("PermanentDataCurrVer")) permanent_data_ver = "0.0.0";
                    else permanent_data_ver = update_xml["PermanentDataCurrVer"];

                    if (!update_xml.ContainsKey("PermanentDataNewVer")) permanent_data_new_ver = "0.0.0";
                    else permanent_data_new_ver = update_xml["PermanentDataNewVer"];

                    AppManagerInfo appInfo = new AppManagerInfo();
                    appInfo.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(this.permanentDataInfo_OnCompletedEvent);
                    appInfo.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(this.permanentDataInfo_OnFailedEvent);
                    appInfo.Download(this.permanent_data_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
            // The apartment state can only be set before Start.
            thrd.SetApartmentState(ApartmentState.MTA);
            thrd.Start();
        }

        /// <summary>
        /// Fetches the binary for the given server version unless automatic download is turned off.
        /// In that case it only raises the alert and leaves both version fields unchanged.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            try
            {
                //AutoDownloadSystemUpdate
                //180808. permanent data도 동일하게 추가
                if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1") == "0")
                {
                    // The setting defaults to "1" when absent, so only an explicit "0" skips the
                    // download.
                    ShowUpdateAlert();
                }
                else
                {
                    this.permanent_data_server_ver = version;
                    this.permanent_data_new_ver = curr_version;
                    Thread thrd = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            AppManagerBinary appbinary = new AppManagerBinary();
                            appbinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(permanentDataBinary_OnCompletedEvent);
                            appbinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(this.permanentDataBinary_OnFailedEvent);
                            // Passes the server version to fetch, the update.xml key for this
                            // package's new version, and the version recorded as new until now.
                            appbinary.Download(id, this.permanent_data_server_ver, "PermanentDataNewVer", this.permanent_data_new_ver);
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
        /// A failed info request is only logged; the user is not told and no retry follows.
        /// </summary>
        private void permanentDataInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "permanentDataInfo_OnFailedEvent" });
        }

        /// <summary>
        /// Picks the action from three versions. Example: with server 1.3.0 and recorded new 1.2.0,
        /// if CompareVersion returns true, 1.3.0 is downloaded. If it returns false and
        /// Update\&lt;id&gt;.1.2.0.zip exists, the zip is deleted when 1.2.0 is also installed, or
        /// the alert is raised when it is not. If no zip exists and 1.2.0 differs from the
        /// installed version, 1.2.0 is fetched. When new equals installed and no zip exists,
        /// nothing happens.
        /// </summary>
        private void permanentDataInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppManagerInfo appInfo = sender as AppManagerInfo;

                // This must be set before DownloadBinary or ShowUpdateAlert runs, because both
                // read it.
                this.permanent_data_server_ver = appInfo.version;

                if (MainContent.CompareVersion(this.permanent_data_server_ver, this.permanent_data_new_ver))
                {
                    // server 버전의 binary가 실: UpdateXml[new] 버전보다 높기 때문에 
                    DownloadBinary(this.permanent_data_id, this.permanent_data_server_ver, this.permanent_data_new_ver);
                }
                else if (File.Exists(Prop.AppRootPath + @"Update\" + this.permanent_data_id + "." + this.permanent_data_new_ver + ".zip"))
                {
                    // 2018.09.02 현재 버전과 동일한지 체크후 파일 존재하면 삭제
                    if (this.permanent_data_new_ver == this.permanent_data_ver)
                    {
                        // The zip holds the version that is already installed, so files for this
                        // id are removed instead of alerting.
                        MainContent.self.DeleteZipFile(Prop.AppRootPath + @"Update", this.permanent_data_id);
                    }
                    else
                    {
                        // A downloaded but uninstalled zip is present, so only the alert is
                        // needed.
                        ShowUpdateAlert();
                    }
                }
                else if (this.permanent_data_new_ver != this.permanent_data_ver)
                {
                    // binary 가 다운로드 되기만 하면, 즉 그 파일만 존재하면 다음 시점에 update할 수 있으니까
                    Thread thrd = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            // This path ignores the AutoDownloadSystemUpdate setting. It fetches
                            // the recorded new version, passing the installed version as the
                            // current one.
                            AppManagerBinary appbinary = new AppManagerBinary();
                            appbinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(permanentDataBinary_OnCompletedEvent);
                            appbinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(this.permanentDataBinary_OnFailedEvent);
                            appbinary.Download(this.permanent_data_id, this.permanent_data_new_ver, "PermanentDataNewVer", this.permanent_data_ver);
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

        private void permanentDataBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "permanentDataBinary_OnFailedEvent" });
        }

        /// <summary>
        /// A finished binary download only leads to the alert; installing is left to the user's
        /// action.
        /// </summary>
        private void permanentDataBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            ShowUpdateAlert();
        }

        /// <summary>
        /// Shows the tray message and reveals the update buttons and menus for the server version.
        /// </summary>
        private void ShowUpdateAlert()
        {
            try
            {
                // An alertAppid entry for "PermanentData" equal to the server version means this
                // version was already announced, so nothing is shown again.
                if (!MainContent.alertAppid.ContainsKey("PermanentData") || MainContent.alertAppid["PermanentData"].ToString() != this.permanent_data_server_ver)
                {
                    // Callers run on worker threads, and WPF controls may only be touched on their
                    // dispatcher thread. BeginInvoke queues the work and returns, so errors inside
                    // are caught by the inner handler.
                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            //TCoreに状態を知らせるため
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, Func.GetResource("APPM.k942", "Setting File")
                                    + " " + Func.GetResource("APPM.k915"), "", "PermanentData", this.permanent_data_server_ver);

                            MainContent.self.ChangeSystemTrayIcon(true);
                            // Each control is null-checked because only some window layouts create
                            // it.
                            if (MainContent.self.btn4 != null && !MainContent.self.btn4.IsEnabled)
                            {
                                MainContent.self.btn4.IsEnabled = true;
                                MainContent.self.btn4.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            if (MainContent.self.btn3 != null) MainContent.self.btn3.Visibility = Visibility.Visible;
                            // 2017.11.03 menubar.xaml 버전
                            if (MenuBar.btn4 != null) MenuBar.btn4.Visibility = Visibility.Visible;
                            // 2018.08.09
                            if (MenuBar2.self != null && MenuBar2.self.btn4 != null)
                            {
                                MenuBar2.self.btn4.Visibility = Visibility.Visible;
                                MenuBar2.self.btn4.ToolTip = null;
                            }

                            // Records the pending version under "PermanentData" for the update UI
                            // to pick up.
                            MainContent.hash_update_system2["PermanentData"] = this.permanent_data_server_ver;
                            // Only window variant "4" has the system-update menu items and sends
                            // the topic that tells subscribers to show the icon.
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
                                    MainContent.memberAPI.TopicPublish("AppManager_Command", (int)EnumDfine.AppManager_Command.AppManager_Show_APPM_Icon);
                                }
                            }
                            // Runs whatever the layout, after all visibility changes, so the
                            // tooltip reflects the final button state.
                            Common.ShowUpdateButtonToolTip();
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
