/*
 * Turns command messages from the member API into UI and settings changes on the UI thread,
 * covering login success, logout, password-change results and logout-and-exit. A message that
 * arrives on another thread is re-sent through the dispatcher, and every message is dropped once
 * shutdown has begun. On login success the handler updates the window title, picks which ID each
 * display shows, stores login settings through Func.SetAppCommonProperty, refreshes the tray menu
 * and reapplies the saved RTD status. The file also declares layout-fixed structures matching
 * Win32 types, and forwards certificate account lists first to the certificate manager and then to
 * other listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using UserControl = System.Windows.Controls.UserControl;
using Util = TCoreAPI.Util;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml の相互作用ロジック
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Groups a topic string with one integer and two string parameters so they can be passed
        /// around as a single value.
        /// </summary>
        private struct MemberAPIOnSetTopicStruct
        {
            public string strTopic;
            public int lParam;
            public string strParam;
            public string pvparam;
        }

        //使用者閒置時間
        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            /// <summary>
            /// Win32 requires this to be set to the size of the structure before calling
            /// GetLastInputInfo, otherwise the call fails.
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// Receives the tick count of the last input event; subtracting it from the current
            /// tick count gives the time since the last input.
            /// </summary>
            public uint dwTime;
        }

        /// <summary>
        /// Sequential layout keeps the field order of the native PROCESS_INFORMATION that
        /// CreateProcess fills, so it can be marshalled by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PROCESS_INFORMATION
        {
            /// <summary>
            /// Process and thread handles returned through this structure stay open until the
            /// caller closes them.
            /// </summary>
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>Handles one member API command message on the UI thread (CommandMsgWorker hands each queued one here).</summary>
        private void HandleCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Checked before the thread switch, so once shutdown has started no message is
                // handled, even one already waiting for the dispatcher.
                if (MainContent.IsShutingDown) { return; }

                // WPF elements may only be touched by the thread that owns them, so calls from
                // other threads are marshalled before any label or menu is changed.
                if (Thread.CurrentThread != CurrentUIThread)
                {
                    // Invoke blocks the calling thread until the delegate has run at
                    // ApplicationIdle priority, after pending input and rendering work; the return
                    // keeps this thread from also running the switch.
                    Dispatcher.Invoke(new MemberAPICommandMsg(memberAPI_OnCommandMsg), DispatcherPriority.ApplicationIdle, MsgType, MsgCode, MsgString);
                    return;
                }

                // Message types not listed below fall through the switch with nothing done.
                switch (MsgType)
                {
                    case Define.COMMAND_MSGTYPE_LOGIN:
                        // Only the success code is handled here; any other login code leaves all
                        // state unchanged.
                        if (MsgCode == Define.COMMAND_MSGCODE_LOGIN_SUCCESS)
                        {
                            islogined = true;
                            // The title label is looked up by name; if it is missing or not a
                            // Label, the title keeps its current text.
                            var mc = Prop.MainWindow.FindName("I4F_MainWindowTitle");
                            if (mc != null)
                            {
                                Label mcl = mc as Label;
                                if (mcl != null)
                                {
                                    // The base title is assigned before any suffix is appended, so
                                    // repeated logins never stack suffixes; LoginMCPRO 2 takes
                                    // precedence and at most one suffix is added.
                                    mcl.Content = Prop.MainWindowTitle;
                                    var SessionType = Func.GetAppGlobalPermanentData("SessionType", "", false);
                                    if (Common.LoginMCPRO == 2)
                                        mcl.Content += (Func.GetResource("TCoreLogin.k048", "(SIM)")).ToString();
                                    else if (SessionType == "SIM")
                                        mcl.Content += (Func.GetResource("CommonControl.k01", "(SIM)")).ToString();
                                }
                            }
                            // StartsWith is case-sensitive and "https:" does not start with
                            // "http:", so an https address also takes this branch, where login_id
                            // comes from the message string and settings are written; only an
                            // "http:" server takes the else branch.
                            if (!Common.tac_server.StartsWith("http:"))
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, Common.tac_server);
                                login_id = MsgString;
                                // The status bar and floating control only show the ID when the
                                // window postfix is "4".
                                if (MainWindowPostfix == "4")
                                {
                                    var showLoginId = login_id;
                                    // For TC4 or MCTrader the shown ID is loginData.Id: a numeric
                                    // ID such as "0912345678" parses as a decimal and goes through
                                    // Util.MaskID, while "A123456789" fails the parse and is shown
                                    // as it is; other builds show login_id.
                                    if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                    {
                                        decimal decOut;
                                        if (Decimal.TryParse(Common.loginData.Id, out decOut))
                                        {
                                            showLoginId = Util.MaskID(Common.loginData.Id);
                                        }
                                        else
                                        {
                                            showLoginId = Common.loginData.Id;
                                        }
                                    }


                                    // Each target is checked for null because either instance may
                                    // not exist when the message arrives.
                                    if (StatusBar.self != null)
                                        StatusBar.self.ChangeLoginID(showLoginId);
                                    if (FloatingModeUserControl.self != null)
                                        FloatingModeUserControl.self.ChangeLoginID(showLoginId);
                                }
                                // The server name is stored for guests and members alike.
                                Func.SetAppCommonProperty("TACServerName", Common.tac_server_name, false, null);
                                // Any failure inside this block, such as a MobileSection value
                                // outside list_mobile_section, is discarded so the password, menu
                                // and status steps below still run.
                                try
                                {
                                    // Guests store nothing in this block; loginType values other
                                    // than 0 and 1 store only LoginMCPRO.
                                    if (Common.isGuest == false)
                                    {
                                        Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString(), false, null);
                                        if (Common.loginType == 0) //登入帳號模式
                                        {
                                            Func.SetAppCommonProperty("LoginType", "0", false, null);
                                            if (Func.GetAppGlobalPermanentData("ThirdParty", "", false) == "")
                                            {
                                                // A "Quote_Only" message skips the write, so the
                                                // stored MemberID keeps its previous value.
                                                if (MsgString != "Quote_Only") //線上擷取
                                                {
                                                    Func.SetAppCommonProperty("MemberID", MsgString, false, null);
                                                }

                                            }
                                            else //in TCore member id is empty because thirdrparty, so log in TCore memberID, we should get it from loginData.ID
                                            {
                                                Func.SetAppCommonProperty("MemberID", Common.loginData.Id, false, null);
                                            }

                                            // Account mode clears MobileSection so a value saved
                                            // by an earlier mobile-mode login is not kept.
                                            Func.SetAppCommonProperty("MobileSection", "", false, null);
                                        }
                                        else if (Common.loginType == 1) //行動輸入模式
                                        {
                                            Func.SetAppCommonProperty("LoginType", "1", false, null);
                                            Func.SetAppCommonProperty("MemberID", Common.loginData.Id, false, null); //登入TCore時存在TCore.ini的MemberID
                                            // The stored value is the list entry at that index,
                                            // not the index itself.
                                            Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection], false, null);
                                        }
                                    }
                                }
                                catch (Exception) { }

                                // The password is saved only when RememberPwd is "1", pwd_md5 is
                                // not empty and the message is not "Quote_Only"; the unbraced
                                // inner if belongs to this one.
                                if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1"
                                    && Common.pwd_md5 != "") //記錄密碼
                                    if (MsgString != "Quote_Only") //線上擷取
                                    {
                                        Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5, false, null);

                                        if (Common.pwd_save_ice != Common.pwd_ice) //如果使用者第一次登入，且忘記設定記憶密碼，登出再登入記得密碼，pwd_save_ice會還是"",必須把ice:{Common.pwd_ice}寫回去
                                            Func.SetAppCommonProperty("MemberPwd2", ("ice:" + Common.pwd_ice), false, null);
                                    }
                                // Runs after the writes above, so with LoginMCPRO 2 the stored ID
                                // and both passwords always end up empty, whatever RememberPwd
                                // says.
                                if (Common.LoginMCPRO == 2)
                                {
                                    Func.SetAppCommonProperty("MemberID", "", false, null);
                                    Func.SetAppCommonProperty("MemberPwd", "", false, null);
                                    Func.SetAppCommonProperty("MemberPwd2", "", false, null);
                                }
                                // A guest login records the message string under section
                                // AppManager, key Guest, in UserSetting.ini at the application
                                // root, written as UTF-8.
                                if (Common.bLoginGuest)
                                {
                                    string path = Prop.AppRootPath + "UserSetting.ini";
                                    Util.WriteString("AppManager", "Guest", MsgString, path, "utf-8");
                                }
                                
                            }
                            else
                            {
                                // The "http:" branch writes no settings; it only sets login_id
                                // from Common.id and updates the shown ID.
                                login_id = Common.id;
                                if (MainWindowPostfix == "4")
                                {
                                    //銀行版，左下角登入ID改顯示為格式化ID
                                    string showLoginId = login_id;
                                    if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                    {
                                        decimal decOut;
                                        if (Decimal.TryParse(Common.loginData.Id, out decOut))
                                        {
                                            showLoginId = Util.MaskID(Common.loginData.Id);
                                        }
                                        else
                                        {
                                            showLoginId = Common.loginData.Id;
                                        }
                                    }

                                    if (StatusBar.self != null)
                                        StatusBar.self.ChangeLoginID(showLoginId);
                                    if (FloatingModeUserControl.self != null)
                                        FloatingModeUserControl.self.ChangeLoginID(showLoginId);
                                }
                            }

                            SystemManager.Setting.SetNoSystemSuspend(); //login success then restart no system suspend
                            // This local login_id shadows the static field, so the static value
                            // set above is not changed by the choices below.
                            if (UserInfo.self != null)
                            {
                                string login_id = MainContent.login_id;
                                if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                {
                                    decimal decOut;
                                    if (Decimal.TryParse(Common.loginData.Id, out decOut))
                                    {
                                        login_id = Util.MaskID(Common.loginData.Id);
                                    }
                                    else
                                    {
                                        login_id = Common.loginData.Id;
                                    }
                                }
                                else if (Common.loginType == 0)
                                {
                                    // Account mode shows the ID taken from the message (or
                                    // Common.id on the "http:" branch); other modes show
                                    // Common.id.
                                    login_id = MainContent.login_id;
                                }
                                else
                                {
                                    login_id = Common.id;
                                }

                                UserInfo.self.ChangeLoginID(login_id);
                            }

                            // When KillTCore is "0" (its default is "1"), a further login message
                            // carrying the guest code is sent through memberAPI_OnCommandMsg.
                            if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "0")
                                memberAPI_OnCommandMsg(Define.COMMAND_MSGTYPE_LOGIN, Define.COMMAND_MSGCODE_LOGIN_GUEST, "");
                            // DoLock is called on every successful login, after all ID displays
                            // have been updated.
                            this.DoLock();

                            // Outside the block above, login_id again refers to the static field.
                            string showID = "";
                            if (Common.loginType == 0)
                                showID = login_id;
                            else
                                showID = Common.id;

                            // Masking applies only when MaskLoginID is "1": IsTW masks showID
                            // whatever its format, TC4 or MCTrader mask loginData.Id only when it
                            // starts with "+886" or parses as a decimal, and every other case
                            // leaves showID unmasked.
                            if (Func.GetAppGlobalPermanentData("MaskLoginID", "0", false) == "1")
                            {
                                if (Common.IsTW)
                                {
                                    showID = Util.MaskID(showID);
                                }
                                else if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                {
                                    decimal decOut;
                                    if (Common.loginData.Id.StartsWith("+886") || Decimal.TryParse(Common.loginData.Id, out decOut))
                                    {
                                        showID = Util.MaskID(Common.loginData.Id);
                                    }
                                }
                            }

                            // An empty ID yields plain "Log out"; otherwise the ID follows in
                            // parentheses, e.g. "Log out (A123456789)".
                            if (string.IsNullOrEmpty(showID))
                            {
                                loginMenuItem.Text = (Func.GetResource("APPM.k801", "Log out")).ToString();
                            }
                            else
                            {
                                loginMenuItem.Text = (Func.GetResource("APPM.k801", "Log out")).ToString() + " (" + showID + ")";
                            }

                            // After login, items tagged "unlock" are hidden and every other tagged
                            // item is shown; untagged items keep their visibility.
                            if (m_notifyIcon != null && m_notifyIcon.ContextMenuStrip != null)
                            {
                                foreach (var item in m_notifyIcon.ContextMenuStrip.Items.OfType<ToolStripMenuItem>())
                                {
                                    var item1 = item as ToolStripMenuItem;
                                    if (item1.Tag != null)
                                    {
                                        if (item1.Tag.ToString() == "unlock")
                                        {
                                            item1.Visible = false;
                                        }
                                        else
                                        {
                                            item1.Visible = true;
                                        }
                                    }
                                }
                            }

                            // Only items tagged "1" to "5" or "m2_apps_management" are enabled;
                            // the as cast skips entries that are not menu items, such as
                            // separators.
                            foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                            {
                                var f_item = (item as ToolStripMenuItem);
                                if (f_item != null)
                                {
                                    if (f_item.Tag != null)
                                    {
                                        if (f_item.Tag.ToString() == "1"
                                            || f_item.Tag.ToString() == "2"
                                            || f_item.Tag.ToString() == "3"
                                            || f_item.Tag.ToString() == "4"
                                            || f_item.Tag.ToString() == "5"
                                            || f_item.Tag.ToString() == "m2_apps_management"
                                            )
                                        {
                                            f_item.Enabled = true;
                                        }

                                    }
                                }
                            }
                            // "1" turns RTD on and "0" off, in each case pushing the value to
                            // TCore before refreshing the display; any other value leaves the
                            // status bar unchanged.
                            var tmp_status = Func.GetAppGlobalPermanentData("RTDStatus", "0", false);

                            if (tmp_status == "1")
                            {
                                StatusBar.self.rtd_status = true;
                                StatusBar.self.SetRTDToTCore(true);
                                StatusBar.self.SetRTDStatus();
                            }
                            else if (tmp_status == "0")
                            {
                                StatusBar.self.rtd_status = false;
                                StatusBar.self.SetRTDToTCore(false);
                                StatusBar.self.SetRTDStatus();
                            }


                        }
                        break;
                    case Define.COMMAND_MSGTYPE_LOGOUT:
                        // Logout clears the queued message boxes and the announcement window's
                        // messages.
                        messageBoxContainer.msg_stackPanel.Children.Clear();
                        if (announceWin != null)
                        {
                            announceWin.ClearMessage();
                        }

                        break;

                    case Define.COMMAND_MSGTYPE_CHANGE_PWD:
                        // The success text depends on which password changed; an unknown kind
                        // shows the raw string.
                        if (MsgCode == Define.COMMAND_MSGCODE_CHANGE_PWD_SUCCESS)
                        {
                            switch (MsgString)
                            {
                                case Define.COMMAND_STRING_PASSWORD:
                                    Func.ShowMessage(Func.GetResource("APPM.k684", "Change login password success!!"));
                                    break;
                                case Define.COMMAND_STRING_SECOND_PASSWORD:
                                    Func.ShowMessage(Func.GetResource("APPM.k685", "Change trade password success!!"));
                                    break;
                                default:
                                    Func.ShowMessage("Change Password Success:" + MsgString);
                                    break;
                            }
                            // The window reference is cleared after closing, so a later request
                            // opens a new window; on failure the window is left open.
                            if (onChangePasswordWindow != null)
                            {
                                onChangePasswordWindow.Close();
                                onChangePasswordWindow = null;
                            }
                        }
                        else if (MsgCode == Define.COMMAND_MSGCODE_CHANGE_PWD_FAIL)
                        {
                            // MsgString is both the switch key and the text joined into the
                            // failure message.
                            switch (MsgString)
                            {
                                case Define.COMMAND_STRING_PASSWORD:
                                    //17: 帳號/密碼錯誤，請注意12次鎖定
                                    Func.ShowMessage(
                                        Func.JoinMsg(Func.GetResource("APPM.k686", "Change login password fail!!"),
                                            MsgString));
                                    break;
                                case Define.COMMAND_STRING_SECOND_PASSWORD:
                                    //17: 帳號/密碼錯誤，請注意12次鎖定
                                    Func.ShowMessage(
                                        Func.JoinMsg(Func.GetResource("APPM.k687", "Change trade password fail!!"),
                                            MsgString));
                                    break;
                                default:
                                    // Here the message string comes first and the fixed text is
                                    // passed as moreMessage.
                                    Func.ShowMessage(Func.JoinMsg(MsgString, moreMessage: "Change Password Fail!!"));
                                    break;
                            }
                        }
                        break;
                    case Define.COMMAND_MSGTYPE_LOGOUT_AND_EXIT:
                        // The resource lookup is given a null fallback, unlike the other lookups
                        // in this method.
                        loginMenuItem.Text = (Func.GetResource("APPM.k807", null)).ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with message and stack trace and not rethrown, so the
                // caller always sees a normal return.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The certificate manager receives the list first; after that, the same list is broadcast
        /// as an AuthenListUpdate message to other listeners.
        /// </summary>
        private void UpdateNeedCertAccountList(List<string> list)
        {
            CertificateManager.MainControl.UpdateNeedCertAccountList(list);//CertificateManager

            Func.SendMessage(this, Define.MessageType.AuthenListUpdate, list, "UpdateNeedCertAccountList");
        }
    }
}
