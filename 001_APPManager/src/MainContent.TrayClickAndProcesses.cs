/*
 * Handles the tray menu's commands and finds, and optionally closes, running processes of
 * installed apps, plus two setup helpers for the core executable. mi_Click reads the clicked
 * item's Tag and sends it to a page, window, log, logout or shutdown action. ProcessRunning
 * collects every process whose executable lies under AppRootPath's AppFiles folder for one appId,
 * using WMI and falling back to MainModule paths. It then kills them outright, asks the user
 * first, or only reports them; true means processes remain or the check failed. SetMCPluginValue
 * and xxxExecTCoreBatch both locate the core executable through Common.GetTCoreExeFilepath before
 * acting.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TCMemberLoginAPILib;
using CefSharp.Wpf;
using System.Windows.Threading;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using static I4Framework.Define;
using static I4Framework.Func;
using System.Drawing;
using System.Management;
using System.Drawing.Printing;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.CodeDom.Compiler;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
using Clipboard = System.Windows.Clipboard;
using Form = System.Windows.Forms.Form;
using Timer = System.Timers.Timer;
using Panel = System.Windows.Controls.Panel;
using Brushes = System.Windows.Media.Brushes;
using Bitmap = System.Drawing.Bitmap;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using Image = System.Windows.Controls.Image;
using System.Security.Policy;
using Size = System.Drawing.Size;
using ComboBox = System.Windows.Controls.ComboBox;
using Binding = System.Windows.Data.Binding;
using Point = System.Windows.Point;
using System.Xml.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using InputLanguage = System.Windows.Forms.InputLanguage;
using ListBox = System.Windows.Controls.ListBox;
using Uri = System.Uri;
using System.Linq.Expressions;
using System.Net.Mail;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Handles clicks on the tray's Windows Forms menu items; every branch runs inside one try,
        /// so any failure, including a null Tag, is logged and not rethrown.
        /// </summary>
        void mi_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.ToolStripMenuItem tsi = sender as System.Windows.Forms.ToolStripMenuItem;

                // Senders of any other type are ignored.
                if (tsi == null)
                    return;
                // The Tag string picks the action below, and a Tag that matches no case does
                // nothing.
                string flag = tsi.Tag.ToString();


                switch (flag)
                {
                    case "appstore":
                        // The page is assigned only once, so later clicks reuse the content
                        // already placed in the app store window.
                        if (appStoreWin.Context.Content == null)
                        {
                            appStoreWin.Context.Content = page1_3;
                        }
                        ShowPage(1, 1);
                        break;

                    // A closed WPF window cannot be shown again, so an instance that is not loaded
                    // is replaced before it is shown and brought forward.
                    case "help":
                        // 操作說明
                        if (helpWin == null || !helpWin.IsLoaded)
                        {
                            helpWin = new global::APPManager.SystemManager.HelpWindow();
                        }
                        helpWin.Show();
                        helpWin.Activate();
                        Common.ShowWindowInCurrentScreen(helpWin);
                        break;

                    case "log":
                        ShowSystemMessageLog();
                        break;

                    case "unlock":
                        ShowMainWindow(true);
                        break;

                    // Passes true to CloseSystem.
                    case "close":
                        {
                            SystemLogger(LogStatus.Debug, this, new string[] { "CloseSystem from mi_Click close" });
                            bool processRunning = true;
                            CloseSystem(processRunning);
                            break;
                        }

                    // Every window but the main one is hidden before logging out, and
                    // needLoadDefaultLayout is set first so it is already true when TCLogInOut
                    // runs.
                    case "loginout":
                        {
                            foreach (Window win in Application.Current.Windows)
                            {
                                if (win != Application.Current.MainWindow)
                                {
                                    win.Hide();
                                }
                            }
                            needLoadDefaultLayout = true;
                            SystemLogger(LogStatus.Debug, this, new string[] { "[mi_Click] loginout call TCLogInOut" });
                            TCLogInOut(true);
                            break;
                        }
                    case "5":
                        {
                            // Publishes the AppManager_Command topic with command value 4 and
                            // empty arguments.
                            memberAPI.TopicPublish("AppManager_Command", 4, "", "");
                            break;
                        }
                    case "0":
                        {
                            // The URL comes from permanent data under HelpSite1 and defaults to an
                            // empty string.
                            string url = Func.GetAppGlobalPermanentData("HelpSite1", "").ToString();
                            try
                            {
                                // Opening the URL through ProcessStartInfo lets the shell pick the
                                // handler. If that throws, the fallback launches a named browser
                                // executable with the URL as its argument, and an exception there
                                // reaches the outer catch.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                            }
                            catch (System.Exception)
                            {
                                System.Diagnostics.Process.Start("iexplore", url);
                            }
                            break;
                        }
                    case "1":
                        {
                            // In postfix "4" mode the main window is never raised from here.
                            ShowSettingsPage();
                            if (MainWindowPostfix != "4")
                            {
                                ShowMainWindow(true);
                            }
                            break;
                        }
                    case "2":
                        {
                            // NewAppManager "1" is tested before MainWindowPostfix, so with both
                            // set the first branch wins. Both "1" and "2" (or postfix "4") open
                            // page (2, 1); any other setting opens (1, 1).
                            if (NewAppManager == "1")
                            {
                                ShowPage(2, 1);
                            }
                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                ShowPage(2, 1);
                            }
                            else
                            {
                                ShowPage(1, 1);
                            }
                            if (MainWindowPostfix != "4")
                            {
                                ShowMainWindow(true);
                            }
                            break;
                        }
                    case "3":
                        {
                            // "1" opens (3, 1) and then sub page 2 of the settings page; "2" or
                            // postfix "4" opens (3, 2); anything else opens (4, 1).
                            if (NewAppManager == "1")
                            {
                                ShowPage(3, 1);
                                SystemSettingPage.self.ShowPage(2);
                            }
                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                ShowPage(3, 2);
                            }
                            else
                            {
                                ShowPage(4, 1);

                            }
                            if (MainWindowPostfix != "4")
                            {
                                ShowMainWindow(true);
                            }

                            break;
                        }
                    case "4":
                        {
                            // All three branches open page (3, 1), and only NewAppManager "1" also
                            // selects sub page 1 of the settings page.
                            if (NewAppManager == "1")
                            {
                                ShowPage(3, 1);
                                SystemSettingPage.self.ShowPage(1);
                            }
                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                ShowPage(3, 1);
                            }
                            else
                            {
                                ShowPage(3, 1);
                            }
                            if (MainWindowPostfix != "4")
                            {
                                ShowMainWindow(true);
                            }
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns false when no matching process exists or every one was closed, and true when
        /// processes remain, the user declined, or an error occurred. Example: isForce false,
        /// isAlert false and two matches gives true with nothing killed. actionType 1 also queues
        /// appId in hash_waitToExec_app once the user agrees to close.
        /// </summary>
        public static bool ProcessRunning(string exeFullName, string appId, string appName, bool isAlert, bool isForce = false, int actionType = 1)
        {
            try
            {
                List<Process> myProcessList = new List<Process>();


                try
                {
                    // 使用 WMI 查詢來獲取 Process 的路徑資訊
                    using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (var results = searcher.Get())
                    {
                        // The join keeps only processes present both in the Process snapshot and
                        // in the WMI result, matched by id. WMI reports ProcessId as uint, hence
                        // the double cast.
                        var processesWithInfo = from p in Process.GetProcesses()
                                                join mo in results.Cast<ManagementObject>() on p.Id equals (int)(uint)mo["ProcessId"]
                                                select new
                                                {
                                                    Process = p,
                                                    Path = (string)mo["ExecutablePath"],
                                                    CommandLine = (string)mo["CommandLine"]
                                                };

                        foreach (var info in processesWithInfo)
                        {
                            try
                            {
                                // The match includes the folder separator after appId, so an appId
                                // that is the prefix of another (for example "12" and "123") does
                                // not match the longer folder's processes. Path is null for
                                // processes WMI cannot read, and the null-conditional keeps those out.
                                if (info.Path?.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId + (appId == "" ? "" : "\\")) == true)
                                {
                                    myProcessList.Add(info.Process);
                                }
                            }
                            catch (System.Exception)
                            {

                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // If the WMI query fails, the same folder-prefix test is applied to each
                    // process's MainModule path instead.
                    SystemLogger(LogStatus.Error, "MainContent", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    foreach (Process process in Process.GetProcesses())
                    {
                        try
                        {
                            // Reading MainModule can throw for processes this one may not inspect,
                            // and each such process is skipped. An empty appId makes the prefix
                            // the whole AppFiles folder, so every app's processes match.
                            if (process.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId + (appId == "" ? "" : "\\")))
                                myProcessList.Add(process);
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }
                // Logs the match count before any kill or prompt.
                SystemLogger(LogStatus.Debug, System.Windows.Application.Current, new string[] { "[ProcessRunning] appId=" + appId + " count=" + myProcessList.Count });


                // Force mode kills without asking. The first process that fails to die returns
                // true at once, and later ones in the list are left as they are.
                if (isForce && myProcessList.Count > 0)
                {
                    foreach (Process process in myProcessList)
                    {
                        try
                        {
                            process.Kill();
                            // Kill returns before the process is gone, so the wait makes the false
                            // result mean the processes have exited.
                            process.WaitForExit();
                            SystemLogger(LogStatus.Debug, Application.Current, new string[] { appId + " process is killed" });
                        }
                        catch (System.Exception ex)
                        {
                            SystemLogger(LogStatus.Error, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            return true;
                        }
                    }
                    GrayWindow(false);
                    return false;
                }


                // Alert mode shows a confirmation dialog and closes the processes only if the user
                // accepts.
                if (isAlert && myProcessList.Count > 0)
                {
                    var dialog = new DialogWindow(75, true, appName, "");

                    
                    try
                    {
                        // Owner is set only when the main window is meant to be shown and is
                        // loaded. Postfix "4" centers the dialog on the screen instead.
                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                        {
                            dialog.Owner = System.Windows.Application.Current.MainWindow;
                        }
                        if (MainWindowPostfix == "4")
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (System.Exception)
                    {
                        // If reading the main window throws, the dialog stands alone. It is
                        // centered, listed in the taskbar and given the app's login title plus the
                        // culture postfix so the user can still find it.
                        dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        dialog.ShowInTaskbar = true;
                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "").ToString();
                    }
                    dialog.ShowDialog();
                    // DialogResult is a nullable bool, and both null (window closed) and false
                    // fall through to the return of true below.
                    if (dialog.DialogResult != null)
                    {
                        if ((bool)dialog.DialogResult)
                        {
                            if (actionType == 1)
                            {
                                // Only actionType 1 records the app in hash_waitToExec_app.
                                self.hash_waitToExec_app[appId] = appId;
                            }
                            // A second dialog stays open while the processes are closed, placed by
                            // the same owner rules as the first.
                            DialogWindow loadingDialog = new DialogWindow(6);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                {
                                    loadingDialog.Owner = System.Windows.Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (System.Exception)
                            {
                                loadingDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }
                            loadingDialog.Show();
                            loadingDialog.Activate();
                            try
                            {
                                foreach (Process process in myProcessList)
                                {
                                    // With a non-empty appId, each process first gets a close
                                    // request on App_CloseApp_<appId>, then two seconds to act on
                                    // it. Example: three processes means three publishes and at
                                    // least six seconds of waiting. The topic is skipped for an
                                    // empty appId.
                                    if (appId != "")
                                    {
                                        SystemLogger(LogStatus.Debug, null, new string[] { "send topic App_CloseApp_" + appId });
                                        memberAPI.TopicPublish("App_CloseApp_" + appId, 0, "", "");
                                        Thread.Sleep(2000);
                                    }
                                    try
                                    {
                                        // A process that already exited after the topic is logged
                                        // as closed by the topic, not killed.
                                        if (!process.HasExited)
                                        {
                                            process.Kill();
                                            SystemLogger(LogStatus.Debug, System.Windows.Application.Current, new string[] { appId + " process " + process.Id + " is killed" });
                                        }
                                        else
                                        {
                                            SystemLogger(LogStatus.Debug, System.Windows.Application.Current, new string[] { appId + " process " + process.Id + " is exited by topic App_CloseApp_" + appId });
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        SystemLogger(LogStatus.Error, System.Windows.Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    // The wait sits outside the inner try, so an exception here
                                    // goes to the outer catch, which closes the loading dialog and
                                    // returns true.
                                    process.WaitForExit();
                                }
                            }
                            catch (System.Exception exc)
                            {
                                SystemLogger(LogStatus.Error, System.Windows.Application.Current, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
                                loadingDialog.Close();
                                GrayWindow(false);
                                return true;
                            }
                            loadingDialog.Close();
                            GrayWindow(false);
                            return false;
                        }
                    }
                    GrayWindow(false);
                    return true;
                }
                // With neither flag set, the result simply reports whether any process matched.
                if (myProcessList.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception exx)
            {
                // Any unexpected failure reports true, so callers treat the app as still running.
                SystemLogger(LogStatus.Error, System.Windows.Application.Current, new string[] { exx.Message + Environment.NewLine + exx.StackTrace });
                return true;
            }
        }

        /// <summary>
        /// Writes the core executable's install folder into two registry keys under
        /// HKEY_CURRENT_USER, and does nothing if no key name is configured or the executable is
        /// missing.
        /// </summary>
        public static void SetMCPluginValue()
        {
            try
            {
                SystemLogger(LogStatus.Debug, System.Windows.Application.Current, new string[] { "[SetMCPluginValue] start" });
                string key = "";
                // The MCTradePluginKey lookup defaults to empty when Common.IsM2 is set and to a
                // fixed name otherwise, so only IsM2 setups can reach the early return without a
                // stored value.
                if (Common.IsM2)
                {
                    key = Func.GetAppGlobalPermanentData("MCTradePluginKey", "").ToString();
                }
                else
                {
                    key = Func.GetAppGlobalPermanentData("MCTradePluginKey", "MCTCORE").ToString();
                }
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }


                if (File.Exists(Common.GetTCoreExeFilepath()))
                {
                    var f = new FileInfo(Common.GetTCoreExeFilepath());
                    // The stored folder is the parent of the executable's directory. Example: an
                    // exe in C:\X\bin gives C:\X.
                    var folder = f.Directory.Parent.FullName;
                    // Each subkey is opened writable and created when absent, and a null key after
                    // both attempts skips that write.
                    var apikey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (apikey == null)
                    {
                        apikey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCQuotePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    if (apikey != null)
                    {
                        // The quote plugin key gets the folder under the value name Last.
                        apikey.SetValue("Last", folder, Microsoft.Win32.RegistryValueKind.String);
                        SystemLogger(LogStatus.Debug, System.Windows.Application.Current, new string[] { "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCQuotePlugin key=Last value=" + folder });
                    }

                    var apikey2 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (apikey2 == null)
                    {
                        apikey2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\DradaRen\MCTCore\MCTradePlugin", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    if (apikey2 != null)
                    {
                        // The trade plugin key gets the same folder under the configured key name.
                        apikey2.SetValue(key, folder, Microsoft.Win32.RegistryValueKind.String);
                        SystemLogger(LogStatus.Debug, System.Windows.Application.Current, new string[] { "[SetMCPluginValue] set HKEY_CURRENT_USER\\Software\\DradaRen\\MCTCore\\MCTradePlugin key=" + key + " value=" + folder });
                    }
                }

            }
            catch (System.Exception exx)
            {
                SystemLogger(LogStatus.Error, null, new string[] { exx.Message + Environment.NewLine + exx.StackTrace });
                return;
            }
        }

        /// <summary>
        /// Runs Components\RegAPI.bat from the core executable's directory and blocks until it
        /// ends, with no visible window.
        /// </summary>
        public static void xxxExecTCoreBatch()
        {
            try
            {
                // Adds _SIM to TCSystemName for SIM sessions. The EndsWith check keeps repeated
                // calls from adding it twice.
                if (Common.SessionType == "SIM" && !MainContent.TCSystemName.EndsWith("_SIM"))
                {
                    MainContent.TCSystemName = MainContent.TCSystemName + "_SIM";
                }
                if (File.Exists(Common.GetTCoreExeFilepath()))
                {
                    FileInfo f = new FileInfo(Common.GetTCoreExeFilepath());
                    var file = f.DirectoryName + "\\Components\\RegAPI.bat";
                    if (File.Exists(file))
                    {
                        SystemLogger(LogStatus.Debug, null, new string[] { "start register " + file });
                        System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
                        processStartInfo.FileName = file;
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        // The batch runs with its own folder as working directory, so relative
                        // paths inside it resolve there.
                        processStartInfo.WorkingDirectory = fileInfo.DirectoryName;
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        processStartInfo.CreateNoWindow = true;
                        // The runas verb is set only when Common.IsInRole_Administrator holds and
                        // the OS major version is 6 or higher.
                        if (Common.IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                        {
                            processStartInfo.Verb = "runas";
                        }
                        Process launchProcess = System.Diagnostics.Process.Start(processStartInfo);
                        // WaitForExit holds the caller until the batch finishes, and the handle is
                        // then released with Close.
                        launchProcess.WaitForExit();
                        launchProcess.Close();
                        SystemLogger(LogStatus.Debug, null, new string[] { "end register " + file });
                    }
                    else
                    {
                        // A missing batch file is only logged.
                        SystemLogger(LogStatus.Debug, null, new string[] { file + " 不存在" });
                    }
                }
            }
            catch (System.Exception ex)
            {
                SystemLogger(LogStatus.Error, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Takes a DialogWindow through an object state argument and shows its buttons grid. It may
        /// run on any thread, so the change is posted to this control's dispatcher, the only thread
        /// allowed to touch WPF elements.
        /// </summary>
        void ShowStopAppLoadingButton(object state)
        {
            try
            {
                // A state that is not a DialogWindow leaves everything unchanged.
                DialogWindow loadingDialog = state as DialogWindow;
                if (loadingDialog != null)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate ()
                    {
                        try
                        {
                            // Visibility is checked on the UI thread when the posted delegate
                            // runs, so a dialog hidden before then keeps its buttons hidden.
                            if (loadingDialog != null && loadingDialog.Visibility == Visibility.Visible)
                            {
                                loadingDialog.grid_buttons.Visibility = Visibility.Visible;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (System.Exception ex)
            {
                SystemLogger(LogStatus.Error, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
