/*
 * Launches an installed app from its executable path after a chain of gate checks, and records the
 * started process in the control's shared dictionaries. ExecuteApp reads the app's AppInfo.xml
 * map; unless the id is Master2, it refuses apps whose service key is not in the service key list,
 * and it hands the request to an existing list item when that item is busy. When restoreOpenApp is
 * false and the executable exists, it also checks the exe config, run key, instance limit, forced
 * and optional updates, and runs any pre-execute and after-install helpers. It then reuses a
 * pooled silent window, opens a URL, or starts a process. On success it maps the new process id to
 * its uid, app id, launch snapshot and layout, so the Exited handler and other members can look
 * the process up by id.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using TCoreAPI;
using GarviRex;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;
using System.Windows.Interop;
using Application = System.Windows.Application;

namespace APPManager
{
	public partial class MainContent : System.Windows.Controls.UserControl, IComponentConnector
	{
        #region 執行程式
        /// <summary>
        /// Callers pass the executable path and app identity, and every other argument is optional.
        /// exec_param is a comma-separated list of KEY=VALUE pairs; WINTYPE, WINNAME, SILENTMODE
        /// and PID are read here, and the whole string is also appended to the child's command
        /// line. The method returns nothing. Success shows only as new entries in the pid-keyed
        /// dictionaries, and each failed check returns early, usually after a modal dialog. It
        /// creates and shows WPF windows, so it must run on a thread that may own them.
        /// </summary>
        public void ExecuteApp(string exeFileName, string appId, string appCate, string timeStamp, string appName = "App", bool restoreOpenApp = false, string force_update = "0", bool askUpdate = true, MainContent.layout_appid app = null, DialogWindow loadingWin = null, string uid = "", string exec_param = "", bool setOwner = true, bool registerTCore=false, string layout_name="", bool doNotShowLoading=false)
		{
			Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] start " + appId + " layout_name = " + layout_name);
            try
            {
            // The display name registered for appId takes precedence over the appName argument.
            // This is the name every dialog below shows.
            if (dict_appName.ContainsKey(appId)) {
                appName = dict_appName[appId];
            }

            // silent_mode stays 0 unless exec_param asks for 1 or 2. Mode 0 allows the error
            // dialogs and may reuse a pooled window. Modes 1 and 2 start the process without
            // activating it: mode 1 ties it to a live parent, and mode 2 adds it to the per-app
            // pool of waiting windows. windowType stays null unless a child window is requested,
            // and a non-null value skips the optional update prompt and the loading dialog.
            int silent_mode = 0;
            string windowType = null;
            // Snapshot of the call's arguments, stored under the new process id near the end. It
            // is built before the WINNAME suffix is added, so _appName holds the base display
            // name. It is also built before uid is generated, so _uid is whatever the caller
            // passed.
            struct_ExecuteApp execParam = new struct_ExecuteApp
            {
                _exeFileName = exeFileName,
                _appId = appId,
                _appCate = appCate,
                _timeStamp = timeStamp,
                _appName = appName,
                _restoreOpenApp = restoreOpenApp,
                _force_update = force_update,
                _askUpdate = askUpdate,
                _app = app,
                _loadingWin = loadingWin,
                _uid = uid,
                _exec_param = exec_param,
                _setOwner = setOwner,
                _registerTCore = registerTCore,
                _layout_name = layout_name,
                _doNotShowLoading = doNotShowLoading
            };
            // Parsing errors here are swallowed so a malformed exec_param cannot stop the launch;
            // whatever was set before the error stands.
            try
            {
                if (!string.IsNullOrEmpty(exec_param))
                {
                    // This is a plain substring test, so WINTYPE=CHILD matches anywhere in the
                    // string. For exec_param "WINTYPE=CHILD,WINNAME=Quote", windowType becomes
                    // CHILD and the loop below turns appName "App" into "App - Quote".
                    if (exec_param.Contains("WINTYPE=CHILD"))
                    {
                        windowType = "CHILD";

                        string[] arr = exec_param.Split(new string[] { "," }, StringSplitOptions.None);
                        foreach (string s in arr)
                        {
                            // Each pair is split on every '=', so a value that itself contains '='
                            // keeps only its first piece in arr2[1]. The key match ignores case.
                            // The scan stops at the first WINNAME even when its value is empty,
                            // and an empty value leaves appName unchanged.
                            string[] arr2 = s.Split(new string[] { "=" }, StringSplitOptions.None);
                            if (arr2.Length > 1)
                            {
                                if (arr2[0].ToUpper() == "WINNAME")
                                {
                                    if (!string.IsNullOrEmpty(arr2[1]))
                                    {
                                        appName = appName + " - " + arr2[1];
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    // SILENTMODE=1 is tested first, so if both settings appear the mode is 1. Any
                    // other value leaves the mode at 0.
                    if (exec_param.Contains("SILENTMODE=1"))
                    {
                        silent_mode = 1;
                    }
                    else if (exec_param.Contains("SILENTMODE=2"))
                    {
                        silent_mode = 2;
                    }
                }
            }
            catch (Exception) { }

            // The service key list is reloaded before each launch so the comparison below uses the
            // list as it is now. Its content is written to the log.
            Common.GetAppServiceKeyList();
            Func.SystemLogger(Define.LogStatus.通知, this, "1 AppServiceKeyList = "+AppServiceKeyList);
            // Reads the app's AppInfo.xml from AppFilesPath + appId + "\AppInfo.xml" into a
            // key/value map. The result can be null, and several checks below test for that.
            Property<string, string> dictInfo = AppInfo.GetAppInfoMap(AppFilesPath + appId + "\\AppInfo.xml", this, true);
            // Master2 bypasses both the service key check and the hand-off to an existing list
            // item.
            if (appId != "Master2")
            {
                if (dictInfo != null && dictInfo.ContainsKey("ServiceKey"))
                {
                    // Decrypts the stored key; when that yields null or empty, the stored text is
                    // used as written. AppInfo may therefore hold the key either encrypted or in
                    // plain form. The same two-step read appears wherever ServiceKey is read
                    // below.
                    string ServiceKeyDec = Common.RSADecrypt(dictInfo["ServiceKey"].ToString());
                    if (string.IsNullOrEmpty(ServiceKeyDec))
                    {
                        ServiceKeyDec = dictInfo["ServiceKey"].ToString();
                    }
                    // An app whose key is empty or absent from AppServiceKeyList is not launched
                    // in any mode. For example, a decrypted key K9 that is not in the list shows
                    // dialog 53 and returns; doNotShowLoading or a silent mode suppresses the
                    // dialog but still returns. When AppInfo has no ServiceKey entry, this check
                    // is skipped.
                    if (string.IsNullOrEmpty(ServiceKeyDec) || !AppServiceKeyList.Contains(ServiceKeyDec))
                    {
                        if (!doNotShowLoading && silent_mode==0)
                        {
                            var loginDialog1 = new DialogWindow(53, true, appName, "", true);
                            try
                            {
                                // Shared dialog placement pattern. The dialog is owned by the main
                                // window only when that window is meant to be shown and has
                                // loaded, and it is centered on screen for postfix 4. If reading
                                // Application.Current.MainWindow throws, the dialog is instead
                                // centered, given its own taskbar button and titled from resources
                                // plus the culture postfix, so it can still be found without an
                                // owner. The same block is repeated for each dialog below.
                                if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                                {
                                    loginDialog1.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    loginDialog1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception) {
                                loginDialog1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                loginDialog1.ShowInTaskbar = true;
                                loginDialog1.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                            }
                            // ShowDialog blocks until the user closes the dialog.
                            // GrayWindow(false) is then called before returning.
                            loginDialog1.ShowDialog();
                            GrayWindow(false);
                        }
                        return;
                    }
                }

                // The hand-off to a busy list item happens only in these layouts. Each child of
                // the panel is cast to AppListItemSmall.
                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // 視窗已開啟啥事都不做
                    foreach (AppListItemSmall appListItemSmall in AppManagement.self.stackPanel.Children)
                    {
                        // Only the first item with a matching appId matters. If that item is idle
                        // (not updating, cancel button hidden, not queued for update), the loop
                        // breaks and the launch continues below. Otherwise the request is handed
                        // to the item and this call returns.
                        if (appListItemSmall != null && appListItemSmall.appId == appId)
                        {
                            if (!appListItemSmall.isUpdateing && (appListItemSmall.btn_cancel.Visibility != Visibility.Visible) && !update_queue.Contains(appId))
                            {
                                break;
                            }
                            else
                            {
                                // 直接點可執行程式
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    // Locks are taken in the order appId, then exec_param, then
                                    // hash_waitToExec_app. Other code that locks the same objects
                                    // together has to follow this order to avoid deadlock.
                                    lock (appId)
                                    {
                                        lock (exec_param)
                                        {
                                            lock (this.hash_waitToExec_app)
                                            {
                                                try
                                                {
                                                    hash_waitToExec_app[appId] = appId;
                                                    if (!exec_param.Contains("WINTYPE=CHILD"))
                                                    {
                                                        appListItemSmall.DoExecute(exeFileName, true, doNotShowLoading, exec_param, false);
                                                    }
                                                    else
                                                    {
                                                        appListItemSmall.DoExecute(exeFileName, false, doNotShowLoading, exec_param, false);
                                                    }
                                                    this.LogUpload(appId, "APP_START");
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                    }
                                }));
                                return;
                            }
                        }
                    }
                }
            }
			
			// appServiceKey comes from the exe config, falling back to AppInfo, and is used only
			// for the RUNKEY hash. infoServiceKey comes from AppInfo and is passed on the command
			// line. url_app and _url select the URL branch further down; _url stays "0" unless
			// AppInfo has a URL entry.
			string appServiceKey = ""; // 用此金鑰在 ServiceKeyList.AppServiceKey 找到對應記錄依權限
			string infoServiceKey = "";
			string url_app = "";
            string _url = "0";
            // Every check from here through the after-install step runs only for a new launch of
            // an executable that exists. With restoreOpenApp set, or a missing file, the method
            // goes straight to UpdateXPL and the launch stage.
            if (!restoreOpenApp && System.IO.File.Exists(exeFileName))
            {
                // The config file sits next to the executable, so App.exe is paired with
                // App.exe.config. Without that file the else branch below applies: it reads
                // AppInfo the same way but skips the RUNKEY check and never sets appServiceKey.
                var exeConfigPath = exeFileName + ".config";
                if (System.IO.File.Exists(exeConfigPath))
                {
                    try
                    {
                        // Finds the first setting element named ServiceKey anywhere in the config;
                        // its value child holds the key.
                        var element = XDocument.Load(exeConfigPath).Descendants("setting")
                        .Where(e => (string)e.Attribute("name") == "ServiceKey")
                        .FirstOrDefault();
                        // A config without that setting falls back to the AppInfo ServiceKey.
                        if (element == null)
                        {
                            if (dictInfo.ContainsKey("ServiceKey"))
                            {
                                appServiceKey = Common.RSADecrypt(dictInfo["ServiceKey"].ToString());
                                if (string.IsNullOrEmpty(appServiceKey))
                                {
                                    appServiceKey = dictInfo["ServiceKey"].ToString();
                                }
                            }
                        }
                        else
                        {
                            appServiceKey = Common.RSADecrypt(element.Element("value").Value);
                            if (string.IsNullOrEmpty(appServiceKey))
                            {
                                appServiceKey = element.Element("value").Value;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in the config read shows dialog 99 and stops. Examples are
                        // malformed XML, or a setting with no value child, where Element returns
                        // null and reading .Value throws. Unlike the other checks, this dialog is
                        // shown in every silent mode.
                        var invalidConfigDialog = new DialogWindow(99, true, appName, "", true);
                        try
                        {
                            if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                            {
                                invalidConfigDialog.Owner = Application.Current.MainWindow;
                            }
                            if (MainWindowPostfix == "4")
                            {
                                invalidConfigDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception) {
                            invalidConfigDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            invalidConfigDialog.ShowInTaskbar = true;
                            invalidConfigDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                        }
                        invalidConfigDialog.ShowDialog();
                        return;
                    }

                    // When AppInfo could not be read, normal mode shows dialog 11 and calls
                    // ReDownloadErrorApp for this app. In silent modes the method just returns.
                    if (dictInfo == null)
                    {
                        if (silent_mode == 0)
                        {
                            var invalidAppInfoDialog = new DialogWindow(11, true, appName, "", true);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                                {
                                    invalidAppInfoDialog.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    invalidAppInfoDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                invalidAppInfoDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                invalidAppInfoDialog.ShowInTaskbar = true;
                                invalidAppInfoDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                            }
                            invalidAppInfoDialog.ShowDialog();
                            this.ReDownloadErrorApp(appId);
                        }
                        return;
                    }

                    // An app flagged COMINGSOON=1 is not launched and no dialog is shown.
                    if (dictInfo.ContainsKey("COMINGSOON") && dictInfo["COMINGSOON"] == "1")
                    {
                        return;
                    }

                    if (dictInfo.ContainsKey("APPDIR"))
                    {
                        string appPath = dictInfo["APPDIR"].ToString();
                    }

                    // A non-empty APPURL sends the launch through the URL branch later, even if
                    // the file is an executable.
                    if (dictInfo.ContainsKey("APPURL"))
                    {
                        url_app = dictInfo["APPURL"].ToString();
                    }

                    if (dictInfo.ContainsKey("URL"))
                    {
                        // URL=1 selects the login-key browser flow in the URL branch; any other
                        // value uses a plain start there.
                        _url = dictInfo["URL"].ToString();
                    }

                    if (dictInfo.ContainsKey("ServiceKey"))
                    {
                        infoServiceKey = Common.RSADecrypt(dictInfo["ServiceKey"].ToString());
                        if (string.IsNullOrEmpty(infoServiceKey))
                        {
                            infoServiceKey = dictInfo["ServiceKey"].ToString();
                        }
                    }

                    // With UseRunKey=1, every app needs a RUNKEY in AppInfo equal to
                    // Base64(MD5(UTF-8 of appId followed by appServiceKey)). For appId A7 and key
                    // K, the hash input is the bytes of "A7K". A missing RUNKEY is handled like a
                    // mismatch: dialog 10 in normal mode, then return.
                    if (this.UseRunKey == "1")
                    {
                        if (dictInfo.ContainsKey("RUNKEY"))
                        {
                            var appRunKey = dictInfo["RUNKEY"].ToString();
                            var AppInfoKeyData = Encoding.UTF8.GetBytes(appId + appServiceKey);
                            var AppInfoKey = Convert.ToBase64String(MD5.Create().ComputeHash(AppInfoKeyData));

                            if (appRunKey != AppInfoKey)
                            {
                                if (silent_mode == 0)
                                {
                                    var invalidAppInfoKeyDialog = new DialogWindow(10, true, appName, "", true);
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                                        {
                                            invalidAppInfoKeyDialog.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainWindowPostfix == "4")
                                        {
                                            invalidAppInfoKeyDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        invalidAppInfoKeyDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        invalidAppInfoKeyDialog.ShowInTaskbar = true;
                                        invalidAppInfoKeyDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                    }
                                    invalidAppInfoKeyDialog.ShowDialog();
                                }
                                return;
                            }
                        }
                        else {
                            if (silent_mode == 0)
                            {
                                var invalidAppInfoKeyDialog = new DialogWindow(10, true, appName, "", true);
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                                    {
                                        invalidAppInfoKeyDialog.Owner = Application.Current.MainWindow;
                                    }
                                    if (MainWindowPostfix == "4")
                                    {
                                        invalidAppInfoKeyDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    invalidAppInfoKeyDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    invalidAppInfoKeyDialog.ShowInTaskbar = true;
                                    invalidAppInfoKeyDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                }
                                invalidAppInfoKeyDialog.ShowDialog();
                            }
                            return;
                        }
                    }
                }
                else {
                    // Without an exe config, the same AppInfo values are read. However, a null
                    // AppInfo returns without any dialog, even in normal mode, and no RUNKEY check
                    // is done.
                    if (dictInfo == null)
                    {
                        return;
                    }

                    if (dictInfo.ContainsKey("COMINGSOON") && dictInfo["COMINGSOON"] == "1")
                    {
                        return;
                    }

                    if (dictInfo.ContainsKey("APPDIR"))
                    {
                        string appPath = dictInfo["APPDIR"].ToString();
                    }

                    if (dictInfo.ContainsKey("APPURL"))
                    {
                        url_app = dictInfo["APPURL"].ToString();
                    }

                    if (dictInfo.ContainsKey("URL"))
                    {
                        _url = dictInfo["URL"].ToString();
                    }

                    if (dictInfo.ContainsKey("ServiceKey"))
                    {
                        infoServiceKey = Common.RSADecrypt(dictInfo["ServiceKey"].ToString());
                        if (string.IsNullOrEmpty(infoServiceKey))
                        {
                            infoServiceKey = dictInfo["ServiceKey"].ToString();
                        }
                    }
                }

                // Per-app instance limit. Running processes whose executable lives under the app's
                // folder are counted, and the launch stops once the count has reached the limit.
                if (this.dict_appid_instance_limit.ContainsKey(appId))
                {
                    // Errors anywhere in this check are swallowed by the catch at its end, and the
                    // launch goes on as if under the limit.
                    try
                    {
                        int appid_count = 0;
                        try
                        {
                            // Joins Process.GetProcesses with the WMI Win32_Process rows by
                            // process id to get each executable path. WMI returns ProcessId boxed
                            // as UInt32, so it is unboxed as uint before the int conversion; a
                            // direct (int) unbox would throw.
                            using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            using (var collection = searcher.Get())
                            {
                                foreach (var item in Process.GetProcesses().Join(collection.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] }))
                                {
                                    try
                                    {
                                        // Prefix test on the path. With AppRootPath R and appId
                                        // A7, any executable under R + "AppFiles\A7" counts,
                                        // including other executables of the same app.
                                        if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId))
                                        {
                                            appid_count++;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // If the WMI query fails, the count is rebuilt from each process's
                            // MainModule. Reading MainModule throws for processes this one may not
                            // inspect; those are skipped and so not counted.
                            Func.SystemLogger(Define.LogStatus.錯誤, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            foreach (Process proc in Process.GetProcesses())
                            {
                                try
                                {
                                    if (proc.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId))
                                    {
                                        appid_count++;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                       
                        // Example: with a limit of 2 and two matching processes, 2 >= 2, so dialog
                        // 91 is shown in normal mode and the launch stops. With one matching
                        // process the launch proceeds.
                        if(appid_count >= this.dict_appid_instance_limit[appId])
                        {
                            if (silent_mode == 0)
                            {
                                var windowExceedLimitDialog = new DialogWindow(91, true, appName, "", true);
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                                    {
                                        windowExceedLimitDialog.Owner = Application.Current.MainWindow;
                                    }
                                    if (MainWindowPostfix == "4")
                                    {
                                        windowExceedLimitDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception)
                                {
                                    windowExceedLimitDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    windowExceedLimitDialog.ShowInTaskbar = true;
                                    windowExceedLimitDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                }
                                windowExceedLimitDialog.ShowDialog();
                            }
                            return;
                        }
                    }
                    catch (Exception) { }
                }

            // 強制升級
            Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] " + appId + " dict_force_update.count=" + dict_force_update.Count);
            // Forced update: dict_force_update maps appId to a required version. The launch is
            // blocked when AppInfo's APPVER is empty or when CompareVersion2(required, current)
            // returns true. Otherwise the entry is removed so later launches skip this check.
            if (dict_force_update.ContainsKey(appId))
            {
                var appVer_force = dict_force_update[appId];
                var appVer_curr = dictInfo["APPVER"];
                Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] " + appId + " app_curr_ver=" + appVer_curr + " app_force_ver=" + appVer_force);
                if (string.IsNullOrEmpty(appVer_curr) || ((!string.IsNullOrEmpty(appVer_force) && CompareVersion2(appVer_force, appVer_curr))))
                {
                    Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] " + appId + " 強制更新 " + appVer_force);

                    // Update dialog 2 is given the app identity and file fields. Here the fourth
                    // argument is "1", while the optional update prompt below passes the caller's
                    // force_update.
                    var loginDialog3 = new DialogWindow(2, true, appName, "1", true);
                    loginDialog3.appId = appId;
                    loginDialog3.appName = appName;
                    loginDialog3.ExeFileName = exeFileName;
                    loginDialog3.appCate = appCate;
                    loginDialog3.timeStamp = timeStamp;
                    try
                    {
                        if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                        {
                            loginDialog3.Owner = Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            loginDialog3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        loginDialog3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        loginDialog3.ShowInTaskbar = true;
                        loginDialog3.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                    }
                    // Postfix 4 keeps the update dialog above other windows.
                    if (MainWindowPostfix == "4")
                    {
                        loginDialog3.Topmost = true;
                    }
                    loginDialog3.ShowDialog();

                    // Marks appId as waiting to run before the update starts. This is the same
                    // mark a successful launch removes near the end.
                    hash_waitToExec_app[appId] = appId;

                    // The update is started through the first list item with this appId. Newer
                    // layouts call DoUpdate with the required version on an AppListItemSmall;
                    // otherwise the classic AppListItem in AppList.self.stackPanel1 is used.
                    // Nothing is launched in this call either way.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        GrayWindow(false);
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if (item.appId == appId)
                            {
                                item.DoUpdate(appVer_force, 2, true, false, false, true);
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in AppList.self.stackPanel1.Children)
                        {
                            var appitem = item as AppListItem;
                            if (appitem != null && appitem.appId == appId)
                            {
                                appitem.DoUpdate(2, true, false);
                                break;
                            }
                        }
                    }

                    return;
                }
                else {
                    dict_force_update.Remove(appId);
                    Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] "+appId + " 目前版本比強制更新版本還要新 --> 移除 dict_force_update");
                }
            }
            else if (askUpdate && this.hash_update_app.Contains(appId) && string.IsNullOrEmpty(windowType))
            {
                // This optional update prompt is reached only when askUpdate is set, appId is in
                // hash_update_app and the request is not for a child window. The main window is
                // first shown and activated unless it is hidden or postfix 4 is used. Either
                // topmost setting then makes it topmost.
                if (MainWindowPostfix != "4" && DoNotShowMainWindow != "1")
                {
                    Prop.MainWindow.Show();
                    Prop.MainWindow.Activate();
                    if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                    {
                        Application.Current.MainWindow.Topmost = true;
                    }
                    if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                    {
                        Application.Current.MainWindow.Topmost = true;
                    }
                }

                var loginDialog2 = new DialogWindow(2, true, appName, force_update, true);
                loginDialog2.appId = appId;
                loginDialog2.appName = appName;
                loginDialog2.ExeFileName = exeFileName;
                loginDialog2.appCate = appCate;
                loginDialog2.timeStamp = timeStamp;
                try
                {
                    if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                    {
                        loginDialog2.Owner = Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        loginDialog2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception) {
                    loginDialog2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    loginDialog2.ShowInTaskbar = true;
                    loginDialog2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name")) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                }
                if (MainWindowPostfix == "4")
                {
                    loginDialog2.Topmost = true;
                }

                loginDialog2.ShowDialog();

                // DialogResult true starts the update the same way as the forced path and returns.
                // A false result, or a dialog closed without a result, lets the current version
                // launch.
                if (loginDialog2.DialogResult.HasValue)
                {
                    if (loginDialog2.DialogResult.Value == true)
                    {
                        // 有需要更新
                        hash_waitToExec_app[appId] = appId;

                        if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            GrayWindow(false);
                            foreach (AppListItemSmall item in list_appListItemSmall)
                            {
                                if (item.appId == appId)
                                {
                                    item.DoUpdate(null, 2, true, false, false, true);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (var item2 in AppList.self.stackPanel1.Children)
                            {
                                var appitem2 = item2 as AppListItem;
                                if (appitem2 != null && appitem2.appId == appId)
                                {
                                    appitem2.DoUpdate(2, true, false);
                                    break;
                                }
                            }
                        }
                        return;
                    }
                }
            }
			
			// PREEXE names a helper under the app's APPDIR. For example, appId A7, APPDIR bin and
			// PREEXE pre.exe give AppFilesPath + "A7\bin\pre.exe". It runs hidden, and WaitForExit
			// blocks this thread until it ends, on every launch that reaches here. A missing file
			// is skipped without notice.
			if (dictInfo.ContainsKey("PREEXE"))
			{
				string PreExeFilePath = AppFilesPath + appId + "\\" + dictInfo["APPDIR"] + "\\" + dictInfo["PREEXE"];
				if (System.IO.File.Exists(PreExeFilePath))
				{
					Func.SystemLogger(Define.LogStatus.通知, Application.Current, "[ExecuteApp] start pre-execute " + PreExeFilePath);
					ProcessStartInfo psInfo_PreExe = new ProcessStartInfo();
					psInfo_PreExe.FileName = PreExeFilePath;
					FileInfo fi = new FileInfo(PreExeFilePath);
					psInfo_PreExe.WorkingDirectory = fi.DirectoryName;
					psInfo_PreExe.UseShellExecute = false;
					psInfo_PreExe.WindowStyle = ProcessWindowStyle.Hidden;
					psInfo_PreExe.CreateNoWindow = true;
					// An administrator account on an OS with major version 6 or higher asks for
					// the runas verb. The same rule is applied to the main launch below.
					if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
					{
						psInfo_PreExe.Verb = "runas";
					}
					Process p = Process.Start(psInfo_PreExe);
					p.WaitForExit();
					p.Close();
					Func.SystemLogger(Define.LogStatus.通知, Application.Current, "[ExecuteApp] end pre-execute " + PreExeFilePath);
				}
			}

            // AfterInstallExe 定義後需在安裝後執行此執行檔
            if (dictInfo.ContainsKey("AfterInstallExe"))
            {
                // The helper path is built the same way as for PREEXE. AfterInstallExeVer.txt in
                // the app folder records, as name=version lines, the helper ProductVersion that
                // has already been run.
                string AfterInstallExeFilePath = AppFilesPath + appId + "\\" + dictInfo["APPDIR"] + "\\" + dictInfo["AfterInstallExe"];
                if (System.IO.File.Exists(AfterInstallExeFilePath))
                {
                    bool need_exec_exe = true;
                    string AfterInstallExeVer = FileVersionInfo.GetVersionInfo(AfterInstallExeFilePath).ProductVersion;

                    string AfterInstallExeVerFilePath = AppFilesPath + appId + "\\AfterInstallExeVer.txt";
                    if (System.IO.File.Exists(AfterInstallExeVerFilePath))
                    {
                        // Reads until the first line whose name part equals the helper name.
                        // Example: the line setup.exe=1.2.0 and a helper reporting 1.2.0 match, so
                        // it is not run again, while a helper reporting 1.3.0 runs.
                        StreamReader sr = new StreamReader(AfterInstallExeVerFilePath);
                        string line = null;
                        string found_ver = "";
                        try
                        {
                            while ((line = sr.ReadLine()) != null)
                            {
                                string[] arr = line.Split(new string[] { "=" }, StringSplitOptions.None);
                                if (arr[0] == dictInfo["AfterInstallExe"])
                                {
                                    found_ver = arr[1];
                                    break;
                                }
                            }
                        }
                        catch (Exception) { }
                        sr.Close();

                        // The comparison is exact string equality, so 1.2 and 1.2.0 count as
                        // different and the helper runs.
                        if (found_ver == AfterInstallExeVer)
                        {
                            need_exec_exe = false;
                        }
                    }

                    if (need_exec_exe)
                    {
                        try
                        {
                            // The record is written before the helper runs and replaces the whole
                            // file with this one line. A helper that then fails is therefore not
                            // run again for the same version.
                            using (StreamWriter sw = new StreamWriter(AfterInstallExeVerFilePath))
                            {
                                string data = string.Format("{0}={1}", dictInfo["AfterInstallExe"], AfterInstallExeVer);
                                sw.WriteLine(data);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        Func.SystemLogger(Define.LogStatus.通知, this, "execute AfterInstallExe " + AfterInstallExeFilePath);
                        // Runs with the arguments /q /norestart and blocks until the helper exits.
                        // It does not use the hidden-window and elevation settings applied to
                        // PREEXE.
                        ProcessStartInfo psInfo_AfterInstallExe = new ProcessStartInfo(AfterInstallExeFilePath, "/q /norestart");
                        Process.Start(psInfo_AfterInstallExe).WaitForExit();
                    }
                }
            }
            }

            // UpdateXPL runs for every launch that passes the checks, including restores. The TW
            // build always passes an empty layout name.
            if (Common.version_type == Common.VersionType.TW)
            {
                UpdateXPL(appId, "");
            }
            else
            {
                UpdateXPL(appId, layout_name);
            }

			try
			{
				// loadingDialog and appLoadingTimer are captured by the cleanup blocks, the
				// closeLoading delegate and the watcher thread below. Setting either to null marks
				// it as already released.
				DialogWindow loadingDialog = null;
				System.Threading.Timer appLoadingTimer = null;
                try
                {
                    // No loading dialog is made for child windows or when the caller asks for
                    // none.
                    if (!doNotShowLoading && string.IsNullOrEmpty(windowType))
                    {
                        // A caller's loadingWin that is still loaded is reused instead of creating
                        // a new one. In that case every cleanup block below leaves the dialog and
                        // timer alone, because each checks loadingWin first and the caller owns
                        // that window.
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            loadingDialog = new DialogWindow(4, false, appName, "", setOwner);
                            loadingDialog.appId = appId;
                            if (string.IsNullOrEmpty(exec_param))
                            {
                                loadingDialog.Tag = exeFileName;
                            }
                            else
                            {
                                if (!exec_param.Contains("WINTYPE=CHILD"))
                                {
                                    loadingDialog.Tag = exeFileName;
                                }
                            }
                            if (MainWindowPostfix == "4")
                            {
                                loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            if (setOwner)
                            {
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                                    {
                                        loadingDialog.Owner = Application.Current.MainWindow;
                                    }
                                }
                                catch (Exception)
                                {
                                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            // When restoring, the dialog is created but never shown and no timer
                            // starts. Otherwise, after 5000 ms a one-shot timer (period 0) calls
                            // ShowStopAppLoadingButton with the dialog as state, on a thread-pool
                            // thread, unless cleanup has disposed the timer first.
                            if (!restoreOpenApp && (loadingWin == null || !loadingWin.IsLoaded))
                            {
                                loadingDialog.Show();
                                loadingDialog.Activate();

                                int duration = 5000;
                                appLoadingTimer = new System.Threading.Timer(this.ShowStopAppLoadingButton, loadingDialog, duration, 0);
                            }
                        }
                        else
                        {
                            loadingDialog = loadingWin;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building the loading UI is logged, and the launch continues
                    // without it.
                    Func.SystemLogger(Define.LogStatus.錯誤, this, "[ExecuteApp] 1 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                }

				// Without a caller uid, a new one is made; Guid format N is 32 hex digits with no
				// hyphens. The uid goes on the command line and into hash_pid_uid.
				if (uid == "")
				{
					uid = Guid.NewGuid().ToString("N");
				}
				
				// 啟動 process, 如果 exe or bat 要帶資訊要在此做
				ProcessStartInfo psInfo = new ProcessStartInfo();
				
				// The child's working directory is the folder that holds the executable.
				FileInfo fi_exec_file = new FileInfo(exeFileName);
				psInfo.WorkingDirectory = fi_exec_file.DirectoryName;
				psInfo.FileName = exeFileName;

				// An APPARG entry in AppInfo replaces the generated command line completely, so no
				// uid, layout or exec_param is added.
				if (dictInfo.TryGetValue("APPARG", out string apparg))
				{
					psInfo.Arguments = apparg;
					Func.SystemLogger(Define.LogStatus.通知, this, appId + " Arguments=" + psInfo.Arguments);
				}
				else if (psInfo.FileName.Contains("TickDownloader.exe"))
				{
                    // TickDownloader gets its own arguments. silent is 1 normally and 0 when
                    // loading is suppressed or a silent mode is set. With tick_download_file_path
                    // t.dat and silent 1, the arguments are: file|display "t.dat&1".
                    int silent = 1;
                    if (doNotShowLoading || silent_mode == 1 || silent_mode == 2)
                    {
                        silent = 0;
                    }

					psInfo.Arguments = "file|display \"" + tick_download_file_path + "&" + silent.ToString() + "\"";
					Func.SystemLogger(Define.LogStatus.通知, this, "TickDownloader.exe Arguments=" + psInfo.Arguments);

					// found starts true and becomes false as soon as any running process's path
					// contains TickDownloader.exe. The WMI join and the MainModule fallback work
					// as in the instance check. A running copy only closes the loading dialog
					// here; the start below still happens.
					bool found = true;

					try
					{
						using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
						using (var collection = searcher.Get())
						{
							foreach (var item in Process.GetProcesses().Join(collection.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] }))
							{
								try
								{
									if (item.Path != null && item.Path.Contains("TickDownloader.exe"))
									{
										found = false;
										break;
									}
								}
								catch (Exception) { }
							}
						}
					}
					catch (Exception ex)
					{
						Func.SystemLogger(Define.LogStatus.錯誤, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
						foreach (Process proc in Process.GetProcesses())
						{
							try
							{
								if (proc.MainModule.FileName.Contains("TickDownloader.exe"))
								{
									found = false;
									break;
								}
							}
							catch (Exception)
							{
							}
						}
					}
					
					if (!found)
					{
						if (loadingDialog != null)
						{
							loadingDialog.Close();
							loadingDialog = null;
						}
					}
				}
				else
				{
					// Default argument layout: the system name first (or Prop.AppID when
					// DebugMode.txt exists in AppRootPath), then a comma list of app data, then
					// uid. php_login is 0 when a layout app object is passed and 1 otherwise.
					// market_id is always empty here.
					int php_login = 1;
					if (app != null)
					{
						php_login = 0;
					}

					string tm = Func.GetAppGlobalPermanentData("TCSystemName");

					string market_id = "";
					if (Common.version_type == Common.VersionType.TW)
					{
						// TW example: TCSystemName S, appId A7, key K, culture en-US, login u1, no
						// app object and uid U give "S A7,K,en-US,u1,1, U _". The trailing _ fills
						// the layout slot.
						psInfo.Arguments = (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : tm) + " " + appId + "," + infoServiceKey + "," + Prop.AppCulture + "," + login_id + "," + php_login + "," + market_id + " " + uid + " _";
					}
					else
					{ 
						// Other builds add Common.pwd_md5 as a seventh field in the comma list.
						// They pass the layout name as the last word, or _ when it is empty.
						psInfo.Arguments = (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : tm) + " " + appId + "," + infoServiceKey + "," + Prop.AppCulture + "," + login_id + "," + php_login + "," + market_id + "," + Common.pwd_md5 + " " + uid + " " + (layout_name == "" ? "_" : layout_name);
					}

					// exec_param is appended after a space, so the child receives it as one more
					// argument as long as it contains no spaces.
					if (exec_param != "")
					{
						psInfo.Arguments += (" " + exec_param);
					}
				}

                Func.SystemLogger(Define.LogStatus.通知, this, "start get PID exec_param=" + exec_param);
                // Search_ParentPID stays -1 unless exec_param has a numeric PID pair. int.TryParse
                // sets its out value to 0 on failure, so the value is reset to -1 to keep -1 as
                // the only no-parent value.
                int Search_ParentPID = -1;
                if (!string.IsNullOrEmpty(exec_param))
                {
                    string[] arr = exec_param.Split(new string[] { "," }, StringSplitOptions.None);
                    foreach (string s in arr)
                    {
                        string[] arr2 = s.Split(new string[] { "=" }, StringSplitOptions.None);
                        if (arr2.Length > 1)
                        {
                            if (arr2[0].ToUpper() == "WINTYPE")
                            {
                                var WinType = arr2[1].ToUpper();
                            }
                            else if (arr2[0].ToUpper() == "PID")
                            {
                                if (int.TryParse(arr2[1], out Search_ParentPID))
                                {
                                    // For Master2, the given parent process is watched. Its Exited
                                    // handler is removed and re-added so repeated launches leave a
                                    // single subscription, and EnableRaisingEvents makes Exited
                                    // fire. GetProcessById throws when no process has that id,
                                    // which ends this launch in the logging catch at the end.
                                    if (appId == "Master2")
                                    {
                                        Func.SystemLogger(Define.LogStatus.通知, this, "PID=" + Search_ParentPID);
                                        Process eprocess_setwin = Process.GetProcessById(Search_ParentPID);
                                        if (eprocess_setwin != null)
                                        {
                                            eprocess_setwin.Exited -= eprocess_Exited;
                                            eprocess_setwin.EnableRaisingEvents = true;
                                            eprocess_setwin.Exited += eprocess_Exited;
                                            Func.SystemLogger(Define.LogStatus.通知, this, "PID process add eprocess_Exited");
                                        }
                                        else
                                        {
                                            Func.SystemLogger(Define.LogStatus.通知, this, "PID process is null");
                                        }
                                    }
                                }
                                else
                                {
                                    Search_ParentPID = -1;
                                }
                            }
                        }
                    }
                }

                #region Process for silent window
                // A normal launch first tries to reuse a window pre-started in silent mode 2 for
                // this app. Ids are taken from the front of the pool and removed. An id whose
                // process has ended makes GetProcessById throw; it is logged and skipped, and the
                // next id is tried.
                Process eprocess = null;
                if (silent_mode == 0)
                {
                    if (dict_appid_silent_process_id.ContainsKey(appId))
                    {
                        while (dict_appid_silent_process_id[appId].Count > 0)
                        {
                            try
                            {
                                Func.SystemLogger(Define.LogStatus.通知, this, "get Process from silent process...");
                                int pid = dict_appid_silent_process_id[appId][0];
                                dict_appid_silent_process_id[appId].RemoveAt(0);
                                eprocess = Process.GetProcessById(pid);
                                if (eprocess != null)
                                {
                                    break;
                                }
                            }
                            catch (Exception ex1)
                            {
                                Logger.Exception(this, ex1);
                            }
                        }
                    }
                }

                if (silent_mode == 0 && eprocess != null)
                {
                    Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] get Process from silent process --> OK (pid=" + eprocess.Id + ")");
                    // The pooled process is woken through the process message topic instead of
                    // starting a new one. For pid 4242 and exec_param X=1, the message is
                    // WakeUpSilentWindow,PID=4242,PAGENAME=,X=1. The loading dialog is then closed
                    // and the method returns.
                    string strParam = "WakeUpSilentWindow,PID=" + eprocess.Id + ",PAGENAME=";
                    strParam += "," + exec_param;
                    object topicArg = null;
                    QuoteAPI.TopicPublish("ProcessMessageServiceTopicName", 0, strParam, ref topicArg);
                    Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] TopicPublish topic=ProcessMessageServiceTopicName strParam=" + strParam);
                    if (loadingDialog != null)
                    {
                        loadingDialog.Close();
                        loadingDialog = null;
                    }
                    return;
                }

                // 系統主導視窗數量
                if (silent_mode == 2)
                {
                    // Pool cap for silent mode 2: PrepareWindowCount, default 3, limits how many
                    // idle windows an app keeps. With 3 already pooled, a fourth request returns
                    // without starting anything. If the setting is not a number, TryParse leaves
                    // 0, and then any existing pool list for the app, even an empty one, stops the
                    // start.
                    int prepareWindowCount = 3;
                    int.TryParse(Func.GetAppGlobalPermanentData("PrepareWindowCount", prepareWindowCount.ToString()), out prepareWindowCount);
                    if (dict_appid_silent_process_id.ContainsKey(appId) && dict_appid_silent_process_id[appId].Count >= prepareWindowCount)
                    {
                        Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] 備用視窗已足夠，不要再產生");
                        return;
                    }
                }
                #endregion

                bool openedInBrowser = false;
                FileInfo fileInfo = new FileInfo(exeFileName);
                // URL launches are triggered by a file with the .url extension in any case, or by
                // an APPURL entry.
                if (fileInfo.Extension.ToUpper() == ".URL" || url_app != "")
				{
                    // The login-key flow runs only with EnableWebSocket=1 and URL=1. Every other
                    // URL case is handed to Process.Start with the built arguments, then cleaned
                    // up without tracking a process.
                    if (Func.GetAppGlobalPermanentData("EnableWebSocket") == "1")
                    {
                        if (_url == "1")
                        {
                            try
                            {
                                string url = "";
                                // Takes the target from the shortcut's first line starting with
                                // URL= (any case), drops those four characters and ensures a
                                // trailing slash, so URL=X becomes X/. With no such line, url
                                // becomes just a slash, WebRequest.Create throws, and the general
                                // catch below handles it.
                                StreamReader sr = new StreamReader(exeFileName);
                                string line = null;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    if (line.ToUpper().StartsWith("URL="))
                                    {
                                        url = line.Substring(4);
                                        break;
                                    }
                                }
                                sr.Close();

                                if (!url.EndsWith("/"))
                                {
                                    url += "/";
                                }
                                // POSTs the login to the algo-key endpoint under that base URL as
                                // the form body USER=<login_id>&PSWD=<pwd_md5>, with each part
                                // escaped by EscapeUriString. The later ContentType assignment
                                // replaces the text/plain one, and m_proxy is used when it is set.
                                var request = (HttpWebRequest)WebRequest.Create(url + "ts-web/ts-web/algo-key.jsp");
                                if (m_proxy != null) { request.Proxy = m_proxy; }
                                request.Method = "POST";
                                request.KeepAlive = false;
                                request.ServicePoint.Expect100Continue = false;
                                request.ContentType = "text/plain";
                                string responseContent = null;

                                string _QUERY_DATA = Uri.EscapeUriString("USER") + "=" + Uri.EscapeUriString(login_id) + "&" + Uri.EscapeUriString("PSWD") + "=" + Uri.EscapeUriString(Common.pwd_md5);
                                byte[] bytes = Encoding.UTF8.GetBytes(_QUERY_DATA);
                                request.ContentType = "application/x-www-form-urlencoded";
                                request.ContentLength = bytes.Length;

                                using (var stream = request.GetRequestStream())
                                {
                                    stream.Write(bytes, 0, bytes.Length);
                                }

                                using (var response = request.GetResponse())
                                {
                                    responseContent = new StreamReader(response.GetResponseStream()).ReadToEnd();
                                    sr.Close();
                                    Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] algo-key response received");

                                    // When the JSON reply has ALGO-X3-KEY, the browser is opened
                                    // at the base URL plus ts-web/#c=<login_id>&e=<key>. If the
                                    // default handler cannot be started, iexplore is used instead.
                                    // Without the key, only a log line is written.
                                    dynamic results = JsonConvert.DeserializeObject(responseContent);
                                    if (results != null)
                                    {
                                        JObject rss = results as JObject;
                                        if (rss["ALGO-X3-KEY"] != null)
                                        {
                                            string ALGO_X3_KEY = (rss["ALGO-X3-KEY"]).ToString();
                                            url = url + "ts-web/#c=" + login_id + "&e=" + ALGO_X3_KEY;

                                            try
                                            {
                                                Process.Start(new ProcessStartInfo(url));
                                            }
                                            catch (Exception)
                                            {
                                                Process.Start("iexplore", url);
                                            }
                                        }
                                        else
                                        {
                                            Func.SystemLogger(Define.LogStatus.通知, this, "ALGO-X3-KEY not exist!!");
                                        }
                                    }
                                }

                                // This flag is set even when no key came back. No process is
                                // started on this path, so eprocess stays null, and the cleanup
                                // block after the launch step closes the loading UI and returns.
                                openedInBrowser = true;
                            }
                            catch (Win32Exception ex)
                            {
                                // The Win32Exception is logged with its NativeErrorCode, and then
                                // the shared cleanup runs. That cleanup calls GrayWindow(false),
                                // disposes the timer, closes the dialog and sends
                                // EnableAppListItem plus appId, all only when this call created
                                // the loading window. The method then returns.
                                Func.SystemLogger(Define.LogStatus.錯誤, System.Windows.Application.Current, "(" + ex.NativeErrorCode + ") " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                                
                                if (loadingWin == null || !loadingWin.IsLoaded)
                                {
                                    GrayWindow(false);
                                    if (appLoadingTimer != null) { appLoadingTimer.Dispose(); appLoadingTimer = null; }
                                    if (loadingDialog != null) { loadingDialog.Close(); loadingDialog = null; }

                                    if (appId != "")
                                    {
                                        Func.SendMessage(this, Define.MessageType.管理, null, "EnableAppListItem" + appId);
                                    }
                                }
                                return;
                            }
                            catch (Exception ex)
                            {
                                // Any other failure of the key request or browser start, such as a
                                // bad URL, a network error or an unexpected reply, gets the same
                                // cleanup and return.
                                Func.SystemLogger(Define.LogStatus.錯誤, this, "[ExecuteApp] url=1 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                                
                                if (loadingWin == null || !loadingWin.IsLoaded)
                                {
                                    GrayWindow(false);
                                    if (appLoadingTimer != null) { appLoadingTimer.Dispose(); appLoadingTimer = null; }
                                    if (loadingDialog != null) { loadingDialog.Close(); loadingDialog = null; }
                                    if (appId != "")
                                    {
                                        Func.SendMessage(this, Define.MessageType.管理, null, "EnableAppListItem" + appId);
                                    }
                                }
                                return;
                            }
                        }
                        else
                        {
                            // Without the key flow, the .url file or APPURL app is started through
                            // Process.Start, and no Exited handler or pid maps are set for it.
                            Process.Start(psInfo);
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                GrayWindow(false);
                                if (appLoadingTimer != null) { appLoadingTimer.Dispose(); appLoadingTimer = null; }
                                if (loadingDialog != null) { loadingDialog.Close(); loadingDialog = null; }
                                if (appId != "")
                                {
                                    Func.SendMessage(this, Define.MessageType.管理, null, "EnableAppListItem" + appId);
                                }
                            }
                            return;
                        }
                    }
                    else
                    {
                        Process.Start(psInfo);
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            GrayWindow(false);
                            if (appLoadingTimer != null) { appLoadingTimer.Dispose(); appLoadingTimer = null; }
                            if (loadingDialog != null) { loadingDialog.Close(); loadingDialog = null; }
                            if (appId != "")
                            {
                                Func.SendMessage(this, Define.MessageType.管理, null, "EnableAppListItem" + appId);
                            }
                        }
                        return;
                    }
				}

                if (!openedInBrowser)
                {
                    // With UseShellExecute false, the file is started directly with the arguments
                    // built above. CreateNoWindow affects only a console window.
                    psInfo.UseShellExecute = false;
                    // No WindowStyle: this runtime applies it without the shell too (the older one did
                    // not), and Hidden would start the app's window hidden.
                    psInfo.CreateNoWindow = true;

                    if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                    {
                        psInfo.Verb = "runas";
                    }

                    // Silent modes start through StartProcessNoActivate, which returns a pid. A
                    // pid of 0 or below leaves eprocess null, and the launch is treated as failed
                    // below. Normal mode uses Process.Start, which can also return null when no
                    // new process is started.
                    if (silent_mode == 1 || silent_mode == 2)
                    {
                        int pid = StartProcessNoActivate(exeFileName, psInfo.Arguments, psInfo.WorkingDirectory);
                        if (pid > 0)
                        {
                            eprocess = Process.GetProcessById(pid);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] Process.Start Verb=" + psInfo.Verb);
                        eprocess = Process.Start(psInfo);
                    }

                    if (eprocess != null)
                    {
                        // Exited fires only while EnableRaisingEvents is true. eprocess_Exited is
                        // the handler that receives the end of this process.
                        eprocess.EnableRaisingEvents = true;
                        eprocess.Exited += eprocess_Exited;
                    }
                }
				 
				// With no process to track, the shared cleanup runs and the method returns. This
				// is also how the browser key flow ends.
				if (eprocess == null)
				{
					Logger.Debug(this, "[ExecuteApp] eprocess is null appid=" + appId);

					if (loadingWin == null || !loadingWin.IsLoaded)
					{
						GrayWindow(false);
						if (appLoadingTimer != null) { appLoadingTimer.Dispose(); appLoadingTimer = null; }
						if (loadingDialog != null) { loadingDialog.Close(); loadingDialog = null; }
						if (appId != "")
						{
							Func.SendMessage(this, Define.MessageType.管理, null, "EnableAppListItem" + appId);
						}
					}
					return;
				}
				
				// From here the launch counts as done. The waiting mark is cleared, and the pid is
				// mapped to its uid, app id and launch snapshot for the Exited handler and other
				// members that look a process up by id.
				hash_waitToExec_app.Remove(appId);
				hash_pid_uid[eprocess.Id] = uid;
				dict_pid_appid[eprocess.Id] = appId;
                dict_processID_execParam[eprocess.Id] = execParam;
				Logger.Debug(this, "[ExecuteApp] dict_processID_execParam add " + eprocess.Id + " " + execParam._app + "," + execParam._appName);

                // Silent mode 1 ties the child to the PID in exec_param, adding it once to that
                // parent's child list. If no PID was given, or no process has it (GetProcessById
                // throws, leaving parent_proc null), the child is killed and the method returns.
                // By then the pid maps above have already been filled.
                if (silent_mode == 1) // 成立就不顯示
                {
                    try
                    {
                        if (Search_ParentPID != -1)
                        {
                            if (!dict_parent_child_process_id.ContainsKey(Search_ParentPID))
                            {
                                System.Collections.Generic.List<int> childlist = new System.Collections.Generic.List<int>();
                                dict_parent_child_process_id[Search_ParentPID] = childlist;
                            }
                            if (!dict_parent_child_process_id[Search_ParentPID].Contains(eprocess.Id))
                            {
                                dict_parent_child_process_id[Search_ParentPID].Add(eprocess.Id);
                            }
                        }
                    }
                    catch (Exception) { }
                    Process parent_proc = null;
                    try
					{
                        if (Search_ParentPID != -1)
                        {
							parent_proc = Process.GetProcessById(Search_ParentPID);
						}
                    }
					catch (Exception) { }

                    if (parent_proc == null)
                    {
                        Func.SystemLogger(Define.LogStatus.通知, this, "[ExecuteApp] parent process (" + Search_ParentPID + ") not exist --> kill child process(" + eprocess.Id + ")");
                        eprocess.Kill();
                        return;
                    }
                }
                else if (silent_mode == 2)
                {
                    // Silent mode 2 adds the new process to the app's pool only when a parent PID
                    // was given. A later normal launch takes it from there instead of starting a
                    // new process.
                    try
                    {
                        if (Search_ParentPID != -1)
                        {
                            if (!dict_appid_silent_process_id.ContainsKey(appId))
                            {
                                System.Collections.Generic.List<int> childlist = new System.Collections.Generic.List<int>();
                                dict_appid_silent_process_id[appId] = childlist;
                            }
                            if (!dict_appid_silent_process_id[appId].Contains(eprocess.Id))
                            {
                                dict_appid_silent_process_id[appId].Add(eprocess.Id);
                            }
                        }
                    }
                    catch (Exception) { }
                }

				// Records the layout per pid. The TW build stores an empty name, matching its
				// UpdateXPL call.
				if (Common.version_type == Common.VersionType.TW)
				{
					dict_processId_layoutName[eprocess.Id] = "";
				}
				else
				{ 
					dict_processId_layoutName[eprocess.Id] = layout_name;
				}
				
                #region change exec_file window transparency
                IntPtr tmpHandle = IntPtr.Zero;
                // closeLoading releases the timer and dialog only when this call created them. It
                // is run through the Dispatcher because the dialog belongs to the UI thread.
                ThreadStart closeLoading = delegate
                {
                    if (loadingWin == null || !loadingWin.IsLoaded)
                    {
                        if (appLoadingTimer != null) { appLoadingTimer.Dispose(); appLoadingTimer = null; }
                        if (loadingDialog != null) { loadingDialog.Close(); loadingDialog = null; }
                    }
                };
                try
                {
                    // Watcher thread: every 200 ms it refreshes the process and reads
                    // MainWindowHandle. It stops when a window appears, the process exits
                    // (WaitForExit returns true) or loadingDialog is already null. Refresh is
                    // needed because Process caches MainWindowHandle. Example: a window that
                    // appears after about one second is seen on roughly the fifth or sixth poll,
                    // and the loading dialog then closes. Errors end the loop early, and
                    // closeLoading is posted in every case.
                    System.Threading.Thread crashThread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            while (loadingDialog != null && tmpHandle == IntPtr.Zero && !eprocess.WaitForExit(200))
                            {
                                eprocess.Refresh();
                                tmpHandle = eprocess.MainWindowHandle;
                            }
                        }
                        catch (Exception) { }
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, closeLoading);
                    });
                    // The thread only reads the captured variables and posts to the Dispatcher, so
                    // it needs no STA.
                    crashThread.SetApartmentState(ApartmentState.MTA);
                    crashThread.Start();
                }
                catch (Exception ex)
                {
                    // If the thread cannot be created or started, the loading UI is closed right
                    // away through the Dispatcher.
                    Func.SystemLogger(Define.LogStatus.錯誤, this, "[ExecuteApp] 5 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        closeLoading();
                    }));
                }
                #endregion

            }
			catch (Win32Exception ex2)
			{
				// Errors in the launch stage end here. A Win32Exception, which Process.Start
				// throws when the file cannot be started, is logged with its native error code.
				Func.SystemLogger(Define.LogStatus.錯誤, System.Windows.Application.Current, "(" + ex2.NativeErrorCode + ") " + ex2.Message + System.Environment.NewLine + ex2.StackTrace);
			}
			catch (Exception ex3)
			{
				Func.SystemLogger(Define.LogStatus.錯誤, this, "[ExecuteApp] 6 " + ex3.Message + System.Environment.NewLine + ex3.StackTrace);
			}
            }
            catch (Win32Exception ex4)
            {
                // Errors from the check stage land in these outer handlers, which log them with
                // tag 7; the launch stage's own handlers use tag 6.
                Func.SystemLogger(Define.LogStatus.錯誤, System.Windows.Application.Current, "(" + ex4.NativeErrorCode + ") " + ex4.Message + System.Environment.NewLine + ex4.StackTrace);
            }
            catch (Exception ex5)
            {
                Func.SystemLogger(Define.LogStatus.錯誤, this, "[ExecuteApp] 7 " + ex5.Message + System.Environment.NewLine + ex5.StackTrace);
            }
		}
#endregion
    }
}
