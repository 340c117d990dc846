/*
 * Backs the settings panel: each option row and its checkbox write a flag into the app's common
 * properties or the global UserSetting.ini, and a click anywhere on a row toggles its checkbox and
 * runs that checkbox's own click handler. The largest flow relocates the history cache folder.
 * Grid_cachePath_MouseLeftButtonUp checks that the new folder is writable and has enough room,
 * then MoveDBFiles stops TickDownloader and CopyFolderContents copies or moves the files on a
 * background thread while a non-modal progress dialog polls a shared counter. When the copy
 * finishes, the cache path is switched and StartTickDownloader relaunches the executable that
 * KillTickDownloader recorded. ChangeUserPassword picks between the shared password routine and a
 * local change-password dialog, depending on the login mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Threading;
using System.Windows.Ink;
using TCoreAPI;
using System.Net.NetworkInformation;
using System.Data;
using I4Framework;
using CefSharp;
using CefSharp.Wpf;
using Xceed.Wpf.Toolkit.Primitives;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
    public partial class Setting : UserControl
    {
        private void checkBox_noScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Comparing with true makes an indeterminate (null) state count as unchecked, so
                // it stores "0".
                if (checkBox_noScreenSaver.IsChecked == true)
                {
                    Func.SetAppCommonProperty("NoScreenSaver", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("NoScreenSaver", "0");
                }

                // Runs only after the property has been written, so the call sees the flag just
                // stored.
                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The row toggles the checkbox itself, because setting IsChecked from code does not raise
        /// Click, and then calls the click handler by hand. Passing null is fine because the
        /// handler reads only the checkbox.
        /// </summary>
        private void grid_noScreenSaver_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A null IsChecked falls into the else branch and becomes true.
                if (checkBox_noScreenSaver.IsChecked == true)
                {
                    checkBox_noScreenSaver.IsChecked = false;
                }
                else
                {
                    checkBox_noScreenSaver.IsChecked = true;
                }

                checkBox_noScreenSaver_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern as the screen saver option, under the NoSuspend key, and both end in
        /// SetNoSystemSuspend.
        /// </summary>
        private void checkBox_noSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_noSuspend.IsChecked == true)
                {
                    Func.SetAppCommonProperty("NoSuspend", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("NoSuspend", "0");
                }

                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_noSuspend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_noSuspend.IsChecked == true)
                {
                    checkBox_noSuspend.IsChecked = false;
                }
                else
                {
                    checkBox_noSuspend.IsChecked = true;
                }

                checkBox_noSuspend_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts the seconds shown in the spinner into milliseconds for
        /// MainContent.SystemTrayMessageTimeout and stores that millisecond value, not the seconds.
        /// </summary>
        private void intUpDown_messageDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // If the spinner is empty, the cast of a null Value throws; the catch logs it and
                // the timeout stays unchanged.
                int x = (int)intUpDown_messageDuration.Value;

                // Clamps to at least one second: 0 or -3 become 1, giving 1000 ms, while 5 gives
                // 5000 ms.
                if (x < 1)
                {
                    x = 1;
                }

                MainContent.SystemTrayMessageTimeout = x * 1000;
                Func.SetAppCommonProperty("SystemTrayMessageTimeout", MainContent.SystemTrayMessageTimeout.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Row wrapper for checkBox2, with the same toggle-then-click pattern as the other rows.
        /// </summary>
        private void grid_updateBeta_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox2.IsChecked == true)
                {
                    checkBox2.IsChecked = false;
                }
                else
                {
                    checkBox2.IsChecked = true;
                }

                checkBox2_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_systemUpdateNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox21.IsChecked == true)
                {
                    checkBox21.IsChecked = false;
                }
                else
                {
                    checkBox21.IsChecked = true;
                }

                checkBox21_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_appUpdateNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox11.IsChecked == true)
                {
                    checkBox11.IsChecked = false;
                }
                else
                {
                    checkBox11.IsChecked = true;
                }

                checkBox11_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Grid_rememberID_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_saveid.IsChecked == true)
                {
                    checkBox_saveid.IsChecked = false;
                }
                else
                {
                    checkBox_saveid.IsChecked = true;
                }

                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        private void grid_rememberPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_savepwd.IsChecked == true)
                {
                    checkBox_savepwd.IsChecked = false;
                }
                else
                {
                    checkBox_savepwd.IsChecked = true;
                }

                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This row has no checkbox to flip. It inverts the in-memory ForceLogin flag and lets the
        /// click handler persist the new value.
        /// </summary>
        private void Grid_forceLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Common.loginData.ForceLogin = !Common.loginData.ForceLogin;
                
                checkBox_forceLogin_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes "1" or "0" under ForceLogin in the AppManager section of the global
        /// UserSetting.ini (the one LoginData reads), as UTF-8. Errors are swallowed without logging.
        /// </summary>
        private void checkBox_forceLogin_Click(object sender, RoutedEventArgs e)
        {
            // Any failure, including a missing global root path, leaves the ini untouched and is
            // not logged.
            try
            {
                string m_iniPath = Prop.AppGlobalRootPath + "UserSetting.ini";

                if (Common.loginData.ForceLogin)
                {
                    Util.WriteString("AppManager", "ForceLogin", "1", m_iniPath, "utf-8");
                }
                else
                {
                    Util.WriteString("AppManager", "ForceLogin", "0", m_iniPath, "utf-8");
                }
            }
            catch (Exception)
            {
            }
        }

        private void grid_autoRunMC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_autoRunMC.IsChecked == true)
                {
                    checkBox_autoRunMC.IsChecked = false;
                }
                else
                {
                    checkBox_autoRunMC.IsChecked = true;
                }
                CheckBox_autoRunMC_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_autoLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_autologin.IsChecked == true)
                {
                    checkBox_autologin.IsChecked = false;
                }
                else
                {
                    checkBox_autologin.IsChecked = true;
                }

                checkBox_autologin_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The three clear rows just forward to their button handlers, with no toggle and no
        /// try/catch of their own.
        /// </summary>
        private void grid_clearMC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearMC_Click(null, null);
        }

        private void grid_clearUserData_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearUserData_Click(null, null);
        }

        private void grid_clearData_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearData_Click(null, null);
        }

        private void Grid_autoTimeRevise_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (checkBox_autoTimeRevise.IsChecked == true)
            {
                checkBox_autoTimeRevise.IsChecked = false;
            }
            else
            {
                checkBox_autoTimeRevise.IsChecked = true;
            }

            CheckBox_autoTimeRevise_Click(null, null);
        }

        /// <summary>
        /// Chooses a new history cache folder, then runs a chain of gates in order: same folder,
        /// write probe, whole-cache size against free space, and a 30 GB free-space warning. Only a
        /// confirmed dialog leads to MoveDBFiles.
        /// </summary>
        private void Grid_cachePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (System.Windows.Forms.FolderBrowserDialog f = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The current path is preselected only if it still exists, so the browser
                    // never opens on a missing folder.
                    if (MainContent.History_DataPath != null && Directory.Exists(MainContent.History_DataPath))
                    {
                        f.SelectedPath = MainContent.History_DataPath;
                    }

                    System.Windows.Forms.DialogResult f_result = f.ShowDialog();

                    if (f_result == System.Windows.Forms.DialogResult.OK || f_result == System.Windows.Forms.DialogResult.Yes)
                    {
                        string destinationPath = f.SelectedPath;

                        // If History_DataPath is null, this constructor throws and the outer catch
                        // logs it, so no move happens.
                        DirectoryInfo d1 = new DirectoryInfo(MainContent.History_DataPath);
                        DirectoryInfo d2 = new DirectoryInfo(destinationPath);

                        // Comparing full names also catches relative spellings of the same folder;
                        // picking the current folder does nothing.
                        if (d1.FullName == d2.FullName)
                        {
                            return;
                        }

                        bool flag = false;

                        try
                        {
                            // Write probe: a uniquely named empty file is created and deleted
                            // again. Any exception leaves flag false, so a read-only or denied
                            // folder fails here.
                            string file_name = Guid.NewGuid().ToString();
                            string file_full_path = destinationPath + @"\tcore_test_file_" + file_name + ".txt";

                            StreamWriter sw = new StreamWriter(file_full_path);
                            string line = "";
                            sw.WriteLine(line);
                            sw.Close();

                            if (File.Exists(file_full_path))
                            {
                                flag = true;

                                File.Delete(file_full_path);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (!flag)
                        {
                            // Each dialog below uses the same placement logic. It is owned by this
                            // control's window when that window is loaded, centred on screen when
                            // MainWindowPostfix is "4", and centred and shown in the taskbar if
                            // the lookup throws, so it stays reachable.
                            DialogWindow p_dialog = new DialogWindow(80, true);

                            try
                            {
                                Window w_this = Window.GetWindow(this);

                                if (w_this.IsLoaded == true)
                                {
                                    p_dialog.Owner = w_this;
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                p_dialog.ShowInTaskbar = true;
                            }

                            p_dialog.ShowDialog();
                        }
                        else
                        {
                            if (Directory.Exists(destinationPath))
                            {
                                long db_size = 0;

                                if (Directory.Exists(MainContent.History_DataPath))
                                {
                                    // The whole current cache tree is measured, even when the move
                                    // stays on one drive.
                                    db_size = DirSize(new DirectoryInfo(MainContent.History_DataPath));
                                }

                                // Only the first character is taken as the drive letter, so
                                // "D:\Cache" gives "D:\". A UNC path such as "\\srv\x" gives
                                // "\:\", which matches no drive.
                                string drive = destinationPath.Substring(0, 1) + ":\\";
                                // -1 comes back when no ready drive has exactly this name. Since
                                // db_size is never negative, the next test then always shows the
                                // size dialog and stops.
                                long free_space = GetTotalFreeSpace(drive);

                                Trace.WriteLine("db_size=" + db_size);
                                Trace.WriteLine("drive=" + drive);
                                Trace.WriteLine("free_space=" + free_space);

                                // The cache must fit completely in the target drive's free space
                                // before anything else is asked.
                                if (db_size > free_space)
                                {
                                    DialogWindow p_dialog = new DialogWindow(81, true);

                                    try
                                    {
                                        Window w_this = Window.GetWindow(this);

                                        if (w_this.IsLoaded == true)
                                        {
                                            p_dialog.Owner = w_this;
                                        }

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                        p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        p_dialog.ShowInTaskbar = true;
                                    }

                                    p_dialog.ShowDialog();
                                    return;
                                }

                                // 安全檢查
                                int safety_value = 30; // 30 GB

                                // Integer division truncates to whole GB: 29.9 GB free gives 29,
                                // which is below 30, so the warning with [SIZE] set to 30 is
                                // shown. Exactly 30 GB passes and gets the plain confirmation
                                // dialog instead.
                                if (free_space / 1024 / 1024 / 1024 < safety_value)
                                {
                                    DialogWindow p_dialog = new DialogWindow(82, true);

                                    try
                                    {
                                        p_dialog.text3.Text = p_dialog.text3.Text.Replace("[SIZE]", safety_value.ToString());

                                        Window w_this = Window.GetWindow(this);

                                        if (w_this.IsLoaded == true)
                                        {
                                            p_dialog.Owner = w_this;
                                        }

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                        p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        p_dialog.ShowInTaskbar = true;
                                    }

                                    p_dialog.ShowDialog();

                                    // The move starts only on an explicit true result; cancelling
                                    // or closing the dialog leaves the cache where it is.
                                    if (p_dialog.DialogResult.HasValue)
                                    {
                                        if (p_dialog.DialogResult.Value)
                                        {
                                            // 繼續執行
                                            MoveDBFiles(destinationPath);
                                        }
                                    }
                                }
                                else
                                {
                                    DialogWindow p_dialog = new DialogWindow(79, true);

                                    try
                                    {
                                        Window w_this = Window.GetWindow(this);

                                        if (w_this.IsLoaded == true)
                                        {
                                            p_dialog.Owner = w_this;
                                        }

                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                        p_dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        p_dialog.ShowInTaskbar = true;
                                    }

                                    p_dialog.ShowDialog();

                                    if (p_dialog.DialogResult.HasValue)
                                    {
                                        if (p_dialog.DialogResult.Value)
                                        {
                                            // 繼續執行
                                            MoveDBFiles(destinationPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Announces the cache change on the HISTORYCACHE_STATUS topic with lParam 0. It then stops
        /// TickDownloader, so no files are held open during the copy and its executable path is
        /// recorded for the restart.
        /// </summary>
        private void MoveDBFiles(string path)
        {
            try
            {
                object obj_null = "";

                MainContent.memberAPI.TopicPublish("HISTORYCACHE_STATUS", 0, "", ref obj_null);

                Func.SystemLogger(Define.LogStatus.訊息, this, "[MoveDBFiles] TopicPublish strTopic=HISTORYCACHE_STATUS lParam=0");

                KillTickDownloader();

                // Drive letters are compared case-insensitively: "c:\old" and "C:\new" both give
                // "C", so mode 2 is used. A different letter gives mode 1.
                string str1 = MainContent.History_DataPath.Substring(0, 1).ToUpper();
                string str2 = path.Substring(0, 1).ToUpper();

                if (str1 == str2)
                {
                    // Any failure before the copy thread starts is logged, and the cache path
                    // stays unchanged.
                    CopyFolderContents(MainContent.History_DataPath, path, 2);
                }
                else
                {
                    CopyFolderContents(MainContent.History_DataPath, path, 1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 複製資料夾內容
        /// </summary>
        private bool CopyFolderContents(string sourceFolder, string destinationFolder, int mode)
        {
            // The return value only says whether setup and thread start succeeded; the copy itself
            // finishes later on the background thread.
            bool flag = true;

            try
            {
                Func.SystemLogger(Define.LogStatus.訊息, this, "[CopyFolderContents] sourceFolder=" + sourceFolder + " destinationFolder=" + destinationFolder + " mode=" + mode);

                int copy_count = 0;
                int copy_total = 0;
                bool move_done = false;

                // A missing source leaves copy_total at 0, so no progress dialog is shown, but the
                // thread still runs and can switch the path.
                if (Directory.Exists(sourceFolder))
                {
                    // The file count is the progress total; folders are not counted.
                    copy_total = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories).Length;

                    // create directory
                    var folders = Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories);
                    foreach (string folder in folders)
                    {
                        // The folder tree is recreated before any file is copied, including empty
                        // folders.
                        Directory.CreateDirectory(folder.Replace(sourceFolder, destinationFolder));
                    }
                }

                // This field is shared by the timer (UI thread) and the copy thread, and is reset
                // at the start of each run so an earlier cancel does not carry over.
                flag_abort_db_move = false;

                if (copy_total > 0)
                {
                    // The dialog is shown non-modally with Show, so this method returns while the
                    // copy runs and the timer drives the window.
                    DialogWindow win = new DialogWindow(83, true, "", mode.ToString(), true);

                    try
                    {
                        Window w_this = Window.GetWindow(this);

                        if (w_this.IsLoaded == true)
                        {
                            win.Owner = w_this;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                    }

                    // copy_count is a captured local that the mover advances through ref, so the
                    // timer reads the copy thread's live count without other shared state.
                    win.dialogData.ProgressTotal = copy_total;
                    win.dialogData.ProgressValue = 0;
                    win.text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());

                    copy_count = 0;

                    DispatcherTimer progressTimer = new DispatcherTimer();
                    // Polls every 100 ms on the UI thread, because the copy thread does not touch
                    // the dialog directly.
                    progressTimer.Interval = TimeSpan.FromSeconds(0.1);
                    progressTimer.IsEnabled = true;
                    progressTimer.Tick += new EventHandler(
                    delegate (Object o, EventArgs f)
                    {
                        // A cancel from the dialog or the mover's overload flag sets
                        // flag_abort_db_move. The copy thread reads it after copying, which keeps
                        // the source and the old path.
                        if (win.m_cancel_move_file || DirFileMover.is_overload)
                        {
                            flag_abort_db_move = true;
                            grid_cachePath.IsEnabled = true;
                            progressTimer.Stop();
                            win.Close();
                            return;
                        }

                        // The progress bar is updated before the completion check, so the final
                        // tick still shows the last count.
                        win.dialogData.ProgressValue = copy_count;

                        // move_done is set by the copy thread even after an exception, so the
                        // dialog always closes and the grid is re-enabled.
                        if (move_done)
                        {
                            grid_cachePath.IsEnabled = true;
                            progressTimer.Stop();
                            win.Close();
                            return;
                        }

                        if (win.text2 != null)
                        {
                            win.text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());
                        }
                        else
                        {
                            win.DialogResult = true;
                            progressTimer.Stop();
                            win.Close();
                        }
                    });

                    progressTimer.Start();
                    win.Show();

                    // The cache path row stays disabled while a move is shown, so a second move
                    // cannot start; each of the timer's close paths that re-enables it depends on
                    // the timer running.
                    grid_cachePath.IsEnabled = false;
                }

                // The copy runs on a plain thread so the UI keeps pumping the timer and the
                // dialog.
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                        DirFileMover dm = new DirFileMover();
                        // The mover receives copy_count by reference and increments it as files
                        // are copied, which feeds the progress text "[COUNT]/[TOTAL]".
                        dm.CopyFolterContents(sourceFolder, destinationFolder, ref copy_count);

                        // Mode 2 means source and destination share a drive letter, so the run is
                        // a move: the source contents are deleted after copying unless the
                        // progress dialog set flag_abort_db_move or the copy stopped on a full
                        // disk. Mode 1 leaves the source in place. An aborted copy keeps the
                        // cache path on the source.
                        bool copied = !flag_abort_db_move && !DirFileMover.is_overload;

                        if (mode == 2 && copied)
                        {
                            if (Directory.Exists(sourceFolder))
                            {
                                DirFileMover.DeleteFolderContents(sourceFolder);
                            }
                        }

                        if (copied)
                        {
                            // The new folder is stored and made live only after a copy that
                            // completed.
                            Func.SetAppCommonProperty("HistoryCachePath", destinationFolder);
                            MainContent.History_DataPath = destinationFolder;
                        }
                        // The TickDownloader MoveDBFiles stopped runs again on the cache folder
                        // now in use.
                        StartTickDownloader();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // Set last, after the path switch and the relaunch, so the dialog closes only
                    // when the whole sequence has run.
                    move_done = true;
                });

                t.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);

                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Kill TickDownloader
        /// </summary>
        private void KillTickDownloader()
        {
            // Finds every process named TickDownloader, records its executable path, then kills
            // each one and waits for it to exit.
            try
            {
                List<Process> p_list = new List<Process>();

                try
                {
                    // WMI supplies ExecutablePath without opening the process module. Its rows are
                    // joined to Process objects by PID, because Kill needs a Process.
                    using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (var results = searcher.Get())
                    {
                        var query = from p in Process.GetProcesses()
                                    join mo in results.Cast<System.Management.ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                    select new
                                    {
                                        Process = p,
                                        Path = (string)mo["ExecutablePath"],
                                        CommandLine = (string)mo["CommandLine"],
                                    };

                        foreach (var z in query)
                        {
                            try
                            {
                                if (z.Process.ProcessName == "TickDownloader")
                                {
                                    p_list.Add(z.Process);

                                    // With several matches, the last one's path wins; only one
                                    // instance is relaunched later.
                                    tick_downloader_exe_path = z.Path;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If the WMI query fails, it falls back to MainModule.FileName. That can throw
                    // for some processes, and such processes are skipped.
                    Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);

                    foreach (Process p in Process.GetProcesses())
                    {
                        try
                        {
                            if (p.ProcessName == "TickDownloader")
                            {
                                p_list.Add(p);

                                tick_downloader_exe_path = p.MainModule.FileName;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (p_list.Count > 0)
                {
                    foreach (Process p in p_list)
                    {
                        try
                        {
                            p.Kill();
                            // Waiting for exit makes sure the process has stopped before the copy
                            // starts.
                            p.WaitForExit();
                            Func.SystemLogger(Define.LogStatus.訊息, Application.Current, "[KillTickDownloader] process is killed " + p.ProcessName);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.排程, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Start TickDownloader
        /// </summary>
        private void StartTickDownloader()
        {
            // Relaunches TickDownloader from the path KillTickDownloader recorded. It is called
            // from the copy thread.
            try
            {
                // After a launch the path is reset to "", so a second call does nothing until
                // KillTickDownloader records a path again.
                if (tick_downloader_exe_path != "")
                {
                    DirectoryInfo d = new DirectoryInfo(Prop.AppUsersRootPath);
                    DirectoryInfo p_d = d.Parent;

                    // The instruction file sits in the parent of the users root: "D:\App\Users"
                    // gives "D:\App\tick_download.txt".
                    string full_path = p_d.FullName + @"\tick_download.txt";

                    // Start TickDownloader.exe
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    FileInfo fInfo = new FileInfo(tick_downloader_exe_path);
                    startInfo.WorkingDirectory = fInfo.DirectoryName;
                    startInfo.FileName = tick_downloader_exe_path;
                    int mode = 0;
                    // For that example the arguments become file|display
                    // "D:\App\tick_download.txt&0". The file path and mode travel together inside
                    // one quoted argument, joined by "&".
                    startInfo.Arguments = @"file|display " + "\"" + full_path + "&" + mode + "\"";
                    Func.SystemLogger(Define.LogStatus.訊息, this, "[StartTickDownloader] TickDownloader.exe Arguments=" + startInfo.Arguments);

                    // No shell is used and no window is created, so the downloader runs without a
                    // visible console.
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true; // 不建立視窗
                    Func.SystemLogger(Define.LogStatus.訊息, this, "[StartTickDownloader] Process.Start Verb=" + startInfo.Verb + " Arguments=" + startInfo.Arguments);

                    System.Diagnostics.Process.Start(startInfo);

                    // If Process.Start throws, this reset is skipped and the path is kept; the
                    // exception is swallowed.
                    tick_downloader_exe_path = "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recursively adds the byte lengths of all files under d. A directory that throws
        /// contributes only what was summed before the error, so the total can be lower than the
        /// real size but never fails.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            long Size = 0;

            try
            {
                // Add file sizes.
                FileInfo[] fis = d.GetFiles();
                foreach (FileInfo fi in fis)
                {
                    Size += fi.Length;
                }
                // Add subdirectory sizes.
                DirectoryInfo[] dis = d.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    Size += DirSize(di);
                }
            }
            catch (Exception)
            {
            }
            return Size;
        }

        /// <summary>
        /// Returns the drive's TotalFreeSpace, which ignores per-user quotas, for a ready drive
        /// whose Name exactly matches, for example "D:\". Returns -1 if none matches.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }

            return -1;
        }

        private void grid_changePassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeUserPassword();
        }

        /// <summary>
        /// Mode 2 of LoginMCPRO always uses Common.ChangePwd. Otherwise the local dialog is used
        /// when a LoginWindowKey is stored or Common.IsTW is set, and ChangePwd is the fallback.
        /// </summary>
        public void ChangeUserPassword()
        {
            Logger.Debug(this, "[ChangeUserPassword] start");

            try
            {
                Logger.Debug(this, "[ChangeUserPassword] Common.LoginMCPRO=" + Common.LoginMCPRO);

                if (Common.LoginMCPRO == 2)
                {
                    Common.ChangePwd();
                }
                else
                {
                    string str = Func.GetAppGlobalPermanentData("LoginWindowKey", "");

                    Logger.Debug(this, "[ChangeUserPassword] LoginWindowKey=" + str + " Common.IsTW=" + Common.IsTW);

                    if (str != "" || Common.IsTW)
                    {
                        // The main window is greyed while the modal dialog is open.
                        MainContent.GrayWindow(true);
                        DialogWindow_ChangePassword dcp = new DialogWindow_ChangePassword(1, false);
                        
                        // loginType 0 builds the account from MainContent.login_id; any other type
                        // uses Common.id. Both are prefixed with the broker ID and a dash, for
                        // example "B01-U123".
                        if (Common.loginType == 0)
                        {
                            dcp.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                        }
                        else
                        {
                            dcp.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                        }
                        dcp.Title = Func.GetResource("APPM.k1910", "Change Password").ToString();

                        Logger.Debug(this, "[ChangeUserPassword] show DialogWindow_ChangePassword m_broker_account=" + dcp.m_broker_account);

                        dcp.ShowDialog();

                        // The grey overlay is removed only when the dialog returned a result.
                        if (dcp.DialogResult.HasValue)
                        {
                            MainContent.GrayWindow(false);
                        }
                    }
                    else
                    {
                        Logger.Debug(this, "[ChangeUserPassword] call ChangePwd");

                        Common.ChangePwd();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.排程, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
