/*
 * Handles the layout files and the per-controller settings tabs of the MainContent control.
 * RestoreDefaultSetting asks for confirmation and then resets settings, layout, alert items and
 * order-security items before restarting the manager. ImportLayout and ExportLayout copy the
 * AppLayout_<name>.txt file in from, or out to, a chosen path. AddSystemSetting adds a settings
 * tab on page8 for each controller component found on disk, and UpdateControllerList removes tabs
 * whose APPID has left list_controller. The DownloadingApp event handlers either ungray the
 * window, publish LoadApp, or drop the app from update_queue before calling CheckUpdateQueue2, and
 * tab changes are posted through the Dispatcher.
 */
using APPManager.Download;
using APPManager;

namespace APPManager
{
    using I4Framework;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Timers;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;

    /// <summary>
    /// MainContent.xaml 的交互邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region 系統功能

        /// <summary>
        /// Nothing is reset unless the user confirms the dialog. On confirm the steps run in a
        /// fixed order: delete the global UserSetting.ini, copy the default layout, reset common
        /// properties, remove alert and order-security items, publish removal messages and restart.
        /// An exception that escapes a step is caught by the outer handler and logged, and every
        /// later step, including the restart, is then skipped.
        /// </summary>
        private void RestoreDefaultSetting(string layoutName)
        {
            try
            {
                // Owner and placement are set inside their own try, so that a failure to reach the
                // main window changes only how the dialog is shown and does not abort the reset.
                DialogWindow frmDialog = new DialogWindow(69, true, "", "");
                try
                {
                    //緩衝諞試使用者LoginWindow已關閉
                    if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                    {
                        // The dialog gets the main window as its owner only when that window is
                        // meant to be shown and has already loaded. Otherwise it has no owner.
                        frmDialog.Owner = System.Windows.Application.Current.MainWindow;
                    }
                    //緩衝: TW HOTKey邏輯...
                    if (MainWindowPostfix == "4")
                    {
                        frmDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    // Reached when accessing Application.Current.MainWindow throws. The dialog
                    // then becomes a standalone, centered taskbar window, titled with the
                    // login-window resource text followed by the culture-specific postfix, so the
                    // user can still find it.
                    frmDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    frmDialog.ShowInTaskbar = true;
                    frmDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }

                if (Common.IsTW)
                {
                    // On the TW build the dialog stays above other windows, so it cannot be hidden
                    // behind the application.
                    frmDialog.Topmost = true;
                }
                // ShowDialog blocks until the dialog closes. A null or false DialogResult leaves
                // everything untouched.
                frmDialog.ShowDialog();
                if (frmDialog.DialogResult.HasValue)
                {
                    if (frmDialog.DialogResult.Value)
                    {
                        //APPM.C2002.11
                        try
                        {
                            // A failed delete is only logged, and the reset carries on with the
                            // remaining steps.
                            File.Delete(Prop.AppGlobalRootPath + "UserSetting.ini");
                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }
                        // Example: for layoutName "Main", AppLayout_Main_Default.txt overwrites
                        // AppLayout_Main.txt in AppRootPath. When no default file exists, the
                        // current layout file is kept as it is.
                        string srcFileName = Prop.AppRootPath + "AppLayout_" + layoutName + "_Default.txt";
                        if (File.Exists(srcFileName))
                        {
                            string destFileName = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                            File.Copy(srcFileName, destFileName, true);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[RestoreDefaultLayout] copy " + srcFileName + " -> " + destFileName);
                        }
                        //clear SystemSetting
                        foreach (string strKey in new string[] { "FontSize",
                                                         "CloseOption",
                                                         "AlertMarketNoResponseTime",
                                                         "AlertOrderNoResponseTime",
                                                         "AlertMarketNoResponse",
                                                         "AlertOrderSuccess",
                                                         "AlertOrderSuccessSound",
                                                         "AlertOrderFail",
                                                         "AlertOrderFailSound",
                                                         "AlertPartCum",
                                                         "AlertAllCum",
                                                         "AlertAllCumSound",
                                                         "AutoUpdateApp",
                                                         "NoScreenSaver",
                                                         "NoSuspend",
                                                         "SystemTrayMessageTimeout",
                                                         "SystemAlertMessage",
                                                         "NewAppAlertMessage",
                                                         "SystemUpdateAlertMessage",
                                                         "AppUpdateAlertMessage",//2017/6/7
                                                         "LayoutHotKey",
                                                         "LayoutHotKeyEnable",
                                                         "AutoRun",
                                                         "BrokerMode",//2017/6/15
                                                         "LockWorkStation",
                                                         "LockIdleTime",
                                                     })
                        {
                            // Each listed key is set to the value that GetAppCommonDefaultProperty
                            // returns for it. A key whose default comes back null keeps its
                            // current value.
                            object objValue = Func.GetAppCommonDefaultProperty(strKey, "");
                            if (objValue != null)
                            {
                                string strValue = objValue.ToString();
                                Func.SetAppCommonProperty(strKey, strValue, false, null);
                            }
                        }
                        //clear Setting
                        //2015/11/8 TradeAlertItem.Symbol=ALL -> do not delete TradeAlertItem...
                        foreach (string key in SystemManager.TradeAccount.dict_tradeAlertItem.Keys.ToList())
                        {
                            // First pass, by symbol: in every entity, items whose Symbol is not
                            // ALL are deleted through the trade account, and the symbol is removed
                            // from that entity's alert symbol list. Items with Symbol ALL survive
                            // this pass.
                            foreach (TCTradeAccountAPILib.TradeAlertItem item in SystemManager.TradeAccount.dict_tradeAlertItem[key])
                            {
                                if (item.Symbol != "ALL")
                                {
                                    SystemManager.TradeAccount.self.DeleteTradeAlertItem(item);
                                    if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) && SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Contains(item.Symbol))
                                    {
                                        SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Remove(item.Symbol);
                                    }
                                }
                            }
                        }
                        //2015/11/8 FormWnd.DelSymbol 分開ALL OrderSecurityItem 同一組Symbol裡面要有ALL的狀況...
                        foreach (string key in SystemManager.Setting.dict_orderSecurityItem.Keys.ToList())
                        {
                            // Same pass for order-security items. The symbol list pruned here is
                            // still dict_tradeAlertSymbolList, looked up with the order-security
                            // entity key.
                            foreach (TCTradeAdvAPILib.OrderSecurityItem item in SystemManager.Setting.dict_orderSecurityItem[key])
                            {
                                if (item.Symbol != "ALL")
                                {
                                    SystemManager.TradeAccount.self.DeleteOrderSecurity(item);
                                    if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) && SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Contains(item.Symbol))
                                    {
                                        SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Remove(item.Symbol);
                                    }
                                }
                            }
                        }

                        // Second pass, by entity: each entity other than ALL loses its remaining
                        // items, its dictionary entry and its symbol list. The keys are copied
                        // with ToList because entries are removed from the dictionary inside this
                        // loop.
                        foreach (string entity in SystemManager.TradeAccount.dict_tradeAlertItem.Keys.ToList())
                        {
                            if (entity != "ALL")
                            {
                                // The account list is changed under its own lock. After each
                                // removal it is persisted as a comma-joined string, so removing A
                                // from [A, B] stores "B".
                                lock (SystemManager.TradeAccount.list_tradeAlertAccount)
                                {
                                    if (SystemManager.TradeAccount.list_tradeAlertAccount.Contains(entity))
                                    {
                                        SystemManager.TradeAccount.list_tradeAlertAccount.Remove(entity);
                                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", SystemManager.TradeAccount.list_tradeAlertAccount));
                                    }
                                }
                                foreach (TCTradeAccountAPILib.TradeAlertItem item in SystemManager.TradeAccount.dict_tradeAlertItem[entity])
                                {
                                    SystemManager.TradeAccount.self.DeleteTradeAlertItem(item);
                                }
                                // The item list is emptied before its entry is removed, so any
                                // other holder of that list reference also sees it empty.
                                SystemManager.TradeAccount.dict_tradeAlertItem[entity].Clear();
                                SystemManager.TradeAccount.dict_tradeAlertItem.Remove(entity);
                                if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(entity))
                                {
                                    SystemManager.TradeAccount.dict_tradeAlertSymbolList.Remove(entity);
                                }
                            }
                        }
                        //2015/11/7 FormWnd.DelSymbol 分開ALL OrderSecurityItem 同一Account沒有任何OrderSecurityItem的狀況...
                        foreach (string entity in SystemManager.Setting.dict_orderSecurityItem.Keys.ToList())
                        {
                            // Same entity cleanup for order-security items. An entity present in
                            // both dictionaries is handled twice, and the Contains checks keep the
                            // second pass from failing on entries that are already gone.
                            if (entity != "ALL")
                            {
                                lock (SystemManager.TradeAccount.list_tradeAlertAccount)
                                {
                                    if (SystemManager.TradeAccount.list_tradeAlertAccount.Contains(entity))
                                    {
                                        SystemManager.TradeAccount.list_tradeAlertAccount.Remove(entity);
                                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", SystemManager.TradeAccount.list_tradeAlertAccount));
                                    }
                                }
                                foreach (TCTradeAdvAPILib.OrderSecurityItem item in SystemManager.Setting.dict_orderSecurityItem[entity])
                                {
                                    SystemManager.TradeAccount.self.DeleteOrderSecurity(item);
                                }
                                SystemManager.Setting.dict_orderSecurityItem[entity].Clear();
                                SystemManager.Setting.dict_orderSecurityItem.Remove(entity);
                                if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(entity))
                                {
                                    SystemManager.TradeAccount.dict_tradeAlertSymbolList.Remove(entity);
                                }
                            }
                        }
                        // These messages are published only after the local dictionaries have been
                        // cleared, so subscribers drop their symbol and account items before the
                        // manager restarts.
                        Func.SendMessage(this, Define.MessageType.Publisher, null, "APPM_RemoveAllSymbolItem");
                        Func.SendMessage(this, Define.MessageType.Publisher, null, "APPM_RemoveAllAccountItem");

                        // The restart comes last, so it starts from the reset files and settings.
                        ReStartAppManager(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Despite their names, destFileName holds the file being read and srcFileName the layout
        /// file being overwritten. When no importFileName is passed, the user picks a .txt file,
        /// and cancelling the picker leaves destFileName empty and returns.
        /// </summary>
        private void ImportLayout(string layoutName, string importFileName = "")
        {
            try
            {
                string destFileName = "";
                if (string.IsNullOrEmpty(importFileName))
                {
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Filter = "Text file|*.txt";
                    openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    openFileDialog.Title = Func.GetResource("APPM.TW.k3201.03", "Import").ToString();//Import
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        destFileName = openFileDialog.FileName;
                    }
                }
                else
                {
                    destFileName = importFileName;
                }
                if (destFileName == "")
                {
                    return;
                }

                if (File.Exists(destFileName))
                {
                    string srcFileName = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                    // The chosen file replaces the current layout file. If the chosen path does
                    // not exist, nothing happens and nothing is logged.
                    File.Copy(destFileName, srcFileName, true);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ImportLayout] copy " + destFileName + " -> " + srcFileName);
                    // Running apps are stopped through KillProcess after the file is copied,
                    // before any reload.
                    KillProcess("Apps", false, false, false);//2017/12/13 Kill all app...（AppManager sometimes run dll with error, cause application not start again...）

                    //2018/4/4 Load Debug Pages...
                    if (login_id != "")
                    {
                        // The layout is reloaded only while someone is logged in (login_id is not
                        // empty). Otherwise the file is replaced but nothing is reloaded here.
                        run_as_appid = "";
                        LoadDefaultAppLayout();
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "LoadDefaultAppLayout...........7");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When page9 exists, a layout save runs before the copy, so the exported file reflects the
        /// current screen. That save always targets "Default", whatever layoutName is.
        /// </summary>
        private void ExportLayout(string layoutName, string exportFileName = "")
        {
            try
            {
                if (page9 != null)
                {
                    // The save runs on a separate thread, and Join blocks the caller until it
                    // ends, at least one second because of the Sleep. Exceptions inside the thread
                    // are swallowed, so the export goes on with whatever file is on disk.
                    Thread t = new Thread(() =>
                    {
                        try
                        {
                            object publishData = "";
                            // A ForceTrigger command is published on the AppManager_Command topic,
                            // followed by a fixed one-second wait, so subscribers can act on the
                            // command before the layout is written.
                            memberAPI.TopicPublish("AppManager_Command", (int)Define.SecondSide.ForceTrigger, "", ref publishData);
                            Thread.Sleep(1000);
                            page9.SaveLayout("Default", false);
                        }
                        catch (Exception)
                        {

                        }
                    });
                    t.Start();
                    t.Join();
                }
                string destFileName = "";
                string srcFileName = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                if (string.IsNullOrEmpty(exportFileName))
                {
                    // The existence check applies only to the dialog path. With an explicit
                    // exportFileName, a missing source makes File.Copy throw, the outer catch logs
                    // it, and no confirmation dialog is shown.
                    if (!File.Exists(srcFileName))
                    {
                        return;
                    }
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = "Text File|*.txt";
                    saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The suggested name matches the live file name, for example
                    // AppLayout_Main.txt for "Main".
                    saveFileDialog.FileName = "AppLayout_" + layoutName + ".txt";
                    saveFileDialog.Title = Func.GetResource("APPM.TW.k3201.04", "Export").ToString();//Export
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Cancelling the dialog leaves destFileName empty, and the check below
                        // then returns without copying.
                        if (saveFileDialog.FileName != "")
                        {
                            destFileName = saveFileDialog.FileName;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    destFileName = exportFileName;
                }
                if (destFileName == "")
                {
                    return;
                }
                // An existing file at the destination is overwritten.
                File.Copy(srcFileName, destFileName, true);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExportLayout] copy " + srcFileName + " -> " + destFileName);
                // The confirmation is shown only after a successful copy. Its owner and placement
                // follow the same fallback rules as the dialog in RestoreDefaultSetting.
                DialogWindow frmDialog = new DialogWindow(68, true, "", "");
                try
                {
                    //緩衝諞試使用者LoginWindow已關閉
                    if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                    {
                        frmDialog.Owner = System.Windows.Application.Current.MainWindow;
                    }
                    //緩衝: TW HOTKey邏輯...
                    if (MainWindowPostfix == "4")
                    {
                        frmDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    frmDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    frmDialog.ShowInTaskbar = true;
                    frmDialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                if (Common.IsTW)
                {
                    frmDialog.Topmost = true;
                }
                frmDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 應用服務管理

        /// <summary>
        /// Returns at once if page8 has not been created. Otherwise the work is posted to the
        /// Dispatcher, so the method returns before any tab is removed.
        /// </summary>
        private void UpdateControllerList()
        {
            if (page8 == null)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
            {
                //2015/7/1 Update TabControl -> self.tabControl of Page8...
                try
                {
                    // Tabs to remove are collected first and removed afterwards, because changing
                    // Items while enumerating it would throw.
                    List<TabItem> list_deleteTabItem = new List<TabItem>();
                    foreach (TabItem tabItem in page8.tabControl.Items)
                    {
                        if (tabItem.Tag != null)
                        {
                            Hashtable hash = tabItem.Tag as Hashtable;
                            if (hash != null)
                            {
                                // Tabs without a Hashtable Tag are never removed here. Contains
                                // compares with object Equals, so the APPID value must match an
                                // entry of list_controller exactly.
                                if (!((IEnumerable<object>)list_controller).Contains(hash["APPID"]))
                                {
                                    list_deleteTabItem.Add(tabItem);
                                }
                            }
                        }
                    }
                    foreach (TabItem tabItem in list_deleteTabItem)
                    {
                        page8.tabControl.Items.Remove(tabItem);
                    }
                    // When the last tab goes away, the settings button is hidden.
                    if (page8.tabControl.Items.Count == 0 && btn11.Visibility == Visibility.Visible)
                    {
                        btn11.Visibility = Visibility.Collapsed;
                        //2017/12/6
                        if (Context.Content == page8)
                        {
                            // If the emptied settings page is currently displayed, the view moves
                            // to ShowPage(1, 1), so no empty page is left on screen.
                            ShowPage(1, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        #region 檔案複製

        /// <summary>
        /// A failed download only ungrays the window, on the UI thread.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    GrayWindow(false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        //DL_DownloadWsLayoutFail... update_queue...
        private void downloadingWindow_OnFailedEvent2(object sender, EventArgs e)
        {
            // The appId is removed from update_queue when the sender is a DownloadingApp.
            // CheckUpdateQueue2 runs afterwards in every case, even when the sender is of another
            // type or the removal threw.
            try
            {
                //2015/6/27 DL_DownloadWsLayoutFail -> Kill App -> SetComponentInfo(SystemSetting);
                DownloadingApp downloadingWindow = sender as DownloadingApp;
                if (downloadingWindow != null)
                {
                    if (update_queue.Contains(downloadingWindow.appId))
                    {
                        update_queue.Remove(downloadingWindow.appId);
                    }
                }
            }
            catch (Exception)
            {

            }
            TCoreAPI.Logger.Debug(this, "CheckUpdateQueue2.............2");
            CheckUpdateQueue2();
        }

        /// <summary>
        /// This handler has no body, so subscribing it to download completion does nothing.
        /// Follow-up work happens in the installed-completed handlers.
        /// </summary>
        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {

        }

        //DL_DownloadWsLayoutComplete... update_queue...
        private void downloadingWindow_OnDownloadCompletedEvent2(object sender, EventArgs e)
        {

        }

        //FormWnd -> dllDownloadCompleted 關閉WSCopy視窗...
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            // If the installed app is waiting to be run (its appId is in hash_waitToExec_app),
            // LoadApp is published instead of ungraying the window.
            DownloadingApp downloadingWindow = sender as DownloadingApp;
            if (downloadingWindow != null)
            {
                if (hash_waitToExec_app.ContainsKey(downloadingWindow.appId))
                {
                    // The appId is passed as the message data. The window is not ungrayed in this
                    // branch.
                    Func.SendMessage(this, Define.MessageType.Publisher, downloadingWindow.appId, "LoadApp");
                }
                else
                {
                    //緩衝: ZipProgressWindow
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            GrayWindow(false);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            else
            {
                //緩衝: ZipProgressWindow
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        GrayWindow(false);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
            }
            // Runs after every install event, so a newly installed controller gets its settings
            // tab. Already existing tabs are skipped by the duplicate check in AddSystemSetting.
            AddSystemSetting();
        }

        //DL_CheckExpired... update_queue
        private void downloadingWindow_OnInstalledCompletedEvent2(object sender, EventArgs e)
        {
            // Same queue handling as downloadingWindow_OnFailedEvent2: remove the appId if
            // present, then call CheckUpdateQueue2 unconditionally.
            try
            {
                DownloadingApp downloadingWindow = sender as DownloadingApp;
                if (downloadingWindow != null)
                {
                    if (update_queue.Contains(downloadingWindow.appId))
                    {
                        update_queue.Remove(downloadingWindow.appId);
                    }
                }
            }
            catch (Exception)
            {
            }
            TCoreAPI.Logger.Debug(this, "CheckUpdateQueue2.............3");
            CheckUpdateQueue2();
        }

        /// <summary>
        /// Builds one settings tab per NAME/COMPONENT pair in each controller folder that has a
        /// subfolder for the current culture. No tabs are built when AppCulture is empty. Existing
        /// tabs are not removed here, and a pair that already has a tab is skipped.
        /// </summary>
        private void AddSystemSetting()
        {
            // The whole scan is posted to the Dispatcher, because it reads and adds page8 tab
            // items and changes btn11.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    //(1/4) GetControllerList...
                    string culture = Func.GetAppGlobalPermanentData("AppCulture", "", false);
                    // Each subfolder of controllerPath is treated as one app, and its folder name
                    // is stored as APPID.
                    DirectoryInfo directory = new DirectoryInfo(controllerPath);
                    foreach (DirectoryInfo dir in directory.GetDirectories())
                    {
                        try
                        {
                            // Example: with culture "en-US", folder X is used only if X\en-US
                            // exists, and its info.xml is read from there.
                            if (culture != "" && Directory.Exists(dir.FullName + "\\" + culture))
                            {
                                I4Framework.Serializable.Property<string, string> prop = AppInfo.GetAppInfoMap(dir.FullName + "\\" + culture + "\\info.xml", this, false);
                                if (prop != null && prop.ContainsKey("NAME") && prop.ContainsKey("COMPONENT"))
                                {
                                    // NAME and COMPONENT are comma lists paired by position. For
                                    // example, "General,Alerts" with "A.Gen,A.Alert" yields two
                                    // tabs. An exception inside one folder is logged as
                                    // "[AddSystemSetting] 1", and the scan goes on to the next
                                    // folder.
                                    var names = prop["NAME"].Split(',');
                                    var components = prop["COMPONENT"].Split(',');
                                    for (int i = 0; i < names.Length; i++)
                                    {
                                        var name = names[i];
                                        var component = components[i];
                                        // APPID plus COMPONENT identifies a tab, so repeated calls
                                        // add only the missing pairs.
                                        if (page8.tabControl.Items.OfType<TabItem>().Any(t => t.Tag is Hashtable && dir.Name.Equals(((Hashtable)t.Tag)["APPID"]) && component.Equals(((Hashtable)t.Tag)["COMPONENT"])))
                                        {
                                            continue;
                                        }
                                        string dllPath = "";
                                        // When a folder holds several .dll files, the last one
                                        // enumerated is used. When it holds none, dllPath stays
                                        // empty.
                                        foreach (FileInfo file in dir.GetFiles())
                                        {
                                            if (file.Extension.ToLower() == ".dll")
                                            {
                                                dllPath = file.FullName;
                                            }
                                        }
                                        int exe_result = 0;
                                        Hashtable hash = new Hashtable();
                                        hash["APPID"] = dir.Name;
                                        hash["NAME"] = name;
                                        hash["COMPONENT"] = component;
                                        hash["DLL"] = dllPath;
                                        hash["RESOURCE"] = dir.FullName + "\\" + culture;
                                        hash["PATH"] = dir.FullName;
                                        //2015/7/8 TW...
                                        if (exe_result == 0)
                                        {
                                            TabItem tabItem = new TabItem();
                                            tabItem.Header = name;
                                            tabItem.Tag = hash;
                                            // The Loaded handler repeats the update check each
                                            // time the tab is loaded, so the header can change
                                            // after the tab is created.
                                            tabItem.Loaded += new RoutedEventHandler(tabItem_Loaded);

                                            string basePath = hash["RESOURCE"].ToString();
                                            // The culture folder's Setting.Strings.xaml and
                                            // Setting.Styles.xaml are loaded before the component
                                            // is instantiated, so they are in place when its
                                            // content is built.
                                            Func.LoadResourceDictionary(basePath + "\\Setting.Strings.xaml");
                                            Func.LoadResourceDictionary(basePath + "\\Setting.Styles.xaml");
                                            object obj = Func.LoadAssemblyClass(dllPath, component, "");//只有這裡是用 ClassName，因為只有 ShowContent 才要 Instance 類別，其餘都用 self 物件本身

                                            // If no object is created, or it is not a UserControl,
                                            // the tab is still added, with a header but no
                                            // content.
                                            if (obj != null)
                                            {
                                                UserControl ctl = obj as UserControl;
                                                if (ctl != null)
                                                {
                                                    Hashtable hash2 = new Hashtable();
                                                    hash2["PATH"] = hash["RESOURCE"].ToString();
                                                    // The control's Tag holds only PATH, set to the
                                                    // culture resource folder. The tab's own Tag keeps
                                                    // the full hashtable used for duplicate and removal
                                                    // checks.
                                                    ctl.Tag = hash2;
                                                    tabItem.Content = ctl;
                                                    //Setting.Controller中的 Apps（有 ZIP 要更新）不會顯示更新連結，此時要提醒使用者目前有設定主機版本可以更新…
                                                    DirectoryInfo di = new DirectoryInfo(controllerPath);
                                                    foreach (FileInfo file in di.GetFiles())
                                                    {
                                                        // Any .zip file in controllerPath whose name starts
                                                        // with the APPID, such as Abc_1.zip for APPID "Abc",
                                                        // marks the tab. The header then becomes "name(Need
                                                        // update)", with the localized suffix.
                                                        if (file.Extension.ToLower() == ".zip" && file.Name.StartsWith(hash["APPID"].ToString()))
                                                        {
                                                            tabItem.Header = hash["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";//Need update
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            page8.tabControl.Items.Add(tabItem);
                                            // The settings button is shown whenever a tab is
                                            // added. UpdateControllerList hides it again once no
                                            // tabs remain.
                                            btn11.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddSystemSetting] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[AddSystemSetting] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Handles Loaded for each tab that AddSystemSetting builds. It rebuilds the header from
        /// NAME rather than appending to it, so the "Need update" suffix is never added twice.
        /// </summary>
        private void tabItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem tabItem = sender as TabItem;
                if (tabItem != null && tabItem.Tag != null)
                {
                    Hashtable hash = tabItem.Tag as Hashtable;
                    if (hash != null)
                    {
                        //Setting.Controller中的 Apps（有 ZIP 要更新）不會顯示更新連結，此時要提醒使用者目前有設定主機版本可以更新…
                        DirectoryInfo di = new DirectoryInfo(controllerPath);
                        foreach (FileInfo file in di.GetFiles())
                        {
                            // Uses the same prefix test as AddSystemSetting. When no matching .zip
                            // exists, the header is left as it is.
                            if (file.Extension.ToLower() == ".zip" && file.Name.StartsWith(hash["APPID"].ToString()))
                            {
                                tabItem.Header = hash["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";//Need update
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #endregion
    }
}
