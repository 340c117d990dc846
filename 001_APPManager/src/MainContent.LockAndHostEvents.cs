/*
 * Runs the main window's lock overlay, loads the default layout and reopen lists from text files,
 * records where the core executable lives in the registry, and reacts to the host framework's
 * start-up events. Unlocking hashes the typed password and compares it with a stored value, then
 * calls UnlockScreen. LockScreen and UnlockScreen toggle the same two overlay elements and switch
 * tray-menu items by their Tag strings. I4EventInitialize handles three statuses in order.
 * ComponentsReady fills static flags and names (IsM2, IsTW, IsTC4, TCSystemName, RespawnMode, the
 * extern login fields) that later code here reads. MainWindowReady wires window events and starts
 * the update-dialog wait thread, and MainWindowActived may hide the window to the tray. Window
 * width and position persist through app permanent data keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using APPManager.Download;
using I4Framework;
using TCoreAPI;

namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        #region [Unlock Screen]
        /// <summary>
        /// If a lock password is stored, the typed text is UTF-8 encoded, MD5-hashed and
        /// Base64-encoded, then compared with the stored string. A match unlocks the screen, and a
        /// mismatch only clears the box so the user can retype. Exceptions are logged and leave the
        /// overlay as it was.
        /// </summary>
        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sha256pwd = Func.GetAppPermanentData("LockPassword", "");
                // The else branch unlocks in two cases: when no password is stored, and also when
                // the password box is null even though a password is stored.
                if (sha256pwd != "" & passwordBox_unlock != null)
                {
                    string curpwd = passwordBox_unlock.Password;

                    System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
                    byte[] bMD5Data = System.Text.Encoding.UTF8.GetBytes(curpwd);
    
                    // An MD5 digest is 16 bytes, so this is always a 24-character Base64 string.
                    // The comparison below is exact and case-sensitive, so the stored value must
                    // use the same encoding.
                    string MD5Str = Convert.ToBase64String(md5Hash.ComputeHash(bMD5Data));

                    if (MD5Str == sha256pwd)
                    {
                        object result = null;
                        // The member API is called with code 30 before the overlay is removed. The
                        // ref result is not read afterwards.
                        memberAPI.DoSomething(30, 0, "", ref result);

                        UnlockScreen();
                    }
                    else
                    {
                        // A wrong password changes nothing else. The overlay stays up and the tray
                        // menu stays disabled.
                        passwordBox_unlock.Password = "";
                    }
                }
                else
                {
                    UnlockScreen();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Static, so it can be called without a MainContent instance. It shows the lock border and
        /// grid, loads the unlock icon the first time only, clears any earlier password text, hides
        /// every tagged tray item except "unlock" and "close", then disables the whole tray menu.
        /// Failures are logged and can leave the lock partly applied.
        /// </summary>
        public static void LockScreen()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[LockScreen] start");
                // FindName with an `as` cast gives null when the element is absent or of another
                // type. Each element below is null-checked separately, so a missing one is
                // skipped.
                Image image_unlock = Prop.MainWindow.FindName("image_unlock") as Image;
                if (image_unlock != null && image_unlock.Source == null)
                {
                    // The image is loaded only while Source is still null, so later locks reuse
                    // the image already set.
                    image_unlock.Source = (ImageSource)Func.GetImageFromFile(Application.Current, Prop.CommonComPath + @"Images\unlocked.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }

                Border border = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (border != null)
                {
                    border.Visibility = Visibility.Visible;
                }
                Grid gird = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (gird != null)
                {
                    gird.Visibility = Visibility.Visible;
                }
                // The box is cleared on each lock so text typed before the last unlock is not
                // shown again.
                if (passwordBox_unlock != null)
                {
                    passwordBox_unlock.Password = "";
                }

                if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                {
                    // OfType skips separators and any entry that is not a ToolStripMenuItem. Items
                    // with a null Tag keep their current visibility.
                    foreach (System.Windows.Forms.ToolStripMenuItem i in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
                    {
                        if (i.Tag != null)
                        {
                            // For example, Tag "close" stays visible, while an item tagged
                            // "settings" is hidden until UnlockScreen shows it again.
                            if (i.Tag.ToString() != "unlock" & i.Tag.ToString() != "close")
                            {
                                i.Visible = false;
                            }
                            else
                            {
                                i.Visible = true;
                            }
                        }
                    }
                }
                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    // Disabling the strip blocks the whole tray context menu, including the items
                    // left visible above, until UnlockScreen enables it again.
                    m_notifyIcon.ContextMenuStrip.Enabled = false;
                }

                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[LockScreen] end");
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reverses LockScreen. It hides the border and grid, shows every tagged tray item except
        /// "unlock", and re-enables the tray menu. Both the password match and the no-password path
        /// call it.
        /// </summary>
        public static void UnlockScreen()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[UnlockScreen] start");
                Border border = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (border != null)
                {
                    // Hidden keeps the element's layout space, whereas Collapsed would release it.
                    // LockScreen restores it with Visible.
                    border.Visibility = Visibility.Hidden;
                }
                Grid gird = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (gird != null)
                {
                    gird.Visibility = Visibility.Hidden;
                }

                if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                {
                    foreach (System.Windows.Forms.ToolStripMenuItem i in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
                    {
                        if (i.Tag != null)
                        {
                            // For example, "close" and "settings" become visible here, while
                            // "unlock" is hidden. The unlock item therefore only shows while the
                            // screen is locked.
                            if (i.Tag.ToString() == "unlock")
                            {
                                i.Visible = false;
                            }
                            else
                            {
                                i.Visible = true;
                            }
                        }
                    }
                }
                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    m_notifyIcon.ContextMenuStrip.Enabled = true;
                }

                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[UnlockScreen] end");
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
            }

        }
        #endregion

        #region [Open and close user's APP list]
        /// <summary>
        /// Fills list_default_layout_appid from AppLayout_&lt;layout&gt;.txt under the app root.
        /// The layout name comes from the common property, falling back to global permanent data;
        /// an empty name leaves the list untouched. Each line is comma-separated: field 0 is the
        /// app id, and fields 3 and 4 are left and top. The list is only appended to here, never
        /// cleared.
        /// </summary>
        private void GetDeaultLayoutAppList()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] 取得DefaultLayout");
                string defaultLayout = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                if (defaultLayout == "")
                {
                    defaultLayout = Func.GetAppGlobalPermanentData("DefaultLayout", "", false);
                }
                if (defaultLayout != "")
                {
                    string fileName = "";

                    string DoNotCloseSystemWhenAppRunning = Func.GetAppGlobalPermanentData("DoNotCloseSystemWhenAppRunning", "0", false);
                    Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] DoNotCloseSystemWhenAppRunning=" + DoNotCloseSystemWhenAppRunning);
                    // Applies only to TW systems with DoNotCloseSystemWhenAppRunning set to "1".
                    // If the _Default file exists, it is read, and it is also copied over the
                    // plain layout file so that file is reset. Otherwise the plain file is read.
                    if (Common.IsTW && DoNotCloseSystemWhenAppRunning == "1")
                    {
                        fileName = Prop.AppRootPath + "AppLayout_" + defaultLayout + "_Default.txt";
                        if (!System.IO.File.Exists(fileName))
                        {
                            fileName = Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt";
                        }
                        else
                        {
                            // The copy overwrites (third argument true). fileName still points at
                            // the _Default file, so that is the file read below.
                            System.IO.File.Copy(Prop.AppRootPath + "AppLayout_" + defaultLayout + "_Default.txt", Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt", true);
                        }
                    }
                    else
                    {
                        fileName = Prop.AppRootPath + "AppLayout_" + defaultLayout + ".txt";
                    }
                    
                    if (System.IO.File.Exists(fileName))
                    {
                        Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] 1 取得DefaultLayout fileName=" + fileName);
                        System.IO.StreamReader file = new System.IO.StreamReader(fileName);

                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            string[] strAppID = line.Split(',');
                            string tagAppID = strAppID[0];
                            // Left and top default to "1" when a line has fewer than four or five
                            // fields. A line holding only an id therefore passes the coordinate
                            // test.
                            string left = "1";
                            string top = "1";

                            if (strAppID.Length > 3)
                            {
                                left = strAppID[3];
                            }
                            if (strAppID.Length > 4)
                            {
                                top = strAppID[4];
                            }
                            
                            double left_value = 0;
                            double top_value = 0;

                            // A failed TryParse leaves the value at 0, which also passes the test
                            // below. For example, "A1,x,y,-5,10" is skipped because left is -5,
                            // while "A1,x,y,abc" is kept (left 0, top defaults to 1).
                            double.TryParse(left, out left_value);
                            double.TryParse(top, out top_value);

                            if (!(left_value < 0) && !(top_value < 0))
                            {
                                // Blank ids are not added, but they are still logged on the next
                                // line.
                                if (!string.IsNullOrEmpty(tagAppID.Trim()))
                                {
                                    list_default_layout_appid.Add(tagAppID);
                                }
                                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] 1 appid=" + tagAppID);
                            }
                        }
                        file.Close();
                    }

                    // TW fallback, used when nothing was collected above. It reads the _Default
                    // file and takes every non-blank id without the coordinate filter.
                    if (Common.IsTW && list_default_layout_appid.Count == 0)
                    {
                        fileName = Prop.AppRootPath + "AppLayout_" + defaultLayout + "_Default.txt";
                        if (System.IO.File.Exists(fileName))
                        {
                            Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] 2 取得DefaultLayout fileName=" + fileName);
                            System.IO.StreamReader file = new System.IO.StreamReader(fileName);

                            string line;
                            while ((line = file.ReadLine()) != null)
                            {
                                string[] strAppID = line.Split(',');
                                string tagAppID = strAppID[0];
                                if (!string.IsNullOrEmpty(tagAppID.Trim()))
                                {
                                    list_default_layout_appid.Add(tagAppID);
                                }
                                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] 2 appid=" + tagAppID);
                            }
                            file.Close();
                        }
                    }
                }
                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[GetDeaultLayoutAppList] 取得DefaultLayout 完成");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replays OpenAppList.txt from the user root through ExecRunAsApp, but only when no
        /// default layout is configured (same two-step lookup as GetDeaultLayoutAppList). The file
        /// is deleted in both cases, so the list is used at most once, unless an exception occurs
        /// before the delete.
        /// </summary>
        private void RestoreOpenApps()
        {
            try
            {
                string fileName = Prop.AppUsersRootPath + "OpenAppList.txt";
                if (System.IO.File.Exists(fileName))
                {
                    string defaultLayout = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                    if (defaultLayout == "")
                    {
                        defaultLayout = Func.GetAppGlobalPermanentData("DefaultLayout", "", false);
                    }
                    if (defaultLayout == "")
                    {
                        System.IO.StreamReader file = new System.IO.StreamReader(fileName);
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            Func.SystemLogger(Define.LogStatus.NORMAL, this, "[RestoreOpenApps] ExecuteApp " + line);
                            // Each line is passed as the app id exactly as read, blank lines
                            // included.
                            ExecRunAsApp(line, "", true);
                        }
                        file.Close();
                    }
                    System.IO.File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when local login is "1". Otherwise a left-button double-click brings up the
        /// main window, and other buttons are ignored.
        /// </summary>
        private void m_notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (Common.UseLocalLogin == "1")
                {
                    return;
                }
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Func.SystemLogger(Define.LogStatus.NORMAL, null, "[m_notifyIcon_MouseDoubleClick] show MainWindow");
                    ShowMainWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns "0" on every path. Registry.GetValue returns null only when the key itself is
        /// missing; if the key exists but the value does not, it returns the "0" default. So "0" is
        /// written to MenuDropAlignment whenever the key exists.
        /// </summary>
        private string GetMenuDropAlignment()
        {
            try
            {
                object value = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\Windows", "MenuDropAlignment", "0");
                if (value == null)
                {
                    return "0";
                }
                else
                {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\Windows", "MenuDropAlignment", "0");
                    return "0";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                return "0";
            }
        }

        /// <summary>
        /// Appends "_SIM" to TCSystemName in SIM sessions; the EndsWith check keeps repeat calls
        /// from appending it twice ("ABC" becomes "ABC_SIM" and stays that way). It then looks for
        /// the executable under the app root, then under the base directory, trying the
        /// isServerNET46-chosen file first in each. The first path that exists is written under
        /// both registry views.
        /// </summary>
        private static void RegisterTCoreKey()
        {
            try
            {
                if (Common.SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    // This changes the static field itself, so everything that reads TCSystemName
                    // later sees the suffixed name.
                    TCSystemName = TCSystemName + "_SIM";
                }


                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] TCSystemName=" + TCSystemName);
                // An empty system name skips registration entirely.
                if (TCSystemName != "")
                {
                    string tcore_path = Prop.AppRootPath + "TCoreRelease" + @"\TCore.exe";
                    if (isServerNET46)
                    {
                        tcore_path = Prop.AppRootPath + "TCoreRelease" + @"\TCore64.exe";
                    }
                    Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] 1 tcore_path = " + tcore_path);
                    // The fallback order is: app root (file chosen by isServerNET46), app root
                    // TCore64.exe, base directory (file chosen by isServerNET46), base directory
                    // TCore64.exe. The final existence check decides whether anything is written.
                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = Prop.AppRootPath + "TCoreRelease" + @"\TCore64.exe";
                        Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] 2 tcore_path = " + tcore_path);
                    }
                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = System.AppDomain.CurrentDomain.BaseDirectory + "TCoreRelease" + @"\TCore.exe";
                        if (isServerNET46)
                        {
                            tcore_path = System.AppDomain.CurrentDomain.BaseDirectory + "TCoreRelease" + @"\TCore64.exe";
                        }
                        Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] 3 tcore_path = " + tcore_path);
                    }
                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = System.AppDomain.CurrentDomain.BaseDirectory + "TCoreRelease" + @"\TCore64.exe";
                        Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] 4 tcore_path = " + tcore_path);
                    }

                    if (File.Exists(tcore_path))
                    {
                        // Both the native key and the WOW6432Node key are written, so 32-bit and
                        // 64-bit readers find the same value. A write refused by the system throws
                        // and is logged by the catch.
                        Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", tcore_path);
                        Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName, "TCore", tcore_path);
                        Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] TCore path register Key=" + TCSystemName + " Value=" + tcore_path);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[RegisterTCoreKey] TCore.exe/TCore64.exe not exist " + tcore_path);
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the host's status events. ComponentsReady must come first because it sets
        /// TCSystemName, MainWindowPostfix, AppExtendedResources and the IsM2/IsTW/IsTC4 flags that
        /// the MainWindowReady branch and the layout code depend on. Other statuses fall through
        /// the switch, and any exception is logged.
        /// </summary>
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            try
            {
                switch (i4e.Status)
                {
                    case Define.Status.ComponentsReady:                        
                        System.Diagnostics.Trace.WriteLine("[I4EventInitialize] ComponentsReady");
                        Func.SystemLogger(Define.LogStatus.NORMAL, null, "[I4EventInitialize] ComponentsReady");

                        Common.ScanDlls();
                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                        MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                        // M2 and TW match by case-insensitive prefix, while TC4 matches anywhere
                        // in the name. For example, with a TC4 entry "ABC", the name "xyzABC" sets
                        // IsTC4, but a prefix list would not match it. These flags are only ever
                        // set to true here.
                        foreach (string val in Common.M2_TCSystemName)
                        {
                            if (TCSystemName.ToUpper().StartsWith(val.ToUpper()))
                            {
                                Common.IsM2 = true;
                                break;
                            }
                        }
                        foreach (string val in Common.TW_TCSystemName)
                        {
                            if (TCSystemName.ToUpper().StartsWith(val.ToUpper()))
                            {
                                Common.IsTW = true;
                                break;
                            }
                        }
                        foreach (string val in Common.TC4_TCSystemName)
                        {
                            if (TCSystemName.ToUpper().Contains(val.ToUpper()))
                            {
                                Common.IsTC4 = true;
                                break;
                            }
                        }

                        // M2 and TC4 systems both switch to the extended binary variants for apps
                        // and for the manager.
                        if (Common.IsM2 || Common.IsTC4)
                        {
                            useAppBinaryEx = true;
                            useAppManagerBinaryEx = true;
                        }
                        // The session type must be known before RegisterTCoreKey, which checks it
                        // to add the _SIM suffix.
                        Common.GetSessionType();
                        RegisterTCoreKey();
                        if (Prop.CommandLineArguments != null)
                        {
                            Logger.Debug(null, "CommandLineArguments=" + string.Join(" ", Prop.CommandLineArguments));
                        }
                        // Respawn mode is turned on only when the first argument is exactly
                        // "Respawn" (case-sensitive). It suppresses the startup window below.
                        if (Prop.CommandLineArguments.Length > 0)
                        {
                            if (Prop.CommandLineArguments[0] == "Respawn")
                            {
                                Logger.Debug(null, "Change to Respawn Mode");
                                RespawnMode = true;
                            }
                        }
                        // The startup window needs all four conditions: not respawning,
                        // ShowStartupScreen at its default "1", no extern login, and local login
                        // not "1". A failure to create or show it is logged and start-up
                        // continues.
                        if (!RespawnMode && Func.GetAppGlobalPermanentData("ShowStartupScreen", "1", false) == "1" && !extern_login && Common.UseLocalLogin != "1")
                        {
                            try
                            {
                                // Made here, before the main content is built.
                                startWin = new StartupWindow();
                                Logger.Debug(null, "startWin.Show");
                                startWin.Show();
                                startWin.Activate();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        // UpdateReview "1" enables review builds only if OnlyRelease is "0". "2"
                        // enables them unconditionally. "0" writes OnlyRelease back to "1",
                        // ignoring write errors. Any other value leaves isReviewVersion unchanged.
                        UpdateBeta = Func.GetAppGlobalPermanentData("UpdateReview", "0", false);
                        if (UpdateBeta == "1")
                        {
                            if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                            {
                                isReviewVersion = true;
                            }
                        }
                        else if (UpdateBeta == "2")
                        {
                            isReviewVersion = true;
                        }
                        else if (UpdateBeta == "0")
                        {
                            try
                            {
                                Func.SetAppCommonProperty("OnlyRelease", "1", false);
                            }
                            catch (Exception)
                            {
                                
                            }
                        }
                        Func.SystemLogger(Define.LogStatus.NORMAL, null, "8 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

                        // The guard makes region, .NET version, properties, web helper, proxy,
                        // app-id preload and update check run only on the first ComponentsReady. A
                        // proxy failure is swallowed so the update check still runs.
                        if (!alreadyCheckUpdate)
                        {
                            alreadyCheckUpdate = true;
                            GetRegion();

                            Common.GetNETVersionFromRegistry();
                            LoadProperties();

                            WebRequestHelper.InitWebRequestHelper();

                            try
                            {
                                SetProxy();
                            }
                            catch (Exception)
                            {
                                
                            }

                            // Exactly one of the two PreLoadAppsIdFromServer calls runs. M2 and TW
                            // systems preload before the update check, and all others after it.
                            if (Common.IsM2 || Common.IsTW)
                            {
                                PreLoadAppsIdFromServer();
                            }

                            // The update checker is created lazily and shared through its static
                            // self field. The MainWindowReady branch later tests that field.
                            if (CheckSystemUpdateSync.self == null)
                            {
                                CheckSystemUpdateSync.self = new CheckSystemUpdateSync();
                            }
                            CheckSystemUpdateSync.self.CheckAvailableUpdate();

                            if (!Common.IsM2 && !Common.IsTW)
                            {
                                PreLoadAppsIdFromServer();
                            }
                        }

                        // With captcha enabled, AutoLogin is forced to "0" in the common
                        // properties, and that write persists.
                        if (Func.GetAppGlobalPermanentData("EnableCaptcha", "0", false).ToString() == "1")
                        {
                            Func.SetAppCommonProperty("AutoLogin", "0", false);
                        }
                        try
                        {
                            // Applies to a single argument only. "[,]" becomes a space and the
                            // result is split into id, password, broker and account. For example,
                            // "u1[,]pw[,]B[,]A" gives id u1, password pw, broker B and account A.
                            // "Respawn" yields one field and sets nothing. Parse errors are
                            // ignored.
                            if (Prop.CommandLineArguments.Length == 1)
                            {
                                string[] args = Prop.CommandLineArguments[0].Replace("[,]", " ").Split(' ');
                                if (args.Length >= 2)
                                {
                                    extern_id = args[0];
                                    extern_pwd = args[1];
                                    if (args.Length >= 3)
                                    {
                                        extern_broker = args[2];
                                    }
                                    if (args.Length >= 4)
                                    {
                                        extern_account = args[3];
                                    }
                                    // Extern login needs both id and password to be non-empty.
                                    // extern_args keeps the raw argument, with its "[,]"
                                    // separators unchanged.
                                    if (extern_id != "" && extern_pwd != "")
                                    {
                                        extern_login = true;
                                        extern_args = Prop.CommandLineArguments[0];
                                    }
                                }
                                Func.SystemLogger(Define.LogStatus.NORMAL, null, "extern_args = " + extern_args);
                            }
                        }
                        catch
                        {

                        }
                        // Component registration runs last in this branch, after TCSystemName, the
                        // flags and the session type are final.
                        GetVersionType();
                        Common.RegisterTCoreComponents();
                        break;
                    case Define.Status.MainWindowReady:
                        System.Diagnostics.Trace.WriteLine("[I4EventInitialize] MainWindowReady");
                        Func.SystemLogger(Define.LogStatus.NORMAL, null, "[I4EventInitialize] MainWindowReady");
                        // Marks the main window as not shown. MainWindowActived may hide it right
                        // after.
                        Prop.IsShowMainWindow = false;

                        // Both handlers are added each time this status arrives.
                        // SystemEvents.TimeChanged is a static event, so it keeps the handler for
                        // the life of the process.
                        Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
                        Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);

                        // With the setting at its default "1", a background thread polls
                        // flag_CheckUpdate_0 every 200 ms with no timeout, then queues
                        // ShowUpdateDialog on the UI dispatcher. flag_CheckUpdate_1 is set after
                        // the dialog call, or immediately when there is no update checker or the
                        // setting is off.
                        if (Func.GetAppGlobalPermanentData("CheckSystemUpdateBeforeLogin", "1", false) == "1")
                        {
                            System.Threading.Thread th = new System.Threading.Thread(delegate ()
                            {
                                if (CheckSystemUpdateSync.self != null)
                                {
                                    while (!flag_CheckUpdate_0)
                                    {
                                        System.Threading.Thread.Sleep(200);
                                    }
                                    // The dialog has to run on the UI thread, so it goes through
                                    // the dispatcher. BeginInvoke does not wait, and the worker
                                    // thread ends once the call is queued.
                                    self.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new System.Threading.ThreadStart(delegate
                                    {
                                        try
                                        {
                                            Logger.Debug(self,"[I4EventInitialize] ShowUpdateDialog");
                                            CheckSystemUpdateSync.self.ShowUpdateDialog();
                                            Logger.Debug(self,"[I4EventInitialize] set flag_CheckUpdate_0 to true...1");
                                            // This line runs only if ShowUpdateDialog returns
                                            // without throwing. After an exception the flag stays
                                            // unset and only the error is logged.
                                            flag_CheckUpdate_1 = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));

                                }
                                else
                                {
                                    Logger.Debug(self,"[I4EventInitialize] set flag_CheckUpdate_0 to true...2");
                                    flag_CheckUpdate_1 = true;
                                }
                            });
                            th.SetApartmentState(System.Threading.ApartmentState.STA);
                            th.Start();

                        }
                        else
                        {
                            Logger.Debug(self,"[I4EventInitialize] set flag_CheckUpdate_0 to true...3");
                            flag_CheckUpdate_1 = true;
                        }
                        ConnectTCore(true);
                        // Resize thumbs that exist are made visible and wired to the shared drag
                        // handlers. A missing thumb is skipped.
                        Thumb thumb_left = Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                        Thumb thumb_right = Prop.MainWindow.FindName("ResizeRight") as Thumb;

                        if (thumb_left != null)
                        {
                            thumb_left.Visibility = Visibility.Visible;
                            thumb_left.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                            thumb_left.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);
                        }

                        if (thumb_right != null)
                        {
                            thumb_right.Visibility = Visibility.Visible;
                            thumb_right.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                            thumb_right.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);
                        }

                        try
                        {
                            // Only for postfix "4": width and position are restored first, and
                            // LocationChanged is subscribed afterwards. Restoring the position
                            // therefore does not immediately trigger a save, but every later move
                            // does. Errors are swallowed.
                            if (MainWindowPostfix == "4")
                            {
                                RestoreWindowSize();
                                RestoreWindowPosition();

                                Application.Current.MainWindow.LocationChanged += new EventHandler(MainWindow_LocationChanged);
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                        try
                        {
                            // Light styling for postfix "4" unless the resources are "Dark". The
                            // three buttons are not null-checked, so if one is absent, the empty
                            // catch skips all the styling that follows.
                            if (MainWindowPostfix == "4" && AppExtendedResources != "Dark")
                            {
                                Button MainWindowMinimize = Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                                Button MainWindowMaximize = Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                                Button MainWindowClose = Prop.MainWindow.FindName("btn_closeSystem") as Button;

                                MainWindowMinimize.Style = Func.GetResource("CommonMinimizeRadialButton2", null) as System.Windows.Style;
                                MainWindowMaximize.Style = Func.GetResource("CommonMaximizeRadialButton2", null) as System.Windows.Style;
                                MainWindowClose.Style = Func.GetResource("CommonCloseRadialButton2", null) as System.Windows.Style;

                                Border border_bottom = Prop.MainWindow.FindName("border_bottom") as Border;
                                if (border_bottom != null)
                                {
                                    border_bottom.Background = new BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.SolidColorBrush;
                                }

                                // Vertical gradient from top (0) to bottom (1). Past the 0.25
                                // stop, the last color fills the rest of the height.
                                System.Windows.Media.LinearGradientBrush linearGBrush = new System.Windows.Media.LinearGradientBrush();
                                linearGBrush.StartPoint = new System.Windows.Point(0, 0);
                                linearGBrush.EndPoint = new System.Windows.Point(0, 1);
                                linearGBrush.GradientStops.Add(new System.Windows.Media.GradientStop((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ADADAD"), 0));
                                linearGBrush.GradientStops.Add(new System.Windows.Media.GradientStop((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#DDDDDD"), 0.25));

                                Border border_status = Prop.MainWindow.FindName("border_status") as Border;
                                if (border_status != null)
                                {
                                    border_status.Background = new BrushConverter().ConvertFromString("#F6F5F3") as System.Windows.Media.SolidColorBrush;
                                }

                                Border I4F_MainWindowBorder = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                                if (I4F_MainWindowBorder != null)
                                {
                                    I4F_MainWindowBorder.Background = linearGBrush;
                                }

                                self.main_menu.Background = new BrushConverter().ConvertFromString("#F6F5F3") as System.Windows.Media.SolidColorBrush;
                                self.line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as System.Windows.Media.SolidColorBrush;
                                self.line2.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as System.Windows.Media.SolidColorBrush;
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                        // Either setting at "1" makes the window topmost. Neither branch ever sets
                        // it back to false.
                        if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                        {
                            Application.Current.MainWindow.Topmost = true;
                        }

                        if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                        {
                            Application.Current.MainWindow.Topmost = true;
                        }
                        break;
                    case Define.Status.MainWindowActived:
                        System.Diagnostics.Trace.WriteLine("[I4EventInitialize] MainWindowActived");
                        Func.SystemLogger(Define.LogStatus.NORMAL, null, "[I4EventInitialize] MainWindowActived");


                        // When windowSate is -3, the window is hidden right after activation and a
                        // tray balloon is shown. isFirstTimeHideWindow is cleared at the same
                        // time.
                        if (windowSate == -3)
                        {
                            Application.Current.MainWindow.Hide();
                            isFirstTimeHideWindow = false;
                            ShowNotifyIconBalloon();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// Runs on every move of the main window, which is subscribed only when the postfix is "4".
        /// Each move therefore writes position data.
        /// </summary>
        private static void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                SaveWindowPosition();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The stored width defaults to "-1", so a missing value is skipped. A value is applied
        /// only if it is positive and at least MinWidth. For example, with MinWidth 800, 1200 is
        /// applied and 600 is ignored. Text that will not parse throws and is logged.
        /// </summary>
        private static void RestoreWindowSize()
        {
            try
            {
                double width = double.Parse(Func.GetAppPermanentData("WindowWidth", "-1").ToString());
                double minWidth = Prop.MainWindow.MinWidth;
                if (width > 0 && width >= minWidth)
                {
                    System.Diagnostics.Trace.WriteLine("[RestoreWindowSize] width=" + width);
                    Prop.MainWindow.Width = width;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves ActualWidth only when it is at least MinWidth. Width and parse both use the
        /// current culture, so values saved and read on the same machine match.
        /// </summary>
        private static void SaveWindowSize()
        {
            try
            {
                double width = Application.Current.MainWindow.ActualWidth;
                double minWidth = Prop.MainWindow.MinWidth;
                if (width >= minWidth)
                {
                    Func.SetAppPermanentData("WindowWidth", width.ToString());
                    System.Diagnostics.Trace.WriteLine("[SaveWindowSize] width=" + width);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves Left and Top unless Top is negative, in which case neither is saved. A negative
        /// Left is allowed: for example, Left -1920 with Top 100 is saved, but Top -5 saves
        /// nothing.
        /// </summary>
        private static void SaveWindowPosition()
        {
            try
            {
                double x = Application.Current.MainWindow.Left;
                double y = Application.Current.MainWindow.Top;
                if (y < 0)
                {
                    return;
                }
                Func.SetAppPermanentData("WindowPositionX", x.ToString());
                Func.SetAppPermanentData("WindowPositionY", y.ToString());
                Func.SystemLogger(Define.LogStatus.NORMAL, "MainContent", "[SaveWindowPosition] x=" + x.ToString() + " y=" + y.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
