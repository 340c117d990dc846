/*
 * Shows one app as a row of icon, name, store version and date, with buttons whose visibility
 * follows whether the app's AppInfo.xml can be read and whether the store version is newer than
 * its APPVER. Install and update both go through DoUpdate, which checks for a running process,
 * swaps the buttons for cancel, and opens a DownloadingApp window whose failed or completed event
 * calls Finished. Finished rereads AppInfo.xml on the dispatcher, resets the buttons, rechecks the
 * version, sends LoadApp when a start was waiting, and asks for the next queued update.
 * CheckVersion and Delete keep the shared MainContent.self.hash_update_app in step with each row.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// One app in the app management list: its icon, name, the store's version and date, the
    /// update notes, and the install, update, delete and cancel buttons. Installs and updates run
    /// through a DownloadingApp window; a start asked for while it updates follows the install.
    /// </summary>
    public class AppListItemSmall : UserControl
    {
        /// <summary>
        /// appVersion starts as "" and stays so until an APPVER is read, which CheckVersion takes
        /// as nothing to update; appNewVersion keeps the store version CheckVersion last got, so
        /// Finished can recheck against it.
        /// </summary>
        public string appId, appName, appVersion = "", appNewVersion, statusCode, cate, forceUpdate, description, updatedAt, appTimeStamp = "";
        /// <summary>
        /// True from the moment a download window is set up until Finished or the catch in
        /// DoUpdate; while true, CheckVersion keeps the update button hidden and DoExecute starts
        /// nothing.
        /// </summary>
        public bool isUpdateing;
        public readonly Image image = new Image { Width = 32, Height = 32, Margin = new Thickness(4), Cursor = Cursors.Hand };
        public readonly TextBlock text = new TextBlock { FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
        public readonly TextBlock text_newVersion = new TextBlock { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        public readonly TextBlock text_updatedAt = new TextBlock { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        public readonly Button btn_install, btn_update, btn_delete, btn_cancel;
        /// <summary>
        /// The latest download window, which the cancel button forwards to; it is null until the
        /// first DoUpdate.
        /// </summary>
        private DownloadingApp downloadingApp;

        public AppListItemSmall(string appid, string appname, string version, string status_code, string category, string force_update, string description, string updatedAt, string update_info)
        {
            appId = appid;
            // A name kept for this id in MainContent.dict_appName takes the place of the store's
            // name.
            appName = MainContent.dict_appName.ContainsKey(appid) ? MainContent.dict_appName[appid] : appname;
            statusCode = status_code;
            cate = category;
            forceUpdate = force_update;
            this.description = description;
            this.updatedAt = updatedAt;
            // A null map here is what the constructor treats as not installed (see installed
            // below); APPVER from it becomes appVersion.
            Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
            if (info != null && info.ContainsKey("APPVER")) appVersion = info["APPVER"];
            string icon = MainContent.AppFilesPath + appId + "\\AppImg.png";
            if (File.Exists(icon)) image.Source = Func.GetImageFromFile(this, icon);
            image.MouseLeftButtonUp += image_MouseLeftButtonUp;

            text.Text = appName;
            text_newVersion.Text = version;
            // Keeps the part before the first space and turns dashes into slashes, so "yyyy-MM-dd
            // HH:mm" shows as "yyyy/MM/dd"; a null updatedAt shows empty text.
            text_updatedAt.Text = (updatedAt ?? "").Split(' ')[0].Replace("-", "/");
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(image);
            row.Children.Add(text);
            row.Children.Add(text_newVersion);
            row.Children.Add(text_updatedAt);
            // Update passes ONLY_DOWNLOAD, which makes DoUpdate send an empty old version, while
            // install sends the installed one; both show the cancel button and force nothing
            // closed.
            btn_install = Button(row, "APPM.k1803", "Install", (s, e) => DoUpdate(null, (int)AppList.UpdateAppOption.INSTALL_DOWNLOAD, true, false, false, true));
            btn_update = Button(row, "APPM.k1804", "Update", (s, e) => DoUpdate(null, (int)AppList.UpdateAppOption.ONLY_DOWNLOAD, true, false, false, true));
            btn_delete = Button(row, "APPM.k1805", "Delete", (s, e) => Delete());
            btn_cancel = Button(row, "APPM.k1806", "Cancel", btn_cancel_Click);
            // Cancel shows only while a download runs; DoUpdate and Finished switch it.
            btn_cancel.Visibility = Visibility.Collapsed;
            // Install and delete are shown exclusively, by whether AppInfo.xml was read.
            bool installed = info != null;
            btn_install.Visibility = installed ? Visibility.Collapsed : Visibility.Visible;
            btn_delete.Visibility = installed ? Visibility.Visible : Visibility.Collapsed;
            Content = row;
            SetUpdateInfo(update_info, description);
            // Runs last because it needs btn_update and the appVersion read above.
            CheckVersion(version);
        }

        /// <summary>
        /// Takes the localized text for the key (the given text as fallback) and appends to the
        /// row, so the on-screen order is the call order: install, update, delete, cancel.
        /// </summary>
        private Button Button(Panel panel, string key, string text, RoutedEventHandler click)
        {
            Button button = new Button { Content = Func.GetResource(key, text).ToString(), Margin = new Thickness(4, 2, 0, 2), MinWidth = 60 };
            button.Click += click;
            panel.Children.Add(button);
            return button;
        }

        /// <summary>The update notes (or the description) as the row's tooltip.</summary>
        public void SetUpdateInfo(string update_info, string description)
        {
            // Update notes win over the description; with both empty the tooltip is null, so no
            // empty tip appears.
            string tip = string.IsNullOrEmpty(update_info) ? description : update_info;
            ToolTip = string.IsNullOrEmpty(tip) ? null : tip;
        }

        /// <summary>The store's version: an installed app older than it offers its update (and counts in hash_update_app).</summary>
        public void CheckVersion(string version)
        {
            appNewVersion = version;
            // An app with appVersion "" is never offered an update, whatever the store says;
            // otherwise MainContent.CompareVersion decides.
            bool newer = appVersion != "" && MainContent.CompareVersion(appVersion, version);
            btn_update.Visibility = newer && !isUpdateing ? Visibility.Visible : Visibility.Collapsed;
            // The map holds the store version for each app that has a newer one; an up-to-date id
            // is dropped, so a recheck after an install clears its entry.
            if (newer) MainContent.self.hash_update_app[appId] = version;
            else MainContent.self.hash_update_app.Remove(appId);
        }

        /// <summary>
        /// Installs or updates the app in a download window (shown minimized in hide mode); a
        /// running app is asked to close first (forced with forceToClose). forceVersion is the
        /// version a forced update must get.
        /// </summary>
        public void DoUpdate(string forceVersion, int option, bool showCancelButton, bool forceToClose, bool hideMode, bool isLogin)
        {
            try
            {
                string exe = "";
                Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
                // The path is AppFilesPath\appId\APPDIR\APPEXE; it stays "" when AppInfo.xml is
                // missing or has no APPEXE.
                if (info != null && info.ContainsKey("APPEXE")) exe = MainContent.AppFilesPath + appId + "\\" + info["APPDIR"] + "\\" + info["APPEXE"];
                // When ProcessRunning returns true the method ends before touching isUpdateing or
                // the buttons, so the row stays as it was.
                if (MainContent.ProcessRunning(exe, appId, appName, true, forceToClose, 1)) return;
                isUpdateing = true;
                btn_install.Visibility = btn_update.Visibility = btn_delete.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = showCancelButton ? Visibility.Visible : Visibility.Collapsed;
                btn_cancel.IsEnabled = true;
                // For a new install appVersion is "" anyway, so the old version is empty in both
                // cases except an install over an existing version.
                string oldVersion = option == (int)AppList.UpdateAppOption.ONLY_DOWNLOAD ? "" : appVersion;
                downloadingApp = new DownloadingApp(appId, appName, oldVersion, forceVersion, appTimeStamp, statusCode, cate, showCancelButton, true, !isLogin);
                // Owned by the main window when it is loaded and DoNotShowMainWindow is not "1";
                // otherwise centered on screen.
                if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) downloadingApp.Owner = Application.Current.MainWindow;
                else downloadingApp.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Both outcomes end in Finished; a failure passes false, so a waiting start is not
                // run.
                downloadingApp.OnFailedEvent += (s, e) => Finished(false);
                downloadingApp.OnInstalledCompletedEvent += (s, e) => Finished(true);
                if (hideMode)
                {
                    // Hide mode opens the window minimized without taking focus.
                    downloadingApp.ShowActivated = false;
                    downloadingApp.WindowState = WindowState.Minimized;
                }
                downloadingApp.Show();
            }
            catch (Exception ex)
            {
                // The error is logged with its stack trace and not rethrown, so the caller sees no
                // failure.
                isUpdateing = false;
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The download ended: the buttons follow the install, a start that waited runs, and the next queued update goes.</summary>
        private void Finished(bool installed)
        {
            // BeginInvoke queues the UI work on this control's dispatcher, so Finished can be
            // called from whichever thread raises the window's events.
            isUpdateing = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Rereading AppInfo.xml shows whether the app is now in place: after a failed new
                // install the install button comes back.
                Property<string, string> info = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this);
                if (info != null && info.ContainsKey("APPVER")) appVersion = info["APPVER"];
                btn_cancel.Visibility = Visibility.Collapsed;
                btn_install.Visibility = info == null ? Visibility.Visible : Visibility.Collapsed;
                btn_delete.Visibility = info == null ? Visibility.Collapsed : Visibility.Visible;
                CheckVersion(appNewVersion);
                // A start waiting in hash_waitToExec_app is sent as LoadApp only after a
                // successful install.
                if (installed && MainContent.self.hash_waitToExec_app.ContainsKey(appId))
                {
                    Func.SendMessage(this, Define.MessageType.MSG, appId, "LoadApp");
                }
                MainContent.GrayWindow(false);
                // Sent after a failure too, so the chain of queued updates goes on.
                Func.SendMessage(this, Define.MessageType.MSG, null, "PleaseDoNextAppUpdate");
            }));
        }

        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Disabled at once so a second click sends no second cancel; DoUpdate enables it
            // again. Before any update downloadingApp is null and the click does nothing else.
            btn_cancel.IsEnabled = false;
            downloadingApp?.CancelDownloadApp();
        }

        /// <summary>Asked to start while it waits for its update: the update starts now (the start follows the install).</summary>
        public void DoExecute(string exeFileName, bool askUpdate, bool doNotShowLoading, string exec_param, bool setOwner)
        {
            // Only when no update runs and cancel is hidden: the id leaves
            // MainContent.update_queue so it is not started twice, and doNotShowLoading becomes
            // hide mode; exeFileName, askUpdate, exec_param and setOwner are not read.
            if (!isUpdateing && btn_cancel.Visibility != Visibility.Visible)
            {
                MainContent.update_queue.Remove(appId);
                DoUpdate(null, (int)AppList.UpdateAppOption.ONLY_DOWNLOAD, true, false, doNotShowLoading, true);
            }
        }

        /// <summary>The app's icon starts it.</summary>
        public void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.self.ExecRunAsApp(appId, "", true);
        }

        /// <summary>Removes the installed app (after it has closed): its folder goes and it can be installed again.</summary>
        private void Delete()
        {
            // The running check gets the app's folder here, where DoUpdate passes the exe path.
            string exe = MainContent.AppFilesPath + appId;
            if (MainContent.ProcessRunning(exe, appId, appName, true, false, 1)) return;
            Common.DeleteDirectory(MainContent.AppFilesPath + appId, this);
            // With appVersion "" and the entry removed, CheckVersion offers no update until the
            // app is installed again.
            appVersion = "";
            MainContent.self.hash_update_app.Remove(appId);
            MainContent.self.RemoveAppMenuItem(appId);
            btn_delete.Visibility = btn_update.Visibility = Visibility.Collapsed;
            btn_install.Visibility = Visibility.Visible;
        }
    }

    /// <summary>An app in the floating layout's favourites panel: the same row, its icon starting the app.</summary>
    public class AppListItemSmall2 : AppListItemSmall
    {
        public AppListItemSmall2(string appid, string appname, string version, string status_code, string category, string force_update, string description, string updatedAt, string update_info)
            : base(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info)
        {
        }
    }
}
