/*
 * Handles the login-status callback and loads apps, layouts and updates. On success it refreshes
 * the window title, the displayed login IDs, the stored credentials, the tray menu and the
 * real-time data state; on failure it clears them. Most UI work is queued through
 * Dispatcher.BeginInvoke so it runs on the UI thread, while update and category checks run on new
 * background threads. LoadDefaultAppLayout checks the apps named in the default layout file in
 * order and hands the first app without a valid AppInfo.xml to ReDownloadErrorApp, which deletes
 * its folder and opens a download window. Update checks compare the versions recorded in
 * update.xml with the versions the server returns, using CompareVersion to decide which components
 * to download. Shared fields such as islogined, login_id, needLoadDefaultLayout and
 * isCategoryLoaded carry state between these calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using CefSharp;
using I4Framework;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
namespace APPManager
{
    public partial class MainContent : UserControl
    {
        #region memberAPI_OnMemberStatus()
        /// <summary>
        /// 登入 Member 狀態
        /// </summary>
        /// <param name="MemberID"></param>
        /// <param name="Status">0-失敗 1-成功</param>
        private void memberAPI_OnMemberStatus(string MemberID, int Status)
        {
            // Any Status other than 1 is treated as a failed or ended login, not only 0. The
            // success path queues one UI-thread block. The other path clears fields at once on the
            // calling thread and then queues three separate UI blocks, so those blocks see the
            // already-cleared login_id.
            Trace.WriteLine(String.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));
            Func.SystemLogger(Define.LogStatus.info, this, String.Format("[memberAPI_OnMemberStatus] MemberID={0}, Status={1}", MemberID, Status));
            if (Status == 1)
            {
                // Runs before the UI work is queued, so it happens on the callback's own thread
                // and does not wait for the dispatcher.
                Common.ExecuteAppManagerDetector();

                Dispatcher.BeginInvoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                   new ThreadStart(delegate
                   {
                       try
                       {
                           // Set first inside the block, so it stays true even when a later step
                           // in this block throws and the rest is skipped.
                           islogined = true;
                           if (Prop.MainWindow.FindName("I4F_MainWindowTitle") != null)
                           {
                               Label title_label = Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                               if (title_label != null)
                               {
                                   title_label.Content = Prop.MainWindowTitle;
                                   // The title is rebuilt from Prop.MainWindowTitle each time so
                                   // suffixes do not pile up across logins. LoginMCPRO 2 takes
                                   // priority over a SessionType of "SIM". Only one suffix is
                                   // appended, and the two cases use different resource keys.
                                   var sessType = Func.GetAppGlobalPermanentData("SessionType", "");
                                   if (Common.LoginMCPRO == 2) //SIM-PRO
                                       title_label.Content += ((String)Func.GetResource("TCoreLogin.k048", "(SIM)"));
                                   else
                                   if (sessType == "SIM")
                                       title_label.Content += ((String)Func.GetResource("CommonControl.k01", "(SIM)"));
                               }
                           }

                           string ShowLoginid;
                           // Servers whose name starts with "http:" take the shorter else branch.
                           // There, login_id comes from Common.id, and no member properties,
                           // passwords or guest settings are written.
                           if (!Common.tac_server.StartsWith("http:"))
                           {
                               Func.SystemLogger(Define.LogStatus.info, this, Common.tac_server);
                               login_id = MemberID;
                               // Only the postfix "4" window has its status bar and floating
                               // control updated here. For TC4 or MCTrader builds the shown ID
                               // comes from Common.loginData.Id instead of MemberID. An ID that
                               // parses as a decimal, such as "12345678", goes through
                               // Util.MaskID, while one like "abc01" is shown unchanged.
                               if (MainWindowPostfix == "4")
                               {
                                   ShowLoginid = login_id;

                                   if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                   {
                                       decimal result;
                                       if (decimal.TryParse(Common.loginData.Id, out result))
                                           ShowLoginid = Util.MaskID(Common.loginData.Id);
                                       else
                                           ShowLoginid = Common.loginData.Id;
                                   }
                                   if (StatusBar.self != null)
                                       StatusBar.self.ChangeLoginID(ShowLoginid);

                                   if (FloatingModeUserControl.self != null)
                                       FloatingModeUserControl.self.ChangeLoginID(ShowLoginid);
                               }

                               // Written before the try below, so the server name is stored even
                               // if storing the member properties fails.
                               Func.SetAppCommonProperty("TACServerName", Common.tac_server_name, false, null);

                               try
                               {
                                   // Guests skip all member properties. loginType 0 and 1 are the
                                   // only handled values; any other loginType writes only
                                   // LoginMCPRO.
                                   if (Common.isGuest == false)
                                   {
                                       Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString(), false, null); //SIM-PRO
                                       if (Common.loginType == 0)
                                       {
                                           Func.SetAppCommonProperty("LoginType", "0", false, null);

                                           // Without a ThirdParty setting, the callback's MemberID
                                           // is stored, except for the "Quote_Only" ID, which
                                           // leaves any stored MemberID as it was. With a
                                           // ThirdParty setting, the ID from loginData is stored
                                           // instead.
                                           if (Func.GetAppGlobalPermanentData("ThirdParty", "") == "")
                                           {
                                               if (MemberID != "Quote_Only")
                                                   Func.SetAppCommonProperty("MemberID", MemberID, false, null);
                                           }
                                           else
                                               Func.SetAppCommonProperty("MemberID", Common.loginData.Id, false, null);
                                           Func.SetAppCommonProperty("MobileSection", "", false, null);
                                       }
                                       else if (Common.loginType == 1)
                                       {
                                           Func.SetAppCommonProperty("LoginType", "1", false, null);
                                           Func.SetAppCommonProperty("MemberID", Common.loginData.Id, false, null);
                                           // MobileSection indexes Common.list_mobile_section. An
                                           // index outside the list throws, and the empty catch
                                           // below swallows it after LoginType and MemberID have
                                           // already been written.
                                           Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection], false, null);
                                       }
                                   }
                               }
                               catch (Exception) { }

                               // Passwords are stored only when RememberPwd is "1", an MD5 value
                               // exists and the login is not "Quote_Only". MemberPwd2 is written
                               // only when the saved value differs from the current one, and the
                               // stored text carries an "ice:" prefix.
                               if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1" && Common.pwd_md5 != "" && MemberID != "Quote_Only")
                               {
                                   Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5, false, null);

                                   if (Common.pwd_save_ice != Common.pwd_ice)
                                       Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice, false, null);
                               }

                               // Runs after the writes above, so for LoginMCPRO 2 any ID and
                               // passwords just stored are blanked again.
                               if (Common.LoginMCPRO == 2) //SIM-PRO
                               {
                                   Func.SetAppCommonProperty("MemberID", "", false, null);
                                   Func.SetAppCommonProperty("MemberPwd", "", false, null);
                                   Func.SetAppCommonProperty("MemberPwd2", "", false, null);
                               }
                               if (Common.bLoginGuest)
                               {
                                   // The guest ID goes to the Guest key of the AppManager section
                                   // in UserSetting.ini under the app root, not to the common
                                   // properties.
                                   var IniFile = Prop.AppRootPath + "UserSetting.ini";
                                   Util.WriteString("AppManager", "Guest", MemberID, IniFile);
                               }
                           }
                           else
                           {
                               login_id = Common.id;
                               if (MainWindowPostfix == "4")
                               {
                                   ShowLoginid = login_id;

                                   if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                   {
                                       decimal result;
                                       if (decimal.TryParse(Common.loginData.Id, out result))
                                           ShowLoginid = Util.MaskID(Common.loginData.Id);
                                       else
                                           ShowLoginid = Common.loginData.Id;
                                   }
                                   if (StatusBar.self != null)
                                       StatusBar.self.ChangeLoginID(ShowLoginid);

                                   if (FloatingModeUserControl.self != null)
                                       FloatingModeUserControl.self.ChangeLoginID(ShowLoginid);
                               }
                           }

                           // Paired with DisableNoSystemSuspend on the other path. It runs on
                           // every successful login, whichever server branch was taken.
                           APPManager.SystemManager.Setting.SetNoSystemSuspend();

                           // UserInfo follows its own rule. TC4 or MCTrader builds use
                           // loginData.Id, with decimal IDs passed through Util.MaskID. Otherwise
                           // loginType 0 shows login_id and any other loginType shows Common.id.
                           if (UserInfo.self != null)
                           {
                               var ShowUserid = login_id;
                               if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                               {
                                   decimal result;
                                   if (decimal.TryParse(Common.loginData.Id, out result))
                                       ShowUserid = Util.MaskID(Common.loginData.Id);
                                   else
                                       ShowUserid = Common.loginData.Id;
                               }
                               else if (Common.loginType == 0)
                                   ShowUserid = login_id;
                               else
                                   ShowUserid = Common.id;

                               UserInfo.self.ChangeLoginID(ShowUserid);
                           }

                           // When KillTCore is stored as "0", the status change is forwarded to
                           // memberAPI_OnCommandMsg for the TCORE module with code 2; the default
                           // "1" skips it.
                           if (Func.GetAppGlobalPermanentData("KillTCore", "1") == "0")
                           {
                               memberAPI_OnCommandMsg(Define.ModuleID.TCORE, 2, "");
                           }

                           // The logout menu text is built after DoLock. Without MaskLoginID "1"
                           // the ID is shown as is. With it, TW builds mask the chosen ID, and TC4
                           // or MCTrader builds mask loginData.Id only when it starts with "+886"
                           // or parses as a decimal; otherwise they keep the unmasked ID.
                           DoLock();
                           var showMemberid = "";
                           if (Common.loginType == 0)
                               showMemberid = login_id;
                           else
                               showMemberid = Common.id;
                           if (Func.GetAppGlobalPermanentData("MaskLoginID", "0") == "1")
                           {
                               if (Common.IsTW)
                                   showMemberid = Util.MaskID(showMemberid);
                               else if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                               {
                                   decimal result;
                                   if (Common.loginData.Id.StartsWith("+886") || decimal.TryParse(Common.loginData.Id, out result))
                                       showMemberid = Util.MaskID(Common.loginData.Id);
                               }
                           }
                           // An empty ID yields just the "Log out" text; otherwise the ID is
                           // appended in parentheses, e.g. "Log out (abc01)".
                           if (String.IsNullOrEmpty(showMemberid))
                               loginMenuItem.Text = (string)Func.GetResource("APPM.k801", "Log out");
                           else
                               loginMenuItem.Text = (string)Func.GetResource("APPM.k801", "Log out") + " (" + showMemberid + ")";

                           // Items tagged "unlock" are hidden and every other tagged item is shown.
                           if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                           {
                               // OfType skips non-menu entries such as separators, and items
                               // without a Tag keep their current visibility.
                               foreach (System.Windows.Forms.ToolStripMenuItem item in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
                               {
                                   if (item.Tag != null)
                                   {
                                       if (item.Tag.ToString() == "unlock")
                                       {
                                           item.Visible = false;
                                       }
                                       else
                                       {
                                           item.Visible = true;
                                       }
                                   }
                               }
                           }

                           // This second pass only ever enables. Items tagged "1" through "5" or
                           // "m2_apps_management" are turned on and no item is disabled here, so
                           // anything disabled elsewhere with another tag stays disabled.
                           foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                           {
                               System.Windows.Forms.ToolStripMenuItem menuItem = item as System.Windows.Forms.ToolStripMenuItem;
                               if (menuItem != null && menuItem.Tag != null)
                               {
                                   if (menuItem.Tag.ToString() == "1" ||
                                       menuItem.Tag.ToString() == "2" ||
                                       menuItem.Tag.ToString() == "3" ||
                                       menuItem.Tag.ToString() == "4" ||
                                       menuItem.Tag.ToString() == "5" ||
                                       menuItem.Tag.ToString() == "m2_apps_management")
                                   {
                                       menuItem.Enabled = true;
                                   }
                               }
                           }

                           // 修正狀態改變時的RTDStatus顯示
                           var isRTD = Func.GetAppGlobalPermanentData("RTDStatus", "0");
                           // Only "1" and "0" are acted on; any other stored RTDStatus leaves the
                           // status bar as it was. Each case sets rtd_status, calls SetRTDToTCore
                           // and then SetRTDStatus, in that order.
                           if (isRTD == "1") //Run-Time Data
                           {
                               APPManager.StatusBar.self.rtd_status = true;
                               APPManager.StatusBar.self.SetRTDToTCore(true);
                               APPManager.StatusBar.self.SetRTDStatus();
                           }
                           else if (isRTD == "0") //Simulation Data
                           {
                               APPManager.StatusBar.self.rtd_status = false;
                               APPManager.StatusBar.self.SetRTDToTCore(false);
                               APPManager.StatusBar.self.SetRTDStatus();
                           }
                       }
                       catch (Exception ex)
                       {
                           // One catch covers the whole block, so an exception stops every later
                           // step for this status change (menu texts, tray items, RTD state) and
                           // is only logged.
                           Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                       }
                   })
                );
            }
            else
            {
                // Cleared synchronously before any UI work is queued, so the queued blocks below
                // read the empty login_id.
                islogined = false;
                login_id = "";
                run_as_appid = "";
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(delegate
                    {
                        try
                        {
                            // Removes every message in the container and any announcement text
                            // left from the previous session.
                            messageBoxContainer.msg_stackPanel.Children.Clear();
                            if (announceWin != null)
                                announceWin.ClearMessage();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })
                );

                // For TC4 or MCTrader builds, the bar still shows an ID taken from
                // Common.loginData.Id, which this path does not touch. Other builds show the
                // now-empty login_id.
                if (MainWindowPostfix == "4")
                {
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new ThreadStart(delegate
                        {
                            try
                            {
                                string ShowLoginid;
                                ShowLoginid = login_id;

                                if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                {
                                    decimal result;
                                    if (decimal.TryParse(Common.loginData.Id, out result))
                                        ShowLoginid = Util.MaskID(Common.loginData.Id);
                                    else
                                        ShowLoginid = Common.loginData.Id;
                                }
                                if (StatusBar.self != null)
                                    StatusBar.self.ChangeLoginID(ShowLoginid);

                                if (FloatingModeUserControl.self != null)
                                    FloatingModeUserControl.self.ChangeLoginID(ShowLoginid);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        })
                    );
                }
                // Called directly on the callback thread rather than through the dispatcher,
                // unlike the menu text change that follows.
                APPManager.SystemManager.Setting.DisableNoSystemSuspend();

                Dispatcher.BeginInvoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                   new ThreadStart(delegate
                   {
                       try
                       {
                           // No fallback text is passed here, unlike the "Log out" lookups on the
                           // success path.
                           loginMenuItem.Text = (string)Func.GetResource("APPM.k807");
                       }
                       catch (Exception ex)
                       {
                           Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                       }
                   })
                );
                // Sent right after the UI blocks are queued, without waiting for them to run.
                Func.SendMessage(this, Define.MessageType.Command, null, "ClearQuoteList");
            }
        }
        #endregion
        #region ImportLayouts()
        /// <summary>
        /// Rebuilds the layout submenu on the UI thread, only for the postfix "4" window. Every
        /// menu item except menu_layout_setting is removed and separators are collapsed. Then one
        /// item per AppLayout_* file in the app root is added, with Tag "layout" and the menu_Click
        /// handler.
        /// </summary>
        public void ImportLayouts()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    try
                    {
                        if (MainWindowPostfix == "4")
                        {
                            // ToList copies the items first, so removing entries does not change
                            // the collection being enumerated.
                            foreach (var item in menu_layout.Items.Cast<object>().ToList())
                            {
                                var menu1 = item as System.Windows.Controls.MenuItem;
                                if (menu1 != null && menu1 != menu_layout_setting)
                                    menu_layout.Items.Remove(menu1);
                                var sep = item as System.Windows.Controls.Separator;
                                if (sep != null)
                                    sep.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppRootPath);
                            foreach (FileInfo fileInfo in dirInfo.GetFiles("AppLayout_*"))
                            {
                                // Strips the 10-character "AppLayout_" prefix and then the last
                                // four characters, e.g. "AppLayout_Trading.txt" becomes "Trading".
                                string layout_name = fileInfo.Name.Substring(10);
                                layout_name = layout_name.Substring(0, layout_name.Length - 4);
                                System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
                                item.Header = layout_name;
                                item.Tag = "layout";
                                item.Click += new System.Windows.RoutedEventHandler(menu_Click);
                                // Inserting at Count - 2 keeps the last two entries at the bottom,
                                // so layouts appear above them in the order GetFiles returns.
                                menu_layout.Items.Insert(menu_layout.Items.Count - 2, item);
                            }

                            // The separator is made visible only when the menu holds more than two
                            // entries.
                            if (menu_layout.Items.Count > 2)
                            {
                                separator_layout.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })
            );
        }
        #endregion
        #region LoadDefaultAppLayout()
        /// <summary>
        /// Takes one of three paths. With ShowApps "1" it loads the stored default layout, or shows
        /// the main window when there is none. Otherwise, a call with needLoadDefaultLayout set
        /// checks the layout's apps before loading. A call with neither only sets
        /// needLoadDefaultLayout, so the load happens on the next call.
        /// </summary>
        public void LoadDefaultAppLayout()
        {
            Func.SystemLogger(Define.LogStatus.info, this, "[LoadDefaultAppLayout] start needLoadDefaultLayout=" + needLoadDefaultLayout + " ShowApps=" + ShowApps);

            try
            {
                if (ShowApps == "1")
                {
                    // The per-user common property takes priority; the global permanent data is
                    // read only when that is empty.
                    string layout_name = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                    if (layout_name == "")
                    {
                        layout_name = Func.GetAppGlobalPermanentData("DefaultLayout", "");
                    }
                    if (layout_name != "")
                    {
                        if (File.Exists(Prop.AppRootPath + "AppLayout_" + layout_name + ".txt"))
                        {
                            // NewAppManager "2" or postfix "4" windows load through the WorkSpace,
                            // and others through LayoutSetting. With DoNotShowMainWindow "1" the
                            // main window is hidden after the load.
                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                                SystemManager.WorkSpace.self.LoadLayout(layout_name, null);
                            else
                                LayoutSetting.self.LoadLayout(layout_name, null);
                            if (DoNotShowMainWindow == "1")
                            {
                                System.Windows.Application.Current.MainWindow.Hide();
                            }
                        }
                        else
                        {
                            // A default that names a missing file is cleared in both stores so it
                            // is not tried again, and the main window is shown instead.
                            Func.SetAppCommonProperty("DefaultLayout", "", false, null);
                            Func.SetAppGlobalPermanentData("DefaultLayout", "");
                            ShowMainWindow(false, -1, -1, -1);
                        }
                    }
                    else
                    {
                        // With no default layout, the first call leaves the window alone and later
                        // calls show it.
                        if (!isFirstTimeLoadDefaultAppLayout)
                            ShowMainWindow(false, -1, -1, -1);
                    }
                }
                else if (needLoadDefaultLayout)
                {
                    // When DebugMode.txt exists the method returns at once; this early return also
                    // skips resetting isFirstTimeLoadDefaultAppLayout at the end.
                    if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        return;

                    // This path reads only the global permanent data, not the common property used
                    // above, and always loads through LayoutSetting.
                    string layout_name = Func.GetAppGlobalPermanentData("DefaultLayout", "").ToString();
                    if (layout_name != "")
                    {
                        var fileName = "";
                        fileName = Prop.AppRootPath + "AppLayout_" + layout_name + ".txt";
                        // If the layout file is missing, the app checks are skipped but LoadLayout
                        // is still called with the name.
                        if (File.Exists(fileName))
                        {
                            StreamReader reader = new StreamReader(fileName);
                            string line = null;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Each line's first comma-separated field is the app ID. A blank
                                // ID would point to the apps folder itself, so its line is skipped.
                                string appid = line.Split(',')[0];
                                if (appid.Trim() == "") continue;
                                string appPath = APPManager.MainContent.appPath + appid + "\\";
                                // An AppInfo.xml that GetAppInfoMap maps to null, or that makes it
                                // throw, counts as broken, and the whole app folder is deleted.
                                if (File.Exists(appPath + "AppInfo.xml"))
                                {
                                    try
                                    {
                                        if (Download.AppInfo.GetAppInfoMap(appPath + "AppInfo.xml", this) == null)
                                        {
                                            Func.SystemLogger(Define.LogStatus.info, this, "AppInfo.xml檔案不完整，移除App " + appid);
                                            if (Directory.Exists(appPath))
                                                Common.DeleteDirectory(appPath);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.error, this, "[LoadDefaultAppLayout] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                        Func.SystemLogger(Define.LogStatus.info, this, "讀取AppInfo.xml失敗，移除App " + appid);
                                        if (Directory.Exists(appPath))
                                            Common.DeleteDirectory(appPath);
                                    }
                                }
                                // Checked again after the validation above, so it catches both
                                // apps that never had AppInfo.xml and apps just deleted. The first
                                // such app is sent for re-download, and the method returns without
                                // loading the layout or resetting isFirstTimeLoadDefaultAppLayout.
                                // Later apps in the file are not checked this time.
                                if (!File.Exists(appPath + "AppInfo.xml"))
                                {
                                    ReDownloadErrorApp(appid);
                                    reader.Close();
                                    return;
                                }
                            }
                            reader.Close();
                        }
                        // Reached only when every listed app kept its AppInfo.xml or the layout
                        // file does not exist.
                        LayoutSetting.self.LoadLayout(layout_name, null);
                        if (DoNotShowMainWindow == "1")
                        {
                            System.Windows.Application.Current.MainWindow.Hide();
                        }
                    }
                }
                else
                {
                    needLoadDefaultLayout = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, "[LoadDefaultAppLayout] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Runs after the try block, so it is reached on every path except the two early
            // returns.
            isFirstTimeLoadDefaultAppLayout = false;
        }
        #endregion
        #region ReDownloadErrorApp()
        /// <summary>
        /// Deletes the app's folder on the calling thread, then opens a download window for it on
        /// the UI thread. The app ID is recorded in hash_waitToExec_app and the download cancel
        /// flag is cleared before the window is created. The handlers for failure, download
        /// completion and install completion are attached before the window is shown.
        /// </summary>
        public void ReDownloadErrorApp(string appid)
        {
            Func.SystemLogger(Define.LogStatus.info, this, "[ReDownloadErrorApp] " + appid);
            var _appPath = APPManager.MainContent.appPath + appid + "\\";
            Func.SystemLogger(Define.LogStatus.info, this, "重新下載App，先移除App " + appid);
            if (Directory.Exists(_appPath))
                Common.DeleteDirectory(_appPath, this);
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    try
                    {
                        hash_waitToExec_app[appid] = appid;
                        Download.DownloadingApp.cancelDownload = false;

                        // Group "12" is the default. UpdateBeta "2" switches to "06", as does
                        // UpdateBeta "1" when OnlyRelease is "0". Any other UpdateBeta value, or
                        // "1" with OnlyRelease unset, keeps "12".
                        var updateCenterGrp = "12";
                        if (UpdateBeta == "2") //忽略beta Q版
                            updateCenterGrp = "06";
                        else if (UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0") //只抓beta，不抓Q版
                            updateCenterGrp = "06";

                        Func.SystemLogger(Define.LogStatus.info, null, "9 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") +
                            " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());
                        var downloadingWindow = new Download.DownloadingApp(appid, "", "", null, updateCenterGrp, "1");

                        try
                        {
                            // The main window becomes the owner unless it is meant to stay hidden;
                            // if assigning the owner throws, the window is centred on screen
                            // instead.
                            if (DoNotShowMainWindow != "1")
                                downloadingWindow.Owner = System.Windows.Application.Current.MainWindow;
                        }
                        catch (Exception)
                        {
                            downloadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        }

                        downloadingWindow.OnFailedEvent += downloadingWindow_OnFailedEvent;
                        downloadingWindow.OnDownloadCompletedEvent += downloadingWindow_OnDownloadCompletedEvent;
                        downloadingWindow.OnInstalledCompletedEvent += downloadingWindow_OnInstalledCompletedEvent;
                        // Topmost is set, the window is shown and activated, then Topmost is
                        // cleared, so it comes to the front once without staying above other
                        // windows.
                        downloadingWindow.Topmost = true;
                        downloadingWindow.Show();
                        downloadingWindow.Activate();
                        downloadingWindow.Topmost = false;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })
             );
        }
        #endregion
        #region SetGetAppIdListTimer()
        /// <summary>
        /// Each call creates a new System.Threading.Timer, stored in appIdListTimer. It first fires
        /// after dueTime ms and then every periodTime ms, running CheckAppIdList on a thread-pool
        /// thread.
        /// </summary>
        public void SetGetAppIdListTimer(int dueTime, int periodTime)
        {
            appIdListTimer = new Timer(CheckAppIdList, null, dueTime, periodTime);
        }

        private void CheckAppIdList(object state)
        {
            // Calls LoadAppsIdFromServer with an empty string on each tick.
            LoadAppsIdFromServer("");
        }
        #endregion
        #region SetUpdateTimer()
        /// <summary>
        /// Works like SetGetAppIdListTimer, but each tick runs CheckUpdate, which itself starts a
        /// new thread.
        /// </summary>
        public void SetUpdateTimer(int dueTime, int periodTime)
        {
            updateTimer = new Timer(CheckUpdate, null, dueTime, periodTime);
        }

        /// <summary>
        /// Each tick starts a new MTA thread so the timer callback returns at once. If update.xml
        /// is missing, it is created and the check waits for the next tick. Any exception,
        /// including a key missing from update.xml, is logged and update.xml is created afresh.
        /// </summary>
        private void CheckUpdate(object state)
        {
            System.Xml.XmlTextReader xmlReader = null;
            Thread thd = new Thread(() =>
            {
                try
                {

                    if (!File.Exists(Prop.AppRootPath + "update.xml"))
                    {
                        Common.CreateUpdateXml();
                        return;
                    }
                    // The dictionary indexer throws for a missing key, so an update.xml lacking
                    // any of these entries ends in the catch below.
                    var dic = Common.ReadUpdateXml();
                    var updateManagerKey = dic["UpdateManagerKey"];
                    var updateManagerCurrVer = dic["UpdateManagerCurrVer"];
                    var updateManagerNewVer = dic["UpdateManagerNewVer"];
                    var tcoreKey = dic["TCoreKey"];
                    var tcoreCurrVer = dic["TCoreCurrVer"];
                    var tcoreNewVer = dic["TCoreNewVer"];
                    var appMngKey = dic["AppManagerKey"];
                    var appMngCurrVer = dic["AppManagerCurrVer"];
                    var appMngNewVer = dic["AppManagerNewVer"];
                    var permaDataFileId = dic["AppManagerKey"] + ".PermanentData";
                    var permaDataCurrVer = dic["PermanentDataCurrVer"];
                    var permaDataNewVer = dic["PermanentDataNewVer"];
                    //2022-04-07 添加Files資料夾自動更新下載的功能
                    var filesFileId = dic["AppManagerKey"] + ".Files";
                    var filesCurrVer = "";
                    // When update.xml has no Files entries, empty values are added and written
                    // back, so the Files check below treats the current version as blank.
                    if (dic.ContainsKey("FilesCurrVer"))
                    {
                        filesCurrVer = dic["FilesCurrVer"];
                        var filesNewVer = dic["FilesNewVer"];
                    }
                    else
                    {
                        filesCurrVer = "";
                        dic["FilesCurrVer"] = "";
                        dic["FilesNewVer"] = "";
                        Common.WriteUpdateXml(dic);
                    }
                    // The server is queried once for all five IDs as one comma-separated list,
                    // e.g. "UM,TC,AM,AM.PermanentData,AM.Files" for keys "UM", "TC" and "AM".
                    var checkVersion = updateManagerKey + "," + tcoreKey + "," + appMngKey + "," + permaDataFileId + "," + filesFileId;
                    Download.AppManagerInfoSync appMgrInfoSync = new Download.AppManagerInfoSync();
                    Dictionary<string, string> newVersion = appMgrInfoSync.CheckAndDownload(checkVersion, Common.AppStoreServletMethod);

                    // The four core IDs must all come back or nothing is updated this tick. The
                    // Files ID is optional, and its absence only skips that download.
                    if (!newVersion.ContainsKey(updateManagerKey) ||
                        !newVersion.ContainsKey(tcoreKey) ||
                        !newVersion.ContainsKey(appMngKey) ||
                        !newVersion.ContainsKey(permaDataFileId))
                    {
                        Func.SystemLogger(Define.LogStatus.info, this, "[CheckAvailableTC] update key not found");
                        return;
                    }
                    var updateManagerServerVersion = newVersion[updateManagerKey];
                    var tcoreServerVersion = newVersion[tcoreKey];
                    var appMgrServerVersion = newVersion[appMngKey];
                    var permaDataServerVersion = newVersion[permaDataFileId];
                    //2022-04-07 添加Files資料夾自動更新下載的功能
                    var filesServerVersion = "";
                    if (newVersion.ContainsKey(filesFileId))
                        filesServerVersion = newVersion[filesFileId];
                    // The five checkers are created lazily and kept in static self fields, so
                    // later ticks reuse the same instances.
                    if (Download.CheckUpdateManagerUpdate.self == null)
                        Download.CheckUpdateManagerUpdate.self = new Download.CheckUpdateManagerUpdate();
                    if (Download.CheckPermanentDataUpdate.self == null)
                        Download.CheckPermanentDataUpdate.self = new Download.CheckPermanentDataUpdate();
                    //2022-04-07 添加Files資料夾自動更新下載的功能
                    if (Download.CheckFilesUpdate.self == null)
                        Download.CheckFilesUpdate.self = new Download.CheckFilesUpdate();

                    if (Download.CheckTCoreUpdate.self == null)
                        Download.CheckTCoreUpdate.self = new Download.CheckTCoreUpdate();
                    if (Download.CheckAppManagerUpdate.self == null)
                        Download.CheckAppManagerUpdate.self = new Download.CheckAppManagerUpdate();

                    // A component downloads when the server returns a non-empty version that
                    // CompareVersion reports as different from the recorded one. Any difference
                    // counts, so a server "1.2" against a current "1.3" still downloads. An empty
                    // current version, such as a newly added Files entry, also triggers a
                    // download.
                    if (updateManagerServerVersion != "" && MainContent.CompareVersion(updateManagerServerVersion, updateManagerCurrVer))
                        Download.CheckUpdateManagerUpdate.self.DownloadBinary(updateManagerKey, updateManagerServerVersion, updateManagerCurrVer);
                    if (tcoreServerVersion != "" && MainContent.CompareVersion(tcoreServerVersion, tcoreCurrVer))
                        Download.CheckTCoreUpdate.self.DownloadBinary(tcoreKey, tcoreServerVersion, tcoreCurrVer);
                    if (appMgrServerVersion != "" && MainContent.CompareVersion(appMgrServerVersion, appMngCurrVer))
                        Download.CheckAppManagerUpdate.self.DownloadBinary(appMngKey, appMgrServerVersion, appMngCurrVer);
                    if (permaDataServerVersion != "" && MainContent.CompareVersion(permaDataServerVersion, permaDataCurrVer))
                        Download.CheckPermanentDataUpdate.self.DownloadBinary(permaDataFileId, permaDataServerVersion, permaDataCurrVer);
                    //2022-04-07 添加Files資料夾自動更新下載的功能
                    if (filesServerVersion != "" && MainContent.CompareVersion(filesServerVersion, filesCurrVer))
                        Download.CheckFilesUpdate.self.DownloadBinary(filesFileId, filesServerVersion, filesCurrVer);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    if (xmlReader != null)
                        xmlReader.Close();
                    Common.CreateUpdateXml();
                }
            });
            thd.SetApartmentState(ApartmentState.MTA);
            thd.Start();
        }
        /// <summary>
        /// Reports whether two version strings differ, not which is newer. Both empty gives false,
        /// exactly one empty gives true, and otherwise any textual difference gives true. So "1.10"
        /// vs "1.9" and "1.9" vs "1.10" both give true.
        /// </summary>
        public static bool CompareVersion(string ver1, string ver2)
        {
            try
            {
                if (ver1 == "" && ver2 == "")
                {
                    return false;
                }
                else if (ver1 == "" || ver2 == "")
                {
                    return true;
                }
                else if (ver1 != ver2)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return true;
        }
        /// <summary>
        /// Compares dot-separated parts as integers and returns true only when ver1 is newer. The
        /// first differing part decides: "1.10.0" vs "1.9.5" gives true at the second part. When
        /// ver1 has extra parts after an equal prefix, "1.2.1" vs "1.2" gives true, while "1.2" vs
        /// "1.2.1" and equal versions give false.
        /// </summary>
        public static bool CompareVersion2(string ver1, string ver2)
        {
            var ver1Array = ver1.Split('.');
            var ver2Array = ver2.Split('.');
            bool newVersion = false;
            try
            {
                for (int i = 0; i < ver1Array.Length; i++)
                {
                    if (i > ver2Array.Length - 1)
                    {
                        newVersion = true;
                        break;
                    }
                    // A part that is not an integer, such as "2b", makes int.Parse throw before
                    // any true result is set, so the exception is logged and the method returns
                    // false.
                    if (int.Parse(ver1Array[i]) > int.Parse(ver2Array[i]))
                    {
                        newVersion = true;
                        break;
                    }
                    else if (int.Parse(ver1Array[i]) < int.Parse(ver2Array[i]))
                    {
                        newVersion = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return newVersion;
        }
        #endregion
        #region LoadCatetory
        /// <summary>
        /// Fetches category names once, on a new MTA thread. Nothing happens once isCategoryLoaded
        /// is set or when AppCategoryURL is empty. Otherwise the [LANG] placeholder in the URL
        /// becomes zh_tw for culture zh-cht, zh_cn for zh-chs and en_us for any other culture,
        /// compared case-insensitively.
        /// </summary>
        private void LoadCatetory()
        {
            Thread thd = new Thread(() =>
            {
                try
                {
                    if (!isCategoryLoaded)
                    {
                        string cate_url = Func.GetAppGlobalPermanentData("AppCategoryURL", "");
                        if (cate_url != "")
                        {
                            var lang_string = "en_us";
                            if (Prop.AppCulture.ToLower() == "zh-cht")
                                lang_string = "zh_tw";
                            else if (Prop.AppCulture.ToLower() == "zh-chs")
                                lang_string = "zh_cn";
                            cate_url = cate_url.Replace("[LANG]", lang_string);

                            // A configured m_proxy is used when present. KeepAlive and
                            // Expect100Continue are turned off, so the single GET keeps no
                            // persistent connection and skips the 100-continue handshake.
                            System.Net.HttpWebRequest myRequest = (System.Net.HttpWebRequest)(System.Net.HttpWebRequest.Create(cate_url));
                            if (m_proxy != null)
                                myRequest.Proxy = m_proxy;
                            myRequest.Method = "GET";
                            myRequest.KeepAlive = false;
                            myRequest.ServicePoint.Expect100Continue = false;
                            myRequest.ContentType = "text/plain";
                            HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
                            Stream ReceiveStream = myResponse.GetResponseStream();
                            if (ReceiveStream == null)
                            {
                                ReceiveStream.Close();
                            }
                            else
                            {
                                System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                                StreamReader readStream = new StreamReader(ReceiveStream, encode);
                                // The body is read whole as UTF-8 and is expected to be a JSON
                                // object mapping category keys to names.
                                String res = readStream.ReadToEnd();
                                readStream.Close();
                                ReceiveStream.Close();
                                if (res != null)
                                {
                                    // The flag is set before the JSON is parsed, so a parse
                                    // failure still leaves it set and later calls do not fetch
                                    // again.
                                    isCategoryLoaded = true;
                                    var catDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(res);
                                    foreach (var key in catDict.Keys)
                                    {
                                        // A localized resource named "AppCategory.k" plus the key
                                        // takes priority over the server's text. Entries are
                                        // stored under key plus culture, e.g. key "3" in culture
                                        // zh-CHT becomes "3zh-CHT", so names for several cultures
                                        // can sit side by side.
                                        var value = Func.GetResource("AppCategory.k" + key, "").ToString();
                                        if (value != "")
                                            hash_cate_des[key + Prop.AppCulture] = value;
                                        else
                                            hash_cate_des[key + Prop.AppCulture] = catDict[key];
                                    }
                                    Dispatcher.BeginInvoke(
                                        System.Windows.Threading.DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                // Only NewAppManager "2" or postfix "4" windows have
                                                // their app tiles relabelled. Each tile whose
                                                // category has a stored name shows it, and others
                                                // keep their text.
                                                if (NewAppManager == "2" || MainWindowPostfix == "4")
                                                {
                                                    foreach (AppListItemBig2 child in AppList3.self.wrapPanel.Children)
                                                    {
                                                        if (hash_cate_des.ContainsKey(child.cate + Prop.AppCulture))
                                                            child.text_category.Text = hash_cate_des[child.cate + Prop.AppCulture].ToString();
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Errors in this method are logged under the
                                                // [LoadAppsIdFromServer] tag, not under
                                                // LoadCatetory.
                                                Func.SystemLogger(Define.LogStatus.error, this, "[LoadAppsIdFromServer] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        })
                                    );
                                }
                            }
                            // The response is closed and the request aborted after reading, which
                            // releases the connection.
                            if (myResponse != null)
                                myResponse.Close();
                            if (myRequest != null)
                                myRequest.Abort();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.error, this, "[LoadAppsIdFromServer] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            thd.SetApartmentState(ApartmentState.MTA);
            thd.Start();
        }
        #endregion
    }
}
