/*
 * Downloads system packages from the store and records them for the next system update.
 * AppManagerBinary posts a package name and version and saves the reply as
 * Update\<id>.<version>.zip under the app root. It then writes the version under a given
 * update.xml key while holding the shared writer lock. CheckFilesUpdate drives it for the
 * parameter files package and announces a finished download in the tray and menus. DownloadWindow
 * drives it for a forced update and sets CheckSystemUpdateSync's success or error flag. Events
 * arrive on the request's callback thread, so UI work goes through a dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using I4Framework.Serializable;
using Newtonsoft.Json;

namespace APPManager.Download
{
    /// <summary>
    /// Downloads one system package (update manager, TCore, AppManager, PermanentData, Files) from
    /// the store: Update\&lt;id&gt;.&lt;version&gt;.zip under the app root, and the version under
    /// its key in update.xml, so the next system update applies it.
    /// </summary>
    class AppManagerBinary
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        /// <summary>
        /// currentVersion is only logged. The request names the package and the wanted version,
        /// e.g. {"NAME":"TCore","VER":"2.1"}.
        /// </summary>
        public void Download(string id, string version, string updateXmlKey, string currentVersion)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[AppManagerBinary] " + id + " " + currentVersion + " -> " + version);
            var helper = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet") { appid = id };
            helper.OnRequestFailedEvent += (s, e) => OnFailedEvent?.Invoke(this, null);
            string postdata = JsonConvert.SerializeObject(new Dictionary<string, object> { { "NAME", id }, { "VER", version } });
            // useAppManagerBinaryEx chooses which of two servlets serves the package; both get the
            // same post body.
            helper.Servlet(postdata, MainContent.useAppManagerBinaryEx ? "AppManagerBinaryEx" : "AppManagerBinary", result =>
            {
                try
                {
                    using (var response = (System.Net.HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                    using (Stream stream = response.GetResponseStream())
                    using (var ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // A non-OK status or an empty body is thrown so it reaches the catch below
                        // and becomes OnFailedEvent, the same way a disk error does.
                        if (response.StatusCode != System.Net.HttpStatusCode.OK || ms.Length == 0) throw new IOException("no package " + id);
                        string dir = Prop.AppRootPath + "Update";
                        Directory.CreateDirectory(dir);
                        // For id "TCore" and version "2.1" the file is Update\TCore.2.1.zip; a
                        // file with that name is overwritten.
                        File.WriteAllBytes(Path.Combine(dir, id + "." + version + ".zip"), ms.ToArray());
                    }
                    // The writer lock, with no timeout, makes the read, change and write of
                    // update.xml one step, so two downloads ending together keep both keys. If the
                    // file can't be read in its plain form, the map starts empty and the file is
                    // rewritten with this key alone.
                    Common._readerWriterLock_updateXml.AcquireWriterLock(-1);
                    try
                    {
                        Property<string, string> xml = Common.ReadUpdateXml();
                        xml[updateXmlKey] = version;
                        Common.WriteUpdateXml(xml);
                    }
                    finally
                    {
                        Common._readerWriterLock_updateXml.ReleaseWriterLock();
                    }
                    // Raised only after both the zip and the update.xml entry are written.
                    OnDownloadCompletedEvent?.Invoke(this, null);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, id + " " + ex.Message);
                    OnFailedEvent?.Invoke(this, null);
                }
            }, true, Common.AppStoreServletMethod);
        }
    }

    /// <summary>The parameter files' package ("Files"): downloaded like the others and announced as a waiting system update.</summary>
    class CheckFilesUpdate
    {
        public static CheckFilesUpdate self = null;
        /// <summary>
        /// The version being handled, which ShowUpdateAlert announces and records.
        /// </summary>
        private string files_server_ver = "";

        public void DownloadBinary(string id, string version, string curr_version)
        {
            files_server_ver = version;
            // With automatic download set to "0", the update is announced but nothing is fetched.
            if (Func.GetAppGlobalPermanentData("AutoDownloadSystemUpdate", "1") == "0")
            {
                ShowUpdateAlert();
                return;
            }
            // The thread only sets up the request. The alert follows the download's completion
            // event, and a failed download announces nothing.
            new Thread(() =>
            {
                AppManagerBinary binary = new AppManagerBinary();
                binary.OnDownloadCompletedEvent += (s, e) => ShowUpdateAlert();
                binary.Download(id, version, "FilesNewVer", curr_version);
            }).Start();
        }

        private void ShowUpdateAlert()
        {
            // Each version is announced once: alertAppid holds the last Files version shown, so
            // the same version returns here and a newer one is shown.
            if (MainContent.alertAppid.ContainsKey("Files") && MainContent.alertAppid["Files"].ToString() == files_server_ver) return;
            MainContent.alertAppid["Files"] = files_server_ver;
            // The tray, button and menu changes run on MainContent's dispatcher because this can
            // be called from the request's thread.
            MainContent.self.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainContent.self.ShowSystemTrayMessage(Common.login_window_title, Func.GetResource("APPM.k946", "Parameter Files") + " " + Func.GetResource("APPM.k915", ""), "", "Files", files_server_ver);
                MainContent.self.ChangeSystemTrayIcon(true);
                MainContent.self.btn3.Visibility = Visibility.Visible;
                MainContent.hash_update_system2["Files"] = files_server_ver;
                if (MainContent.MainWindowPostfix == "4") MainContent.self.menu_systemUpdate.Visibility = Visibility.Visible;
            }));
        }
    }

    /// <summary>
    /// The forced system update's download window: the package named by the id set (core,
    /// AppManager, PermanentData or Files) downloads while it shows; it closes when done and
    /// tells the update check whether the download worked.
    /// </summary>
    class DownloadWindow : Window
    {
        /// <summary>
        /// One package per window: Start uses the first set id among AppManager, PermanentData and
        /// Files, and falls back to the TCore fields.
        /// </summary>
        public string tcore_id = "", tcore_server_ver = "", tcore_curr_ver = "";
        public string appm_id = "", appm_server_ver = "", appm_curr_ver = "";
        public string pdata_id = "", pdata_server_ver = "", pdata_curr_ver = "";
        public string files_id = "", files_server_ver = "", files_curr_ver = "";

        /// <summary>
        /// The package fields must be set before the window loads, since Start reads them from the
        /// Loaded event.
        /// </summary>
        public DownloadWindow(string name, string version, string text, bool canCancel)
        {
            Title = name;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = name + " " + version + " " + text, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 10, Margin = new Thickness(0, 8, 0, 0) });
            if (canCancel)
            {
                Button cancel = new Button { Content = Func.GetResource("APPM.k1806", "Cancel").ToString(), HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
                // Cancel only closes the window. The request keeps running, and Done still sets
                // the result flag when it ends.
                cancel.Click += (s, e) => Close();
                panel.Children.Add(cancel);
            }
            Content = panel;
            // The download starts once the window is loaded, so the window is shown before any
            // callback can close it.
            Loaded += (s, e) => Start();
        }

        private void Start()
        {
            // With appm_id and files_id both set, the AppManager package downloads under
            // AppManagerNewVer and files_id is ignored. With no id set, the TCore fields are used
            // as they are, even if empty.
            string id = tcore_id, version = tcore_server_ver, current = tcore_curr_ver, key = "TCoreNewVer";
            if (appm_id != "") { id = appm_id; version = appm_server_ver; current = appm_curr_ver; key = "AppManagerNewVer"; }
            else if (pdata_id != "") { id = pdata_id; version = pdata_server_ver; current = pdata_curr_ver; key = "PermanentDataNewVer"; }
            else if (files_id != "") { id = files_id; version = files_server_ver; current = files_curr_ver; key = "FilesNewVer"; }
            AppManagerBinary binary = new AppManagerBinary();
            binary.OnDownloadCompletedEvent += (s, e) => Done(true);
            binary.OnFailedEvent += (s, e) => Done(false);
            binary.Download(id, version, key, current);
        }

        private void Done(bool success)
        {
            // Success sets force_downloadSuccess and failure sets downloadError; neither flag is
            // cleared here.
            if (success) CheckSystemUpdateSync.force_downloadSuccess = true;
            else CheckSystemUpdateSync.downloadError = true;
            // Close is dispatched because Done runs on the request's callback thread, and touching
            // a WPF window from another thread throws.
            Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}
