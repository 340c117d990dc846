/*
 * Static helpers for the widget container: recursive delete and copy, MD5 hashing, Win32
 * per-monitor DPI lookup, optional software rendering, and export and import of settings through
 * an external 7z.exe. Export runs on a worker thread that gathers fixed ini files, an optional
 * app's workspace and per-member folders into ExportFiles, zips them to the desktop with
 * PackFiles, then shows the result on the UI thread through the shared synchronization context.
 * Import confirms on the UI thread, extracts the chosen zip into ImportFiles on a worker thread
 * and, if 7z wrote nothing to stderr, posts a log-out request.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using TCoreAPI;
using WidgetsContainer.Views;
using LogStatus = I4Framework.Define.LogStatus;

namespace WidgetsContainer
{
    public static class Common
    {
        #region DllImport
        /// <summary>
        /// Win32 lookup of the monitor containing a point; GetDpi passes flag 2 so a point off
        /// every screen still yields the nearest monitor instead of no handle.
        /// </summary>
        [DllImport("User32.dll")]
        static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

        /// <summary>
        /// Reads a monitor's horizontal and vertical DPI for the chosen DpiType into the two out
        /// parameters; GetDpi ignores the returned value.
        /// </summary>
        [DllImport("Shcore.dll")]
        static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);
        #endregion

        #region I4 Common Function

        /// <summary>
        /// Windows that SetAllWindowTopmostStatus(false) lowered, so a later call with true can
        /// raise exactly those again; entries are added without duplicates and never removed here.
        /// </summary>
        private static List<Window> list_topmost_win = new List<Window>();
        /// <summary>
        /// When "1", SetRenderModeSoftwareOnly switches windows to software rendering without
        /// looking at the Master2 setting; any other value defers to that setting. It is public so
        /// code elsewhere can set it.
        /// </summary>
        public static string DCoreVIP_RenderModeSoftwareOnly = "";
        /// <summary>
        /// Loaded from permanent app data, default "0", the first time SetRenderModeSoftwareOnly
        /// finds it null or empty, then reused for later calls.
        /// </summary>
        static string Master2_RenderModeSoftwareOnly = "";

        /// <summary>
        /// Folder of per-app data that ExportAllSetting searches for its param; built once when the
        /// class initializes, so later changes to Prop.AppGlobalRootPath are not picked up.
        /// </summary>
        static string AppFilesPath = Prop.AppGlobalRootPath + "AppFiles\\";
        /// <summary>
        /// Copied from WidgetsContainerControl.sync at class initialization, so that field must be
        /// set before Common is first touched; export and import use it to run dialogs and the
        /// log-out on the thread that owns that context.
        /// </summary>
        static System.Threading.SynchronizationContext sync = WidgetsContainerControl.sync;
        /// <summary>
        /// Shared between the import worker thread, which resets and reads it, and
        /// Process7z_ErrorDataReceived, which sets it; true means 7z wrote something to stderr
        /// during the last extraction.
        /// </summary>
        static bool error_flag = false;


        #region 備份資料

        /// <summary>
        /// Zips srcPath into destPath\fileName.zip with 7z. Returns false only when srcPath does
        /// not exist or something throws. Example: fileName "backup" removes any existing backup.7z
        /// and backup.zip, then runs 7z a "destPath\backup.zip" "srcPath".
        /// </summary>
        public static bool PackFiles(string srcPath, string destPath, string fileName)
        {
            try
            {
                Func.SystemLogger(LogStatus.Info, "Common", "[PackFiles] srcPath=" + srcPath + " destPath=" + destPath + " filename=" + fileName);

                //檢查 dataPath 是否存在
                if (Directory.Exists(srcPath) == false)
                {
                    return false;
                }

                // Old archives of the same name are removed first because the 7z a command adds
                // into an existing archive, which would otherwise keep stale entries.
                if (File.Exists(destPath + "\\" + fileName + ".7z"))
                {
                    File.Delete(destPath + "\\" + fileName + ".7z");
                }

                if (File.Exists(destPath + "\\" + fileName + ".zip"))
                {
                    File.Delete(destPath + "\\" + fileName + ".zip");
                }

                DirectoryInfo dataDir = new DirectoryInfo(srcPath);
                FileInfo[] srcFiles = dataDir.GetFiles();
                // Packing looks for 7z.exe under Prop.AppManagerPath, while ImportAllSetting runs
                // the copy under Prop.AppGlobalRootPath.
                string outputFilePath = Prop.AppManagerPath + @"7z\7z.exe";


                // Without 7z.exe this block is skipped and the method still returns true, so a
                // true result does not guarantee that an archive exists.
                if (File.Exists(outputFilePath))
                {
                    string rar_filename = destPath + "\\" + fileName + ".zip";

                    //產生壓縮檔 ex. 123.zip
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = outputFilePath;
                    // The folder path itself is passed, so the archive holds the folder as its
                    // top-level entry rather than only its contents.
                    startInfo.Arguments = "a  \"" + rar_filename + "\" \"" + srcPath + "\"";
                    startInfo.UseShellExecute = false;
                    //
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    //
                    startInfo.CreateNoWindow = true;
                    Process process = new Process();
                    process.StartInfo = startInfo;
                    process.Start();
                    // Both streams are read asynchronously and discarded, so a full pipe cannot
                    // block WaitForExit. The exit code is not checked.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any I/O or process-start failure, such as a locked old archive, is logged and
                // reported as false.
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 遞迴刪除資料夾
        /// </summary>
        /// <param name="target_dir"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public static bool DeleteDirectory(string target_dir, object sender = null)
        {
            // sender only decides whether to log; the recursive calls pass none, so only the
            // outermost call is logged.
            if (sender != null)
            {
                Func.SystemLogger(LogStatus.Info, null, "[DeleteDirectory] (" + sender + ") " + target_dir);
            }

            // A folder that is already gone counts as deleted.
            if (!Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);
                foreach (string file in files)
                {
                    // Clearing attributes such as read-only first keeps File.Delete from refusing
                    // those files.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                foreach (string dir in dirs)
                {
                    // The recursive result is ignored, but a subfolder that could not be emptied
                    // makes the non-recursive Directory.Delete below throw, so the failure still
                    // comes back as false at this level.
                    DeleteDirectory(dir);
                }
                // The non-recursive delete succeeds only because files and subfolders were removed
                // above.
                Directory.Delete(target_dir, false);
                return true;
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, "Common", "[DeleteDirectory] Directory = " + target_dir);
                Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 設定所有開啟的獨立視窗的TOPMOST狀態
        /// </summary>
        /// <param name="topmost"></param>
        public static void SetAllWindowTopmostStatus(bool topmost)
        {
            try
            {
                // Restores only the windows recorded by an earlier call with false, not every open
                // window.
                if (topmost == true)
                {
                    foreach (Window win in list_topmost_win)
                    {
                        win.Topmost = true;
                    }

                }
                else
                {
                    //先找出跟著一起topmost=true的視窗
                    foreach (Window win in Application.Current.Windows)
                    {
                        // The main window is never lowered or recorded.
                        if (win == Application.Current.MainWindow)
                            continue;

                        if (win is Window mdichild)
                        {
                            // Only loaded windows that are currently topmost are recorded and
                            // lowered. Example: with two secondary windows of which one is
                            // topmost, false lowers and records that one; a following true raises
                            // it alone and leaves the other as it was.
                            if (mdichild.IsLoaded && mdichild.Topmost == true)
                            {
                                if (!list_topmost_win.Contains(mdichild))
                                    list_topmost_win.Add(mdichild);

                                mdichild.Topmost = topmost;
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the MD5 of input as 32 lowercase hex characters, or "" when hashing throws, for
        /// instance on null input. Input is encoded as ASCII, so each non-ASCII character becomes
        /// '?' and such strings hash alike.
        /// </summary>
        public static string CreateMD5Hash(string input)
        {
            try
            {
                Trace.WriteLine("[CreateMD5Hash] start");
                // Step 1, calculate MD5 hash from input
                MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);
                // Wipes the byte copy of the input once hashed; the input string itself is
                // untouched.
                Array.Clear(inputBytes, 0, inputBytes.Length);

                // Step 2, convert byte array to hex string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "x2" yields two lowercase digits per byte, padding small values: byte 10
                    // becomes "0a", so 16 bytes give 32 characters.
                    sb.Append(hash[i].ToString("x2"));
                }
                Trace.WriteLine("[CreateMD5Hash] ret=" + sb.ToString());
                return sb.ToString();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                return "";
            }
        }
        #endregion

        #region Screen Scale

        /// <summary>
        /// Fixed scale of 1 regardless of monitor DPI; GetScreenScale1 and GetScreenScale2 compute
        /// a real factor.
        /// </summary>
        public static double GetScreenScale()
        {
            return 1;
        }

        /// <summary>
        /// Extension on a Forms screen: a point one pixel inside its top-left corner is used so the
        /// monitor lookup lands on that screen rather than on a neighbour sharing the edge.
        /// </summary>
        public static void GetDpi(this System.Windows.Forms.Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            var pnt = new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
            var mon = MonitorFromPoint(pnt, 2/*MONITOR_DEFAULTTONEAREST*/);
            GetDpiForMonitor(mon, dpiType, out dpiX, out dpiY);
        }
        /// <summary>
        /// Returns 96 divided by the effective horizontal DPI, but only when exactly one screen is
        /// attached; the loop runs once and returns. With several screens, or on any failure, the
        /// scale is 1.
        /// </summary>
        public static double GetScreenScale2()
        {
            try
            {
                uint dpiX, dpiY;

                int cnt = System.Windows.Forms.Screen.AllScreens.Length;
                if (cnt == 1)//只有一个屏幕
                {
                    for (int i = 0; i < cnt; i++)//获取每一个屏幕的 缩减比
                    {
                        System.Windows.Forms.Screen.AllScreens[i].GetDpi(DpiType.Effective, out dpiX, out dpiY);
                        // Example: 144 DPI gives 96/144 ≈ 0.667 and 120 DPI gives 0.8; at 96 DPI
                        // the factor is 1.
                        return 96.0 / dpiX;
                    }
                }

            }
            catch (Exception)
            {
            }

            // Also reached when the DPI call throws, for example when Shcore.dll cannot be loaded,
            // because the exception is swallowed above.
            return 1;
        }
        /// <summary>
        /// 依設定將視窗改為軟體繪製
        /// </summary>
        public static void SetRenderModeSoftwareOnly(FrameworkElement fe)
        {
            // The DCoreVIP flag is checked first, then the Master2 setting; either one equal to
            // "1" switches fe's window to software rendering. fe must already have a presentation
            // source, otherwise FromVisual yields nothing and the call has no effect.
            try
            {
                if (string.IsNullOrEmpty(Master2_RenderModeSoftwareOnly))
                {
                    Master2_RenderModeSoftwareOnly = Func.GetAppGlobalPermanentData("Master2_RenderModeSoftwareOnly", "0", false);
                }

                Logger.Debug("Common", "[SetRenderModeSoftwareOnly] DCoreVIP_RenderModeSoftwareOnly=" + DCoreVIP_RenderModeSoftwareOnly);
                Logger.Debug("Common", "[SetRenderModeSoftwareOnly] Master2_RenderModeSoftwareOnly=" + Master2_RenderModeSoftwareOnly);
                if (DCoreVIP_RenderModeSoftwareOnly == "1")
                {
                    Logger.Debug("Common", "[SetRenderModeSoftwareOnly] " + fe);

                    if (PresentationSource.FromVisual(fe) is HwndSource source)
                    {
                        // RenderMode is set on this HwndSource's target, so it affects only the
                        // window hosting fe, not the whole application.
                        source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                    }
                }
                else if (Master2_RenderModeSoftwareOnly == "1")
                {
                    Logger.Debug("Common", "[SetRenderModeSoftwareOnly] " + fe);

                    if (PresentationSource.FromVisual(fe) is HwndSource source)
                    {
                        source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }

        //新的取得螢幕解析度寫法
        public static double GetScreenScale1()
        {
            try
            {
                uint dpiX, dpiY;
                var allscreens = System.Windows.Forms.Screen.AllScreens;
                // Reads the first entry of AllScreens whatever the screen count, unlike
                // GetScreenScale2; the factor is 96 divided by its effective horizontal DPI, and
                // any failure yields 1.
                System.Windows.Forms.Screen.AllScreens[0].GetDpi(DpiType.Effective, out dpiX, out dpiY);
                return 96.0 / dpiX;
            }
            catch (Exception)
            {
            }
            return 1;
        }

        #endregion
        /// <summary>
        /// Mirrors sourcePath under targetPath: first every subfolder, then every file, overwriting
        /// files of the same name. Target paths come from string Replace, which is case-sensitive
        /// and replaces every occurrence of sourcePath. Example: C:\A\x\f.ini with target D:\B
        /// becomes D:\B\x\f.ini. targetPath itself is only created as a side effect of a subfolder,
        /// so callers create it first when files sit directly in sourcePath.
        /// </summary>
        public static void CopyFilesRecursively(string sourcePath, string targetPath, bool bLog = false)
        {
            //now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*",
                SearchOption.AllDirectories))
            {
                // CreateDirectory also creates missing parents and does nothing for folders that
                // already exist.
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*",
                SearchOption.AllDirectories))
            {
                if (bLog)
                {
                    Logger.Debug("Common", "[CopyFilesRecursively] " + newPath + " --> " + newPath.Replace(sourcePath, targetPath));
                }
                // Exceptions are not caught here, so one failed copy stops the rest and propagates
                // to the caller.
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }


        //提供資料夾隱藏後的刪除功能
        public static bool DeleteAllContentInDirectory(string target_dir, object sender = null)
        {
            // Empties target_dir but keeps the folder itself, which suits the ExportFiles and
            // ImportFiles folders that are reused; sender again only controls logging.
            if (sender != null)
            {
                Func.SystemLogger(LogStatus.Info, null, "[DeleteAllContentInDirectory] " + (sender != null ? "(" + sender + ") " : "") + target_dir);
            }

            if (!Directory.Exists(target_dir))
            {
                return true;
            }

            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);
                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                foreach (string dir in dirs)
                {
                    // DeleteDirectory's false return is ignored, so this method can report true
                    // while a subfolder remains.
                    DeleteDirectory(dir);
                }
                return true;
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, "[DeleteDirectory] Directory = " + target_dir);
                Func.SystemLogger(LogStatus.Error, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Returns at once; the work runs on a new thread that is not marked as background, so it
        /// keeps the process alive until it finishes. param, when set, names a folder under
        /// AppFilesPath whose Release\UserSetting.ini and Release\WorkSpace are added to the
        /// export.
        /// </summary>
        public static void ExportAllSetting(string param = null)
        {
            Logger.Debug("Common", "[ExportAllSetting] param=" + param);
            new Thread(() =>
            {
                try
                {
                    string exportDir = Prop.AppGlobalRootPath + "ExportFiles";
                    if (!Directory.Exists(exportDir))
                    {
                        Directory.CreateDirectory(exportDir);
                    }
                    else //有先清空在Export進去
                    {
                        // Emptying instead of recreating means leftovers from an earlier export
                        // are not packed again and the non-overwriting File.Copy calls below do
                        // not collide with old files.
                        DeleteAllContentInDirectory(exportDir);
                    }


                    //這邊預設先寫死
                    List<string> fileNames = new List<string>();
                    // Fixed set of ini files, some from the global root and some from the app
                    // root; any that do not exist are skipped at copy time.
                    fileNames.Add(Prop.AppGlobalRootPath + "UserSetting.ini");                  //個性化設定
                    fileNames.Add(Prop.AppRootPath + "RiskSetting.ini");                  //錯價保護
                    fileNames.Add(Prop.AppRootPath + "SlicedSetting.ini");                //大單處理(掛單執行)
                    fileNames.Add(Prop.AppRootPath + "IcebergSetting.ini");               //圖示設定
                    fileNames.Add(Prop.AppRootPath + "TimeSlicedSetting.ini");            //大單處理(時間切割)
                    fileNames.Add(Prop.AppRootPath + "AutoSlicedSetting.ini");            //自動切盤下單
                    fileNames.Add(Prop.AppGlobalRootPath + "TradePreference.ini");              //交易偏好設定
                    fileNames.Add(Prop.AppRootPath + "MarketConvertSetting.ini");         //轉市
                    fileNames.Add(Prop.AppRootPath + "CommissionSetting.ini");            //手續費設定
                    fileNames.Add(Prop.AppRootPath + "SpreadStraetgySetting.ini");        //價差策略設定

                    //把WorkSpace那塊也carry過去
                    //先copy特定file進去
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (Directory.Exists(AppFilesPath + param))
                        {
                            // Because ExportFiles was just emptied, this folder is normally
                            // absent, so the Release and WorkSpace targets are created before the
                            // copies below need them.
                            if (!Directory.Exists(exportDir + "\\" + param))
                            {
                                Directory.CreateDirectory(exportDir + "\\" + param + "\\Release");
                                Directory.CreateDirectory(exportDir + "\\" + param + "\\Release\\WorkSpace");
                            }


                            //呼叫CallParameter時候，要去看一下是否別人有指定路徑視窗
                            string _path = AppFilesPath + param + "\\Release\\UserSetting.ini";
                            if (File.Exists(_path))
                            {
                                File.Copy(_path, exportDir + "\\" + param + "\\Release\\UserSetting.ini");
                            }

                            if (Directory.Exists(AppFilesPath + param + "\\Release\\WorkSpace"))
                            {
                                CopyFilesRecursively(AppFilesPath + param + "\\Release\\WorkSpace", exportDir + "\\" + param + "\\Release\\WorkSpace");
                            }
                        }
                    }

                    //再copy下來
                    List<string> list_path = new List<string>();

                    //old_user start
                    list_path.Add("HashCookie_TradeAlertData");      //ref_dataCookieHashData.cs_雲端交易提醒 → 在UserSetting.ini裡面的cloudalert_article (跟SetCookieData這個有關，ReadCookieData已被註解掉)
                    list_path.Add("HashCookie_ExtendOrdSetup");      //ref_dataCookieHashData.cs_帳戶組策略 → 在UserSetting.ini裡面，或是是 strategyGroup (跟SetCookieData這個有關，ReadCookieData已被註解掉)
                    list_path.Add("HashCookie_GreeksParams");

                    // Per-member folders are exported only when a member ID is known; each target
                    // folder is created even when its source is missing, so the archive can
                    // contain empty folders.
                    if (!string.IsNullOrEmpty(Member.MemberID))
                    {
                        foreach (var path in list_path)
                        {
                            //cookie資料夾
                            if (!Directory.Exists(exportDir + @"\TCoreRelease\Configs\Storage\" + Member.MemberID + @"\" + path))
                            {
                                Directory.CreateDirectory(exportDir + @"\TCoreRelease\Configs\Storage\" + Member.MemberID + @"\" + path);
                            }

                            if (Directory.Exists(Prop.AppGlobalRootPath + @"\TCoreRelease\Configs\Storage\" + Member.MemberID + @"\" + path))
                            {
                                CopyFilesRecursively(Prop.AppGlobalRootPath + @"\TCoreRelease\Configs\Storage\" + Member.MemberID + @"\" + path, exportDir + @"\TCoreRelease\Configs\Storage\" + Member.MemberID + @"\" + path);
                            }
                        }
                    }

                    //copy指定檔案進去
                    foreach (var file in fileNames)
                    {
                        if (File.Exists(file))
                        {
                            FileInfo fi = new FileInfo(file);
                            // Files land flat in exportDir by name and without overwrite, so two
                            // list entries sharing a file name would throw and end the export in
                            // the catch below.
                            File.Copy(file, exportDir + "\\" + fi.Name);
                        }
                    }

                    //打包
                    string zip_now = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    var desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                    string pack_file_name = WidgetsContainerControl.TCSystemName + "_设定档_" + zip_now;
                    bool ret = Common.PackFiles(exportDir, desktopPath, pack_file_name);
                    // Only a successful pack reaches the dialog; a failed one ends here without a
                    // message to the user.
                    if (ret)
                    {
                        //用callback 的方式回來做一件事
                        var callback = new System.Threading.SendOrPostCallback(
                        delegate (object data)
                        {
                            try
                            {
                                DialogWindow window = new DialogWindow(false);
                                if (ret)
                                {
                                    window.txtBlock1.Text = "" +
                                    Func.GetResource("WidgetsContainer.Dialog.ExportSettingSuccess", "导出设定成功") + Environment.NewLine + desktopPath + "\\" + pack_file_name + ".zip";
                                }
                                else
                                {
                                    window.txtBlock1.Text = "" +
                                    Func.GetResource("WidgetsContainer.Dialog.ExportSettingFailed", "导出设定失败");
                                }
                                // With the No button hidden, the dialog is a plain notice.
                                window.btn_no.Visibility = Visibility.Collapsed;
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                window.ShowInTaskbar = true;
                                window.ShowDialog();
                                if (ret)
                                {
                                    //打開檔案總管
                                    string argument = "/select, \"" + desktopPath + "\\" + pack_file_name + ".zip" + "\"";
                                    // Explorer's /select switch opens the desktop folder with the
                                    // new zip highlighted.
                                    System.Diagnostics.Process.Start("explorer.exe", argument);
                                }
                            }
                            catch
                            {
                            }
                        });

                        //視窗顯示
                        sync.Send(callback, null);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception("Common", ex);
                }
            }).Start();
        }


        /// <summary>
        /// Opens WPF and Forms dialogs directly, so it must be called on the STA UI thread; only
        /// the copy and extraction move to a worker thread.
        /// </summary>
        public static void ImportAllSetting()
        {
            Logger.Debug("Common", "[ImportAllSetting] start");
            try
            {
                DialogWindow window = new DialogWindow(false);
                window.txtBlock1.Text = "" +
                    Func.GetResource("WidgetsContainer.Dialog.ImportSettingMessage", "导入设定会自动重启以套用设定，是否确定导入？").ToString().Replace(@"\n", Environment.NewLine);
                window.btn_ok.Content = "" +
                    Func.GetResource("WidgetsContainer.Dialog.ImportAndRestart", "导入并重启");
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                // Closing the dialog without a choice leaves DialogResult null, which counts as
                // cancel just like false.
                if (window.DialogResult != null && window.DialogResult == true)
                {
                    // Create new instance of FileDialog and set the filter (zip)
                    System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                    dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                    dialog.Filter = "ZIP files (*.zip)|*.zip";
                    dialog.Title = "" +
                    Func.GetResource("WidgetsContainer.ChooseFile", "选取档案");

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The worker reads dialog.FileName after the dialog has closed, so the
                        // captured dialog only supplies the chosen path.
                        new Thread(() =>
                        {
                            try
                            {
                                string importFilePath = dialog.FileName;
                                if (File.Exists(importFilePath))//確保檔案存在
                                {
                                    string importDir = Prop.AppGlobalRootPath + "ImportFiles";

                                    //檢查目錄是否存在
                                    if (!Directory.Exists(importDir))
                                    {
                                        Directory.CreateDirectory(importDir);
                                    }
                                    else
                                    {
                                        // Emptying ImportFiles first keeps earlier imports from
                                        // mixing with this one and lets the non-overwriting copy
                                        // succeed.
                                        DeleteAllContentInDirectory(importDir);
                                    }

                                    FileInfo fi = new FileInfo(importFilePath);
                                    File.Copy(importFilePath, importDir + "\\" + fi.Name);

                                    // Extraction works on the copy inside ImportFiles, so the
                                    // user's original zip is left alone.
                                    importFilePath = importDir + "\\" + fi.Name;

                                    //解壓縮
                                    fi = new FileInfo(importFilePath);
                                    Func.SystemLogger(LogStatus.Info, "Common", "[ImportAllSetting] upzip " + importFilePath);

                                    // Reset for this run; being static, it would be shared by
                                    // overlapping imports, so only one import should run at a
                                    // time.
                                    error_flag = false;
                                    // Here 7z.exe is looked up under Prop.AppGlobalRootPath,
                                    // unlike PackFiles.
                                    string outputFilePath = Prop.AppGlobalRootPath + @"7z\7z.exe";
                                    ProcessStartInfo startInfo = new ProcessStartInfo();
                                    startInfo.FileName = outputFilePath;
                                    // x keeps the stored folder structure, -o sets importDir as
                                    // the destination and -y answers every prompt with yes, so
                                    // existing files are overwritten without stalling the hidden
                                    // process.
                                    startInfo.Arguments = @"x """ + fi.FullName + @""" -o""" + importDir + @""" -y";
                                    startInfo.UseShellExecute = false;
                                    //
                                    startInfo.RedirectStandardOutput = true;
                                    startInfo.RedirectStandardError = true;
                                    //
                                    startInfo.CreateNoWindow = true;
                                    Process process = new Process();
                                    process.StartInfo = startInfo;
                                    process.OutputDataReceived += Process7z_OutputDataReceived;
                                    process.ErrorDataReceived += Process7z_ErrorDataReceived;
                                    process.Start();
                                    process.BeginOutputReadLine();
                                    process.BeginErrorReadLine();
                                    // The parameterless WaitForExit also waits for the redirected
                                    // streams to drain, so every stderr line has reached the
                                    // handler before error_flag is read.
                                    process.WaitForExit();

                                    //刪除暫存壓縮檔
                                    fi.Delete();

                                    // Any stderr output only leads to a log entry here: there is
                                    // no log-out and no message to the user.
                                    if (error_flag)
                                    {
                                        Logger.Debug("Common", "[ImportAllSetting] error_flag=" + error_flag);
                                    }
                                    else
                                    {
                                        // Post queues the log-out on the UI context without
                                        // waiting, and this thread then ends; the request is
                                        // published on the App_AppManagerConsole topic and is
                                        // skipped when no quote service exists.
                                        sync.Post(new System.Threading.SendOrPostCallback(
                                        delegate (object data)
                                        {
                                            //登出
                                            Func.SystemLogger(LogStatus.Info, "Common", "[ImportAllSetting] Log Out");
                                            if (WidgetsContainerControl._quoteService != null)
                                            {
                                                WidgetsContainerControl._quoteService.TopicPublish("App_AppManagerConsole", 0, "LOG_OUT");
                                            }
                                        }), null);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception("Common", ex);
                            }
                        }).Start();
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }

        private static void Process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Standard output lines are only traced; the final null that marks the end of the
            // stream is passed through too.
            Trace.WriteLine(e.Data);
        }

        private static void Process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // null marks the end of the stream and blank lines are ignored, so any real stderr
            // text, even a warning, flags the import as failed.
            if (e.Data != null && e.Data.Trim().Length > 0)
            {
                error_flag = true;
                Trace.WriteLine(e.Data);
            }
        }
        #endregion

        /// <summary>The main window's mode (WidgetsContainerControl.MiniMode): normal, mini bar, or kept in the system tray.</summary>
        public enum Mini_Mode
        {
            Normal,
            Mini,
            Show_SystemTray,
        }

        /// <summary>
        /// Values follow the Win32 MONITOR_DPI_TYPE expected by GetDpiForMonitor; Effective is the
        /// scaled DPI that the scale helpers use.
        /// </summary>
        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }
    }
}
