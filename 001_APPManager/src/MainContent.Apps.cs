using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// MainContent's app helpers: starting an installed app by its id, the app processes'
    /// bookkeeping, the store list's order and favourites, packages (unzip, copy, delete) and the
    /// messages the app tiles and downloads send to MainContent.
    /// </summary>
    public partial class MainContent : UserControl
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess(string lpApplicationName, StringBuilder lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
            bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The AppManager's messages: the next queued app update, an app whose install finished
        /// while it waited to start, and the cancel of all updates.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group?.ToString())
                {
                    case "PleaseDoNextAppUpdate":
                        CheckUpdateQueue();
                        break;
                    case "LoadApp":
                        ExecRunAsApp(MsgData?.ToString() ?? "", "", true);
                        break;
                    case "CancelUpdateAll":
                        update_queue.Clear();
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts an app by its id (tray, command line, a finished install): the program named by
        /// its AppInfo.xml, under AppFiles or External. An app not installed is downloaded first
        /// and starts when its install is done.
        /// </summary>
        public void ExecRunAsApp(string appId, string exec_param, bool setOwner)
        {
            string appFile = appPath + appId + "\\";
            if (!File.Exists(appFile + "AppInfo.xml")) appFile = ExternalPath + appId + "\\";
            Property<string, string> info = File.Exists(appFile + "AppInfo.xml") ? AppInfo.GetAppInfoMap(appFile + "AppInfo.xml", this) : null;
            if (info == null)
            {
                if (appId != "") ReDownloadErrorApp(appId);
                return;
            }
            string exeFile = appFile + (info.ContainsKey("APPDIR") ? info["APPDIR"] : "") + "\\" + (info.ContainsKey("APPEXE") ? info["APPEXE"] : "");
            string cate = info.ContainsKey("CATE") ? info["CATE"] : "";
            string force = info.ContainsKey("FORCE") ? info["FORCE"] : "0";
            ExecuteApp(exeFile, appId, cate, "", info.ContainsKey("APPNAME") ? info["APPNAME"] : appId, false, force, true, null, null, "", exec_param, setOwner);
        }

        /// <summary>The layout an app is started with is kept as its layout entry (none for a plain start).</summary>
        private void UpdateXPL(string appId, string layout_name)
        {
            if (layout_name != "") hash_layout_appid[appId] = layout_name;
            else hash_layout_appid.Remove(appId);
        }

        /// <summary>An app's process ended: its entries in the running-app tables go.</summary>
        private void eprocess_Exited(object sender, EventArgs e)
        {
            try
            {
                int pid = ((System.Diagnostics.Process)sender).Id;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[eprocess_Exited] pid=" + pid);
                lock (dict_pid_appid)
                {
                    dict_pid_appid.Remove(pid);
                    hash_pid_uid.Remove(pid);
                    dict_processID_execParam.Remove(pid);
                    dict_processId_layoutName.Remove(pid);
                    foreach (var list in dict_appid_silent_process_id.Values) list.Remove(pid);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The ids of the apps running now (a layout's content).</summary>
        internal static string[] RunningAppIds()
        {
            lock (dict_pid_appid) return dict_pid_appid.Values.Distinct().ToArray();
        }

        /// <summary>Starts a program shown without taking the focus (silent app windows); its process id, or 0.</summary>
        private static int StartProcessNoActivate(string exeFileName, string arguments, string workingDirectory)
        {
            STARTUPINFO si = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), dwFlags = 1, wShowWindow = 4 };
            StringBuilder cmd = new StringBuilder("\"" + exeFileName + "\" " + arguments);
            if (!CreateProcess(null, cmd, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, string.IsNullOrEmpty(workingDirectory) ? null : workingDirectory, ref si, out PROCESS_INFORMATION pi))
            {
                return 0;
            }
            CloseHandle(pi.hThread);
            CloseHandle(pi.hProcess);
            return pi.dwProcessId;
        }

        /// <summary>The member's action on an app (start, remote delete) in the system log.</summary>
        private void LogUpload(string appId, string action)
        {
            string ver = dict_appid_install_ver.ContainsKey(appId) ? dict_appid_install_ver[appId] : "";
            new LogMemberAction().LogAction(login_id, appId, ver, AppRegions, action);
        }

        /// <summary>After the store list is loaded: with AutoUpdateApp "1" the queued updates of installed apps start.</summary>
        private void UpdateAppList()
        {
            if (Func.GetAppCommonProperty("AutoUpdateApp", "0").ToString() != "1") return;
            foreach (string appid in hash_update_app.Keys.Cast<string>())
            {
                if (!update_queue.Contains(appid)) update_queue.Add(appid);
            }
            Dispatcher.BeginInvoke(new Action(CheckUpdateQueue));
        }

        /// <summary>The store's tile order as the AppItemOrder permanent data (app ids, comma separated).</summary>
        private static void SaveAppItemOrder()
        {
            var ids = NewAppManager == "1" ? list_appListItemBig.Select(i => i.appId) : list_appListItemBig2.Select(i => i.appId);
            AppItemOrder.Clear();
            AppItemOrder.AddRange(ids);
            Func.SetAppPermanentData("AppItemOrder", string.Join(",", AppItemOrder));
        }

        /// <summary>The favourite apps of favorite_apps.txt ("id;name,id;name") marked on the tiles and listed in the favourites panel.</summary>
        private void CheckFavoriteApps()
        {
            try
            {
                string file = Prop.AppGlobalRootPath + "favorite_apps.txt";
                if (!File.Exists(file)) return;
                string line = File.ReadAllText(file).Trim();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (string entry in line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string appid = entry.Split(';')[0];
                        if (!FavoriteApps.Contains(appid)) FavoriteApps.Add(appid);
                        foreach (AppListItemBig2 item in list_appListItemBig2.Where(i => i.appId == appid)) item.favorite = true;
                        foreach (AppListItemBig item in list_appListItemBig.Where(i => i.appId == appid)) item.favorite = true;
                        AppManagement2.self?.AddItem(appid);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Unpacks a zip package into the folder (names in the given encoding, files replaced); false when it fails.</summary>
        public static bool UnZip(string zipFile, string targetDir, Encoding encoding)
        {
            try
            {
                Directory.CreateDirectory(targetDir);
                ZipFile.ExtractToDirectory(zipFile, targetDir, encoding, true);
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "MainContent", "[UnZip] " + zipFile + " " + ex.Message);
                return false;
            }
        }

        /// <summary>Copies a folder's files over the target folder (and its subfolders when recursive).</summary>
        public static void CopyTo(DirectoryInfo source, string destDirectory, bool recursive)
        {
            Directory.CreateDirectory(destDirectory);
            foreach (FileInfo file in source.GetFiles()) file.CopyTo(Path.Combine(destDirectory, file.Name), true);
            if (!recursive) return;
            foreach (DirectoryInfo dir in source.GetDirectories()) CopyTo(dir, Path.Combine(destDirectory, dir.Name), true);
        }

        /// <summary>Deletes the downloaded packages of one id (id.version.zip) in the folder.</summary>
        public void DeleteZipFile(string dir, string id)
        {
            try
            {
                if (!Directory.Exists(dir)) return;
                foreach (string file in Directory.GetFiles(dir, id + ".*.zip")) File.Delete(file);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The downloaded system packages (update.xml's new versions) take effect: the AppManager restarts through its launcher.</summary>
        public static void DoSystemUpdate()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, "MainContent", "[DoSystemUpdate]");
            ReStartAppManager(true);
        }

        /// <summary>After the core had to be ended by force: a downloaded system update is carried out now.</summary>
        private static void StartUpdateI4Framework()
        {
            if (IsShutingDown || hash_update_system2.Count == 0) return;
            DoSystemUpdate();
        }
    }
}
