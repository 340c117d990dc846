/*
 * Stops processes that run from the application folders and shows a message-log window.
 * KillProcess is the entry point. For "Apps" it publishes App_CloseApp and lets KillProcessAndWait
 * give selected app processes up to about ten seconds to exit; it then kills app processes under
 * AppFiles that are not in the keep-alive list and, when allowed, processes under the charting
 * roots. For "TCore" with useCoreQuit it disconnects the API objects and calls CoreQuit behind a
 * 12-second ForceKillTCore timer; for any other case it kills processes by name prefix under the
 * TCore folder or the app root. Each process scan joins Process.GetProcesses with a WMI
 * Win32_Process query to read executable paths, and rescans through Process.MainModule when that
 * query throws.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Waits, without killing anything, for app processes to exit on their own. It acts only
        /// when name is "Apps" and returns at once for any other name. It adds to the shared static
        /// list_wait_app_close every process under AppFiles whose app folder is not kept alive and
        /// whose app id is in wait_for_kill_appids, or every such process when TCSystemName starts
        /// with AlgoM2 or AlgoMaster2. It then blocks the caller while it polls that list.
        /// KillProcess calls it after publishing App_CloseApp and before its own kills.
        /// </summary>
        public static void KillProcessAndWait(string name)
        {
            try
            {
                if(name == "Apps")
                {
                    // Builds one path prefix per keep-alive app id, for example root "C:\Root\"
                    // and id "A1" give "C:\Root\AppFiles\A1". An executable whose path starts with
                    // any of these prefixes is left out of the wait list.
                    List<string> target_app_paths = new List<string>();
                    foreach (var appid in list_keepAliveAppID)
                    {
                        target_app_paths.Add(Prop.AppRootPath + "AppFiles\\" + appid);
                    }

                    try
                    {
                        // WMI supplies ExecutablePath without opening each process's module list,
                        // which Process.MainModule needs and which can throw for processes this
                        // one may not inspect.
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection moc = searcher.Get())
                        {
                            // Inner join on process id, so a process present in only one of the
                            // two snapshots is dropped. ProcessId arrives as a boxed uint, so it
                            // is unboxed as uint before the cast to int; unboxing it straight to
                            // int would throw. Path can be null when WMI cannot read a process's
                            // executable.
                            var tuples =
                                (from p in Process.GetProcesses()
                                 join mo in moc.Cast<ManagementObject>()
                                 on p.Id equals (int)(uint)mo["ProcessId"]
                                 select new
                                 {
                                     Process = p,
                                     Path = (string)mo["ExecutablePath"],
                                     CommandLine = (string)mo["CommandLine"],
                                 });

                            // Each process has its own try, so one failure is logged and the scan
                            // moves on to the next process.
                            foreach (var process in tuples)
                            {
                                try
                                {
                                    if (name == "Apps")
                                    {
                                        bool find = false;
                                        foreach(var target_path in target_app_paths)
                                        {
                                            // A null Path never matches, so such a process goes on
                                            // to the AppFiles test below with find still false and
                                            // fails that test too.
                                            if (process.Path != null && process.Path.StartsWith(target_path))
                                            {
                                                find = true;
                                                break;
                                            }
                                        }
                                        if (!find)
                                        {
                                            // Only executables below AppFiles can be waited for;
                                            // every other process is ignored here.
                                            if (process.Path != null && process.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                            {
                                                var dir_appfiles = new DirectoryInfo(Prop.AppRootPath + "AppFiles");
                                                var file = new FileInfo(process.Path);
                                                DirectoryInfo dir = file.Directory;
                                                // Climbs from the executable's folder until the
                                                // parent is AppFiles, so dir ends on the first-level
                                                // folder, whose name is taken as the app id.
                                                // Example: "C:\Root\AppFiles\A1\bin\x.exe" starts at
                                                // bin, whose parent A1 differs, so dir moves to A1;
                                                // A1's parent is AppFiles, so the loop stops and
                                                // appid is "A1". An executable placed directly in
                                                // AppFiles never meets the test; the climb reaches
                                                // the drive root, Parent becomes null, and the
                                                // per-process catch logs the exception.
                                                while (true)
                                                {
                                                    if (dir.Parent.FullName == dir_appfiles.FullName)
                                                        break;
                                                    dir = dir.Parent;
                                                }
                                                var appid = dir.Name;
                                                // wait_for_kill_appids picks which apps are waited
                                                // for; on the AlgoM2 and AlgoMaster2 system names
                                                // every non-kept app under AppFiles is waited for.
                                                if (wait_for_kill_appids.Contains(appid) || TCSystemName.StartsWith("AlgoM2") || TCSystemName.StartsWith("AlgoMaster2"))
                                                {
                                                    list_wait_app_close.Add(process.Process);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fallback when the WMI query or join throws: the same selection runs on
                        // Process.MainModule.FileName, and per-process errors, including access
                        // failures from MainModule, are swallowed without logging.
                        Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        foreach (var process in Process.GetProcesses())
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    bool find = false;
                                    foreach (var target_path in target_app_paths)
                                    {
                                        if (process.MainModule.FileName != null && process.MainModule.FileName.StartsWith(target_path))
                                        {
                                            find = true;
                                            break;
                                        }
                                    }
                                    if (!find)
                                    {
                                        // No null check here; a process whose module cannot be
                                        // read throws and is skipped by the empty catch.
                                        if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                                        {
                                            var dir_appfiles = new DirectoryInfo(Prop.AppRootPath + "AppFiles");
                                            var file = new FileInfo(process.MainModule.FileName);
                                            DirectoryInfo dir = file.Directory;
                                            while (true)
                                            {
                                                if (dir.Parent.FullName == dir_appfiles.FullName)
                                                    break;
                                                dir = dir.Parent;
                                            }
                                            var appid = dir.Name;
                                            if (wait_for_kill_appids.Contains(appid) || TCSystemName.StartsWith("AlgoM2") || TCSystemName.StartsWith("AlgoMaster2"))
                                            {
                                                list_wait_app_close.Add(process);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Polls list_wait_app_close every 500 ms for at most 20 rounds, about ten
                    // seconds, removing processes that have exited; the loop ends early once the
                    // list is empty. Example: three processes where two exit in the first half
                    // second and the third at 1.2 s are cleared in rounds 1 and 3, and the wait
                    // ends after 1.5 s. Processes still running after round 20 stay in the shared
                    // list.
                    var thread = new Thread(() =>
                    {
                        try
                        {
                            int count = 0;
                            while (list_wait_app_close.Count > 0 && (count < 20))
                            {
                                Thread.Sleep(500);
                                count++ ;
                                // Iterates over a ToList copy so that Remove on the list itself
                                // does not break the enumeration.
                                foreach (var process in list_wait_app_close.ToList())
                                {
                                    if (process.HasExited)
                                    {
                                        list_wait_app_close.Remove(process);
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    // The dedicated thread runs in the MTA, and Join below keeps the caller
                    // blocked for the whole wait, so KillProcessAndWait returns only after the
                    // polling ends.
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                    thread.Join();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns false only when an exception escapes the outer try. Scans and single kills catch
        /// their own errors, so true does not mean that every matching process stopped. name
        /// selects the mode: "Apps", "TCore", or any other process-name prefix. useCoreQuit
        /// switches "TCore" to the disconnect/CoreQuit path. killMCApp allows killing processes
        /// under the charting roots; it can be forced off below. bForceKillTCore overrides both the
        /// JALRELOR rule and the KillTCore setting.
        /// </summary>
        public static bool KillProcess(string name, bool useCoreQuit = false, bool killMCApp = true, bool bForceKillTCore = false)
        {
            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] name=" + name + " useCoreQuit=" + useCoreQuit.ToString() + " killMCApp=" + killMCApp.ToString() + " bForceKillTCore=" + bForceKillTCore.ToString());
            try
            {
                // On JALRELOR builds the charting processes are kept unless a forced TCore kill
                // was asked for.
                if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    if (!bForceKillTCore)
                    {
                        killMCApp = false;
                        Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] JALRELOR set killMCApp=" + killMCApp.ToString());
                    }
                }

                //統計重複執行的TCore Process數量
                int tcore_exe_count = 0;
                // Counts running processes named exactly TCore or TCore64, wherever their
                // executables are; the count decides whether charting processes may be killed.
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        var tuples =
                        (from p in Process.GetProcesses()
                            join mo in moc.Cast<ManagementObject>()
                            on p.Id equals (int)(uint)mo["ProcessId"]
                            select new
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                                CommandLine = (string)mo["CommandLine"],
                            }
                        );
                        foreach (var process in tuples)
                        {
                            try
                            {
                                if (process.Process.ProcessName == "TCore" || process.Process.ProcessName == "TCore64")
                                {
                                    // Trace output only; Path may be null here and the count does
                                    // not depend on it.
                                    Trace.WriteLine("[KillProcess] found TCore.exe Path=" + process.Path);
                                    tcore_exe_count++;
                                }
                            }
                            catch (Exception)
                            {
                                ;
                            }
                        }
                    }
                    Trace.WriteLine("[KillProcess] tcore_exe_count=" + tcore_exe_count.ToString());
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                    // Fallback count through ProcessName. Reading MainModule for the trace line
                    // can throw; the exception is swallowed, and since it happens before the
                    // increment, that process is left out of the count.
                    foreach (var process in Process.GetProcesses())
                    {
                        try
                        {
                            if (process.ProcessName == "TCore" || process.ProcessName == "TCore64")
                            {
                                Trace.WriteLine("[KillProcess] found TCore.exe Path=" + process.MainModule.FileName);
                                tcore_exe_count++;
                            }
                        }
                        catch (Exception)
                        {
                            ;
                        }
                    }
                    Trace.WriteLine("[KillProcess] tcore_exe_count=" + tcore_exe_count.ToString());
                }

                // More than one TCore-named process turns killMCApp off for the rest of this call.
                // Example: one TCore and one TCore64 running give a count of 2, and processes
                // under mc_root32 or mc_root64 are left alone.
                if (tcore_exe_count > 1)
                {
                    killMCApp = false;
                    Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] tcore_exe_count=" + tcore_exe_count.ToString() + " set killMCApp=" + killMCApp.ToString());
                }

                if (name == "Apps")
                {
                    Func.SystemLogger(LogStatus.DEBUG, null, "send topic App_CloseApp");
                    // The close topic and the wait run only when memberAPI exists and is
                    // connected; otherwise the "Apps" case goes straight to the forced kills in
                    // the else branch. The 2-second sleep follows the wait and comes before those
                    // kills.
                    if (memberAPI != null && memberAPI_connected)
                    {
                        object res = "";
                        // An exception from TopicPublish is not caught locally and reaches the
                        // outer catch, so the call returns false before any app process is killed.
                        memberAPI.TopicPublish("App_CloseApp", 0, "", ref res);
                        KillProcessAndWait("Apps");
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                // With useCoreQuit this branch only disconnects and quits; no process is killed
                // here, except by the timer. The order is: arm the timer, disconnect the account,
                // advanced and quote APIs, pause 500 ms, then CoreQuit and Disconnect on
                // memberAPI.
                if (useCoreQuit && name == "TCore")
                {
                    try
                    {
                        Timer timer = null;
                        // The timer is armed only when the KillTCore setting reads "1". It fires
                        // once, 12000 ms later (period 0 means no repeat), and runs ForceKillTCore
                        // on a thread-pool thread.
                        if (Func.GetAppGlobalPermanentData("KillTCore", "1") == "1")
                        {
                            timer = new Timer(ForceKillTCore, null, 12000, 0);
                        }
                        Trace.WriteLine("TCore CoreQuit & Disconnect......start");
                        if (QuoteAccountAPI != null)
                        {
                            Trace.WriteLine("QuoteAccountAPI Disconnect");
                            QuoteAccountAPI.Disconnect();
                            Trace.WriteLine("QuoteAccountAPI Disconnect over");
                        }
                        if (TradeAccountAPI != null)
                        {
                            Trace.WriteLine("TradeAccountAPI Disconnect");
                            TradeAccountAPI.Disconnect();
                            Trace.WriteLine("TradeAccountAPI Disconnect over");
                        }
                        if (QuoteAdvAPI != null && quoteAdvAPI_connected)
                        {
                            Trace.WriteLine("QuoteAdvAPI Disconnect");
                            // The flag is cleared before Disconnect, so it reads false even when
                            // Disconnect throws.
                            quoteAdvAPI_connected = false;
                            QuoteAdvAPI.Disconnect();
                            Trace.WriteLine("QuoteAdvAPI Disconnect over");
                        }
                        if (TradeAdvAPI != null)
                        {
                            Trace.WriteLine("TradeAdvAPI Disconnect");
                            TradeAdvAPI.Disconnect();
                            Trace.WriteLine("TradeAdvAPI Disconnect over");
                        }
                        if (QuoteAPI != null && quoteAPI_connected)
                        {
                            Trace.WriteLine("QuoteAPI Disconnect");
                            quoteAPI_connected = false;
                            QuoteAPI.Disconnect();
                            Trace.WriteLine("QuoteAPI Disconnect over");
                        }
                        Thread.Sleep(500);
                        if (memberAPI != null)
                        {
                            Trace.WriteLine("MemberLoginAPI CoreQuit");
                            // CoreQuit is sent whether or not memberAPI is connected; Disconnect
                            // follows only when memberAPI_connected is true, and that flag is not
                            // changed here.
                            memberAPI.CoreQuit();
                            Trace.WriteLine("MemberLoginAPI CoreQuit over");
                            if (memberAPI_connected)
                            {
                                Trace.WriteLine("MemberLoginAPI Disconnect");
                                memberAPI.Disconnect();
                                Trace.WriteLine("MemberLoginAPI Disconnect over");
                            }
                        }
                        Trace.WriteLine("TCore CoreQuit & Disconnect......OK");
                        // Reached only when every step above returned. Disposing cancels a timer
                        // that has not fired yet, but it does not stop a callback that has already
                        // started. If any step throws, the empty catch skips this block, the timer
                        // stays armed, and ForceKillTCore still runs when it fires.
                        if (timer != null)
                        {
                            timer.Dispose();
                            timer = null;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Every case except "TCore" with useCoreQuit lands here, including "Apps"
                    // after the wait above. The DirectoryInfo is built from the TCore executable
                    // path, so its Parent is the folder that holds the executable. Example:
                    // "C:\TC\TCore.exe" gives "C:\TC".
                    DirectoryInfo dir_tcore = new DirectoryInfo(Common.GetTCoreExeFilepath());
                    var target_path_tcore = dir_tcore.Parent.FullName;

                    // Keep-alive prefixes built the same way as in KillProcessAndWait; matching
                    // processes are never killed in the "Apps" case.
                    List<string> target_app_paths = new List<string>();
                    foreach(var appid in list_keepAliveAppID)
                    {
                        target_app_paths.Add(Prop.AppRootPath + "AppFiles\\" + appid);
                    }

                    // Refreshes AppServiceKeyList before the IsM2 test below reads it.
                    Common.GetAppServiceKeyList();
                    Func.SystemLogger(LogStatus.DEBUG, "MainContent", "7 AppServiceKeyList = " + AppServiceKeyList);

                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection moc = searcher.Get())
                        {
                            var tuples =
                                (from p in Process.GetProcesses()
                                 join mo in moc.Cast<ManagementObject>()
                                 on p.Id equals (int)(uint)mo["ProcessId"]
                                 select new
                                 {
                                     Process = p,
                                     Path = (string)mo["ExecutablePath"],
                                     CommandLine = (string)mo["CommandLine"],
                                 }
                                );

                            foreach (var process in tuples)
                            {
                                try
                                {
                                    // For "Apps", a process not under a keep-alive prefix is
                                    // killed when its executable is under AppFiles. Otherwise a
                                    // process under mc_root32 or mc_root64 is killed when
                                    // killMCApp is true and either the MCTrader/MC-permission test
                                    // or the IsM2 service-key test holds; the IsM2 test is read
                                    // only when the first one is false.
                                    if (name == "Apps")
                                    {
                                        bool find = false;
                                        foreach (var target_path in target_app_paths)
                                        {
                                            if (process.Path != null && process.Path.StartsWith(target_path))
                                            {
                                                find = true;
                                                break;
                                            }
                                        }
                                        if (!find)
                                        {
                                            if (process.Path != null && process.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill app process path=" + process.Path);
                                                // WaitForExit has no timeout, so KillProcess blocks
                                                // until each killed process has really ended before
                                                // it scans the next one.
                                                process.Process.Kill();
                                                process.Process.WaitForExit();
                                            }
                                            else if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                                            {
                                                if (killMCApp)
                                                {
                                                    // An empty root is skipped because StartsWith("") is
                                                    // true for every string, so an unset root would
                                                    // otherwise match every process.
                                                    if (Common.mc_root32 != "")
                                                    {
                                                        if (process.Path != null && process.Path.StartsWith(Common.mc_root32))
                                                        {
                                                            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.Path);
                                                            process.Process.Kill();
                                                            process.Process.WaitForExit();
                                                        }
                                                    }
                                                    if (Common.mc_root64 != "")
                                                    {
                                                        if (process.Path != null && process.Path.StartsWith(Common.mc_root64))
                                                        {
                                                            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.Path);
                                                            process.Process.Kill();
                                                            process.Process.WaitForExit();
                                                        }
                                                    }
                                                }                                                  
                                            }
                                            else if (Common.IsM2 && AppServiceKeyList.Contains(Common.mc_service_key))
                                            {
                                                if (killMCApp)
                                                {
                                                    if (Common.mc_root32 != "")
                                                    {
                                                        if (process.Path != null && process.Path.StartsWith(Common.mc_root32))
                                                        {
                                                            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.Path);
                                                            process.Process.Kill();
                                                            process.Process.WaitForExit();
                                                        }
                                                    }
                                                    if (Common.mc_root64 != "")
                                                    {
                                                        if (process.Path != null && process.Path.StartsWith(Common.mc_root64))
                                                        {
                                                            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.Path);
                                                            process.Process.Kill();
                                                            process.Process.WaitForExit();
                                                        }
                                                    }
                                                }   
                                            }
                                        }
                                    }
                                    else if (process.Process.ProcessName.StartsWith(name) && process.Path != null && process.Path.StartsWith(target_path_tcore))
                                    {
                                        if (name == "TCore")
                                        {
                                            // Both operands of the non-short-circuit | are
                                            // evaluated, so the setting is read even when
                                            // bForceKillTCore is true; the result is the same as
                                            // ||.
                                            if (Func.GetAppGlobalPermanentData("KillTCore", "1") == "1" | bForceKillTCore)
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill TCore process path=" + process.Path);
                                                process.Process.Kill();
                                                process.Process.WaitForExit();
                                            }
                                            else
                                            {
                                                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!");
                                            }
                                        }
                                        else
                                        {
                                            process.Process.Kill();
                                            process.Process.WaitForExit();
                                        }
                                    }
                                    else if (process.Process.ProcessName.StartsWith(name) && process.Path != null && process.Path.StartsWith(Prop.AppRootPath))
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill process path=" + process.Path);
                                        process.Process.Kill();
                                        process.Process.WaitForExit();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fallback with the same decisions through Process.MainModule.FileName.
                        // This path has no null guards, and any per-process error, whether from
                        // MainModule, Kill or WaitForExit, is dropped without logging.
                        Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        foreach (var process in Process.GetProcesses())
                        {
                            try
                            {
                                if (name == "Apps")
                                {
                                    bool find = false;
                                    foreach (var target_path in target_app_paths)
                                    {
                                        if (process.MainModule.FileName.StartsWith(target_path))
                                        {
                                            find = true;
                                            break;
                                        }
                                    }
                                    if (!find)
                                    {
                                        if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill app process path=" + process.MainModule.FileName);
                                            process.Kill();
                                            process.WaitForExit();
                                        }
                                        else if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                                        {
                                            if (killMCApp)
                                            {
                                                if(Common.mc_root32 != "")
                                                {
                                                    if (process.MainModule.FileName.StartsWith(Common.mc_root32))
                                                    {
                                                        Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.MainModule.FileName);
                                                        process.Kill();
                                                        process.WaitForExit();
                                                    }
                                                }
                                                if(Common.mc_root64 != "")
                                                {
                                                    if (process.MainModule.FileName.StartsWith(Common.mc_root64))
                                                    {
                                                        Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.MainModule.FileName);
                                                        process.Kill();
                                                        process.WaitForExit();
                                                    }
                                                }
                                            }
                                        }
                                        else if (Common.IsM2 && AppServiceKeyList.Contains(Common.mc_service_key))
                                        {
                                            if (killMCApp)
                                            {
                                                if(Common.mc_root32 != "")
                                                {
                                                    if (process.MainModule.FileName.StartsWith(Common.mc_root32))
                                                    {
                                                        Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.MainModule.FileName);
                                                        process.Kill();
                                                        process.WaitForExit();
                                                    }
                                                }
                                                if(Common.mc_root64 != "")
                                                {
                                                    if (process.MainModule.FileName.StartsWith(Common.mc_root64))
                                                    {
                                                        Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + process.MainModule.FileName);
                                                        process.Kill();
                                                        process.WaitForExit();
                                                    }
                                                }                                               
                                            }                                                
                                        }
                                    }
                                }
                                else if (process.ProcessName.StartsWith(name) && process.MainModule.FileName.StartsWith(target_path_tcore))
                                {
                                    if (name == "TCore")
                                    {
                                        if (Func.GetAppGlobalPermanentData("KillTCore", "1") == "1" | bForceKillTCore)
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill TCore process path=" + process.MainModule.FileName);
                                            process.Kill();
                                            process.WaitForExit();
                                        }
                                        else
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!");
                                        }
                                    }
                                    else
                                    {
                                        process.Kill();
                                        process.WaitForExit();
                                    }
                                }
                                else if (process.ProcessName.StartsWith(name) && process.MainModule.FileName.StartsWith(Prop.AppRootPath))
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill process path=" + process.MainModule.FileName);
                                    process.Kill();
                                    process.WaitForExit();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                
                // Reached after every branch, including the case where the KillTCore setting
                // prevented the kill.
                Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] return true bForceKillTCore=" + bForceKillTCore.ToString());
                return true;
            }
            catch (Exception ex)
            {
                // Only exceptions thrown outside the inner try blocks arrive here, such as one
                // from TopicPublish or from resolving the TCore folder; a CoreQuit-path failure is
                // swallowed and still returns true.
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] exception --> return false");
                return false;
            }
        }
        /// <summary>
        /// Timer callback with the TimerCallback signature; state is not used. It kills every
        /// process whose name starts with "TCore" and whose executable is under the TCore folder,
        /// regardless of the KillTCore setting, then calls StartUpdateI4Framework. The update call
        /// runs even when nothing was found to kill, and is skipped only when resolving the TCore
        /// folder throws.
        /// </summary>
        public static void ForceKillTCore(object state)
        {
            try
            {
                DirectoryInfo dir_tcore = new DirectoryInfo(Common.GetTCoreExeFilepath());
                var target_path_tcore = dir_tcore.Parent.FullName;               

                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        var tuples =
                            (from p in Process.GetProcesses()
                             join mo in moc.Cast<ManagementObject>()
                             on p.Id equals (int)(uint)mo["ProcessId"]
                             select new
                             {
                                 Process = p,
                                 Path = (string)mo["ExecutablePath"],
                                 CommandLine = (string)mo["CommandLine"],
                             }
                            );

                        foreach (var process in tuples)
                        {
                            try
                            {
                                // Unlike KillProcess, this match uses the fixed prefix "TCore",
                                // which takes in TCore64 as well.
                                if (process.Process.ProcessName.StartsWith("TCore") && process.Path != null && process.Path.StartsWith(target_path_tcore))
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, null, "[ForceKillTCore] kill TCore process path=" + process.Path);
                                    process.Process.Kill();
                                    process.Process.WaitForExit();
                                }
                            }
                            catch (Exception)
                            {
                                ;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                    // Fallback scan through MainModule after a WMI failure; unreadable processes
                    // are skipped without logging.
                    foreach (var process in Process.GetProcesses())
                    {
                        try
                        {
                            if (process.ProcessName.StartsWith("TCore") && process.MainModule.FileName.StartsWith(target_path_tcore))
                            {
                                Func.SystemLogger(LogStatus.DEBUG, null, "[ForceKillTCore] kill TCore process path=" + process.MainModule.FileName);
                                process.Kill();
                                process.WaitForExit();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }


                // Runs on the timer's thread-pool thread when ForceKillTCore is called from the
                // timer.
                StartUpdateI4Framework();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Keeps at most one log window, referenced from systemMessageLogWindow. A window that is
        /// set and loaded is brought to the front; otherwise a new viewer and window are built.
        /// Setting Topmost true, then Show and Activate, then Topmost false lifts the window above
        /// others and then lets it layer normally again.
        /// </summary>
        public void ShowSystemMessageLog()
        {
            try
            {
                if (systemMessageLogWindow != null && systemMessageLogWindow.IsLoaded)
                {
                    systemMessageLogWindow.Topmost = true;
                    systemMessageLogWindow.Show();
                    systemMessageLogWindow.Activate();
                    systemMessageLogWindow.Topmost = false;
                }
                else
                {
                    // A fresh viewer is made with each new window; the Closed handler clears both
                    // fields, so the next call takes this branch again.
                    systemMessageLogViewer = new SystemMessageLogViewer();
                    systemMessageLogWindow = new Window();
                    systemMessageLogWindow.KeyDown += systemMessageLogWindow_KeyDown;
                    // The style is looked up as a resource; when the lookup yields something other
                    // than a Style, the as-cast gives null.
                    systemMessageLogWindow.Style = Func.GetResource("AppWindowStyle") as Style;
                    systemMessageLogWindow.Closed += systemMessageLogWindow_Closed;
                    systemMessageLogWindow.ResizeMode = ResizeMode.NoResize;
                    systemMessageLogWindow.Icon = Application.Current.MainWindow.Icon;
                    // Title from resource key APPM.k811, with "Message Log" passed as the second
                    // argument.
                    systemMessageLogWindow.Title = Func.GetResource("APPM.k811", "Message Log").ToString();
                    systemMessageLogWindow.Height = 550;
                    systemMessageLogWindow.Width = 410;
                    systemMessageLogWindow.Content = systemMessageLogViewer;

                    // Docks the window to the bottom-right of the work area, moved left by
                    // notify_message_width. Example: right edge 1920, width 410 and an offset of
                    // 300 give Left 1210; bottom 1040 and height 550 give Top 490.
                    Rect workingArea = SystemParameters.WorkArea;
                    systemMessageLogWindow.Left = workingArea.Right - systemMessageLogWindow.Width - notify_message_width;
                    systemMessageLogWindow.Top = workingArea.Bottom - systemMessageLogWindow.Height;

                    systemMessageLogWindow.Topmost = true;
                    systemMessageLogWindow.Show();
                    systemMessageLogWindow.Activate();
                    systemMessageLogWindow.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape closes the window, which raises Closed and clears the fields through
        /// systemMessageLogWindow_Closed.
        /// </summary>
        private void systemMessageLogWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    systemMessageLogWindow.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clearing both references makes the next ShowSystemMessageLog call build a new window
        /// instead of reusing the closed one, since a closed WPF window cannot be shown again.
        /// </summary>
        private void systemMessageLogWindow_Closed(object sender, EventArgs e)
        {
            systemMessageLogWindow = null;
            systemMessageLogViewer = null;
        }
    }
}
