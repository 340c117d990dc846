/*
 * Handles the container window's mini-mode sizing and widget tab state, the help menu, log export,
 * assembly version scanning and widget usage tracking. Help menu items are turned into topic
 * messages on `_quoteService`, except one item that opens a stored URL. Log export runs on its own
 * thread: it copies event, app, TCore and AppManager logs into a timestamped folder on the
 * desktop, zips it, deletes the folder and reports the result through dispatcher calls. Usage
 * tracking puts tuples on the static `sendProfileDataQueue`. `DequeueSendProfileData` drains that
 * queue, keeps `dict_hashCode_controlName` up to date and writes each record as JSON through
 * `SetUserConfig`.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using WPF.MDI;
using System.Windows.Controls.Primitives;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// In mini mode, grows the main window so the whole bar fits: 28 per app button, plus the
        /// logo, the title when it is visible, the menu and 120 for the right-hand buttons. The
        /// window is never shrunk, and any exception leaves the width as it was.
        /// </summary>
        private void ChangeMiniModeWindowWidth()
        {
            try
            {     
                if (MiniMode == 1)
                {
                    // If no element with this name is found, the cast gives null, reading its
                    // Visibility throws, and the empty catch leaves the window unchanged.
                    Label I4F_MainWindowTitle = Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;

                    // Example: 5 buttons give 140, plus logo 40, hidden title 0, menu 60 and 120,
                    // for 360 in all; against a 300-wide window that leaves changeWidth = 60.
                    double changeWidth = ((stackPanel_app.Children.Count + stackPanel_app_mc.Children.Count) *28) //left button width
                        + img_logo.ActualWidth
                        + (I4F_MainWindowTitle.Visibility == Visibility.Visible ? I4F_MainWindowTitle.ActualWidth : 0)
                        + PART_Menu.ActualWidth
                        + 120 //right button width
                        - Application.Current.MainWindow.ActualWidth;
                    // Only a positive shortfall is applied, so a window that is already wide
                    // enough keeps its width.
                    if (changeWidth > 0)
                    {
                        Application.Current.MainWindow.Width += changeWidth;
                    }
                }
            }
            catch { }
        }

        #region event
        private void Img_app_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Menu_newPage_Opened(object sender, RoutedEventArgs e)
        {
            // Refreshes the recent-page list each time the new-page menu opens, so the menu shows
            // current entries.
            GetRecent();
        }

        /// <summary>
        /// Remembers each child's selected tab in `dict_MdiChild_SelectedIndex` and then clears the
        /// selection. `RestoreAllWidget` reads these saved indexes back.
        /// </summary>
        private void MinimizeAllWidget()
        {
            try
            {
                // Children without a tab control are skipped, so no index is stored for them.
                foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                {
                    if (mdiChild.PART_TabControl != null)
                    {
                        // The indexer overwrites any earlier entry, so calling this twice keeps
                        // only the latest index. If it runs a second time before a restore, that
                        // latest index is -1.
                        this.dict_MdiChild_SelectedIndex[mdiChild] = mdiChild.PART_TabControl.SelectedIndex;
                        // SelectedIndex -1 leaves no tab selected.
                        mdiChild.PART_TabControl.SelectedIndex = -1; //minimize first widget
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Puts back the tab each child had before `MinimizeAllWidget`. Errors are logged and stop
        /// the loop.
        /// </summary>
        private void RestoreAllWidget()
        {
            try
            {
                foreach (MdiChild mdiChild in PART_MdiContainer.Children)
                {
                    // Children that are minimized keep their cleared selection; only children in
                    // other window states get a tab selected.
                    if (mdiChild.WindowState != WindowState.Minimized)
                    {
                        // A child that was never recorded (for example, one added after the
                        // minimize) gets its first tab, index 0.
                        if (this.dict_MdiChild_SelectedIndex.ContainsKey(mdiChild))
                        {
                            mdiChild.PART_TabControl.SelectedIndex = this.dict_MdiChild_SelectedIndex[mdiChild];
                        }
                        else
                        {
                            mdiChild.PART_TabControl.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }       
        }

        /// <summary>
        /// Enters mini mode from the title bar. Container size handling is switched off first, so
        /// the mode change does not trigger the container's own resize logic.
        /// </summary>
        private void I4F_MainWindowMiniMode_Click(object sender, RoutedEventArgs e)
        {
            // Only applies to multi-widget apps with a container whose window is in the Normal
            // state; in other cases the size handler stays as it is.
            if (bSingleWidgetApp == false && PART_MdiContainer != null && thisWindow.WindowState == WindowState.Normal) //auto event is MainWiindow has bug which will sole width calc (it will auto expand 34 width) 
            {
                PART_MdiContainer.EnableMdiContainerSizeChanged(false);
            }
            // MiniMode must be set before `ChangeMode`, because other code in this class, such as
            // `ChangeMiniModeWindowWidth` and `MainWindow_Deactivated`, reads it to choose the
            // mini behaviour.
            MiniMode = 1;
            CommonLogs.Debug(this, "ChangeMode...3");
            ChangeMode(true);
        }

        /// <summary>
        /// Outside mini mode this handler does nothing. Inside it, it switches back to full mode
        /// and restores the window state saved in `previous_windowState`.
        /// </summary>
        private void I4F_MainWindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (MiniMode == 1)
            {
                if (bSingleWidgetApp == false && PART_MdiContainer != null && thisWindow.WindowState == WindowState.Normal)
                {
                    PART_MdiContainer.EnableMdiContainerSizeChanged(false);
                }
                // Clearing MiniMode before `ChangeMode`, mirroring the mini-mode click, lets the
                // mode change take the full-mode path.
                MiniMode = 0;
                CommonLogs.Debug(this, "ChangeMode...4");
                ChangeMode(true);
                // Marks the routed event as handled, so later handlers for this click that do not
                // ask for handled events are not called.
                e.Handled = true;
                // Restores the state only after the mode change, so the window comes back as
                // Normal or Maximized as it was before mini mode.
                Application.Current.MainWindow.WindowState = previous_windowState;
            }
        }

        /// <summary>
        /// In mini mode, pushes the main window back on top whenever it loses focus.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (MiniMode == 1)
            {
                // Setting Topmost to true when it is already true is not a change, so it is set to
                // false and then back to true to reapply the top position.
                Application.Current.MainWindow.Topmost = false;
                Application.Current.MainWindow.Topmost = true;
            }
        }

        /// <summary>
        /// Deletes from WorkSpace every file that has the same name as a file in Pages. Files that
        /// exist only in WorkSpace are kept.
        /// </summary>
        public void MenuItem_restoreDefaultPage_Click_from_MiniMode(object sender, RoutedEventArgs e)
        {
            try
            {
                // Holds bare file names, not paths, so files in the two folders can be compared by
                // name alone.
                List<string> lstPageFileName = new List<string>();
                // AppRootPath is joined with no separator, so it has to end in one for these paths
                // to resolve.
                string Pages_dir_path = Prop.AppRootPath + "Pages";
                if (Directory.Exists(Pages_dir_path))
                {
                    string[] files = Directory.GetFiles(Pages_dir_path);
                    if (files.Length != 0)
                    {
                        foreach (string file in files)
                        {
                            // Only the top level of each folder is read; subfolders are not
                            // searched.
                            string fileName = new FileInfo(file).Name;
                            lstPageFileName.Add(fileName);
                        }
                    }
                }

                // If Pages is missing or empty, nothing in WorkSpace is touched.
                if (lstPageFileName.Count > 0)
                {
                    string WorkSpace_dir_path = Prop.AppRootPath + "WorkSpace";
                    if (Directory.Exists(WorkSpace_dir_path))
                    {
                        string[] files = Directory.GetFiles(WorkSpace_dir_path);
                        if (files.Length != 0)
                        {
                            foreach (string file in files)
                            {
                                string fileName = new FileInfo(file).Name;
                                // List.Contains compares names exactly, so names that differ only
                                // in letter case are not matched.
                                if (lstPageFileName.Contains(fileName))
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception s)
            {
                CommonLogs.Error(this, s);
                return;
            }
        }


        private void Btn_lockScreen_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Routes a help menu item by the string form of its Tag. Most tags publish a topic with 0
        /// and an empty string on `_quoteService`, and nothing is sent when the service is null.
        /// Unknown tags are ignored.
        /// </summary>
        public void MenuItem_Help_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            if (m != null)
            {
                // Tag is converted with ToString, so every menu item that uses this handler needs
                // a Tag set.
                string tag = m.Tag.ToString();
                switch (tag)
                {
                    case "APIDocument":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowAPIDocument", 0, "");
                            }
                            break;
                        }
                    case "PackLog":
                        {
                            PackLog();
                            break;
                        }
                    case "Help":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowHelpWindow", 0, "");
                            }
                            break;
                        }
                    case "ErrorReport":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowErrorReportWindow", 0, "");
                            }
                            break;
                        }
                    case "OnlineService":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowOnlineService", 0, "");
                            }
                            break;
                        }
                    case "ErrorReportList":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowErrorReportListWindow", 0, "");
                            }
                            // Hides the error-report-list indicator once the list is requested,
                            // even if the service is null and no topic is sent.
                            viewModel.ErrorReportListUpdateVisibility = Visibility.Collapsed;
                            break;
                        }
                    case "School":
                    {
                        if (_quoteService != null)
                        {
                            _quoteService.TopicPublish("App_ShowSchool", 0, "");
                        }
                        break;
                    }
                    case "RemoteDesktop":
                    {
                        if (_quoteService != null)
                        {
                            _quoteService.TopicPublish("App_ShowRemoteDesktop", 0, "");
                        }
                        break;
                    }
                    case "Manual":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowManual", 0, "");
                            }
                            break;
                        }
                    case "WebSite":
                        {
                            if (_quoteService != null)
                            {
                                _quoteService.TopicPublish("App_ShowWebSite", 0, "");
                            }
                            break;
                        }
                    case "CommissionStandards":
                        {
                            // The URL comes from app-wide stored data with an empty default. An
                            // empty or missing value means no process is started.
                            string commissionStandardsUrl = Func.GetAppGlobalPermanentData("CommissionStandardsUrl", "", false);
                            if (!string.IsNullOrEmpty(commissionStandardsUrl))
                            {
                                Process.Start(new ProcessStartInfo(commissionStandardsUrl));
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }
            
        #region pack log
        /// <summary>
        /// Starts one background thread that builds the log package, so the slow copy and zip steps
        /// run off the UI thread. Dialogs are shown through the dispatcher before and after the
        /// work.
        /// </summary>
        private void PackLog()
        {
            // Captured by both dispatcher callbacks: the first stores the progress dialog here,
            // and the last closes it.
            DialogWindow dialog_start = null;
            try
            {
                // A new thread is created for each call; nothing stops two exports from running at
                // once.
                Thread thr = new Thread(
                        () =>
                        {       
                            // BeginInvoke does not wait, so the copying below may start before the
                            // progress dialog appears.
                            Dispatcher.BeginInvoke(new ThreadStart(() =>
                            {
                                try
                                {
                                    DialogWindow win_tip = null;
                                    win_tip = new DialogWindow(false);
                                    // Saved before Show, so the closing callback can find the
                                    // dialog even if Show fails.
                                    dialog_start = win_tip;
                                    win_tip.txtBlock1.Text = Func.GetResource("WidgetsContainer.PackingLog", "导出日志中...").ToString();
                                    win_tip.btn_no.Visibility = Visibility.Hidden;
                                    win_tip.btn_ok.Visibility = Visibility.Hidden;

                                    // With the main window loaded, the dialog is owned by it.
                                    // Otherwise it gets its own taskbar entry so the user can
                                    // still find it.
                                    if (Application.Current.MainWindow.IsLoaded == true)
                                    {
                                        win_tip.Owner = Application.Current.MainWindow;
                                    }
                                    else
                                    {
                                        win_tip.ShowInTaskbar = true;
                                    }
                                    // Topmost is turned off for all windows before this dialog is
                                    // raised, then turned back on after Show, so the dialog can
                                    // appear above them.
                                    Common.SetAllWindowTopmostStatus(false);
                                    win_tip.Topmost = true;
                                    win_tip.Show();
                                    Common.SetAllWindowTopmostStatus(true);
                                }
                                catch (Exception e)
                                {
                                    CommonLogs.Error(this, e);
                                }

                            }));

                            // From here the work runs on the background thread. Each step has its
                            // own try/catch, so one failed source does not stop the others.
                            CommonLogs.Debug(this, "[PackLog] start");

                            //所有应用日志&TCore&AppManager
                            string desktop = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                            // The timestamp, down to seconds, is used in both the folder name and
                            // the zip name, so exports made in different seconds do not collide.
                            string time = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                            #region PackLog
                            // Folder layout under the desktop: system_event_log.evtx,
                            // App\<appName> with an optional WorkSpace subfolder, TCore and
                            // AppManager.
                            string PackLog_folder_path = desktop + "\\" + Func.GetAppGlobalPermanentData("TCSystemName", "") + "_Logs_" + time;
                            // Delete and create each have their own catch, so a failed delete is
                            // logged and creation is still tried.
                            try
                            {
                                if (Directory.Exists(PackLog_folder_path))
                                {
                                    Directory.Delete(PackLog_folder_path);
                                }
                            }
                            catch (Exception s)
                            {
                                CommonLogs.Error(this, s);
                            }
                            try
                            {
                                // CreateDirectory is skipped if the folder still exists, for
                                // example when the delete above failed.
                                if (!Directory.Exists(PackLog_folder_path))
                                {
                                    Directory.CreateDirectory(PackLog_folder_path);
                                }
                            }
                            catch (Exception s)
                            {
                                CommonLogs.Error(this, s);
                            }
                                    
                                    
                            CommonLogs.Debug(this, "[PackLog] system event");

                            #region 系统日志
                            try
                            {
                                //所有系统应用层的事件日志
                                string systemEvent_file_path1 = PackLog_folder_path + "\\system_event_log.evtx";
                                string appPath = Assembly.GetEntryAssembly().Location;
                                FileInfo finfo = new FileInfo(appPath);
                                Process p = new Process();
                                p.StartInfo.UseShellExecute = false;
                                p.StartInfo.CreateNoWindow = true;
                                p.StartInfo.FileName = "wevtutil.exe";
                                // Uses `wevtutil` export-log on the Application channel, with
                                // overwrite on. The XPath keeps levels 1 to 3 (Critical, Error,
                                // Warning) from the last 86400000 ms, which is 24 hours.
                                string g = "epl Application \"" + systemEvent_file_path1 + "\" /ow:true /q:\"*[System[(Level=1 or Level=2 or Level=3) and TimeCreated[timediff(@SystemTime) <= 86400000]]]\"";
                                p.StartInfo.Arguments = g;
                                p.Start();
                                // Waits for `wevtutil` to finish, so the .evtx file is complete
                                // before the folder is zipped.
                                p.WaitForExit();
                                p.Close();

                            }
                            catch (Exception s)
                            {
                                CommonLogs.Error(this, s);
                            }
                            #endregion

                            try
                            {
                                CommonLogs.Debug(this, "[PackLog] all app logs");
                                // Each subfolder of AppFiles is treated as one app. Its
                                // Release\Logs and Release\WorkSpace files are copied under
                                // App\<folder name>.
                                DirectoryInfo AppManagerFileDir = new DirectoryInfo(Prop.AppManagerPath + "AppFiles");
                                DirectoryInfo[] arrDir = AppManagerFileDir.GetDirectories();
                                foreach (DirectoryInfo dir in arrDir)
                                {
                                    string appName = dir.Name;
                                    // Only files directly in Logs are copied; nested folders are
                                    // not.
                                    string appNameLogPath = dir.FullName + "\\Release\\Logs";
                                    if (Directory.Exists(appNameLogPath))
                                    {
                                        string[] fileList = Directory.GetFiles(appNameLogPath);
                                        if (fileList.Length != 0)
                                        {
                                            //copy directory
                                            string dic_copy_to_path = PackLog_folder_path + "\\App\\" + appName;
                                            // The target folder is created only when there is at
                                            // least one file, so apps with no logs add no empty
                                            // folders.
                                            if (!Directory.Exists(dic_copy_to_path))
                                            {
                                                Directory.CreateDirectory(dic_copy_to_path);
                                            }

                                            foreach (string srcPath in fileList)
                                            {
                                                // The size in the debug line is in whole KB, rounded
                                                // down by integer division, so a 1500-byte file
                                                // shows as 1 KB.
                                                FileInfo fi = new FileInfo(srcPath);
                                                CommonLogs.Debug(this, "[PackLog] FullName=" + fi.FullName + " Length=" + (fi.Length / 1024) + " KB");
                                                string destFile = dic_copy_to_path + "\\" + fi.Name;
                                                // A new 1 MB buffer is allocated for each file
                                                // copied.
                                                byte[] buffer = new byte[1024 * 1024]; // 1MB
                                                // FileShare.ReadWrite on the source allows logs that
                                                // another process still has open for writing to be
                                                // read. FileMode.Create overwrites an existing
                                                // target.
                                                using (FileStream fileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                                using (BufferedStream sourceStream = new BufferedStream(fileStream))
                                                using (FileStream fileStreamDest = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                                using (BufferedStream destinationStream = new BufferedStream(fileStreamDest))
                                                {
                                                    int n;
                                                    while ((n = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                                                    {
                                                        destinationStream.Write(buffer, 0, n);
                                                    }
                                                    // Flush before the using blocks close, so all
                                                    // buffered bytes reach the copy.
                                                    destinationStream.Flush();
                                                }
                                                // Timestamps are set after the streams are closed,
                                                // because writing the copy would otherwise leave the
                                                // copy time on it.
                                                File.SetLastWriteTime(destFile, fi.LastWriteTime);
                                                File.SetCreationTime(destFile, fi.CreationTime);
                                            }
                                        }
                                    }

                                    // Checked even when Logs is missing, so an app with only
                                    // WorkSpace files still gets exported.
                                    string appNameWorkSpacePath = dir.FullName + "\\Release\\WorkSpace";
                                    if (Directory.Exists(appNameWorkSpacePath))
                                    {
                                        string[] fileList = Directory.GetFiles(appNameWorkSpacePath);
                                        if (fileList.Length != 0)
                                        {
                                            //copy directory
                                            string dic_copy_to_path = PackLog_folder_path + "\\App\\" + appName + "\\WorkSpace";
                                            // Nested under the app's log folder; created on its
                                            // own here because the Logs branch may not have run.
                                            if (!Directory.Exists(dic_copy_to_path))
                                            {
                                                Directory.CreateDirectory(dic_copy_to_path);
                                            }

                                            // Uses the same buffered copy and timestamp handling
                                            // as the Logs branch above.
                                            foreach (string srcPath in fileList)
                                            {
                                                FileInfo fi = new FileInfo(srcPath);
                                                CommonLogs.Debug(this, "[PackLog] FullName=" + fi.FullName + " Length=" + (fi.Length / 1024) + " KB");
                                                string destFile = dic_copy_to_path + "\\" + fi.Name;
                                                byte[] buffer = new byte[1024 * 1024]; // 1MB
                                                using (FileStream fileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                                using (BufferedStream sourceStream = new BufferedStream(fileStream))
                                                using (FileStream fileStreamDest = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                                using (BufferedStream destinationStream = new BufferedStream(fileStreamDest))
                                                {
                                                    int n;
                                                    while ((n = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                                                    {
                                                        destinationStream.Write(buffer, 0, n);
                                                    }
                                                    destinationStream.Flush();
                                                }
                                                File.SetLastWriteTime(destFile, fi.LastWriteTime);
                                                File.SetCreationTime(destFile, fi.CreationTime);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception s)
                            {
                                CommonLogs.Error(this, s);
                            }

                            try
                            {
                                CommonLogs.Debug(this, "[PackLog] TCore logs");
                                // TCore logs are read from a path relative to AppManagerPath, not
                                // from the app root, and only from the top level.
                                string TCoreLogPath = Prop.AppManagerPath + "TCoreRelease\\Logs";
                                if (Directory.Exists(TCoreLogPath))
                                {
                                    string[] fileList = Directory.GetFiles(TCoreLogPath);
                                    if (fileList.Length != 0)
                                    {
                                        //copy directory
                                        string dic_copy_to_path = PackLog_folder_path + "\\TCore";
                                        if (!Directory.Exists(dic_copy_to_path))
                                        {
                                            Directory.CreateDirectory(dic_copy_to_path);
                                        }

                                        foreach (string srcPath in fileList)
                                        {
                                            FileInfo fi = new FileInfo(srcPath);
                                            CommonLogs.Debug(this, "[PackLog] FullName=" + fi.FullName + " Length=" + (fi.Length / 1024) + " KB");
                                            string destFile = dic_copy_to_path + "\\" + fi.Name;
                                            byte[] buffer = new byte[1024 * 1024]; // 1MB
                                            using (FileStream fileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                            using (BufferedStream sourceStream = new BufferedStream(fileStream))
                                            using (FileStream fileStreamDest = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                            using (BufferedStream destinationStream = new BufferedStream(fileStreamDest))
                                            {
                                                int n;
                                                while ((n = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                                                {
                                                    destinationStream.Write(buffer, 0, n);
                                                }
                                                destinationStream.Flush();
                                            }
                                            File.SetLastWriteTime(destFile, fi.LastWriteTime);
                                            File.SetCreationTime(destFile, fi.CreationTime);
                                        }
                                    }
                                }
                            }
                            catch (Exception s)
                            {
                                CommonLogs.Error(this, s);
                            }

                            try
                            {
                                CommonLogs.Debug(this, "[PackLog] AppManager logs");
                                // AppManager's own Logs folder is copied to the AppManager target
                                // folder in the same way.
                                string AppManagerLogPath = Prop.AppManagerPath + "Logs";
                                if (Directory.Exists(AppManagerLogPath))
                                {
                                    string[] fileList = Directory.GetFiles(AppManagerLogPath);
                                    if (fileList.Length != 0)
                                    {
                                        //copy directory
                                        string dic_copy_to_path = PackLog_folder_path + "\\AppManager";
                                        if (!Directory.Exists(dic_copy_to_path))
                                        {
                                            Directory.CreateDirectory(dic_copy_to_path);
                                        }

                                        foreach (string srcPath in fileList)
                                        {
                                            FileInfo fi = new FileInfo(srcPath);
                                            CommonLogs.Debug(this, "[PackLog] FullName=" + fi.FullName + " Length=" + (fi.Length / 1024) + " KB");
                                            string destFile = dic_copy_to_path + "\\" + fi.Name;
                                            byte[] buffer = new byte[1024 * 1024]; // 1MB
                                            using (FileStream fileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                            using (BufferedStream sourceStream = new BufferedStream(fileStream))
                                            using (FileStream fileStreamDest = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                            using (BufferedStream destinationStream = new BufferedStream(fileStreamDest))
                                            {
                                                int n;
                                                while ((n = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                                                {
                                                    destinationStream.Write(buffer, 0, n);
                                                }
                                                destinationStream.Flush();
                                            }
                                            File.SetLastWriteTime(destFile, fi.LastWriteTime);
                                            File.SetCreationTime(destFile, fi.CreationTime);
                                        }
                                    }
                                }
                            }
                            catch (Exception s)
                            {
                                CommonLogs.Error(this, s);
                            }
                            #endregion

                            // Built from the same three parts as the folder name, plus .zip. It is
                            // used below to select the file in Explorer.
                            string pack_file_name = Func.GetAppGlobalPermanentData("TCSystemName", "") + "_Logs_" + time + ".zip";
                            CommonLogs.Debug(this, "[PackLog] pack_file_name=" + pack_file_name);

                            // Zips the folder to the desktop under the same base name. The result
                            // decides which message is shown.
                            bool ret = Common.PackFiles(PackLog_folder_path, desktop, Func.GetAppGlobalPermanentData("TCSystemName", "") + "_Logs_" + time);
                            // The working folder is deleted whatever the result, so only the zip
                            // is left on the desktop.
                            Common.DeleteDirectory(PackLog_folder_path);
                            CommonLogs.Debug(this, "[PackLog] PackFiles ret=" + ret.ToString());

                            // ContextIdle is a lower priority than the earlier default-priority
                            // call, and that call was queued first, so the progress dialog is
                            // handled before this one.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    // Skipped if the progress dialog was never created or is no
                                    // longer loaded.
                                    if (dialog_start != null && dialog_start.IsLoaded)
                                    {
                                        dialog_start.Close();
                                    }

                                    TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);

                                    // On success, the message adds the full zip path, built again
                                    // from its parts rather than from `pack_file_name`.
                                    if (ret == true)
                                    {
                                        win.txtBlock1.Text = Func.GetResource("WidgetsContainer.PackLogSuccess", "导出日志成功").ToString() + System.Environment.NewLine + desktop + "\\" + Func.GetAppGlobalPermanentData("TCSystemName", "") + "_Logs_" + time + ".zip" ;
                                    }
                                    else
                                    {
                                        win.txtBlock1.Text = Func.GetResource("WidgetsContainer.PackLogFailed", "导出日志失败").ToString();
                                    }
                                    win.btn_no.Visibility = Visibility.Hidden;
                                    if (Application.Current.MainWindow.IsLoaded == true)
                                    {
                                        win.Owner = Application.Current.MainWindow;
                                    }
                                    else
                                    {
                                        win.ShowInTaskbar = true;
                                    }

                                    // As with the progress dialog, Topmost is turned off for all
                                    // windows around this dialog. ShowDialog blocks until the user
                                    // closes it, and only then is Topmost turned back on.
                                    Common.SetAllWindowTopmostStatus(false);

                                    win.ShowDialog();

                                    Common.SetAllWindowTopmostStatus(true);


                                    //open
                                    if (ret == true)
                                    {
                                        // Explorer's "/select," option opens the desktop folder
                                        // with the new zip highlighted. This runs only after a
                                        // successful pack.
                                        string param = "/select, \"" + desktop + "\\" + pack_file_name + "\"";
                                        Process.Start("explorer.exe", param);
                                    }

                                }
                                catch (Exception e)
                                {
                                    CommonLogs.Error(this, e);
                                }

                            }));

                            CommonLogs.Debug(this, "[PackLog] end");
                        });
                thr.Start();
            }
            catch (Exception e)
            {
                CommonLogs.Error(this, e);
            }
        }
        #endregion


        /// <summary>
        /// Handles framework messages. Only the "M2_WidgetStatistics" group is acted on: the
        /// message text becomes a usage action for the sending widget.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            //特殊widget统计
            if(Group.ToString() == "M2_WidgetStatistics")
            {
                // A widget is identified by the hash code of its element. This must match the key
                // stored in `dict_hashCode_controlName` when the widget was registered.
                int hashCode = (sender as FrameworkElement).GetHashCode();
                string action = MsgData.ToString();
                String controlName;
                // Messages from widgets that are not registered are dropped without sending
                // anything.
                if(dict_hashCode_controlName.TryGetValue(hashCode, out controlName))
                {
                    SendProfileData(-1, controlName, hashCode, action);
                }
            }
        }

        #region scan plugin (assembly version)
        /// <summary>
        /// Logs the path and file version of each .dll and .exe in the root, Modules and Widgets
        /// folders. It runs on a background thread so startup is not held up.
        /// </summary>
        private void ScanDlls()
        {
            new Thread(() =>
            {
                try
                {
                    //search all dlls
                    List<string> dirs = new List<string>();
                    // Only these three folders are searched, each at the top level only. Folders
                    // that do not exist are skipped.
                    dirs.Add(Prop.AppRootPath);
                    dirs.Add(Prop.AppRootPath + "Modules");
                    dirs.Add(Prop.AppRootPath + "Widgets");
                    foreach (string dir in dirs)
                    {
                        if (Directory.Exists(dir))
                        {
                            // The name is lowered before the suffix test, so DLL and Dll match as
                            // well.
                            var files = Directory.GetFiles(dir, "*.*").Where(file => file.ToLower().EndsWith("dll") || file.ToLower().EndsWith("exe")).ToList();
                            foreach (var file in files)
                            {
                                FileInfo fi = new FileInfo(file);
                                FileVersionInfo ver = FileVersionInfo.GetVersionInfo(file);
                                CommonLogs.Debug(this, "[ScanDlls] " + fi.FullName + " v" + ver.FileVersion);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    CommonLogs.Error(this, e);
                }
            }).Start();
        }
        #endregion

        #region UpdateProfile
        
        /// <summary>
        /// Takes a (status, widget hash) pair and looks up the widget's control name before
        /// queueing.
        /// </summary>
        private void OnSendProfileData(Object obj)
        {
            // Any other object type is ignored.
            Tuple<int, int> t = obj as Tuple<int, int>;
            if (t != null)
            {
                string controlName = "";
                // An unregistered hash leaves the name empty. `DequeueSendProfileData` stops
                // draining when it reaches an entry with an empty name.
                if (dict_hashCode_controlName.ContainsKey(t.Item2))
                {
                    controlName = dict_hashCode_controlName[t.Item2];
                }
                SendProfileData(t.Item1, controlName, t.Item2);
            }
        }

        /// <summary>
        /// Queues one usage record and wakes the sender. Status 1 marks enter, 0 marks leave and -1
        /// marks an action only. This method is static, so records from every instance share one
        /// queue and one worker.
        /// </summary>
        private static void SendProfileData(int status, string controlName, int widgetHashCode, string action = "")
        {
            try
            {    
                // The tuple holds status, control name, widget hash and a comma-separated action
                // list, in the order `DequeueSendProfileData` reads them.
                Tuple<int, string, int, string> t = Tuple.Create(status, controlName, widgetHashCode, action);
                sendProfileDataQueue.Enqueue(t);

                //WorkerThread
                if (worker_SendProfileData == null)
                {
                    // The worker is created and started on the first record. Later records call
                    // Resume on the existing worker instead.
                    worker_SendProfileData = new Worker_SendProfileData();
                    worker_SendProfileData.Start();
                }
                else
                {
                    worker_SendProfileData.Resume();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Takes a (widget hash, action) pair and queues an action-only record (status -1) for
        /// registered widgets. Unknown hashes are dropped.
        /// </summary>
        private void OnSendStatisticsData(Object obj)
        {
            Tuple<int, string> t = obj as Tuple<int, string>;
            if (t != null)
            {
                int widgetHashCode = t.Item1;
                string action = t.Item2;
                string controlName;
                if (dict_hashCode_controlName.TryGetValue(widgetHashCode, out controlName))
                {
                    SendProfileData(-1, controlName, widgetHashCode, action);
                }
            }
        }

        /// <summary>
        /// Drains the shared queue until it is empty. For each entry it updates the widget
        /// registry, builds a JSON record and stores it with `SetUserConfig`. Any exception ends
        /// the drain without notice.
        /// </summary>
        public static void DequeueSendProfileData()
        {
            try
            {
                // Records queued during the drain, including the leave records added below, are
                // handled in this same loop.
                while (true)
                {
                    Tuple<int, string, int, string> t = null;
                    // TryDequeue returning false means the queue is empty, which ends the drain.
                    if (sendProfileDataQueue.TryDequeue(out t) != true)
                    {
                        break;
                    }

                    int status = t.Item1;
                    string controlName = t.Item2;
                    int widgetHashCode = t.Item3;
                    string action = t.Item4;

                    // An empty name returns at once. Entries behind it stay in the queue until the
                    // next drain.
                    if (String.IsNullOrEmpty(controlName))
                    {
                        return;
                    }

                    // The container's own record with status 0 queues a leave record for every
                    // registered widget. The container's own record is then still sent.
                    if (controlName == "WidgetsContainerControl")
                    {
                        if (status == 0)
                        {
                            //kill all widget
                            foreach (int hashCode in dict_hashCode_controlName.Keys.ToList().Cast<int>())
                            {
                                // The keys are copied with ToList first, so the later removals
                                // made for these leave records work on the dictionary and not on
                                // this loop.
                                SendProfileData(0, dict_hashCode_controlName[hashCode], hashCode, action);
                            }
                        }
                    }
                    else
                    {
                        // For widgets, status 1 registers the name under its hash, 0 removes it,
                        // and -1 leaves the registry unchanged.
                        if (status == 1)
                        {
                            dict_hashCode_controlName[widgetHashCode] = controlName;
                        }
                        else if (status == 0)
                        {
                            dict_hashCode_controlName.Remove(widgetHashCode);
                        }
                    }
                    //try add startup param key
                    String startUpParam;
                    // Any start-up parameter is added to the name only for this record. The
                    // registry keeps the name without it.
                    if (dict_hashCode_startUpParam.TryGetValue(widgetHashCode, out startUpParam))
                    {
                        if (!String.IsNullOrEmpty(startUpParam))
                        {
                            controlName += startUpParam;
                        }
                    }

                    JObject profileObj = new JObject();
                    int app_sessionid = thisWindow.GetHashCode();
                    // Example: a window hash of 1234 and a widget hash of 5678 give
                    // "M2_1234_5678". The same widget therefore gets the same session id in its
                    // enter, action and leave records.
                    profileObj["session_id"] = "M2_" + app_sessionid.ToString() + "_" + widgetHashCode.ToString();
                    profileObj["page_id"] = controlName;
                    profileObj["p_id"] = CurrentProcessId;
                    // Status 0 is written as "leave" and 1 as "enter". Status -1 and any other
                    // value give an empty item_id.
                    switch (status)
                    {
                        case 0:
                            profileObj["item_id"] = "leave";
                            break;
                        case 1:
                            profileObj["item_id"] = "enter";
                            break;
                        case -1:
                            profileObj["item_id"] = "";
                            break;
                        default:
                            profileObj["item_id"] = "";
                            break;
                    }
                    // An action string such as "open,close" becomes the array ["open","close"].
                    // With no action, the field is left out.
                    if (!String.IsNullOrEmpty(action))
                    {
                        String[] items = action.Split(new char[] { ',' });
                        JArray jarr = new JArray();
                        foreach(String item in items)
                        {
                            jarr.Add(item);
                        }
                        profileObj["action"] = jarr;
                    }
                    // Formatting.None writes the JSON on a single line.
                    String profileValue = profileObj.ToString(Formatting.None);

                    CommonLogs.Debug((string)null, "[SendProfileData] " + ProfileKey + " 5 " + profileValue);
                    // Each record is written under the same `ProfileKey` with the argument 5. Each
                    // call passes the next record in the order it was queued.
                    _quoteService.SetUserConfig(ProfileKey, 5, profileValue);

                }
                
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        /// <summary>
        /// Closes the popup on any mouse-up inside it, such as after a click on one of its items.
        /// </summary>
        private void popup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as Popup).IsOpen = false;
        }
    }
}
